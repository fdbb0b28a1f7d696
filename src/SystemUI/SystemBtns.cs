/*
 * Draws the HUD buttons that stay on screen outside popups: a bottom-left row (exit, mail, chat),
 * a bottom-right row (monster map, arena, offers), and a top-left column whose quest, share,
 * attack, defence and help buttons appear only when user data calls for them. A single lazily
 * created instance loads all textures once. OnGUI runs every GUI pass, recomputes the visibility
 * flags and repositions the dynamic buttons, and IsOver then tests a point against those flags and
 * rects. Each button is disabled when it overlaps invalidRect, and the share button's visibility
 * comes from a server query started by CheckShare and resolved in gameData_OnSendCmdReturn.
 */
using UnityEngine;
using Data.Classes;
using System;
using System.Linq;
using Data;
using System.Xml.Linq;

namespace SystemUI {
    public class SystemBtns {
        public delegate void Callback();

        /// <summary>
        /// Backing field for the systemBtns property. It is created on first access and is never
        /// cleared in this class.
        /// </summary>
        static SystemBtns instance;

        GUIStyle exitBtnStyle;

        GUIStyle mailBtnStyle;
        
        GUIStyle chatBtnStyle;

        /// <summary>
        /// Three quest button looks, chosen in OnGUI by task status: quest3 for a finished task,
        /// quest2 for a new one and quest1 for a running one.
        /// </summary>
        GUIStyle quest1BtnStyle, quest2BtnStyle, quest3BtnStyle;
        GUIStyle atkBtnStyle, defBtnStyle, helpBtnStyle, atkNpcBtnStyle;

        GUIStyle shareBtnStyle;
        GUIStyle arenaBtnStyle;
        GUIStyle tjBtnStyle;

        /// <summary>
        /// Fixed positions are set in the constructor. tjRect.x, atkRect, defRect and helpRect are
        /// rewritten on every OnGUI pass.
        /// </summary>
        Rect exitRect;
        Rect mailRect;
        Rect chatRect;
        Rect questRect;
        Rect shareRect;
        Rect atkRect;
        Rect defRect;
        Rect helpRect;
        Rect atkNpcRect;
        Rect arenaRect;
        Rect tjRect;

        /// <summary>
        /// Visibility flags written by OnGUI and read by IsOver, so IsOver answers for the layout
        /// of the most recent GUI pass.
        /// </summary>
        bool questVisible;
        bool atkVisible;
        bool defVisible;
        bool helpVisible;


        SystemMenu menu;
        MoveToCity moveToCityUI;

        /// <summary>
        /// Lays out the bottom rows from a 36×36 button size. On a 320-high screen, y = 320−36−2 =
        /// 282. The left row steps right by 38 (exit x=2, mail 40, chat 78), and the right row
        /// steps left by 40 from screenWidth−76 (on a 480-wide screen: monster map 404, arena 364,
        /// offers 324).
        /// </summary>
        private SystemBtns() {
            int x = 2;
            int w = 36;
            int h = 36;
            int y = Game.screenHeight - h - 2;

            exitRect = new Rect(x, y, w, h);

            exitBtnStyle = new GUIStyle();
            exitBtnStyle.normal.background = (Texture2D)Resources.Load("gui/button/exit", typeof(Texture2D));
            exitBtnStyle.active.background = (Texture2D)Resources.Load("gui/button/exit_down", typeof(Texture2D));
            // Overflow extends the drawn background past the rect, while the rect itself stays
            // 36×36.
            exitBtnStyle.overflow = new RectOffset(4, 3, 4, 2);

            x += w + 2;

            mailRect = new Rect(x, y, w, h);

            mailBtnStyle = new GUIStyle();
            mailBtnStyle.normal.background = (Texture2D)Resources.Load("gui/button/mail", typeof(Texture2D));
            mailBtnStyle.active.background = (Texture2D)Resources.Load("gui/button/mail_down", typeof(Texture2D));
            mailBtnStyle.overflow = new RectOffset(4, 3, 4, 2);

            // Alternate mail art, which OnGUI uses instead of mailBtnStyle while any mail is
            // unread.
            mailBtnStyle2 = new GUIStyle();
            mailBtnStyle2.normal.background = (Texture2D)Resources.Load("gui/button/mail2", typeof(Texture2D));
            mailBtnStyle2.active.background = (Texture2D)Resources.Load("gui/button/mail_down2", typeof(Texture2D));
            mailBtnStyle2.overflow = new RectOffset(4, 3, 4, 2);

            x += w + 2;

            chatRect = new Rect(x, y, w, h);

            chatBtnStyle = new GUIStyle();
            chatBtnStyle.normal.background = (Texture2D)Resources.Load("gui/button/chat", typeof(Texture2D));
            chatBtnStyle.active.background = (Texture2D)Resources.Load("gui/button/chat_down", typeof(Texture2D));
            chatBtnStyle.overflow = new RectOffset(4, 3, 4, 2);


            x = Game.screenWidth - w - 4 - w;

            atkNpcRect = new Rect(x, y, w, h);

            atkNpcBtnStyle = new GUIStyle();
            atkNpcBtnStyle.normal.background = (Texture2D)Resources.Load("gui/button/atkNpc", typeof(Texture2D));
            atkNpcBtnStyle.active.background = (Texture2D)Resources.Load("gui/button/atkNpc_down", typeof(Texture2D));
            atkNpcBtnStyle.overflow = new RectOffset(4, 3, 4, 2);

            x -= w + 4;

            arenaRect = new Rect(x, y, w, h);

            arenaBtnStyle = new GUIStyle();
            arenaBtnStyle.normal.background = (Texture2D)Resources.Load("gui/button/arena", typeof(Texture2D));
            arenaBtnStyle.active.background = (Texture2D)Resources.Load("gui/button/arena_down", typeof(Texture2D));
            arenaBtnStyle.overflow = new RectOffset(4, 3, 4, 2);

            x -= w + 4;

            tjRect = new Rect(x, y, w, h);

            tjBtnStyle = new GUIStyle();
            tjBtnStyle.normal.background = (Texture2D)Resources.Load("gui/button/tapjoy", typeof(Texture2D));
            // The same texture is used for both states, so this button shows no pressed image.
            tjBtnStyle.active.background = tjBtnStyle.normal.background;
            tjBtnStyle.overflow = new RectOffset(4, 3, 4, 2);

            atkBtnStyle = new GUIStyle();
            atkBtnStyle.normal.background = (Texture2D)Resources.Load("gui/button/atk", typeof(Texture2D));
            atkBtnStyle.active.background = (Texture2D)Resources.Load("gui/button/atk_down", typeof(Texture2D));
            // The column buttons use a border instead of overflow, so their art is sliced to fit
            // the 40×40 rect.
            atkBtnStyle.border = new RectOffset(8, 8, 8, 8);

            defBtnStyle = new GUIStyle();
            defBtnStyle.normal.background = (Texture2D)Resources.Load("gui/button/def", typeof(Texture2D));
            defBtnStyle.active.background = (Texture2D)Resources.Load("gui/button/def_down", typeof(Texture2D));
            defBtnStyle.border = new RectOffset(8, 8, 8, 8);

            helpBtnStyle = new GUIStyle();
            helpBtnStyle.normal.background = (Texture2D)Resources.Load("gui/button/help", typeof(Texture2D));
            helpBtnStyle.active.background = (Texture2D)Resources.Load("gui/button/help_down", typeof(Texture2D));
            helpBtnStyle.border = new RectOffset(8, 8, 8, 8);

            quest1BtnStyle = new GUIStyle();
            quest1BtnStyle.normal.background = (Texture2D)Resources.Load("gui/button/quest1", typeof(Texture2D));
            quest1BtnStyle.active.background = (Texture2D)Resources.Load("gui/button/quest1_down", typeof(Texture2D));
            quest1BtnStyle.border = new RectOffset(8, 8, 8, 8);

            quest2BtnStyle = new GUIStyle();
            quest2BtnStyle.normal.background = (Texture2D)Resources.Load("gui/button/quest2", typeof(Texture2D));
            quest2BtnStyle.active.background = (Texture2D)Resources.Load("gui/button/quest2_down", typeof(Texture2D));
            quest2BtnStyle.border = new RectOffset(8, 8, 8, 8);

            quest3BtnStyle = new GUIStyle();
            quest3BtnStyle.normal.background = (Texture2D)Resources.Load("gui/button/quest3", typeof(Texture2D));
            quest3BtnStyle.active.background = (Texture2D)Resources.Load("gui/button/quest3_down", typeof(Texture2D));
            quest3BtnStyle.border = new RectOffset(8, 8, 8, 8);

            shareBtnStyle = new GUIStyle();
            shareBtnStyle.normal.background = (Texture2D)Resources.Load("gui/button/share", typeof(Texture2D));
            shareBtnStyle.active.background = (Texture2D)Resources.Load("gui/button/share_down", typeof(Texture2D));
            shareBtnStyle.border = new RectOffset(8, 8, 8, 8);

            // Copy of the shared white text style, aligned lower-left, for the last chat line
            // drawn at the end of OnGUI.
            textStyle = new GUIStyle(GUIStyles.textFieldWhite);
            textStyle.alignment = TextAnchor.LowerLeft;

            // Quest and share sit side by side at the top left. Atk, def and help start from
            // questRect and are moved down in OnGUI.
            questRect = new Rect(4, 32, 40, 40);
            shareRect = new Rect(48, 32, 40, 40);

            menu = new SystemMenu();
            moveToCityUI = new MoveToCity();
        }

        /// <summary>
        /// Lazily creates the single instance. Because the constructor is private, this property is
        /// the only way to get one.
        /// </summary>
        public static SystemBtns systemBtns {
            get {
                if (instance == null) instance = new SystemBtns();
                return instance;
            }
        }

        /// <summary>
        /// True when pos lies on any button the HUD currently draws, including the menu and
        /// move-to-city widgets. Conditional buttons count only while their flag from the last
        /// OnGUI pass is set, and arena counts only while OpenArena is set.
        /// </summary>
        public bool IsOver(Vector2 pos) {
            return (questVisible && questRect.Contains(pos))
                || (atkVisible && atkRect.Contains(pos))
                || (defVisible && defRect.Contains(pos))
                || (helpVisible && helpRect.Contains(pos))
                || exitRect.Contains(pos)
                || mailRect.Contains(pos)
                || chatRect.Contains(pos)
                || atkNpcRect.Contains(pos)
                || (GameData.gameData.envData.Params.OpenArena && arenaRect.Contains(pos))
                || tjRect.Contains(pos)
                || menu.IsOver(pos)
                || moveToCityUI.rect.Contains(pos)
                || (shareVisible && shareRect.Contains(pos));
        }

        /// <summary>
        /// Receives every command reply but acts only on My_GetLastDailyShareTime. It then
        /// unsubscribes itself, so later replies are ignored until CheckShare subscribes again.
        /// </summary>
        void gameData_OnSendCmdReturn(GameEventArgs args) {
            if (args.cmd == GameCmd.My_GetLastDailyShareTime) {
                GameData.gameData.OnSendCmdReturn -= gameData_OnSendCmdReturn;

                DateTime d = DateTime.Parse(args.data.Element("LastDailyShareTime").Element("Time").StringValue());
                // Compares calendar dates only. With DailyShareGap 1, a last share on the previous
                // server day gives 1 ≥ 1 and shows the button, while one earlier the same day
                // gives 0 and hides it.
                if ((GameData.gameData.ServerTime.Date - d.Date).TotalDays >= GameData.gameData.envData.Params.DailyShareGap) {
                    shareVisible = true;
                } else {
                    shareVisible = false;
                }
                // Clearing the flag lets the next CheckShare send a new query.
                shareChecking = false;
            }
        }

        bool shareVisible;
        bool shareChecking;
        /// <summary>
        /// Starts the last-share query unless one is already pending or daily sharing is switched
        /// off. shareChecking keeps repeated calls from subscribing the handler twice. OnGUI also
        /// hands this method to ShareUI as its callback.
        /// </summary>
        public void CheckShare(MyGUI.UIResult r = null) {
            if (!shareChecking && GameData.gameData.envData.Params.OpenDailyShare) {
                GameData.gameData.OnSendCmdReturn += gameData_OnSendCmdReturn;
                GameData.gameData.SendCmd(GameCmd.My_GetLastDailyShareTime, false);

                shareChecking = true;
            }

            // Hides the button at once when daily sharing is off, whatever the last reply said.
            // Otherwise the previous value stands until the reply arrives.
            shareVisible = shareVisible && GameData.gameData.envData.Params.OpenDailyShare;
        }

        GUIStyle textStyle;

        GUIStyle mailBtnStyle2;
        /// <summary>
        /// Draws all HUD buttons for one GUI pass. Each button sets GUI.enabled from enabled and
        /// from whether its rect overlaps invalidRect, so an area covered by something else cannot
        /// be clicked. Order matters, because quest and share visibility decide where atk, def and
        /// help are placed.
        /// </summary>
        public void OnGUI(bool enabled, Rect invalidRect, SystemBtns.Callback onExit) {
            // Exit is also disabled when no onExit handler is given.
            GUI.enabled = (onExit != null && enabled && !invalidRect.IntersectsWith(exitRect));
            if (MyGUI.SoundButton.OnGUI(exitRect, string.Empty, exitBtnStyle) && onExit != null) {
                onExit();
            }
            GUI.enabled = enabled && !invalidRect.IntersectsWith(mailRect);
            // Any mail whose Status equals Notread switches to the alternate art. Both styles open
            // the same MailUI.
            if (GameData.gameData.userData.Mails.Values.Any(item => item.Status == (int)Data.Classes.MailData.StatusType.Notread)) {
                if (MyGUI.SoundButton.OnGUI(mailRect, string.Empty, mailBtnStyle2)) {
                    Game.game.popupManager.AddPopup(new MyGUI.MailUI());
                }
            } else {
                if (MyGUI.SoundButton.OnGUI(mailRect, string.Empty, mailBtnStyle)) {
                    Game.game.popupManager.AddPopup(new MyGUI.MailUI());
                }
            }
            GUI.enabled = enabled && !invalidRect.IntersectsWith(chatRect);
            if (MyGUI.SoundButton.OnGUI(chatRect, string.Empty, chatBtnStyle)) {
                MyGUI.ChatUI.chatUI.Show();
                Game.game.popupManager.AddPopup(MyGUI.ChatUI.chatUI);
            }

            GUI.enabled = enabled && !invalidRect.IntersectsWith(atkNpcRect);
            if (MyGUI.SoundButton.OnGUI(atkNpcRect, string.Empty, atkNpcBtnStyle)) {
                new MyGUI.MonsterMapUI2().AddToPopup();
            }

            // Resets the offers button next to the monster map each pass, one 40-px step left (36
            // wide plus a 4 px gap). It moves one step further only when the arena button is
            // drawn.
            tjRect.x = atkNpcRect.x - 4 - tjRect.width;

            if (GameData.gameData.envData.Params.OpenArena) {
                // Arena is drawn only when some hero in any city has reached level 10.
                if (GameData.gameData.userData.Citys.Values.Any(i => i.Heros.Values.Any(h => h.Level >= 10))) {
                    GUI.enabled = enabled && !invalidRect.IntersectsWith(arenaRect);
                    if (MyGUI.SoundButton.OnGUI(arenaRect, string.Empty, arenaBtnStyle)) {
                        new MyGUI.ArenaUI().AddToPopup();
                    }

                    tjRect.x = arenaRect.x - 4 - tjRect.width;
                }
            } 
            
            GUI.enabled = enabled && !invalidRect.IntersectsWith(tjRect);
            if (MyGUI.SoundButton.OnGUI(tjRect, string.Empty, tjBtnStyle)) {
                // Passes the game server and user id, joined by '|' and URL-escaped, to the native
                // offers call.
                NativeBinding.tjShowOffers(WWW.EscapeURL(GameData.gameData.gameServer + "|" + GameData.gameData.userData.UserID));
            }
            
            GUI.enabled = enabled && !invalidRect.IntersectsWith(questRect);

            // All three dynamic buttons start at questRect's position and are then pushed down 45
            // px for each visible button above them.
            atkRect = questRect;
            defRect = atkRect;
            helpRect = defRect;

            // Quest buttons show only when CurNewerTask is 0. Among Newer or Day tasks, a finished
            // one outranks a new one, which outranks a running one, and the first match picks the
            // art.
            if(GameData.gameData.userData.CurNewerTask == 0) {
                if (GameData.gameData.userData.CurTask.Values.Any(item => item != null && (item.ResData.TaskType == TaskResData.TaskTypeEnum.Newer || item.ResData.TaskType == TaskResData.TaskTypeEnum.Day) && item.Status == TaskData.StatusType.Finsh)) {
                    questVisible = true;
                    if (MyGUI.SoundButton.OnGUI(questRect, string.Empty, quest3BtnStyle)) {
                        Game.game.popupManager.AddPopup(new MyGUI.TaskUI(GameData.gameData.userData.curCityID));
                    }
                } else if (GameData.gameData.userData.CurTask.Values.Any(item => item != null && (item.ResData.TaskType == TaskResData.TaskTypeEnum.Newer || item.ResData.TaskType == TaskResData.TaskTypeEnum.Day) && item.Status == TaskData.StatusType.New)) {
                    questVisible = true;
                    if (MyGUI.SoundButton.OnGUI(questRect, string.Empty, quest2BtnStyle)) {
                        Game.game.popupManager.AddPopup(new MyGUI.TaskUI(GameData.gameData.userData.curCityID));
                    }
                } else if (GameData.gameData.userData.CurTask.Values.Any(item => item != null && (item.ResData.TaskType == TaskResData.TaskTypeEnum.Newer || item.ResData.TaskType == TaskResData.TaskTypeEnum.Day) && item.Status == TaskData.StatusType.Run)) {

                    questVisible = true;
                    if(MyGUI.SoundButton.OnGUI(questRect, string.Empty, quest1BtnStyle)) {
                        Game.game.popupManager.AddPopup(new MyGUI.TaskUI(GameData.gameData.userData.curCityID));
                    }
                } else {
                    questVisible = false;
                }
            } else {
                questVisible = false;
            }

            GUI.enabled = enabled && !invalidRect.IntersectsWith(shareRect);
            // The share button also waits for CurNewerTask to be 0. Its click opens ShareUI with
            // CheckShare as the callback.
            if (shareVisible && GameData.gameData.userData.CurNewerTask == 0 && MyGUI.SoundButton.OnGUI(shareRect, string.Empty, shareBtnStyle)) {
                new MyGUI.Share.ShareUI(CheckShare).AddToPopup();
            }

            // With quest, atk and def all shown, atk is at y 77, def at 122 and help at 167. With
            // quest hidden and only help shown, help stays at 32.
            if (questVisible) {
                atkRect.y += 45;
                defRect = atkRect;
                helpRect = defRect;
            }
            
            // The attack queue button shows while any hero in any city is on one of the listed
            // outgoing actions.
            atkVisible = GameData.gameData.userData.Citys.Values.Any(city => city.Heros.Values.Any(hero => hero.Action.Action == ActionData.ActionType.HelpAgainst || hero.Action.Action == ActionData.ActionType.CaptureCity || hero.Action.Action == ActionData.ActionType.AttackCity || hero.Action.Action == ActionData.ActionType.HeroSend || hero.Action.Action == ActionData.ActionType.ResTrans||hero.Action.Action == ActionData.ActionType.DestroyCity));
            if(atkVisible) {
                atkVisible = true;
                GUI.enabled = enabled && !invalidRect.IntersectsWith(atkRect);
                if(MyGUI.SoundButton.OnGUI(atkRect, string.Empty,atkBtnStyle)) {
                    new MyGUI.ActionQueueUI(false).AddToPopup();
                }
                defRect.y += 45;
                helpRect = defRect;
            }

            // Defence shows for incoming attack or capture hints whose end time is still in the
            // future.
            defVisible = GameData.gameData.userData.WarHint.Any(hint => (hint.Action.Action == ActionData.ActionType.AttackCity || hint.Action.Action == ActionData.ActionType.CaptureCity) && TimeUtil.getTimeRemaining(hint.Action.ETime).TotalMilliseconds>0);
            if (defVisible) {
                GUI.enabled = enabled && !invalidRect.IntersectsWith(defRect);
                if (MyGUI.SoundButton.OnGUI(defRect, string.Empty, defBtnStyle)) {
                    new MyGUI.ActionQueueUI(true).AddToPopup();
                }
                helpRect.y += 45;
            }

            // Help is drawn at helpRect, whose y already includes every shift above it.
            helpVisible = GameData.gameData.userData.WarHint.Any(hint => hint.Action.Action == ActionData.ActionType.HelpAgainst && TimeUtil.getTimeRemaining(hint.Action.ETime).TotalMilliseconds > 0);
            GUI.enabled = enabled && !invalidRect.IntersectsWith(helpRect);
            if (helpVisible && MyGUI.SoundButton.OnGUI(helpRect, string.Empty,helpBtnStyle)) {
                new MyGUI.ActionQueueUI(false).AddToPopup();
            }

            GUI.enabled = true;

            // The move-to-city and menu widgets each take a single enabled flag, computed from
            // their own rects.
            moveToCityUI.OnGUI(enabled && !invalidRect.IntersectsWith(moveToCityUI.rect));

            menu.OnGUI(enabled && !invalidRect.IntersectsWith(menu.rect), onMenuItenClick);

            // Shows the newest chat message above the bottom rows, coloured by ChatUI and spanning
            // half the screen width. On a 320-high screen, the 56-px label spans y 224 to 280.
            MessageData md = MyGUI.ChatUI.chatUI.GetLastChatRecord();
            if (md != null) {
                textStyle.normal.textColor = MyGUI.ChatUI.chatUI.GetColor(md);
                GUI2X.Label(new Rect(2, Game.screenHeight - 40 - 56, Game.screenWidth/2, 56), md.msg, textStyle);
            }
            GUI.enabled = true;
        }

        /// <summary>
        /// Turns a SystemMenu item into its popup. Any item not listed here does nothing.
        /// </summary>
        void onMenuItenClick(SystemMenu.MenuItems item) {
            switch (item) {
                case SystemMenu.MenuItems.Friends:
                    new MyGUI.FriendsUI().AddToPopup();
                    break;
                case SystemMenu.MenuItems.Option:
                    new OptionUI().AddToPopup();
                    break;
                case SystemMenu.MenuItems.Compose:
                    Game.game.popupManager.AddPopup(new MyGUI.ComposeUI());
                    break;
                case SystemMenu.MenuItems.Items:
                    Game.game.popupManager.AddPopup(new MyGUI.ItemUI(0));
                    break;
                case SystemMenu.MenuItems.Rank:
                    Game.game.popupManager.AddPopup(new MyGUI.OrderUI());
                    break;
            }
        }
    }
}
