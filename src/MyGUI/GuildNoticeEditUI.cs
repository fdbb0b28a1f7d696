/*
 * A centered dialog for editing the guild notice. The constructor seeds the text with the notice
 * passed in, and Init lays out a full-width text area above the OK and Close buttons. OK
 * subscribes ON_Guild_SetNotice and sends Guild_SetNotice with the viewer's GuildID and the edited
 * text, unless cmdLock is set. The handler closes the window when the reply with the matching
 * serial has code "0".
 */
using Data;
using UnityEngine;
namespace MyGUI
{
	public class GuildNoticeEditUI : WindowUIEx
	{
		private Rect closeRect;
		private Rect blankRect;
		private Rect lineRect;
		private Rect okRect;
		private Rect noticeRect;
		private string notice;
		private string serialNo;
		private GUIStyle noticeStyle;
		public GuildNoticeEditUI(string notice)
		{
			Rect rect = default(Rect);
			rect.width = 350f;
			rect.height = 240f;
			rect.x = Mathf.FloorToInt((Game.screenWidth - rect.width) / 2f);
			rect.y = Mathf.FloorToInt((Game.screenHeight - rect.height) / 2f);
			this.notice = notice;
			this.Init(rect, "Notice Edit");
		}
		protected override void Init(Rect rect, string title)
		{
			base.Init(rect, title);
			this.closeRect = new Rect(base.client.width - 80f, base.client.height - 26f, 80f, 26f);
			// This dialog uses 8-pixel gaps between OK, Close and the filler.
			this.okRect = new Rect(this.closeRect.x - 80f - 8f, this.closeRect.y, 80f, 26f);
			this.blankRect = new Rect(0f, this.closeRect.y, this.okRect.x - 8f, 26f);
			this.lineRect = new Rect(0f, this.closeRect.y - 8f, base.client.width, 4f);
			this.noticeRect = new Rect(0f, 0f, base.client.width, this.lineRect.y - 8f);
			this.noticeStyle = new GUIStyle(this.frameStyle);
			this.noticeStyle.normal.textColor = GUIStyles.ColorNormal;
			this.noticeStyle.font = GUIStyles.midFont;
			this.noticeStyle.alignment = TextAnchor.UpperLeft;
			this.noticeStyle.padding = new RectOffset(8, 8, 8, 8);
			this.noticeStyle.normal.background = (Texture2D)Resources.Load("gui/textfield/bg");
			this.noticeStyle.border = new RectOffset(3, 3, 3, 3);
			this.noticeStyle.wordWrap = true;
		}
		protected override void OnWindow(bool enabled)
		{
			base.OnWindow(enabled);
			GUI.enabled = enabled;
			// 300 is the maximum length passed to the text area.
			this.notice = GUI2X.TextArea(this.noticeRect, this.notice, 300, this.noticeStyle);
			// Restores GUI.enabled so the separator and filler draw in their normal state.
			GUI.enabled = true;
			GUI2X.Box(this.lineRect, string.Empty, this.lineStyle);
			GUI2X.Box(this.blankRect, string.Empty, this.blankStyle);
			GUI.enabled = enabled;
			if (SoundButton.OnGUI(this.okRect, "OK", GUIStyles.button) && !GameData.gameData.cmdLock)
			{
				GameData.gameData.OnSendCmdReturn += new GameEventHandler(this.ON_Guild_SetNotice);
				this.serialNo = GameData.gameData.SendCmd(GameCmd.Guild_SetNotice, true, new object[]
				{
					GameData.gameData.userData.GuildID,
					this.notice
				});
			}
			// Close shares the enabled state set before OK.
			if (SoundButton.OnGUI(this.closeRect, "Close", GUIStyles.button))
			{
				this.Close();
			}
		}
		protected void ON_Guild_SetNotice(GameEventArgs e)
		{
			if (this.serialNo == e.serialNo)
			{
				// On a nonzero code the window stays open and OK can be pressed again, which
				// re-subscribes the handler.
				GameData.gameData.OnSendCmdReturn -= new GameEventHandler(this.ON_Guild_SetNotice);
				if (e.code == "0")
				{
					this.Close();
				}
			}
		}
	}
}
