/*
 * Holds two chat helpers. ChatTargetMenu is a four-button menu that slides up from its anchor rect
 * and back down, driven by a small state machine. Setting Visible only queues a transition, which
 * OnGUI applies at the start of the next frame before drawing the matching phase. Picking an item
 * hides the menu and hands the item to the callback; the item is the button index cast to
 * ChatUI.Target. ChatTargetUI is a centred dialog with a name field, where OK passes the typed
 * name to its callback and Cancel passes null, and both close the dialog.
 */
using System.Collections.Generic;
using UnityEngine;

using Core;

namespace MyGUI
{
    public class ChatTargetMenu
    {
        public Rect rect;
        State curState;
        /// <summary>
        /// curState starts at the enum's first value, None, which Visible reports as visible. The
        /// queued Hide replaces it on the first OnGUI call.
        /// </summary>
        State nextState = State.Hide;
        /// <summary>
        /// Index i is cast to ChatUI.Target when drawing, so entries 0–3 correspond to that enum's
        /// four values.
        /// </summary>
        Rect[] itemRects = new Rect[4];

        public delegate void Callback(ChatUI.Target item);

        public enum State
        {
            None,
            Hide,
            TransToShow,
            Show,
            TransToHide
        }

        public ChatTargetMenu(Rect rect)
        {
            for (int i = itemRects.Length - 1; i >= 0; --i)
            {
                // All items start stacked on the anchor with height 24. The show animation spreads
                // them upward from there.
                itemRects[i] = new Rect(rect.x, rect.y, rect.width, 24);
            }

            this.rect = rect;
        }

        public bool Visible
        {
            get
            {
                return curState != State.Hide;
            }
            set
            {
                // A request is ignored when the menu is already showing or heading there, so
                // setting the same value repeatedly does not restart an animation.
                if (value)
                {
                    if (curState != State.Show && curState != State.TransToShow)
                    {
                        nextState = State.TransToShow;
                    }
                }
                else
                {
                    if(curState != State.Hide && curState != State.TransToHide)
                    {
                        nextState = State.TransToHide;
                    }
                }
            }
        }

	    public void OnGUI(Callback callBack)
	    {
                // None marks that no change is pending. Applying the queued state here, before
                // drawing, keeps the state fixed for the rest of the frame.
                if (nextState != State.None)
                {
                    curState = nextState;
                    nextState = State.None;
                }

                // Hide and None fall through the switch and draw nothing.
                switch (curState)
                {
                    case State.TransToShow:
                        {
                            TransToShow_Render();
                        }
                        break;
                    case State.TransToHide:
                        {
                            TransToHide_Render();
                        }
                        break;
                    case State.Show:
                        {
                            RenderMenu(true, callBack);
                        }
                        break;
                }
	    }

        void TransToHide_Render()
        {
            bool complete = true;
            // Each item moves down toward the anchor by deltaTime × 500 × (4 − i) / 4. Item 0
            // moves at full speed and item 3 at a quarter of it. The phase completes once every
            // item is clamped to rect.y.
            for (int i = itemRects.Length - 1; i >= 0; --i)
            {
                if (itemRects[i].y < rect.y)
                {
                    itemRects[i].y += (Time.deltaTime * 500 * (itemRects.Length - i) / itemRects.Length);
                }

                if (itemRects[i].y >= rect.y)
                {
                    itemRects[i].y = rect.y;
                }
                else
                {
                    complete = false;
                }
            }

            // Hide is queued rather than set, so this frame still renders the collapsed buttons.
            if (complete)
            {
                nextState = State.Hide;
            }

            // Buttons are drawn disabled, with no callback, during both animations, so they cannot
            // be picked mid-slide.
            RenderMenu(false, null);
        }
        
        void TransToShow_Render()
        {
            bool complete = true;
            
            for (int i = itemRects.Length - 1; i >= 0; --i)
            {
                // Item i's resting y is 28 × (4 − i) above the anchor. Item 3 rises 28 and item 0
                // rises 112, which leaves 4 pixels between the 24-pixel buttons.
                float cy = rect.y - 28 * (itemRects.Length - i);
                if (itemRects[i].y > cy)
                {
                    itemRects[i].y -= (Time.deltaTime * 500 * (itemRects.Length - i) / itemRects.Length);
                }

                if (itemRects[i].y <= cy)
                {
                    itemRects[i].y = cy;
                }
                else
                {
                    complete = false;
                }
            }

            if (complete)
            {
                nextState = State.Show;
            }

            RenderMenu(false, null);
        }

        void RenderMenu(bool itemEnabled, Callback callBack)
        {
            // The incoming GUI.enabled is saved and restored, so the menu's own disabling does not
            // leak to later controls.
            bool guiEnabled = GUI.enabled;

            GUI.enabled = itemEnabled && guiEnabled;

            for (int i = itemRects.Length - 1; i >= 0; --i)
            {
                ChatUI.Target item = (ChatUI.Target)i;
                if (SoundButton.OnGUI(itemRects[i], item.ToString(), GUIStyles.button))
                {
                    // Setting Visible to false queues the hide transition before the callback
                    // runs.
                    Visible = false;
                    if (callBack != null)
                    {
                        callBack(item);
                    }
                }
            }

            GUI.enabled = guiEnabled;
        }
    }

	
    public class ChatTargetUI : MyGUI.WindowUIEx
    {
        public string name;
        Callback callback;
        GUIStyle textfieldStyle;

        public delegate void Callback(string name);


        /// <summary>
        /// The window is 240×140 and centred on the screen.
        /// </summary>
        public ChatTargetUI(string name, Callback callback)
            : base(new Rect((Game.screenWidth-240)/2, (Game.screenHeight-140)/2, 240,140), "Chat with")
        {
            this.name = name;
            this.callback = callback;

            textfieldStyle = new GUIStyle();
            textfieldStyle.font = GUIStyles.midFont;
            textfieldStyle.normal.background = Resources.Load("gui/textfield/bg") as Texture2D;
            textfieldStyle.normal.textColor = Color.white;
            textfieldStyle.alignment = TextAnchor.MiddleLeft;
            textfieldStyle.border = new RectOffset(3, 3, 3, 3);
            textfieldStyle.padding = new RectOffset(4, 4, 0, 0);
        }

        protected override void OnWindow(bool enabled)
        {
            base.OnWindow(enabled);

            // The 26-pixel input row is vertically centred within the client height minus 38.
            Rect rect = new Rect(0, (client.height - 38-26)/2, client.width, 26);
            GUI2X.BeginGroup(rect);

            Rect rect2 = new Rect(0, 0, 80, rect.height);
            GUI2X.Label(rect2, "Enter name: ", textStyleL);

            // The text field starts right after the 80-pixel label and fills the rest of the row.
            rect2.x = rect2.xMax;
            rect2.width = rect.width - rect2.x;
            name = GUI2X.TextField(rect2, name, textfieldStyle);

            GUI2X.EndGroup();

            // The switch matches the returned text against the two button labels. Any other result
            // does nothing this frame.
            switch (OnGUI_Bottom(new string[] { "OK", "Cancel" }, new bool[] { enabled, enabled }))
            {
                case "OK":
                    {
                        if (callback != null)
                            callback(name);
                        Close();
                    }
                    break;
                case "Cancel":
                    {
                        if (callback != null)
                            callback(null);
                        Close();
                    }
                    break;
            }
        }
    }
}
