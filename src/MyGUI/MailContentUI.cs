/*
 * Shows one mail in a small centred window, with its subject line, title and wrapped body. A row
 * of bottom buttons is chosen by mail type: a pending guild join mail gets Agree, Refuse and
 * Close; other guild and system mail get only Close; all other types get Reply and Close. Agree
 * and Refuse close the window, mark the mail as answered and send Mail_Opr with 1 or 2. Reply
 * closes the window and invokes the callback with true.
 */
using System;
using UnityEngine;
using Data;
using Data.Classes;
using Core;

namespace MyGUI
{
    public class MailContentUI : WindowUIEx
    {
        #region ▷ 变量

        #region ~ override/virtual method BEGIN

        /// <summary>
        /// The switch in OnWindow compares the string returned by OnGUI_Bottom against these same
        /// constants.
        /// </summary>
        private string[] btns = new string[] {
            BTN_REPLY,
            BTN_CLOSE
        };

        private string[] btns2 = new string[] {
            BTN_CLOSE
        };

        private string[] btns3 = new string[] {
            BTN_AGREE,
            BTN_REFUSE,
            BTN_CLOSE
        };

        #endregion ~ override/virtual method END


        /// <summary>
        /// 按钮名
        /// </summary>
        private const string BTN_REPLY = "Reply";
        private const string BTN_CLOSE = "Close";
        private const string BTN_AGREE = "Agree";
        private const string BTN_REFUSE = "Refuse";

        /// <summary>
        /// Invoked only from Reply, always with true.
        /// </summary>
        public delegate void Callback(bool reply);

        #region ~ 组件

        // 邮件内容	
        private MailData mail;

        private string serialNo;

        // 总体样式
        private GUIStyle textfieldStyle;

        // 总体样式
        private GUIStyle textAreaStyle;

        #region ^ 回调

        // 回调
        private Callback callback;

        #endregion

        #endregion

        #endregion

        #region ▷ 初始化

        /// <summary>
        /// 300 by 240 window centred on screen and titled with the sender; mail is read here, so it
        /// must not be null.
        /// </summary>
        public MailContentUI(MailData mail, Callback callback) : base(new Rect((Game.screenWidth - 300) / 2, (Game.screenHeight - 240) / 2, 300, 240), mail.Sender)
        {
            this.mail = mail;
            this.callback = callback;

            textfieldStyle = new GUIStyle();
            textfieldStyle.font = GUIStyles.midFont;
            // The border of 3 keeps the background's corners unstretched when the box resizes.
            textfieldStyle.normal.background = Resources.Load("gui/textfield/bg") as Texture2D;
            textfieldStyle.normal.textColor = Color.white;
            textfieldStyle.alignment = TextAnchor.MiddleLeft;
            textfieldStyle.border = new RectOffset(3, 3, 3, 3);
            textfieldStyle.padding = new RectOffset(4, 4, 0, 0);

            // Copy for the body, aligned top-left with word wrap so long text flows over several
            // lines.
            textAreaStyle = new GUIStyle(textfieldStyle);
            textAreaStyle.alignment = TextAnchor.UpperLeft;
            textAreaStyle.padding = new RectOffset(4, 4, 4, 4);
            textAreaStyle.wordWrap = true;
        }

        #endregion

        #region ▷ GUI

        protected override void OnWindow(bool enabled)
        {
            // 拉伸UI
            base.OnWindow(enabled);

            // 主题
            Rect subject = new Rect(0F, 0F, 50F, 20F);
            GUI2X.Label(subject, "Subject:", textStyleL);
            // 标题
            Rect title = subject;
            title.x = subject.xMax + 4;
            title.width = client.width - title.x;
            GUI2X.Label(title, mail.Title, textfieldStyle);
            // 内容
            Rect content = new Rect();
            content.width = client.width;
            content.y = subject.yMax + 4;
            // Leaves 26 px for the button row plus 12 px of spacing; e.g. client height 200 gives
            // y 24 and height 138.
            content.height = client.height - content.y - 26 - 12;
            GUI2X.Label(content, mail.Body, textAreaStyle);

            string[] _btns = btns;
            switch (mail.Type)
            {
                case MailData.MailType.Guild:
                    // Once Agree or Refuse sets Opr to -1, this mail no longer matches, and only
                    // Close is offered if it is opened again.
                    if (mail.Content == "GuildAdd" && mail.Opr == 0)
                    {
                        _btns = btns3;
                    }
                    else
                    {
                        _btns = btns2;
                    }
                    break;
                case MailData.MailType.SYS:
                    _btns = btns2;
                    break;
            }

            // Three enabled flags cover the largest button set.
            switch (OnGUI_Bottom(_btns, new[]
                                                {enabled, enabled, enabled}))
            {
                case BTN_AGREE:
                    Close();
                    mail.Opr = -1;
                    // 1 is sent for Agree and 2 for Refuse, along with the mail ID.
                    GameData.gameData.SendCmd(GameCmd.Mail_Opr, true, mail.ID, 1);
                    break;
                case BTN_REFUSE:
                    Close();
                    mail.Opr = -1;
                    GameData.gameData.SendCmd(GameCmd.Mail_Opr, true, mail.ID, 2);
                    break;
                case BTN_REPLY:
                    Close();
                    if (callback != null)
                        callback.Invoke(true);
                    break;
                case BTN_CLOSE:
                    Close();
                    break;
            }
        }

        #endregion
    }
}
