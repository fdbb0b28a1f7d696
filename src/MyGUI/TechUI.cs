/*
 * Shows a window for one technology in a city: the current and next-level effect, the cost and
 * prerequisites of the next level, and an Upgrade button that sends a tech-up command. Update
 * reads the city, the tech's static data and the player's learned level, picks the current and
 * next relation entries, fills the display strings through setRelInfo and lays out every
 * rectangle. It returns false when the city or tech is not found. OnWindow draws only from those
 * cached fields and re-runs Update every 0.6 seconds, closing the window when Update fails.
 * On_My_TechUp handles the reply whose serial number matches the last command sent.
 */
using System.Collections.Generic;
using UnityEngine;
using Data;
using Data.Classes;

namespace MyGUI
{
    public class TechUI : WindowUIEx
    {
        /// <summary>
        /// Normal is chosen only at max level and shows just the Close button; Upgrade adds the
        /// cost frame and the Upgrade button.
        /// </summary>
        protected enum ShowMode { Normal = 0, Upgrade }

        private Texture item1;
        private Texture item2;
        private Texture funcItem;
        private TechIcon icon;

        private GUIStyle item1Style;
        private GUIStyle item2Style;
        private GUIStyle goldStyle;
        private GUIStyle funcItemStyle;

        private GUIStyle ableStyle;

        private Rect upgradeBtnRect;

        private Rect tileRect;
        private Rect iconRect;
        private Rect item1NumRect;
        private Rect item2NumRect;
        private Rect funcItemNumRect;

        private Rect item1Rect;
        private Rect item2Rect;
        private Rect funcItemRect;
        private Rect goldRect;

        private Rect goldNumRect;
        private Rect checkTextRect;

        private Rect ableRect;
        private Rect subTipRect;
        private Rect timeRect;
        private Rect closeRect;

        private Rect mainFrame;
        private Rect resFrame;
        private Rect lineRect;
        private Rect blankRect;

        /// <summary>
        /// All three ids are sent with the upgrade command; resID also keys both the tech
        /// definition in TechRes and the player's learned level in Techs.
        /// </summary>
        private int cityID;
        private int resID;
        private int buildID;
        private TechResData resData;
        private IDLevelData techData;
        private CityData cityData;
        /// <summary>
        /// relData is the entry for the current level and is null at level 0; nextRelData is the
        /// entry for the next level and is null at max level.
        /// </summary>
        private RelationData relData;
        private RelationData nextRelData;

        /// <summary>
        /// Time of the last refresh, which OnWindow compares against to re-run Update at most every
        /// 0.6 seconds.
        /// </summary>
        private float preTime = 0;

        private string item1NumStr;
        private string item2NumStr;
        private string funcItemNumStr;
        private string goldNumStr;

        private string checkTipStr;
        private string ableDescStr;
        private string timeStr;

        /// <summary>
        /// Set by setRelInfo from DataUtil.GetRelInfo and read by OnWindow only in Upgrade mode,
        /// that is, only below max level.
        /// </summary>
        private RelInfo relInfo;

        private ScrollLabel ableLabel;

        protected ShowMode showMode = ShowMode.Normal;

        /// <summary>
        /// Holds the serial returned by SendCmd for the latest upgrade request; On_My_TechUp
        /// ignores replies that carry any other serial.
        /// </summary>
        private string serialNo;

        public TechUI(int cityID, int buildID, int resID)
        {
            mono = true;

            this.cityID = cityID;
            this.resID = resID;
            this.buildID = buildID;

            // Starting the timer here means the first periodic refresh in OnWindow comes about 0.6
            // seconds after the constructor's own Update.
            preTime = Time.time;

            // Init must run before Update, because Update measures text with ableStyle and Init is
            // where that style is created.
            Init();
            Update();
        }

        protected void Init()
        {
            // The base Init receives rect and title before Update has computed them; Update later
            // sets the title and passes the final size to ResetRect.
            base.Init(rect, title);

            item1 = (Texture)Resources.Load("icon/res/10001", typeof(Texture));
            item2 = (Texture)Resources.Load("icon/res/10002", typeof(Texture));
            funcItem = (Texture)Resources.Load("icon/res/10001", typeof(Texture));

            ableStyle = new GUIStyle(GUIStyles.textFieldWhite);
            ableStyle.alignment = TextAnchor.UpperLeft;

            icon = new TechIcon();
            ableLabel = new ScrollLabel();
        }

        public bool Update()
        {
            // Returning false here lets OnWindow close the window once the city is no longer in
            // the user data.
            if (!GameData.gameData.userData.Citys.TryGetValue(cityID, out cityData))
                return false;

            if (!GameData.gameData.envData.TechRes.TryGetValue(resID, out resData))
                return false;

            // A tech the player has never learned is missing from Techs, so it is treated as level
            // 0 without being added to the dictionary.
            if (!GameData.gameData.userData.Techs.TryGetValue(resID, out techData))
            {
                techData = new IDLevelData();
                techData.ID = resID;
                techData.Level = 0;
            }

            // Relation is indexed by level minus one. At level 0 only Relation[0] is used, as the
            // next level. At level 2 of max 5 the current entry is Relation[1] and the next is
            // Relation[2]. At max level there is no next entry, so setRelInfo is skipped and only
            // the current description is shown.
            if (techData.Level == 0)
            {
                relData = null;
                nextRelData = resData.Relation[0];
                setRelInfo();
                showMode = ShowMode.Upgrade;
            }
            else if (techData.Level < resData.MaxLevel)
            {
                relData = resData.Relation[techData.Level - 1];
                nextRelData = resData.Relation[techData.Level];
                setRelInfo();
                showMode = ShowMode.Upgrade;

            }
            else
            {
                showMode = ShowMode.Normal;

                relData = resData.Relation[techData.Level - 1];
                nextRelData = null;
                ableDescStr = relData.Able.Desc;
            }

            title = resData.Name + " (Lv: " + techData.Level + ")";
            rect.width = 420;
            // The new width goes through ResetRect before the layout below reads client.
            ResetRect(rect);

            iconRect = new Rect(8, 8, 60, 60);

            float ylen = Mathf.Max(GUI2X.CalcHeight2X(ableStyle, new GUIContent(ableDescStr), client.width - iconRect.xMax) + 16, iconRect.height + 16);

            mainFrame = new Rect(0, 0, client.width, ylen);
            mainFrame = new Rect(0, 0, client.width, 76);


            // The description sits 4 pixels right of the 8..68 icon, starting at x 72, and fills
            // the frame to 8 pixels from its right edge; its height is 76 - 8 - 8 = 60.
            ableRect = new Rect(iconRect.x + iconRect.width + 4, iconRect.y, 0, 0);
            ableRect.width = mainFrame.width - 8 - ableRect.x;
            ableRect.height = mainFrame.height - 8 - ableRect.y;

            // In the cost row the label spans x 8..78. Each resource is a 16-pixel icon, a 4-pixel
            // gap and a 50-pixel number: item1 icon at 78 with its number at 98..148, item2 icon
            // at 148 with its number at 168..218, and the item icon at 218 with its name from 238.
            subTipRect = new Rect(8, 8, 70, 20);
            item1Rect = new Rect(subTipRect.xMax, 10, 16, 16);
            item1NumRect = new Rect(item1Rect.xMax + 4, subTipRect.y, 70 - item1Rect.width - 4, 20);

            item2Rect = new Rect(item1NumRect.xMax, item1Rect.y, 16, 16);
            item2NumRect = new Rect(item2Rect.xMax + 4, subTipRect.y, 70 - item2Rect.width - 4, 20);

            funcItemRect = new Rect(item2NumRect.xMax, item1Rect.y, 16, 16);
            funcItemNumRect = new Rect(funcItemRect.xMax + 4, subTipRect.y, 200, 20);

            // Gold is on the second row at y 28; its number starts right after the 30-pixel label
            // and is 36 pixels wide.
            goldRect = new Rect(subTipRect.x, subTipRect.yMax, 30, 20);
            goldNumRect = new Rect(goldRect.xMax, goldRect.y, 70 - goldRect.width - 4, 20);

            if (techData.Level < resData.MaxLevel)
            {
                // With all prerequisites met the resource frame is 76 high and the time sits on
                // the third row at y 48. Otherwise the frame grows to 96 so the prerequisite line
                // takes y 48 and the time moves to y 68.
                if (relInfo.checkMet)
                {
                    resFrame = new Rect(0, mainFrame.yMax + 4, client.width, 76);
                    // Height is title bar, main frame, gap, resource frame and button strip: 28 +
                    // 76 + 4 + 76 + 46 = 230. The window is then centred, for example (960 - 420)
                    // / 2 = 270 on a screen 960 wide.
                    rect.height = 28 + mainFrame.height + 4 + resFrame.height + 46;
                    rect.x = Mathf.FloorToInt((Game.screenWidth - rect.width) / 2);
                    rect.y = Mathf.FloorToInt((Game.screenHeight - rect.height) / 2);
                    ResetRect(rect);

                    timeRect = new Rect(goldRect.x, goldRect.yMax, 200, 20);
                }
                else
                {
                    // The taller frame gives a height of 28 + 76 + 4 + 96 + 46 = 250.
                    resFrame = new Rect(0, mainFrame.yMax + 4, client.width, 96);
                    rect.height = 28 + mainFrame.height + 4 + resFrame.height + 46;
                    rect.x = Mathf.FloorToInt((Game.screenWidth - rect.width) / 2);
                    rect.y = Mathf.FloorToInt((Game.screenHeight - rect.height) / 2);
                    ResetRect(rect);

                    checkTextRect = new Rect(goldRect.x, goldRect.yMax, resFrame.width - 16, 20);
                    timeRect = new Rect(checkTextRect.x, checkTextRect.yMax, 200, 20);
                }

                // Buttons are anchored to the bottom right of the client area: Close takes the
                // last 80 pixels and Upgrade sits 84 pixels left of it. blankRect fills the rest
                // of the bottom strip, and lineRect is a 4-pixel separator 8 pixels above it.
                closeRect = new Rect(client.width - 80, client.height - 26, 80, 26);
                upgradeBtnRect = new Rect(closeRect.x - 80 - 4, client.height - 26, 80, 26);

                blankRect = new Rect(0, client.height - 26, upgradeBtnRect.x - 4, 26f);

                lineRect = new Rect(0, blankRect.y - 8, client.width, 4);
            }
            else
            {
                // Without a resource frame the height is 28 + 76 + 46 = 150.
                rect.height = 28 + mainFrame.height + 46;
                rect.x = Mathf.FloorToInt((Game.screenWidth - rect.width) / 2);
                rect.y = Mathf.FloorToInt((Game.screenHeight - rect.height) / 2);
                ResetRect(rect);

                closeRect = new Rect(client.width - 80, client.height - 26, 80, 26);
                blankRect = new Rect(0, client.height - 26, closeRect.x - 4, 26f);

                lineRect = new Rect(0, blankRect.y - 8, client.width, 4);
            }

            return true;
        }

        /// <summary>
        /// Builds the next-level display data and dereferences nextRelData, so Update calls it only
        /// below max level. The current description comes first and the "Next Level:" text second,
        /// so at level 0 only the next description appears.
        /// </summary>
        void setRelInfo()
        {
            if (relData != null)
                ableDescStr = relData.Able.Desc + "\n";
            else
                ableDescStr = string.Empty;

            ableDescStr += "Next Level: " + nextRelData.Able.Desc;

            timeStr = "Time: " + TimeUtil.getTimeStr(nextRelData.UpTime * 1000);

            relInfo = DataUtil.GetRelInfo(cityData, resData, nextRelData);

            // Costs are looked up by the fixed ids 10001 and 10002, so subResource is expected to
            // hold both keys. Each cost turns red when its met flag is false.
            item1Style = relInfo.subResource[10001].met ? GUIStyles.textFieldWhite : GUIStyles.textFieldRed;
            item2Style = relInfo.subResource[10002].met ? GUIStyles.textFieldWhite : GUIStyles.textFieldRed;

            item1NumStr = relInfo.subResource[10001].count.ToString();
            item2NumStr = relInfo.subResource[10002].count.ToString();

            if (relInfo.subItem.Count > 0)
            {
                funcItemStyle = relInfo.subItemMet ? GUIStyles.textFieldWhite : GUIStyles.textFieldRed;
                // Only the name from the last entry enumerated is kept, so a single label shows
                // next to the one item icon.
                foreach (KeyValuePair<int, RelInfo.InfoItem> item in relInfo.subItem)
                {
                    funcItemNumStr = item.Value.name;
                }
            }

            goldStyle = relInfo.subMoneyMet ? GUIStyles.textFieldWhite : GUIStyles.textFieldRed;
            goldNumStr = relInfo.subMoney.ToString();

            // checkTipStr is assigned only when a check fails; when both the building and the tech
            // checks fail, the tech prefix is the one that remains.
            if (!relInfo.checkBuildMet)
            {
                checkTipStr = "Building Requires: ";
            }

            if (!relInfo.checkTeckMet)
            {
                checkTipStr = "Tech Requires: ";
            }
        }

        /// <summary>
        /// Refreshing every 0.6 seconds keeps costs and their red or white colours current while
        /// the window stays open.
        /// </summary>
        protected override void OnWindow(bool enabled)
        {
            if (Time.time - preTime > 0.6)
            {
                preTime = Time.time;

                if (!Update())
                    Close();
            }

            GUI2X.BeginGroup(mainFrame, frameStyle);

            icon.OnGUI(iconRect, resID);

            ableLabel.OnGUI(ableRect, ableDescStr, new RectOffset(0, 0, 0, 0), null, ableStyle, enabled);

            GUI2X.EndGroup();

            switch (showMode)
            {
                case ShowMode.Normal:
                    GUI.enabled = enabled;

                    if (SoundButton.OnGUI(closeRect, "Close", GUIStyles.button))
                    {
                        Close();
                    }

                    GUI.enabled = true;

                    break;
                case ShowMode.Upgrade:
                    GUI2X.BeginGroup(resFrame, bannerStyle);

                    // The prefix is measured so the red list of unmet entries can start where the
                    // prefix ends; each entry reads "name(Lv: n)" and entries are separated by
                    // commas.
                    if (!relInfo.checkMet)
                    {
                        Rect tempRect = new Rect(checkTextRect);
                        Vector2 wid = GUI2X.CalcSize2X(GUIStyles.textFieldWhite, new GUIContent(checkTipStr));
                        tempRect.width = wid.x;
                        GUI2X.Label(tempRect, checkTipStr, GUIStyles.textFieldWhite);

                        if (!relInfo.checkBuildMet)
                        {
                            int i = 0;
                            string buildStr = string.Empty;
                            foreach (KeyValuePair<int, RelInfo.InfoItem> item in relInfo.checkBuild)
                            {
                                if (!item.Value.met)
                                {
                                    buildStr += (i > 0 ? ", " : " ") + item.Value.name + "(Lv: " + item.Value.count + ")";
                                    i++;
                                }
                            }

                            if (!string.IsNullOrEmpty(buildStr))
                            {
                                tempRect.x = tempRect.xMax;
                                tempRect.width = checkTextRect.width - tempRect.x;

                                GUI2X.Label(tempRect, buildStr, GUIStyles.textFieldRed);
                            }
                        }

                        if (!relInfo.checkTeckMet)
                        {
                            int i = 0;
                            string tecksStr = string.Empty;
                            foreach (KeyValuePair<int, RelInfo.InfoItem> item in relInfo.checkTech)
                            {
                                if (!item.Value.met)
                                {
                                    tecksStr += (i > 0 ? ", " : " ") + item.Value.name + "(Lv: " + item.Value.count + ")";
                                    i++;
                                }
                            }

                            if (!string.IsNullOrEmpty(tecksStr))
                            {
                                tempRect.x = tempRect.xMax;
                                tempRect.width = checkTextRect.width - tempRect.x;

                                GUI2X.Label(tempRect, tecksStr, GUIStyles.textFieldRed);
                            }
                        }
                    }

                    GUI2X.Label(subTipRect, "Consumes: ", GUIStyles.textFieldWhite);

                    GUI2X.DrawTexture(item1Rect, item1);
                    GUI2X.Label(item1NumRect, item1NumStr, item1Style);

                    GUI2X.DrawTexture(item2Rect, item2);
                    GUI2X.Label(item2NumRect, item2NumStr, item2Style);

                    if (relInfo.subItem.Count > 0)
                    {
                        GUI2X.DrawTexture(funcItemRect, funcItem);
                        GUI2X.Label(funcItemNumRect, funcItemNumStr, funcItemStyle);
                    }

                    GUI2X.Label(goldRect, "Gold: ", textStyleL);
                    GUI2X.Label(goldNumRect, goldNumStr, goldStyle);

                    GUI2X.Label(timeRect, timeStr, GUIStyles.textFieldWhite);

                    GUI2X.EndGroup();


                    GUI2X.Box(lineRect, string.Empty, lineStyle);
                    GUI2X.Box(blankRect, string.Empty, blankStyle);

                    // Upgrade is clickable only when GetRelInfo reports every requirement met and
                    // the window is enabled; GUI.enabled is then reset so Close follows only the
                    // window state.
                    GUI.enabled = relInfo.met && enabled;

                    if (SoundButton.OnGUI(upgradeBtnRect, "Upgrade", GUIStyles.button))
                    {
                        // On_My_TechUp is attached before SendCmd, and the serial that SendCmd
                        // returns is what it later matches replies against.
                        GameData.gameData.OnSendCmdReturn += new GameEventHandler(On_My_TechUp);
                        serialNo = GameData.gameData.SendCmd(GameCmd.My_TechUp, true, cityID, buildID, resID);
                    }


                    GUI.enabled = enabled;

                    if (SoundButton.OnGUI(closeRect, "Close", GUIStyles.button))
                    {
                        Close();
                    }

                    GUI.enabled = true;

                    break;
            }
        }

        /// <summary>
        /// Replies to other commands arrive on the same event and are skipped by the serial check.
        /// The handler detaches on its own reply whatever the result. Only code "0" runs
        /// NativeUnit.Update and closes the window, so after a failed upgrade the window stays
        /// open.
        /// </summary>
        protected void On_My_TechUp(GameEventArgs e)
        {
            if (e.serialNo.Equals(serialNo))
            {
                GameData.gameData.OnSendCmdReturn -= On_My_TechUp;

                if (e.code == "0")
                {
                    NativeUnit.Update();

                    Close();
                }
            }
        }
    }
}
