/*
 * Shows a centred 240 by 164 window with another player's profile, loaded from the server by role
 * id. The constructor subscribes On_View_RoleInfo and sends View_RoleInfo. The handler matches the
 * reply by serial number, unsubscribes and parses a RoleData from the RoleView row. Until then the
 * data frame is blank and Mail is disabled; clicking the guild line opens the guild's window.
 */
using UnityEngine;
using System;
using System.Xml.Linq;
using Data;

namespace MyGUI
{
	public class InfoRoleUI : WindowUIEx
	{
		private Rect closeRect;
		private Rect blankRect;
		private Rect lineRect;
		private Rect dataRect;
		private Rect mailRect;

		private string serialNo;
		private RoleData roleData;
		private int roleID;

		/// <summary>
		/// Profile read from the reply XML. ParseNode sets the field whose name matches each
		/// element and ignores any other element.
		/// </summary>
		class RoleData : DataBase
		{
			public int Class;
			public string RoleName;
			public int Level;
			/// <summary>
			/// These start empty so the labels still have text when no element sets them.
			/// </summary>
			public string GuildName = string.Empty;
			public string LevelName = string.Empty;
			public int Rep;
			public int RoleID;
			public bool Sex;
			public int Quality;
			public int GuildID;

			public RoleData (XElement xml) : base (xml)
			{

			}

			public override void ParseNode (XElement xml)
			{
				switch (xml.Name.ToString ())
				{
				case "RoleID":
					RoleID = xml.Int32Value ();
					break;
				case "RoleName":
					RoleName = xml.StringValue ();
					break;
				case "Sex":
					Sex = xml.BooleanValue ();
					break;
				case "Level":
					Level = xml.Int32Value ();
					break;
				case "LevelName":
					LevelName = xml.StringValue ();
					break;
				case "Quality":
					Quality = xml.Int32Value ();
					break;
				case "Class":
					Class = xml.Int32Value ();
					break;
				case "GuildName":
					GuildName = xml.StringValue ();
					break;
				case "Rep":
					Rep = xml.Int32Value ();
					break;
				case "GuildID":
					GuildID = xml.Int32Value ();
					break;
				}
			}
		}
		
		public InfoRoleUI (int roleID)
		{
			this.roleID = roleID;
			var rect = new Rect (0, 0, 240, 164);
			rect.x = Mathf.FloorToInt ((Game.screenWidth - rect.width) / 2);
			rect.y = Mathf.FloorToInt ((Game.screenHeight - rect.height) / 2);
			Init (rect, string.Empty);

			Data.GameData.gameData.OnSendCmdReturn += On_View_RoleInfo;

			serialNo = Data.GameData.gameData.SendCmd (Data.GameCmd.View_RoleInfo, false, roleID);
		}

		/// <summary>
		/// Unsubscribing here keeps a reply that comes after closing from being handled. Removing a
		/// handler that is already gone does nothing.
		/// </summary>
		public override void Close ()
		{
			base.Close ();
			Data.GameData.gameData.OnSendCmdReturn -= On_View_RoleInfo;
		}

		protected override void Init (Rect rect, string title)
		{
			base.Init (rect, title);

			closeRect = new Rect (client.width - 80, client.height - 26, 80, 26);
			// Mail sits 4 units left of Close, and blankRect fills the rest of the bottom strip.
			mailRect = new Rect (closeRect.x - 80 - 4, closeRect.y, 80, 26);
			blankRect = new Rect (0, closeRect.y, mailRect.x - 4, 26);
			lineRect = new Rect (0, closeRect.y - 8, client.width, 4);
			dataRect = new Rect (0, 0, client.width, lineRect.y - 4);
		}

		protected override void OnWindow(bool enabled)
		{
			base.OnWindow (enabled);

			GUI2X.BeginGroup (dataRect, frameStyle);
			if (roleData != null)
			{
				var r = new Rect (8, 4, dataRect.width - 16, 16);
				GUI2X.Label (r, "Race: ", textStyleL);
				GUI2X.Label (r, DataUtil.ClassToName (roleData.Class), textStyleR);
				r.y += r.height;
				GUI2X.Label (r, "Level: ", textStyleL);
				GUI2X.Label (r, roleData.Level.ToString (), textStyleR);
				r.y += r.height;
				GUI2X.Label (r, "Title: ", textStyleL);
				GUI2X.Label (r, roleData.LevelName, textStyleR);
				r.y += r.height;
				GUI2X.Label (r, "Fame: ", textStyleL);
				GUI2X.Label (r, roleData.Rep.ToString (), textStyleR);
				r.y += r.height;
				GUI2X.Label (r, "Guild: ", textStyleL);
				GUI2X.Label (r, roleData.GuildName, textStyleR);

				// r still holds the guild row here. Only a click on that line, with a positive
				// GuildID, opens the guild window.
				if (enabled && roleData.GuildID > 0 && GUITouch.IsClick && r.Contains (GUI2X.ScreenToGUIPoint (GUITouch.position)))
				{
					Game.sfxSource.PlayOneShot (Sound.Button);
					Game.game.popupManager.AddPopup (new InfoGuildUI (roleData.GuildID));
				}
			}
			GUI2X.EndGroup ();

			GUI2X.Box (lineRect, string.Empty, lineStyle);
			GUI2X.Box (blankRect, string.Empty, blankStyle);
			
			GUI.enabled = enabled;
			if (SoundButton.OnGUI (closeRect, "Close", GUIStyles.button))
				Close ();

			// Mail needs the profile loaded; it opens a send form addressed to this role's name.
			GUI.enabled = enabled && roleData != null;
			if (SoundButton.OnGUI (mailRect, "Mail", GUIStyles.button))
				Game.game.popupManager.AddPopup (new MailUI (MailUI.Tab.Send, roleData.RoleName, false));
		}

		/// <summary>
		/// On a code other than "0", the handler is still removed and the window stays blank with
		/// no title.
		/// </summary>
		protected void On_View_RoleInfo (GameEventArgs e)
		{
			if (serialNo == e.serialNo)
			{
				Data.GameData.gameData.OnSendCmdReturn -= On_View_RoleInfo;
				if (e.code == "0")
				{
					roleData = new RoleData (e.data.Element ("RoleView").Element ("row"));
					title = roleData.RoleName;
				}
			}
		}
	}

}
