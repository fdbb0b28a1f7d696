/*
 * A centered 280x180 dialog that sends a request to join a guild with a short message. The
 * constructor stores the guild ID and centers the rect. Init lays out a bottom row of Send and
 * Close with a separator above it, and builds the styles. When Send is clicked, On_Guild_Add is
 * subscribed to OnSendCmdReturn and Guild_Add is sent with the guild ID and text, keeping the
 * returned serial number. The handler acts only on the reply carrying that serial, unsubscribes
 * itself, and closes on code "0". Close also unsubscribes, so a reply after dismissal does not
 * reach the window.
 */
using Data;
using UnityEngine;
namespace MyGUI
{
	public class GuildApplyUI : WindowUIEx
	{
		private Rect closeRect;
		private Rect blankRect;
		private Rect lineRect;
		private Rect joinRect;
		private string serialNo;
		private string applyText = string.Empty;
		private int guildID;
		private GUIStyle textfieldStyle;
		private GUIStyle textTitleStyle;
		public GuildApplyUI(int guildID)
		{
			this.guildID = guildID;
			Rect rect = default(Rect);
			rect.width = 280f;
			rect.height = 180f;
			// Centers on screen; with a screen width of 480, x = (480 - 280) / 2 = 100.
			rect.x = Mathf.FloorToInt((Game.screenWidth - rect.width) / 2f);
			rect.y = Mathf.FloorToInt((Game.screenHeight - rect.height) / 2f);
			this.Init(rect, "Join Guild");
		}
		public override void Close()
		{
			base.Close();
			GameData.gameData.OnSendCmdReturn -= new GameEventHandler(this.On_Guild_Add);
		}
		protected override void Init(Rect rect, string title)
		{
			base.Init(rect, title);
			// Lays out from the bottom-right: Close at the right edge, Send 4 pixels to its left,
			// filler for the rest of the row, and a 4-high separator 8 pixels above.
			this.closeRect = new Rect(base.client.width - 80f, base.client.height - 26f, 80f, 26f);
			this.joinRect = new Rect(this.closeRect.x - 80f - 4f, this.closeRect.y, 80f, 26f);
			this.blankRect = new Rect(0f, this.closeRect.y, this.joinRect.x - 4f, 26f);
			this.lineRect = new Rect(0f, this.closeRect.y - 8f, base.client.width, 4f);
			this.textfieldStyle = new GUIStyle();
			this.textfieldStyle.font = GUIStyles.midFont;
			this.textfieldStyle.normal.background = (Texture2D)Resources.Load("gui/textfield/bg");
			this.textfieldStyle.normal.textColor = Color.white;
			this.textfieldStyle.alignment = TextAnchor.UpperLeft;
			this.textfieldStyle.border = new RectOffset(3, 3, 3, 3);
			this.textfieldStyle.padding = new RectOffset(8, 8, 8, 8);
			this.textfieldStyle.wordWrap = true;
			this.textTitleStyle = new GUIStyle(this.bannerStyle);
			this.textTitleStyle.font = GUIStyles.midFont;
			this.textTitleStyle.normal.textColor = GUIStyles.ColorNormal;
			this.textTitleStyle.padding = new RectOffset(8, 8, 0, 0);
			this.textTitleStyle.alignment = TextAnchor.MiddleLeft;
		}
		protected override void OnWindow(bool enabled)
		{
			base.OnWindow(enabled);
			Rect position = new Rect(0f, 0f, base.client.width, 16f);
			GUI2X.Label(position, "Input message: ", this.textTitleStyle);
			position.y += position.height + 4f;
			// The field fills from just below the caption to 4 pixels above the separator.
			position.height = this.lineRect.y - 4f - position.y;
			this.applyText = GUI2X.TextField(position, this.applyText, this.textfieldStyle);
			// Clamps every frame after editing; pasting 60 characters keeps only the first 50.
			this.applyText = ((this.applyText.Length <= 50) ? this.applyText : this.applyText.Substring(0, 50));
			GUI2X.Box(this.lineRect, string.Empty, this.lineStyle);
			GUI2X.Box(this.blankRect, string.Empty, this.blankStyle);
			GUI.enabled = enabled;
			if (SoundButton.OnGUI(this.closeRect, "Close", GUIStyles.button))
			{
				this.Close();
			}
			GUI.enabled = enabled;
			if (SoundButton.OnGUI(this.joinRect, "Send", GUIStyles.button))
			{
				GameData.gameData.OnSendCmdReturn += new GameEventHandler(this.On_Guild_Add);
				// Overwrites serialNo with the latest send, so only that send's reply is handled.
				this.serialNo = GameData.gameData.SendCmd(GameCmd.Guild_Add, true, new object[]
				{
					this.guildID,
					this.applyText
				});
			}
		}
		protected void On_Guild_Add(GameEventArgs e)
		{
			if (e.cmd == GameCmd.Guild_Add && this.serialNo == e.serialNo)
			{
				GameData.gameData.OnSendCmdReturn -= new GameEventHandler(this.On_Guild_Add);
				// On a nonzero code the window stays open with the handler already removed;
				// clicking Send again re-subscribes it.
				if (e.code == "0")
				{
					this.Close();
				}
			}
		}
	}
}
