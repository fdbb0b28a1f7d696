/*
 * A centered dialog for founding a guild. Init lays out the Close and Create buttons, the
 * separator and filler, a word-wrapped cost style and a single-line text field style. OnWindow
 * draws a framed row holding a prompt sized to its text and a name field, then the cost text.
 * Create becomes clickable once the name is non-empty. Clicking Create subscribes On_Guild_New and
 * sends Guild_New with the name. A successful matching reply closes this window and opens GuildUI.
 */
using Data;
using UnityEngine;
namespace MyGUI
{
	public class GuildCreateUI : WindowUIEx
	{
		private Rect closeRect;
		private Rect okRect;
		private Rect blankRect;
		private Rect lineRect;
		private GUIStyle expendsStyle;
		private string serialNo;
		private string guildName = string.Empty;
		private GUIStyle textfieldStyle;
		public GuildCreateUI()
		{
			Rect rect = default(Rect);
			rect.width = 280f;
			rect.height = 180f;
			rect.x = Mathf.FloorToInt((Game.screenWidth - rect.width) / 2f);
			rect.y = Mathf.FloorToInt((Game.screenHeight - rect.height) / 2f);
			this.Init(rect, "Create Guild");
		}
		protected override void Init(Rect rect, string title)
		{
			base.Init(rect, title);
			this.closeRect = new Rect(base.client.width - 80f, base.client.height - 26f, 80f, 26f);
			this.okRect = new Rect(this.closeRect.x - 80f - 4f, this.closeRect.y, 80f, 26f);
			this.blankRect = new Rect(0f, this.closeRect.y, this.okRect.x - 4f, 26f);
			this.lineRect = new Rect(0f, this.closeRect.y - 8f, base.client.width, 4f);
			this.expendsStyle = new GUIStyle(this.bannerStyle);
			this.expendsStyle.alignment = TextAnchor.UpperLeft;
			this.expendsStyle.normal.textColor = Color.white;
			this.expendsStyle.padding = new RectOffset(8, 8, 8, 8);
			this.expendsStyle.wordWrap = true;
			this.textfieldStyle = new GUIStyle();
			this.textfieldStyle.font = GUIStyles.midFont;
			this.textfieldStyle.normal.background = (Texture2D)Resources.Load("gui/textfield/bg");
			this.textfieldStyle.normal.textColor = Color.white;
			this.textfieldStyle.alignment = TextAnchor.MiddleLeft;
			this.textfieldStyle.border = new RectOffset(3, 3, 3, 3);
			this.textfieldStyle.padding = new RectOffset(4, 4, 0, 0);
			this.textfieldStyle.wordWrap = false;
		}
		protected override void OnWindow(bool enabled)
		{
			base.OnWindow(enabled);
			Rect position = new Rect(0f, 0f, base.client.width, 36f);
			GUI2X.BeginGroup(position, this.frameStyle);
			string text = "Input guild name: ";
			// Measures the prompt so the field starts right after it. With a client width of 264
			// and a measured width of 110, the field sits at x = 4 + 110 + 4 = 118 and is 264 -
			// 118 - 4 = 142 wide.
			Vector2 vector = GUI2X.CalcSize2X(this.textStyleL, new GUIContent(text));
			Rect position2 = new Rect(4f, 0f, vector.x, position.height);
			GUI2X.Label(position2, text, this.textStyleL);
			GUI.enabled = enabled;
			position2.x = position2.xMax + 4f;
			position2.width = position.width - position2.x - 4f;
			position2.height = 20f;
			position2.y = 8f;
			// 10 is the maximum length passed to the text field.
			this.guildName = GUI2X.TextField(position2, this.guildName, 10, this.textfieldStyle);
			// Restores GUI.enabled so the drawing that follows is not shown disabled.
			GUI.enabled = true;
			GUI2X.EndGroup();
			position.x = 0f;
			position.y += position.height + 4f;
			position.width = base.client.width;
			// The cost text fills from below the name row to 4 pixels above the separator.
			position.height = this.lineRect.y - 4f - position.y;
			string text2 = "Consumes: 30,000 Gold";
			GUI2X.Label(position, text2, this.expendsStyle);
			GUI2X.Box(this.lineRect, string.Empty, this.lineStyle);
			GUI2X.Box(this.blankRect, string.Empty, this.blankStyle);
			GUI.enabled = enabled;
			if (SoundButton.OnGUI(this.closeRect, "Close", GUIStyles.button))
			{
				this.Close();
			}
			// Create is disabled until the name has at least one character, and also whenever the
			// window is disabled.
			GUI.enabled = (enabled && this.guildName.Length > 0);
			if (SoundButton.OnGUI(this.okRect, "Create", GUIStyles.button))
			{
				GameData.gameData.OnSendCmdReturn += new GameEventHandler(this.On_Guild_New);
				this.serialNo = GameData.gameData.SendCmd(GameCmd.Guild_New, true, new object[]
				{
					this.guildName
				});
			}
		}
		protected void On_Guild_New(GameEventArgs e)
		{
			// Matches on serial number only; the command type is not checked.
			if (this.serialNo == e.serialNo)
			{
				GameData.gameData.OnSendCmdReturn -= new GameEventHandler(this.On_Guild_New);
				if (e.code == "0")
				{
					this.Close();
					// After a successful reply, the new guild's view is opened as a popup in place
					// of this dialog.
					Game.game.popupManager.AddPopup(new GuildUI());
				}
			}
		}
	}
}
