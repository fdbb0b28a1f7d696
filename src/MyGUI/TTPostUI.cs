/*
 * Twitter counterpart of FBPostUI: a centred 300 by 180 window with an editable message and
 * Logout, Share and Close buttons. The pressed button closes the window and reports once through
 * the callback, true only when a non-empty message is published and false for logout or close; an
 * empty message keeps the window open.
 */
using UnityEngine;
using Data;
using MyGUI;
using MyGUI.Share;

namespace MyGUI
{
    public class TTPostUI : WindowUIEx
    {
        /// <summary>
        /// ShareUI's TwitterkCallback sends its share command only on true.
        /// </summary>
        public delegate void Callback(bool success);
        private const string BTN_LOGOUT = "Logout";
        private const string BTN_SHARE = "Share";
        private const string BTN_CLOSE = "Close";
        private string[] btns = new string[] { BTN_LOGOUT, BTN_SHARE, BTN_CLOSE };
        /// <summary>
        /// Holds the player's edits, since TextArea returns the updated string each frame.
        /// </summary>
        private string text = string.Empty;
        private GUIStyle textfieldStyle;
        private Callback callback;

        /// <summary>
        /// Centres the window, e.g. a 640-high screen gives y = (640 - 180) / 2 = 230.
        /// </summary>
        public TTPostUI(string msg, Callback callback)
            : base(new Rect((Game.screenWidth - 300) / 2, (Game.screenHeight - 180) / 2, 300, 180), "Share to Twitter")
        {
            text = msg;
            this.callback = callback;
            textfieldStyle = new GUIStyle();
            textfieldStyle.font = GUIStyles.midFont;
            textfieldStyle.normal.background = Resources.Load("gui/textfield/bg") as Texture2D;
            textfieldStyle.normal.textColor = Color.white;
            textfieldStyle.alignment = TextAnchor.UpperLeft;
            textfieldStyle.border = new RectOffset(3, 3, 3, 3);
            textfieldStyle.padding = new RectOffset(4, 4, 0, 0);
            textfieldStyle.wordWrap = true;
        }

        protected override void OnWindow(bool enabled)
        {
            base.OnWindow(enabled);
            GUI.enabled = enabled;
            Rect rect = new Rect(0, 0, client.width, client.height - 38);
            text = GUI2X.TextArea(rect, text, 140, textfieldStyle);

            rect.y = 40;
            rect.height = 20;
            rect.width = 80;

            // Only the label returned for this frame's click matches a case; any other value does
            // nothing.
            switch (OnGUI_Bottom(btns, new bool[] { enabled, enabled, enabled }))
            {
                case BTN_LOGOUT:
                    // Logging out reports false, so no share reward is requested.
                    AccountData.twitter.Logout();
                    Close();
                    if (callback != null)
                        callback(false);
                    break;
                case BTN_SHARE:
                    if (!string.IsNullOrEmpty(text))
                    {
                        // Publishes the edited text; the callback's true follows at once, without
                        // waiting for a result.
                        TwitterBinding.publishStream(text);
                        Close();
                        if (callback != null)
                            callback(true);
                    }
                    break;
                case BTN_CLOSE:
                    Close();
                    if (callback != null)
                        callback(false);
                    break;
            }
        }
    }
}
