/*
 * Shows a centred 300 by 180 window where the player edits a message and then posts it to
 * Facebook, logs out, or closes. Each OnWindow pass draws the text area above a row of Logout,
 * Share and Close buttons. The pressed button closes the window and reports once through the
 * callback: true only after a post is requested, false for logout or close. An empty message makes
 * Share do nothing, so the window stays open.
 */
using UnityEngine;
using Data;
using MyGUI;
using MyGUI.Share;

namespace MyGUI
{
    public class FBPostUI : WindowUIEx
    {
        public delegate void Callback(bool success);
        private const string BTN_LOGOUT = "Logout";
        private const string BTN_SHARE = "Share";
        private const string BTN_CLOSE = "Close";
        private string[] btns = new string[] { BTN_LOGOUT, BTN_SHARE, BTN_CLOSE };
        /// <summary>
        /// Starts as the constructor's message and is replaced each frame by what the text area
        /// returns, so the post carries the player's edits.
        /// </summary>
        private string text = string.Empty;
        private GUIStyle textfieldStyle;
        private Callback callback;

        /// <summary>
        /// Centres the window, e.g. a 960-wide screen gives x = (960 - 300) / 2 = 330.
        /// </summary>
        public FBPostUI(string msg, Callback callback)
          : base(new Rect((Game.screenWidth - 300) / 2, (Game.screenHeight - 180) / 2, 300, 180), "Share to Facebook")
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

            // OnGUI_Bottom returns the label of the button clicked this frame, and the cases match
            // it against the same constants held in btns; any other value matches no case.
            switch (OnGUI_Bottom(btns, new bool[] { enabled, enabled, enabled }))
            {
                case BTN_LOGOUT:
                    // Reports false after logging out, so ShareUI's FacebookCallback sends no
                    // share command.
                    AccountData.facebook.Logout();
                    Close();
                    if (callback != null)
                        callback(false);
                    break;
                case BTN_SHARE:
                    if (!string.IsNullOrEmpty(text))
                    {
                        // Posts the edited text with fixed link, picture and caption arguments;
                        // the callback's true follows at once, so it means the post was requested,
                        // not confirmed.
                        FacebookBinding.postMessageWithLink(text,
                                "http://itunes.apple.com/us/app/world-of-star/id439608299?ls=1&mt=8",
                                "http://a1644.phobos.apple.com/us/r30/Purple/ec/16/ee/mzl.ktyhstdh.png",
                                "World of Star", " ", " "
                            );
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
