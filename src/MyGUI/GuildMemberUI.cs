/*
 * A centered dialog that shows one guild member's details and offers admin actions on that member.
 * The constructor stores the member and uses the member's role name as the title. Init splits the
 * area above the bottom row into a data column and an 80-pixel button column on the right.
 * OnWindow draws eight caption/value rows and four buttons. Each button is enabled by a rule
 * comparing the viewer's rights with the member's GuildRight, and each click is ignored while
 * cmdLock is set. Each action subscribes its handler, then sends a command with the member's
 * RoleID. The handlers share serialNo, unsubscribe on the matching reply, and close on code "0".
 */
using Data;
using UnityEngine;
using Data.Classes;
namespace MyGUI
{
	public class GuildMemberUI : WindowUIEx
	{
		private Rect closeRect;
		private Rect blankRect;
		private Rect lineRect;
		private Rect dataRect;
		private Rect btnRect;
		private string serialNo;
		private GuildMemberData memberData;
		public GuildMemberUI(GuildMemberData memberData)
		{
			this.memberData = memberData;
			Rect rect = default(Rect);
			rect.width = 280f;
			rect.height = 220f;
			rect.x = Mathf.FloorToInt((Game.screenWidth - rect.width) / 2f);
			rect.y = Mathf.FloorToInt((Game.screenHeight - rect.height) / 2f);
			this.Init(rect, memberData.RoleName);
		}
		protected override void Init(Rect rect, string title)
		{
			base.Init(rect, title);
			this.closeRect = new Rect(base.client.width - 80f, base.client.height - 26f, 80f, 26f);
			this.blankRect = new Rect(0f, this.closeRect.y, this.closeRect.x - 4f, 26f);
			this.lineRect = new Rect(0f, this.closeRect.y - 8f, base.client.width, 4f);
			// The button column runs from the top to 4 pixels above the separator; the data column
			// fills the space to its left with a 4-pixel gap.
			this.btnRect = new Rect(base.client.width - 80f, 0f, 80f, this.lineRect.y - 4f);
			this.dataRect = new Rect(0f, 0f, this.btnRect.x - 4f, this.lineRect.y - 4f);
		}
		protected override void OnWindow(bool enabled)
		{
			base.OnWindow(enabled);
			GUI2X.BeginGroup(this.dataRect, this.frameStyle);
			// Each 16-high row draws its caption and value in the same rect, one left-aligned and
			// one right-aligned.
			Rect position = new Rect(8f, 4f, this.dataRect.width - 16f, 16f);
			GUI2X.Label(position, "Sex: ", this.textStyleL);
			// True shows as Male.
			GUI2X.Label(position, this.memberData.Sex ? "Male" : "female", this.textStyleR);
			position.y += position.height;
			GUI2X.Label(position, "Level: ", this.textStyleL);
			GUI2X.Label(position, this.memberData.Level.ToString(), this.textStyleR);
			position.y += position.height;
			GUI2X.Label(position, "LevelName: ", this.textStyleL);
			GUI2X.Label(position, this.memberData.LevelName, this.textStyleR);
			position.y += position.height;
			GUI2X.Label(position, "Position: ", this.textStyleL);
			GUI2X.Label(position, this.memberData.GuildRightStr, this.textStyleR);
			position.y += position.height;
			GUI2X.Label(position, "GuildExp: ", this.textStyleL);
			GUI2X.Label(position, this.memberData.GuildExp.ToString(), this.textStyleR);
			position.y += position.height;
			GUI2X.Label(position, "LastLogin: ", this.textStyleL);
			GUI2X.Label(position, this.memberData.LastLogin.ToShortDateString(), this.textStyleR);
			position.y += position.height;
			GUI2X.Label(position, "Fame: ", this.textStyleL);
			GUI2X.Label(position, this.memberData.Rep.ToString(), this.textStyleR);
			position.y += position.height;
			GUI2X.Label(position, "Online: ", this.textStyleL);
			GUI2X.Label(position, this.memberData.Online ? "ON" : "OFF", this.textStyleR);
			GUI2X.EndGroup();
			GUI2X.BeginGroup(this.btnRect);
			Rect rect = new Rect(0f, 0f, this.btnRect.width, 26f);
			// Demote needs an admin viewer, a member other than the viewer, and a member
			// GuildRight of 2; it sets the right to 0.
			GUI.enabled = (enabled && GameData.gameData.userData.isGuildAdmin && this.memberData.RoleID != GameData.gameData.userData.RoleID && this.memberData.GuildRight == 2);
			// The lock is tested after the click, so the button still draws but the click is
			// dropped while a command is pending.
			if (SoundButton.OnGUI(rect, "Demote", GUIStyles.button) && !GameData.gameData.cmdLock)
			{
				GameData.gameData.OnSendCmdReturn += new GameEventHandler(this.ON_Guild_SetRight);
				this.serialNo = GameData.gameData.SendCmd(GameCmd.Guild_SetRight, true, new object[]
				{
					this.memberData.RoleID,
					0
				});
			}
			rect.y += rect.height + 4f;
			// Promote is the reverse of Demote: it needs a member right of 0 and sets it to 2.
			GUI.enabled = (enabled && GameData.gameData.userData.isGuildAdmin && this.memberData.RoleID != GameData.gameData.userData.RoleID && this.memberData.GuildRight == 0);
			if (SoundButton.OnGUI(rect, "Promote", GUIStyles.button) && !GameData.gameData.cmdLock)
			{
				GameData.gameData.OnSendCmdReturn += new GameEventHandler(this.ON_Guild_SetRight);
				this.serialNo = GameData.gameData.SendCmd(GameCmd.Guild_SetRight, true, new object[]
				{
					this.memberData.RoleID,
					2
				});
			}
			rect.y += rect.height + 4f;
			// Remove needs the member's right to be strictly below the viewer's. A viewer with
			// right 2 can remove a member with 0, but not another member with 2.
			GUI.enabled = (enabled && GameData.gameData.userData.isGuildAdmin && this.memberData.RoleID != GameData.gameData.userData.RoleID && this.memberData.GuildRight < GameData.gameData.userData.GuildRight);
			if (SoundButton.OnGUI(rect, "Remove", GUIStyles.button) && !GameData.gameData.cmdLock)
			{
				GameData.gameData.OnSendCmdReturn += new GameEventHandler(this.ON_Guild_Kick);
				this.serialNo = GameData.gameData.SendCmd(GameCmd.Guild_Kick, true, new object[]
				{
					this.memberData.RoleID
				});
			}
			rect.y += rect.height + 4f;
			// Only the guild master can transfer leadership, and never to themselves.
			GUI.enabled = (enabled && GameData.gameData.userData.isGuildMaster && this.memberData.RoleID != GameData.gameData.userData.RoleID);
			if (SoundButton.OnGUI(rect, "Transfer", GUIStyles.button) && !GameData.gameData.cmdLock)
			{
				int boxWidth = 200;
				int boxHeight = 120;
				// The box is centered with integer division. The command is sent from the
				// callback, and only when Yes is chosen.
				MessageBox.Show(new Rect((Game.screenWidth - boxWidth) / 2, (Game.screenHeight - boxHeight) / 2, boxWidth, boxHeight), "Are you sure you want to transfer leadership?", this.memberData.RoleID, delegate(MessageBox.Result r)
				{
					if (r.result == "Yes")
					{
						GameData.gameData.OnSendCmdReturn += new GameEventHandler(this.ON_Guild_MasterChange);
						this.serialNo = GameData.gameData.SendCmd(GameCmd.Guild_MasterChange, true, new object[]
						{
							this.memberData.RoleID
						});
					}
				}, new string[]
				{
					"Yes",
					"No"
				});
			}
			rect.y += rect.height + 4f;
			// The filler takes the rest of the column. After four 26-high buttons with 4-pixel
			// gaps, rect.y is 120, so the filler's height is the column height minus 120.
			rect.height = this.btnRect.height - rect.y;
			GUI2X.Box(rect, string.Empty, this.blankStyle);
			GUI2X.EndGroup();
			GUI2X.Box(this.lineRect, string.Empty, this.lineStyle);
			GUI2X.Box(this.blankRect, string.Empty, this.blankStyle);
			GUI.enabled = enabled;
			if (SoundButton.OnGUI(this.closeRect, "Close", GUIStyles.button))
			{
				this.Close();
			}
		}
		protected void ON_Guild_Kick(GameEventArgs e)
		{
			// Acts only on the reply whose serial matches the latest send from this window.
			if (this.serialNo == e.serialNo)
			{
				GameData.gameData.OnSendCmdReturn -= new GameEventHandler(this.ON_Guild_Kick);
				if (e.code == "0")
				{
					this.Close();
				}
			}
		}
		protected void ON_Guild_SetRight(GameEventArgs e)
		{
			if (this.serialNo == e.serialNo)
			{
				GameData.gameData.OnSendCmdReturn -= new GameEventHandler(this.ON_Guild_SetRight);
				if (e.code == "0")
				{
					this.Close();
				}
			}
		}
		protected void ON_Guild_MasterChange(GameEventArgs e)
		{
			if (this.serialNo == e.serialNo)
			{
				GameData.gameData.OnSendCmdReturn -= new GameEventHandler(this.ON_Guild_MasterChange);
				if (e.code == "0")
				{
					this.Close();
				}
			}
		}
	}
}
