/*
 * Turns mouse-button, scroll-wheel and touch input into one of three gesture states (Normal, Drag,
 * Zoom) and exposes per-call results such as press, release, click, drag offset and zoom ratio.
 * Logic must run before any property is read, once per GUI pass. A change of state is queued in
 * nextState and applied inside the same call by the do-while loop, so the new state's entry reset
 * and handling happen before Logic returns. Entering Normal clears the button history and entering
 * Zoom clears the pinch distances.
 */
using System;
using UnityEngine;

public static class GUITouch {
    /// <summary>
    /// None is used only as the "no pending transition" value of nextState.
    /// </summary>
    enum State {
        None,
        Normal,
        Drag,
        Zoom
    }
    

    static State curState;
    /// <summary>
    /// Starting at Normal makes the first Logic call run the Normal entry reset.
    /// </summary>
    static State nextState = State.Normal;
    
    static bool lastDownStatus = false;
    static bool curDownStatus = false;
    
    /// <summary>
    /// In Normal this holds the press position, and in Drag the previous sample.
    /// </summary>
    static Vector2 lastPos = new Vector2();
    static bool isClick = false;
    static Vector2 dragDelta = new Vector2();
    
    /// <summary>
    /// A distance of zero means no valid two-finger sample yet.
    /// </summary>
    static float lastZoomDis = 0;
    static float curZoomDis = 0;
	static float zoomDelta;
    public static float ZoomDelta {
        get { return zoomDelta; }
    }
    
    /// <summary>
    /// Screen pixels with a top-left origin, set at the start of each Logic call.
    /// </summary>
    public static Vector2 position;
	public static Vector2 DragDelta   
    {
        get { 
			// Converts the pixel offset to GUI units, e.g. an offset of (12,0) with guiScale.x 1.5
			// gives (8,0), or (4,0) when is2X is set.
			return GUI2X.is2X ? dragDelta / 2 / Game.game.guiScale.x : dragDelta / Game.game.guiScale.x; 
		}
    }
    
    public static bool IsNormal
    {
        get { return curState == State.Normal; }
    }

    public static bool IsZoom {
        // Both distances must be non-zero so the ratio in Logic never divides by zero on the first
        // pinch sample.
        get { return (curState == State.Zoom && curZoomDis != 0 && lastZoomDis != 0); }
    }
    
    public static bool IsDown
    {
        // Press, hold-in-Normal and release edges only count in Normal, so releasing after a drag
        // yields neither IsUp nor a click.
        get { return curState == State.Normal &&  lastDownStatus == false && curDownStatus == true; }
    }
    
    public static bool IsHold
    {
        get { return curState == State.Drag || (curState == State.Normal &&  lastDownStatus == true && curDownStatus == true); }
    }
    
    public static bool IsDownOrHold
    {
        get { return IsDown || IsHold; }
    }

    public static bool IsDrag
    {
        get { return curState == State.Drag; }
    }
    
    public static bool IsUp
    {
        get { return curState == State.Normal && lastDownStatus == true && curDownStatus == false; }
    }
    
    public static bool IsClick
    {
        get { return isClick; }
    }
    
    public static bool IsGUIRectClick(Rect guiRect)
    {
        return IsClick && guiRect.Contains(GUI2X.ScreenToGUIPoint(position));
    }
    
    public static void Logic()
    {
        position.x = Input.mousePosition.x;
        // Input.mousePosition has a bottom-left origin, so y is flipped to match GUI coordinates.
        position.y = Screen.height - Input.mousePosition.y;
        
        isClick = false;
        do{
            
        if(nextState != State.None)
        {
            
            curState = nextState;
            nextState = State.None;
            
            switch(curState)
            {
            case State.Normal:
                lastDownStatus = false;
                curDownStatus = false;
                break;
            case State.Zoom:
                lastZoomDis = 0;
                curZoomDis = 0;
                break;
            }
        }
        
        switch(curState)
        {
        case State.Normal:
		// A wheel step fakes a pinch: both distances are 1 so IsZoom holds, the ratio is 1.2 or
		// 0.8, and the state is set directly before returning. With no touches, the next call then
		// queues Normal.
		float mouseWheel = Input.GetAxis("Mouse ScrollWheel");
		if(mouseWheel != 0)
		{
			lastZoomDis = curZoomDis = 1;
			zoomDelta = (mouseWheel > 0) ? 1.2f : 0.8f;
			curState = State.Zoom;
			return;
		}
			
            if(Input.touchCount >= 2)
            {
                nextState = State.Zoom;
            }
            else 
            {
                lastDownStatus = curDownStatus;
                curDownStatus = Input.GetMouseButton(0);
                
                if(IsDown)
                {
                    lastPos = position;
                }
                else if(IsHold)
                {
                    Vector2 curPos = position;                    
                    // lastPos stays at the press point, so this is the total distance since the
                    // press. A press at (100,100) held at (110,100) is 10 pixels, which enters
                    // Drag, and the first dragDelta becomes (10,0).
                    if(Vector2.Distance(lastPos, curPos) >= 8)
                    {
                        nextState = State.Drag;
                    }
                }
                else if(IsUp)
                {
                    isClick = true;
                }
            }
            
            
            break;
            
        case State.Drag:
        
            if(Input.touchCount >= 2)
            {
                nextState = State.Zoom;
            }
            else if(Input.GetMouseButton(0) == false)
            {
                nextState = State.Normal;
            }
            else 
            {
                Vector2 curPos = position;
                
                dragDelta = curPos - lastPos;
                lastPos = curPos;
            }
            break;
            
        case State.Zoom:
            
            // Zoom ends only when every finger is lifted. With one finger left, the distances are
            // cleared so IsZoom is false and zoomDelta keeps its last value.
            if(Input.touchCount == 0)
            {
                nextState = State.Normal;
            } 
            else if(Input.touchCount >= 2)
            {
                
                lastZoomDis = curZoomDis;
                curZoomDis = Vector2.Distance(Input.GetTouch(0).position, Input.GetTouch(1).position); 
                
                if(IsZoom == true)
                {
                    // For example, fingers moving from 160 to 200 pixels apart give a zoomDelta of
                    // 1.25.
                    zoomDelta = curZoomDis / lastZoomDis;
                }
                
            }
			else
			{
				lastZoomDis = curZoomDis = 0;
			}
            
            break;
        
        }
        
        }while(nextState != State.None);

    }
}
