/*
 * Window for sending the selected hero to defend another city, built on AttackUI. The right panel
 * shows the target's owner, guild, location, estimated travel time and action point cost. Pressing
 * Defense opens an action point recovery offer when points are short; otherwise it sends
 * My_HeroHelpAgainst and listens for the reply. The window closes only when that reply has code
 * "0".
 */
using Data;
using System.Collections.Generic;
using U = UnityEngine;

namespace MyGUI
{
    public class DefenseCityUI : AttackUI
    {
        private const string BTN_CLOSE = "Close";
        private const string BTN_DEFENSE = "Defense";
        /// <summary>
        /// The order here must match the bool array in OnGUI_Btns. Defense uses canDefend, and
        /// Close uses the plain enabled flag.
        /// </summary>
        private string[] btns = new string[] { BTN_DEFENSE, BTN_CLOSE };

        private Data.Classes.CityData targetCity;

        public DefenseCityUI(Data.Classes.CityData targetCity) : base("Defense")
        {
            this.targetCity = targetCity;
        }

        protected override void OnGUI_TargetTitle(U.Rect r)
        {
            GUI2X.Label(r, "Target: " + targetCity.CityName, textStyleR);
        }

        // Target
        protected override void OnGUI_Target(bool enabled, U.Rect r)
        {
            Data.Classes.CityData cityData = targetCity;
           
            GUI2X.BeginGroup(r);
            {
                U.Rect r2 = new U.Rect(0, 0, r.width, 130);
                GUI2X.BeginGroup(r2, frameStyle);
                {
                    if (cityData != null)
                    {
                        U.Rect r3 = new U.Rect(8, 8, 40, 40);
                        cityIcon.OnGUI(r3, cityData.Class);

                        r3.x += 48;
                        r3.width = r.width - 48 - 8 - 8;
                        r3.height = 13;

                        GUI2X.Label(r3, "Player: " + cityData.RoleName, textStyleL);
                        r3.y += 14;
                        GUI2X.Label(r3, "Guild: " + (cityData.Role == null ? string.Empty : cityData.Role.GuildName), textStyleL);
                        r3.y += 14;
                        U.Vector2 pos = cityData.PosOfWorld;
                        // Each coordinate is truncated to int and then divided by 10 with integer
                        // division. For example, (1234.7, 56) shows "123, 5".
                        GUI2X.Label(r3, "Location: "+ (int)pos.x/ 10 + ", " + (int)pos.y / 10, textStyleL);

                        r3.y = r3.yMax + 4;
                        r3.x = 8;
                        r3.width = r.width;
                        r3.height = 14;
                        GUI2X.Label(r3, "Time: " + GetTime(), textStyleL);
                        r3.y += 16;
                        // textStyleL is a shared style object, so its alignment is switched only
                        // for this label and then restored to MiddleLeft.
                        textStyleL.alignment = U.TextAnchor.UpperLeft;
                        GUI2X.Label(r3, "Cost AP: " + GameData.gameData.envData.Params.Action_HelpAgainst, textStyleL);
                        textStyleL.alignment = U.TextAnchor.MiddleLeft;
                    }
                }
                GUI2X.EndGroup();

                r2.x = 0;
                r2.y = r2.yMax + 4;
                r2.width = r.width;
                r2.height = 40;
                GUI2X.BeginGroup(r2, bannerStyle);
                {
                    U.GUI.enabled = enabled;
                    // Half-width button, vertically centered: (40 − 24) / 2 = 8.
                    U.Rect r4 = new U.Rect(8, (r2.height - 24) / 2, (r2.width - 24) / 2, 24);
                    if (SoundButton.OnGUI(r4, "Details", GUIStyles.button))
                    {
                        new InfoRoleUI(targetCity.RoleID).AddToPopup();
                    }
                    U.GUI.enabled = true;
                }
                GUI2X.EndGroup();

                r2.y = r2.yMax + 4;
                r2.height = 4;
                GUI2X.Box(r2, string.Empty, lineStyle);
            }
            GUI2X.EndGroup();
        }

        protected override void OnGUI_Btns(bool enabled)
        {
            // Defense also needs a hero with a positive FightValue and a non-null target.
            bool canDefend = enabled && selectedHero != null && selectedHero.FightValue > 0 && targetCity != null;

            switch (OnGUI_Bottom(btns, new bool[] { canDefend, enabled}))
            {
                case BTN_CLOSE:
                    Close();
                    break;
                case BTN_DEFENSE:
                    if (GameData.gameData.userData.ActionValue < GameData.gameData.envData.Params.Action_HelpAgainst)
                    {
                        if (GameData.gameData.envData.PointFuncs.TryGetValue(Data.Classes.PointFuncData.FuncIDs.AP_Recover, out Data.Classes.PointFuncData pfd))
                        {
                            // Multiplies the unit price by the missing action points divided by
                            // 100, rounded up. For example, with a max of 200 and a current value
                            // of 30, 170 are missing, so (169 / 100) + 1 = 2 units. With exactly
                            // 100 missing, the result is 1 unit.
                            int point = pfd.Point * ((GameData.gameData.userData.MaxActionValue - GameData.gameData.userData.ActionValue - 1) / 100 + 1);
                            int cmd = (int)Data.Classes.PointFuncData.FuncIDs.AP_Recover;
                            Dictionary<string, string> dict = new Dictionary<string, string>();
                            // The computed cost is passed to ConsumeUI under the "{point}" key.
                            dict.Add("{point}", point.ToString());
                           
                            new ConsumeUI((Data.Classes.PointFuncData.FuncIDs)cmd, dict, null, GameData.gameData.userData.RoleID).AddToPopup();
                        }
                    }
                    else
                    {
                        // While cmdLock is set, pressing Defense does nothing.
                        if (!Data.GameData.gameData.cmdLock)
                        {
                            // Stored before sending, so the next AttackUI window preselects this
                            // hero.
                            AttackUI.lastSelectedHeroID = selectedHero.HeroID;
                            Data.GameData.gameData.OnSendCmdReturn += gameData_OnDefenseReturn;
                            // Arguments are the source city, the hero, the target city, the
                            // literal 1 and the hero's formation.
                            Data.GameData.gameData.SendCmd(Data.GameCmd.My_HeroHelpAgainst, true, selectedCity.CityID, selectedHero.HeroID, targetCity.CityID, 1, selectedHero.Formation);
                        }
                    }
                    break;
            }
        }

        private void gameData_OnDefenseReturn(Data.GameEventArgs e)
        {
            // Replies to other commands are ignored. The handler detaches on any
            // My_HeroHelpAgainst reply, but closes the window only on code "0", so a failure
            // leaves it open.
            if (e.cmd == Data.GameCmd.My_HeroHelpAgainst)
            {
                Data.GameData.gameData.OnSendCmdReturn -= gameData_OnDefenseReturn;

                if (e.code == "0")
                {
                    Close();
                }
            }
        }

        /// <summary>
        /// Returns the formatted travel time, or 0 when no hero or target is selected. Cities whose
        /// MapID / 10000 match, such as 10003 and 10021, use the distance divided by the base speed
        /// times the hero speed plus a base time. Other pairs use PlanetTime × 3600 plus a base
        /// world time. The total is scaled by 1000 before formatting.
        /// </summary>
        private string GetTime()
        {
            float t = 0;
            if (selectedHero != null && targetCity != null)
            {
                if (selectedCity.MapID / 10000 == targetCity.MapID / 10000)
                {
                    float dist = U.Vector2.Distance(selectedCity.PosOfWorld, targetCity.PosOfWorld);
                    float speed = selectedHero.ActionSpeed;
                    t = dist * 60 / (GameData.gameData.envData.Params.Base_HeroInMapSpeed * speed);
                    t += GameData.gameData.envData.Params.Base_HeroInMapTime;
                }
                else
                {
                    t = GameData.gameData.envData.Params.PlanetTime * 3600;
                    t += GameData.gameData.envData.Params.Base_HeroWorldTime;
                }
            }
            return TimeUtil.getTimeStr(t * 1000);
        }
    }
}
