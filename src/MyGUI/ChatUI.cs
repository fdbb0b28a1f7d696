/*
 * Implements a singleton, full-screen chat window. Server chat events are parsed into MessageData,
 * and AddMessage files them into three capped histories, one each for the All, Race and Guild
 * tabs; the selected tab decides which history is drawn. Each frame OnWindow draws the tabs and
 * the translation-language label. Below them it draws a drag-scrollable message list that follows
 * the newest line until dragged, the target menu, and an input row. Send on that row runs local
 * commands, enforces the world-chat allowance, or echoes and sends the chat. Static handlers clear
 * the histories on a static reset and re-subscribe the chat event when game data is recreated.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using Data.Classes;
using Data;
using LitJson;


//主界面聊天界面
namespace MyGUI
{
    public class ChatUI : WindowUIEx
    {
        public delegate void Callback();
        public static event Callback OnChatShow;
        public static event Callback OnChatHide;
        public enum Target
        {
            World = 0,
            Race = 1,
            Guild = 2,
            Private = 3,
        }
        enum Tab
        {
            All = 0,
            Race = 1,
            Guild = 2,
        }
        private Tab selectedTab = Tab.All;
        public static Color Color_Race = new Color(000f / 256f, 255f / 256f, 255f / 256f);
        public static Color Color_World = new Color(255f / 256f, 015f / 256f, 015f / 256f);
        public static Color Color_Guild = new Color(127f / 256f, 255f / 256f, 000f / 256f);
        public static Color Color_Sys = new Color(255f / 256f, 255f / 256f, 000f / 256f);
        public static Color Color_Hint = new Color(223f / 256f, 000f / 256f, 000f / 256f);
        public static Color Color_Whisper = new Color(255f / 256f, 0f / 256f, 255f / 256f);  //私聊

        public class ChatRecord
        {
            /// <summary>
            /// oy is the list's scroll offset and stays at or below 0, where negative values shift
            /// content upward. bootom tells the window to keep the newest message in view.
            /// </summary>
            public const int max = 100;
            public float oy = 0f;
            public List<MessageData> msgs = new List<MessageData>();
            public bool bootom = true;

            public void AddMsg(MessageData msg)
            {
                // The oldest message is dropped first, so a list never holds more than max. Adding
                // the 101st message removes index 0 before appending.
                if (msgs.Count >= max)
                {
                    msgs.RemoveAt(0);
                }
                msgs.Add(msg);
            }
        }

        /// <summary>
        /// lastTarget and lastTargetName keep the previous choice, so that cancelling the
        /// private-name dialog can restore it.
        /// </summary>
        Target lastTarget = Target.Race;
        Target curTarget = Target.Race;
        string lastTargetName = string.Empty;
        string targetName = string.Empty;
        ChatRecord msgs_all = new ChatRecord();
        ChatRecord msgs_Race = new ChatRecord();
        ChatRecord msgs_Guild = new ChatRecord();
        ChatRecord curMsgs;

        /// <summary>
        /// The constructor is private, so this static field is the only instance.
        /// </summary>
        public static ChatUI chatUI = new ChatUI();

        //gui
        string inputText = string.Empty;
        GUIStyle textStyle;
        GUIStyle vsBarStyle;
        GUIStyle closeStyle;
        GUIStyle textfieldStyle;

        private ChatUI()
            : base(new Rect(0, 0, Game.screenWidth, Game.screenHeight), "Chat")
        {
            textStyle = new GUIStyle(GUIStyles.textFieldWhite);
            textStyle.font = GUIStyles.midFont;
            textStyle.wordWrap = true;

            vsBarStyle = new GUIStyle();
            vsBarStyle.normal.background = (Texture2D)Resources.Load("gui/scrollBar/vThumb");
            vsBarStyle.border = new RectOffset(0, 0, 4, 4);

            closeStyle = new GUIStyle();
            closeStyle.normal.background = (Texture2D)Resources.Load("gui/button/close");
            closeStyle.overflow = GUI2X.GetRectOffset(new RectOffset(-4, -4, -4, -4));

            textfieldStyle = new GUIStyle();
            textfieldStyle.font = GUIStyles.midFont;
            textfieldStyle.normal.background = (Texture2D)Resources.Load("gui/textfield/bg");
            textfieldStyle.normal.textColor = Color.white;
            textfieldStyle.alignment = TextAnchor.MiddleLeft;
            textfieldStyle.border = new RectOffset(3, 3, 3, 3);
            textfieldStyle.padding = new RectOffset(4, 4, 0, 0);

            curMsgs = msgs_all;

            // The target menu is anchored at the bottom-left of the client area, where the target
            // button is drawn, and its items rise above it.
            targetMenu = new ChatTargetMenu(new Rect(0, client.height - 24, 80, 24));
            // AddEvent subscribes on the current GameData.gameData. GameData_OnGameDataCreate
            // repeats the subscription for each new game data object.
            AddEvent();
        }

        private static void GameData_OnGameDataCreate()
        {
            chatUI.AddEvent();
        }

        static ChatUI()
        {
            // Static field initialisers run before this body, so chatUI already exists when these
            // handlers are attached.
            Game.OnRestStaticValue += Game_OnRestStaticValue;
            GameData.OnGameDataCreate += new GlobalEventHandler(GameData_OnGameDataCreate);
        }

        /// <summary>
        /// 清除数据
        /// </summary>
        static void Game_OnRestStaticValue()
        {
            // Only the message lists are cleared. Scroll offsets, the selected tab and the chat
            // target are left as they were.
            chatUI.msgs_all.msgs.Clear();
            chatUI.msgs_Race.msgs.Clear();
            chatUI.msgs_Guild.msgs.Clear();
        }

        Texture2D adImg;
        string adUrl;
        bool doDrag;

        protected override void OnShow()
        {
            base.OnShow();
            if (OnChatShow != null) OnChatShow();

            // The ad is requested only on the iPhone player. loadAd stays true until the coroutine
            // ends, so overlapping requests are not started.
            if (!loadAd && Application.platform == RuntimePlatform.IPhonePlayer)
            {
                Game.game.StartCoroutine(_GetAD());
            }
        }
        bool loadAd;
        IEnumerator _GetAD()
        {
            loadAd = true;
            WWW http = new WWW(GameData.gameData.gameServer + "/ad/Ad.ashx");
            // Execution resumes after the request finishes, whether it succeeded or not.
            yield return http;
            try
            {
                adImg = null;
                adUrl = null;
                JsonData json = JsonMapper.ToObject(http.text);
                // A positive code means an ad is present, and the link and base64 image are read
                // from the JSON. LoadImage resizes the texture from its initial 78×227 to the
                // decoded image's size.
                int code = Convert.ToInt32(json["code"].ToString());
                if (code > 0)
                {
                    adUrl = json["link"].ToString();
                    adImg = new Texture2D(78, 227);
                    adImg.LoadImage(Convert.FromBase64String(json["img"].ToString()));
                }
            }
            catch (Exception e)
            {
                // Any failure in parsing, field lookup or image decoding leaves no ad, and the
                // exception is logged.
                adImg = null;
                adUrl = null;
                Debug.Log(e);
            }
            // Resetting the flag lets the next OnShow fetch again.
            loadAd = false;
        }

        public override void Close()
        {
            base.Close();
            if (OnChatHide != null) OnChatHide();
        }

        void AddEvent()
        {
            GameData.gameData.OnChatMessageRecv += gameData_OnChatMessageRecv;
        }

        public void Dispose()
        {
            GameData.gameData.OnChatMessageRecv -= gameData_OnChatMessageRecv;
        }

        /// <summary>
        /// Chat messages are coloured by receiver type, while system and hint messages get fixed
        /// colours. Any other type, or an unlisted receiver type, breaks out of the switch to
        /// white.
        /// </summary>
        public Color GetColor(MessageData msg)
        {
            switch (msg.Type)
            {
                case MessageData.MessageType.Chat:
                    switch (msg.recverType)
                    {
                        case MessageData.RecverType.Race:
                            return Color_Race;
                        case MessageData.RecverType.Guild:
                            return Color_Guild;
                        case MessageData.RecverType.World:
                            return Color_World;
                        case MessageData.RecverType.Whisper:
                            return Color_Whisper;
                    }
                    break;
                case MessageData.MessageType.SYS:
                    return Color_Sys;
                case MessageData.MessageType.Hint:
                    return Color_Hint;
            }
            return Color.white;

        }
        void gameData_OnChatMessageRecv(GameEventArgs e)
        {
            // Each "row" node in the event data becomes one MessageData, added in order.
            MessageData[] msgs = DataUtil.PareseArrayNode<MessageData>(e.data, "row");
            foreach (MessageData data in msgs)
            {
                AddMessage(data);
            }
            
        }

        public void AddMessage(MessageData msg)
        {
            // The Race tab collects race, world and whisper chats, and the Guild tab collects
            // guild, world and whisper chats. The All tab gets only chats plus system and hint
            // messages. Types not listed are stored nowhere, yet the sound still plays.
            switch (msg.Type)
            {
                case MessageData.MessageType.Chat:
                    msgs_all.AddMsg(msg);
                    switch (msg.recverType)
                    {
                        case MessageData.RecverType.Race:
                            msgs_Race.AddMsg(msg);
                            break;
                        case MessageData.RecverType.Guild:
                            msgs_Guild.AddMsg(msg);
                            break;
                        case MessageData.RecverType.World:
                            msgs_Race.AddMsg(msg);
                            msgs_Guild.AddMsg(msg);
                            break;
                        case MessageData.RecverType.Whisper:
                            msgs_Race.AddMsg(msg);
                            msgs_Guild.AddMsg(msg);
                            break;
                    }
                    break;
                case MessageData.MessageType.SYS:
                case MessageData.MessageType.Hint:
                    msgs_all.AddMsg(msg);
                    msgs_Race.AddMsg(msg);
                    msgs_Guild.AddMsg(msg);
                    break;
            }

            Game.sfxSource.PlayOneShot(Sound.chatMsg);
        }

        ChatTargetMenu targetMenu;

        protected override void OnGUIStart(bool enabled)
        {
            // The close button is disabled while the target menu is open.
            GUI.enabled = enabled && !targetMenu.Visible;
            if (SoundButton.OnGUI(new Rect(rect.width - 4 - 24 - 4, 0, 24 + 4, 24 + 4), string.Empty, closeStyle))
            {
                Close();
            }
            GUI.enabled = true;

            // The banner is shown only once both image and link have loaded. Its rightmost 30
            // pixels do not open the link.
            if (adImg != null && !string.IsNullOrEmpty(adUrl))
            {
                Rect rect = new Rect(this.rect.width - 230 - 30, 4, 230, 23);
                GUI2X.DrawTexture(rect, adImg);

                if (enabled && GUITouch.IsGUIRectClick(new Rect(rect.x, rect.y, rect.width - 30, rect.height)))
                {
                    NativeBinding.openUrl(adUrl);
                }
            }
        }
        protected override void OnWindow(bool enabled)
        {
            base.OnWindow(enabled);

            // While the target menu is open, enabledNoMenu disables the tabs, scrolling and the
            // input row.
            bool enabledNoMenu = enabled && !targetMenu.Visible;

            Rect rect = new Rect(0, 0, client.width, 16 + 4);
            GUI2X.BeginGroup(rect);
            GUI.enabled = enabledNoMenu;
            Rect r = new Rect(0, 0, 80, rect.height);

            if (SoundToggle.OnGUI(r, selectedTab == Tab.All, Tab.All.ToString(), GUIStyles.button))
            {
                selectedTab = Tab.All;
                curMsgs = msgs_all;
            }
            r.x = r.xMax + 4;
            if (SoundToggle.OnGUI(r, selectedTab == Tab.Race, Tab.Race.ToString(), GUIStyles.button))
            {
                selectedTab = Tab.Race;
                curMsgs = msgs_Race;
            }
            r.x = r.xMax + 4;

            if (SoundToggle.OnGUI(r, selectedTab == Tab.Guild, Tab.Guild.ToString(), GUIStyles.button))
            {
                selectedTab = Tab.Guild;
                curMsgs = msgs_Guild;
            }
            GUI.enabled = true;

            r.x = r.xMax + 4;
            r.width = client.width - r.x;
            GUI2X.Box(r, string.Empty, blankStyle);

            if (enabled && GUITouch.IsClick)
            {
                // A 10×10 hotspot lies 150 pixels left of and 28 above the language box. Tapping
                // it opens the language picker, and choosing a different language clears the
                // Translate cache.
                Rect pickerRect = new Rect(r.x - 150, r.y - 24 - 4, 10, 10);
                if (pickerRect.Contains(GUI2X.ScreenToGUIPoint(GUITouch.position)))
                {
                    new SelectTransLanUI((lan) =>
                    {
                        if (Translate.toLang != lan)
                        {
                            Translate.toLang = lan;
                            Translate.Clear();
                        }
                    }).AddToPopup();
                }
            }
            GUI2X.Label(r, Translate.toLang, textStyleR);
            GUI2X.EndGroup();

            // The message area starts 4 below the tab row and leaves 28 pixels at the bottom for
            // the input row.
            rect.y = rect.yMax + 4;
            rect.height = client.height - rect.y - 24 - 4;

            if (enabledNoMenu)
            {
                // A drag starts only with a press inside the list and ends on release. Dragging
                // shifts oy and stops the list from following new messages.
                if (GUITouch.IsDown)
                {
                    if (rect.Contains(GUI2X.ScreenToGUIPoint(GUITouch.position)))
                    {
                        doDrag = true;
                    }
                }
                if (doDrag && !GUITouch.IsDownOrHold)
                    doDrag = false;

                if (doDrag && GUITouch.IsDrag)
                {
                    curMsgs.oy += GUITouch.DragDelta.y;
                    curMsgs.bootom = false;
                }
            }
            else
            {
                doDrag = false;
            }

            
           
            float ContentHeight = 0;

            GUI2X.BeginGroup(rect, bannerStyle);
            Rect r2 = new Rect(4, 4, rect.width - 4, rect.height - 8);
            GUI2X.BeginGroup(r2);

            Dictionary<MessageData, float> heights = new Dictionary<MessageData, float>();
            // oy is clamped to 0 or below, so content cannot scroll down past its top.
            curMsgs.oy = Mathf.Min(curMsgs.oy, 0);
            foreach (MessageData data in curMsgs.msgs)
            {
                float h = GUI2X.CalcHeight2X(textStyle, new GUIContent(data.msg), r2.width);
                heights.Add(data, h);

                ContentHeight += h;
            }

            // Short content is pinned to the top. Otherwise, with a 300-high view and 500 of
            // content, dragging to oy -250 puts the bottom at 250 ≤ 300. That sets bootom, which
            // snaps oy to 300 - 500 = -200.
            if (ContentHeight < r2.height)
            {
                curMsgs.oy = 0;
            }
            else
            {
                float contentBottom = curMsgs.oy + ContentHeight;
                if (contentBottom <= r2.height)
                {
                    curMsgs.bootom = true;
                }
                if (curMsgs.bootom)
                {
                    curMsgs.oy = r2.height - ContentHeight;
                }
            }

            Rect r5 = new Rect(0, 0, r2.width, r2.height);
            Rect r4 = new Rect(0, curMsgs.oy, r2.width, 0);
            foreach (MessageData data in curMsgs.msgs)
            {
                r4.height = heights[data];

                // Only messages that overlap the visible area are drawn. The shared style's colour
                // is set per message just before each label.
                if (r5.IntersectsWith(r4))
                {
                    textStyle.normal.textColor = GetColor(data);
                    GUI2X.Label(r4, data.msg, textStyle);
                }

                r4.y += r4.height;
            }
            GUI2X.EndGroup();

            if (ContentHeight > r2.height)
            {
                // The thumb's position is -oy × viewHeight / ContentHeight and its height is
                // viewHeight² / ContentHeight. A 300 view over 600 of content at oy -300 gives a
                // thumb at 150 with height 150.
                GUI2X.Box(new Rect(r2.xMax - 6, r2.y + (-curMsgs.oy * r2.height / ContentHeight), 6, r2.height * r2.height / ContentHeight), string.Empty, vsBarStyle);
            }

            GUI2X.EndGroup();

            GUI.enabled = enabled;
            // Choosing Private opens the name dialog. A null name from Cancel restores the
            // previous target and name, and otherwise the name is stored.
            targetMenu.OnGUI((item) =>
                {
                    lastTarget = curTarget;
                    curTarget = item;

                    if (curTarget == Target.Private)
                    {
                        lastTargetName = targetName;
                        new ChatTargetUI(targetName, (name) =>
                        {
                            if (name == null)
                            {
                                curTarget = lastTarget;
                                targetName = lastTargetName;
                            }
                            else
                            {
                                targetName = name;
                            }
                        }).AddToPopup();
                    }

                });
            GUI.enabled = true;

            rect.y = client.height - 24;
            rect.height = 24;
            GUI2X.BeginGroup(rect);
            GUI.enabled = enabledNoMenu;
            r = new Rect(0, 0, 80, rect.height);
            int worldChatCount = 0;
            IDCountData worldChatItem;
            // The world allowance is the count of item 10651 in the user's items. It stays 0 when
            // that item is absent or the target is not World.
            if (curTarget == Target.World)
            {
                if (GameData.gameData.userData.Items.TryGetValue(10651, out worldChatItem))
                {
                    worldChatCount = worldChatItem.Count;
                }
            }
            // The target button shows the whisper name for Private, the target plus its allowance
            // in brackets for World, and the target name otherwise.
            if (SoundButton.OnGUI(r, curTarget == Target.Private ? targetName : curTarget == Target.World ? curTarget.ToString() + " (" + worldChatCount + ")" : curTarget.ToString(), GUIStyles.button))
            {
                targetMenu.Visible = true;
            }

            // Enter sends only while the field named "Text" has keyboard focus.
            bool returnKey = Event.current.Equals(Event.KeyboardEvent("return"));

            r.x = r.xMax + 2;
            r.width = client.width - r.x - 60 - 2;
            GUI.SetNextControlName("Text");
            inputText = GUI2X.TextField(r, inputText, textfieldStyle);

            r.x = r.xMax + 2;
            r.width = 60;
            if (SoundButton.OnGUI(r, "Send", GUIStyles.button) || (GUI.GetNameOfFocusedControl() == "Text" && returnKey))
            {
                if (!string.IsNullOrEmpty(inputText))
                {
                    // "/cls" clears only the list of the selected tab and sends nothing.
                    if (inputText == "/cls")
                    {
                        switch (selectedTab)
                        {
                            case Tab.All:
                                msgs_all.msgs.Clear();
                                break;
                            case Tab.Guild:
                                msgs_Guild.msgs.Clear();
                                break;
                            case Tab.Race:
                                msgs_Race.msgs.Clear();
                                break;
                        }

                        inputText = string.Empty;
                    }
                    else if (inputText.StartsWith("/equipadd", StringComparison.OrdinalIgnoreCase))
                    {
                        // The prefix match ignores case, and the text after the 9-character prefix
                        // is parsed. "/equipadd 123" yields " 123", and int.Parse's default style
                        // accepts the surrounding spaces, giving 123.
                        int equipid = int.Parse(inputText.Substring(9));
                        GameData.gameData.SendCmd(GameCmd.My_EquipNew, false, equipid);
                        inputText = string.Empty;
                    }
                    else if (curTarget == Target.World && worldChatCount == 0)
                    {
                        // With no world allowance, the purchase popup opens and the typed text is
                        // kept.
                        new ConsumeUI(PointFuncData.FuncIDs.Buy_WorldChat, null).AddToPopup();
                    }
                    else
                    {
                        // The message is added locally through AddMessage first, then sent using
                        // its RecverString and the typed text.
                        MessageData msg = new MessageData();
                        msg.Sender = GameData.gameData.userData.RoleName;
                        msg.SendID = GameData.gameData.userData.RoleID;
                        msg.SendClass = GameData.gameData.userData.Race;
                        msg.Data = inputText;
                        msg.Type = MessageData.MessageType.Chat;
                        
                        switch (curTarget)
                        {
                            case Target.World:
                                msg.recverType = MessageData.RecverType.World;
                                break;
                            case Target.Guild:
                                msg.recverType = MessageData.RecverType.Guild;
                                break;
                            case Target.Private:
                                msg.recverType = MessageData.RecverType.Whisper;
                                msg.Recver = targetName;
                                break;
                            case Target.Race:
                                msg.recverType = MessageData.RecverType.Race;
                                break;
                        }
                        AddMessage(msg);
                        GameData.gameData.SendCmd(GameCmd.Chat_Send, false, msg.RecverString, inputText);
                        inputText = string.Empty;
                    }
                }
            }
            GUI.enabled = true;
            GUI2X.EndGroup();
        }

        public void Show()
        {
            nextState = State.Showing;
        }

        /// <summary>
        /// 获取最近的一条聊天记录
        /// </summary>
        /// <returns></returns>
        public MessageData GetLastChatRecord()
        {
            // This is the newest entry in the All history, or null when it is empty.
            MessageData data = null;
            //返回最近的聊天记录
            if (msgs_all.msgs.Count > 0)
            {
                data = msgs_all.msgs[msgs_all.msgs.Count - 1];
            }

            return data;
        }
    }
}
