/*
 * Builds the combat popup for capturing a city held by defending soldiers. The constructor totals
 * the defenders' population and strength, and the target panel shows the owner, guild, location,
 * AP cost, march time, those totals and up to five defender slots. The only action, Capture,
 * checks the user's AP against Action_CaptureCity. It then either opens the AP purchase dialog or
 * sends My_HeroAttack with attack type Capture. gameData_OnAttackReturn detaches itself on the
 * first My_HeroAttack reply and closes the window when the code is "0".
 */
using System.Collections.Generic;
using Data;
using Data.Classes;
using UnityEngine;
namespace MyGUI
{
    /// <summary>
    /// 攻击野城
    /// </summary>
    public class AttackEmptyCityUI : AttackUI
    {
        private const string BTN_CLOSE = "Close";
        private const string BTN_CAPTURE = "Capture";

        /// <summary>
        /// Capture's flag comes first in OnGUI_Bottom and Close's second.
        /// </summary>
        private string[] btns = new string[] { BTN_CAPTURE , BTN_CLOSE };
        
        private CityData targetCity;
        /// <summary>
        /// Sum of Popu × Count over the values of targetCity.DefSoldiers, computed once. Unknown
        /// soldier IDs add nothing, and later changes to the garrison are not reflected.
        /// </summary>
        private int defPop;
        /// <summary>
        /// The same sum using FightValue, shown as "Str".
        /// </summary>
        private int defStr;

        public AttackEmptyCityUI(CityData targetCity)
            : base("Combat")
        {
            this.targetCity = targetCity;
            // The totals are computed here once, so the GUI does not repeat the SoldierRes lookups
            // on every draw.
            foreach (IDCountData item in targetCity.DefSoldiers.Values)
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
            GUI2X.Label(r, "Target: " + targetCity.CityName, textStyleR);
        }

        protected override void OnGUI_Target(bool enabled, Rect r)
        {
            CityData data = targetCity;
            GUI2X.BeginGroup(r);
            {
                Rect r1 = new Rect(0, 0, r.width, 130);
                GUI2X.BeginGroup(r1, frameStyle);
                {
                    if (data != null)
                    {
                        Rect r2 = new Rect(8, 8, 40, 40);
                        cityIcon.OnGUI(r2, data.Class);
                        r2.x += 48;
                        r2.width = r.width - 48 - 8 - 8;
                        r2.height = 13;
                        //Lable Player
                        GUI2X.Label(r2, "Player: " + data.RoleName, textStyleL);
                        r2.y += 14;
                        //Lable Guild
                        GUI2X.Label(r2, "Guild: " + (data.Role == null ? string.Empty : data.Role.GuildName), textStyleL);
                        r2.y += 14;
                        //Lable Location
                        Vector2 worldPosition = data.PosOfWorld;
                        GUI2X.Label(r2, "Location: " +  (int)worldPosition.x / 10 + ", " + (int)worldPosition.y/10, textStyleL);
                        r2.y = r2.yMax + 4;
                        r2.x = 8;
                        // Two-column layout: each label is half the inner width, (r.width - 16) /
                        // 2. x moves right by one width for the right column and back for the next
                        // row.
                        r2.width = (r.width - 16) / 2;
                        r2.height = 14;
                        //Lable CostAP
                        GUI2X.Label(r2, "Cost AP: " + GameData.gameData.envData.Params.Action_CaptureCity, textStyleL);
                        r2.x += r2.width;
                        //Lable Time
                        GUI2X.Label(r2, "Time: " + GetTime(), textStyleL);
                        r2.y += 16;
                        r2.x -= r2.width;
                        //Lable Sup
                        GUI2X.Label(r2, "Sup: " + defPop, textStyleL);
                        r2.x += r2.width;
                        //Lable Str
                        GUI2X.Label(r2, "Str: " + defStr, textStyleL);

                        r2.y = r2.yMax + 4;
                        r2.x = 8;
                        r2.width = 32;
                        r2.height = 32;
                        int i = 0;
                        foreach (IDCountData item in data.DefSoldiers.Values)
                        {
                            // Each garrison entry takes one slot in dictionary order, spaced 7
                            // apart. The loop that follows fills the row up to five slots.
                            soldierIcon.OnGUI_No(enabled, r2, item.ID, i, item.Count);
                            r2.x = r2.xMax + 7;
                            i++;
                        }
                        for (; i < 5; i++)
                        {
                            soldierIcon.OnGUI_Empty(r2, i);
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
            // Capture requires a target and a hero with positive FightValue; Close needs only
            // enabled.
            switch (OnGUI_Bottom(btns, enabled && selectedHero != null && selectedHero.FightValue > 0 && targetCity != null,enabled))
            {
                case BTN_CLOSE:
                    Close();
                    break;
                case BTN_CAPTURE:
                    if (GameData.gameData.userData.ActionValue < GameData.gameData.envData.Params.Action_CaptureCity)
                    {
                        PointFuncData pointFuncData;
                        if (GameData.gameData.envData.PointFuncs.TryGetValue(PointFuncData.FuncIDs.AP_Recover, out pointFuncData))
                        {
                            // With MaxActionValue 300 and ActionValue 150, (300 - 150 - 1) / 100 +
                            // 1 = 2, so the refill costs 2 × Point.
                            int p = pointFuncData.Point * ((GameData.gameData.userData.MaxActionValue - GameData.gameData.userData.ActionValue - 1) / 100 + 1);
                            new ConsumeUI(PointFuncData.FuncIDs.AP_Recover, new Dictionary<string, string> { { "{point}", p.ToString() } }, null, GameData.gameData.userData.RoleID).AddToPopup();
                        }
                    }
                    else if (!GameData.gameData.cmdLock)
                    {
                        AttackUI.lastSelectedHeroID = selectedHero.HeroID;
                        GameData.gameData.OnSendCmdReturn += gameData_OnAttackReturn;
                        // Sends Capture (2) as the attack type, along with the source city, hero,
                        // target city and formation. The handler is attached beforehand.
                        GameData.gameData.SendCmd(GameCmd.My_HeroAttack, true, selectedCity.CityID, selectedHero.HeroID, targetCity.CityID, (int)AttackType.Capture, selectedHero.Formation);
                    }
                    break;
            }
        }

        /// <summary>
        /// Matches on the command, not a serial number, and closes the window only on code "0".
        /// </summary>
        void gameData_OnAttackReturn(GameEventArgs e)
        {
            if (e.cmd == GameCmd.My_HeroAttack)
            {
                GameData.gameData.OnSendCmdReturn -= gameData_OnAttackReturn;
                if (e.code == "0")
                {
                    Close();
                }
            }
        }

        private string GetTime()
        {
            float distance = 0;
            if (selectedHero != null && targetCity != null)
            {
                // Equal MapID / 10000 means in-region travel, timed from distance and hero speed.
                // Otherwise the time is a fixed PlanetTime × 3600 plus Base_HeroWorldTime. Without
                // a hero or target the formatting of 0 is returned.
                if (selectedCity.MapID / 10000 == targetCity.MapID / 10000)
                {
                    float mapdistance = Vector2.Distance(selectedCity.PosOfWorld, targetCity.PosOfWorld);
                    float speed = selectedHero.ActionSpeed;
                    distance = mapdistance * 60 / (GameData.gameData.envData.Params.Base_HeroInMapSpeed * speed);
                    distance += GameData.gameData.envData.Params.Base_HeroInMapTime;
                }
                else
                {
                    distance = GameData.gameData.envData.Params.PlanetTime * 3600;
                    distance += GameData.gameData.envData.Params.Base_HeroWorldTime;
                }
            }
            return TimeUtil.getTimeStr(distance * 1000);
        }

        /// <summary>
        /// Only Capture is sent by this class; Destroy here has the value 4.
        /// </summary>
        public enum AttackType
        {
            Plunder = 1,
            Capture = 2,
            Destroy = 4
        }
    }
}
