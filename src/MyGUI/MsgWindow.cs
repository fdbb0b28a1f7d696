/*
 * Shows a message box popup with wrapped, centered text and an optional row of buttons; pressing
 * one calls back with its label and the caller's args, then closes the box. The static Show
 * overloads first close any box still tracked in instance, so at most one box opened through Show
 * is tracked at a time. SetTimeout can close a box on its own, without a callback.
 */
using Core;
using UnityEngine;

namespace MyGUI
{
    public class MsgWindow : WindowUI
    {
        public class Result
        {
            public string result;
            public object args;

            public Result(string result, object args)
            {
                this.result = result;
                this.args = args;
            }
        }

        public delegate void Callback(Result r);

        /// <summary>
        /// Box most recently opened through Show; CloseAll closes it and clears the reference.
        /// </summary>
        private static MsgWindow instance;
        private GUIStyle labelStyle;
        private GUIStyle buttonStyle = GUIStyles.button;
        protected string content;
        private string[] btns;
        private Callback callback;
        private object args;

        private Timer timeout;

        /// <summary>
        /// Default 200x120 box centered on screen, where &gt;&gt; 1 halves the leftover space: a
        /// 480x320 screen gives position (140,100).
        /// </summary>
        public MsgWindow(string content, object args, Callback callback, string[] btns)
            : this(new Rect((Game.screenWidth - 200) >> 1, (Game.screenHeight -  120) >> 1, 200, 120), content, args, callback, btns)
        {
        }

        public MsgWindow(Rect rect, string content, object args, Callback callback, string[] btns)
            : base(rect, "Message")
        {
            labelStyle = new GUIStyle();
            labelStyle.normal.textColor = Color.white;
            labelStyle.alignment = TextAnchor.MiddleCenter;
            labelStyle.wordWrap = true;

            this.content = content;
            this.callback = callback;
            this.args = args;
            this.btns = btns;
        }

        public static MsgWindow Show(string content, object args, Callback callback, params string[] btns)
        {
            CloseAll();
            instance = new MsgWindow(content, args, callback, btns);
            Game.game.popupManager.AddPopup(instance);
            return instance;
        }

        public static MsgWindow Show(Rect rect, string content, object args, Callback callback, params string[] btns)
        {
            CloseAll();
            instance = new MsgWindow(rect, content, args, callback, btns);
            Game.game.popupManager.AddPopup(instance);
            return instance;
        }

        public static void CloseAll()
        {
            if (instance != null)
            {
                instance.Close();
                instance = null;
            }
        }

        /// <summary>
        /// The box closes on the pass where the timer's Logic reports true; no callback is made in
        /// that case.
        /// </summary>
        public void SetTimeout(int timeout)
        {
            this.timeout = new Timer(timeout, 1);
            this.timeout.Start();
        }

        protected override void OnWindow(bool enabled)
        {
            base.OnWindow(enabled);

            if (timeout != null && timeout.Logic())
            {
                Close();
            }

            string result = null;
            // Without buttons the text fills the whole client area, and the box closes only
            // through a timeout or from outside.
            if (btns == null || btns.Length == 0)
            {
                GUI2X.Label(new Rect(0, 0, client.width, client.height), content, labelStyle);
            }
            else
            {
                const int width = 64;
                const int height = 26;
                GUI2X.Label(new Rect(0, 0, client.width, client.height - height - 8), content, labelStyle);
                // Buttons are 64 wide, with equal gaps at both ends and between them: for client
                // width 200 and two buttons the gap is (200 - 128) / 3 = 24, placing them at x 24
                // and 112.
                int space = (int)((client.width - width * btns.Length) / (btns.Length + 1));
                int x = space;
                int y = (int)(client.height - height);
                // GUI.enabled is saved and restored so disabling these buttons does not carry over
                // into later drawing.
                bool e = GUI.enabled;
                GUI.enabled = enabled;
                for (int i = 0; i < btns.Length; ++i)
                {
                    if (SoundButton.OnGUI(new Rect(x, y, width, height), btns[i], buttonStyle))
                    {
                        result = btns[i];
                    }
                    x += width + space;
                }
                GUI.enabled = e;
                // The callback runs before Close, so it can still work with this box, as
                // MonsterMapUI2's callback does when it removes it from the popup manager.
                if (result != null)
                {
                    if (callback != null)
                    {
                        callback(new Result(result, args));
                    }
                    result = null;
                    Close();
                }
            }
        }
    }
}
