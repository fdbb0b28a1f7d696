/*
 * Shows a centred 280 by 150 popup in which the player picks a whole number between min and max on
 * a ComboSliderUI, snapped down to multiples of interval. The constructor stores the limits and
 * calls Init, which lays out the rects and creates the slider. OnWindow then redraws the count
 * label, slider and buttons on every GUI pass. OK passes the picked value to the callback and
 * closes the popup, while Close only closes it.
 */
using UnityEngine;
using MyGUI;
using Core;

namespace MyGUI
{
    public class GuildSliderUI : WindowUIEx
    {
		private Rect closeRect;
		private Rect okRect;
		private Rect blankRect;
		private Rect lineRect;
		private Rect dataRect;
        private UIResult.Callback callback;
		private int min;
		private int max;
        private int value;
		private GUIStyle textStyle;
		private int interval;
        public GuildSliderUI(string title, int min, int max, int interval, UIResult.Callback callback)
            : base()
        {
            this.callback = callback;
            this.max = max;
            this.min = min;
            this.interval = interval;
            Rect rect = new Rect();
            rect.width = 280;
            rect.height = 150;
            rect.x = Mathf.FloorToInt((Game.screenWidth - rect.width) / 2);
            rect.y = Mathf.FloorToInt((Game.screenHeight - rect.height) / 2);
            Init(rect, title);
        }
		protected override void Init (Rect rect, string title)
		{
			base.Init (rect, title);
			// Bottom row: Close sits flush right, OK 4 px to its left, and the blank box fills the
			// rest. The separator line is 8 px above the row, and the data area ends 4 px above
			// the line.
			closeRect = new Rect (client.width - 80, client.height - 26, 80, 26);
			okRect = new Rect (closeRect.x - 80 - 4, closeRect.y, 80, 26);
			blankRect = new Rect (0, okRect.y, okRect.x - 4 , 26);
			lineRect = new Rect (0, closeRect.y - 8, client.width, 4);
			dataRect = new Rect (0, 0, client.width, lineRect.y - 4);
			textStyle = new GUIStyle (GUIStyles.textFieldWhite);
			textStyle.font = GUIStyles.largeFont;
			textStyle.alignment = TextAnchor.MiddleCenter;
			slider = new ComboSliderUI ();
        }
		private ComboSliderUI slider;
		protected override void OnWindow (bool enabled)
		{
			base.OnWindow (enabled);
			GUI2X.BeginGroup (dataRect, frameStyle);
			Rect rtext = new Rect (8, 4, dataRect.width - 16, 32);
			GUI2X.Label (rtext, title + ": " + value + "/" + max, textStyle);
			Rect rslider = new Rect(16, rtext.y + rtext.height + 18, dataRect.width - 32, 20);
			// value starts at 0 and persists between passes, and the slider hands back the new
			// value each frame.
			value = slider.OnGUI(rslider, value, min, max, interval);
			// Both operands are int, so the division truncates before FloorToInt. For example, 250
			// with interval 100 gives 2 * 100 = 200.
			value = Mathf.FloorToInt(value/interval)*interval;
			GUI2X.EndGroup ();
			
			GUI2X.Box (lineRect, string.Empty, lineStyle);
			GUI2X.Box (blankRect, string.Empty, blankStyle);
			// OK stays disabled while value is 0, so a zero amount is never reported. Clicks are
			// also ignored while cmdLock is set, and GUI.enabled is restored before Close so Close
			// is never greyed out by this rule.
			GUI.enabled = enabled&&value>0;
			if(SoundButton.OnGUI (okRect, "OK", GUIStyles.button)&&!Data.GameData.gameData.cmdLock)
            {
                if (callback != null)
                {
                    callback(new UIResult(UIResult.CMD.OK, value));
                }
                Close();
			}
			GUI.enabled = enabled;
            if (SoundButton.OnGUI(closeRect, "Close", GUIStyles.button))
            {
                Close();
            }
		}
	}
}
