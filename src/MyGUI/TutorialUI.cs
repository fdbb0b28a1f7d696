/*
 * Shows tutorial text in a small centred window with an OK button. Either constructor sizes and
 * centres the window and then calls Init, which lays out the bottom button row. OnWindow draws the
 * scrolling text above that row; on OK it closes the window and reports CMD.OK to the optional
 * callback.
 */
using UnityEngine;
using Data;

namespace MyGUI
{
    public class TutorialUI : WindowUIEx
    {
        private string desc;

        private Rect lineRect;
        private Rect blankRect;
        private Rect closeRect;

        private ScrollLabel descLabel;

        private UIResult.Callback callback = null;

        /// <summary>
        /// Plain text box, 320 by 200, centred and rounded down to whole pixels; it has no
        /// callback.
        /// </summary>
        public TutorialUI(string desc)
        {
            this.desc = desc;

            Rect r = new Rect();
            r.width = 320;
            r.height = 200;
            r.x = Mathf.FloorToInt((Game.screenWidth - r.width) / 2f);
            r.y = Mathf.FloorToInt((Game.screenHeight - r.height) / 2f);

            this.Init(r, "Tutorial");
        }

        /// <summary>
        /// Script-driven box, 150 high instead of 200. Its callback fires with CMD.OK when OK is
        /// pressed.
        /// </summary>
        public TutorialUI(TutorialScript script, UIResult.Callback callback)
        {
            this.callback = callback;
            this.desc = script.desc;

            Rect r = new Rect();
            r.width = 320;
            r.height = 150;
            r.x = Mathf.FloorToInt((Game.screenWidth - r.width) / 2f);
            r.y = Mathf.FloorToInt((Game.screenHeight - r.height) / 2f);

            this.Init(r, "Tutorial");
        }

        /// <summary>
        /// Init rects etc.
        /// </summary>
        /// <param name="rect">Rect.</param>
        /// <param name="title">Title.</param>
        protected override void Init(Rect rect, string title)
        {
            base.Init(rect, title);

            // Bottom row: an 80 by 26 OK button at the right and a filler box to its left, ending
            // 4 before the button. A 4 high divider sits 8 above the row.
            closeRect = new Rect(client.width - 80, client.height - 26, 80, 26);

            blankRect = new Rect(0, closeRect.y, closeRect.x - 4, 26);

            lineRect = new Rect(0, closeRect.y - 8, client.width, 4);

            descLabel = new ScrollLabel();
        }

        protected override void OnWindow(bool enabled)
        {
            // The text area fills the client width from the top down to 4 above the divider.
            Rect r = new Rect(0, 0, client.width, lineRect.y - 4);

            descLabel.OnGUI(r, desc, new RectOffset(8, 8, 8, 8), frameStyle, textStyleL, enabled);
            GUI2X.Box(lineRect, string.Empty, lineStyle);

            GUI2X.Box(blankRect, string.Empty, blankStyle);

            GUI.enabled = enabled;

            if (SoundButton.OnGUI(closeRect, "OK" , GUIStyles.button))
            {
                if (!enabled) return;

                Close();

                if (callback != null)
                    callback(new UIResult(UIResult.CMD.OK, null));
            }
        }
    }
}
