using UnityEngine;

namespace MyGUI
{
    /// <summary>
    /// Base of every popup window. The PopupManager draws it each frame; callers request a state
    /// and OnGUI applies it at the start of the next frame. The window fades in (Showing), stays
    /// (Show), fades out (Closing) and reports Close, after which the manager drops it.
    /// </summary>
    public class WindowUI
    {
        public enum State
        {
            None,
            Showing,
            Show,
            Closing,
            Close
        }

        /// <summary>
        /// Window background shared by every window; built by the first Init.
        /// </summary>
        public static GUIStyle bg;
        private static GUIStyle shadow;

        /// <summary>
        /// client is the content area, relative to rect: 8 in from the sides and the bottom, 28
        /// down from the top where the title sits.
        /// </summary>
        public Rect rect;
        public Rect client;

        protected string title;
        protected GUIStyle titleStyle;

        /// <summary>
        /// Time of the last transition step; the fade moves by the time since then.
        /// </summary>
        protected float lastTime;
        /// <summary>
        /// None in nextState means no pending change. A new window starts Showing on its first
        /// OnGUI; Show() style callers set nextState = Showing again to reopen a closed one.
        /// </summary>
        protected State curState;
        protected State nextState = State.Showing;

        /// <summary>
        /// The window covers the screen alone: once it is shown, the PopupManager stops drawing
        /// the windows beneath it until it starts closing.
        /// </summary>
        public bool mono;

        private float alpha;

        public WindowUI()
        {

        }
        public WindowUI(Rect rect, string title)
        {
            Init(rect, title);
        }

        protected virtual void Init(Rect rect, string title)
        {
            this.title = title;
            ResetRect(rect);

            if (bg == null)
            {
                bg = new GUIStyle();
                bg.normal.background = Resources.Load("gui/window/bg") as Texture2D;
                bg.border = new RectOffset(8, 8, 28, 8);
                shadow = new GUIStyle();
                shadow.normal.background = Resources.Load("gui/window/shadow") as Texture2D;
                shadow.border = new RectOffset(10, 10, 10, 10);
                shadow.overflow = new RectOffset(8, 8, 8, 8);
            }
            titleStyle = new GUIStyle(GUIStyles.textFieldWhite);
            titleStyle.font = GUIStyles.largeFont;
            titleStyle.normal.textColor = GUIStyles.ColorSp;
            titleStyle.wordWrap = false;
            titleStyle.clipping = TextClipping.Clip;
        }

        /// <summary>
        /// Moves or resizes the window and derives client from the new rect.
        /// </summary>
        protected void ResetRect(Rect rect)
        {
            this.rect = rect;
            this.client = new Rect(8, 28, rect.width - 16, rect.height - 36);
        }

        public bool IsShown
        {
            get { return curState == State.Show && nextState == State.None; }
        }
        public bool IsShowing
        {
            get { return curState == State.Showing || nextState == State.Showing; }
        }
        /// <summary>
        /// Also true while a Close is still pending, so a window closed this frame is not used
        /// again before its next OnGUI.
        /// </summary>
        public bool IsClosingOrClosed
        {
            get
            {
                return curState == State.Closing || curState == State.Close
                    || nextState == State.Closing || nextState == State.Close;
            }
        }

        public void AddToPopup()
        {
            Game.game.popupManager.AddPopup(this);
        }

        public virtual void Close()
        {
            // Repeated Close calls during the fade-out do not restart it.
            if (curState != State.Close && curState != State.Closing)
            {
                nextState = State.Closing;
            }
        }

        public virtual bool OnGUI(bool enabled)
        {
            return OnGUI(enabled, bg, shadow);
        }

        protected bool OnGUI(bool enabled, GUIStyle bg, GUIStyle shadow)
        {
            // The pending state is applied once; the entry hooks and the start time are taken only
            // on the frame it changes.
            if (nextState != State.None)
            {
                curState = nextState;
                nextState = State.None;

                switch (curState)
                {
                    case State.Showing:
                        {
                            lastTime = Time.time;
                            OnShow();
                        } break;
                    case State.Closing:
                        {
                            lastTime = Time.time;
                        } break;
                    case State.Close:
                        {
                            OnClosed();
                        } break;
                }
            }
            switch (curState)
            {
                case State.Showing:
                    {
                        // Fades in over 0.2 s; the content is drawn disabled meanwhile.
                        alpha += (Time.time - lastTime) * 5;
                        lastTime = Time.time;
                        if (alpha >= 1)
                        {
                            alpha = 1;
                            nextState = State.Show;
                        }
                        _OnGUI(false, bg, shadow);
                    } break;
                case State.Show:
                    {
                        alpha = 1;
                        _OnGUI(enabled, bg, shadow);
                    } break;
                case State.Closing:
                    {
                        // Fades out from wherever the fade-in was, so closing a window that never
                        // showed ends at once.
                        alpha -= (Time.time - lastTime) * 5;
                        lastTime = Time.time;
                        if (alpha <= 0)
                        {
                            alpha = 0;
                            nextState = State.Close;
                        }
                        _OnGUI(false, bg, shadow);
                    } break;
            }
            // True only after the fade-out from Closing has finished.
            return curState == State.Close;
        }

        private void _OnGUI(bool enabled, GUIStyle bg, GUIStyle shadow)
        {
            Color color = GUI.color;
            GUI.color = new Color(color.r, color.g, color.b, color.a * alpha);
            GUI.enabled = true;
            GUI2X.Box(rect, string.Empty, shadow);
            GUI2X.BeginGroup(rect, bg);
            GUI2X.Label(new Rect(8, 4, rect.width - 16, 20), title, titleStyle);
            OnGUIStart(enabled);
            GUI2X.BeginGroup(client);
            OnWindow(enabled);
            GUI2X.EndGroup();
            GUI2X.EndGroup();
            GUI.enabled = true;
            GUI.color = color;
        }

        /// <summary>
        /// Draws on the frame, outside the client area (close buttons, banners); called before
        /// OnWindow, in rect coordinates.
        /// </summary>
        protected virtual void OnGUIStart(bool enabled)
        {
        }

        /// <summary>
        /// Draws the content, in client coordinates.
        /// </summary>
        protected virtual void OnWindow(bool enabled)
        {
        }

        /// <summary>
        /// Called once each time the window starts showing, before its first draw.
        /// </summary>
        protected virtual void OnShow()
        {
        }

        /// <summary>
        /// Called once when the fade-out has finished, on the frame the manager drops the window.
        /// </summary>
        protected virtual void OnClosed()
        {
        }
    }
}
