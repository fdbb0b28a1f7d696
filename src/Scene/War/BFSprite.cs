/*
 * Sprite2D variant adding a priority and an abstract sort key.
 */
using UnityEngine;
using Core;

namespace Scene.War {
	public abstract class BFSprite : Sprite2D {
		public int priority;
		public abstract float SortY { get; }
	}
}
