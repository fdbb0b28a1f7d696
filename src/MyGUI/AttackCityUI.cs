/*
 * Builds the combat popup for attacking a city. The target panel shows the owner, guild, location,
 * estimated march time and AP costs, and the bottom bar offers Plunder, Capture, Destroy and
 * Close. Each attack button first checks the user's action points. When they are short it opens a
 * purchase dialog for AP recovery; otherwise it attaches gameData_OnAttackReturn and sends
 * My_HeroAttack with the selected city, hero, target and attack type. The handler detaches itself
 * on the first My_HeroAttack reply and closes the popup when the reply code is "0".
 */
using System.Collections.Generic;
using Data;
using Data.Classes;
using UnityEngine;
namespace MyGUI
{
    public class AttackCityUI : AttackUI
    {
        private const string BTN_CLOSE = "Close";
        private const string BTN_DESTROY = "Destroy";
        private const string BTN_CAPTURE = "Capture";
        private const string BTN_PLUNDER = "Plunder";

        /// <summary>
        /// The order matters because OnGUI_Bottom receives one enabled flag per entry in this
        /// order, so the flags in OnGUI_Btns line up as Plunder, Capture, Destroy, then Close.
        /// </summary>
        private string[] btns = new string[] { BTN_PLUNDER, BTN_CAPTURE, BTN_DESTROY, BTN_CLOSE };

        /// <summary>
        /// The city being attacked, supplied by the caller. Its CityID goes out with every attack
        /// command and its position feeds GetTime.
        /// </summary>
        private CityData targetCity;

        public AttackCityUI(CityData targetCity)
            : base("Combat")
        {
            this.targetCity = targetCity;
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
                        // The cast binds before the division, so the coordinate is truncated and
                        // then integer-divided: an x of 1234.7 becomes 1234 and shows as 123.
                        GUI2X.Label(r2, "Location: " + (int)worldPosition.x/10 + ", " + (int)worldPosition.y/10, textStyleL);
                        r2.y = r2.yMax + 4;
                        r2.x = 8;
                        r2.width = r.width;
                        r2.height = 14;
                        //Lable Time
                        GUI2X.Label(r2, "Time: " + GetTime(), textStyleL);
                        r2.y += 16;
                        // textStyleL is shared with the other labels, so its alignment is switched
                        // to UpperLeft only for this three-line text and set back to MiddleLeft
                        // right after.
                        textStyleL.alignment = TextAnchor.UpperLeft;
                        GUI2X.Label(r2, "Cost AP: \nDestroy/Capture: " + GameData.gameData.envData.Params.Action_CaptureCity + "\nPlunder: " + GameData.gameData.envData.Params.Action_AttackCity, textStyleL);
                        textStyleL.alignment = TextAnchor.MiddleLeft;
                    }
                }
                GUI2X.EndGroup();

                r1.x = 0;
                r1.y = r1.yMax + 4;
                r1.width = r.width;
                r1.height = 40;
                GUI2X.BeginGroup(r1, bannerStyle);
                {
                    // Only the Details button follows the enabled flag. GUI.enabled is reset to
                    // true afterwards so that controls drawn later are not left disabled.
                    GUI.enabled = enabled;
                    Rect r2 = new Rect(8, (r1.height - 24) / 2f, (r1.width - 24) / 2f, 24);
                    if (SoundButton.OnGUI(r2, "Details", GUIStyles.button))
                    {
                        new InfoRoleUI(targetCity.RoleID).AddToPopup();
                    }
                    GUI.enabled = true;
                }
                GUI2X.EndGroup();
            }
            GUI2X.EndGroup();
        }

        protected override void OnGUI_Btns(bool enabled)
        {
            // The three attack buttons need a selected hero with positive FightValue and a target;
            // Close needs only the window's own enabled flag.
            bool enable = enabled && selectedHero != null && selectedHero.FightValue > 0 && targetCity != null;
            switch (OnGUI_Bottom(btns, enable, enable, enable, enabled))
            {
                case BTN_CLOSE:
                    Close();
                    break;
                case BTN_DESTROY:
                    // Destroy is gated by the same Action_CaptureCity cost as Capture, matching
                    // the "Destroy/Capture" line in the panel.
                    if (GameData.gameData.userData.ActionValue < GameData.gameData.envData.Params.Action_CaptureCity)
                    {
                        PointFuncData pointFuncData;
                        if (GameData.gameData.envData.PointFuncs.TryGetValue(PointFuncData.FuncIDs.AP_Recover, out pointFuncData))
                        {
                            // Price of the AP refill is Point times the number of started 100-AP
                            // blocks missing. With MaxActionValue 500 and ActionValue 20, (500 -
                            // 20 - 1) / 100 + 1 = 5, so the price is 5 × Point. The -1 keeps an
                            // exact 100 missing at one block.
                            int p = pointFuncData.Point * ((GameData.gameData.userData.MaxActionValue - GameData.gameData.userData.ActionValue - 1) / 100 + 1);
                            // The computed price fills the "{point}" placeholder of the consume
                            // dialog for the AP_Recover function.
                            new ConsumeUI(PointFuncData.FuncIDs.AP_Recover, new Dictionary<string, string> { { "{point}", p.ToString() } }, null, GameData.gameData.userData.RoleID).AddToPopup();
                        }
                    }
                    else if (!GameData.gameData.cmdLock)
                    {
                        // This runs only while cmdLock is clear. The hero is remembered in the
                        // shared static so later attack windows can preselect it, and the reply
                        // handler is attached before the command is sent.
                        AttackUI.lastSelectedHeroID = selectedHero.HeroID;
                        GameData.gameData.OnSendCmdReturn += gameData_OnAttackReturn;
                        // Arguments are the source city, hero, target city, attack type as an int
                        // (Destroy = 3) and the hero's formation.
                        GameData.gameData.SendCmd(GameCmd.My_HeroAttack, true, selectedCity.CityID, selectedHero.HeroID, targetCity.CityID, (int)AttackType.Destroy, selectedHero.Formation);
                    }
                    break;
                case BTN_CAPTURE:
                    if (GameData.gameData.userData.ActionValue < GameData.gameData.envData.Params.Action_CaptureCity)
                    {
                        PointFuncData pointFuncData;
                        if (GameData.gameData.envData.PointFuncs.TryGetValue(PointFuncData.FuncIDs.AP_Recover, out pointFuncData))
                        {
                            int p = pointFuncData.Point * ((GameData.gameData.userData.MaxActionValue - GameData.gameData.userData.ActionValue - 1) / 100 + 1);
                            new ConsumeUI(PointFuncData.FuncIDs.AP_Recover, new Dictionary<string, string> { { "{point}", p.ToString() } }, null, GameData.gameData.userData.RoleID).AddToPopup();
                        }
                    }
                    else if (!GameData.gameData.cmdLock)
                    {
                        AttackUI.lastSelectedHeroID = selectedHero.HeroID;
                        GameData.gameData.OnSendCmdReturn += gameData_OnAttackReturn;
                        // Same sequence as Destroy, with Capture (2) as the attack type.
                        GameData.gameData.SendCmd(GameCmd.My_HeroAttack, true, selectedCity.CityID, selectedHero.HeroID, targetCity.CityID, (int)AttackType.Capture, selectedHero.Formation);
                    }
                    break;
                case BTN_PLUNDER:
                    // Plunder has its own, separate AP cost, Action_AttackCity.
                    if (GameData.gameData.userData.ActionValue < GameData.gameData.envData.Params.Action_AttackCity)
                    {
                        PointFuncData pointFuncData;
                        if (GameData.gameData.envData.PointFuncs.TryGetValue(PointFuncData.FuncIDs.AP_Recover, out pointFuncData))
                        {
                            int p = pointFuncData.Point * ((GameData.gameData.userData.MaxActionValue - GameData.gameData.userData.ActionValue - 1) / 100 + 1);
                            new ConsumeUI(PointFuncData.FuncIDs.AP_Recover, new Dictionary<string, string> { { "{point}", p.ToString() } }, null, GameData.gameData.userData.RoleID).AddToPopup();
                        }
                    }
                    else if (!GameData.gameData.cmdLock)
                    {
                        AttackUI.lastSelectedHeroID = selectedHero.HeroID;
                        GameData.gameData.OnSendCmdReturn += gameData_OnAttackReturn;
                        // Plunder is sent as attack type 1.
                        GameData.gameData.SendCmd(GameCmd.My_HeroAttack, true, selectedCity.CityID, selectedHero.HeroID, targetCity.CityID, (int)AttackType.Plunder, selectedHero.Formation);
                    }
                    break;
            }
        }

        /// <summary>
        /// Replies are filtered by command type, not serial number, so any My_HeroAttack reply
        /// detaches the handler. The popup closes only on code "0"; on any other code it stays open
        /// for another try.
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

        /// <summary>
        /// Returns the estimated march time as a formatted string. When no hero is selected or
        /// there is no target, it returns the formatting of 0.
        /// </summary>
        private string GetTime()
        {
            float distance = 0;
            if (selectedHero != null && targetCity != null)
            {
                // Maps with the same MapID / 10000 count as one region: 30012 and 30045 both give
                // 3, so the time is based on distance. Otherwise a fixed PlanetTime × 3600 plus
                // Base_HeroWorldTime is used.
                if (selectedCity.MapID / 10000 == targetCity.MapID / 10000)
                {
                    float mapdistance = Vector2.Distance(selectedCity.PosOfWorld, targetCity.PosOfWorld);
                    float speed = selectedHero.ActionSpeed;
                    // Distance is divided by speed: a world distance of 300, Base_HeroInMapSpeed 5
                    // and ActionSpeed 2 give 300 × 60 / 10 = 1800. Base_HeroInMapTime is then
                    // added.
                    distance = mapdistance * 60 / (GameData.gameData.envData.Params.Base_HeroInMapSpeed * speed);
                    distance += GameData.gameData.envData.Params.Base_HeroInMapTime;
                }
                else
                {
                    distance = GameData.gameData.envData.Params.PlanetTime * 3600;
                    distance += GameData.gameData.envData.Params.Base_HeroWorldTime;
                }
            }
            // The total is multiplied by 1000 before it is handed to TimeUtil.getTimeStr.
            return TimeUtil.getTimeStr(distance * 1000);
        }

        /// <summary>
        /// Numeric codes sent as the attack-type argument of My_HeroAttack.
        /// </summary>
        public enum AttackType
        {
            Plunder = 1,
            Capture = 2,
            Destroy = 3
        }
    }
}
