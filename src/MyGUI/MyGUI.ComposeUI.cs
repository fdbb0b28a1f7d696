/*
 * Shows a window for making equipment from materials. A column of level tabs filters the equipment
 * resources that have a Rel and match the player's race. The right-hand list picks one of them,
 * and the middle pane shows its required items, owned counts, gold cost and description. ChangeLv
 * rebuilds the equips list and clears the selection. Choosing an item, or the half-second timer,
 * runs Update, which recomputes materialEnough and moneyEnough; those two flags gate the bottom
 * buttons. Replenish prices the missing items and hands them to ConsumeUI, Compose sends the make
 * command and waits for its reply, and Close closes the window.
 */
using MyGUI;
using Data;
using Data.Classes;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace MyGUI
{
    public class ComposeUI : WindowUIEx
    {
        /// <summary>
        /// Each value equals the HeroLevel it filters on. selectedLv starts as Lv0, which is not a
        /// tab, so a ChangeLv(Lv1) while still at that default rebuilds the list.
        /// </summary>
        enum Level { Lv0, Lv1 = 1, Lv10 = 10, Lv20 = 20, Lv30 = 30, Lv40 = 40 }

        /// <summary>
        /// Tabs shown in the level column, in this order; Lv0 is left out.
        /// </summary>
        List<Level> lvs = new List<Level>() { Level.Lv1, Level.Lv10, Level.Lv20, Level.Lv30, Level.Lv40 };

        const string BTN_REPLENISH = "Replenish";
        const string BTN_COMPOSE = "Compose";
        const string BTN_CLOSE = "Close";

        Level selectedLv;
        Data.Classes.EquipData selectedEquip;

        VList lvList = new VList(26, 4);
        VList list = new VList(40, 1);
        string[] btns = new string[] { BTN_REPLENISH, BTN_COMPOSE, BTN_CLOSE };

        public EquipIcon equipIcon = new EquipIcon();
        EquipLabel equipLabel = new EquipLabel();

        GUIStyle listItemStyle;

        /// <summary>
        /// Throttles the periodic Update call in OnWindow; the constructor starts it, so it runs
        /// from creation.
        /// </summary>
        Core.Timer timer = new Core.Timer(500);
        /// <summary>
        /// Cached results of Update, read by the bottom-button enable flags instead of being
        /// recomputed every frame.
        /// </summary>
        bool moneyEnough;
        bool materialEnough;

        /// <summary>
        /// Equipment for the current level tab, rebuilt by ChangeLv and drawn by OnGUI_List.
        /// </summary>
        List<EquipData> equips = new List<EquipData>();

        public ComposeUI() : base(new Rect(0, 0, Game.screenWidth, Game.screenHeight), "Compose")
        {
            timer.Start();
        }

        protected override void OnShow()
        {
            base.OnShow();
            // The copied style gets the selected-frame texture for its on state, so the toggled
            // list item draws highlighted.
            listItemStyle = new GUIStyle(frameStyle);
            listItemStyle.onNormal.background = (Texture2D)Resources.Load("gui/window/frame_selected");

            // Re-showing the window while already on Lv1 keeps the current list and selection,
            // because ChangeLv ignores an unchanged level.
            ChangeLv(Level.Lv1);
        }

        /// <summary>
        /// Update is not called here, so the cached flags keep their last values until an item is
        /// chosen or the timer fires; the buttons still stay off because selectedEquip is null.
        /// </summary>
        private void ChangeLv(Level lv)
        {
            if (lv != selectedLv)
            {
                selectedLv = lv;
                int l = (int)lv;
                equips.Clear();
                selectedEquip = null;
                foreach (var i in Data.GameData.gameData.envData.EquipRes.Values)
                {
                    // Keeps only resources with a Rel, whose Class equals the player's Race and
                    // whose HeroLevel equals the tab's numeric value.
                    if (i.Rel != null && i.Class == Data.GameData.gameData.userData.Race && i.HeroLevel == l)
                    {
                        equips.Add(i);
                    }
                }
                // Ascending by HeroLevel, then Quality, then ResID; the difference of the first
                // unequal key is the result, e.g. Quality 2 against 3 gives -1, so quality 2 comes
                // first.
                equips.Sort((x, y) =>
                {
                    if (x.HeroLevel != y.HeroLevel)
                    {
                        return x.HeroLevel - y.HeroLevel;
                    }

                    if (x.Quality != y.Quality)
                    {
                        return x.Quality - y.Quality;
                    }

                    return x.ResID - y.ResID;
                });
            }
        }

        protected override void OnWindow(bool enabled)
        {
            base.OnWindow(enabled);

            // The right banner is 168 wide and sits against the right edge; with client.width 480
            // it starts at x 312.
            Rect r = new Rect(0, 0, 70, 20);
            r.y = 0;
            r.width = 160 + 8;
            r.x = client.width - r.width;
            r.height = 20;

            GUI2X.BeginGroup(r, bannerStyle);
            Rect r2 = new Rect(0, 0, r.width, r.height);
            GUI2X.Label(r2, "Formulas", textStyleM);
            GUI2X.EndGroup();

            // The middle banner starts at 74, past the 70-wide level column, and stops 4 short of
            // the right banner: 480 - 74 - 168 - 4 = 234 wide.
            r.x = 74;
            r.width = client.width - r.x - r.width - 4;
            GUI2X.BeginGroup(r, bannerStyle);
            r2 = new Rect(0, 0, r.width, r.height);
            GUI2X.Label(r2, "Materials", textStyleM);
            GUI2X.EndGroup();

            r.x = 0;
            r.y = 0;
            r.width = 70;
            // The bottom 38 units are left free for the button row drawn by OnGUI_Bottom.
            r.height = client.height - 38 - r.y;

            lvList.OnGUI<Level>(enabled, r, lvs, delegate(bool enabled2, Rect clip, Rect r1, Level data) 
            {
                // The toggle follows the list's enabled flag, but GUI.enabled is reset before the
                // label so the level text never draws greyed out.
                GUI.enabled = enabled2;

                if (SoundToggle.OnGUI(r1, data == selectedLv, string.Empty, GUIStyles.button))
                {
                    ChangeLv(data);
                }

                GUI.enabled = true;
                GUI2X.Label(r1, "Lv: " + (int)data, textStyleM);
            },
            blankStyle);

            // The list and materials panes start at y 21, under the 20-high banners, and reuse the
            // banners' x and width calculations.
            r.width = 160 + 8;
            r.x = client.width - r.width;
            r.y = 21;
            r.height = client.height - 38 - r.y;
            OnGUI_List(enabled, r);

            r.x = 74;
            r.width = client.width - r.x - r.width-4;
            OnGUI_Materials(enabled, r);

            // Owned items and money can change while the window is open, so the flags are
            // refreshed on the timer and not only on selection.
            if (timer.Logic())
            {
                Update();
            }

            // Enable flags in button order: Replenish only when an item is selected and materials
            // are short; Compose only when money and materials both suffice and the window is
            // enabled; Close whenever the window is enabled.
            string btn = OnGUI_Bottom(btns, 
                new bool[]{selectedEquip != null && !materialEnough, selectedEquip != null && moneyEnough && materialEnough && enabled, enabled },
                new GUIStyle[]{GUIStyles.button2, GUIStyles.button, GUIStyles.button });
            switch (btn)
            {
                case BTN_REPLENISH:
                    if (selectedEquip != null)
                    {
                        int point = 0;
                        List<string> pars = new List<string>();
                        // For each required item, the owned count is the sum of Count over every
                        // owned stack with that ResID; e.g. need 3 with stacks of 1 and 1 gives a
                        // shortfall c of 1.
                        foreach (var i in selectedEquip.Rel.Items)
                        {
                            var item = i;
                            int count=0;
                            foreach (var j in GameData.gameData.userData.Equips.Values.Where(x=>x.ResID==item.ID))
                            {
                                count += j.Count;
                            }
                            if (count < item.Count)
                            {
                                int c=item.Count - count;
                                // The price adds shortfall times the item's PointSell; if that
                                // lookup throws, the item adds nothing to point but is still
                                // listed in pars.
                                try
                                {
                                    point += c * GameData.gameData.envData.EquipRes[item.ID].PointSell;
                                }
                                catch (System.Exception)
                                {                           
                                }
                                
                                // Each entry is "ID,count" and entries are joined with '|', e.g.
                                // "7,2|9,1", which is passed to ConsumeUI as its single extra
                                // argument.
                                pars.Add(item.ID + "," + c);
                            }
                        }

                        Data.Classes.PointFuncData.FuncIDs id = Data.Classes.PointFuncData.FuncIDs.Equip_Replenish;
                        var dic = new Dictionary<string, string>();
                        // ConsumeUI applies these replacements before its own {point}
                        // substitution, so this total is the price the text shows.
                        dic.Add("{point}", point.ToString());
                        new ConsumeUI(id,dic,null, string.Join("|",pars.ToArray() ) ).AddToPopup();
                    }
                    break;

                case BTN_COMPOSE:
                    {
                        string serialNo = null;
                        GameEventHandler handler = null;
                        // Removes itself on the first command reply of any serial number, and
                        // shows success only when that reply matches serialNo and has code "0".
                        handler = delegate(GameEventArgs args)
                        {
                            GameData.gameData.OnSendCmdReturn -= handler;
                            if (args.serialNo == serialNo && args.code=="0")
                            {
                                MessageBox.Show("Compose Successful!", null, null, "OK");
                            }
                        };

                        // serialNo is captured by the closure, so the handler compares against the
                        // value SendCmd returns here.
                        GameData.gameData.OnSendCmdReturn += handler;
                        serialNo = GameData.gameData.SendCmd(GameCmd.My_EquipMake, true, selectedEquip.ResID);
                    }
                    break;

                case BTN_CLOSE:
                    Close();
                    break;
            }
        }

        private void OnGUI_Materials(bool enabled,Rect r)
        {           
            GUI2X.BeginGroup(r, frameStyle);
            if (selectedEquip != null)
            {
                // Item rows are 32 high with 4 between them, inset 8 from the frame.
                Rect r2 = new Rect(8, 8, r.width - 16, 32);
                if (selectedEquip.Rel != null)
                {
                    foreach (var i in selectedEquip.Rel.Items)
                    {
                        OnGUI_Material(enabled, r2, i);
                        r2.y = r2.yMax + 4;
                    }

                    r2.height = 12;
                    // textStyleL is shared with other labels, so its colour is set before every
                    // use; red marks gold below the Rel's Money.
                    textStyleL.normal.textColor = GameData.gameData.userData.Money < selectedEquip.Rel.Money ? Color.red : Color.white;
                    GUI2X.Label(r2, "Gold: " + selectedEquip.Rel.Money, textStyleL);
                }

                // The equipment description fills the height left below the last row, minus an 8
                // margin.
                r2.y += r2.height + 4;
                r2.height = r.height - r2.y - 8;
                equipLabel.OnGUI(r2,selectedEquip,new RectOffset(), null, enabled);
            }
            GUI2X.EndGroup();
        }

        private void OnGUI_Material(bool enabled,Rect r, IDCountData relItem)
        {
            GUI2X.BeginGroup(r);
            var equip = GameData.gameData.envData.EquipRes[relItem.ID];
            // Draws the required resource's icon and quality-coloured name, then owned over
            // required counts below them.
            equipIcon.OnGUI(new Rect(0, 0, 32, 32), equip.ResID, equip.Quality);
            QualityLabel.OnGUI(new Rect(40, 0, r.width - 44, 22), equip.EquipName, equip.Quality, textStyleL);
            
            // Counted the same way as in Update; the count label turns red while it is below
            // relItem.Count, e.g. "1/3".
            int count = 0;
            foreach (var i in GameData.gameData.userData.Equips.Values.Where(x => x.ResID == relItem.ID))
            {
                count += i.Count;
            }

            if (count < relItem.Count)
            {
                textStyleL.normal.textColor = 
                Color.red;
            }
            else
            {
                textStyleL.normal.textColor = UnityEngine.Color.white;
            }

            GUI2X.Label(new Rect(40, 22, r.width - 44, 10), count + "/"+relItem.Count, textStyleL);
            GUI2X.EndGroup();
        }

        private void OnGUI_List(bool enabled,Rect r)
        {
            list.OnGUI<EquipData>(enabled, r,equips, OnGUI_ListItem, blankStyle);
        }

        private void OnGUI_ListItem(bool enabled, Rect clip, Rect r, EquipData data)
        {
            GUI2X.BeginGroup(r);
            GUI.enabled = enabled;
            // Clicking the current selection changes nothing; a new selection runs Update at once,
            // so the buttons reflect it without waiting for the timer.
            if (SoundToggle.OnGUI(new Rect(0, 0, r.width, r.height), data == selectedEquip, string.Empty,listItemStyle))
            {
                if (selectedEquip != data)
                {
                    selectedEquip = data;
                    Update();
                }
            }
            // Reset so the icon and name draw undimmed even when the list is disabled.
            GUI.enabled = true;
            equipIcon.OnGUI(new Rect(4, 4, 32, 32), data.ResID, data.Quality);
            QualityLabel.OnGUI(new Rect(40, 4, r.width - 44, 32), data.EquipName, data.Quality, textStyleL);
            
            GUI2X.EndGroup();
        }

        /// <summary>
        /// Leaves both flags unchanged when nothing is selected, and a selection without Rel sets
        /// materialEnough false and keeps the old moneyEnough. Otherwise materials pass only if
        /// every item is fully owned, stopping at the first shortfall.
        /// </summary>
        public void Update()
        {
            if (selectedEquip != null)
            {
                if (selectedEquip.Rel == null)
                {
                    materialEnough = false;
                }
                else
                {
                    materialEnough = true;
                    foreach (var i in selectedEquip.Rel.Items)
                    {
                        var item = i;       
                        int count = 0;
                        foreach (var j in GameData.gameData.userData.Equips.Values.Where(x => x.ResID == item.ID))
                        {
                            count += j.Count;
                        }
                        if (count < item.Count)
                        {
                            materialEnough = false;
                            break;
                        }
                    }

                    // Money exactly equal to the cost counts as enough.
                    moneyEnough = GameData.gameData.userData.Money >= selectedEquip.Rel.Money;
                }
            }
        }

    }
}
