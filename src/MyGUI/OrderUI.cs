/*
 * Shows a ranking window with four leaderboards (fame, hero, guild and arena), each with its own
 * page state and row list. Choosing a tab points curOrderDatas at that tab's holder and sends a
 * server command. The reply handler whose serial number matches clears and refills the rows,
 * stores the page numbers and resets the shared list's scroll. Each frame OnWindow draws the tab
 * column, the title banner with its rows and a pager, a separator line and the close button. Pager
 * presses change NowPage locally, and a second timer sends the query once the buttons are
 * released. Three static helpers at the end tint a button, label or toggle by a quality index.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Core;
using Data;
using Data.Classes;

namespace MyGUI
{

    /// <summary>
    /// Window covering Game.screenWidth by Game.screenHeight, titled "Rank"; all four tabs share
    /// one VList and one pair of pager timers.
    /// </summary>
    public class OrderUI : WindowUIEx
    {
        /// <summary>
        /// Arena is offered as a tab only when envData.Params.OpenArena is set, and it has no
        /// pager.
        /// </summary>
        public enum Tab
        {
            Reputation,
            Hero,
            Guild,
            Arena,
        }

        /// <summary>
        /// Defaults to Reputation, the first enum value, so ChangeTab(Reputation) would return
        /// early; the constructor passes forceUpdate true to get past that check.
        /// </summary>
        Tab selectedTab;

        /// <summary>
        /// Each tab keeps its own holder, so NowPage survives tab switches and returning to a tab
        /// queries the page it was left on. Arena reuses HeroOrderDatas because its rows are
        /// HeroOrderData.
        /// </summary>
        RoleOrderDatas repOrderDatas = new RoleOrderDatas();
        HeroOrderDatas heroOrderDatas = new HeroOrderDatas();
        GuildOrderDatas guildOrderDatas = new GuildOrderDatas();
        HeroOrderDatas arenaOrderDatas = new HeroOrderDatas();

        /// <summary>
        /// Points at the holder for selectedTab; OnGUI_Order casts it to the concrete type chosen
        /// by selectedTab, so ChangeTab must set both together or the cast yields null.
        /// </summary>
        OrderDatas curOrderDatas;

        GUIStyle textStyle;
        GUIStyle textStyleTiny;
        GUIStyle vsBarStyle;

        /// <summary>
        /// Each widths array is filled on the first draw of its title and read by its row drawer.
        /// OnGUI_Order draws the title before the rows, so it is set before any row uses it.
        /// Titles, widths and each row's names array must have the same length.
        /// </summary>
        float[] repColWidths;
        string[] repTitles = new string[] { "Rank", "Name", "Race", "Level", "Guild", "Fame" };
        float[] heroColWidths;
        string[] heroTitles = new string[] { "Rank", "Name", "Race", "Lv", "Atk", "Def", "Total", "Player" };
        float[] guildColWidths;
        string[] guildTitles = new string[] { "Rank", "Name", "Race", "Master", "Member", "Strength" };
        float[] arenaColWidths;
        string[] arenaTitles = new string[] { "Rank", "Name", "Race", "Lv", "Player" };

        /// <summary>
        /// Page state and reply filter common to all tabs. MaxPage and NowPage start at 0, so the
        /// first query sends Mathf.Max(1, 0) = 1; lastSerialNo lets a handler pick its own reply
        /// out of the shared OnSendCmdReturn event.
        /// </summary>
        abstract class OrderDatas : IEnumerable
        {
            public int MaxPage;
            public int NowPage;
            public string lastSerialNo;

            public abstract int Count { get; }

            public abstract IEnumerator GetEnumerator();
        }

        /// <summary>
        /// Holder for the fame tab; Count and the enumerator forward to datas.
        /// </summary>
        class RoleOrderDatas : OrderDatas
        {
            public List<RoleOrderData> datas = new List<RoleOrderData>();

            public override int Count
            {
                get { return datas.Count; }
            }

            public override IEnumerator GetEnumerator()
            {
                return datas.GetEnumerator();
            }
        }

        /// <summary>
        /// Holder for hero rows, used by both the Hero and Arena tabs.
        /// </summary>
        class HeroOrderDatas : OrderDatas
        {
            public List<HeroOrderData> datas = new List<HeroOrderData>();

            public override int Count
            {
                get { return datas.Count; }
            }

            public override IEnumerator GetEnumerator()
            {
                return datas.GetEnumerator();
            }
        }

        /// <summary>
        /// Holder for guild rows; Count and the enumerator forward to datas.
        /// </summary>
        class GuildOrderDatas : OrderDatas
        {
            public List<GuildOrderData> datas = new List<GuildOrderData>();

            public override int Count
            {
                get { return datas.Count; }
            }

            public override IEnumerator GetEnumerator()
            {
                return datas.GetEnumerator();
            }
        }

        /// <summary>
        /// One list serves every tab, which is why ChangeTab and each reply handler set its oy
        /// scroll offset back to 0.
        /// </summary>
        VList list = new VList(26, 1);

        #region contruct

        /// <summary>
        /// Opens on the fame tab.
        /// </summary>
        public OrderUI()
            : this(Tab.Reputation)
        {

        }

        /// <summary>
        /// Styles are built before ChangeTab so the first query starts with everything set up;
        /// forceUpdate is needed because selectedTab already equals the default tab.
        /// </summary>
        public OrderUI(Tab initTab)
            : base(
            new Rect(0, 0, Game.screenWidth, Game.screenHeight),
            "Rank")
        {
            this.mono = true;

            vsBarStyle = new GUIStyle();
            vsBarStyle.normal.background = Resources.Load("gui/scrollBar/vThumb") as Texture2D;
            vsBarStyle.border = new RectOffset(0, 0, 4, 4);

            // textStyle (centered) draws the title banners and the page label; textStyleTiny, a
            // copy with the small font, draws every row cell.
            textStyle = new GUIStyle(GUIStyles.textFieldWhite);
            textStyle.alignment = TextAnchor.MiddleCenter;
            textStyleTiny = new GUIStyle(textStyle);
            textStyleTiny.font = GUIStyles.smallFont;

			ChangeTab(initTab, true);
        }

        #endregion


        //! ---OnGUI---

        Core.Timer timer = new Core.Timer(200, 1);
        /// <summary>
        /// repeatTimer paces repeated page steps while a pager button is held. timer is started
        /// after stepping stops and, when its Logic() fires, OnGUI_Order stops repeatTimer and
        /// queries the page reached. Only then is a request sent, so holding a button sends no
        /// request per step.
        /// </summary>
        Core.Timer repeatTimer = new Core.Timer(50, 500, -1);

        /// <summary>
        /// Vertical layout: the tab and order areas take client.height - 38, then a 4 gap, a 4-high
        /// line, a 4 gap and the 26-high button row. Example: line at client.height - 34, buttons
        /// from client.height - 26 to the bottom.
        /// </summary>
        protected override void OnWindow(bool enabled)
        {
            base.OnWindow(enabled);

            Rect r = new Rect(0, 0, 80, client.height - 38);
            OnGUI_Tabs(enabled, r);

            // The order area starts 4 right of the 80-wide tab column and takes the rest of the
            // width.
            r.x = r.xMax + 4;
            r.width = client.width - r.x;
            OnGUI_Order(enabled, r);

            r.x = 0;
            r.y = r.yMax + 4;
            r.height = 4;
            r.width = client.width;
            GUI2X.Box(r, string.Empty, lineStyle);

            r.y = r.yMax + 4;
            r.height = 26;
            r.width = client.width;
            r.x = 0;
            OnGUI_Btns(enabled, r);
        }

        /// <summary>
        /// Clicking the tab already shown does nothing unless forceUpdate is set. Otherwise it
        /// resets the scroll, swaps curOrderDatas and sends that tab's query for its stored
        /// NowPage.
        /// </summary>
        void ChangeTab(Tab tab, bool forceUpdate = false)
        {
            if (this.selectedTab == tab && forceUpdate == false)
            {
                return;
            }

            list.oy = 0;

            selectedTab = tab;
            switch (this.selectedTab)
            {
                case Tab.Reputation:
                    curOrderDatas = repOrderDatas;
                    QueryRole();
                    break;
                case Tab.Hero:
                    curOrderDatas = heroOrderDatas;
                    QueryHero();
                    break;
                case Tab.Guild:
                    curOrderDatas = guildOrderDatas;
                    QueryGuild();
                    break;
                case OrderUI.Tab.Arena:
                    curOrderDatas = arenaOrderDatas;
                    QueryArena();
                    break;
            }
        }

        /* 名声榜 */
        void QueryRole()
        {
            // The handler is added per query and removes itself only when a reply with the
            // matching serial arrives.
            GameData.gameData.OnSendCmdReturn += OnServer_OrderRoleResult;

            // SendCmd's return value is kept as the serial that OnServer_OrderRoleResult compares;
            // the page sent is at least 1 even before any reply has set NowPage.
            repOrderDatas.lastSerialNo = GameData.gameData.SendCmd(GameCmd.Server_OrderRole, false, new object[]{
            "Rep",
            string.Empty,
            Mathf.Max(1, repOrderDatas.NowPage),
        });
        }

        /// <summary>
        /// Ignores replies to other commands on the shared event. Once its own reply arrives it
        /// unsubscribes even if the code is not "0", in which case the old rows and pages stay as
        /// they were. On success it replaces the rows, pages and scroll position.
        /// </summary>
        void OnServer_OrderRoleResult(GameEventArgs e)
        {
            if (e.serialNo != repOrderDatas.lastSerialNo)
            {
                return;
            }
            GameData.gameData.OnSendCmdReturn -= OnServer_OrderRoleResult;

            if (e.code != "0")
            {
                return;
            }

            var node = e.data.ElementOrDefault("RoleOrder");

            // Both page values are clamped to at least 1; for example a reply with MaxPage 0
            // stores 1, so the pager shows 1/1 and ">" stays disabled.
            repOrderDatas.MaxPage = Mathf.Max(1, node.ElementOrDefault("MaxPage").Int32Value());
            repOrderDatas.NowPage = Mathf.Max(1, node.ElementOrDefault("NowPage").Int32Value());
            repOrderDatas.datas.Clear();
            // Clear then AddRange replaces the page's rows instead of appending to those of the
            // previous page.
            repOrderDatas.datas.AddRange(DataUtil.PareseArrayNode<RoleOrderData>(node, "row"));

            list.oy = 0f;
        }

        /* 侠客榜 */
        void QueryHero()
        {
            // Same subscribe, send and serial-match pattern as QueryRole, with the page as the
            // second argument.
            GameData.gameData.OnSendCmdReturn += OnServer_OrderHeroResult;

            heroOrderDatas.lastSerialNo = GameData.gameData.SendCmd(GameCmd.Server_OrderHero, false, new object[]{
            "Pro",
            Mathf.Max(1, heroOrderDatas.NowPage),
            string.Empty,
            0,
        });
        }

        /// <summary>
        /// Mirrors OnServer_OrderRoleResult for the "HeroOrder" node and HeroOrderData rows.
        /// </summary>
        void OnServer_OrderHeroResult(GameEventArgs e)
        {
            if (e.serialNo != heroOrderDatas.lastSerialNo)
            {
                return;
            }
            GameData.gameData.OnSendCmdReturn -= OnServer_OrderHeroResult;

            if (e.code != "0")
            {
                return;
            }

            var node = e.data.ElementOrDefault("HeroOrder");

            heroOrderDatas.MaxPage = Mathf.Max(1, node.ElementOrDefault("MaxPage").Int32Value());
            heroOrderDatas.NowPage = Mathf.Max(1, node.ElementOrDefault("NowPage").Int32Value());
            heroOrderDatas.datas.Clear();
            heroOrderDatas.datas.AddRange(DataUtil.PareseArrayNode<HeroOrderData>(node, "row"));

            list.oy = 0f;
        }

        /* 帮会榜 */
        void QueryGuild()
        {
            // Guild ranking uses the Guild_List command with the page as its first argument.
            GameData.gameData.OnSendCmdReturn += OnGuild_ListResult;

            guildOrderDatas.lastSerialNo = GameData.gameData.SendCmd(GameCmd.Guild_List, false, new object[]{
            Mathf.Max(1, guildOrderDatas.NowPage),
            string.Empty,
            0,
        });
        }

        /// <summary>
        /// Mirrors the other handlers for the "Guilds" node; a failed code leaves the previous
        /// guild rows in place.
        /// </summary>
        void OnGuild_ListResult(GameEventArgs e)
        {
            if (e.serialNo != guildOrderDatas.lastSerialNo)
            {
                return;
            }
            GameData.gameData.OnSendCmdReturn -= OnGuild_ListResult;

            if (e.code != "0")
            {
                return;
            }

            var node = e.data.ElementOrDefault("Guilds");

            guildOrderDatas.MaxPage = Mathf.Max(1, node.ElementOrDefault("MaxPage").Int32Value());
            guildOrderDatas.NowPage = Mathf.Max(1, node.ElementOrDefault("NowPage").Int32Value());
            guildOrderDatas.datas.Clear();
            guildOrderDatas.datas.AddRange(DataUtil.PareseArrayNode<GuildOrderData>(node, "row"));

            list.oy = 0;
        }

        /* 竞技场 */
        void QueryArena()
        {
            // Arena sends no page arguments.
            GameData.gameData.OnSendCmdReturn += OnServer_OrderArenaResult;

            arenaOrderDatas.lastSerialNo = GameData.gameData.SendCmd(GameCmd.Server_OrderArena, false);
        }

        /// <summary>
        /// Stores only rows; MaxPage and NowPage are left untouched because the Arena tab draws no
        /// pager.
        /// </summary>
        void OnServer_OrderArenaResult(GameEventArgs e)
        {
            if (e.serialNo != arenaOrderDatas.lastSerialNo)
            {
                return;
            }
            GameData.gameData.OnSendCmdReturn -= OnServer_OrderArenaResult;

            if (e.code != "0")
            {
                return;
            }

            var node = e.data.ElementOrDefault("ArenaOrder");

            arenaOrderDatas.datas.Clear();
            arenaOrderDatas.datas.AddRange(DataUtil.PareseArrayNode<HeroOrderData>(node, "row"));

            list.oy = 0f;
        }

        /// <summary>
        /// Toggles are 26 high and stacked with 4 gaps. ChangeTab's early return means a true
        /// result for the tab already shown does not resend its query.
        /// </summary>
        void OnGUI_Tabs(bool enabled, Rect r)
        {
            GUI2X.BeginGroup(r);

            GUI.enabled = enabled;
            Rect r2 = new Rect(0, 0, r.width, 26);

            // 名声榜
            if (SoundToggle.OnGUI(r2, selectedTab == Tab.Reputation, "Fame", GUIStyles.button))
            {
                ChangeTab(Tab.Reputation);
            }

            // 侠客榜
            r2.y = r2.yMax + 4;
            if (SoundToggle.OnGUI(r2, selectedTab == Tab.Hero, "Hero", GUIStyles.button))
            {
                ChangeTab(Tab.Hero);
            }

            // 帮会榜
            r2.y = r2.yMax + 4;
            if (SoundToggle.OnGUI(r2, selectedTab == Tab.Guild, "Guild", GUIStyles.button))
            {
                ChangeTab(Tab.Guild);
            }

            // 竞技场
            if (GameData.gameData.envData.Params.OpenArena)
            {
                r2.y = r2.yMax + 4;
                if (SoundToggle.OnGUI(r2, selectedTab == Tab.Arena, "Arena", GUIStyles.button))
                {
                    ChangeTab(Tab.Arena);
                }
            }

            // Re-enabled before the filler box so it is drawn normally; the box runs from below
            // the last toggle down to client.height.
            GUI.enabled = true;
            r2.y = r2.yMax + 4;
            r2.height = client.height - r2.y;
            GUI2X.Box(r2, string.Empty, blankStyle);

            GUI2X.EndGroup();
        }

        /// <summary>
        /// Draws a 26-high title banner, then the rows, then a 26-high pager for every tab but
        /// Arena. Once timer fires, it sends the query for the page reached with the pager.
        /// </summary>
        void OnGUI_Order(bool enabled, Rect r)
        {
            GUI2X.BeginGroup(r);

            Rect r2 = new Rect(0, 0, r.width, 26);
            GUI2X.BeginGroup(r2, bannerStyle);
            switch (this.selectedTab)
            {
                case Tab.Reputation:
                    OnGUI_Order_Rep_Title(new Rect(0, 0, r2.width, r2.height));
                    break;
                case Tab.Hero:
                    OnGUI_Order_Hero_Title(new Rect(0, 0, r2.width, r2.height));
                    break;
                case Tab.Guild:
                    OnGUI_Order_Guild_Title(new Rect(0, 0, r2.width, r2.height));
                    break;
                case Tab.Arena:
                    OnGUI_Order_Arena_Title(new Rect(0, 0, r2.width, r2.height));
                    break;
            }
            GUI2X.EndGroup();

            // 1-unit gap between the banner and the list.
            r2.y = r2.yMax + 1f;

            if (this.selectedTab == Tab.Arena)
            {
                // Arena has no pager, so its list runs to the bottom of the area.
                r2.height = r.height - r2.y;
                list.OnGUI(enabled, r2,
                    (curOrderDatas as HeroOrderDatas).datas,
                    OnGUI_Order_Arena_Row, this.blankStyle);
            }
            else
            {
                // Space is reserved for a 1 gap and the 26-high pager. Example: for r.height 500
                // the list runs from 27 to 473 and the pager from 474 to 500.
                r2.height = r.height - r2.y - 26 - 1f;
                switch (this.selectedTab)
                {
                    case Tab.Reputation:
                        list.OnGUI(enabled, r2,
                            (curOrderDatas as RoleOrderDatas).datas,
                            OnGUI_Order_Rep_Row, this.blankStyle);
                        break;
                    case Tab.Hero:
                        list.OnGUI(enabled, r2,
                            (curOrderDatas as HeroOrderDatas).datas,
                            OnGUI_Order_Hero_Row, this.blankStyle);
                        break;
                    case Tab.Guild:
                        list.OnGUI(enabled, r2,
                            (curOrderDatas as GuildOrderDatas).datas,
                            OnGUI_Order_Guild_Row, this.blankStyle);
                        break;
                }

                r2.y = r2.yMax + 1f;
                r2.height = 26f;
                GUI2X.BeginGroup(r2, bannerStyle);

                // Stays true unless a pager button reports held this frame; that result decides
                // whether the query timer may start.
                bool noPageButtonHeld = true;

                // A 20x20 button 4 in from the right edge, centered vertically: (26 - 20) / 2 = 3.
                Rect r3 = new Rect(r2.width - 20 - 4, (r2.height - 20f) / 2, 20, 20);

                // ">" is enabled only while another page exists after NowPage.
                GUI.enabled = enabled && curOrderDatas.NowPage < curOrderDatas.MaxPage;
                if (GUI2X.RepeatButton(r3, ">", GUIStyles.button))
                {
                    // A held button is enabled here, so noPageButtonHeld becomes false and the
                    // pending query keeps waiting while the user is still stepping.
                    noPageButtonHeld = !GUI.enabled;

                    // The first frame of a press steps at once because repeatTimer is not running
                    // yet; after that a step happens only when repeatTimer.Logic() returns true
                    // while the button is held.
                    if (repeatTimer.started == false || repeatTimer.Logic())
                    {
                        if (curOrderDatas.NowPage < curOrderDatas.MaxPage)
                        {
                            curOrderDatas.NowPage += 1;
                            if (curOrderDatas.NowPage > curOrderDatas.MaxPage)
                            {
                                curOrderDatas.NowPage = curOrderDatas.MaxPage;
                            }

                            // repeatTimer is started only by an actual step, so pressing at the
                            // last page starts no timer and sends no query.
                            if (repeatTimer.started == false)
                            {
                                repeatTimer.Reset();
                                repeatTimer.Start();
                            }
                        }
                    }
                }

                // "<" sits 120 left of ">"; the page label fills the 100 between them, from r3.x +
                // 20 to the left edge of ">".
                r3.x -= 120;
                // "<" is enabled only above page 1; its stepping mirrors ">" and uses the same
                // repeatTimer.
                GUI.enabled = enabled && curOrderDatas.NowPage > 1;
                if (GUI2X.RepeatButton(r3, "<", GUIStyles.button))
                {
                    noPageButtonHeld = !GUI.enabled;

                    if (repeatTimer.started == false || repeatTimer.Logic())
                    {
                        if (curOrderDatas.NowPage > 1)
                        {
                            curOrderDatas.NowPage -= 1;
                            if (curOrderDatas.NowPage < 1)
                            {
                                curOrderDatas.NowPage = 1;
                            }

                            if (repeatTimer.started == false)
                            {
                                repeatTimer.Reset();
                                repeatTimer.Start();
                            }
                        }
                    }
                }

                // When no button is held and stepping has happened (repeatTimer running), the
                // query timer is started once. While a button is held it is reset on every frame,
                // so the query waits until release.
                if (noPageButtonHeld)
                {
                    if (timer.started == false && repeatTimer.started)
                    {
                        timer.Reset();
                        timer.Start();
                    }
                }
                else
                {
                    timer.Reset();
                }

                GUI.enabled = true;

                r3.x += 20;
                r3.width = 100;
                // Shows at least 1/1, so the 0/0 state before the first reply reads 1/1.
                GUI2X.Label(r3,
                    Mathf.Max(1, curOrderDatas.NowPage) + "/" + Mathf.Max(1, curOrderDatas.MaxPage),
                    textStyle);

                GUI2X.EndGroup();
            }

            GUI2X.EndGroup();

            // Runs after the groups close. Stopping repeatTimer lets the next press step
            // immediately and keeps the timer from starting again until a new step. Arena is not
            // in the switch because it never starts these timers.
            if (timer.Logic())
            {
                repeatTimer.Stop();
                switch (this.selectedTab)
                {
                    case Tab.Reputation:
                        QueryRole();
                        break;
                    case Tab.Hero:
                        QueryHero();
                        break;
                    case Tab.Guild:
                        QueryGuild();
                        break;
                }
            }
        }

        /// <summary>
        /// Column 1 (name) gets the banner width minus every other column. Example: width 600 gives
        /// 600 - (35 + 40 + 40 + 70 + 70) = 345. The result is cached, so a later change of width
        /// keeps the first result.
        /// </summary>
        void OnGUI_Order_Rep_Title(Rect r)
        {
            if (repColWidths == null)
            {
                repColWidths = new float[] {
                35,
                r.width,//name
                40,
                40,
                70,
                70,
            };

                // The loop skips index 1 so the name column subtracts only the fixed columns and
                // never its own width.
                for (var i = repColWidths.Length - 1; i >= 0; --i)
                {
                    if (i == 1)
                    {
                        continue;
                    }
                    repColWidths[1] -= repColWidths[i];
                }
            }

            Rect r2 = new Rect(0, 0, repColWidths[1], r.height);
            // Cells are laid left to right, each starting where the previous one ended.
            for (var i = 0; i != repColWidths.Length; ++i)
            {
                r2.width = repColWidths[i];
                GUI2X.Label(r2, repTitles[i], textStyle);
                r2.x += r2.width;
            }
        }

        /// <summary>
        /// Draws one fame row in the same column order as repTitles, tinting the name cell by
        /// Quality. A click opens that role's info popup.
        /// </summary>
        void OnGUI_Order_Rep_Row(bool enabled, Rect clip, 
            Rect r, RoleOrderData roleOrderData)
        {
            GUI2X.BeginGroup(r, frameStyle);

            GUI.enabled = enabled;
            string[] names = new string[]{
            roleOrderData.OrderRep.ToString(),
            roleOrderData.RoleName,
            roleOrderData.Class.ClassToName(),
            roleOrderData.Level.ToString(),
            roleOrderData.GuildName,
            roleOrderData.Rep.ToString(),
        };

            Rect r2 = new Rect(0, 0, repColWidths[0], r.height);
            for (var i = 0; i != repColWidths.Length; ++i)
            {
                r2.width = repColWidths[i];
                if (i == 1)
                {
                    QualityLabel.OnGUI(r2, names[i], roleOrderData.Quality, textStyleTiny);
                }
                else
                {
                    GUI2X.Label(r2, names[i], textStyleTiny);
                }
                r2.x += r2.width;
            }

            if (enabled && GUITouch.IsClick)
            {
                // The row is cut to the list's visible clip, shifted into row-local coordinates
                // and bounded by the row. A touch on the part of the row scrolled out of view
                // therefore opens nothing.
                if (r.Intersect(clip).Offset(new Vector2(-r.x, -r.y)).Intersect(new Rect(0, 0, r.width, r.height))
                    .Contains(GUI2X.ScreenToGUIPoint(GUITouch.position)))
                {
                    Game.sfxSource.PlayOneShot(Sound.Button);
                    Game.game.popupManager.AddPopup(new InfoRoleUI(
                        roleOrderData.RoleID));
                }
            }
            // Restored so controls drawn after the row are not left disabled.
            GUI.enabled = true;

            GUI2X.EndGroup();
        }

        /// <summary>
        /// Same width scheme as the fame title: the name gets width minus 35 + 40 + 32 × 4 + 60 =
        /// 263.
        /// </summary>
        void OnGUI_Order_Hero_Title(Rect r)
        {
            if (heroColWidths == null)
            {
                heroColWidths = new float[] {
                35,
                r.width,//name
                40,
                32,
                32,
                32,
                32,
                60,
            };

                for (var i = heroColWidths.Length - 1; i >= 0; --i)
                {
                    if (i == 1)
                    {
                        continue;
                    }
                    heroColWidths[1] -= heroColWidths[i];
                }
            }

            Rect r2 = new Rect(0, 0, heroColWidths[1], r.height);
            for (var i = 0; i != heroColWidths.Length; ++i)
            {
                r2.width = heroColWidths[i];
                GUI2X.Label(r2, heroTitles[i], textStyle);
                r2.x += r2.width;
            }
        }

        /// <summary>
        /// Draws one hero row in heroTitles order with a quality-tinted name; a click opens that
        /// hero's info popup by HeroID.
        /// </summary>
        void OnGUI_Order_Hero_Row(bool enabled, Rect clip, Rect r, HeroOrderData heroOrderData)
        {
            GUI2X.BeginGroup(r, frameStyle);

            GUI.enabled = enabled;
            string[] names = new string[]{
            heroOrderData.OrderLevel.ToString(),
            heroOrderData.HeroName,
            heroOrderData.Class.ClassToName(),
            heroOrderData.Level.ToString(),      
            heroOrderData.Attack.ToString(),               
            heroOrderData.Armor.ToString(),                
            heroOrderData.Total.ToString(),
            heroOrderData.RoleName,
        };

            Rect r2 = new Rect(0, 0, heroColWidths[0], r.height);
            for (var i = 0; i != heroColWidths.Length; ++i)
            {
                r2.width = heroColWidths[i];
                if (i == 1)
                {
                    QualityLabel.OnGUI(r2, names[i], heroOrderData.Quality, textStyleTiny);
                }
                else
                {
                    GUI2X.Label(r2, names[i], textStyleTiny);
                }
                r2.x += r2.width;
            }

            if (enabled && GUITouch.IsClick)
            {
                if (r.Intersect(clip).Offset(new Vector2(-r.x, -r.y)).Intersect(new Rect(0, 0, r.width, r.height))
                    .Contains(GUI2X.ScreenToGUIPoint(GUITouch.position)))
                {
                    Game.sfxSource.PlayOneShot(Sound.Button);
                    Game.game.popupManager.AddPopup(new InfoHeroUI(
                        heroOrderData.HeroID));
                }
            }
            GUI.enabled = true;

            GUI2X.EndGroup();
        }

        /// <summary>
        /// The name column gets width minus 35 + 40 + 70 + 50 + 70 = 265.
        /// </summary>
        void OnGUI_Order_Guild_Title(Rect r)
        {
            if (guildColWidths == null)
            {
                guildColWidths = new float[] {
                35,
                r.width,//name
                40,
                70,
                50,
                70,
            };

                for (var i = guildColWidths.Length - 1; i >= 0; --i)
                {
                    if (i == 1)
                    {
                        continue;
                    }
                    guildColWidths[1] -= guildColWidths[i];
                }
            }

            Rect r2 = new Rect(0, 0, guildColWidths[1], r.height);
            for (var i = 0; i != guildColWidths.Length; ++i)
            {
                r2.width = guildColWidths[i];
                GUI2X.Label(r2, guildTitles[i], textStyle);
                r2.x += r2.width;
            }
        }

        /// <summary>
        /// Draws one guild row; unlike the other rows, the name is not tinted and a click opens the
        /// guild popup by GuildID.
        /// </summary>
        void OnGUI_Order_Guild_Row(bool enabled, Rect clip, Rect r, GuildOrderData guildOrderData)
        {
            GUI2X.BeginGroup(r, frameStyle);

            GUI.enabled = enabled;
            // The member cell caps the current count at the maximum; for example NowCount 32 with
            // MaxCount 30 shows "30/30".
            string[] names = new string[]{
            guildOrderData.Order.ToString(),
            guildOrderData.GuildName,
            guildOrderData.Class.ClassToName(),
            guildOrderData.Master,
            Mathf.Min(guildOrderData.NowCount, guildOrderData.MaxCount) + "/" + guildOrderData.MaxCount,
            guildOrderData.Exp.ToString(),
        };

            Rect r2 = new Rect(0, 0, guildColWidths[0], r.height);
            for (var i = 0; i != guildColWidths.Length; ++i)
            {
                r2.width = guildColWidths[i];
                GUI2X.Label(r2, names[i], textStyleTiny);
                r2.x += r2.width;
            }

            if (enabled && GUITouch.IsClick)
            {
                if (r.Intersect(clip).Offset(new Vector2(-r.x, -r.y)).Intersect(new Rect(0, 0, r.width, r.height))
                    .Contains(GUI2X.ScreenToGUIPoint(GUITouch.position)))
                {
                    Game.sfxSource.PlayOneShot(Sound.Button);
                    Game.game.popupManager.AddPopup(new InfoGuildUI(
                        guildOrderData.GuildID));
                }
            }
            GUI.enabled = true;

            GUI2X.EndGroup();
        }

        /// <summary>
        /// The name column gets width minus 35 + 60 + 40 + 100 = 235.
        /// </summary>
        void OnGUI_Order_Arena_Title(Rect r)
        {
            if (arenaColWidths == null)
            {
                arenaColWidths = new float[] {
                35,
                r.width,//name
                60,
                40,
                100,
            };

                for (var i = arenaColWidths.Length - 1; i >= 0; --i)
                {
                    if (i == 1)
                    {
                        continue;
                    }
                    arenaColWidths[1] -= arenaColWidths[i];
                }
            }

            Rect r2 = new Rect(0, 0, arenaColWidths[1], r.height);
            for (var i = 0; i != arenaColWidths.Length; ++i)
            {
                r2.width = arenaColWidths[i];
                GUI2X.Label(r2, arenaTitles[i], textStyle);
                r2.x += r2.width;
            }
        }

        /// <summary>
        /// Draws one arena row from HeroOrderData with five columns; the attack, armor and total
        /// values are left out.
        /// </summary>
        void OnGUI_Order_Arena_Row(bool enabled, Rect clip, Rect r, HeroOrderData heroOrderData)
        {
            GUI2X.BeginGroup(r, frameStyle);

            GUI.enabled = enabled;
            string[] names = new string[]{
            heroOrderData.OrderLevel.ToString(),
            heroOrderData.HeroName,
            heroOrderData.Class.ClassToName(),
            heroOrderData.Level.ToString(),      
            heroOrderData.RoleName,
        };

            Rect r2 = new Rect(0, 0, arenaColWidths[0], r.height);
            for (var i = 0; i != arenaColWidths.Length; ++i)
            {
                r2.width = arenaColWidths[i];
                if (i == 1)
                {
                    QualityLabel.OnGUI(r2, names[i], heroOrderData.Quality, textStyleTiny);
                }
                else
                {
                    GUI2X.Label(r2, names[i], textStyleTiny);
                }
                r2.x += r2.width;
            }

            if (enabled && GUITouch.IsClick)
            {
                // Same clip-then-contains hit test as the other rows, so only the visible part of
                // the row responds.
                if (r.Intersect(clip).Offset(new Vector2(-r.x, -r.y)).Intersect(new Rect(0, 0, r.width, r.height))
                    .Contains(GUI2X.ScreenToGUIPoint(GUITouch.position)))
                {
                    Game.sfxSource.PlayOneShot(Sound.Button);
                    Game.game.popupManager.AddPopup(new InfoHeroUI(
                        heroOrderData.HeroID));
                }
            }
            GUI.enabled = true;

            GUI2X.EndGroup();
        }

        /// <summary>
        /// Bottom bar: an 80-wide Close button at the right edge and a filler box across the rest.
        /// </summary>
        void OnGUI_Btns(bool enabled, Rect r)
        {
            GUI2X.BeginGroup(r);

            Rect r2 = new Rect();

            // 关闭
            r2.width = 80;
            r2.x = r.width - r2.width;
            r2.height = r.height;

            GUI.enabled = enabled;
            if (SoundButton.OnGUI(r2, "Close", GUIStyles.button))
            {
                Close();
            }
            GUI.enabled = true;

            // Uses r2.x before it is reset, leaving a 4 gap between the filler and the Close
            // button.
            r2.width = r2.x - 4;
            r2.x = 0;
            GUI2X.Box(r2, string.Empty, blankStyle);

            GUI2X.EndGroup();
        }
    }


    /// <summary>
    /// Button tinted through GUI.contentColor by quality index; an index outside the colors array
    /// falls back to entry 0.
    /// </summary>
    public static class QualityButton
    {
        public static Color[] colors = new Color[]
        {
        new Color(0.9609375f, 0.9609375f, 0.9609375f),
        new Color(0.29296875f, 0.96875f, 0.00390625f),
        new Color(0.00390625f, 0.46875f, 0.9609375f),
        new Color(0.97265625f, 0.02734375f, 0.984375f),
        new Color(0.9609375f, 0.4921875f, 0.00390625f),
        new Color(0.9609375f, 0.9375f, 0.00390625f),
    };

        public static bool OnGUI(Rect rect, string text, int quality, GUIStyle style)
        {
            // The previous content color is saved and restored after drawing so later controls are
            // not tinted.
            Color color = GUI.contentColor;
            if (quality < 0 || quality >= colors.Length)
            {
                quality = 0;
            }
            GUI.contentColor = colors[quality];
            var v = SoundButton.OnGUI(rect, text, style);
            GUI.contentColor = color;
            return v;
        }
    }

    /// <summary>
    /// Tints a label by changing the passed style's text color and restoring it after drawing. The
    /// style is shared (textStyleTiny for every row cell), so without the restore the other cells
    /// would take this color.
    /// </summary>
    public static class QualityLabel
    {
        public static Color[] colors = new Color[]
        {
        new Color(0.9609375f, 0.9609375f, 0.9609375f),
        new Color(0.29296875f, 0.96875f, 0.00390625f),
        new Color(0.00390625f, 0.46875f, 0.9609375f),
        new Color(0.97265625f, 0.02734375f, 0.984375f),
        new Color(0.9609375f, 0.4921875f, 0.00390625f),
        new Color(0.9609375f, 0.9375f, 0.00390625f),
    };

        public static void OnGUI(Rect rect, string text, int quality, GUIStyle style)
        {
            Color color = style.normal.textColor;
            // Negative or too-large quality values use entry 0 instead of indexing past the array.
            if (quality < 0 || quality >= colors.Length)
            {
                quality = 0;
            }
            style.normal.textColor = colors[quality];
            GUI2X.Label(rect, text, style);
            style.normal.textColor = color;
        }
    }

    /// <summary>
    /// Toggle version: it tints the passed style's normal text color, clamps quality to 0 when out
    /// of range, and restores the color after SoundToggle draws.
    /// </summary>
    public static class QualityToggle
    {
        public static Color[] colors = new Color[]
        {
        new Color(0.9609375f, 0.9609375f, 0.9609375f),
        new Color(0.29296875f, 0.96875f, 0.00390625f),
        new Color(0.00390625f, 0.46875f, 0.9609375f),
        new Color(0.97265625f, 0.02734375f, 0.984375f),
        new Color(0.9609375f, 0.4921875f, 0.00390625f),
        new Color(0.9609375f, 0.9375f, 0.00390625f),
    };

        public static bool OnGUI(Rect rect, bool value, string text, int quality, GUIStyle style)
        {
            Color color = style.normal.textColor;
            if (quality < 0 || quality >= colors.Length)
            {
                quality = 0;
            }
            style.normal.textColor = colors[quality];
            var v = SoundToggle.OnGUI(rect, value, text, style);
            style.normal.textColor = color;
            return v;
        }
    }
}
