/*
 * Builds the combat popup for attacking a demon stage and runs the battle on the client. The
 * constructor totals the defenders' population and strength, and OnGUI_Target draws the demon, its
 * AP cost, its level requirement and up to five defender slots. The Attack button, after an AP
 * check, shows a progress box, closes the window and sets a flag. OnClosed then sends
 * My_HeroAttackDemon2, and its reply becomes a BattleData that is simulated step by step in a
 * BattleField. The result goes back as War_AttackDemonResult, and the second reply updates the
 * data and hands it to the callback. Both replies are matched by the serial number in sn.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using Data;
using Data.Classes;
using Scene.War.Core;
using UnityEngine;

namespace MyGUI
{
    public class AttackDemonUI2 : AttackUI
    {
        private const string BTN_CLOSE = "Close";
        private const string BTN_ATTACK = "Attack";

        private string[] btns = new string[] { BTN_ATTACK, BTN_CLOSE };
        /// <summary>
        /// Sum of Popu × Count over the demon's defenders, computed once in the constructor and
        /// shown as "Sup". Defenders whose ID has no SoldierRes entry add nothing.
        /// </summary>
        public int defPop;
        /// <summary>
        /// The same sum using FightValue, shown as "Str": 3 soldiers of FightValue 40 and 2 of 25
        /// give 170.
        /// </summary>
        public int defStr;
        private DemonData target;
        /// <summary>
        /// 返回
        /// </summary>
        /// <param name="data">战斗数据</param>
        public delegate void Callback(BattleData data);
        /// <summary>
        /// Invoked from gameData_OnWarResult with the final battle data. When it is null, nothing
        /// is reported.
        /// </summary>
        private Callback callback;
        /// <summary>
        /// Serial number of the last command sent. It is overwritten when the result command goes
        /// out, so each handler reacts only to its own reply.
        /// </summary>
        private string sn;
        /// <summary>
        /// Set by the Attack button and consumed in OnClosed, which sends the attack command and
        /// clears the flag.
        /// </summary>
        private bool attack;
        /// <summary>
        /// Built from the first reply, replaced by the simulation result, then updated in place by
        /// the second reply before the callback runs.
        /// </summary>
        private BattleData warData;

        public AttackDemonUI2(DemonData demonData, Callback callback)
            : base("Combat")
        {
            this.callback = callback;
            target = demonData;
            foreach (IDCountData item in demonData.DefSoldiers)
            {
                SoldierResData data;
                if (GameData.gameData.envData.SoldierRes.TryGetValue(item.ID, out data))
                {
                    defPop += data.Popu * item.Count;
                    defStr += data.FightValue * item.Count;
                }
            }

        }

        protected override void OnGUI_TargetTitle(Rect r)
        {

        }

        protected override void OnGUI_Target(bool enabled, Rect r)
        {
            DemonData data = target;
            GUI2X.BeginGroup(r);
            {

                Rect r1 = new Rect(0, 0, r.width, 130);
                GUI2X.BeginGroup(r1, frameStyle);
                {
                    if (data != null)
                    {

                        Rect r2 = new Rect(8, 8, 40, 40);
                        heroIcon.OnGUI(r2, data.Head, 0, string.Empty);
                        r2.x += 48;
                        r2.width = r.width - 48 - 8 - 8;
                        r2.height = 13;

                        //Lable HeroName
                        GUI2X.Label(r2, data.Name, textStyleL);
                        r2.y += 14;
                        //Lable Level
                        GUI2X.Label(r2, "Lv: " + data.Level, textStyleL);
                        r2.y += 14;

                        //Lable CostAP
                        GUI2X.Label(r2, "Cost AP: " + data.ActionValue, textStyleL);
                        r2.y += 14;

                        // The requirement line turns red when no hero is selected or the hero is
                        // below MinLevel. GUI.color is reset to white right after, so later
                        // drawing is unaffected.
                        if (selectedHero == null || selectedHero.Level < data.MinLevel)
                        {
                            GUI.color = Color.red;
                        }
                        r2.x = 8;
                        GUI2X.Label(r2, "Require Hero Lv: " + data.MinLevel, textStyleL);
                        GUI.color = Color.white;

                        r2.y = r2.yMax + 6;
                        r2.x = 8;
                        //Lable Sup
                        GUI2X.Label(r2, "Sup: " + defPop, textStyleL);
                        r2.x += r2.width;
                        //Lable Atk
                        GUI2X.Label(r2, "Str: " + defStr, textStyleL);

                        r2.y = r2.yMax + 4;
                        r2.x = 8;
                        r2.width = 32;
                        r2.height = 32;
                        int j = 0;
                        foreach (IDCountData item in data.DefSoldiers)
                        {
                            // A slot with ID 0 or Count 0 is drawn as a blank icon but still takes
                            // a position and an index.
                            if (item.ID == 0 || item.Count == 0)
                            {
                                soldierIcon.OnGUI(r2, null);
                            }
                            else
                            {
                                soldierIcon.OnGUI_No(enabled, r2, item.ID, j, item.Count);
                            }
                            r2.x = r2.xMax + 7;
                            j++;
                        }
                        // Pads the row out to five slots; when there are five or more defenders
                        // this loop does nothing.
                        for (; j < 5;j++)
                        {
                            soldierIcon.OnGUI_Empty(r2, j);
                            r2.x = r2.xMax + 7;
                        }
                    }
                }
                GUI2X.EndGroup();

                r1.x = 0;
                r1.y = r1.yMax + 4;
                r1.width = r.width;
                r1.height = 40;
                GUI2X.BeginGroup(r1, bannerStyle);
                {
                }
                GUI2X.EndGroup();
            }
            GUI2X.EndGroup();
        }

        protected override void OnGUI_Btns(bool enabled)
        {
            // Attack needs a target and a hero with positive Popu who meets MinLevel; Close
            // depends only on enabled.
            bool enable = enabled && selectedHero != null && selectedHero.Popu > 0 && target != null && !(selectedHero.Level < target.MinLevel);
            switch (OnGUI_Bottom(btns, enable, enabled))
            {
                case BTN_CLOSE:
                    Close();
                    break;
                case BTN_ATTACK:
                    // Here the AP cost comes from the demon itself, not from the global params.
                    if (GameData.gameData.userData.ActionValue < target.ActionValue)
                    {
                        PointFuncData pointFuncData;
                        if (GameData.gameData.envData.PointFuncs.TryGetValue(PointFuncData.FuncIDs.AP_Recover, out pointFuncData))
                        {
                            // Same refill price as the city windows: Point for each started block
                            // of 100 missing AP.
                            int p = pointFuncData.Point * ((GameData.gameData.userData.MaxActionValue - GameData.gameData.userData.ActionValue - 1) / 100 + 1);
                            new ConsumeUI(PointFuncData.FuncIDs.AP_Recover, new Dictionary<string, string> { { "{point}", p.ToString() } }, null, GameData.gameData.userData.RoleID).AddToPopup();
                        }
                    }
                    else if(!GameData.gameData.cmdLock)
                    {
                        AttackUI.lastSelectedHeroID = selectedHero.HeroID;
                        // The command is not sent here. The window is closed and the send happens
                        // in OnClosed, while the progress box stays until a reply handler calls
                        // MessageBox.CloseAll or the 20000 timeout passes.
                        MessageBox.Show("Processing...").SetTimeout(20000);
                        Close();
                        attack = true;
                    }
                    break;
            }
        }

        protected override void OnClosed()
        {
            base.OnClosed();
            // Sends only after an Attack click, so closing through Close sends nothing. The flag
            // is cleared first so that a later close does not send again.
            if (attack)
            {
                attack = false;
                GameData.gameData.OnSendCmdReturn += gameData_OnAttackReturn;
                // Arguments are the source city, hero, demon StageID and ID, and the formation.
                // The returned serial number is kept for matching the reply.
                sn = GameData.gameData.SendCmd(GameCmd.My_HeroAttackDemon2, true, selectedCity.CityID, selectedHero.HeroID,target.StageID,target.ID, selectedHero.Formation);
            }
        }

        void gameData_OnAttackReturn(GameEventArgs e)
        {
            if (e.serialNo == sn)
            {
                GameData.gameData.OnSendCmdReturn -= gameData_OnAttackReturn;
                if (e.code == "0")
                {
                    // A success reply without a War element only closes the progress box, and
                    // nothing more happens.
                    XElement wardEle = e.data.Element("War");
                    Debug.Log(wardEle);
                    
                    if(wardEle != null)
                    {
                        warData = new BattleData(wardEle);
                        // For these three demon IDs, the defender formation is replaced before
                        // simulation with a new FormationData whose cell [2][2] is set to 5.
                        if(target.ID == 50101 || target.ID == 50151 || target.ID == 50161)
                        {
                            warData.defenderData.formation = new FormationData();
                            warData.defenderData.formation.Data[2][2] = 5;
                        }
                        
                        BattleField battleField = new BattleField();
                        battleField.Init(warData);

                        int i = 0;
                        // Logic advances the battle one step and returns true when the battle is
                        // over; i counts the steps.
                        while (!battleField.Logic())
                        {
                            i++;
                        }
                            warData = battleField.Result;
                            GameData.gameData.OnSendCmdReturn += gameData_OnWarResult;
                            string attackerResult, defenderResult;
                            warData.ResultString(out attackerResult, out defenderResult);
                            // Sends the war ID, simulator version, result and per-side result
                            // strings. The last value comes from the step count: 95 steps give 95
                            // / 30 = 3 in integer arithmetic, CeilToInt keeps 3, and 13 is sent.
                            sn = GameData.gameData.SendCmd(GameCmd.War_AttackDemonResult, true, warData.WarID, battleField.version, warData.warResult, attackerResult, defenderResult,Mathf.CeilToInt((float)(i/30)) + 10);
                    }
                    else
                    {
                        MessageBox.CloseAll();
                    }
                }
                else
                {
                    MessageBox.CloseAll();
                }
            }
        }

        /// <summary>
        /// Closes the progress box on any reply that matches sn. On code "0" with a War element,
        /// the data is merged into warData and passed to the callback.
        /// </summary>
        void gameData_OnWarResult(GameEventArgs e)
        {
            if (e.serialNo == sn)
            {
                GameData.gameData.OnSendCmdReturn -= gameData_OnWarResult;
                MessageBox.CloseAll();
                if (e.code == "0")
                {
                    XElement wardEle = e.data.Element("War");
                    Debug.Log(wardEle);
                    
                    if (wardEle != null)
                    {
                        warData.Parse(wardEle);
                        if (callback != null)
                        {
                            callback(warData);
                        }
                    }
                }
            }
        } 


    }
}
