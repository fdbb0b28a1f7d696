/*
 * Shows a centred 240 by 180 window of the current player's own profile, titled with the role
 * name. It sends no request: OnWindow reads every value from the locally held userData each frame,
 * so changes show without reopening. Init lays out a data frame, a divider and a bottom-right
 * Close button.
 */
using UnityEngine;
using Data;
using Data.Classes;

namespace MyGUI
{
	public class InfoMyUI : WindowUIEx
	{
		private Rect closeRect;
		private Rect blankRect;
		private Rect lineRect;
		private Rect dataRect;

		public InfoMyUI ()
		{
			var rect = new Rect (0, 0, 240, 180);
			rect.x = Mathf.FloorToInt ((Game.screenWidth - rect.width) / 2);
			rect.y = Mathf.FloorToInt ((Game.screenHeight - rect.height) / 2);
			Init (rect, Data.GameData.gameData.userData.RoleName);
		}

		protected override void Init (Rect rect, string title)
		{
			base.Init (rect, title);

			closeRect = new Rect (client.width - 80, client.height - 26, 80, 26);
			blankRect = new Rect (0, closeRect.y, closeRect.x - 4, 26);
			lineRect = new Rect (0, closeRect.y - 8, client.width, 4);
			dataRect = new Rect (0, 0, client.width, lineRect.y - 4);
		}

		protected override void OnWindow(bool enabled)
		{
			base.OnWindow (enabled);

			GUI2X.BeginGroup (dataRect, frameStyle);
			// Each row draws a left-aligned caption and a right-aligned value into the same
			// 16-high rect, then moves down one row.
			var r = new Rect (8, 4, dataRect.width - 16, 16);
			GUI2X.Label (r, "Race: ", textStyleL);
			GUI2X.Label (r, DataUtil.ClassToName (GameData.gameData.userData.Race), textStyleR);
			r.y += r.height;
			GUI2X.Label (r, "Level: ", textStyleL);
			GUI2X.Label (r, GameData.gameData.userData.Level.ToString (), textStyleR);
			r.y += r.height;
			GUI2X.Label (r, "Title: ", textStyleL);
			GUI2X.Label (r, GameData.gameData.userData.LevelName, textStyleR);
			r.y += r.height;
			GUI2X.Label (r, "Fame: ", textStyleL);
			GUI2X.Label (r, GameData.gameData.userData.Rep.ToString (), textStyleR);
			r.y += r.height;
			GUI2X.Label (r, "Guild: ", textStyleL);
			GUI2X.Label (r, GameData.gameData.userData.GuildName, textStyleR);
			r.y += r.height;
			GUI2X.Label (r, "Base: ", textStyleL);
			// Owned bases against the limit, for example "3 / 5".
			GUI2X.Label (r, GameData.gameData.userData.Citys.Count + " / " + GameData.gameData.userData.MaxCityCount,
				textStyleR);
			GUI2X.EndGroup ();

			GUI2X.Box (lineRect, string.Empty, lineStyle);
			GUI2X.Box (blankRect, string.Empty, blankStyle);

			GUI.enabled = enabled;
			if (SoundButton.OnGUI (closeRect, "Close", GUIStyles.button))
				Close ();
			GUI.enabled = enabled;
		}
	}
}
