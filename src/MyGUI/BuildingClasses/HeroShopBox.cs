/*
 * Shows a city's hero shop: a countdown to the next refresh, a list of heroes for hire, and a
 * Refresh button that goes through a ConsumeUI popup. Update sends a My_HeroShopList request with
 * the timer paused. On_My_HeroShopList matches the serial number, parses the refresh time and hero
 * rows, sets the static complete flag and restarts the timer. On each timer tick, OnGUI asks again
 * only once that refresh time has passed. The consume callback and a Refresh result from a
 * HeroShopUI popup also re-request.
 */
using System.Xml.Linq;
using Data;
using Data.Classes;
using Core;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System;

namespace MyGUI.BuildingClasses
{
	public class HeroShopBox : IBuildingView
	{
		/// <summary>
		/// This flag is static, so it is shared across instances. It is true while the last
		/// successful reply held at least one hero, and the constructor and Release reset it.
		/// </summary>
		public static bool complete = false;
		private GUIStyle timeStyle;
		private GUIStyle frameStyle;
		private DateTime updateTime;
		private string cmdCode;
		private VList list;//列表control
		private List<HeroData> heroList = new List<HeroData>();
		private Timer timer;
		private HeroIcon icon;
		public Rect boxRect;
		public Rect detailsRect;
		public Rect timeRect;
		
		private int cityID;
		private int buildID;
		private GUIStyle blankStyle;
		
		public Rect rect = new Rect();
		public float X { get { return rect.x; } set { rect.x = value; } }
		public float Y { get { return rect.y; } set { rect.y = value; } }
		public float Width { get { return rect.width; } set { rect.width = value; } }
		public float Height { get { return rect.height; } set { rect.height = value; } }
		
		public HeroShopBox(Rect rect, int cityID, int buildID, GUIStyle frameStyle, GUIStyle bannerStyle, GUIStyle blankStyle)
		{
			this.cityID = cityID;
			this.buildID = buildID;
			this.rect = new Rect(rect);
			this.frameStyle = frameStyle;
			this.blankStyle = blankStyle;
			this.timeRect = new Rect(0, 0, this.rect.width, 20);
			this.detailsRect = new Rect(0, this.rect.height - 26, this.rect.width, 26);
			// The list sits 4 below the 20-high time banner and ends 4 above the button. For a
			// 200-high box it spans y 24 to 170.
			this.boxRect = new Rect(0, this.timeRect.y + this.timeRect.height + 4, rect.width, 0);
			this.boxRect.height = this.detailsRect.y - 4 - this.boxRect.y;
			this.timeStyle = new GUIStyle(bannerStyle);
			this.timeStyle.alignment = TextAnchor.MiddleCenter;
			this.timeStyle.normal.textColor = GUIStyles.ColorSp;
			this.timeStyle.font = GUIStyles.midFont;
			this.list = new VList(46, 4);
			icon = new HeroIcon();
			timer = new Timer(1000);
			HeroShopBox.complete = false;
			Update();
		}
		
		public void Init(int cityID, int buildID)
		{
		}
		
		public void Update()
		{
			// The timer stays paused until a reply restarts it in On_My_HeroShopList.
			timer.Pause();
			GameData.gameData.OnSendCmdReturn += new GameEventHandler(On_My_HeroShopList);
			cmdCode = GameData.gameData.SendCmd(GameCmd.My_HeroShopList, false, cityID);
		}
		
		protected void On_My_HeroShopList(GameEventArgs e)
		{
			if(cmdCode == e.serialNo){
				GameData.gameData.OnSendCmdReturn -= new GameEventHandler(On_My_HeroShopList);
				if(e.code == "0"){
					List<HeroData> _heros = new List<HeroData>();
					XElement heroShop = e.data.Element("HeroShop");
					updateTime = DateTime.Parse((string)heroShop.Element("UpdateTime"));
					foreach(XElement row in heroShop.Elements("row")){
						_heros.Add(new HeroData(row));
						// When CurNewerTask is not 0 the loop stops after the first row, so only
						// one hero is listed.
						if(GameData.gameData.userData.CurNewerTask != 0)break;
					}
					this.heroList = _heros;
					complete = this.heroList.Count > 0;
					timer.Start();
				}
				else{
					// A non-zero code restarts the timer, so the expiry check in OnGUI sends the
					// request again at most once per timer tick.
					timer.Start();
				}
			}
		}
		
		public void OnGUI(CityData cityData, BuildData buildData, bool enabled)
		{
			if(timer != null && timer.Logic()){
				// The tick only checks the clock. A request is sent only once updateTime has
				// passed, so the shop reloads when the server's refresh time is reached.
				if(TimeUtil.getTimeRemaining(updateTime).TotalMilliseconds <= 0){
					Update();
				}
			}
			GUI2X.BeginGroup(rect);
			GUI2X.Label(timeRect, "Next Refresh Time: " + TimeUtil.getTimeRemainingStr(updateTime), timeStyle);
			list.OnGUI<HeroData>(enabled, boxRect, heroList, ItemOnGUI, blankStyle);
			GUI.enabled = enabled;
			if(SoundButton.OnGUI(detailsRect, "Refresh", GUIStyles.button2)){
				Game.game.popupManager.AddPopup(new ConsumeUI(PointFuncData.FuncIDs.Hero_Refresh, ConsumeCallback, cityID));
			}
			GUI.enabled = true;
			GUI2X.EndGroup();
		}
		
		public void ItemOnGUI(bool enabled, Rect clip, Rect itemRect, HeroData data)
		{
			Rect tmpRect1 = new Rect(4, 4, 38, 38);
			Rect tmpRect2 = new Rect(tmpRect1.x + tmpRect1.width + 8, 2, 160, 14);
			// Same row layout as the city hero list, but with 60-wide stat columns at x 50 and
			// 110.
			Rect tmpRect3 = new Rect(tmpRect2.x, tmpRect2.y + tmpRect2.height, 60, 14);
			Rect tmpRect4 = new Rect(tmpRect3.x + tmpRect3.width, tmpRect3.y, 60, 14);
			Rect tmpRect5 = new Rect(tmpRect3.x, tmpRect3.y + tmpRect3.height, 60, 14);
			Rect tmpRect6 = new Rect(tmpRect5.x + tmpRect5.width, tmpRect5.y, 60, 14);
			GUI2X.BeginGroup(itemRect, frameStyle);
			icon.OnGUI(tmpRect1, data.Head, data.Quality);
			QualityLabel.OnGUI(tmpRect2, data.HeroName + " (Lv: " + data.Level + ")", data.Quality, GUIStyles.textFieldWhite);
			GUI2X.Label(tmpRect3, "HP: " + data.HP, GUIStyles.textFieldWhite);
			GUI2X.Label(tmpRect4, "EP: " + data.MP, GUIStyles.textFieldWhite);
			GUI2X.Label(tmpRect5, "Atk: " + data.Attack, GUIStyles.textFieldWhite);
			GUI2X.Label(tmpRect6, "Def: " + data.Armor, GUIStyles.textFieldWhite);
			GUI2X.EndGroup();
			if(enabled && GUITouch.IsClick){	
				 if(itemRect.Intersect(clip).Contains(GUI2X.ScreenToGUIPoint( GUITouch.position ))){
				    Game.sfxSource.PlayOneShot(Sound.Button);
				    Game.game.popupManager.AddPopup(new HeroShopUI(cityID, buildID, data.HeroID, UICallBack));		
				 }
			}				
		}
		
		protected void ConsumeCallback(GameEventArgs e)
		{
			// Whatever the consume result, the shop list is requested again.
			Update();
		}
		
		protected void UICallBack(UIResult r)
		{
			if(r != null){
				// Only a Refresh result reloads the list; any other command or a null result
				// leaves it as is.
				switch(r.cmd){
					case UIResult.CMD.Refresh:
						Update();
						break;
				}
			}
			else{
				//Do Nothing
			}
		}
		
		public void Release(){
			// Detaches the reply handler in case a request is still outstanding, so a closed view
			// does not receive it.
			GameData.gameData.OnSendCmdReturn -= new GameEventHandler(On_My_HeroShopList);
			HeroShopBox.complete = false;
		}
	}
}
