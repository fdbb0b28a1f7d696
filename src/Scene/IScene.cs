/*
 * Contract for a scene: name, init, release, logic, render and GUI.
 */
using UnityEngine;

namespace Scene
{
	public interface IScene
	{
		string SceneName
		{
			get;
		}

		void Init(object args);

		void Release();

		void Logic(bool enabled);

		void Render();

		void OnGUI(bool enabled);
	}
}
