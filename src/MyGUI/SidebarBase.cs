/*
 * Slides a panel in from the right screen edge and out again, using a small state machine that
 * advances once per OnGUI call. TransToShow, TransToHide and Close only record a request in
 * nextState. OnGUI applies that request at the start of its next call, stamps the start time and
 * plays a slide sound, then runs the handler for the current state. The slide handlers move rect.x
 * by elapsed time and queue the end state, so arriving takes effect one call later. Subclasses
 * draw content by overriding OnSidebar, inside a group placed at client.
 */
using UnityEngine;

namespace MyGUI
{
    public class SidebarBase
    {
        /// <summary>
        /// Node marks "no pending change" in nextState; Hide and Close draw nothing in OnGUI.
        /// </summary>
        public enum State
        {
            Node,
            Hide,
            TransToShow,
            Show,
            TransToHide,
            Closing,
            Close
        }
        public State curState;
        /// <summary>
        /// Starts as Hide, so the first OnGUI call moves curState from its default (Node, the first
        /// member) to Hide.
        /// </summary>
        public State nextState = State.Hide;

        public Rect rect;
        /// <summary>
        /// Inset 8 units on every side of rect: a 300x200 rect gives client (8, 8, 284, 184).
        /// </summary>
        public Rect client;

        private GUIStyle bgStyle;
        private GUIStyle shadow;
        /// <summary>
        /// Time.time of the previous slide step; the gap to the current time scales each step's
        /// movement.
        /// </summary>
        private float lastTime;

        public SidebarBase(Rect rect)
        {
            Init(rect);
        }
        /// <summary>
        /// Does not call Init, so rect, client and both styles stay unset until a subclass calls
        /// Init itself.
        /// </summary>
        public SidebarBase()
        {

        }

        /// <summary>
        /// Called from the base constructor, so an override runs before the subclass constructor
        /// body.
        /// </summary>
        protected virtual void Init(Rect rect)
        {
            this.rect = rect;
            this.client = new Rect(8, 8, rect.width - 16, rect.height - 16);
            bgStyle = new GUIStyle();
            bgStyle.border = new RectOffset(0, 0, 2, 2);
            bgStyle.normal.background = Resources.Load("gui/sideBar/bg2") as Texture2D;
            shadow = new GUIStyle();
            shadow.normal.background = Resources.Load("gui/window/shadow") as Texture2D;
            shadow.border = new RectOffset(10, 10, 10, 10);
            // An overflow of 8 lets the shadow texture spread 8 units beyond rect on every side.
            shadow.overflow = new RectOffset(8, 8, 8, 8);
        }

        /// <summary>
        /// Ignored when already shown or sliding in; otherwise it overwrites any pending request,
        /// so the last request made before OnGUI wins.
        /// </summary>
        public void TransToShow()
        {
            if (curState != State.Show && curState != State.TransToShow)
            {
                nextState = State.TransToShow;
            }
        }
        public void TransToHide()
        {
            if (curState != State.Hide && curState != State.TransToHide)
            {
                nextState = State.TransToHide;
            }
        }
        /// <summary>
        /// The panel slides off screen first and reaches Close only after that slide ends.
        /// </summary>
        public virtual void Close()
        {
            if (curState != State.Close && curState != State.Closing)
            {
                nextState = State.Closing;
            }
        }
        public virtual bool OnGUI(bool enabled)
        {
            // Applies a pending request once: curState takes it and nextState goes back to Node,
            // so the time stamp and sound below happen once per transition.
            if (nextState != State.Node)
            {
                curState = nextState;
                nextState = State.Node;

                switch (curState)
                {
                    case State.TransToHide:
                    case State.Closing:
                        {
                            // Resetting lastTime makes the first slide step start from zero
                            // elapsed time, not from a stamp left by an earlier slide.
                            lastTime = Time.time;
                            Game.sfxSource.PlayOneShot(Sound.sliderOut);
                        } break;
                    case State.TransToShow:
                        {
                            lastTime = Time.time;
                            Game.sfxSource.PlayOneShot(Sound.sliderIn);
                        } break;
                }
            }
            // Hide and Close have no case here, so nothing is drawn in those states.
            switch (curState)
            {
                case State.TransToShow:
                    {
                        TransToShow_OnGUI(enabled);
                    } break;
                case State.Show:
                    {
                        Show_OnGUI(enabled);
                    } break;
                case State.TransToHide:
                    {
                        TransToHide_OnGUI(enabled);
                    } break;
                case State.Closing:
                    {
                        Closing_OnGUI(enabled);
                    } break;
            }
            // True only on the call after the closing slide has queued Close.
            return curState == State.Close;
        }

        /// <summary>
        /// Draws the shadow, then the background group and the client group, so OnSidebar
        /// coordinates are relative to client's top-left corner.
        /// </summary>
        private void _OnGUI(bool enabled)
        {
            GUI.enabled = true;
            GUI2X.Box(rect, string.Empty, shadow);
            GUI2X.BeginGroup(rect, bgStyle);
            GUI2X.BeginGroup(client);
            OnSidebar(enabled);
            GUI2X.EndGroup();
            GUI2X.EndGroup();
            GUI.enabled = true;
        }

        protected virtual void OnSidebar(bool enabled)
        {
        }

        private void Show_OnGUI(bool enabled)
        {
            _OnGUI(enabled);
        }
        private void TransToShow_OnGUI(bool enabled)
        {
            // Slides left at 2000 units per second: if 0.016 s passed since the last step, rect.x
            // drops by 32.
            if (rect.x > (Game.screenWidth - rect.width))
            {
                rect.x -= (Time.time - lastTime) * 2000;
                lastTime = Time.time;
            }
            // A separate check, not an else, so an overshoot in the same step snaps to the right
            // edge at once; Show takes effect on the next OnGUI call.
            if (rect.x <= (Game.screenWidth - rect.width))
            {
                rect.x = Game.screenWidth - rect.width;
                nextState = State.Show;
            }
            // Content is drawn with enabled false while the panel moves.
            _OnGUI(false);
        }
        private void TransToHide_OnGUI(bool enabled)
        {
            // Moves right at the same rate until the left edge reaches screenWidth, which puts the
            // panel fully off screen.
            if (rect.x < Game.screenWidth)
            {
                rect.x += (Time.time - lastTime) * 2000;
                lastTime = Time.time;
            }
            if (rect.x >= Game.screenWidth)
            {
                rect.x = Game.screenWidth;
                nextState = State.Hide;
            }
            _OnGUI(false);
        }
        /// <summary>
        /// Same slide as TransToHide, but it ends in Close, which makes OnGUI return true.
        /// </summary>
        private void Closing_OnGUI(bool enabled)
        {
            if (rect.x < Game.screenWidth)
            {
                rect.x += (Time.time - lastTime) * 2000;
                lastTime = Time.time;
            }
            if (rect.x >= Game.screenWidth)
            {
                rect.x = Game.screenWidth;
                nextState = State.Close;
            }
            _OnGUI(false);
        }
    }


    /// <summary>
    /// Adds three white text styles that differ only in alignment, plus fields for several styles
    /// from GUIStyles.
    /// </summary>
    public class SidebarBaseEx : SidebarBase
    {
        protected GUIStyle textStyleL;
        protected GUIStyle textStyleM;
        protected GUIStyle textStyleR;

        /// <summary>
        /// C# runs field initializers before the base constructor, so these fields already hold
        /// values when the overridden Init runs.
        /// </summary>
        protected GUIStyle bannerStyle = GUIStyles.bannerStyle;
        protected GUIStyle frameStyle = GUIStyles.frameStyle;
        protected GUIStyle lineStyle = GUIStyles.lineStyle;
        protected GUIStyle blankStyle = GUIStyles.blankStyle;

        public SidebarBaseEx(Rect rect)
            : base(rect)
        {

        }
        public SidebarBaseEx()
        {

        }
        /// <summary>
        /// textStyleM and textStyleR are copied from textStyleL, so they keep its overflow clipping
        /// and change only the alignment.
        /// </summary>
        protected override void Init(Rect rect)
        {
            base.Init(rect);

            textStyleL = new GUIStyle(GUIStyles.textFieldWhite);
            textStyleL.alignment = TextAnchor.MiddleLeft;
            textStyleL.clipping = TextClipping.Overflow;
            textStyleM = new GUIStyle(textStyleL);
            textStyleM.alignment = TextAnchor.MiddleCenter;
            textStyleR = new GUIStyle(textStyleL);
            textStyleR.alignment = TextAnchor.MiddleRight;
        }
    }
}
