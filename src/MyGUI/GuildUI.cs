/*
 * Full-screen guild window with information, member and construction tabs plus mail, leave and
 * dissolve actions, all driven by replies on GameData's OnSendCmdReturn event. Update requests the
 * guild info, and On_Guild_Info stores it in guildInfo, which every tab reads. The Timer triggers
 * Update again from OnWindow, and Update pauses it until the reply arrives. Each action subscribes
 * a one-shot handler, keeps the command's serial number in serialNo and sends the command. That
 * handler acts only on the matching reply, removes itself, and then refreshes or closes the
 * window.
 */
using UnityEngine;
using Data.Classes;
using System.Linq;
using Data;
using Core;

namespace MyGUI
{
	public class GuildUI : WindowUIEx
	{
		/// <summary>
		/// Polling timer: paused while a Guild_Info request is pending and restarted only when that
		/// request succeeds.
		/// </summary>
		private Timer timer;
		/// <summary>
		/// btnInt indexes these captions, and OnWindow's switch maps 0, 1 and 2 to the info, member
		/// and construction panels.
		/// </summary>
		private string[] gridStrings = new string[] {"Information" ,"Member", "Construction" };
		private int btnInt;
		
		private Rect btnGridRect;
		private Rect noticeRect;
		private Rect boxFrameRect;
		private Rect lineRect;
		private Rect blankRect;
		private Rect blankRect2;
		private Rect closeRect;
		private Rect leaveRect;
		private Rect dissolveRect;
		private Rect guildDataRect;
		private Rect constructionRect;
		private GUIStyle noticeStyle;
		private GUIStyle nextLevelStyle;
		/// <summary>
		/// Serial number of the most recently sent command. Every reply handler compares it with
		/// e.serialNo, so one field is shared by all requests.
		/// </summary>
		private string serialNo;
		private GuildInfoData guildInfo;
		/// <summary>
		/// Resource the open donate slider refers to: 0 means gold, any other value is an item ID.
		/// MoneySliderCallback reads it when the slider reports.
		/// </summary>
		private int itemID;
		private Rect boxTitleRect;
		private VList list;
		private Rect mailBtnRect;
		public GuildUI ()
			: base ()
		{
			mono = true;
			Rect rect = new Rect ();
			rect.width = Game.screenWidth;
			rect.height = Game.screenHeight;
			rect.x = Mathf.FloorToInt ((Game.screenWidth - rect.width) / 2);
			rect.y = Mathf.FloorToInt ((Game.screenHeight - rect.height) / 2);
			Init (rect, "Guild");
			// Requests guild data at once. Until the reply arrives, guildInfo is null and the tab
			// controls stay disabled.
			Update ();
		}
		protected override void Init (Rect rect, string title)
		{
			base.Init (rect, title);
			// One 30 px slot per tab minus a trailing 4 px gap, so three tabs give a height of 86.
			btnGridRect = new Rect (0, 0, 80, 30 * gridStrings.Length - 4);
			mailBtnRect = new Rect (btnGridRect.x, btnGridRect.yMax + 4, 80, 26);
			closeRect = new Rect (client.width - 80, client.height - 26, 80, 26);
			leaveRect = new Rect (closeRect.x - 80 - 4, closeRect.y, 80, 26);
			dissolveRect = new Rect (leaveRect.x - 80 - 4, closeRect.y, 80, 26);
			blankRect = new Rect (0, closeRect.y, dissolveRect.x - 4, 26);
			lineRect = new Rect (0, closeRect.y - 8, client.width, 4);
			// The left-column filler starts 4 px below the Mail button and stretches down to 4 px
			// above the separator line.
			blankRect2 = new Rect (0, mailBtnRect.y + mailBtnRect.height + 4, mailBtnRect.width, 0);
			blankRect2.height = lineRect.y - 4 - blankRect2.y;
			guildDataRect = new Rect (84, 0, 0, lineRect.y - 4);
			// The info and notice panels split the space to the right of the 84 px column evenly,
			// with a 4 px gap between them.
			guildDataRect.width = (int)((client.width - guildDataRect.x - 4) / 2);
			noticeRect = new Rect (guildDataRect.x + guildDataRect.width + 4, 0, guildDataRect.width, lineRect.y - 4);
			boxTitleRect = new Rect (84, 0, 0, 26);
			boxTitleRect.width = client.width - boxTitleRect.x;
			boxFrameRect = new Rect (84, boxTitleRect.y + boxTitleRect.height + 1, 0, 0);
			boxFrameRect.width = client.width - boxFrameRect.x;
			boxFrameRect.height = lineRect.y - 4 - boxFrameRect.y;
			constructionRect = new Rect (84, 0, 0, lineRect.y - 4);
			constructionRect.width = client.width - constructionRect.x;

			noticeStyle = new GUIStyle (GUIStyles.textFieldWhite);
			noticeStyle.alignment = TextAnchor.UpperLeft;
			
			nextLevelStyle = new GUIStyle (GUIStyles.textFieldWhite);
			nextLevelStyle.alignment = TextAnchor.UpperLeft;

			btnInt = 0;
			timer = new Timer (10000);
			
			list = new VList (32, 1);
			// Subscribed once per window. Close removes it again, which works because delegates
			// built from the same instance method compare equal.
			GameData.gameData.OnSendCmdReturn+=new GameEventHandler(gameData_OnSendCmdReturn);
		}
		void gameData_OnSendCmdReturn (GameEventArgs args)
		{
			// Refreshes after any successful reply to these guild commands, whatever its serial
			// number, so changes sent from other popups also show up here.
			switch (args.cmd) {
				case GameCmd.Guild_SetNotice:
				case GameCmd.Guild_SetRight:
				case GameCmd.Guild_Kick:
				case GameCmd.Guild_MasterChange:
				case GameCmd.Guild_SetTax:
				case GameCmd.Guild_Donate:
				case GameCmd.Guild_LevelUp:
					if(args.code=="0")
					{
						Update();
					}
					break;
			}
		}
		/// <summary>
		/// base.Close runs first. The general reply handler is then detached so a closed window
		/// stops reacting to guild commands.
		/// </summary>
		public override void Close ()
		{
			base.Close ();
			GameData.gameData.OnSendCmdReturn-=new GameEventHandler(gameData_OnSendCmdReturn);
		}
		public void Update ()
		{
			// Without a guild (GuildID 0 or less), nothing is sent and the window keeps whatever
			// data it already has.
			if (GameData.gameData.userData.GuildID > 0) {
				// Paused so the timer cannot start a second Guild_Info while this one is pending.
				timer.Pause();
				GameData.gameData.OnSendCmdReturn+=new GameEventHandler(On_Guild_Info);
				serialNo = GameData.gameData.SendCmd (GameCmd.Guild_Info, false, GameData.gameData.userData.GuildID);
			}
		}
		
		protected void On_Guild_Info (GameEventArgs e)
		{
			// Replies to other commands, or to a request whose serialNo has since been
			// overwritten, are ignored and this handler stays subscribed.
			if (serialNo == e.serialNo) {
				GameData.gameData.OnSendCmdReturn-=new GameEventHandler(On_Guild_Info);
				if (e.code == "0") {
					guildInfo = new GuildInfoData (e.data.Element ("GuildInfo"));
					title = guildInfo.Name;
					timer.Start();
				}
				else
				{
					// A failed info request closes the whole window.
					Close();
				}
			}
		}
		protected override void OnWindow (bool enabled)
		{
			if(timer.Logic())
			{
				Update();
			}
			base.OnWindow (enabled);
			// Everything up to the Mail button is disabled until the first Guild_Info reply sets
			// guildInfo.
			GUI.enabled = enabled && guildInfo != null;
			// Because the grid is disabled while guildInfo is null, btnInt stays at its Init value
			// of 0 until data exists.
			btnInt = SoundGrid.OnGUI (btnGridRect, btnInt, gridStrings, 1, GUIStyles.button);
			switch (btnInt) {
				case 0:
					GuildDataOnGUI (enabled);
					break;
				case 1:
					BoxOnGUI (enabled);
					break;
				case 2:
					ConstructionOnGUI (enabled);
					break;
			}
            if (SoundButton.OnGUI(mailBtnRect, "Mail", GUIStyles.button))
            {
                Game.game.popupManager.AddPopup(new MailUI(MailUI.Tab.Send, string.Empty, true));
            }
			GUI.enabled = true;
			GUI2X.Box (lineRect, string.Empty, lineStyle);
			GUI2X.Box (blankRect, string.Empty, blankStyle);
			GUI2X.Box (blankRect2, string.Empty, blankStyle);

			GUI.enabled = enabled;
            if (SoundButton.OnGUI(closeRect, "Close", GUIStyles.button))
            {
                Close();
            }
			GUI.enabled = enabled;
			// Clicks are ignored while cmdLock is set. Guild_Leave is sent only after the player
			// answers Yes in the confirmation box.
			if (SoundButton.OnGUI (leaveRect, "Leave", GUIStyles.button)&&!GameData.gameData.cmdLock) {
				int width = 200;
				int height = 120;
				// Shifting right by one halves the free space, which centres the 200 by 120 box on
				// screen.
				MessageBox.Show (new Rect ((Game.screenWidth - width) >> 1, (Game.screenHeight - height) >> 1, width, height),
                    "Are you sure you want to leave the guild?",
				                 null,
				                 (MessageBox.Result r) => {
					if (r.result == "Yes") {
						GameData.gameData.OnSendCmdReturn += new GameEventHandler (On_Guild_Leave);
						serialNo = GameData.gameData.SendCmd (GameCmd.Guild_Leave, true);
					}
				}, "Yes", "No");
			}

			// Only the guild master gets an active Dissolve button.
			GUI.enabled = enabled && GameData.gameData.userData.isGuildMaster;
			if (SoundButton.OnGUI (dissolveRect, "Dissolve", GUIStyles.button)&&!GameData.gameData.cmdLock) {
				int width = 200;
				int height = 120;
				MessageBox.Show (new Rect ((Game.screenWidth - width) >> 1, (Game.screenHeight - height) >> 1, width, height), "Are you sure you want to dismiss the guild?",
                    null,
				                 (MessageBox.Result r) => {
					if (r.result == "Yes") {
						// Polling stops before Guild_Remove is sent so no Guild_Info refresh goes
						// out meanwhile. Success closes the window.
						timer.Pause();
						GameData.gameData.OnSendCmdReturn += new GameEventHandler (On_Guild_Remove);
						serialNo = GameData.gameData.SendCmd (GameCmd.Guild_Remove, true);
					}
				}, "Yes", "No");
			}
			
			GUI.enabled = true;
		}
	
		protected void GuildDataOnGUI (bool enabled)
		{
			GUI2X.BeginGroup (guildDataRect, frameStyle);

			if (guildInfo != null) {
				// Rows are 14 px high. Each row draws a left-aligned caption and a right-aligned
				// value into the same rect.
				Rect r = new Rect (8, 4, guildDataRect.width - 16, 14);
				GUI2X.Label (r, "Leader: ", textStyleL);
                GUI2X.Label(r, guildInfo.Master, textStyleR);
				r.y += r.height;
				GUI2X.Label (r, "Level: ", textStyleL);
				GUI2X.Label (r, guildInfo.Level.ToString (), textStyleR);
				r.y += r.height;
				GUI2X.Label (r, "Member: ", textStyleL);
				GUI2X.Label (r, guildInfo.Member.Length + "/" + guildInfo.MaxCount, textStyleR);
				r.y += r.height;
				GUI2X.Label (r, "Rank: ", textStyleL);
				GUI2X.Label (r, guildInfo.Order.ToString (), textStyleR);
				r.y += r.height;
				GUI2X.Label (r, "Exp: ", textStyleL);
				GUI2X.Label (r, guildInfo.Exp.ToString (), textStyleR);

				Rect rline = new Rect (r);
				rline.y += r.height + 4;
				rline.height = 4;
				GUI2X.Box (rline, string.Empty, lineStyle);

				r.y = rline.y + rline.height + 4;
				GUI2X.Label (r, "Gold: ", textStyleL);
				GUI2X.Label (r, guildInfo.Money.ToString (), textStyleR);
				// Items with no ItemRes entry are skipped without advancing r, so they leave no
				// blank row.
				foreach (IDCountData idc in guildInfo.Items) {
					ItemResData itemRes = null;
					if (GameData.gameData.envData.ItemRes.TryGetValue (idc.ID, out itemRes)) {
						r.y += r.height;
						GUI2X.Label (r, itemRes.Name + ": ", textStyleL);
						GUI2X.Label (r, idc.Count.ToString (), textStyleR);
					}
				}
				r.y += r.height;
				GUI2X.Label (r, "Tax: ", textStyleL);
				GUI2X.Label (r, guildInfo.Tax.ToString () + "%", textStyleR);
			}
			GUI2X.EndGroup ();

			GUI2X.BeginGroup (noticeRect, bannerStyle);

			if (guildInfo != null) {
				Rect r2 = new Rect (8, 8, noticeRect.width - 16, noticeRect.height - 16);
				GUI2X.Label (r2, guildInfo.Notice, noticeStyle);
				// Only admins see the Edit button, drawn in the notice panel's bottom-right corner
				// with an 8 px margin.
				if (GameData.gameData.userData.isGuildAdmin) {
					GUI.enabled = enabled;
                    if (SoundButton.OnGUI(new Rect(noticeRect.width - 8 - 80, noticeRect.height - 8 - 26, 80, 26), "Edit", GUIStyles.button))
                    {
                        Game.game.popupManager.AddPopup(new GuildNoticeEditUI(guildInfo.Notice));
                    }
				}
			}

			GUI2X.EndGroup ();
		}
		
		protected void BoxOnGUI (bool enabled)
		{
			GUI2X.BeginGroup (boxTitleRect, bannerStyle);
			// Header columns are 100, 60 and 100 px wide starting at x 16, and Online takes the
			// rest. The row cells below copy these rects so the columns line up.
			Rect nameCol = new Rect (16, 0, 100, boxTitleRect.height);
			Rect positionCol = new Rect (nameCol.x + nameCol.width, 0, 60, boxTitleRect.height);
			Rect lastLoginCol = new Rect (positionCol.x + positionCol.width, 0, 100, boxTitleRect.height);
			Rect onlineCol = new Rect (lastLoginCol.x + lastLoginCol.width, 0, boxFrameRect.width - (lastLoginCol.x + lastLoginCol.width), boxTitleRect.height);
			GUI2X.Label (nameCol, "Name", textStyleM);
			GUI2X.Label (positionCol, "Position", textStyleM);
			GUI2X.Label (lastLoginCol, "Last Login", textStyleM);
			GUI2X.Label (onlineCol, "Online", textStyleM);

			GUI2X.EndGroup ();

			if (guildInfo != null) {
				list.OnGUI<GuildMemberData> (enabled, boxFrameRect, guildInfo.Member.ToList (),
			                             (bool enabled2, Rect clip, Rect r, GuildMemberData data) => {
					// The hit test uses the row rect clipped to the visible list area, so touching
					// a part of a row scrolled out of view opens no member popup.
					if (enabled&&GUITouch.IsClick && (r.Intersect (clip).Contains (GUI2X.ScreenToGUIPoint (GUITouch.position)))) {
						Game.sfxSource.PlayOneShot (Sound.Button);
						Game.game.popupManager.AddPopup(new GuildMemberUI(data));
					}
					GUI2X.BeginGroup (r, frameStyle);
					Rect nameCell = new Rect (nameCol);
					nameCell.height = r.height;
					Rect positionCell = new Rect (positionCol);
					positionCell.height = r.height;
					Rect lastLoginCell = new Rect (lastLoginCol);
					lastLoginCell.height = r.height;
					Rect onlineCell = new Rect (onlineCol);
					onlineCell.height = r.height;
					QualityLabel.OnGUI (nameCell, data.RoleName, data.Quality, textStyleM);
					GUI2X.Label (positionCell, data.GuildRightStr, textStyleM);
					GUI2X.Label (lastLoginCell, data.LastLogin.ToShortDateString (), textStyleM);
					GUI2X.Label (onlineCell, data.Online ? "ON" : "OFF", textStyleM);
					GUI2X.EndGroup ();
				}, blankStyle);
			}
		}

		protected void ConstructionOnGUI (bool enabled)
		{
			// guildInfo is read here without a null check. Tab 2 can only be chosen while the grid
			// is enabled, which requires guildInfo to be set, and nothing in this class resets it
			// to null.
			GUI2X.BeginGroup (constructionRect);

			// Each row is 34 px high with a 4 px gap. The button is 80 by 26, placed 8 px from the
			// right edge and 4 px below the row top.
			Rect moneyRect=new Rect(0,0,constructionRect.width,34);
			Rect rowLabelRect=new Rect(8,0,moneyRect.width-16,moneyRect.height);
			Rect rowButtonRect=new Rect(moneyRect.width - 80 - 8, 4,80,26);
			GUI2X.Box(moneyRect,string.Empty,frameStyle);
			GUI2X.Label(rowLabelRect,"Gold: "+guildInfo.Money,textStyleL);
			GUI.enabled=enabled;
            if (SoundButton.OnGUI(rowButtonRect, "Donate", GUIStyles.button))
            {
                itemID = 0;
                // itemID 0 marks a gold donation, and the slider runs from 0 to the player's gold
                // in steps of 100.
                Game.game.popupManager.AddPopup(new GuildSliderUI("Money", 0, GameData.gameData.userData.Money, 100, MoneySliderCallback));
            }
			GUI.enabled=true;

			foreach(IDCountData idc in guildInfo.Items)
			{
				// The row position advances for every guild item, including one missing from
				// ItemRes, whose slot is then drawn empty.
				moneyRect.y+=moneyRect.height+4;
				rowLabelRect.y=moneyRect.y;
				rowButtonRect.y=moneyRect.y+4;
				ItemResData itemRes=null;
				if(GameData.gameData.envData.ItemRes.TryGetValue(idc.ID,out itemRes))
				{
					GUI2X.Box(moneyRect,string.Empty,frameStyle);
					GUI2X.Label(rowLabelRect,itemRes.Name+": "+idc.Count,textStyleL);
					IDCountData ownItem;
					GameData.gameData.userData.Items.TryGetValue(idc.ID,out ownItem);
					// The item Donate button is disabled when the player has none of that item;
					// ownItem is read only when the button is clicked, by which point it is non-null.
					GUI.enabled=enabled&&ownItem!=null&&ownItem.Count>0;
                    if (SoundButton.OnGUI(rowButtonRect, "Donate", GUIStyles.button))
                    {
                        itemID = idc.ID;
                        // The slider maximum is the owned count, with step 1. The nonzero itemID
                        // makes MoneySliderCallback send an item donation.
                        Game.game.popupManager.AddPopup(new GuildSliderUI(itemRes.Name, 0, ownItem.Count, 1, MoneySliderCallback));
                    }
				}
				else
				{
					Debug.LogWarning(idc.ID);
				}
				GUI.enabled=true;
			}

			moneyRect.y+=moneyRect.height+4;
			rowLabelRect.y=moneyRect.y;
			rowButtonRect.y=moneyRect.y+4;
			GUI2X.Box(moneyRect,string.Empty,frameStyle);
			GUI2X.Label(rowLabelRect,"Tax: "+guildInfo.Tax+"%",textStyleL);
			// Only admins can change the tax, and the slider allows 0 to 30 percent.
			GUI.enabled=enabled&&GameData.gameData.userData.isGuildAdmin;
            if (SoundButton.OnGUI(rowButtonRect, "Config", GUIStyles.button))
            {
                itemID = 0;
                Game.game.popupManager.AddPopup(new GuildSliderUI("Tax", 0, 30, 1, TaxSliderCallback));
            }
			GUI.enabled=true;

			moneyRect.y+=moneyRect.height+4;
			// The last panel stretches to the bottom of the construction area and holds the
			// next-level requirements plus the LevelUp and Log buttons.
			moneyRect.height = constructionRect.height - moneyRect.y;
			rowLabelRect.y = moneyRect.y + 4;
			rowLabelRect.height=moneyRect.height-8;
			// LevelUp sits 8 px above the panel bottom. Log is placed 30 px higher, one button
			// height plus a 4 px gap.
			rowButtonRect.y = moneyRect.y + moneyRect.height - 26 - 8;
			string nextLevel="Guild Level: "+guildInfo.Level+"\nNext Level:";
			nextLevel+="\n    Gold: "+guildInfo.LevelUp.Money;
			foreach(IDCountData idc in guildInfo.LevelUp.Items)
			{
				ItemResData itemRes=null;
				if(GameData.gameData.envData.ItemRes.TryGetValue(idc.ID,out itemRes))
				{
					nextLevel+="\n    "+itemRes.Name+": "+idc.Count;
				}
			}
			GUI2X.Box(moneyRect,string.Empty,frameStyle);
			GUI2X.Label(rowLabelRect,nextLevel,nextLevelStyle);
			GUI.enabled=enabled&&GameData.gameData.userData.isGuildAdmin;
            if (SoundButton.OnGUI(rowButtonRect, "LevelUp", GUIStyles.button) && !GameData.gameData.cmdLock)
			{
				GameData.gameData.OnSendCmdReturn+=new GameEventHandler(On_Guild_LevelUp);
				// On success, On_Guild_LevelUp calls Update, which also refreshes the requirement
				// list drawn above.
				serialNo=GameData.gameData.SendCmd(GameCmd.Guild_LevelUp,true,guildInfo.GuildID);
			}

			rowButtonRect.y-=30;
			GUI.enabled=enabled;
            if (SoundButton.OnGUI(rowButtonRect, "Log", GUIStyles.button))
            {
                Game.game.popupManager.AddPopup(new GuildLogUI());
            }
			GUI.enabled=true;

			GUI2X.EndGroup ();
			
		}

		/// <summary>
		/// Same one-shot pattern as On_Guild_Info. A failed level-up leaves the display unchanged.
		/// </summary>
		protected void On_Guild_LevelUp (GameEventArgs e)
		{
			if (serialNo == e.serialNo) {
				GameData.gameData.OnSendCmdReturn-=new GameEventHandler(On_Guild_LevelUp);
				if (e.code == "0") {
					Update();
				}
			}
		}

		protected void MoneySliderCallback (UIResult r)
        {
			// Only OK sends anything; closing the slider sends no command.
			if (r.cmd == UIResult.CMD.OK) {
				GameData.gameData.OnSendCmdReturn+=new GameEventHandler(On_Guild_Donate);
				// Gold goes as the amount argument with an empty item string. An item goes as
				// amount 0 plus "id,count"; for example, item 12 with 3 chosen becomes "12,3".
				if(itemID==0)
				{
					serialNo=GameData.gameData.SendCmd (GameCmd.Guild_Donate, true, guildInfo.GuildID, (int)r.c, string.Empty);
				}
				else
				{
					serialNo=GameData.gameData.SendCmd (GameCmd.Guild_Donate, true, guildInfo.GuildID, 0, itemID + "," + r.c);
				}
			}
		}
		protected void TaxSliderCallback (UIResult r)
        {
			if (r.cmd == UIResult.CMD.OK) {
				GameData.gameData.OnSendCmdReturn+=new GameEventHandler(On_Guild_SetTax);
				serialNo=GameData.gameData.SendCmd (GameCmd.Guild_SetTax, true, guildInfo.GuildID, (int)r.c);
			}
		}
		
		protected void On_Guild_Donate (GameEventArgs e)
		{
			if (serialNo == e.serialNo) {
				GameData.gameData.OnSendCmdReturn-=new GameEventHandler(On_Guild_Donate);
				if (e.code == "0") {
					Update();
				}
			}
		}

		protected void On_Guild_SetTax (GameEventArgs e)
		{
			if (serialNo == e.serialNo) {
				GameData.gameData.OnSendCmdReturn-=new GameEventHandler(On_Guild_SetTax);
				if (e.code == "0") {
					Update();
				}
			}
		}

		protected void On_Guild_Leave (GameEventArgs e)
		{
			if (serialNo == e.serialNo) {
				GameData.gameData.OnSendCmdReturn-=new GameEventHandler(On_Guild_Leave);
				// On failure the window stays open.
				if (e.code == "0") {
					Close();
				}
			}
		}
		protected void On_Guild_Remove (GameEventArgs e)
		{
			if (serialNo == e.serialNo) {
				GameData.gameData.OnSendCmdReturn-=new GameEventHandler(On_Guild_Remove);
				// A failed dissolve leaves the window open, and the timer stays paused because it
				// was paused before Guild_Remove was sent.
				if (e.code == "0") {
					Close();
				}
			}
		}
	}
}
