/*
 * Keeps a queue of prize and notice chat messages and scrolls them one at a time, right to left,
 * across a strip near the top of the screen. Chat events are subscribed only once game data is
 * created; each batch of rows is filtered into the queue and Show is called. Show takes the next
 * message only when none is on screen. OnGUI advances the scroll offset by elapsed time and pulls
 * the next message once the current text has fully left the strip. The reset event clears both the
 * current message and the queue.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Data;
using Data.Classes;

namespace MyGUI
{
    public class BroadcastUI
    {
        public MessageData msg;

        public float ox;
        public Rect rect;

        GUIStyle bgStyle;
        GUIStyle textStyle;

        float lastTime;

        public Queue<MessageData> msgs = new Queue<MessageData>();


        /// <summary>
        /// Pixel width of the current message text, measured in Show; OnGUI compares the scroll
        /// offset against it to decide when the text is gone.
        /// </summary>
        public float textWidth = -1;

        public BroadcastUI()
        {
            rect = new Rect(0, 32, Game.screenWidth, 20);
            bgStyle = new GUIStyle();
            bgStyle.border = new RectOffset(0, 0, 2, 2);
            bgStyle.normal.background = (UnityEngine.Texture2D)Resources.Load("gui/broadcast/bg");

            textStyle = new GUIStyle(GUIStyles.textFieldWhite);
            textStyle.font = GUIStyles.largeFont;
            textStyle.wordWrap = false;

            GameData.OnGameDataCreate += GameData_OnGameDataCreate;
            Game.OnRestStaticValue += Game_OnRestStaticValue;
        }

        void Game_OnRestStaticValue()
        {
            msg = null;
            msgs.Clear();
        }

        void GameData_OnGameDataCreate()
        {
            GameData.gameData.OnChatMessageRecv += gameData_OnChatMessageRecv;
        }

        void gameData_OnChatMessageRecv(GameEventArgs e)
        {
            MessageData[] nodes = DataUtil.PareseArrayNode<MessageData>(e.data, "row");
            foreach (MessageData node in nodes)
            {
                if (node.Type == MessageData.MessageType.Prize || node.Type == MessageData.MessageType.Notice)
                {
                    msgs.Enqueue(node);
                }
            }
            Show();
        }


        void Show()
        {
            if (msg == null && msgs.Count > 0)
            {
                msg = msgs.Dequeue();
                textWidth = GUI2X.CalcSize2X(textStyle, new GUIContent(msg.Data)).x;
                ox = 0;
                lastTime = Time.time;
            }
        }

        public void OnGUI(bool enabled)
        {
            if (msg != null)
            {
                GUI2X.BeginGroup(rect, bgStyle);
                // The offset grows by 50 units per second of real time, so speed does not depend
                // on frame rate; at 0.02 s per frame it moves 1 unit per frame.
                ox += (Time.time - lastTime) * 50;
                lastTime = Time.time;
                // The label starts at the strip's right edge and moves left as ox grows; for
                // example, with a width of 800 and ox of 100, it is drawn at x 700.
                Rect r = new Rect(rect.width - ox, 0, rect.width, rect.height);
                GUI2X.Label(r, msg.Data, textStyle);
                // The text's right edge sits at width - ox + textWidth, so this holds once that
                // edge is past x 0; with a width of 800 and a textWidth of 300, the message ends
                // when ox exceeds 1100.
                if (ox - textWidth > rect.width)
                {
                    msg = null;
                    Show();
                }
                GUI2X.EndGroup();
            }
        }
    }
}
