/*
 * Shows a full-screen mail window with a column of category tabs on the left. On the right it
 * shows either the player's mails for the chosen category or a form for writing a new mail.
 * ChangeTab filters the shared GameData mail store by type into the mails list, newest first, and
 * the list control draws each row through a callback that reads and writes selectedMailIDs. The
 * bottom buttons turn that selection into one delete command or send the written mail; sending
 * listens on the command-return event and matches the reply by serial number. Clicking a user mail
 * opens a reading popup whose reply callback fills the form and switches to the Send tab.
 */
using Data;
using Data.Classes;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MyGUI
{
    /// <summary>
    /// All drawing starts from OnWindow on each GUI pass, so everything the screen remembers
    /// between frames lives in the fields below.
    /// </summary>
    public class MailUI : WindowUIEx
    {
        // Tabs
        public enum Tab
        {
            PVE,
            PVP,
            User,
            Guild,
            System,
            Send,
        }

        // Buttons
        const string BTN_SELECT_ALL = "Select all";
        const string BTN_DELETE = "Delete";
        const string BTN_CLOSE = "Close";
        const string BTN_SEND = "Send";

        //Data
        private List<MailData> mails = new List<MailData>();
        /// <summary>
        /// IDs of ticked rows. They are kept when the same tab is chosen again and cleared when a
        /// different tab is chosen.
        /// </summary>
        private HashSet<int> selectedMailIDs = new HashSet<int>();
        private Tab selectedTab;
        private VList list = new VList(32, 1);

        //UI
        //  Common
        private GUIStyle textStyle;
        private GUIStyle checkBoxStyle;
        private GUIStyle checkBoxStyle2;
        private GUIStyle delStyle;
        /// <summary>
        /// Footer buttons for the list tabs; btns2 is the footer for the Send tab.
        /// </summary>
        private string[] btns = new string[] { BTN_SELECT_ALL, BTN_DELETE, BTN_CLOSE };
        private string[] btns2 = new string[] { BTN_SEND, BTN_CLOSE };
        /// <summary>
        /// Both width arrays are filled on the first title draw from the banner width and then
        /// cached, so a later change of window width does not resize the columns.
        /// </summary>
        private int[] pvppveColWidths;
        private int[] mailColWidths;
        //  Send mail
        private GUIStyle textfieldStyle;
        private GUIStyle textAreaStyle;
        /// <summary>
        /// The form fields are public and are drawn straight from these values, so a caller or the
        /// reply callback can prefill them before the Send tab shows.
        /// </summary>
        public string to = string.Empty;
        public string subject = string.Empty;
        public string content = string.Empty;
        /// <summary>
        /// Serial returned by the last Mail_Send; the return handler acts only on the reply that
        /// carries it.
        /// </summary>
        private string serialNo;
        /// <summary>
        /// When set, the mail goes to "/Guild" instead of the text in to, and the To field is
        /// disabled.
        /// </summary>
        public bool isGuild = false;

        /// <summary>
        /// Opens on the PVE tab with no recipient and without guild sending.
        /// </summary>
        public MailUI() : this(Tab.PVE, string.Empty, false)
        {
        }

        /// <summary>
        /// The window covers the whole screen. All styles are built once here rather than on every
        /// GUI pass.
        /// </summary>
        public MailUI(Tab defaultTab, string to, bool isGuild)
            : base(new Rect(0, 0, Game.screenWidth, Game.screenHeight), "Messages")
        {
            this.to = to;
            this.mono = true;
            this.isGuild = isGuild;

            textStyle = new GUIStyle(GUIStyles.textFieldWhite);
            textStyle.alignment = TextAnchor.MiddleCenter;

            checkBoxStyle = new GUIStyle();
            checkBoxStyle.normal.background = (Texture2D)Resources.Load("gui/checkBox/normal");
            checkBoxStyle.onNormal.background = (Texture2D)Resources.Load("gui/checkBox/selected");
            checkBoxStyle.border = new RectOffset(4, 4, 4, 4);
            // A negative overflow draws the checkbox background inset from its control rect.
            checkBoxStyle.overflow = GUI2X.GetRectOffset(new RectOffset(-2, -2, -2, -2));

            checkBoxStyle2 = new GUIStyle(checkBoxStyle);
            checkBoxStyle2.border = new RectOffset(16, 0, 16, 0);
            checkBoxStyle2.padding = new RectOffset(16, 0, 0, 0);
            checkBoxStyle2.overflow = new RectOffset();
            checkBoxStyle2.alignment = TextAnchor.MiddleLeft;
            checkBoxStyle2.normal.textColor = Color.white;
            checkBoxStyle2.onNormal.textColor = Color.white;

            delStyle = new GUIStyle();
            delStyle.normal.background = (Texture2D)Resources.Load("gui/button/close");
            // The close icon is drawn inset by 4 inside its 20 by 20 button in the same way.
            delStyle.overflow = GUI2X.GetRectOffset(new RectOffset(-4, -4, -4, -4));

            textfieldStyle = new GUIStyle();
            textfieldStyle.font = GUIStyles.midFont;
            textfieldStyle.normal.background = (Texture2D)Resources.Load("gui/textfield/bg");
            textfieldStyle.normal.textColor = Color.white;
            textfieldStyle.alignment = TextAnchor.MiddleLeft;
            textfieldStyle.border = new RectOffset(3, 3, 3, 3);
            textfieldStyle.padding = new RectOffset(4, 4, 0, 0);
            textfieldStyle.wordWrap = false;

            textAreaStyle = new GUIStyle(textfieldStyle);
            textAreaStyle.alignment = TextAnchor.UpperLeft;
            textAreaStyle.padding = new RectOffset(4, 4, 4, 4);
            textAreaStyle.wordWrap = true;

            // Runs last so the list already holds the chosen tab's mails before the first draw.
            ChangeTab(defaultTab);
        }

        /// <summary>
        /// Lays out an 80-wide tab column on the left and keeps the bottom 38 units of the client
        /// area clear of both the column and the content panel.
        /// </summary>
        protected override void OnWindow(bool enabled)
        {
            base.OnWindow(enabled);

            Rect r = new Rect(0, 0, 80, client.height - 38);
            OnGUI_Tabs(enabled, r);

            // The content panel starts 4 units right of the tab column and takes the rest of the
            // width.
            r.x = r.xMax + 4;
            r.width = this.client.width - r.x;
            if (selectedTab == Tab.Send)
            {
                OnGUI_Send(enabled, r);

                switch (OnGUI_Bottom(btns2, new bool[] { enabled, enabled }))
                {
                    case BTN_SEND:
                        // The handler is attached before the command goes out and detaches itself
                        // once the reply with this serial comes back.
                        GameData.gameData.OnSendCmdReturn += this.gameData_OnSendCmdReturn;
                        // With isGuild set, the literal "/Guild" replaces whatever is typed in the
                        // To field.
                        serialNo = GameData.gameData.SendCmd(GameCmd.Mail_Send, true, isGuild ? "/Guild" : to, subject, content);
                        break;
                    case BTN_CLOSE:
                        this.Close();
                        break;
                }
            }
            else
            {
                OnGUI_Mail(enabled, r);

                switch (OnGUI_Bottom(btns, new bool[] { enabled, enabled, enabled }))
                {
                    case BTN_SELECT_ALL:
                        // Select all acts as a toggle. If every listed mail is already selected,
                        // the selection is cleared. Otherwise every listed mail becomes selected.
                        // With an empty list allSelected stays true and the selection is just
                        // cleared.
                        bool allSelected = true;
                        foreach (MailData item in mails)
                        {
                            if (!selectedMailIDs.Contains(item.ID))
                            {
                                allSelected = false;
                                break;
                            }
                        }
                        selectedMailIDs.Clear();
                        if (!allSelected)
                        {
                            foreach (MailData item in mails)
                            {
                                selectedMailIDs.Add(item.ID);
                            }
                        }
                        break;
                    case BTN_DELETE:
                        // All ticked IDs go in one command, joined by '|'; for example, IDs 3 and
                        // 7 give "3|7" or "7|3", because HashSet order is not defined. Nothing is
                        // sent when no row is ticked, and the selection is not cleared here.
                        if (selectedMailIDs.Count > 0)
                        {
                            List<string> l = new List<string>();
                            foreach (int i in selectedMailIDs)
                                l.Add(i.ToString());
                            GameData.gameData.SendCmd(GameCmd.Mail_Delete, true, string.Join("|", l.ToArray()));
                        }
                        break;
                    case BTN_CLOSE:
                        this.Close();
                        break;
                }
            }
        }

        /// <summary>
        /// Replies to other commands are ignored. A matching reply always unsubscribes the handler,
        /// but only code "0" shows a confirmation; any other code shows nothing here.
        /// </summary>
        private void gameData_OnSendCmdReturn(GameEventArgs e)
        {
            if (e.serialNo == serialNo)
            {
                GameData.gameData.OnSendCmdReturn -= gameData_OnSendCmdReturn;
                if (e.code == "0")
                {
                    MessageBox.Show("Sent mail successfully!", null, null, "OK");
                }
            }
        }

        /// <summary>
        /// Rebuilds the list from the mail store on every call, so calling it again for the current
        /// tab refreshes the list.
        /// </summary>
        private void ChangeTab(Tab tab)
        {
            // This must be worked out before selectedTab is overwritten. Choosing the same tab
            // again keeps the ticks, and choosing another tab drops them.
            bool clearSeleted = selectedTab != tab ? true : false;
            selectedTab = tab;

            mails.Clear();
            switch (selectedTab)
            {
                case Tab.PVE:
                    mails.AddRange(GameData.gameData.userData.Mails.Values.Where(i => i.Type == MailData.MailType.AttackNpc));
                    break;
                case Tab.PVP:
                    // The PVP tab groups both Attack and Defend mails.
                    mails.AddRange(GameData.gameData.userData.Mails.Values.Where(i => i.Type == MailData.MailType.Attack || i.Type == MailData.MailType.Defend));
                    break;
                case Tab.System:
                    mails.AddRange(GameData.gameData.userData.Mails.Values.Where(i => i.Type == MailData.MailType.SYS));
                    break;
                case Tab.Guild:
                    mails.AddRange(GameData.gameData.userData.Mails.Values.Where(i => i.Type == MailData.MailType.Guild));
                    break;
                case Tab.User:
                    mails.AddRange(GameData.gameData.userData.Mails.Values.Where(i => i.Type == MailData.MailType.User));
                    break;
            }
            // Comparing y to x gives descending order, so the most recent mail comes first.
            mails.Sort((x, y) => { return DateTime.Compare(y.Time, x.Time); });

            if (clearSeleted)
                selectedMailIDs.Clear();
        }

        /// <summary>
        /// Stacks six 26-high buttons with 4-unit gaps at y = 0, 30, 60, 90, 120 and 150, then
        /// fills the rest of the column from y = 180 with a blank box. As with the row checkboxes,
        /// the toggle's return value is its state, so the button of the tab already selected
        /// reports true on every pass and re-runs ChangeTab, which keeps the list in step with the
        /// store.
        /// </summary>
        private void OnGUI_Tabs(bool enabled, Rect r)
        {
            GUI2X.BeginGroup(r);

            GUI.enabled = enabled;
            Rect r2 = new Rect(0, 0, r.width, 26);
            // A category label gets " *" when any of its mails has Status 1, the same value that
            // draws a row in full white.
            string text = GameData.gameData.userData.Mails.Values.Any<MailData>(item => item.Type == MailData.MailType.AttackNpc && item.Status == 1) ? "PVE *" : "PVE";
            if (SoundToggle.OnGUI(r2, selectedTab == Tab.PVE, text, GUIStyles.button))
            {
                this.ChangeTab(Tab.PVE);
            }

            r2.y = r2.yMax + 4;
            text = GameData.gameData.userData.Mails.Values.Any<MailData>(item => (item.Type == MailData.MailType.Attack || item.Type == MailData.MailType.Defend) && item.Status == 1) ? "PVP *" : "PVP";
            if (SoundToggle.OnGUI(r2, selectedTab == Tab.PVP, text, GUIStyles.button))
            {
                this.ChangeTab(Tab.PVP);
            }

            r2.y = r2.yMax + 4;
            text = GameData.gameData.userData.Mails.Values.Any<MailData>(item => item.Type == MailData.MailType.User && item.Status == 1) ? "User *" : "User";
            if (SoundToggle.OnGUI(r2, selectedTab == Tab.User, text, GUIStyles.button))
            {
                this.ChangeTab(Tab.User);
            }

            r2.y = r2.yMax + 4;
            text = GameData.gameData.userData.Mails.Values.Any<MailData>(item => item.Type == MailData.MailType.Guild && item.Status == 1) ? "Guild *" : "Guild";
            if (SoundToggle.OnGUI(r2, selectedTab == Tab.Guild, text, GUIStyles.button))
            {
                this.ChangeTab(Tab.Guild);
            }

            r2.y = r2.yMax + 4;
            text = GameData.gameData.userData.Mails.Values.Any<MailData>(item => item.Type == MailData.MailType.SYS && item.Status == 1) ? "System *" : "System";
            if (SoundToggle.OnGUI(r2, selectedTab == Tab.System, text, GUIStyles.button))
            {
                this.ChangeTab(Tab.System);
            }

            r2.y = r2.yMax + 4;
            if (SoundToggle.OnGUI(r2, selectedTab == Tab.Send, BTN_SEND, GUIStyles.button))
            {
                this.ChangeTab(Tab.Send);
            }

            // Enabling is restored before the filler box so it is never drawn disabled.
            GUI.enabled = true;
            r2.y = r2.yMax + 4;
            r2.height = client.height - r2.y;
            GUI2X.Box(r2, string.Empty, blankStyle);

            GUI2X.EndGroup();
        }

        /// <summary>
        /// Draws a 20-high banner with column titles, then the scrolling list one unit below it.
        /// Both pick their layout from the tab, and the title call must run first because it sets
        /// the column widths the rows use.
        /// </summary>
        private void OnGUI_Mail(bool enabled, Rect r)
        {
            GUI2X.BeginGroup(r);

            Rect r2 = new Rect(0, 0, r.width, 20);
            GUI2X.BeginGroup(r2, bannerStyle);
            switch (selectedTab)
            {
                case Tab.PVE:
                case Tab.PVP:
                case Tab.System:
                    OnGUI_Mail_PVP_PVE_Title(new Rect(0, 0, r2.width, r2.height));
                    break;
                case Tab.User:
                case Tab.Guild:
                    OnGUI_Mail_User_Title(new Rect(0, 0, r2.width, r2.height));
                    break;
            }
            GUI2X.EndGroup();

            r2.y = r2.yMax + 1;
            r2.height = r.height - r2.y;
            switch (selectedTab)
            {
                case Tab.PVE:
                case Tab.PVP:
                case Tab.System:
                    list.OnGUI<MailData>(enabled, r2, mails, new VList.OnGUI_Item<MailData>(OnGUI_Mail_PVP_PVE_Row), blankStyle);
                    break;
                case Tab.User:
                case Tab.Guild:
                    list.OnGUI<MailData>(enabled, r2, mails, new VList.OnGUI_Item<MailData>(OnGUI_Mail_User_Row), blankStyle);
                    break;
            }
            GUI2X.EndGroup();
        }

        /// <summary>
        /// For example, a banner 600 wide gives the widths {32, 452, 84, 32}: checkbox, title, time
        /// and delete columns.
        /// </summary>
        private void OnGUI_Mail_PVP_PVE_Title(Rect r)
        {
            if (pvppveColWidths == null)
                pvppveColWidths = new int[] { 32, (int)r.width - 32 - 84 - 32, 84, 32 };

            Rect r2 = new Rect(pvppveColWidths[0], 0, pvppveColWidths[1], r.height);
            GUI2X.Label(r2, "Title", textStyle);

            r2.x += pvppveColWidths[1];
            r2.width = pvppveColWidths[2];
            GUI2X.Label(r2, "Time", textStyle);

            r2.x += pvppveColWidths[2];
            r2.width = pvppveColWidths[3];
            GUI2X.Label(r2, "Del", textStyle);
        }

        /// <summary>
        /// Each list row is 32 high. The checkbox sits at (6,6), which centers 20 by 20 in the
        /// first 32-wide column, and it adds or removes the ID from the shared selection according
        /// to the toggle state.
        /// </summary>
        private void OnGUI_Mail_PVP_PVE_Row(bool enabled, Rect clip, Rect r, MailData mail)
        {
            GUI2X.BeginGroup(r, frameStyle);

            Rect r2 = new Rect(6, 6, 20, 20);
            GUI.enabled = enabled;
            if (SoundToggle.OnGUI(r2, selectedMailIDs.Contains(mail.ID), string.Empty, checkBoxStyle))
            {
                selectedMailIDs.Add(mail.ID);
            }
            else
            {
                selectedMailIDs.Remove(mail.ID);
            }
            // This tint applies to every label drawn after it, so Status 1 rows are white and the
            // rest are dark until the color is reset before the delete icon.
            GUI.color = mail.Status == 1 ? Color.white : GUIStyles.ColorDark;
            GUI.enabled = true;

            r2.x = pvppveColWidths[0];
            r2.width = pvppveColWidths[1];
            r2.y = 0;
            r2.height = 32;
            if (enabled && GUITouch.IsClick)
            {
                // The row rect is cut to the visible clip and moved into row-local space, then cut
                // to the title cell. A row that is half scrolled out of view therefore only reacts
                // to touches on its visible part.
                if (RectExtension.Intersect(RectExtension.Offset(RectExtension.Intersect(r, clip), new Vector2(-r.x, -r.y)), r2).Contains(GUI2X.ScreenToGUIPoint(GUITouch.position)))
                {
                    switch (mail.Type)
                    {
                        case MailData.MailType.Attack:
                        case MailData.MailType.AttackNpc:
                        case MailData.MailType.Defend:
                            GameData.gameData.SendCmd(GameCmd.Mail_Read, false, mail.ID);
                            // Battle mails open a battle report built from the mail's Params, and
                            // system mails open the content popup with no callback. Any other type
                            // sends no read command.
                            Game.game.popupManager.AddPopup(new Scene.War.BattleReport(mail.Params));
                            break;
                        case MailData.MailType.SYS:
                            GameData.gameData.SendCmd(GameCmd.Mail_Read, false, mail.ID);
                            Game.game.popupManager.AddPopup(new MailContentUI(mail, null));
                            break;
                    }
                }
            }
            GUI2X.Label(r2, mail.Title, textStyle);

            r2.x += pvppveColWidths[1];
            r2.width = pvppveColWidths[2];
            GUI2X.Label(r2, mail.Time.ToString("MM/dd HH:mm"), textStyle);

            // Centers the delete icon in the last column: 84 + (32 - 20) / 2 moves it 6 units into
            // that column, and y = 6 centers its height in the 32-high row.
            r2.x += pvppveColWidths[2] + (pvppveColWidths[3] - 20) / 2;
            r2.width = 20;
            r2.height = 20;
            r2.y = 6;
            GUI.color = Color.white;
            GUI.enabled = enabled;
            if (SoundButton.OnGUI(r2, string.Empty, delStyle))
            {
                // The row's own delete button sends only this mail's ID, whatever else is ticked.
                GameData.gameData.SendCmd(GameCmd.Mail_Delete, true, mail.ID);
            }
            GUI.enabled = true;

            GUI2X.EndGroup();
        }

        /// <summary>
        /// For example, a banner 600 wide gives {32, 80, 372, 84, 32}: checkbox, sender, title,
        /// time and delete.
        /// </summary>
        private void OnGUI_Mail_User_Title(Rect r)
        {
            if (mailColWidths == null)
                mailColWidths = new int[] { 32, 80, (int)r.width - 32 - 84 - 32 - 80, 84, 32 };

            Rect r2 = new Rect(mailColWidths[0], 0, mailColWidths[1], r.height);
            GUI2X.Label(r2, "Sender", textStyle);

            r2.x += mailColWidths[1];
            r2.width = mailColWidths[2];
            GUI2X.Label(r2, "Title", textStyle);

            r2.x += mailColWidths[2];
            r2.width = mailColWidths[3];
            GUI2X.Label(r2, "Time", textStyle);

            r2.x += mailColWidths[3];
            r2.width = mailColWidths[4];
            GUI2X.Label(r2, "Del", textStyle);
        }

        /// <summary>
        /// Works like the PVP/PVE row, with an extra sender column. Only the title cell reacts to
        /// clicks, and the sender cell never does.
        /// </summary>
        private void OnGUI_Mail_User_Row(bool enabled, Rect clip, Rect r, MailData mail)
        {
            GUI2X.BeginGroup(r, frameStyle);

            Rect r2 = new Rect(6, 6, 20, 20);
            GUI.enabled = enabled;
            if (SoundToggle.OnGUI(r2, selectedMailIDs.Contains(mail.ID), string.Empty, checkBoxStyle))
            {
                selectedMailIDs.Add(mail.ID);
            }
            else
            {
                selectedMailIDs.Remove(mail.ID);
            }
            GUI.color = mail.Status == 1 ? Color.white : GUIStyles.ColorDark;
            GUI.enabled = true;

            r2.x = mailColWidths[0];
            r2.width = mailColWidths[1];
            r2.y = 0;
            r2.height = 32;
            GUI2X.Label(r2, mail.Sender, textStyle);

            r2.x += mailColWidths[1];
            r2.width = mailColWidths[2];
            if (enabled && GUITouch.IsClick)
            {
                if (RectExtension.Intersect(RectExtension.Offset(RectExtension.Intersect(r, clip), new Vector2(-r.x, -r.y)), r2).Contains(GUI2X.ScreenToGUIPoint(GUITouch.position)))
                {
                    GameData.gameData.SendCmd(GameCmd.Mail_Read, false, mail.ID);
                    // When the popup calls back with true, it starts a reply. Guild sending is
                    // switched off, the sender becomes the recipient, the body is emptied and
                    // "Re:" is put before the title, so replying to "Re:Hi" gives "Re:Re:Hi".
                    // ChangeTab(Send) then drops the selection, because it is a different tab.
                    Game.game.popupManager.AddPopup(new MailContentUI(mail, i => 
                    {
                        if (i)
                        {
                            this.isGuild = false;
                            this.to = mail.Sender;
                            this.content = string.Empty;
                            this.subject = "Re:" + mail.Title;
                            this.ChangeTab(Tab.Send);
                        }
                    }));
                }
            }
            GUI2X.Label(r2, mail.Title, textStyle);

            r2.x += mailColWidths[2];
            r2.width = mailColWidths[3];
            GUI2X.Label(r2, mail.Time.ToString("MM/dd HH:mm"), textStyle);

            r2.x += mailColWidths[3] + (mailColWidths[4] - 20) / 2;
            r2.width = 20;
            r2.height = 20;
            r2.y = 6;
            GUI.color = Color.white;
            GUI.enabled = enabled;
            if (SoundButton.OnGUI(r2, string.Empty, delStyle))
            {
                GameData.gameData.SendCmd(GameCmd.Mail_Delete, true, mail.ID);
            }
            GUI.enabled = true;

            GUI2X.EndGroup();
        }

        /// <summary>
        /// The To row is at y = 8 with a 50-wide label, and its field ends 72 units before the
        /// right edge, leaving room for the Guild checkbox and label. The subject row sits 4 units
        /// below. The body area fills the rest, with an 8-unit margin on all sides.
        /// </summary>
        private void OnGUI_Send(bool enabled, Rect r)
        {
            GUI2X.BeginGroup(r, frameStyle);

            Rect r2 = new Rect(8, 8, 50, 20);
            GUI2X.Label(r2, "To:", textStyleL);

            Rect r3 = r2;
            r3.x = r2.xMax + 4;
            r3.width = r.width - 8 - r3.x - 60;
            // The To field is disabled while Guild is ticked, but its text is kept and comes back
            // when Guild is unticked.
            GUI.enabled = (enabled && !isGuild);
            to = GUI2X.TextField(r3, to, textfieldStyle);
            GUI.enabled = true;
            Rect r4 = r3;
            r4.x = r3.xMax + 4;
            r4.width = 16;
            r4.y = r4.y + 2;
            r4.height = 16;
            GUI.enabled = enabled;
            this.isGuild = SoundToggle.OnGUI(r4, this.isGuild, string.Empty, checkBoxStyle);
            r4.x = r4.xMax;
            r4.width = 60;
            GUI2X.Label(r4, "Guild", textStyleL);
            GUI.enabled = true;

            // The label and its field share one y, so they stay on the same row.
            r2.y = r3.y = r2.yMax + 4;
            r3.width = r.width - 8 - r3.x;
            GUI2X.Label(r2, "Subject:", textStyleL);
            GUI.enabled = enabled;
            subject = GUI2X.TextField(r3, subject, 32, textfieldStyle);

            r2.width = r.width - 16;
            r2.y = r2.yMax + 4;
            r2.height = r.height - 8 - r2.y;
            content = GUI2X.TextArea(r2, content, 255, textAreaStyle);
            GUI.enabled = true;

            GUI2X.EndGroup();
        }
    }
}
