/*
 * Arena screen built on AttackUI. The constructor subscribes to command replies, collects every
 * hero of level 10 or more across all cities, sorts them by level and preselects the last hero
 * chosen. Whenever the selected hero changes, OnWindow requests arena info; the reply fills rank,
 * prize, cooldown times and the opponent list. A challenge is sent, the returned battle is
 * simulated locally to its end, and the outcome is sent back. The final reply closes the
 * processing box, spends a daily chance and reports the result. Close removes the reply
 * subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Data.Classes;
using Data;
using System.Xml.Linq;
using Scene.War.Core;

namespace MyGUI
{
    public class ArenaUI : AttackUI
    {
        private const string BTN_CLOSE = "Close";

		private List<Data.Classes.HeroData> heroDatas=new List<Data.Classes.HeroData>();
		private VList targetList=new VList(48,1);
		
		int nowHeroID=-1;

		private bool loading=true;

		
		Data.Classes.BattleData warData;
		string sn;
		
		List<Data.Classes.HeroData> myHeros=new List<Data.Classes.HeroData>();
		
		DateTime nextTime=Data.GameData.gameData.ServerTime;
		DateTime nextArenaPrizeTime=Data.GameData.gameData.ServerTime;
		
        string[] btns = new string[]{ BTN_CLOSE };
        public ArenaUI()
            : base("Arena")
        {
			Data.GameData.gameData.OnSendCmdReturn += gameData_OnSendCmdReturn;
			
			foreach(Data.Classes.CityData cityData in Data.GameData.gameData.userData.Citys.Values)
			{
				myHeros.AddRange(cityData.Heros.Values.Where(i => i.Level>=10));
			}
			// Sorts levels descending; levels 12, 30 and 15 become 30, 15 and 12.
			myHeros.Sort((Data.Classes.HeroData x,Data.Classes.HeroData y)=>{return y.Level-x.Level;});
			selectedHero=myHeros.FirstOrDefault(i=>i.HeroID==AttackUI.lastSelectedHeroID);
			if(selectedHero==null && myHeros.Count>0)
			{
				selectedHero=myHeros[0];
			}
        }
		private void gameData_OnSendCmdReturn(GameEventArgs args)
		{
			if(args.cmd==GameCmd.My_HeroArenaInfo)
			{
				XElement node=args.data.Element("HeroArenaInfo");
				if(node!=null)
				{
					int heroID=node.ElementOrDefault("HeroID").Int32Value();
					// A reply for a hero other than the one last requested is stale and dropped.
					if(heroID!=nowHeroID)return;// not the expected ask

					selectedHero.ArenaOrder=node.ElementOrDefault("ArenaOrder").Int32Value();
					selectedHero.ArenaPrize=node.ElementOrDefault("ArenaPrize").Int32Value();
					selectedHero.ArenaDeltaOrder=node.ElementOrDefault("ArenaDeltaOrder").Int32Value();
					
					nextTime=node.ElementOrDefault("NextArenaTime").DateTimeValue();
					nextArenaPrizeTime=node.ElementOrDefault("NextArenaPrizeTime").DateTimeValue();
					
					// Opponents are appended to the list cleared in OnWindow, then sorted by arena
					// order descending; orders 5, 2 and 9 become 9, 5 and 2.
					heroDatas.AddRange(node.Element("Heros").PareseArrayNode<HeroData>("row"));
					heroDatas.Sort((Data.Classes.HeroData x,Data.Classes.HeroData y)=>{return y.ArenaOrder-x.ArenaOrder;});
					
					loading=false;
				}
			}
		}
        public override void Close()
        {
            base.Close();

			Data.GameData.gameData.OnSendCmdReturn -= gameData_OnSendCmdReturn;
        }
        protected override void OnWindow(bool enabled)
        {
			// nowHeroID tracks which hero's info was requested. Changing the selection, or
			// resetting nowHeroID to -1 elsewhere, clears the list and sends a fresh request.
			if(selectedHero!=null && selectedHero.HeroID!=nowHeroID)
			{
				heroDatas.Clear();
				nowHeroID=selectedHero.HeroID;
				
				loading=true;
				Data.GameData.gameData.SendCmd(GameCmd.My_HeroArenaInfo,false,selectedHero.CityID,selectedHero.HeroID);
			}

			
            Rect r=new Rect(0,0,client.width,30);

            GUI2X.BeginGroup(r, bannerStyle);
            Rect rr=new Rect(8, 3, r.width - 16, 24);

			if(selectedHero!=null && !loading)
			{
				// The prize and its collection countdown appear only for ranks up to 100. The
				// cooldown label shares the same banner row, right-aligned.
				if(selectedHero.ArenaOrder<=100)
				{
					GUI2X.Label(rr,"Prize: "+selectedHero.ArenaPrize+" C",textStyleL);
					if(Data.GameData.gameData.ServerTime<nextArenaPrizeTime)
					{
					    GUI2X.Label(rr,"Time to take: " + TimeUtil.getTimeRemainingStr(nextArenaPrizeTime), textStyleM);
					}
				}
			}
			if (Data.GameData.gameData.ServerTime<nextTime)
			{
				GUI2X.Label(rr, "CD: " + TimeUtil.getTimeRemainingStr(nextTime).Substring(3), textStyleR);
			}

            GUI2X.EndGroup();
			r.y += r.yMax+4;
            
			// Two half-width panels, each 174 high: the hero panel on the left, opponents on the
			// right.
			r.width=(int)client.width/2-2;
			r.height=174;
			
            OnGUI_Hero(enabled,r,selectedHero,myHeros);
            r.x = client.width - r.width;
            OnGUI_Target(enabled,r);
			
            OnGUI_Btns(enabled);

            OnGUI_Btns(enabled);
        }
		
		public override void OnGUI_HeroExtra(bool enabled, HeroData heroData)
        {
			base.OnGUI_HeroExtra(enabled,heroData);
			
			GUI.color=Color.yellow;
			
			GUI2X.Label(new Rect(8,52,1000,13),"Arena Rank: " + (loading? "Loading...":(heroData.ArenaOrder==0 ? "None":heroData.ArenaOrder.ToString())),textStyleL);
			
			// The rank change is green for a gain, red for a loss and white for none. The color is
			// reset afterwards so later draws are not tinted.
			if(!loading)
			{
				if(heroData.ArenaDeltaOrder>0)
				{
					GUI.color=Color.green;
				}
				else if(heroData.ArenaDeltaOrder<0)
				{
					GUI.color=Color.red;
				}
				else
				{
					GUI.color=Color.white;
				}
				
				GUI2X.Label(new Rect(120,52,1000,13),"Change: "+heroData.ArenaDeltaOrder,textStyleL);
			}
			GUI.color=Color.white;
		}
		/// <summary>
		/// Empty override: this screen draws no target title.
		/// </summary>
		protected override void OnGUI_TargetTitle (Rect r)
		{
		}
		protected override void OnGUI_Target(bool enabled, Rect r)
		{
			GUI2X.BeginGroup(r);

			Rect rr=new Rect(0,0,r.width,r.height);
			GUI2X.BeginGroup(rr,frameStyle);

			if(loading)
			{
				GUI2X.Label(rr, "Loading...",textStyleM); 
			}
			else if(selectedCity!=null && selectedHero!=null)
			{
				targetList.OnGUI<HeroData>(enabled, new Rect(4, 4, rr.width - 8, rr.height - 8), heroDatas, OnGUITargetHero,blankStyle);
			}
			GUI2X.EndGroup();
			GUI2X.EndGroup();
		}
		private void OnGUITargetHero(bool enabled, Rect clip, Rect r, Data.Classes.HeroData heroData)
		{
			GUI2X.BeginGroup(r);
			
			Rect rr = new Rect(0, 0, r.width, r.height);
			
			GUI2X.Box(rr, string.Empty, frameStyle);
			rr=new Rect(4,4,40,40);

			
			heroIcon.OnGUI(rr,heroData.Head,heroData.Quality,"Lv: "+heroData.Level);

			if (enabled && GUITouch.IsGUIRectClick(rr))
			{
				new MyGUI.InfoHeroUI(heroData.HeroID).AddToPopup();
			}

			// title
			rr.x=48;rr.y=4;
			rr.width=1000;rr.height=20;
			QualityLabel.OnGUI(rr,heroData.HeroName,heroData.Quality,textStyleL);
			

			rr.y+=20;
			GUI.color=Color.yellow;
			GUI2X.Label(rr,"Arena Rank: "+heroData.ArenaOrder,textStyleL);
			GUI.color=Color.white;
			
			GUI.enabled=enabled && selectedHero!=null && !loading;
			// Challenge buttons appear only while daily chances remain.
			if(Data.GameData.gameData.userData.ArenaTimes>0)
			{
				// Once the cooldown has passed, the button starts a real challenge. Before then it
				// opens a clear-cooldown purchase, and on code "0" that purchase sets nextTime to
				// now, so the next frame shows the real button.
				if (Data.GameData.gameData.ServerTime>=nextTime)
				{
					if (SoundButton.OnGUI(new Rect(r.width-64,4,60,20),"Challenge", GUIStyles.button))
					{
						// The "Processing..." box closes by itself after 30*1000 unless a later
						// reply closes it first.
						MessageBox.Show("Processing...", null, null).SetTimeout(30*1000);
						warData=null;
						Data.GameData.gameData.OnSendCmdReturn += OnChallengeReturn;
						sn=Data.GameData.gameData.SendCmd(GameCmd.My_HeroArenaChallenge, true, new object[] { selectedHero.CityID,selectedHero.HeroID, heroData.HeroID });
					}
				}
				else
				{
					if (SoundButton.OnGUI(new Rect(r.width-64,4,60,20),"Challenge", GUIStyles.button2))
					{
						new ConsumeUI(PointFuncData.FuncIDs.Arena_ClearCD, (GameEventArgs e) =>
							{
								if (e.code == "0")
								{
									nextTime=GameData.gameData.ServerTime;
								}
							}).AddToPopup();
					}
				}
			}
			GUI.enabled=true;
			GUI2X.EndGroup();
		}
		private void OnChallengeReturn(GameEventArgs e)
		{
			// sn holds the serial of the latest command sent, so the same field guards both the
			// challenge reply and the later result reply.
			if(e.serialNo==sn)
			{
				Data.GameData.gameData.OnSendCmdReturn -= OnChallengeReturn;
				if(e.code=="0")
				{
					XElement node=e.data.Element("War");
					UnityEngine.Debug.Log(node);
					if(node!=null)
					{
						warData=new BattleData(node);
						

						BattleField bf = new BattleField();
						bf.Init(warData);
						int logicCount=0;
						// The battle is simulated locally by calling Logic until it returns true;
						// the resulting BattleData replaces the one received.
						while (!bf.Logic())
						{
							logicCount++;
						}
						
						warData=bf.Result;
						
						Data.GameData.gameData.OnSendCmdReturn += gameData_OnWarResult;
						// Sends the defender, the result and, when the challenger won, the
						// received Source element with CR and LF removed; otherwise an empty
						// string.
						sn=Data.GameData.gameData.SendCmd(GameCmd.My_HeroArenaChallengeResult, true, selectedHero.CityID, selectedHero.HeroID, warData.defenderData.heroID, warData.warResult, warData.warResult>0 ? node.Element("Source").ToString().Replace("\r",string.Empty).Replace("\n",string.Empty) : string.Empty);
					}
					else
					{
						MessageBox.CloseAll();
					}
				}
				else
				{
					// Setting nowHeroID to -1 makes OnWindow re-request arena info on the next
					// frame.
					nowHeroID=-1; // refresh cd time
				}
			}
		}
		private void gameData_OnWarResult(GameEventArgs e)
		{
			if(e.serialNo==sn)
			{
				Data.GameData.gameData.OnSendCmdReturn -= gameData_OnWarResult;

				MessageBox.CloseAll();

				nowHeroID=-1; // refresh cd time
				
				if(e.code=="0")
				{
					// Chances are decremented but never below zero.
					if(Data.GameData.gameData.userData.ArenaTimes>0)
					{
						Data.GameData.gameData.userData.ArenaTimes--;
					}
					Debug.Log(e.data);
					if(warData.warResult>0)
					{
						MessageBox.Show(string.Format("Challenge success, {0}'s rank rise to {1}.",selectedHero.HeroName,e.data.ElementOrDefault("Result").ElementOrDefault("SOrder").Int32Value()),null,null,"OK");
					}
					else
					{
						// On a loss, "View" replays the locally simulated battle in the battle
						// scene.
						MessageBox.Show("Challenge failed, rank stayed.", null, (MessageBox.Result r) =>
							{
								if ("View".Equals(r.result))
								{
									Game.game.PushScene(new Scene.War.BattleFieldScene(), warData);
								}
							}
						, "View", BTN_CLOSE);
					}
				}
			}
		}
        protected override void OnGUI_Btns(bool enabled)
        {
            // OnGUI_Bottom returns the label of the clicked button, which is matched by its text.
            switch (OnGUI_Bottom(btns, enabled))
            {
                case BTN_CLOSE: Close();
                    break;
            }
			
			// The remaining daily chances are drawn at the left end of the same 26-pixel bottom
			// strip as the buttons.
			Rect r = new Rect(4, client.height - 26, client.width, 26);
			GUI2X.Label(r, "Challenge chance remain today: " + Data.GameData.gameData.userData.ArenaTimes, textStyleL);
        }
    }
}
