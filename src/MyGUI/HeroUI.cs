/*
 * Shows one hero of one city in a full-screen window with six tabs: stats and point spending,
 * equipment, units, skills, formation and timed training. The constructor stores the city and hero
 * ids, runs Init to build styles and widgets, then runs Update, which looks the hero up again in
 * GameData.gameData.userData and starts the timer. OnWindow calls Update again whenever
 * timer.Logic() returns true, closes the window once a lookup fails, and each frame draws the tab
 * grid plus the one tab method chosen by gridInt. Actions either open another popup, whose
 * callback calls Update, or send a server command. A sender stores the returned serial in serialNo
 * and subscribes a matching On_My_ handler, which unsubscribes itself when its reply arrives and
 * refreshes on code "0".
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Core;
using Data;
using Data.Classes;
using System.Xml.Linq;
using ActionType = Data.Classes.ActionData.ActionType;
using EquipType = Data.Classes.EquipData.EquipType;

namespace MyGUI
{
    /// <summary>
    /// Selection state for the equipment, unit and skill tabs lives in fields declared between the
    /// tab methods. Init does not reset it, so a selection survives switching tabs; only the tab
    /// methods and the callbacks change it.
    /// </summary>
    public class HeroUI : WindowUIEx
    {
        /// <summary>
        /// Keys into GameData.gameData.userData.Citys and then into that city's Heros. Update
        /// resolves them into cityData and heroData, so the window always reads the current objects
        /// from the game data rather than a copy made when it opened.
        /// </summary>
        private int cityID;
        private int heroID;
        /// <summary>
        /// Null after a failed lookup in Update. OnWindow checks this before any tab method runs,
        /// so the tab methods read heroData without their own null checks.
        /// </summary>
        private HeroData heroData;
        private CityData cityData;

        //Grid
        public string[] gridStrings = new[] { "Ability", "Equipment", "Unit", "Skill", "Formation", "Train" };
        private Rect gridRect;
        /// <summary>
        /// Index of the open tab. The switch in OnWindow maps 0 to 5 onto the tab methods in the
        /// same order as the labels in gridStrings.
        /// </summary>
        public int gridInt = 0;

        /// <summary>
        /// Created in Init with 3000 and started again by every successful Update. OnWindow polls
        /// timer.Logic() each frame and reloads the hero whenever it returns true.
        /// </summary>
        private Timer timer;
        /// <summary>
        /// Serial of the last command sent from this window. Each On_My_ handler acts only on a
        /// reply carrying this value. Sending another command overwrites it, so a reply to an
        /// earlier command no longer matches and its handler stays subscribed.
        /// </summary>
        private string serialNo;
        private Rect blankRect;
        private Rect lineRect;
        /// <summary>
        /// closeRect, blankRect and lineRect are recomputed by every tab method except
        /// FormationOnGUI before drawing. Their values therefore always come from the tab drawn
        /// this frame; FormationOnGUI uses locals of the same names instead.
        /// </summary>
        private Rect closeRect;
        private Rect blankRect2;

        private GUIStyle nameStyle;
        private GUIStyle listItemStyle;
        private GUIStyle trainTextStyle;

        /// <summary>
        /// Drawing helpers reused for every slot and row each frame. They are built once in Init
        /// and hold no per-row state here.
        /// </summary>
        private HeroIcon heroIcon;
        private SoldierIcon soldierIcon;
        private EquipIcon equipIcon;
        private FormationIcon formationIcon;

        /// <summary>
        /// Leaves the ids at zero and does not run Init, so the timer, styles and drawing helpers
        /// stay null.
        /// </summary>
        public HeroUI() { }

        /// <summary>
        /// The window spans the whole screen, so the centring offsets come out as zero:
        /// (screenWidth - screenWidth) / 2 = 0. Init must run before Update, because Update calls
        /// timer.Start and the timer is only created in Init.
        /// </summary>
        public HeroUI(int cityID, int heroID)
        {
            mono = true;
            this.cityID = cityID;
            this.heroID = heroID;

            Rect rect = new Rect();
            rect.width = Game.screenWidth;
            rect.height = Game.screenHeight;
            rect.x = Mathf.FloorToInt((Game.screenWidth - rect.width) / 2);
            rect.y = Mathf.FloorToInt((Game.screenHeight - rect.height) / 2);

            Init(rect, string.Empty);
            Update();
        }

        protected override void Init(Rect rect, string title)
        {
            // The layout below reads client after this base call.
            base.Init(rect, title);

            // The tab grid is 80 wide and 30 tall per label, minus 4. Six labels give 30 * 6 - 4 =
            // 176. blankRect2 starts 4 below that at y 180 and stops 38 (26 + 8 + 4) above the
            // bottom of client. With a client height of 480, its height is 480 - 38 - 180 = 262.
            gridRect = new Rect(0, 0, 80, 30 * gridStrings.Length - 4);
            blankRect2 = new Rect(0, gridRect.y + gridRect.height + 4, gridRect.width, 0);
            blankRect2.height = client.height - 26 - 8 - 4 - blankRect2.y;
            gridInt = 0;

            heroIcon = new HeroIcon();
            soldierIcon = new SoldierIcon();
            equipIcon = new EquipIcon();
            equipLabel = new EquipLabel();
            formationIcon = new FormationIcon();

            descStyle = new GUIStyle(GUIStyles.textFieldWhite);
            descStyle.alignment = TextAnchor.UpperLeft;
            skillDescLabel = new SkillLabel();
            listItemStyle = new GUIStyle(frameStyle);
            // Unity draws a toggle that is on with its onNormal state. The list rows in the
            // equipment, unit and skill tabs use this style, so the selected row shows the
            // frame_selected texture.
            listItemStyle.onNormal.background = (Texture2D)Resources.Load("gui/window/frame_selected");

            nameStyle = new GUIStyle(textStyleL);
            nameStyle.font = GUIStyles.largeFont;
            trainTextStyle = new GUIStyle(textStyleL);
            trainTextStyle.alignment = TextAnchor.UpperLeft;

            equipList = new VList(40, 1);
            timer = new Timer(3000);
        }

        public bool Update()
        {
            // Both references are cleared first, so a failed lookup leaves heroData null rather
            // than stale. OnWindow then closes the window on its next call. The method returns
            // true only when both the city and the hero are found, after it has set the title and
            // started the timer again.
            cityData = null;
            heroData = null;

            if (!GameData.gameData.userData.Citys.TryGetValue(cityID, out cityData))
                return false;
            if(!cityData.Heros.TryGetValue(heroID, out heroData))
                return false;

            title = heroData.HeroName + " (Lv: " + heroData.Level + ")";

            timer.Start();
            return true;
        }

        protected override void OnWindow(bool enabled)
        {
            // The periodic reload runs before the null check. A hero that is no longer found in
            // its city therefore closes the window on the frame the reload happens.
            if (timer != null && timer.Logic())
                Update();
            if (heroData == null)
            {
                Close();
                return;
            }

            base.OnWindow(enabled);

            // The grid is drawn under GUI.enabled taken from the argument, and a new index is
            // accepted only when enabled is true. A disabled window therefore keeps its current
            // tab even if the grid reports a click.
            var gridIndex = gridInt;
            GUI.enabled = enabled;
            gridIndex = SoundGrid.OnGUI(gridRect, gridInt, gridStrings, 1, GUIStyles.button);
            GUI.enabled = true;
            if (gridIndex != gridInt && enabled)
                gridInt = gridIndex;

            // Any value outside 0 to 5 draws no tab, but the grid and blankRect2 are still drawn.
            switch(gridInt)
            {
                case 0: AbilityOnGUI(enabled); break;
                case 1: EquipOnGUI(enabled); break;
                case 2: SoldierOnGUI(enabled); break;
                case 3: SkillOnGUI(enabled); break;
                case 4: FormationOnGUI(enabled); break;
                case 5: TrainOnGUI(enabled); break;
                default:
                    break;
            }

            // Fills the column below the tab grid down to the divider line that each tab draws
            // above its bottom buttons.
            GUI2X.Box(blankRect2, string.Empty, blankStyle);
        }

        public void AbilityOnGUI(bool enabled)
        {
            // The 84-pixel left margin is the 80-wide tab grid plus a 4-pixel gap. Every tab
            // except the training and formation tabs places its content right of this margin in
            // the same way.
            int leftWidth = 80 + 4;
            Rect rect1 = new Rect(leftWidth, 0, client.width - leftWidth, 132);
            Rect rect2 = new Rect(leftWidth, rect1.y + rect1.height + 4, client.width - leftWidth, 34);
            Rect itemRect1 = new Rect(8, 0, 100, 34);
            Rect btnRect1 = new Rect(rect2.width - 80 - 8, 4, 80, 26);

            // The four stat banners form a two-by-two grid. Each takes half of the width right of
            // the margin minus 2, leaving a 4-pixel gap. With client.width 800: (800 - 84) / 2 - 2
            // = 356, and rect4 starts at 84 + 356 + 4 = 444, ending at 800.
            Rect rect3 = new Rect(leftWidth, rect2.y + rect2.height + 4, Mathf.FloorToInt((client.width - leftWidth) / 2) - 2, 34);
            Rect rect4 = new Rect(rect3.x + rect3.width + 4, rect3.y, rect3.width, 34);
            Rect rect5 = new Rect(leftWidth, rect3.y + rect3.height + 4, rect3.width, 34);
            Rect rect6 = new Rect(rect5.x + rect5.width + 4, rect5.y, rect3.width, 34);

            Rect itemRect2 = new Rect(8, 0, 160, 34);
            Rect btnRect2 = new Rect(rect5.width - 40 - 5, 5, 40, 24);
            Rect heroIconRect = new Rect(10, 10, 60, 60);
            // The four action buttons stack upward from the bottom-right of the 132-tall top
            // frame, each 30 above the last (26 height + 4 gap). btnRect3 (Dismiss) sits at y 98,
            // btnRect4 (Rename) at 68, btnRect5 (Shortcut) at 38 and btnRect6 (Recall) at 8.
            Rect btnRect3 = new Rect(rect1.width - 80 - 8, rect1.height - 26 - 8, 80, 26);
            Rect btnRect4 = btnRect3;
            btnRect4.y -= btnRect4.height + 4;
            Rect btnRect5 = btnRect4;
            btnRect5.y -= btnRect5.height + 4;
            Rect btnRect6 = btnRect5;
            btnRect6.y -= btnRect6.height + 4;
            Rect labelRect1 = new Rect(heroIconRect.xMax + 8, heroIconRect.y, 200, 14);
            // These are the shared fields. The bottom row holds only Close, so blankRect fills
            // from the left edge up to 4 pixels before it.
            closeRect = new Rect(client.width - 80, client.height - 26, 80, 26);
            blankRect = new Rect(0, closeRect.y, closeRect.x - 4, 26);
            lineRect = new Rect(0, closeRect.y - 8, client.width, 4);

            //Top
            GUI2X.BeginGroup(rect1, frameStyle);
            {
                heroIcon.OnGUI(heroIconRect, heroData.Head, heroData.Quality);
                QualityLabel.OnGUI(labelRect1, heroData.HeroName + "(Lv: " + heroData.Level + ")", heroData.Quality, textStyleL);
                labelRect1.y += labelRect1.height;
                GUI2X.Label(labelRect1, "Exp: " + heroData.Exp + "/" + heroData.UpExp, textStyleL);
                Rect labelRect2 = new Rect(labelRect1.x, labelRect1.yMax, labelRect1.width, labelRect1.height);
                Rect labelRect3 = new Rect(labelRect1.x, labelRect2.yMax, labelRect1.width, labelRect1.height);
                GUI2X.Label(labelRect2, heroData.Action.ActionStr + " " + heroData.Action.DestName, textStyleL);
                GUI2X.Label(labelRect3, heroData.Action.StatusStr + " " + heroData.Action.TimeStr, textStyleL);
                
                // Recall is drawn only while heroData.canRecall is true. On Yes in the
                // confirmation box, the command My_HeroActionCancel is sent for this hero and its
                // serial is kept for On_My_HeroActionCancel.
                if (heroData.canRecall)
                {
                    // The click is ignored while GameData.gameData.cmdLock is set; the same check
                    // guards every button here that sends a command or opens the dismiss box.
                    if (SoundButton.OnGUI(btnRect6, "Recall", GUIStyles.button) && !GameData.gameData.cmdLock)
                    {
                        GameData.gameData.OnSendCmdReturn += On_My_HeroActionCancel;
                        int width = 200;
                        int height = 120;
                        MessageBox.Show(
                            new Rect((Game.screenWidth - width) >> 1, (Game.screenHeight - height) >> 1, width, height), 
                            "Recall your hero?", 
                            null,
                            new MessageBox.Callback((r) =>
                            {
                                if (r.result == "Yes")
                                {
                                    GameData.gameData.OnSendCmdReturn += On_My_HeroActionCancel;
                                    serialNo = GameData.gameData.SendCmd(GameCmd.My_HeroActionCancel, true, heroData.CityID, heroData.HeroID);
                                }
                            }), "Yes", "No");
                    }
                }

                // Shortcut is enabled by heroData.canShortcut. It opens a ConsumeUI for
                // War_MarchTimeHalf whose callback reloads the hero, so the changed action time
                // shows at once.
                GUI.enabled = enabled && heroData.canShortcut;
                if (SoundButton.OnGUI(btnRect5, "Shortcut", GUIStyles.button2))
                {
                    Game.game.popupManager.AddPopup(new ConsumeUI(PointFuncData.FuncIDs.War_MarchTimeHalf, (e) =>
                    {
                        Update();
                    }, heroData.CityID, heroData.HeroID));
                }
                GUI.enabled = true;
                
                heroIcon.OnGUI(heroIconRect, heroData.Head);
                Rect categoryRect1 = new Rect(8, heroIconRect.y + heroIconRect.height, 75, 20);
                GUI2X.Label(categoryRect1, "Sup: " + heroData.Popu + "/" + heroData.MaxPopu, textStyleL);
                categoryRect1.x += categoryRect1.width;
                GUI2X.Label(categoryRect1, "Str: " + heroData.FightValue, textStyleL);
                categoryRect1.x += categoryRect1.width;
                GUI2X.Label(categoryRect1, "Load: " + heroData.MaxBear, textStyleL);
                Rect soldierRect = new Rect();
                soldierRect.x = 8;
                soldierRect.y = heroIconRect.y + heroIconRect.height + 20;
                soldierRect.width = 32;
                soldierRect.height = 32;
                // Five unit slots are laid out 40 pixels apart: x 8, 48, 88, 128, 168. Slots below
                // SoldierPosCount are open and show either their unit and count or an empty frame.
                // The rest are drawn locked.
                for (int i = 0; i < 5; i++)
                {
                    if (i < heroData.SoldierPosCount)
                    {
                        if (heroData.Soldiers[i] != null)
                        {
                            soldierIcon.OnGUI_No(enabled, soldierRect, heroData.Soldiers[i].ID, i, heroData.Soldiers[i].Count);
                        }
                        else
                        {
                            // The click is tested against the touch position converted into this
                            // group's coordinates. A click on an open, empty slot of an idle hero
                            // opens SoldierSelectUI for that slot index.
                            if (enabled && heroData.Idle && GUITouch.IsClick && soldierRect.Contains(GUI2X.ScreenToGUIPoint(GUITouch.position)))
                            {
                                new SoldierSelectUI(heroData.CityID, heroData.HeroID, 0, i).AddToPopup();
                            }
                            soldierIcon.OnGUI_Empty(soldierRect, i);
                        }
                    }
                    else
                    {
                        // A click on a locked slot of an idle hero offers Hero_MoreUnitGrid
                        // through ConsumeUI. MoreUnitGridCallback then reloads the hero, so a
                        // newly opened slot appears on the next frame.
                        if (enabled && heroData.Idle && GUITouch.IsClick && soldierRect.Contains(GUI2X.ScreenToGUIPoint(GUITouch.position)))
                        {
                            Game.sfxSource.PlayOneShot(Sound.Button);
                            Game.game.popupManager.AddPopup(new ConsumeUI(PointFuncData.FuncIDs.Hero_MoreUnitGrid, MoreUnitGridCallback, cityID, heroID));
                        }
                        soldierIcon.OnGUI_Lock(soldierRect);
                    }
                    soldierRect.x += 40;
                }

                // Dismiss needs the hero to be idle. The city and hero ids travel as the message
                // box arguments, and OnDismissMessageCallback forwards them unchanged to
                // My_HeroDel.
                GUI.enabled = enabled && heroData.Idle;
                if (SoundButton.OnGUI(btnRect3, "Dismiss", GUIStyles.button) && !GameData.gameData.cmdLock)
                {
                    int width = 200;
                    int height = 120;
                    MessageBox.Show(
                        new Rect((Game.screenWidth - width) >> 1, (Game.screenHeight - height) >> 1, width, height),
                        "This will dismiss your current hero?",
                        new object[] { heroData.CityID, heroData.HeroID },
                        OnDismissMessageCallback,
                        "Yes", "No");
                }
                GUI.enabled = enabled && heroData.Idle;
                if(SoundButton.OnGUI(btnRect4, "Rename", GUIStyles.button))
                {
                    Game.game.popupManager.AddPopup(new HeroRenameUI(heroData.CityID, heroData.HeroID, (r) =>
                    {
                        Update();
                    }));
                }
            }
            GUI2X.EndGroup();

            GUI.enabled = true;

            GUI2X.BeginGroup(rect2, bannerStyle);
            {
                GUI2X.Label(itemRect1, "Point: " + heroData.ProPoint, textStyleL);
                GUI.enabled = enabled && heroData.Idle;
                // Resetting points goes through ConsumeUI for Hero_ResetPoint. ResetPoinCallback
                // reloads the hero so the new ProPoint and stats show.
                if (SoundButton.OnGUI(btnRect1, "Reset Point", GUIStyles.button2) && !GameData.gameData.cmdLock)
                {
                    Game.game.popupManager.AddPopup(new ConsumeUI(PointFuncData.FuncIDs.Hero_ResetPoint, ResetPoinCallback, heroData.CityID, heroData.HeroID));
                }
                
                GUI.enabled = true;
            }
            GUI2X.EndGroup();
            GUI.enabled = true;

            //HP
            GUI2X.BeginGroup(rect3, bannerStyle);
            {
                GUI2X.Label(itemRect2, "HP: " + heroData.HP, textStyleL);
                // Each plus button needs an idle hero and at least one unspent point. btnRect2 is
                // the same local rectangle in all four groups, because each group moves the
                // origin.
                GUI.enabled = enabled && heroData.Idle && heroData.ProPoint > 0;
                if (SoundButton.OnGUI(btnRect2, "+", GUIStyles.button) && !GameData.gameData.cmdLock)
                {
                    GameData.gameData.OnSendCmdReturn += On_My_HeroAddPoint;
                    // Each stat banner sends My_HeroAddPoint with its own fixed argument string.
                    // On_My_HeroAddPoint reloads the hero on success, which refreshes both the
                    // stat and the remaining points.
                    serialNo = GameData.gameData.SendCmd(GameCmd.My_HeroAddPoint, true, heroData.CityID, heroData.HeroID, "3,1");
                }
            }
            GUI2X.EndGroup();
            GUI.enabled = true;

            //EP
            GUI2X.BeginGroup(rect4, bannerStyle);
            {
                GUI2X.Label(itemRect2, "EP: " + heroData.MP, textStyleL);
                GUI.enabled = enabled && heroData.Idle && heroData.ProPoint > 0;
                if (SoundButton.OnGUI(btnRect2, "+", GUIStyles.button) && !GameData.gameData.cmdLock)
                {
                    GameData.gameData.OnSendCmdReturn += On_My_HeroAddPoint;
                    serialNo = GameData.gameData.SendCmd(GameCmd.My_HeroAddPoint, true, heroData.CityID, heroData.HeroID, "4,1");
                }
            }
            GUI2X.EndGroup();
            GUI.enabled = true;

            //Attack
            GUI2X.BeginGroup(rect5, bannerStyle);
            {
                GUI2X.Label(itemRect2, "Atk: " + heroData.Attack, textStyleL);
                GUI.enabled = enabled && heroData.Idle && heroData.ProPoint > 0;
                if (SoundButton.OnGUI(btnRect2, "+", GUIStyles.button) && !GameData.gameData.cmdLock)
                {
                    GameData.gameData.OnSendCmdReturn += On_My_HeroAddPoint;
                    serialNo = GameData.gameData.SendCmd(GameCmd.My_HeroAddPoint, true, heroData.CityID, heroData.HeroID, "1,1");
                }
            }
            GUI2X.EndGroup();
            GUI.enabled = true;

            //Armor
            GUI2X.BeginGroup(rect6, bannerStyle);
            {
                GUI2X.Label(itemRect2, "Def: " + heroData.Armor, textStyleL);
                GUI.enabled = enabled && heroData.Idle && heroData.ProPoint > 0;
                if (SoundButton.OnGUI(btnRect2, "+", GUIStyles.button) && !GameData.gameData.cmdLock)
                {
                    GameData.gameData.OnSendCmdReturn += On_My_HeroAddPoint;
                    serialNo = GameData.gameData.SendCmd(GameCmd.My_HeroAddPoint, true, heroData.CityID, heroData.HeroID, "2,1");
                }
            }
            GUI2X.EndGroup();
            GUI.enabled = true;

            GUI2X.Box(lineRect, string.Empty, lineStyle);
            GUI2X.Box(blankRect, string.Empty, blankStyle);

            GUI.enabled = enabled;
            if (SoundButton.OnGUI(closeRect, "Close", GUIStyles.button))
                Close();
            GUI.enabled = true;
        }

        private Rect removeRect;
        private Rect changeRect;
        private Rect boxFrameRect;
        private Rect equipDataRect;
        private Rect soldierHeroDataRect;
        private Rect soldierDataRect;
        private Rect descRect;

        /// <summary>
        /// Position of the chosen skill slot, or -1 when none is chosen. SkillOnGUI looks up
        /// selectedSkill from it on every frame.
        /// </summary>
        private SkillData selectedSkill;
        private int selectSkillIndex = -1;

        private SoldierResData selectedSoldier;
        private int selectedSoldierIndex = -1;

        private EquipData selectedEquip;
        /// <summary>
        /// -1 marks that no equipment slot has been chosen yet. EquipOnGUI skips its per-frame
        /// lookup while this holds.
        /// </summary>
        private EquipType selectedEquipType = (EquipType)(-1);
        private EquipLabel equipLabel;
        private SkillLabel skillDescLabel;
        private VList equipList;

        private GUIStyle descStyle;

        private Rect autoRect;
        /// <summary>
        /// Set before each My_SoldierAssign command. It tells On_My_SoldierAssign whether the
        /// assignment came from the Auto button.
        /// </summary>
        private bool autoAssign = false;

        private Rect composeRect;
        private Rect itemBtnRect;

        public void EquipOnGUI(bool enabled)
        {
            // The five bottom buttons are placed right to left, each 84 pixels left of the
            // previous one. When the window is narrow, the leftmost button is clipped at the left
            // edge. With client.width 400: Close at 320, Take Off at 236, Change at 152, Compose
            // at 68, Item at -16, which becomes x 0 with width 80 - 16 = 64.
            closeRect = new Rect(client.width - 80, client.height - 26, 80, 26);
            removeRect = new Rect(closeRect.x - 80 - 4, closeRect.y, closeRect.width, closeRect.height);
            changeRect = new Rect(removeRect.x - 80 - 4, closeRect.y, closeRect.width, closeRect.height);
            composeRect = new Rect(changeRect.x - changeRect.width - 4, closeRect.y, closeRect.width, closeRect.height);
            itemBtnRect = new Rect(composeRect.x - composeRect.width - 4, closeRect.y, closeRect.width, closeRect.height);
            if (itemBtnRect.x < 0)
            {
                itemBtnRect.width += itemBtnRect.x;
                itemBtnRect.x = 0;
            }
            blankRect = new Rect(0, closeRect.y, itemBtnRect.x - 4, 26);
            lineRect = new Rect(0, closeRect.y - 8, client.width, 4);
            // The 168-wide slot list sits at the right edge. The detail panel fills the space
            // between the margin and the list. With client.width 800, the list starts at 632 and
            // the panel is 632 - 4 - 84 = 544 wide.
            boxFrameRect = new Rect(0, 0, 168, lineRect.y - 4);
            boxFrameRect.x = client.width - boxFrameRect.width;
            equipDataRect = new Rect(84, 0, 0, lineRect.y - 4);
            equipDataRect.width = boxFrameRect.x - 4 - equipDataRect.x;

            // The equipped item is looked up again each frame from the slot type. After a reload,
            // the panel therefore shows whatever now sits in that slot, or null if the slot is
            // empty.
            if (selectedEquipType >= 0)
                selectedEquip = heroData.Equips.Values.Where((item) => { return item.equipType == selectedEquipType; }).FirstOrDefault();
            equipLabel.OnGUI(equipDataRect, selectedEquip, new RectOffset(8, 8, 8, 8), bannerStyle, enabled);
            EquipBoxOnGUI(enabled);
            GUI2X.Box(lineRect, string.Empty, lineStyle);
            GUI2X.Box(blankRect, string.Empty, blankStyle);

            GUI.enabled = enabled;
            if (SoundButton.OnGUI(itemBtnRect, "Item", GUIStyles.button))
            {
                new ItemUI(0).AddToPopup();
            }
            if (SoundButton.OnGUI(composeRect, "Compose", GUIStyles.button))
            {
                new ComposeUI().AddToPopup();
            }

            GUI.enabled = enabled && heroData.Idle && selectedEquipType > 0;
            if (SoundButton.OnGUI(changeRect, "Change", GUIStyles.button))
            {
                // For a filled slot, EquipSelectUI gets the current item's id. For an empty slot
                // it gets 0 and the slot type.
                if (selectedEquip != null)
                    Game.game.popupManager.AddPopup(new EquipSelectUI(selectedEquip.EquipID, selectedEquip.equipType, heroData.HeroID, heroData.Level,
                        EquipSelectUICallback));
                else
                    Game.game.popupManager.AddPopup(new EquipSelectUI(0, selectedEquipType, heroData.HeroID, heroData.Level,
                        EquipSelectUICallback));
            }

            // Take Off needs an item in the chosen slot and an idle hero. It sends
            // My_EquipAssginHero for that item, and On_My_EquipAssginHero reloads on success.
            GUI.enabled = enabled && selectedEquip != null && heroData.Idle;
            if (SoundButton.OnGUI(removeRect, "Take Off", GUIStyles.button) && !GameData.gameData.cmdLock)
            {
                GameData.gameData.OnSendCmdReturn += On_My_EquipAssginHero;
                serialNo = GameData.gameData.SendCmd(GameCmd.My_EquipAssginHero, true, selectedEquip.EquipID, 0, 0);
            }

            GUI.enabled = enabled;
            if (SoundButton.OnGUI(closeRect, "Close", GUIStyles.button) && enabled)
                Close();
            GUI.enabled = true;
        }

        void EquipBoxOnGUI(bool enabled)
        {
            // Builds one list entry per type in EquipData.equipTypes. A slot holds the equipped
            // EquipData when Equips has the type's integer key, otherwise the bare EquipType as a
            // placeholder. The row callback tells the two apart by their runtime type.
            List<object> args = new List<object>();

            for (int i = 0; i < EquipData.equipTypes.Length; i++)
            {
                EquipType e = EquipData.equipTypes[i];
                EquipData equip = null;
                if (heroData.Equips.TryGetValue((int)e, out equip))
                    args.Add(equip);
                else
                    args.Add(e);
            }

            equipList.OnGUI(enabled, boxFrameRect, args, (enabled2, clip, r, data) =>
            {
                if (data is EquipData)
                {
                    EquipData equip = data as EquipData;
                    // The open-selector check runs before the toggle is drawn. It compares against
                    // the selection from the previous frame, so the first tap on a row only
                    // selects it, and a second tap on the already selected row opens
                    // EquipSelectUI.
                    if (enabled && selectedEquipType == equip.equipType
                        && heroData.Idle && GUITouch.IsClick)
                    {
                        // The row is intersected with the list's clip area. A touch on the part of
                        // a row scrolled out of view therefore does not count.
                        if (RectExtension.Intersect(r, clip).Contains(GUI2X.ScreenToGUIPoint(GUITouch.position)))
                        {
                            Game.sfxSource.PlayOneShot(Sound.Button);
                            selectedEquipType = equip.equipType;
                            selectedEquip = equip;
                            Game.game.popupManager.AddPopup(new EquipSelectUI(selectedEquip.EquipID, selectedEquip.equipType, heroData.HeroID, heroData.Level,
                                EquipSelectUICallback));
                        }
                    }
                    GUI2X.BeginGroup(r);
                    GUI.enabled = enabled2;
                    if (SoundToggle.OnGUI(new Rect(0, 0, r.width, r.height), selectedEquipType == equip.equipType, string.Empty, listItemStyle))
                    {
                        selectedEquipType = equip.equipType;
                        selectedEquip = equip;
                    }
                    GUI.enabled = true;
                    equipIcon.OnGUI(new Rect(4, 4, 32, 32), equip.ResID, equip.Quality);
                    QualityLabel.OnGUI(new Rect(40, 4, r.width - 44, 32), equip.EquipName, equip.Quality, textStyleM);
                    GUI2X.EndGroup();
                }
                else if (data is EquipType)
                {
                    // Empty slots follow the same two-tap pattern as equipped ones. Their selector
                    // starts with item id 0 and selectedEquip is cleared.
                    if (enabled && selectedEquipType == (EquipType)data
                        && heroData.Idle && GUITouch.IsClick)
                    {
                        if (RectExtension.Intersect(r, clip).Contains(GUI2X.ScreenToGUIPoint(GUITouch.position)))
                        {
                            Game.sfxSource.PlayOneShot(Sound.Button);
                            selectedEquipType = (EquipType)data;
                            selectedEquip = null;
                            Game.game.popupManager.AddPopup(new EquipSelectUI(0, selectedEquipType, heroData.HeroID, heroData.Level,
                                EquipSelectUICallback));
                        }
                    }
                    GUI2X.BeginGroup(r, frameStyle);
                    GUI.enabled = enabled;
                    if (SoundToggle.OnGUI(new Rect(0, 0, r.width, r.height), selectedEquipType == (EquipType)data, string.Empty, listItemStyle))
                    {
                        selectedEquipType = (EquipType)data;
                        selectedEquip = null;
                    }
                    GUI.enabled = true;
                    equipIcon.OnGUI_Empty(new Rect(4, 4, 32, 32), (int)data);
                    GUI2X.Label(new Rect(40, 4, r.width - 44, 32), "Empty", textStyleM);
                    GUI2X.EndGroup();
                }
            }, blankStyle);
        }

        public void SoldierOnGUI(bool enabled)
        {
            // The bottom row holds Close, Take Off, Change and Auto from right to left, 84 pixels
            // apart, with blankRect filling the space left of Auto.
            closeRect = new Rect(client.width - 80, client.height - 26, 80, 26);
            removeRect = new Rect(closeRect.x - 80 - 4, closeRect.y, 80, 26);
            changeRect = new Rect(removeRect.x - 80 - 4, closeRect.y, 80, 26);
            autoRect = new Rect(changeRect.x - changeRect.width - 4, changeRect.y, changeRect.width, changeRect.height);
            blankRect = new Rect(0, closeRect.y, autoRect.x - 4, 26);
            lineRect = new Rect(0, closeRect.y - 8, client.width, 4);
            boxFrameRect = new Rect(0, 0, 168, lineRect.y - 4);
            boxFrameRect.x = client.width - boxFrameRect.width;
            // The hero summary banner is 64 tall at the top of the middle column. The unit detail
            // banner starts 4 below it, at y 68, and reaches down to 4 above the divider line.
            soldierHeroDataRect = new Rect(84, 0, 0, 64);
            soldierHeroDataRect.width = boxFrameRect.x - soldierHeroDataRect.x - 4;
            soldierDataRect = new Rect(soldierHeroDataRect);
            soldierDataRect.y = soldierHeroDataRect.y + soldierHeroDataRect.height + 4;
            soldierDataRect.height = lineRect.y - 4 - soldierDataRect.y;

            // The index is range-checked against the Soldiers array before use. When the chosen
            // slot holds a unit, selectedSoldier is looked up again from the environment data by
            // its ID, and it becomes null if that ID is missing. An empty slot skips the lookup,
            // leaving whatever the row toggle last set.
            var selectedSlot = selectedSoldierIndex >= 0 && selectedSoldierIndex < heroData.Soldiers.Length ? heroData.Soldiers[selectedSoldierIndex] : null;
            if (selectedSlot != null)
                GameData.gameData.envData.SoldierRes.TryGetValue(selectedSlot.ID, out selectedSoldier);
            GUI.enabled = true;
            GUI2X.BeginGroup(soldierDataRect, bannerStyle);
            {
                if (selectedSoldier != null)
                {
                    // Rows are 14 pixels tall. Each row draws the caption and the value into the
                    // same rectangle, with left and right aligned styles, so they share one line.
                    Rect rowRect = new Rect(8, 4, soldierDataRect.width - 16, 14);
                    GUI2X.Label(rowRect, selectedSoldier.Name, textStyleL);
                    rowRect.y += rowRect.height;
                    GUI2X.Label(rowRect, "HP: ", textStyleL);
                    GUI2X.Label(rowRect, selectedSoldier.HP.ToString(), textStyleR);
                    rowRect.y += rowRect.height;
                    GUI2X.Label(rowRect, "Damage: ", textStyleL);
                    GUI2X.Label(rowRect, selectedSoldier.Damage.ToString(), textStyleR);
                    rowRect.y += rowRect.height;
                    GUI2X.Label(rowRect, "Armor: ", textStyleL);
                    GUI2X.Label(rowRect, selectedSoldier.Armor.ToString(), textStyleR);
                    rowRect.y += rowRect.height;
                    GUI2X.Label(rowRect, "Target: ", textStyleL);
                    GUI2X.Label(rowRect, selectedSoldier.attackTypeStr.ToString(), textStyleR);
                    rowRect.y += rowRect.height;
                    GUI2X.Label(rowRect, "Range: ", textStyleL);
                    GUI2X.Label(rowRect, selectedSoldier.Range.ToString(), textStyleR);
                    rowRect.y += rowRect.height;
                    GUI2X.Label(rowRect, "Load: ", textStyleL);
                    GUI2X.Label(rowRect, selectedSoldier.Bear.ToString(), textStyleR);
                    rowRect.y += rowRect.height;
                    GUI2X.Label(rowRect, "Sup: ", textStyleL);
                    GUI2X.Label(rowRect, selectedSoldier.Popu.ToString(), textStyleR);
                }
            }
            GUI2X.EndGroup();
            GUI2X.BeginGroup(soldierHeroDataRect, bannerStyle);
            {
                if (heroData != null)
                {
                    Rect rowRect = new Rect(8, 4, soldierDataRect.width - 16, 14);
                    QualityLabel.OnGUI(rowRect, heroData.HeroName + "(Lv: " + heroData.Level + ")", heroData.Quality, textStyleL);
                    rowRect.y += rowRect.height;
                    GUI2X.Label(rowRect, "Sup: ", textStyleL);
                    GUI2X.Label(rowRect, heroData.Popu + "/" + heroData.MaxPopu, textStyleR);
                    rowRect.y += rowRect.height;
                    GUI2X.Label(rowRect, "Str: ", textStyleL);
                    GUI2X.Label(rowRect, heroData.FightValue.ToString(), textStyleR);
                    rowRect.y += rowRect.height;
                    GUI2X.Label(rowRect, "Load: ", textStyleL);
                    GUI2X.Label(rowRect, heroData.MaxBear.ToString(), textStyleR);
                }
            }
            GUI2X.EndGroup();

            SoldierBoxOnGUI(heroData, enabled);

            GUI2X.Box(lineRect, string.Empty, lineStyle);
            GUI2X.Box(blankRect, string.Empty, blankStyle);

            GUI.enabled = enabled && selectedSoldier != null && heroData.Idle;
            if (SoundButton.OnGUI(removeRect, "Take Off", GUIStyles.button) && !GameData.gameData.cmdLock)
            {
                // A manual Take Off clears autoAssign, so a successful reply calls
                // HeroData.SoldierSave for this hero.
                autoAssign = false;
                GameData.gameData.OnSendCmdReturn += On_My_SoldierAssign;
                serialNo = GameData.gameData.SendCmd(GameCmd.My_SoldierAssign, true, heroData.CityID, heroData.HeroID,
                    heroData.GetSoldierString(0, 0, selectedSoldier.ResID), heroData.GetSoldierIndexString(0, 0, selectedSoldier.ResID));
            }

            // Change only needs a chosen slot index, so it also works on an empty slot. In that
            // case SoldierSelectUI gets 0 as the current unit.
            GUI.enabled = enabled && heroData.Idle && selectedSoldierIndex >= 0;
            if (SoundButton.OnGUI(changeRect, "Change", GUIStyles.button))
            {
                Game.game.popupManager.AddPopup(new SoldierSelectUI(heroData.CityID, heroData.HeroID, selectedSoldier != null ? selectedSoldier.ResID : 0, selectedSoldierIndex));
            }

            GUI.enabled = enabled && heroData.Idle;
            if (SoundButton.OnGUI(autoRect, "Auto", GUIStyles.button) && !GameData.gameData.cmdLock)
            {
                // Rebuilds a saved layout for this hero from HeroData.SoldierSaveDic into two
                // "|"-joined strings, skipping null entries. For entries (ID 101, Count 50, Pos 0)
                // and (ID 205, Count 20, Pos 2), the strings are "101,50|205,20" and
                // "101,0|205,2".
                IDCountData[] tempList;
                string soldierInfoStr = string.Empty;
                string soldierPosInfoStr = string.Empty;
                if(HeroData.SoldierSaveDic.TryGetValue(heroData.HeroID, out tempList))
                {
                    List<string> list1 = new List<string>();
                    List<string> list2 = new List<string>();
                    foreach(var v in tempList)
                    {
                        if(v != null)
                        {
                            list1.Add(v.ID + "," + v.Count);
                            list2.Add(v.ID + "," + v.Pos);
                        }
                    }
                    soldierInfoStr = string.Join("|", list1.ToArray());
                    soldierPosInfoStr = string.Join("|", list2.ToArray()); 
                }
                // The command is sent only when the saved layout produced at least one entry.
                // autoAssign is set first, so On_My_SoldierAssign skips saving the layout it has
                // just replayed.
                if(!string.IsNullOrEmpty(soldierInfoStr) && !string.IsNullOrEmpty(soldierPosInfoStr))
                {
                    autoAssign = true;
                    GameData.gameData.OnSendCmdReturn += On_My_SoldierAssign;
                    serialNo = GameData.gameData.SendCmd(GameCmd.My_SoldierAssign, true, cityID.ToString(), heroID.ToString(), soldierInfoStr, soldierPosInfoStr);
                }
            }

            GUI.enabled = enabled;
            if (SoundButton.OnGUI(closeRect, "Close", GUIStyles.button))
                Close();
            GUI.enabled = true;
        }

        /// <summary>
        /// The heroData parameter hides the field of the same name. Rows are 40 tall with a 1-pixel
        /// gap, so the five rows start at y 0, 41, 82, 123 and 164. After the loop r.y is 205, and
        /// the blank box fills the rest of the 168-wide column.
        /// </summary>
        protected void SoldierBoxOnGUI(HeroData heroData, bool enabled)
        {
            GUI2X.BeginGroup(boxFrameRect);
            if (heroData != null)
            {
                float equipHeight = 40;
                Rect r = new Rect(0, 0, boxFrameRect.width, equipHeight);
                float iconW = 32;
                Rect iconRect = new Rect(4, 4, iconW, iconW);
                Rect labelRect = new Rect(40, 4, r.width - 44, iconW);
                for (int i = 0; i < 5; i++)
                {
                    GUI.enabled = true;
                    if (i < heroData.SoldierPosCount)
                    {
                        SoldierResData soldierRes = null;
                        IDCountData soldier = heroData.Soldiers[i];
                        if (soldier != null)
                        {
                            GameData.gameData.envData.SoldierRes.TryGetValue(soldier.ID, out soldierRes);
                            // Same two-tap pattern as the equipment list: the first tap selects
                            // through the toggle below, and a tap on the already selected row of
                            // an idle hero opens SoldierSelectUI for that slot.
                            if (enabled && i == selectedSoldierIndex
                                && heroData.Idle && GUITouch.IsClick)
                            {
                                if (r.Contains(GUI2X.ScreenToGUIPoint(GUITouch.position)))
                                {
                                    Game.sfxSource.PlayOneShot(Sound.Button);
                                    selectedSoldierIndex = i;
                                    selectedSoldier = soldierRes;
                                    Game.game.popupManager.AddPopup(new SoldierSelectUI(heroData.CityID, heroData.HeroID, selectedSoldier != null ? selectedSoldier.ResID : 0, selectedSoldierIndex));
                                }
                            }
                            GUI2X.BeginGroup(r, frameStyle);
                            GUI.enabled = enabled;
                            if (SoundToggle.OnGUI(new Rect(0, 0, r.width, r.height), i == selectedSoldierIndex, string.Empty, listItemStyle))
                            {
                                selectedSoldierIndex = i;
                                selectedSoldier = soldierRes;
                            }
                            GUI.enabled = true;
                            soldierIcon.OnGUI_No(enabled, iconRect, soldier.ID, i, soldier.Count);
                            GUI2X.Label(labelRect, soldierRes.Name, textStyleM);
                            GUI2X.EndGroup();
                        }
                        else
                        {
                            if (enabled && i == selectedSoldierIndex
                                && heroData.Idle && GUITouch.IsClick)
                            {
                                if (r.Contains(GUI2X.ScreenToGUIPoint(GUITouch.position)))
                                {
                                    Game.sfxSource.PlayOneShot(Sound.Button);
                                    selectedSoldierIndex = i;
                                    selectedSoldier = soldierRes;
                                    Game.game.popupManager.AddPopup(new SoldierSelectUI(heroData.CityID, heroData.HeroID, selectedSoldier != null ? selectedSoldier.ResID : 0, selectedSoldierIndex));
                                }
                            }
                            GUI2X.BeginGroup(r, frameStyle);
                            GUI.enabled = enabled;
                            if (SoundToggle.OnGUI(new Rect(0, 0, r.width, r.height), i == selectedSoldierIndex, string.Empty, listItemStyle))
                            {
                                selectedSoldierIndex = i;
                                // Selecting an empty slot clears selectedSoldier. The detail
                                // banner and the Take Off button then follow the empty slot.
                                selectedSoldier = null;
                            }
                            soldierIcon.OnGUI_Empty(iconRect, i);
                            GUI2X.Label(labelRect, "Empty", textStyleM);
                            GUI2X.EndGroup();
                        }
                    }
                    else
                    {
                        // A locked row needs no prior selection. One tap on it while the hero is
                        // idle offers Hero_MoreUnitGrid, the same purchase as the locked slots on
                        // the first tab.
                        if (enabled && GUITouch.IsClick
                            && heroData.Idle && r.Contains(GUI2X.ScreenToGUIPoint(GUITouch.position)))
                        {
                            Game.sfxSource.PlayOneShot(Sound.Button);
                            Game.game.popupManager.AddPopup(new ConsumeUI(PointFuncData.FuncIDs.Hero_MoreUnitGrid, MoreUnitGridCallback, cityID, heroID));
                        }
                        GUI2X.BeginGroup(r, frameStyle);
                        soldierIcon.OnGUI_Lock(iconRect);
                        GUI2X.Label(labelRect, "Lock", textStyleM);
                        GUI2X.EndGroup();
                    }
                    r.y += r.height + 1;
                }
                r.height = boxFrameRect.height - r.y;
                GUI2X.Box(r, string.Empty, blankStyle);
            }
            GUI2X.EndGroup();
        }

        public void SkillOnGUI(bool enabled)
        {
            // Same frame as the equipment tab: four bottom buttons (Close, Take Off, Change, Item)
            // right to left, the 168-wide slot list at the right edge, and the description panel
            // between the margin and the list.
            closeRect = new Rect(client.width - 80, client.height - 26, 80, 26);
            removeRect = new Rect(closeRect.x - 80 - 4, closeRect.y, 80, 26);
            changeRect = new Rect(removeRect.x - 80 - 4, closeRect.y, 80, 26);
            itemBtnRect = new Rect(changeRect.x - changeRect.width - 4, changeRect.y, changeRect.width, changeRect.height);
            blankRect = new Rect(0, closeRect.y, itemBtnRect.x - 4, 26);
            lineRect = new Rect(0, closeRect.y - 8, client.width, 4);
            boxFrameRect = new Rect(0, 0, 168, lineRect.y - 4);
            boxFrameRect.x = client.width - boxFrameRect.width;
            descRect = new Rect(84, 0, 0, lineRect.y - 4);
            descRect.width = boxFrameRect.x - descRect.x - 4;

            // The skill is matched by its Position rather than by its array index. With
            // selectSkillIndex at -1, no skill matches, so selectedSkill is null and Take Off
            // stays disabled.
            selectedSkill = heroData.Skills.Where((item) => { return item != null && item.Position == selectSkillIndex; }).FirstOrDefault();
            GUI.enabled = true;
            GUI2X.BeginGroup(boxFrameRect);
                float equipHeight = 40;
                Rect r = new Rect(0, 0, boxFrameRect.width, equipHeight);
                float iconW = 32;
                Rect iconRect = new Rect(4, 4, iconW, iconW);
                Rect labelRect = new Rect(40, 4, r.width - 44, iconW);
                // Three rows are always drawn. Rows with an index below Skills.Length are open
                // slots, and the rest are locked and offer Hero_MoreSkillGrid.
                for (int i = 0; i < 3; i++)
                {
                    GUI.enabled = true;
                    if (i < heroData.Skills.Length)
                    {
                        SkillData skill = heroData.Skills[i];
                        if (skill == null)
                        {
                            if (enabled && i == selectSkillIndex
                                && heroData.Idle && GUITouch.IsClick)
                            {
                                if (r.Contains(GUI2X.ScreenToGUIPoint(GUITouch.position)))
                                {
                                    Game.sfxSource.PlayOneShot(Sound.Button);
                                    selectSkillIndex = i;
                                    selectedSkill = null;
                                    Game.game.popupManager.AddPopup(new SkillSelectUI(heroData.CityID, heroData.HeroID, selectSkillIndex));
                                }
                            }
                            GUI2X.BeginGroup(r, frameStyle);
                            GUI.enabled = enabled;
                            if (SoundToggle.OnGUI(new Rect(0, 0, r.width, r.height), i == selectSkillIndex, string.Empty, listItemStyle))
                            {
                                selectSkillIndex = i;
                                selectedSkill = null;
                            }
                            equipIcon.OnGUI_Empty(iconRect, 10);
                            GUI2X.Label(labelRect, "Empty", textStyleM);
                            GUI2X.EndGroup();
                        }
                        else
                        {
                            if (enabled && i == selectSkillIndex
                                && heroData.Idle && GUITouch.IsClick)
                            {
                                if (r.Contains(GUI2X.ScreenToGUIPoint(GUITouch.position)))
                                {
                                    Game.sfxSource.PlayOneShot(Sound.Button);
                                    selectSkillIndex = i;
                                    selectedSkill = skill;
                                    Game.game.popupManager.AddPopup(new SkillSelectUI(heroData.CityID, heroData.HeroID, selectSkillIndex));
                                }
                            }
                            GUI2X.BeginGroup(r);
                            GUI.enabled = enabled;
                            // A filled row shows as selected when its skill's Position equals
                            // selectSkillIndex, while clicking it stores the row index i. The
                            // highlight therefore depends on Position and index agreeing.
                            if (SoundToggle.OnGUI(new Rect(0, 0, r.width, r.height), selectSkillIndex == skill.Position, string.Empty, listItemStyle))
                            {
                                selectSkillIndex = i;
                                selectedSkill = skill;
                            }
                            equipIcon.OnGUI(iconRect, skill.ResID, skill.Quality);
                            QualityLabel.OnGUI(labelRect, skill.ResData.Name, skill.Quality, textStyleM);
                            GUI2X.EndGroup();
                        }
                    }
                    else
                    {
                        if (enabled && heroData.Idle && GUITouch.IsClick && r.Contains(GUI2X.ScreenToGUIPoint(GUITouch.position)))
                        {
                            Game.sfxSource.PlayOneShot(Sound.Button);
                            Game.game.popupManager.AddPopup(new ConsumeUI(
                                PointFuncData.FuncIDs.Hero_MoreSkillGrid,
                                e =>
                                {
                                    // After buying another skill slot, the reload picks up the
                                    // longer Skills array, so one more row turns from locked to
                                    // open.
                                    Update();
                                }, cityID, heroID));
                        }
                        GUI2X.BeginGroup(r, frameStyle);
                        equipIcon.OnGUI_Lock(iconRect);
                        GUI2X.Label(labelRect, "Lock", textStyleM);
                        GUI2X.EndGroup();
                    }

                    r.y += r.height + 1;
                }
                // Only the space below the three rows is filled. The check skips the box when the
                // rows already reach the bottom of the column.
                r.height = boxFrameRect.height - r.y;
                if(r.height > 0)
                {
                    GUI2X.Box(r, string.Empty, blankStyle);
                }
            GUI2X.EndGroup();

            skillDescLabel.OnGUI(descRect, selectedSkill, new RectOffset(8, 8, 8, 8), bannerStyle, enabled);

            GUI2X.Box(lineRect, string.Empty, lineStyle);
            GUI2X.Box(blankRect, string.Empty, blankStyle);

            GUI.enabled = enabled;
            if (SoundButton.OnGUI(itemBtnRect, "Item", GUIStyles.button))
            {
                new ItemUI(1).AddToPopup();
            }
            GUI.enabled = enabled && heroData.Idle && selectSkillIndex >= 0;
            if (SoundButton.OnGUI(changeRect, "Change", GUIStyles.button))
            {
                Game.game.popupManager.AddPopup(new SkillSelectUI(heroData.CityID, heroData.HeroID, selectSkillIndex));
            }

            GUI.enabled = enabled && heroData.Idle && selectedSkill != null;
            if (SoundButton.OnGUI(removeRect, "Take Off", GUIStyles.button) && !GameData.gameData.cmdLock)
            {
                GameData.gameData.OnSendCmdReturn += On_My_HeroDownSkill;
                // The skill is removed by its Position. On_My_HeroDownSkill reloads on success,
                // and the next frame finds no skill at that position, so selectedSkill becomes
                // null.
                serialNo = GameData.gameData.SendCmd(GameCmd.My_HeroDownSkill, true, heroData.CityID, heroData.HeroID, selectedSkill.Position);
            }

            GUI.enabled = enabled;
            if (SoundButton.OnGUI(closeRect, "Close", GUIStyles.button) && enabled)
                Close();
            GUI.enabled = true;
        }

        public void FormationOnGUI(bool enabled)
        {
            int leftWidth = 80 + 4;
            // These locals hide the shared fields, so this tab leaves the fields as the previous
            // tab set them. Edit is placed left of Change here.
            Rect closeRect = new Rect(client.width - 80, client.height - 26, 80, 26);
            Rect changeRect = new Rect(closeRect.x - 80 - 4, closeRect.y, 80, 26);
            Rect removeRect = new Rect(changeRect.x - 80 - 4, closeRect.y, 80, 26);
            Rect blankRect = new Rect(0, closeRect.y, removeRect.x - 4, 26);
            Rect lineRect = new Rect(0, closeRect.y - 8, client.width, 4);
            Rect rect1 = new Rect(leftWidth, 0, client.width - leftWidth, lineRect.y - 4);
            GUI2X.BeginGroup(rect1, frameStyle);
            GUI2X.Label(new Rect(8, 0, 200, 20), "Formation: " + heroData.CurFormaton.Name, textStyleL);
            // The formation picture is a square whose side is the frame height minus 28, placed 20
            // below the title label. With a 400-tall frame, the side is 372 and the picture ends
            // at y 392, leaving 8 pixels below it.
            Rect r = new Rect(8, 20, rect1.height - 28, 0);
            r.height = r.width;
            formationIcon.OnGUI(r, heroData.CurFormaton);
            GUI2X.EndGroup();
            GUI2X.Box(lineRect, string.Empty, lineStyle);
            GUI2X.Box(blankRect, string.Empty, blankStyle);

            GUI.enabled = enabled && heroData.Idle;
            if (SoundButton.OnGUI(removeRect, "Edit", GUIStyles.button))
            {
                Game.game.popupManager.AddPopup(new FormationUI(heroData));
            }
            if (SoundButton.OnGUI(changeRect, "Change", GUIStyles.button))
            {
                // FormationSelectorUI returns the chosen index through SelectorFormationReturn,
                // which sends it to the server.
                Game.game.popupManager.AddPopup(new FormationSelectorUI(new Rect(), heroData, SelectorFormationReturn));
            }

            GUI.enabled = enabled;
            if (SoundButton.OnGUI(closeRect, "Close", GUIStyles.button))
                Close();
            GUI.enabled = true;
        }

        /// <summary>
        /// Sends the chosen formation index for this hero. On_My_HeroFormationSet applies the
        /// reply's formation data before reloading.
        /// </summary>
        private void SelectorFormationReturn(int index)
        {
            GameData.gameData.OnSendCmdReturn += On_My_HeroFormationSet;
            serialNo = GameData.gameData.SendCmd(GameCmd.My_HeroFormationSet, true, heroData.CityID, heroData.HeroID, index);
        }

        private void TrainOnGUI(bool enabled)
        {
            int leftWidth = 80 + 4;
            string remainingTime = string.Empty;
            closeRect = new Rect(client.width - 80, client.height - 26, 80, 26);
            blankRect = new Rect(0, closeRect.y, closeRect.x - 4, 26);
            lineRect = new Rect(0, closeRect.y - 8, client.width, 4);
            // The space above the divider line is split into two equal panels with a 4-pixel gap.
            // With lineRect.y 400: each is (400 - 4) / 2 - 2 = 194 tall, the first at y 0 and the
            // second at y 198. The second panel reuses trainRect1's sizes for its inner layout,
            // which works because both panels are the same size.
            Rect trainRect1 = new Rect(leftWidth, 0, client.width - leftWidth, (lineRect.y - 4) / 2 - 2);
            Rect trainRect2 = new Rect(leftWidth, trainRect1.yMax + 4, trainRect1.width, trainRect1.height);
            GUI.enabled = true;
            GUI2X.BeginGroup(trainRect1, frameStyle);
            {
                GUI2X.Label(new Rect(8, 8, trainRect1.width - 16, 200), "Train your hero for Exp, Cost depends on the time you choose.", trainTextStyle);
                // While the hero's action is Training, the panel shows the remaining time and a
                // Recall button in place of the duration buttons. Recall confirms first and then
                // sends My_HeroActionCancel.
                if (heroData.Action.Action == ActionType.Training)
                {
                    remainingTime = TimeUtil.getTimeRemainingStr(heroData.Action.ETime);
                    GUI2X.Label(new Rect(8, trainRect1.height - 4 - 20, 200, 20), "Time remaining: " + remainingTime, textStyleL);

                    if (SoundButton.OnGUI(new Rect(trainRect1.width - 8 - 80, trainRect1.height - 8 - 26, 80, 26), "Recall", GUIStyles.button) && !GameData.gameData.cmdLock)
                    {
                        GameData.gameData.OnSendCmdReturn += On_My_HeroActionCancel;
                        int width = 200;
                        int height = 120;
                        MessageBox.Show(
                            new Rect((Game.screenWidth - width) >> 1, (Game.screenHeight - height) >> 1, width, height),
                            "Recall your hero?",
                            null,
                            new MessageBox.Callback((r) =>
                            {
                                if (r.result == "Yes")
                                {
                                    GameData.gameData.OnSendCmdReturn += On_My_HeroActionCancel;
                                    serialNo = GameData.gameData.SendCmd(GameCmd.My_HeroActionCancel, true, heroData.CityID, heroData.HeroID);
                                }
                            }), "Yes", "No");
                    }
                }
                else
                {
                    // The Hero_Training rule supplies the point cost per hour. Three buttons for
                    // 10, 4 and 1 hours sit right to left, each 84 pixels apart, and need an idle
                    // hero.
                    PointFuncData rule = null;
                    GameData.gameData.envData.PointFuncs.TryGetValue(PointFuncData.FuncIDs.Hero_Training, out rule);
                    GUI.enabled = enabled && heroData.Idle;
                    Rect btnRect1 = new Rect(trainRect1.width - 8 - 80, trainRect1.height - 8 - 26, 80, 26);
                    if (SoundButton.OnGUI(btnRect1, "10 hours", GUIStyles.button))
                    {
                        // ConsumeUI receives placeholder values for its text: the expected Exp
                        // from GetExp, the duration label and the point cost (rule.Point times
                        // hours). The trailing argument is the number of hours, and the callback
                        // reloads the hero so the new action shows.
                        Game.game.popupManager.AddPopup(new ConsumeUI(PointFuncData.FuncIDs.Hero_Training, new Dictionary<string,string>() { 
                            {"{exp}", GetExp(heroData, 10).ToString()}, 
                            {"{time}", "10 hours"}, 
                            {"{point}", (rule.Point * 10).ToString()} 
                        }, (e) =>
                        {
                            Update();
                        }, heroData.CityID, heroData.HeroID, 10));
                    }
                    btnRect1.x -= btnRect1.width + 4;
                    if (SoundButton.OnGUI(btnRect1, "4 hours", GUIStyles.button))
                    {
                        Game.game.popupManager.AddPopup(new ConsumeUI(PointFuncData.FuncIDs.Hero_Training, new Dictionary<string, string>() { 
                            {"{exp}", GetExp(heroData, 4).ToString()}, 
                            {"{time}", "4 hours"}, 
                            {"{point}", (rule.Point * 4).ToString()} 
                        }, (e) =>
                        {
                            Update();
                        }, heroData.CityID, heroData.HeroID, 4));
                    }
                    btnRect1.x -= btnRect1.width + 4;
                    if (SoundButton.OnGUI(btnRect1, "1 hour", GUIStyles.button))
                    {
                        Game.game.popupManager.AddPopup(new ConsumeUI(PointFuncData.FuncIDs.Hero_Training, new Dictionary<string, string>() { 
                            {"{exp}", GetExp(heroData, 1).ToString()}, 
                            {"{time}", "1 hour"}, 
                            {"{point}", (rule.Point * 1).ToString()} 
                        }, (e) =>
                        {
                            Update();
                        }, heroData.CityID, heroData.HeroID, 1));
                    }
                }
            }
            GUI2X.EndGroup();
            GUI.enabled = true;
            GUI2X.BeginGroup(trainRect2, frameStyle);
            {
                GUI2X.Label(new Rect(8, 8, trainRect1.width - 16, 200), "Train your hero for Gold, Cost depends on the time you choose.", trainTextStyle);
                // Same layout as the Exp panel, but it checks for the Money action, uses the
                // Hero_Money rule and fills a {gold} placeholder from GetGold instead of {exp}.
                if (heroData.Action.Action == ActionType.Money)
                {
                    remainingTime = TimeUtil.getTimeRemainingStr(heroData.Action.ETime);
                    GUI2X.Label(new Rect(8, trainRect1.height - 4 -20, 200, 20), "Time remaining: " + remainingTime, textStyleL);

                    if (SoundButton.OnGUI(new Rect(trainRect1.width - 8 - 80, trainRect1.height - 8 - 26, 80, 26), "Recall", GUIStyles.button) && !GameData.gameData.cmdLock)
                    {
                        GameData.gameData.OnSendCmdReturn += On_My_HeroActionCancel;
                        int width = 200;
                        int height = 120;
                        MessageBox.Show(
                            new Rect((Game.screenWidth - width) >> 1, (Game.screenHeight - height) >> 1, width, height),
                            "Recall your hero?",
                            null,
                            new MessageBox.Callback((r) =>
                            {
                                if (r.result == "Yes")
                                {
                                    GameData.gameData.OnSendCmdReturn += On_My_HeroActionCancel;
                                    serialNo = GameData.gameData.SendCmd(GameCmd.My_HeroActionCancel, true, heroData.CityID, heroData.HeroID);
                                }
                            }), "Yes", "No");
                    }
                }
                else
                {
                    PointFuncData rule = null;
                    GameData.gameData.envData.PointFuncs.TryGetValue(PointFuncData.FuncIDs.Hero_Money, out rule);
                    GUI.enabled = enabled && heroData.Idle;
                    Rect btnRect1 = new Rect(trainRect1.width - 8 - 80, trainRect1.height - 8 - 26, 80, 26);
                    if (SoundButton.OnGUI(btnRect1, "10 hours", GUIStyles.button))
                    {
                        Game.game.popupManager.AddPopup(new ConsumeUI(PointFuncData.FuncIDs.Hero_Money, new Dictionary<string, string>() { 
                            {"{gold}", GetGold(heroData, 10).ToString()}, 
                            {"{time}", "10 hours"}, 
                            {"{point}", (rule.Point * 10).ToString()} 
                        }, (e) =>
                        {
                            Update();
                        }, heroData.CityID, heroData.HeroID, 10));
                    }
                    btnRect1.x -= btnRect1.width + 4;
                    if (SoundButton.OnGUI(btnRect1, "4 hours", GUIStyles.button))
                    {
                        Game.game.popupManager.AddPopup(new ConsumeUI(PointFuncData.FuncIDs.Hero_Money, new Dictionary<string, string>() { 
                            {"{gold}", GetGold(heroData, 4).ToString()}, 
                            {"{time}", "4 hours"}, 
                            {"{point}", (rule.Point * 4).ToString()} 
                        }, (e) =>
                        {
                            Update();
                        }, heroData.CityID, heroData.HeroID, 4));
                    }
                    btnRect1.x -= btnRect1.width + 4;
                    if (SoundButton.OnGUI(btnRect1, "1 hour", GUIStyles.button))
                    {
                        Game.game.popupManager.AddPopup(new ConsumeUI(PointFuncData.FuncIDs.Hero_Money, new Dictionary<string, string>() { 
                            {"{gold}", GetGold(heroData, 1).ToString()}, 
                            {"{time}", "1 hour"}, 
                            {"{point}", (rule.Point * 1).ToString()} 
                        }, (e) =>
                        {
                            Update();
                        }, heroData.CityID, heroData.HeroID, 1));
                    }
                }
            }
            GUI2X.EndGroup();

            GUI.enabled = true;
            GUI2X.Box(lineRect, string.Empty, lineStyle);
            GUI2X.Box(blankRect, string.Empty, blankStyle);

            GUI.enabled = enabled;
            if (SoundButton.OnGUI(closeRect, "Close", GUIStyles.button))
                Close();
        }

        /// <summary>
        /// Estimates the Exp for a training of the given number of hours. Up to level 20, it takes
        /// UpExp divided by half the level rounded up, plus 50 minus the level, then scales it by 1
        /// plus 1% per hour. This per-hour amount is floored before being multiplied by the hours.
        /// Level 10, UpExp 1000, 4 hours: 1000 / 5 + 40 = 240; 240 * 1.04 = 249.6, floored to 249;
        /// 249 * 4 = 996.
        /// </summary>
        private int GetExp(HeroData data, int time)
        {
            int v = 0;
            if(data.Level <= 20)
            {
                v = Mathf.FloorToInt((data.UpExp * 1.0f / Mathf.Ceil(data.Level / 2f) + (50 - data.Level)) * (1 + time * 0.01f)) * time;
            }
            else
            {
                // Above level 20, the base is a tenth of UpExp plus heroData.Level. Level 30,
                // UpExp 5000, 10 hours: 500 + 30 = 530; 530 * 1.1 = 583; 583 * 10 = 5830.
                v = Mathf.FloorToInt((data.UpExp * 0.1f + heroData.Level) * (1 + time * 0.01f)) * time;
            }
            return v;
        }

        /// <summary>
        /// Takes 30% of the same amount GetExp computes, flooring it again after the
        /// multiplication. The level 10 example gives floor(996 * 0.3) = 298, and the level 30
        /// example gives floor(5830 * 0.3) = 1749.
        /// </summary>
        private int GetGold(HeroData data, int time)
        {
            int v = 0;
            if (data.Level <= 20)
            {
                v = Mathf.FloorToInt(Mathf.FloorToInt((data.UpExp * 1.0f / Mathf.Ceil(data.Level / 2f) + (50 - data.Level)) * (1 + time * 0.01f)) * time * 0.3f);
            }
            else
            {
                v = Mathf.FloorToInt(Mathf.FloorToInt((data.UpExp * 0.1f + heroData.Level) * (1 + time * 0.01f)) * time *0.3f);
            }
            return v;
        }

        /// <summary>
        /// Every reply handler below follows the same pattern. It ignores replies whose serial
        /// differs from serialNo, unsubscribes itself once the matching reply arrives whatever the
        /// code, and acts only on code "0".
        /// </summary>
        protected void On_My_HeroClearPoint(GameEventArgs e)
        {
            if (serialNo == e.serialNo)
            {
                GameData.gameData.OnSendCmdReturn -= On_My_HeroClearPoint;
                if (e.code == "0")
                {
                    Update();
                }
            }
        }

        /// <summary>
        /// On a successful delete, the hero no longer exists, so the window closes instead of
        /// reloading.
        /// </summary>
        protected void On_My_HeroDel(GameEventArgs e)
        {
            if (serialNo == e.serialNo)
            {
                GameData.gameData.OnSendCmdReturn -= On_My_HeroDel;
                if (e.code == "0")
                {
                    Close();
                }
            }
        }

        /// <summary>
        /// r.args carries the city and hero ids that AbilityOnGUI packed into the message box. They
        /// are passed through as the command arguments.
        /// </summary>
        protected void OnDismissMessageCallback(MessageBox.Result r)
        {
            if (r.result == "Yes")
            {
                GameData.gameData.OnSendCmdReturn += On_My_HeroDel;
                serialNo = GameData.gameData.SendCmd(GameCmd.My_HeroDel, true, (object[])r.args);
            }
        }

        protected void On_My_EquipAssginHero(GameEventArgs e)
        {
            if (serialNo == e.serialNo)
            {
                GameData.gameData.OnSendCmdReturn -= On_My_EquipAssginHero;
                if (e.code == "0")
                {
                    Update();
                }
            }
        }

        protected void On_My_SoldierAssign(GameEventArgs e)
        {
            if (serialNo == e.serialNo)
            {
                GameData.gameData.OnSendCmdReturn -= On_My_SoldierAssign;
                if (e.code == "0")
                {
                    Update();
                    // Only manual assignments reach HeroData.SoldierSave. An assignment sent by
                    // the Auto button has autoAssign set and skips it.
                    if(!autoAssign)
                    {
                        HeroData.SoldierSave(heroData.HeroID);
                    }
                }
            }
        }

        protected void On_My_HeroDownSkill(GameEventArgs e)
        {
            if (serialNo == e.serialNo)
            {
                GameData.gameData.OnSendCmdReturn -= On_My_HeroDownSkill;
                if (e.code == "0")
                {
                    Update();
                }
            }
        }

        protected void On_My_HeroActionCancel(GameEventArgs e)
        {
            if (serialNo == e.serialNo)
            {
                GameData.gameData.OnSendCmdReturn -= On_My_HeroActionCancel;
                if (e.code == "0")
                {
                    // The reply may carry an Exp element, a Money element, or both. A positive
                    // value reports the gain, and zero or less reports that the training was too
                    // short. Two boxes can appear when both elements are present. The hero is
                    // reloaded whether or not the HeroActionCancel element is present.
                    XElement result = e.data.Element("HeroActionCancel");
                    if(result != null)
                    {
                        XElement exp = result.Element("Exp");
                        XElement money = result.Element("Money");
                        if(exp != null)
                        {
                            int width = 200;
                            int height = 120;
                            if (exp.Int32Value() > 0)
                            {
                                MessageBox.Show(
                                    new Rect((Game.screenWidth - width) >> 1, (Game.screenHeight - height) >> 1, width, height),
                                    "Training finish, your hero " + heroData.HeroName + " gained " + exp.Int32Value() + " Exp.",
                                    null, null, "OK");
                            }
                            else
                            {
                                MessageBox.Show(
                                    new Rect((Game.screenWidth - width) >> 1, (Game.screenHeight - height) >> 1, width, height),
                                    "Your training last less than 1 hour, so you didn't gain any Exp from this training.",
                                    null, null, "OK");
                            }
                        }
                        if(money != null)
                        {
                            int width = 200;
                            int height = 120;
                            if (money.Int32Value() > 0)
                            {
                                MessageBox.Show(
                                    new Rect((Game.screenWidth - width) >> 1, (Game.screenHeight - height) >> 1, width, height),
                                    "Training finish, you earned " + money.Int32Value() + " Gold.",
                                    null, null, "OK");
                            }
                            else
                            {
                                MessageBox.Show(
                                    new Rect((Game.screenWidth - width) >> 1, (Game.screenHeight - height) >> 1, width, height),
                                    "Your training last less than 1 hour, so you didn't gain any Gold from this training.",
                                    null, null, "OK");
                            }
                        }
                    }
                    Update();
                }
            }
        }

        protected void On_My_HeroAddPoint(GameEventArgs e)
        {
            if (serialNo == e.serialNo)
            {
                GameData.gameData.OnSendCmdReturn -= On_My_HeroAddPoint;
                if (e.code == "0")
                {
                    Update();
                }
            }
        }

        protected void On_My_HeroFormationSet(GameEventArgs e)
        {
            if (serialNo == e.serialNo)
            {
                GameData.gameData.OnSendCmdReturn -= On_My_HeroFormationSet;
                if (e.code == "0")
                {
                    XElement eHeroFormation = e.data.Element("HeroFormation");
                    // The formation data is applied only when the reply's HeroID matches this
                    // window's hero. The reload that follows then refreshes the rest of the hero's
                    // data.
                    if (eHeroFormation != null && eHeroFormation.ElementOrDefault("HeroID").Int32Value() == heroData.HeroID)
                    {
                        heroData.UpdateFormationData(eHeroFormation);
                    }
                    Update();
                }
            }
        }

        protected void EquipSelectUICallback(UIResult r)
        {
            if (r.cmd == UIResult.CMD.OK)
            {
                // On OK, the type in r.c becomes the chosen slot. The next EquipOnGUI frame then
                // looks up the item in that slot.
                selectedEquipType = (EquipType)(int)r.c;
            }
        }

        /// <summary>
        /// The event argument is ignored. Any return from the point-reset purchase simply reloads
        /// the hero.
        /// </summary>
        protected void ResetPoinCallback(GameEventArgs e)
        {
            Update();
        }

        /// <summary>
        /// The event argument is ignored. Any return from the slot purchase reloads the hero, so
        /// the new SoldierPosCount unlocks a slot on the first and third tabs.
        /// </summary>
        protected void MoreUnitGridCallback(GameEventArgs e)
        {
            Update();
        }
    }
}
