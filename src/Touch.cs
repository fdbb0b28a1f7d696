/*
 * Turns mouse and touch input into gesture state: press, hold, release and click, drag, and pinch
 * or wheel zoom. Logic runs once per frame before the properties are read; it maps the pointer to
 * Game screen coordinates and steps a Normal/Drag/Zoom state machine, looping so a transition is
 * handled within the same call.
 */
using UnityEngine;

public static class Touch
{
	private enum State
	{
		None,
		Normal,
		Drag,
		Zoom,
	}

	private static State curState;
	private static State nextState = State.Normal;

	private static bool isClick;

	private static bool lastDownStatus;
	private static bool curDownStatus;

	private static Vector2 lastPos;
	private static Vector2 dragDelta;

	private static float lastZoomDis;
	private static float curZoomDis;
	private static float zoomDelta;

	public static Vector2 position;

	public static void Logic()
	{
		// Scaled to the Game screen size with y flipped to a top origin: a 1920-wide window and a
		// screenWidth of 960 turn mouse x 1000 into 500.
		position.x = Input.mousePosition.x * Game.screenWidth / Screen.width;
		position.y = (Screen.height - Input.mousePosition.y) * Game.screenHeight / Screen.height;

		isClick = false;

		do
		{
			if (nextState != State.None)
			{
				curState = nextState;
				nextState = State.None;

				switch (curState)
				{
					case State.Normal: lastDownStatus = false; curDownStatus = false; break;
					case State.Zoom: lastZoomDis = 0; curZoomDis = 0; break;
				}
			}

			switch (curState)
			{
				case State.Normal:
					{
						float scroll = Input.GetAxis("Mouse ScrollWheel");

                        // A wheel step fakes a one-call zoom with zoomDelta 1.2 or 0.8; the next
                        // call has no touches and returns to Normal.
                        if (scroll != 0)
						{
							lastZoomDis = 1;
							curZoomDis = 1;

                            zoomDelta = scroll > 0 ? 1.2f : 0.8f;

							curState = State.Zoom;

							return;
						}
					}

					if (Input.touchCount >= 2)
					{
						nextState = State.Zoom;
					}
					else
					{
						lastDownStatus = curDownStatus;
						curDownStatus = Input.GetMouseButton(0);

						if (IsDown)
						{
							lastPos = position;
						}
						else if (IsHold)
						{
							Vector2 curPos = position;

							// Moving 8 units or more from the press point starts a drag.
							if (Vector2.Distance(lastPos, curPos) >= 8)
							{
								nextState = State.Drag;
							}
						}
						else if (IsUp)
						{
							// Ending a drag re-enters Normal with cleared history, so it never
							// counts as a click.
							isClick = true;
						}
					}
					break;

				case State.Drag:
					if (Input.touchCount >= 2)
					{
						nextState = State.Zoom;
					}
					else if (!Input.GetMouseButton(0))
					{
						nextState = State.Normal;
					}
					else
					{
						Vector2 curPos = position;

						// The first drag call measures from the press point, so it includes the 8
						// or more units already moved.
						dragDelta = curPos - lastPos;

						lastPos = curPos;
					}
					break;

				case State.Zoom:
					if (Input.touchCount == 0)
					{
						nextState = State.Normal;
					}
					else if (Input.touchCount >= 2)
					{
						lastZoomDis = curZoomDis;
						curZoomDis = Vector2.Distance(Input.GetTouch(0).position, Input.GetTouch(1).position);

						if (IsZoom)
						{
							// Finger spread ratio between calls, e.g. 200 to 240 gives 1.2; the
							// first two-finger call has lastZoomDis 0, so IsZoom is false.
							zoomDelta = curZoomDis / lastZoomDis;
						}
					}
					else
					{
						lastZoomDis = 0;
						curZoomDis = 0;
					}
					break;
			}
		} while (nextState != State.None);
	}

	public static float ZoomDelta
	{
		get
		{
			return zoomDelta;
		}
	}

	public static Vector2 DragDelta
	{
		get
		{
			return dragDelta;
		}
	}

	public static bool IsNormal
	{
		get
		{
			return curState == State.Normal;
		}
	}

	public static bool IsZoom
	{
		get
		{
			return curState == State.Zoom && curZoomDis != 0 && lastZoomDis != 0;
		}
	}

	public static bool IsDown
	{
		get
		{
			return curState == State.Normal && !lastDownStatus && curDownStatus;
		}
	}

	public static bool IsHold
	{
		get
		{
			return curState == State.Drag || (curState == State.Normal && lastDownStatus && curDownStatus);
		}
	}

	public static bool IsDownOrHold
	{
		get
		{
			return IsDown || IsHold;
		}
	}

	public static bool IsDrag
	{
		get
		{
			return curState == State.Drag;
		}
	}

	public static bool IsUp
	{
		get
		{
			return curState == State.Normal && lastDownStatus && !curDownStatus;
		}
	}

	public static bool IsClick
	{
		get
		{
			return isClick;
		}
	}
}
