/*
 * Shows a fixed 200×216 centred window with one button per entry in btns. Clicking an entry passes
 * its string to the callback and closes the window. The bottom Close button closes the window
 * without calling the callback.
 */
using UnityEngine;
using System.Collections.Generic;

namespace MyGUI
{
    public class SelectTransLanUI : WindowUIEx
    {
        public delegate void Callback(string lan);

        private Callback callback;

        public SelectTransLanUI(Callback callback)
            : base(new Rect((Game.screenWidth - 200) >> 1, (Game.screenHeight - 216) >> 1, 200, 216), "Translate")
        {
            this.callback = callback;
        }

        /// <summary>
        /// The entries are drawn in list order, and the selected string is passed to the callback
        /// unchanged.
        /// </summary>
        public List<string> btns = new List<string>() { CLOSE, ENGLISH, CHINESE_SIMPLIFIED };

        private const string CLOSE = "";
        private const string ENGLISH = "en";
        private const string CHINESE_SIMPLIFIED = "zh-CN";
        private const string JAPANESE = "ja";

        VList list = new VList(32, 4);

        protected override void OnWindow(bool enabled)
        {
            base.OnWindow(enabled);
            // The list leaves 38 units at the bottom of the client area for the Close row.
            Rect r2 = new Rect(0, 0, client.width, client.height - 38);
            list.OnGUI(enabled, r2, btns,
                (bool enabled2, Rect clip, Rect r1, string data) =>
                {
                    // Row buttons follow the enabled state that VList passes in, and GUI.enabled
                    // is reset afterwards so later controls are not left disabled.
                    GUI.enabled = enabled2;
                    if (SoundButton.OnGUI(r1, data, GUIStyles.button))
                    {
                        if (callback != null) callback(data);
                        Close();
                    }
                    GUI.enabled = true;
                },
                blankStyle
            );

            string cmd = OnGUI_Bottom(new string[] { "Close" }, new bool[] { enabled });
            if (cmd == "Close")
                Close();
        }
    }
}
