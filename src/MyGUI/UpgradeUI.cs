/*
 * Window for one building in one city. It shows the building's description and effects, and, below
 * the maximum level, the next upgrade's costs, requirements and time, with Upgrade, Destroy and
 * Close buttons. Update pulls the city and building from the user data, rebuilds all strings and
 * styles, and resizes and recentres the window to fit. OnWindow calls Update again whenever the
 * timer reports, so the view follows data changes. Upgrade and Destroy (after a Yes confirmation)
 * send server commands and attach handlers that remove themselves when their matching reply
 * arrives.
 */
using UnityEngine;
using Data;
using Data.Classes;
using System.Collections.Generic;

namespace MyGUI
{
    public class UpgradeUI : WindowUIEx
    {
        /// <summary>
        /// Icons for the two resources in the cost row; the ids 10001 and 10002 match the
        /// subResource keys Update reads.
        /// </summary>
        private Texture	item1;
        private Texture	item2;
        private Texture funcItem;

        private Texture 	icon;

        private Rect upgradeBtnRect;
        private Rect	closeRect;

        private Rect	tileRect;
        private Rect	iconRect;

        private Rect	descRect;

        private Rect	item1NumRect;
        private Rect	item2NumRect;
        private Rect    funcItemNumRect;

        private Rect    item1Rect;
        private Rect    item2Rect;
        private Rect    funcItemRect;

        private Rect	checkTextRect;
        private Rect	subTipRect;
        private Rect	timeRect;
        private Rect    destroyRect;
        private Rect    blankRect;

        private Rect mainFrame;
        private Rect resFrame;

        private Rect lineRect;

        private int				cityID;
        private int				resID;
        private int				buildID;
        private BuildData  		buildData;
        private CityData		cityData;
        private RelationData    nextRelData;
        private Core.Timer		timer;
        private string			item1NumStr;
        private string			item2NumStr;
        private string          funcItemNumStr;
        private string			checkTipStr;
        private string			subTipStr;
        private string			ableDescStr;
        private string			timeStr;
        private GUIStyle		item1Style;
        private GUIStyle        item2Style;
        private GUIStyle        funcItemStyle;
        private GUIStyle        descStyle;
        private RelInfo         relInfo;
        private ScrollLabel		descLabel;

        /// <summary>
        /// Textures already loaded, keyed by resource id, so Update loads each id once; a null
        /// result from Resources.Load is stored too.
        /// </summary>
        private Dictionary<int, Texture> iconDic;
        private Dictionary<int, Texture> funcItemDic;

        /// <summary>
        /// Leaves timer, caches and layout unset; with buildData null, OnWindow then draws nothing.
        /// </summary>
        public UpgradeUI()
        {

        }

        public UpgradeUI(int cityID, int buildID)
        {
            this.cityID = cityID;
            this.buildID = buildID;           
            // Update restarts this timer at the end of each rebuild and OnWindow polls it, which
            // gives the repeated refresh.
            timer = new Core.Timer(1000);   
            // Init must run before Update, which uses the caches and label it creates. The rect
            // and title passed here are replaced by Update.
            this.Init(this.rect, this.title);
            Update();
        }
        
        protected override void Init(Rect rect, string title)
        {
            base.Init(rect, title);

            item1 = Resources.Load("icon/res/10001", typeof(Texture)) as Texture;
            item2 = Resources.Load("icon/res/10002", typeof(Texture)) as Texture;
            
            descStyle = new GUIStyle(GUIStyles.textFieldWhite);
            descStyle.alignment = TextAnchor.UpperLeft;
            descLabel = new ScrollLabel();

            iconDic = new Dictionary<int, Texture>();
            funcItemDic = new Dictionary<int, Texture>();
        }

        /// <summary>
        /// Rebuilds text, costs and layout from the live city data. If the city or building is
        /// missing, buildData is left null and drawing stops.
        /// </summary>
        public void Update()
        {
            // TryGetValue sets cityData to null when the city is absent, which the next check
            // relies on.
            GameData.gameData.userData.Citys.TryGetValue(cityID, out cityData);
            if (cityData == null || !cityData.Builds.TryGetValue(buildID, out buildData) || buildData == null)
            {
                buildData = null;
                // The timer is restarted here too, so a building that appears later is picked up
                // on a later tick.
                timer.Start();
                return;
            }

            resID = buildData.BuildRes;

            if (!iconDic.TryGetValue(resID, out icon))
            {
                icon = Resources.Load("icon/build/" + resID, typeof(Texture)) as Texture;
                iconDic.Add(resID, icon);
            }

            title = buildData.ResData.Name + " (Lv: " + buildData.Level + ")";

            // Relation is indexed from zero: a level 1 building uses entry 0 for its current
            // effects and entry 1 for the next level.
            RelationData rd = buildData.ResData.Relation[buildData.Level - 1];

            ableDescStr = string.Empty;

            if (!string.IsNullOrEmpty(rd.Able.Desc))
            {
                ableDescStr += rd.Able.Desc + "\n";
            }

            // At MaxLevel or above, relInfo stays null and no Upgrade button is laid out or drawn.
            if (buildData.Level >= buildData.ResData.MaxLevel)
            {
                this.nextRelData = null;
                this.relInfo = null;
            }
            else
            {
                this.nextRelData = buildData.ResData.Relation[buildData.Level];

                if (!string.IsNullOrEmpty(nextRelData.Able.Desc))
                {
                    ableDescStr +=  "Next Level: " + nextRelData.Able.Desc;
                }

                // The base time is divided by one plus the city's build time bonus and multiplied
                // by 1000 before formatting. UpTime 60 with ar_BuildTime 0.25 gives 60 / 1.25 *
                // 1000 = 48000.
                timeStr = "Upgrade Time: " + TimeUtil.getTimeStr((int)(nextRelData.UpTime / (1f + cityData.Able.ar_BuildTime) * 1000));

                this.relInfo = DataUtil.GetRelInfo(cityData, buildData.ResData, nextRelData);

                // Each cost is shown in red when relInfo marks it as not met.
                item1Style = relInfo.subResource[10001].met ? GUIStyles.textFieldWhite : GUIStyles.textFieldRed;
                item2Style = relInfo.subResource[10002].met ? GUIStyles.textFieldWhite : GUIStyles.textFieldRed;

                this.item1NumStr = this.relInfo.subResource[10001].count.ToString();
                this.item2NumStr = this.relInfo.subResource[10002].count.ToString();

                this.subTipStr = "Consumes: ";

                if (this.relInfo.subItem.Count > 0)
                {
                    funcItemStyle = relInfo.subItemMet ? GUIStyles.textFieldWhite : GUIStyles.textFieldRed;

                    // After the loop, funcItem and funcItemNumStr hold the last entry, and that is
                    // the one OnWindow draws.
                    foreach (KeyValuePair<int, RelInfo.InfoItem> item in relInfo.subItem)
                    {
                        if (!funcItemDic.TryGetValue(item.Value.resID, out funcItem))
                        {
                            funcItem = Resources.Load("icon/equip/" + item.Value.resID, typeof(Texture)) as Texture;
                            funcItemDic.Add(item.Value.resID, funcItem);
                        }

                        funcItemNumStr = item.Value.name;
                    }
                }

                // When both checks fail, the tech prefix is kept because it is assigned second;
                // OnWindow still lists both kinds of entry after it.
                if (!relInfo.checkBuildMet)
                {
                    checkTipStr = "Building Requires: ";
                }

                if (!relInfo.checkTeckMet)
                {
                    checkTipStr = "Tech Requires: ";
                }            

            }

            // The final text is the building description, then the current effect, then the next
            // level's effect, each present part on its own line.
            ableDescStr = buildData.ResData.Desc + "\n" + ableDescStr;

            rect.width = 420;
            this.ResetRect(rect);

            iconRect = new Rect(8, 8, 60, 60);

            // Frame height is the wrapped text height plus 16, but never less than the 60 high
            // icon plus 16, that is 76.
            float descHeight = Mathf.Max(GUI2X.CalcHeight2X(descStyle, new GUIContent(ableDescStr), client.width - iconRect.xMax) + 16, iconRect.height + 16);

            mainFrame = new Rect(0, 0, client.width, descHeight);

            descRect = new Rect(iconRect.xMax, 0, 0, mainFrame.height);
            descRect.width = mainFrame.width - descRect.x;

            // Cost row inside resFrame: label from x 8 to 78, first icon at 78 with its count from
            // 98 to 148, second icon at 148 with its count from 168 to 218, then the item icon at
            // 218 and its 200 wide name at 238.
            subTipRect = new Rect(8, 8, 70, 20);

            item1Rect = new Rect(subTipRect.xMax, 10, 16, 16);
            item1NumRect = new Rect(item1Rect.xMax + 4, subTipRect.y, 70 - item1Rect.width - 4, 20);
            item2Rect = new Rect(item1NumRect.xMax, item1Rect.y, 16, 16);
            item2NumRect = new Rect(item2Rect.xMax + 4, subTipRect.y, 70 - item2Rect.width - 4, 20);

            funcItemRect = new Rect(item2NumRect.xMax, item1Rect.y, 16, 16);
            funcItemNumRect = new Rect(funcItemRect.xMax + 4, subTipRect.y, 200, 20);
            
            if (buildData.Level >= buildData.ResData.MaxLevel)
            {
                // Height adds a fixed 28 and 46 to the frame height before recentring; with a 76
                // high frame this gives 150.
                rect.height = 28 + mainFrame.height + 46;
                rect.x = Mathf.FloorToInt((Game.screenWidth - rect.width) / 2f);
                rect.y = Mathf.FloorToInt((Game.screenHeight - rect.height) / 2f);
                this.ResetRect(rect);

                lineRect = new Rect(0, client.height - 34, client.width, 4);

                closeRect = new Rect(client.width - 80, client.height - 26, 80, 26);

                // Bottom row from the right: Close, then Destroy 84 to its left, then a filler box
                // over the rest.
                destroyRect = new Rect(closeRect.x - 80 - 4, client.height - 26, 80, 26);

                blankRect = new Rect(0, client.height - 26, destroyRect.x - 4, 26);
            }
            else
            {
                // An unmet requirement adds a 20 high row for the requirement text, growing the
                // frame from 56 to 76.
                if (relInfo.checkMet)
                    resFrame = new Rect(0, mainFrame.yMax + 4, client.width, 56);
                else
                    resFrame = new Rect(0, mainFrame.yMax + 4, client.width, 76);

                // This height also counts the 4 gap and the cost frame. With a 76 high main frame
                // and all checks met, it is 28 + 76 + 4 + 56 + 46 = 210.
                rect.height = 28 + mainFrame.height + 4 + resFrame.height + 46;
                rect.x = Mathf.FloorToInt((Game.screenWidth - rect.width) / 2f);
                rect.y = Mathf.FloorToInt((Game.screenHeight - rect.height) / 2f);
                this.ResetRect(rect);

                lineRect = new Rect(0, client.height - 34, client.width, 4);

                closeRect = new Rect(client.width - 80, client.height - 26, 80, 26);

                destroyRect = new Rect(closeRect.x - 80 - 4, client.height - 26, 80, 26);

                // Upgrade sits 84 left of Destroy, and the filler ends 4 before it.
                upgradeBtnRect = new Rect(destroyRect.x - 80 - 4, client.height - 26, 80, 26);

                blankRect = new Rect(0, client.height - 26, upgradeBtnRect.x - 4, 26);
                
                // The time line goes directly under the cost row, or under the requirement row
                // when that row is shown.
                if (relInfo.checkMet)
                {
                    timeRect = new Rect(subTipRect.x, subTipRect.yMax, resFrame.width - 16, 20);
                }
                else
                {
                    checkTextRect = new Rect(subTipRect.x, subTipRect.yMax, resFrame.width - 16, 20);
                    timeRect = new Rect(subTipRect.x, checkTextRect.yMax, resFrame.width - 16, 20);
                }
            }

            timer.Start();
        }

        /// <summary>
        /// 窗体内部的GUI绘制
        /// </summary>
        /// <param name="enabled">If set to <c>true</c> enabled.</param>
        protected override void OnWindow(bool enabled)
        {         
            // The rebuild runs before drawing, so a level change or a removed building shows in
            // the same frame.
            if (this.timer != null && timer.Logic())
            {
                Update();
            }

            // While the city or building is missing, nothing is drawn, not even Close.
            if (buildData == null) return;

            GUI2X.BeginGroup(mainFrame, frameStyle);

            if (icon != null)
                GUI2X.DrawTexture(iconRect, icon);

            descLabel.OnGUI(descRect, ableDescStr, new RectOffset(8, 8, 8, 8), null, descStyle, enabled); 

            GUI2X.EndGroup();

            // relInfo is null at max level, so the cost and requirement frame is skipped.
            if (relInfo != null)
            {
                GUI2X.BeginGroup(resFrame, bannerStyle);
                
                GUI2X.Label(subTipRect, subTipStr, GUIStyles.textFieldWhite);

                GUI2X.DrawTexture(item1Rect, item1);
                GUI2X.Label(item1NumRect, item1NumStr, this.item1Style);

                GUI2X.DrawTexture(item2Rect, item2);
                GUI2X.Label(item2NumRect, item2NumStr, this.item2Style);

                if (relInfo.subItem.Count > 0)
                {
                    if (funcItem != null)
                        GUI2X.DrawTexture(funcItemRect, funcItem);

                    GUI2X.Label(funcItemNumRect, funcItemNumStr, funcItemStyle);
                }

                GUI2X.Label(timeRect, timeStr, GUIStyles.textFieldWhite);

                if (!relInfo.checkMet)
                {
                    // The prefix label is sized to its text so the red lists can start right after
                    // it.
                    Rect r = new Rect(checkTextRect);
                    Vector2 size = GUI2X.CalcSize2X(GUIStyles.textFieldWhite, new GUIContent(this.checkTipStr));
                    r.width = size.x;
                    GUI2X.Label(r, checkTipStr, GUIStyles.textFieldWhite);

                    if (!relInfo.checkBuildMet)
                    {
                        int idx = 0;
                        string checkBuildStr = string.Empty;
                        foreach (KeyValuePair<int, RelInfo.InfoItem> item in relInfo.checkBuild)
                        {
                            if (!item.Value.met)
                            {
                                // Unmet entries join as " A(Lv: 3), B(Lv: 2)": a space before the
                                // first and a comma before each later one; met entries are
                                // skipped.
                                checkBuildStr += (idx > 0 ? ", " : " ") + item.Value.name + "(Lv: " + item.Value.count + ")";
                                idx++;
                            }
                        }

                        if (!string.IsNullOrEmpty(checkBuildStr))
                        {
                            // Building requirements start at the prefix's right edge and are sized
                            // to their text; tech requirements follow and take the row width that
                            // remains.
                            r.x = r.xMax;
                            r.width = GUI2X.CalcSize2X(GUIStyles.textFieldRed, new GUIContent(checkBuildStr)).x;
                            GUI2X.Label(r, checkBuildStr, GUIStyles.textFieldRed);
                        }
                    }

                    if (!relInfo.checkTeckMet)
                    {
                        int idx = 0;
                        string checkTechStr = string.Empty;
                        foreach (KeyValuePair<int, RelInfo.InfoItem> item in relInfo.checkTech)
                        {
                            if (!item.Value.met)
                            {
                                checkTechStr += (idx > 0 ? ", " : " " ) + item.Value.name + "(Lv: " + item.Value.count + ")";
                                idx++;
                            }
                        }

                        if (!string.IsNullOrEmpty(checkTechStr))
                        {
                            r.x = r.xMax;
                            r.width = checkTextRect.width - r.x;
                            GUI2X.Label(r, checkTechStr, GUIStyles.textFieldRed);
                        }
                    }

                }

                GUI2X.EndGroup();
            }

            
            GUI2X.Box(lineRect, string.Empty, lineStyle);

            GUI2X.Box(blankRect, string.Empty, blankStyle);

            if (buildData.Level < buildData.ResData.MaxLevel)
            {
                // Upgrade needs relInfo.met, the window enabled, and OldRoleID zero.
                GUI.enabled = relInfo.met && enabled && cityData.OldRoleID == 0;

                // A click while cmdLock is set does nothing. Each accepted click adds the handler,
                // which removes itself only when a My_BuildUp reply arrives.
                if (SoundButton.OnGUI(upgradeBtnRect, "Upgrade" , GUIStyles.button) && !GameData.gameData.cmdLock)
                {
                    GameData.gameData.OnSendCmdReturn += On_My_BuildUp;
                    GameData.gameData.SendCmd(GameCmd.My_BuildUp, true, cityID, buildID);
                }
            }

            // Destroy is disabled for three specific building resource ids and, as with Upgrade,
            // when OldRoleID is non-zero.
            GUI.enabled = enabled && buildData.BuildRes != 71001 && buildData.BuildRes != 72001 && buildData.BuildRes != 73001 && cityData.OldRoleID == 0;

            if (SoundButton.OnGUI(destroyRect, "Destroy" , GUIStyles.button) && !GameData.gameData.cmdLock)
            {
                int width = 200;
                int height = 120;

                // The city and building ids travel with the message box and come back in r.args
                // for the delete command.
                MessageBox.Show(new Rect((Game.screenWidth - width) >> 1, (Game.screenHeight - height) >> 1, width, height),
                   "This will delete the structure.", new object[] { cityID, buildID }, OnRemoveMessageCallback, new string[] { "Yes", "No" });
            }

            // Close depends only on the window being enabled.
            GUI.enabled = enabled;

            if (SoundButton.OnGUI(closeRect, "Close" , GUIStyles.button))
            {
                this.Close();
            }


            // Reset so GUI drawn after this window is not left disabled.
            GUI.enabled = true;

        }

        //服务器返回升级结果
        protected void On_My_BuildUp(GameEventArgs e)
        {
            // Replies to other commands are ignored and leave the handler attached.
            if (e.cmd == GameCmd.My_BuildUp)
            {
                GameData.gameData.OnSendCmdReturn -= On_My_BuildUp;

                if (e.code == "0")
                {
                    // On success outside the city scene nothing more happens, and the window stays
                    // open.
                    if (Game.game.scene is Scene.City.CityScene)
                    {
                        (Game.game.scene as Scene.City.CityScene).Refresh(false);

                        NativeUnit.Update();

                        Close();
                    }
                }
            }
        }

        protected void OnRemoveMessageCallback(MessageBox.Result r)
        {
            // Only the Yes button sends the delete; any other result just dismisses the box.
            if (r.result == "Yes")
            {
                GameData.gameData.OnSendCmdReturn += On_My_BuildDel;
                GameData.gameData.SendCmd(GameCmd.My_BuildDel, true, (object[])r.args);
            }
        }


        //服务器返回拆除建筑结果
        protected void On_My_BuildDel(GameEventArgs e)
        {
            if (e.cmd == GameCmd.My_BuildDel)
            {
                GameData.gameData.OnSendCmdReturn -= On_My_BuildDel;

                if (e.code == "0")
                {
                    // Unlike the upgrade handler, this closes the window on success in any scene,
                    // then refreshes the city scene and calls ChangeSelect(0).
                    this.Close();
                    if (Game.game.scene is Scene.City.CityScene)
                    {
                        (Game.game.scene as Scene.City.CityScene).Refresh(false);
                        (Game.game.scene as Scene.City.CityScene).ChangeSelect(0);
                    }
                }
            }
        }
    }
}
