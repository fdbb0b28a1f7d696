/*
 * Shows an info window for one soldier type, drawn with immediate-mode GUI: its description,
 * combat stats and per-unit costs, and in training mode a count slider and an OK button that sends
 * a make-soldier command. Update pulls the soldier, city and building records from GameData, then
 * RefreshInfo derives costs, styles and time, and RefreshRect sizes the window and lays out the
 * rectangles for the current mode. OnWindow runs each GUI pass and re-runs Update every five
 * seconds, closing the window when a record is gone. The OK path subscribes On_My_SoldierMake to
 * command replies and matches them by serial number before closing.
 */
using Data;
using Data.Classes;
using System.Collections.Generic;
using UnityEngine;

namespace MyGUI
{
    /// <summary>
    /// Window built on WindowUIEx whose fields hold the looked-up records, the derived costs and
    /// the layout, all refreshed together by Update.
    /// </summary>
    public class SoldierUI : WindowUIEx
    {
        #region variable

        /// <summary>
        /// Chooses between the read-only view built from resID alone and the training view tied to
        /// a city and building; RefreshInfo, RefreshRect and OnWindow each branch on it.
        /// </summary>
        private enum ShowMode
        {
            normal,
            train,
        }

        /// <summary>
        /// Label styles for the two resource costs and the item cost in the training view, set by
        /// RefreshInfo to the red text style when that cost is not met.
        /// </summary>
        private GUIStyle item1Style;
        private GUIStyle item2Style;
        private GUIStyle funcItemStyle;
        private GUIStyle descStyle;
        private Texture item1;
        private Texture item2;
        private Texture funcItem;
        private SoldierIcon icon;
        /// <summary>
        /// Layout rectangles, all recomputed by RefreshRect; most are relative to the group they
        /// are drawn in (mainFrameRect, valueFrameRect or resFrameRect), while the button, line and
        /// blank rects sit directly in the client area.
        /// </summary>
        Rect trainBtnRect;
        Rect iconRect;
        Rect descRect;
        Rect item1NumRect;
        Rect item2NumRect;
        Rect funcItemNumRect;
        Rect item1Rect;
        Rect item2Rect;
        Rect funcItemRect;
        Rect checkTextRect;
        Rect subTipRect;
        Rect timeRect;
        Rect countRect;
        Rect closeRect;
        Rect totalPopuRect;
        Rect maxBtnRect;
        Rect sliderRect;
        Rect mainFrameRect;
        Rect resFrameRect;
        Rect valueFrameRect;
        Rect lineRect;
        Rect blankRect;
        Rect attackTypeRect;
        Rect rangeRect;
        Rect hpRectRect;
        Rect damageRect;
        Rect armorRect;
        Rect bearRect;
        Rect popuRect;
        private SoldierResData resData;
        private CityData cityData;
        private RelationData relData;
        /// <summary>
        /// Time.time of the last refresh, compared in OnWindow so Update runs at most once per five
        /// seconds.
        /// </summary>
        private float preTime;
        private int preResID;
        /// <summary>
        /// Per-unit costs; the training view multiplies them by count when drawing.
        /// </summary>
        private int item1Count;
        private int item2Count;
        private int funcItemCount;
        /// <summary>
        /// Null when there is no extra item cost; the read-only view draws the item only when this
        /// is set.
        /// </summary>
        private string funcItemName;
        /// <summary>
        /// Header drawn before the requirement list.
        /// </summary>
        private string checkTipStr;
        private string timeStr;
        /// <summary>
        /// Requirement status for this city and building, set only in the training view.
        /// </summary>
        private RelInfo relInfo;
        private int cityID;
        private int buildID;
        private int resID;
        private int count;//训练数量
        private ShowMode showMode;
        private ScrollLabel descLabel;
        private BuildData buildData;
        private ComboSliderUI slider;
        private bool pre;
        /// <summary>
        /// Serial number of the last sent make command; On_My_SoldierMake ignores replies carrying
        /// any other serial.
        /// </summary>
        private string serialNo;
        /// <summary>
        /// Per-unit training time; in the training view it is reduced by the building's bonus.
        /// </summary>
        private float upTime;

        #endregion

        #region init

        /// <summary>
        /// Builds the read-only view; cityID and buildID stay 0, so Update skips the city and
        /// building lookups. Update runs before Init because it loads resData, whose Name becomes
        /// the title, and sizes rect, so resID must exist in SoldierRes.
        /// </summary>
        public SoldierUI(int resID)
        {
            this.resID = resID;
            this.count = 1;
            showMode = ShowMode.normal;
            Update();
            Init(rect, resData.Name);
        }//for normal

        /// <summary>
        /// Builds the training view; with positive cityID and buildID, Update also resolves the
        /// user's city and the building in it, which the training time and limits come from.
        /// </summary>
        public SoldierUI(int cityID, int buildID, int resID)
        {
            mono = true;
            this.cityID = cityID;
            this.buildID = buildID;
            this.resID = resID;
            this.count = 1;
            showMode = ShowMode.train;
            Update();
            Init(rect, resData.Name);
        }//train

        /// <summary>
        /// Builds the fixed top frame: a 60x60 icon at (8,8) and a description area filling the
        /// rest; with the 76-high frame the description starts at x 76, is 60 high and spans
        /// client.width minus 84.
        /// </summary>
        protected override void Init(Rect rect, string title)
        {
            base.Init(rect, title);
            mainFrameRect = new Rect(0, 0, client.width, 76);
            iconRect = new Rect(8, 8, 60, 60);
            descRect = new Rect(iconRect.x + iconRect.width + 8, iconRect.y, 0, 0);
            descRect.height = mainFrameRect.height - 8 - descRect.y;
            descRect.width = mainFrameRect.width - 8 - descRect.x;
            // Textures for the two resource costs and the extra item cost, loaded from Resources
            // by path.
            item1 = (Texture)Resources.Load("icon/res/10001", typeof(Texture));
            item2 = (Texture)Resources.Load("icon/res/10002", typeof(Texture));
            funcItem = (Texture)Resources.Load("icon/res/10001", typeof(Texture));
            icon = new SoldierIcon();
            descStyle = new GUIStyle(textStyleL);
            descStyle.alignment = TextAnchor.UpperLeft;
            descLabel = new ScrollLabel();
            slider = new ComboSliderUI();
        }

        #endregion

        #region OnGUI

        /// <summary>
        /// Draws one GUI pass; enabled is passed to the description and gates the buttons so the
        /// whole window can be greyed out, and GUI.enabled is set back to true after each button
        /// block so later drawing is not left disabled.
        /// </summary>
        protected override void OnWindow(bool enabled)
        {
            //refresh information
            if (Time.time - preTime > 5f)
            {
                // Throttles the data refresh to every five seconds; when Update returns false
                // because the soldier, city or building record is gone, the window closes.
                preTime = Time.time;
                if (!Update())
                {
                    Close();
                }
            }
            GUI2X.BeginGroup(mainFrameRect, frameStyle);
            icon.OnGUI(iconRect, resID);
            descLabel.OnGUI(descRect, resData.Desc, new RectOffset(0, 0, 0, 0), null, descStyle, enabled);
            // Type line drawn near the bottom of the description area: with descRect 60 high it
            // sits at y 50 inside the top frame.
            Rect labelRect = new Rect(descRect.x, descRect.height - 10, descRect.width, 20);
            GUI2X.Label(labelRect, resData.TypeString, textStyleL);
            GUI2X.EndGroup();

            // Stats band: five equal cells on the first row and two double-width cells for target
            // and range on the second, as laid out by RefreshRect.
            GUI2X.BeginGroup(valueFrameRect, bannerStyle);
            GUI2X.Label(attackTypeRect, "Target: " + resData.attackTypeStr, textStyleL);
            GUI2X.Label(rangeRect, "Range: " + resData.Range, textStyleL);
            GUI2X.Label(hpRectRect, "HP: " + resData.HP, textStyleL);
            GUI2X.Label(damageRect, "Atk: " + resData.Damage, textStyleL);
            GUI2X.Label(armorRect, "Def: " + resData.Armor, textStyleL);
            GUI2X.Label(bearRect, "Load: " + resData.Bear, textStyleL);
            GUI2X.Label(popuRect, "Sup: " + resData.Popu, textStyleL);
            GUI2X.EndGroup();

            switch (showMode)
            {
                // Read-only view: costs are shown per unit and every configured requirement is
                // listed in white.
                case ShowMode.normal:
                    {
                        GUI2X.BeginGroup(resFrameRect, bannerStyle);
                        GUI2X.Label(subTipRect, "Consumes: ", textStyleL);
                        GUI2X.DrawTexture(item1Rect, item1);
                        GUI2X.Label(item1NumRect, item1Count.ToString(), textStyleL);
                        GUI2X.DrawTexture(item2Rect, item2);
                        GUI2X.Label(item2NumRect, item2Count.ToString(), textStyleL);
                        if (funcItemName != null)
                        {
                            GUI2X.DrawTexture(funcItemRect, funcItem);
                            GUI2X.Label(funcItemNumRect, funcItemName + " x " + funcItemCount, textStyleL);
                        }
                        // The requirement line is drawn only when build or tech requirements
                        // exist, matching the taller frame and checkTextRect set up in RefreshRect
                        // for that case.
                        if ((relData.CheckBuild != null && relData.CheckBuild.Length > 0) || (relData.CheckTech != null && relData.CheckTech.Length > 0))
                        {
                            // r1 first covers just the header text; each list then starts at its
                            // right edge and gets the rest of checkTextRect, and after the
                            // building list r1 is shrunk to that list's measured width so the tech
                            // list follows it.
                            Rect r1 = new Rect(checkTextRect);
                            Vector2 size = GUI2X.CalcSize2X(GUIStyles.textFieldWhite, new GUIContent(checkTipStr));
                            r1.width = size.x;
                            GUI2X.Label(r1, checkTipStr, GUIStyles.textFieldWhite);
                            if (relData.CheckBuild != null)
                            {
                                int index = 0;
                                string build = string.Empty;
                                foreach (IDLevelData idlevel in relData.CheckBuild)
                                {
                                    BuildResData res = GameData.gameData.envData.BuildRes[idlevel.ID];
                                    // Joins entries as " A(Lv: 2), B(Lv: 3)": the first gets a
                                    // leading space, later ones a comma and space.
                                    build = build + (index > 0 ? ", " : " ") + res.Name + "(Lv: " + idlevel.Level + ")";
                                    index++;
                                }
                                if (!string.IsNullOrEmpty(build))
                                {
                                    r1.x = r1.xMax;
                                    r1.width = checkTextRect.width - r1.x;
                                    GUI2X.Label(r1, build, GUIStyles.textFieldWhite);
                                    r1.width = GUI2X.CalcSize2X(GUIStyles.textFieldWhite, new GUIContent(build)).x;
                                }
                            }
                            if (relData.CheckTech != null)
                            {
                                int index = 0;
                                string tech = string.Empty;
                                foreach (IDLevelData idlevel in relData.CheckTech)
                                {
                                    TechResData res = GameData.gameData.envData.TechRes[idlevel.ID];
                                    tech = tech + (index > 0 ? ", " : " ") + res.Name + "(Lv: " + idlevel.Level + ")";
                                    index++;
                                }
                                if (!string.IsNullOrEmpty(tech))
                                {
                                    r1.x = r1.xMax;
                                    r1.width = checkTextRect.width - r1.x;
                                    GUI2X.Label(r1, tech, GUIStyles.textFieldWhite);
                                }
                            }
                        }
                        // upTime is per unit, so the total scales by count: 77 per unit with count
                        // 3 passes 231000 to getTimeStr; in this view count stays 1.
                        GUI2X.Label(timeRect, "Time: " + TimeUtil.getTimeStr(upTime * 1000 * count), textStyleL);
                        GUI2X.EndGroup();
                        GUI2X.Box(lineRect, string.Empty, lineStyle);
                        GUI2X.Box(blankRect, string.Empty, blankStyle);
                        GUI.enabled = enabled;
                        if (SoundButton.OnGUI(closeRect, "Close", GUIStyles.button))
                        {
                            Close();
                        }
                        GUI.enabled = true;
                        break;
                    }
                // Training view: costs are multiplied by count and coloured by whether they are
                // met, and only unmet requirements are listed, in red.
                case ShowMode.train:
                    {
                        GUI2X.BeginGroup(resFrameRect, bannerStyle);
                        GUI2X.Label(subTipRect, "Consumes: ", textStyleL);
                        GUI2X.DrawTexture(item1Rect, item1);
                        GUI2X.Label(item1NumRect, (item1Count * count).ToString(), item1Style);
                        GUI2X.DrawTexture(item2Rect, item2);
                        GUI2X.Label(item2NumRect, (item2Count * count).ToString(), item2Style);
                        // The item is shown whenever relInfo has an item cost, regardless of
                        // funcItemName.
                        if (relInfo.subItem.Count > 0)
                        {
                            GUI2X.DrawTexture(funcItemRect, funcItem);
                            GUI2X.Label(funcItemNumRect, funcItemName + "X" + (funcItemCount * count), funcItemStyle);
                        }
                        if (!relInfo.checkMet)
                        {
                            Rect r1 = new Rect(checkTextRect);
                            r1.width = GUI2X.CalcSize2X(GUIStyles.textFieldWhite, new GUIContent(checkTipStr)).x;
                            GUI2X.Label(r1, checkTipStr, GUIStyles.textFieldWhite);
                            if (!relInfo.checkBuildMet)
                            {
                                int index = 0;
                                string build = string.Empty;
                                foreach (KeyValuePair<int, RelInfo.InfoItem> kv in relInfo.checkBuild)
                                {
                                    // Only unmet entries are joined, so index counts listed names
                                    // and the first listed entry gets the leading space.
                                    if (!kv.Value.met)
                                    {
                                        build = build + (index > 0 ? ", " : " ") + kv.Value.name + "(Lv: " + kv.Value.count + ")";
                                        index++;
                                    }
                                }
                                if (!string.IsNullOrEmpty(build))
                                {
                                    r1.x = r1.xMax;
                                    r1.width = checkTextRect.width - r1.x;
                                    GUI2X.Label(r1, build, GUIStyles.textFieldRed);
                                    r1.width = GUI2X.CalcSize2X(GUIStyles.textFieldRed, new GUIContent(build)).x;
                                }
                            }
                            if (!relInfo.checkTeckMet)
                            {
                                int index = 0;
                                string tech = string.Empty;
                                foreach (KeyValuePair<int, RelInfo.InfoItem> kv in relInfo.checkTech)
                                {
                                    if (!kv.Value.met)
                                    {
                                        tech = tech + (index > 0 ? ", " : " ") + kv.Value.name + "(Lv: " + kv.Value.count + ")";
                                        index++;
                                    }
                                }
                                if (!string.IsNullOrEmpty(tech))
                                {
                                    r1.x = r1.xMax;
                                    r1.width = checkTextRect.width - r1.x;
                                    GUI2X.Label(r1, tech, GUIStyles.textFieldRed);
                                }
                            }
                        }
                        GUI2X.Label(timeRect, "Time: " + TimeUtil.getTimeStr(upTime * 1000 * count), textStyleL);
                        // Supply used by count units against the supply of the largest trainable
                        // batch: Popu 2, count 3 and maxCount 10 give "Sup: 6/20".
                        GUI2X.Label(totalPopuRect, "Sup: " + (resData.Popu * count) + "/" + (relInfo.maxCount * resData.Popu), textStyleL);
                        GUI2X.Label(countRect, "Count: " + count + "/" + relInfo.maxCount, textStyleL);
                        // The slider and Max button are disabled when any requirement is unmet or
                        // nothing can be trained; the slider is given the range 1 to maxCount.
                        GUI.enabled = relInfo.met && enabled && relInfo.maxCount > 0;
                        count = slider.OnGUI(sliderRect, count, 1, relInfo.maxCount);
                        if (SoundButton.OnGUI(maxBtnRect, "Max", GUIStyles.button))
                        {
                            count = relInfo.maxCount;
                        }
                        GUI.enabled = true;
                        GUI2X.EndGroup();
                        GUI2X.Box(lineRect, string.Empty, lineStyle);
                        GUI2X.Box(blankRect, string.Empty, blankStyle);
                        // OK needs every requirement met and the window enabled.
                        GUI.enabled = relInfo.met && enabled;
                        if (SoundButton.OnGUI(trainBtnRect, "OK", GUIStyles.button))
                        {
                            // The handler is attached before the command is sent, and the serial
                            // number returned by SendCmd is kept so the handler can pick out this
                            // command's reply.
                            GameData.gameData.OnSendCmdReturn += new GameEventHandler(On_My_SoldierMake);
                            serialNo = GameData.gameData.SendCmd(GameCmd.My_SoldierMake, true, cityID, buildID, resID, count);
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
        }

        #endregion

        #region method

        /// <summary>
        /// Reloads the records this window reads and returns false when any is missing. The fields
        /// are cleared first so a failed lookup leaves them null rather than stale. The rule used
        /// is the first Relation entry. City and building lookups run only for positive ids, and a
        /// positive buildID needs a positive cityID because the building is looked up in cityData.
        /// On success derived values are refreshed before layout because RefreshRect reads relInfo
        /// set by RefreshInfo.
        /// </summary>
        public bool Update()
        {
            cityData = null;
            resData = null;
            buildData = null;
            if (!GameData.gameData.envData.SoldierRes.TryGetValue(resID, out resData))
            {
                return false;
            }
            relData = resData.Relation[0];
            if (cityID > 0 && !GameData.gameData.userData.Citys.TryGetValue(cityID, out cityData))
            {
                return false;
            }
            if (buildID > 0 && !cityData.Builds.TryGetValue(buildID, out buildData))
            {
                return false;
            }
            RefreshInfo();
            RefreshRect();
            return true;
        }

        /// <summary>
        /// Derives per-unit costs, the extra item, the requirement header and the training time;
        /// the training view takes them from DataUtil.GetRelInfo for this city and building, the
        /// read-only view straight from relData.
        /// </summary>
        private void RefreshInfo()
        {
            switch (showMode)
            {
                case ShowMode.normal:
                    funcItemName = null;
                    IDCountData idc;
                    // A missing cost entry counts as 0.
                    relData.SubResource.TryGetValue(10001, out idc);
                    item1Count = idc == null ? 0 : idc.Count;
                    relData.SubResource.TryGetValue(10002, out idc);
                    item2Count = idc == null ? 0 : idc.Count;
                    upTime = relData.UpTime;
                    if (relData.SubItem.Length > 0)
                    {
                        funcItemStyle = textStyleL;
                        // Only one extra item is shown: each pass overwrites the name and count so
                        // the last entry wins, and the loop stops at the first id missing from
                        // ItemRes, keeping the values found before it.
                        foreach (IDCountData idcount in relData.SubItem)
                        {
                            ItemResData itemRes = null;
                            GameData.gameData.envData.ItemRes.TryGetValue(idcount.ID, out itemRes);
                            if (itemRes == null)
                                break;
                            funcItemName = itemRes.Name;
                            funcItemCount = idcount.Count;
                        }
                    }
                    // When both kinds of requirement exist the tech header is assigned last and is
                    // the one shown.
                    if (relData.CheckBuild.Length > 0)
                    {
                        checkTipStr = "Building Requires: ";
                    }
                    if (relData.CheckTech != null && relData.CheckTech.Length > 0)
                    {
                        checkTipStr = "Tech Requires: ";
                    }
                    break;
                case ShowMode.train:
                    funcItemName = null;
                    relInfo = DataUtil.GetRelInfo(cityData, buildData, resData);
                    // Indexing requires subResource to hold keys 10001 and 10002; a missing key
                    // throws.
                    item1Style = relInfo.subResource[10001].met ? textStyleL : GUIStyles.textFieldRed;
                    item2Style = relInfo.subResource[10002].met ? textStyleL : GUIStyles.textFieldRed;
                    item1Count = relInfo.subResource[10001].count;
                    item2Count = relInfo.subResource[10002].count;
                    if (relInfo.subItem.Count > 0)
                    {
                        funcItemStyle = relInfo.subItemMet ? textStyleL : GUIStyles.textFieldRed;
                        // As in the read-only view, only the last item entry is kept.
                        foreach (KeyValuePair<int, RelInfo.InfoItem> idcount in relInfo.subItem)
                        {
                            funcItemName = idcount.Value.name;
                            funcItemCount = idcount.Value.count;
                        }
                    }
                    if (!relInfo.checkBuildMet)
                    {
                        checkTipStr = "Building Requires: ";
                    }
                    if (!relInfo.checkTeckMet)
                    {
                        checkTipStr = "Tech Requires: ";
                    }
                    // Training time is the base time divided by one plus the building bonus,
                    // rounded up: 100 with a bonus of 0.3 gives 100 / 1.3 = 76.9, so 77.
                    upTime = Mathf.CeilToInt(relData.UpTime / (1f + buildData.GetArSoliderTime(resData)));
                    break;
            }
        }

        /// <summary>
        /// Sizes and centres the window for the current mode, then lays out the rects from the
        /// client area. The window is 420 wide and 20 taller when a requirement line is shown: 270
        /// or 290 in the read-only view, 290 or 310 in training. Centring floors the half gap, so
        /// on a 1280x720 screen a 290-high window lands at (430, 215).
        /// </summary>
        private void RefreshRect()
        {
            switch (showMode)
            {
                case ShowMode.normal:
                    if ((relData.CheckBuild != null && relData.CheckBuild.Length > 0) || (relData.CheckTech != null && relData.CheckTech.Length > 0))
                    {
                        rect.width = 420;
                        rect.height = 290;
                        rect.x = Mathf.FloorToInt((Game.screenWidth - rect.width) / 2f);
                        rect.y = Mathf.FloorToInt((Game.screenHeight - rect.height) / 2f);
                        ResetRect(rect);
                    }
                    else
                    {
                        rect.width = 420;
                        rect.height = 270;
                        rect.x = Mathf.FloorToInt((Game.screenWidth - rect.width) / 2f);
                        rect.y = Mathf.FloorToInt((Game.screenHeight - rect.height) / 2f);
                        ResetRect(rect);
                    }
                    break;
                case ShowMode.train:
                    if (relInfo.checkMet)
                    {
                        rect.width = 420;
                        rect.height = 290;
                        rect.x = Mathf.FloorToInt((Game.screenWidth - rect.width) / 2f);
                        rect.y = Mathf.FloorToInt((Game.screenHeight - rect.height) / 2f);
                        ResetRect(rect);
                    }
                    else
                    {
                        rect.width = 420;
                        rect.height = 310;
                        rect.x = Mathf.FloorToInt((Game.screenWidth - rect.width) / 2f);
                        rect.y = Mathf.FloorToInt((Game.screenHeight - rect.height) / 2f);
                        ResetRect(rect);
                    }
                    break;
            }
            valueFrameRect = new Rect(0, mainFrameRect.y + mainFrameRect.height + 4, client.width, 56);
            // Five equal stat cells across the client width less 8 px margins: with a 400-wide
            // client each is 76.8 wide; target and range take two cells each on the next row.
            hpRectRect = new Rect(8, 8, (client.width - 16) / 5, 20);
            damageRect = new Rect(hpRectRect.xMax, hpRectRect.y, hpRectRect.width, 20);
            armorRect = new Rect(damageRect.xMax, damageRect.y, hpRectRect.width, 20);
            bearRect = new Rect(armorRect.xMax, hpRectRect.y, hpRectRect.width, 20);
            popuRect = new Rect(bearRect.xMax, bearRect.y, hpRectRect.width, 20);
            attackTypeRect = new Rect(hpRectRect.x, hpRectRect.yMax, hpRectRect.width * 2, 20);
            rangeRect = new Rect(attackTypeRect.xMax, attackTypeRect.y, attackTypeRect.width, 20);
            // Cost row: a 70-wide header, then two 70-wide slots of a 16x16 icon, a 4 px gap and a
            // 50-wide number, so icons start at x 78 and 148 and the item icon at 218, with its
            // 200-wide label after it.
            subTipRect = new Rect(8, 8, 70, 20);
            item1Rect = new Rect(subTipRect.xMax, subTipRect.y + 2, 16, 16);
            item1NumRect = new Rect(item1Rect.xMax + 4, subTipRect.y, 70 - item1Rect.width - 4, 20);
            item2Rect = new Rect(item1NumRect.xMax, item1Rect.y, 16, 16);
            item2NumRect = new Rect(item2Rect.xMax + 4, item1NumRect.y, 70 - item2Rect.width - 4, 20);
            funcItemRect = new Rect(item2NumRect.xMax, item1Rect.y, 16, 16);
            funcItemNumRect = new Rect(funcItemRect.xMax, item1NumRect.y, 200, 20);
            switch (showMode)
            {
                case ShowMode.normal:
                    if ((relData.CheckBuild != null && relData.CheckBuild.Length > 0) || (relData.CheckTech != null && relData.CheckTech.Length > 0))
                    {
                        // Resource frame heights follow the window heights: 56 or 76 here, 76 or
                        // 96 in training, the extra 20 holding the requirement line.
                        resFrameRect = new Rect(0, valueFrameRect.yMax + 4, client.width, 76);
                        checkTextRect = new Rect(8, subTipRect.yMax, resFrameRect.width - 16, 20);
                        // The read-only view splits the time row into quarters; training uses
                        // thirds so time, total supply and count share it.
                        timeRect = new Rect(8, checkTextRect.yMax, (resFrameRect.width - 16) / 4, 20);
                    }
                    else
                    {
                        resFrameRect = new Rect(0, valueFrameRect.yMax + 4, client.width, 56);
                        timeRect = new Rect(8, subTipRect.yMax, (resFrameRect.width - 16) / 4, 20);
                    }
                    // Bottom bar: an 80x26 Close button at the right, in training an OK button 4
                    // px to its left, and blankRect filling the rest up to 4 px before the
                    // leftmost button.
                    closeRect = new Rect(client.width - 80, client.height - 26, 80, 26);
                    blankRect = new Rect(0, client.height - 26, closeRect.x - 4, 26);
                    break;
                case ShowMode.train:
                    if (relInfo.checkMet)
                    {
                        resFrameRect = new Rect(0, valueFrameRect.yMax + 4, client.width, 76);
                        timeRect = new Rect(8, subTipRect.yMax, (resFrameRect.width - 16) / 3, 20);
                    }
                    else
                    {
                        resFrameRect = new Rect(0, valueFrameRect.yMax + 4, client.width, 96);
                        checkTextRect = new Rect(8, subTipRect.yMax, resFrameRect.width - 16, 20);
                        timeRect = new Rect(8, checkTextRect.yMax, (resFrameRect.width - 16) / 3, 20);
                    }
                    totalPopuRect = new Rect(timeRect.xMax, timeRect.y, timeRect.width, 20);
                    countRect = new Rect(totalPopuRect.xMax, totalPopuRect.y, totalPopuRect.width, 20);
                    closeRect = new Rect(client.width - 80, client.height - 26, 80, 26);
                    trainBtnRect = new Rect(closeRect.x - 80 - 4, client.height - 26, 80, 26);
                    blankRect = new Rect(0, client.height - 26, trainBtnRect.x - 4, 26);
                    break;
            }
            // The Max button sits 8 px in from the resource frame's bottom-right corner and the
            // slider runs from x 8 to 16 px before it; both are computed in every mode but drawn
            // only in training.
            maxBtnRect = new Rect(resFrameRect.width - 60 - 8, resFrameRect.height - 8 - 20, 60, 20);
            sliderRect = new Rect(8, maxBtnRect.y, maxBtnRect.x - 8 - 16, 20);
            // Divider 8 px above the bottom bar.
            lineRect = new Rect(0, blankRect.y - 8, client.width, 4);
        }
        #endregion

        #region event
        /// <summary>
        /// Handles command replies: only the one whose serial matches the last sent command is
        /// used; it unsubscribes whatever the result, and on code "0" refreshes NativeUnit and
        /// closes the window, otherwise leaving it open.
        /// </summary>
        protected void On_My_SoldierMake(GameEventArgs e)
        {
            if (e.serialNo.Equals(serialNo))
            {
                GameData.gameData.OnSendCmdReturn -= On_My_SoldierMake;
                if (e.code == "0")
                {
                    NativeUnit.Update();
                    Close();
                }
            }
        }
        #endregion
    }
}
