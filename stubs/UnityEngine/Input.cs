// Part of the engine stand-in (stands in for the engine's Input and Touch): a desktop mouse, no
// touches, no axes moving. The host moves the mouse and presses its button between frames.
using System;

namespace UnityEngine
{
	public struct Touch
	{
		public Vector2 position;
	}

	public static class Input
	{
		// Screen pixels, top-left origin (GUI coordinates before GUI.matrix).
		internal static Vector2 guiPoint;
		static bool buttonDown;

		/// <summary>Screen pixels, bottom-left origin, as the engine gives them.</summary>
		public static Vector3 mousePosition
		{
			get { return new Vector3(guiPoint.x, Screen.height - guiPoint.y, 0); }
		}

		public static int touchCount
		{
			get { return 0; }
		}

		public static bool GetMouseButton(int button)
		{
			return button == 0 && buttonDown;
		}

		public static Touch GetTouch(int index)
		{
			throw new ArgumentException("Index out of bounds.");
		}

		public static float GetAxis(string axisName)
		{
			return 0;
		}

		/// <summary>Host: puts the mouse at a screen point (top-left origin, the coordinates `screen` prints) with the left button down or up.</summary>
		public static void SetMouse(float x, float y, bool down)
		{
			guiPoint = new Vector2(x, y);
			buttonDown = down;
		}
	}
}
