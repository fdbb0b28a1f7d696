/*
 * Full-screen window listing marches for one selected city. Own heroes' outgoing actions and
 * incoming allied help appear in normal mode, and incoming hostile war hints appear in enemy mode.
 * Update rebuilds both lists and restarts a 3000 timer, and OnWindow calls Update again whenever
 * that timer fires. OnWindow draws a column of city toggles, then the active list through VList,
 * whose per-row callbacks draw Delay, Shortcut or Recall buttons. Each action popup calls Update
 * when it finishes. A recall is confirmed through MessageBox, sent as a command, and its reply is
 * matched by serial number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


namespace MyGUI
{
	public class ActionQueueUI : WindowUIEx
	{
		private List<Data.Classes.HeroData> heros=new List<Data.Classes.HeroData>();
		private List<Data.Classes.HeroData> enemys=new List<Data.Classes.HeroData>();
		int selectCityID;
		Data.Classes.CityData cityData;
		
		private Core.Timer timer;
		
		Rect boxFrameRect;
		Rect lineRect;
		Rect blankRect;
		Rect closeRect;
		string serialNo;
		HeroIcon icon;
		Rect btnRect;
		Rect blankRect2;
		VList list;
		
		bool isEnemy;

		Rect iconRect;
		Rect labelRect;
		Rect labelRect2;
		Rect labelRect3;
		Rect returnRect;
		Rect speedRect;

		public ActionQueueUI(bool isEnemy)
		{
			this.isEnemy = isEnemy;
			mono = true;
			
			// Uses the current city when its ID is positive, otherwise the main city.
			selectCityID = Data.GameData.gameData.userData.curCityID>0 ? Data.GameData.gameData.userData.curCityID : Data.GameData.gameData.userData.MainCityID;
			
			Rect popupRect=new Rect();
			popupRect.width = Game.screenWidth;
			popupRect.height = Game.screenHeight;
			// Width equals screen width, so x and y both come out 0 and the window fills the
			// screen.
			popupRect.x=Mathf.FloorToInt((Game.screenWidth-popupRect.width)/2);
			popupRect.y=Mathf.FloorToInt((Game.screenHeight-popupRect.height)/2);
			Init(popupRect,"Action Queue");

			Update();
		}
		
		protected override void Init (Rect rect, string title)
		{
			base.Init (rect, title);
			
			closeRect=new Rect(client.width-80,client.height-26,80,26);
			blankRect=new Rect(0,closeRect.y,closeRect.x-4,26);
			
			lineRect=new Rect(0,closeRect.y-8,client.width,4);
			
			// The list frame starts at x 84, to the right of the 80-wide city toggles plus a
			// 4-pixel gap, and ends 4 pixels above the divider line.
			boxFrameRect=new Rect(84,0,client.width-84,0);
			boxFrameRect.height=lineRect.y-4-boxFrameRect.y;
			
			iconRect=new Rect(8,4,32,32);
			// Row widgets are centered in a 50-pixel row, the same 50 given to VList: the icon at
			// y (50-32)/2 = 9 and the buttons at (50-26)/2 = 12.
			iconRect.y = Mathf.FloorToInt((50-iconRect.height) / 2);
			
			speedRect=new Rect(0,0,64,26);
			speedRect.x = boxFrameRect.width-4-speedRect.width;
			speedRect.y = Mathf.FloorToInt((50-speedRect.height) / 2);
			
			returnRect=new Rect(0,speedRect.y,64,26);
			returnRect.x = speedRect.x - 4 - returnRect.width;
			
			// The three 14-pixel text rows sit at y 4, 18 and 32, between the icon and the
			// Delay/Shortcut button.
			labelRect=new Rect(iconRect.xMax+4,4,0,14);
			labelRect.width = speedRect.x - 4 - labelRect.x;
			
			labelRect2=new Rect(labelRect.x,labelRect.y+labelRect.height,labelRect.width,labelRect.height);
			labelRect3=new Rect(labelRect.x,labelRect2.y+labelRect2.height,labelRect.width,labelRect.height);

			icon = new HeroIcon();
			
			timer = new Core.Timer(3000);

			list=new VList(50,1);
		}
		
		public bool Update()
		{
			// Falls back to the main city when the selected city no longer exists. If that lookup
			// fails too, cityData is null and both lists keep their previous contents.
			if(!Data.GameData.gameData.userData.Citys.TryGetValue(selectCityID,out cityData))
			{	
				selectCityID=Data.GameData.gameData.userData.MainCityID;
				Data.GameData.gameData.userData.Citys.TryGetValue(selectCityID,out cityData);
			}
			if(cityData!=null)
			{
				heros= cityData.Heros.Values.Where(hero=>hero.Action.Action==Data.Classes.ActionData.ActionType.HelpAgainst || hero.Action.Action==Data.Classes.ActionData.ActionType.CaptureCity || hero.Action.Action == Data.Classes.ActionData.ActionType.AttackCity || hero.Action.Action == Data.Classes.ActionData.ActionType.HeroSend || hero.Action.Action == Data.Classes.ActionData.ActionType.ResTrans || hero.Action.Action == Data.Classes.ActionData.ActionType.DestroyCity).ToList();
				
				// Allied help heroes come from WarHint and are kept only while their end time is
				// still in the future.
				heros.AddRange(Data.GameData.gameData.userData.WarHint.Where(item=>item.Action.Action==Data.Classes.ActionData.ActionType.HelpAgainst && TimeUtil.getTimeRemaining(item.Action.ETime).TotalMilliseconds > 0));
				
				// Every unexpired war hint that is not help counts as an enemy march.
				enemys=Data.GameData.gameData.userData.WarHint.Where(item=>item.Action.Action!=Data.Classes.ActionData.ActionType.HelpAgainst && TimeUtil.getTimeRemaining(item.Action.ETime).TotalMilliseconds > 0).ToList();
			}

			timer.Start();
			
			return true;
		}
		
		protected override void OnWindow(bool enabled)
		{
			// The timer is checked before drawing so this frame already shows refreshed lists.
			if (timer.Logic())
			{
				Update();
			}
			
			base.OnWindow(enabled);
			
			btnRect=new Rect(0,0,80,26);
			
			GUI.enabled=enabled;
			foreach(Data.Classes.CityData city in Data.GameData.gameData.userData.Citys.Values)
			{
				if (SoundToggle.OnGUI(btnRect,city.CityID == selectCityID,city.CityName,GUIStyles.button))
				{
					selectCityID=city.CityID;
					Update();
				}
				
				// Toggles stack downward 30 pixels apart (26 high plus 4); blankRect2 then fills
				// the column from below the last toggle to 4 pixels above the line.
				btnRect.y += btnRect.height + 4;
			}
			GUI.enabled=true;
			
			blankRect2 = btnRect;
			blankRect2.height=lineRect.y-4-blankRect2.y;
			
			GUI2X.Box(blankRect2,string.Empty,blankStyle);
			
			if (!isEnemy)
			{
				list.OnGUI<Data.Classes.HeroData>(enabled,boxFrameRect,heros, MyOnGUI,blankStyle);
			}
			else
			{
				list.OnGUI<Data.Classes.HeroData>(enabled,boxFrameRect,enemys, EnemyOnGUI,blankStyle);
			}
			
			GUI2X.Box(lineRect,string.Empty,lineStyle);
			GUI2X.Box(blankRect,string.Empty,blankStyle);

			GUI.enabled=enabled;
			if (SoundButton.OnGUI(closeRect,"Close",GUIStyles.button))
			{
				Close();
			}
			
			GUI.enabled=true;
		}
		private void EnemyOnGUI(bool enabled, Rect clip, Rect itemRect, Data.Classes.HeroData heroData)
		{
			GUI.enabled = true;

			Color bc = GUI.backgroundColor;
			GUI.backgroundColor = Color.red;

			GUI.backgroundColor = bc;

			GUI2X.BeginGroup(itemRect,frameStyle);


			icon.OnGUI(iconRect, heroData.Head, heroData.Quality);
			if (enabled)
			{
				if (GUITouch.IsClick)
				{
					// The icon rect is clipped to the visible list area so a row scrolled partly
					// out of view only reacts to clicks on its visible part.
					if (RectExtension.Intersect(iconRect, clip).Contains(GUI2X.ScreenToGUIPoint(GUITouch.position)))
					{
						Game.sfxSource.PlayOneShot(Sound.Button);
						Game.game.popupManager.AddPopup(new MyGUI.InfoHeroUI(heroData.HeroID));
					}
				}
			}

			// Delay is only offered while the march status is Go or Run.
			GUI.enabled = enabled && (heroData.Action.Status == Data.Classes.ActionData.ActionStatus.Go || heroData.Action.Status == Data.Classes.ActionData.ActionStatus.Run);
			if (SoundButton.OnGUI(speedRect, "Delay", GUIStyles.button2))
			{
				Game.game.popupManager.AddPopup(new ConsumeUI(Data.Classes.PointFuncData.FuncIDs.War_MarchTimeDelay, (Data.GameEventArgs e) =>
				{
					Update();
				}, heroData.HeroID));
			}
			
			GUI.enabled = true;
			GUI2X.Label(labelRect, heroData.HeroName, textStyleL);
			GUI2X.Label(labelRect2, heroData.Action.ActionStr + " " + heroData.Action.DestName, textStyleL);
			GUI2X.Label(labelRect3, heroData.Action.StatusStr + " " + heroData.Action.TimeStr, textStyleL);
			
			GUI2X.EndGroup();
		}
		private void MyOnGUI(bool enabled, Rect clip, Rect itemRect, Data.Classes.HeroData heroData)
		{
			GUI.enabled = true;

			Color bc = GUI.backgroundColor;
			GUI.backgroundColor = (heroData.RoleID == Data.GameData.gameData.userData.RoleID ? Color.white : Color.green);

			GUI.backgroundColor = bc;
			

			GUI2X.BeginGroup(itemRect,frameStyle);
			
			GUI2X.Label(labelRect2, heroData.Action.ActionStr + " " + heroData.Action.DestName, textStyleL);
			GUI2X.Label(labelRect3, heroData.Action.StatusStr + " " + heroData.Action.TimeStr, textStyleL);
			
			// The hero and city are both passed here, while the Delay popup gets the hero only.
			GUI.enabled = enabled && heroData.canShortcut;
			if (SoundButton.OnGUI(speedRect,"Shortcut", GUIStyles.button2))
			{
				Game.game.popupManager.AddPopup(new ConsumeUI(Data.Classes.PointFuncData.FuncIDs.War_MarchTimeHalf, (Data.GameEventArgs e) =>
				{
					Update();
				}, heroData.CityID,heroData.HeroID));
			}

			// Only heroes owned by this player can be recalled; allied help rows show no Recall
			// button.
			if (heroData.RoleID == Data.GameData.gameData.userData.RoleID)
			{
				GUI.enabled = enabled && heroData.canRecall;
				// Clicks are ignored while a command lock is held.
				if (SoundButton.OnGUI(returnRect, "Recall", GUIStyles.button) && !Data.GameData.gameData.cmdLock)
				{
					MessageBox.Show("Recall your hero?", new object[] { heroData.CityID,heroData.HeroID }, (MessageBox.Result r) =>
					{
						if (r.result.Equals("Yes"))
						{
							// The handler is subscribed before sending so the reply for the
							// returned serial number is caught.
							Data.GameData.gameData.OnSendCmdReturn += On_My_HeroActionCancel;
							// The args array from the confirmation is passed on as the command's
							// city and hero parameters.
							serialNo = Data.GameData.gameData.SendCmd(Data.GameCmd.My_HeroActionCancel, true, (object[])r.args);
						}
					}, "Yes", "No");
				}
			}
			
			GUI.enabled = true;

			icon.OnGUI(iconRect, heroData.Head, heroData.Quality);
			if (enabled)
			{
				if (GUITouch.IsClick)
				{
					if (RectExtension.Intersect(iconRect, clip).Contains(GUI2X.ScreenToGUIPoint(GUITouch.position)))
					{
						Game.sfxSource.PlayOneShot(Sound.Button);
						if (heroData.RoleID == Data.GameData.gameData.userData.RoleID)
						{
							Game.game.popupManager.AddPopup(new MyGUI.HeroUI(selectCityID, heroData.HeroID));
						}
						else
						{
							Game.game.popupManager.AddPopup(new MyGUI.InfoHeroUI(heroData.HeroID));
						}
					}
				}
			}
			
			GUI.enabled = true;
			QualityLabel.OnGUI(labelRect, heroData.HeroName + "(Lv: " + heroData.Level + ")", heroData.Quality, textStyleL);

			GUI2X.EndGroup();
		}
		
		protected void On_My_HeroActionCancel(Data.GameEventArgs e)
		{
			// Replies are matched by command and serial number, and the handler unsubscribes
			// itself only on that match. A code of "0" triggers a refresh.
			if (e.cmd == Data.GameCmd.My_HeroActionCancel && serialNo == e.serialNo)
			{
				Data.GameData.gameData.OnSendCmdReturn -= On_My_HeroActionCancel;
				if (e.code == "0")
				{
					Update();
				}
			}
		}
	}
}
