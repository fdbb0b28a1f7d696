/*
 * Shows the player's guild panel. Without a guild it shows a cost notice with Create and Join
 * buttons; with one it shows the guild name, its notice, and Help Defense and Guild Details
 * buttons, each opening a popup. Update asks the server for guild info and pauses the timer.
 * On_Guild_Info waits for the reply with the matching serial number, stores the parsed
 * GuildInfoData and restarts the timer. OnGUI calls Update again each time the timer fires.
 */
using Data;
using Data.Classes;
using Core;
using UnityEngine;
using System.Xml.Linq;

namespace MyGUI.BuildingClasses
{
	public class GuildBox : IBuildingView
	{
		private Timer timer;
		private string serialNo;
		
		private Rect boxRect;
		private Rect btnRect2;
		private Rect btnRect1;
		private Rect labelRect;
		private Rect titleRect;
		private GuildInfoData guildInfo;
		private ScrollLabel noticeLabel;
		private GUIStyle titleStyle;
		private GUIStyle noticeStyle;
		private GUIStyle frameStyle;
		
		public Rect rect = new Rect();
		public float X { get { return rect.x; } set { rect.x = value; } }
		public float Y { get { return rect.y; } set { rect.y = value; } }
		public float Width { get { return rect.width; } set { rect.width = value; } }
		public float Height { get { return rect.height; } set { rect.height = value; } }
		
		public GuildBox(Rect rect, GUIStyle frameStyle, GUIStyle bannerStyle)
		{
			this.rect = new Rect(rect);
			this.frameStyle = frameStyle;
			// Both buttons sit at the bottom, each 26 high with a gap of 4. For a height of 200,
			// btnRect2 is at y 174 and btnRect1 at y 144.
			this.btnRect2 = new Rect(0, this.rect.height - 26, this.rect.width, 26);
			this.btnRect1 = new Rect(0, this.btnRect2.y - 26 - 4, this.rect.width, 26);
			this.titleRect = new Rect(0, 0, rect.width, 20);
			this.titleStyle = new GUIStyle(bannerStyle);
			this.titleStyle.alignment = TextAnchor.MiddleCenter;
			this.titleStyle.normal.textColor = GUIStyles.ColorSp;
			this.titleStyle.font = GUIStyles.largeFont;
			this.noticeStyle = new GUIStyle(GUIStyles.textFieldWhite);
			this.noticeStyle.alignment = TextAnchor.UpperLeft;
			this.noticeLabel = new ScrollLabel();
			this.timer = new Timer(10000);
			Update();
		}
		
		public void Update()
		{
			// Without a guild, no request is sent and the timer is not restarted here.
			if(GameData.gameData.userData.GuildID > 0){
				timer.Pause();
				GameData.gameData.OnSendCmdReturn += new GameEventHandler(On_Guild_Info);
				serialNo = GameData.gameData.SendCmd(GameCmd.Guild_Info, false, GameData.gameData.userData.GuildID);
			}
		}
		
		protected void On_Guild_Info(GameEventArgs e)
		{
			// Replies to other commands arrive on this same event and are ignored by serial
			// number.
			if(serialNo == e.serialNo){
				// Removing a new delegate works because delegates compare equal by target and
				// method.
				GameData.gameData.OnSendCmdReturn -= new GameEventHandler(On_Guild_Info);
				if(e.code == "0"){
					guildInfo = new GuildInfoData(e.data.Element("GuildInfo"));
					// Only a reply with code "0" restarts the timer, so the next request is timed
					// from when the data arrives.
					timer.Start();
				}
			}
		}
		
		public void OnGUI(CityData cityData, BuildData buildData, bool enabled)
		{
			if(timer.Logic()){
				Update();
			}
			
			if(GameData.gameData.userData.GuildID == 0){//未加入公会
				GUI2X.BeginGroup(rect);
				this.boxRect = new Rect(0, 0, rect.width, 0);
				// The notice box fills from the top down to 4 above btnRect1, e.g. 140 high for a
				// 200-high panel.
				this.boxRect.height = this.btnRect1.y - 4 - this.boxRect.y;
				noticeLabel.OnGUI(boxRect, "Create a guild will cost 30,000 gold.You can join a guild without any cost.", new RectOffset(8, 8, 8, 8), frameStyle, noticeStyle, enabled);
				GUI.enabled = enabled;
				if(SoundButton.OnGUI(btnRect1, "Create", GUIStyles.button)){
					Game.game.popupManager.AddPopup(new GuildCreateUI());
				}
				if(SoundButton.OnGUI(btnRect2, "Join", GUIStyles.button)){
					Game.game.popupManager.AddPopup(new OrderUI(OrderUI.Tab.Guild));
				}
				GUI.enabled = true;
				GUI2X.EndGroup();
			}
			else {
				GUI2X.BeginGroup(rect);
				// Here the box starts 4 below the 20-high title. For a 200-high panel it spans y
				// 24 to 140, 116 high.
				this.boxRect = new Rect(0, titleRect.yMax + 4, rect.width, 0);
				this.boxRect.height = this.btnRect1.y - 4 - this.boxRect.y;
				if(guildInfo != null){
					GUI2X.Label(titleRect, guildInfo.Name, titleStyle);
					noticeLabel.OnGUI(boxRect, "Notice:\n" + guildInfo.Notice, new RectOffset(8, 8, 8, 8), frameStyle, noticeStyle, enabled);
				}
				else{
					GUI2X.Label(titleRect, string.Empty, titleStyle);
					noticeLabel.OnGUI(boxRect, "Notice:\n", new RectOffset(8, 8, 8, 8), frameStyle, noticeStyle, enabled);
				}
				GUI.enabled = enabled;
				if(SoundButton.OnGUI(btnRect1, "Help Defense", GUIStyles.button)){
					Game.game.popupManager.AddPopup(new HelpDefUI());
				}
				if(SoundButton.OnGUI(btnRect2, "Guild Details", GUIStyles.button)){
					Game.game.popupManager.AddPopup(new GuildUI());
				}
				GUI.enabled = true;
				GUI2X.EndGroup();
			}
		}

		public void Release()
		{
		}
	}
}
