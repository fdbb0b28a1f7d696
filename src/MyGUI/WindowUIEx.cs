using UnityEngine;

namespace MyGUI
{
    /// <summary>
    /// Window with left, centred and right text styles built on top of the base Init, and the
    /// row of buttons along the bottom of the client area.
    /// </summary>
    public class WindowUIEx : WindowUI
    {
        protected GUIStyle textStyleL;
        protected GUIStyle textStyleM;
        protected GUIStyle textStyleR;

        protected GUIStyle bannerStyle = GUIStyles.bannerStyle;
        protected GUIStyle frameStyle = GUIStyles.frameStyle;
        protected GUIStyle lineStyle = GUIStyles.lineStyle;
        protected GUIStyle blankStyle = GUIStyles.blankStyle;

        public WindowUIEx(Rect rect, string title)
            : base(rect, title)
        {

        }
        public WindowUIEx()
        {

        }
        /// <summary>
        /// The copies are made after base.Init so the derived styles exist whenever the window is
        /// built with a rect.
        /// </summary>
        protected override void Init(Rect rect, string title)
        {
            base.Init(rect, title);

            textStyleL = new GUIStyle(GUIStyles.textFieldWhite);
            textStyleL.alignment = TextAnchor.MiddleLeft;
            textStyleL.clipping = TextClipping.Overflow;
            textStyleM = new GUIStyle(textStyleL);
            textStyleM.alignment = TextAnchor.MiddleCenter;
            textStyleR = new GUIStyle(textStyleL);
            textStyleR.alignment = TextAnchor.MiddleRight;
        }

        protected string OnGUI_Bottom(string[] btns, params bool[] enabled)
        {
            return OnGUI_Bottom(btns, enabled, null);
        }

        /// <summary>
        /// Draws the bottom bar: a line across the client 8 above the buttons, then the 80x26
        /// buttons in order, right-aligned 4 apart, and a blank filling the row to their left. The
        /// bar takes the bottom 38 of the client. enabled and styles hold one entry per button
        /// (styles may be null for the plain button). Returns the label pressed, or null.
        /// </summary>
        protected string OnGUI_Bottom(string[] btns, bool[] enabled, GUIStyle[] styles)
        {
            string result = null;
            Rect r = new Rect(client.width - (80 + 4) * btns.Length + 4, client.height - 26, 80, 26);

            GUI2X.Box(new Rect(0, r.y - 8, client.width, 4), string.Empty, lineStyle);
            if (r.x - 4 > 0)
            {
                GUI2X.Box(new Rect(0, r.y, r.x - 4, r.height), string.Empty, blankStyle);
            }
            for (int i = 0; i < btns.Length; i++)
            {
                GUI.enabled = enabled[i];
                if (SoundButton.OnGUI(r, btns[i], styles == null ? GUIStyles.button : styles[i]))
                {
                    result = btns[i];
                }
                r.x += r.width + 4;
            }
            GUI.enabled = true;
            return result;
        }
    }
}
