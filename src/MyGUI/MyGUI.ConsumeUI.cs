/*
 * Shows a 240 by 160 popup that describes a paid function and lets the player confirm it, open the
 * store, or cancel. Each constructor calls Init, which looks up the function's PointFuncData, has
 * CalPoint work out the price and whether the Point balance covers it, and fills the description
 * placeholders. OnWindow offers OK only when the balance suffices. OK sends the use command with
 * the function ID, the caller's arguments and the elapsed hours, and gameData_OnSendCmdReturn
 * passes the matching reply to the optional callback. Every button press closes the window.
 */
using MyGUI;
using Data;
using Data.Classes;
using UnityEngine;
using System.Collections.Generic;

namespace MyGUI
{
    public class ConsumeUI : WindowUI
    {
        public delegate void Callback(GameEventArgs e);

        const string BTN_PURCHASE = "Purchase";
        const string BTN_OK = "OK";
        const string BTN_CANCEL = "Cancel";
        
        string[] btns = new string[] { BTN_PURCHASE, BTN_OK, BTN_CANCEL };

        GUIStyle textStyle;

        object[] args;

        Callback callback;
        string serialNo;
        bool enough;

        PointFuncData pointFuncData;
        int point;
        int totalPoint;
        int elapsedTime;

        string[] btns2 = new string[] { BTN_PURCHASE, BTN_CANCEL };


        string content;

        /// <summary>
        /// (Game.screenWidth - 240) &gt;&gt; 1 halves the free space to centre the window; e.g.
        /// width 480 gives x 120.
        /// </summary>
        public ConsumeUI(PointFuncData.FuncIDs id, 
            Dictionary<string, string> replArgs,
            Callback callback, params object[] args)
            : base(new Rect((Game.screenWidth - 240) >> 1, (Game.screenHeight - 160) >> 1, 240, 160), "Consume")
        {                        
            // Without a timed cost, the start time is the current local time and timeLong is 0.
            System.DateTime time=System.DateTime.Now;
            Init(id, ref time, 0, replArgs, callback, args);            
        }

        public ConsumeUI(PointFuncData.FuncIDs id, Callback callback, params object[] args)
            : base(new Rect((Game.screenWidth - 240) >> 1, (Game.screenHeight-160) >> 1, 240, 160), "Consume")
        {            
            System.DateTime time = System.DateTime.Now;
            Init(id, ref time, 0, null, callback, args);
        }

        public ConsumeUI(PointFuncData.FuncIDs id, 
            System.DateTime startTime, int timeLong, 
            Callback callback, params object[] args)
            : base(new Rect((Game.screenWidth - 240) >> 1, (Game.screenHeight - 160) >> 1, 240, 160), "Consume")
        {
            Init(id, ref startTime, timeLong, null, callback, args);
        }

        /// <summary>
        /// If the function ID is not configured, the window closes and returns before args,
        /// callback and the price are set.
        /// </summary>
        private void Init(PointFuncData.FuncIDs id, ref System.DateTime startTime,
            int timeLong,
            Dictionary<string, string> replArgs,
            Callback callback, params object[] args)
        {
            textStyle = new GUIStyle();
            textStyle.normal.textColor = Color.white;
            textStyle.alignment = TextAnchor.MiddleLeft;
            textStyle.wordWrap = true;

            if (!GameData.gameData.envData.PointFuncs.TryGetValue(id, out pointFuncData))
            {
                Debug.LogWarning(id + "的消费项目不存在");
                Close();
                return;
            }

            this.args = args;
            this.callback = callback;

            // Must run before the substitutions below, which read point and totalPoint.
            CalPoint(ref startTime, timeLong);

            content = pointFuncData.Desc;
            // Caller replacements run first, so a caller-supplied {point} takes precedence over
            // the computed point.
            if (replArgs != null)
            {
                foreach (var i in replArgs)
                {
                    content = content.Replace(i.Key, i.Value);
                }
            }

            content = content.Replace("{point}", point.ToString());

            // {total} and {off} are filled only when totalPoint is positive; {off} is the percent
            // saved, e.g. price 15 of total 20 gives ceil(25) = 25.
            if (totalPoint > 0)
            {
                content = content.Replace("{total}", totalPoint.ToString());
                content = content.Replace("{off}", Mathf.CeilToInt(100 * (1 - (float)point / (float)totalPoint)).ToString());
            }
        }

        protected override void OnWindow(bool enabled)
        {
            base.OnWindow(enabled);

            string[] useBtns = enough ? btns : btns2;

            string btn = null;
            int bw = 64;
            int bh = 26;

            GUI2X.Label(new Rect(0, 0, client.width, client.height - bh - 8), content, textStyle);


            // Equal gaps around n buttons of width 64: with client.width 232 and three buttons, x
            // = (232 - 192) / 4 = 10.
            int x = (int)((client.width - bw * useBtns.Length) / (useBtns.Length + 1));
            int left = x;
            int top = (int)(client.height - bh);
            for (int i = 0; i < useBtns.Length; i++)
            {
                if (SoundButton.OnGUI(new Rect(left, top, bw, bh), useBtns[i], GUIStyles.button))
                {
                    btn = useBtns[i];
                }
                left += x + bw;
            }

            if (btn != null)
            {
                switch (btn)
                {
                    case BTN_OK:
                        // While a command is in flight OK sends nothing, but the window still
                        // closes below.
                        if (!GameData.gameData.cmdLock)
                        {
                            // Subscribed before sending so the handler is in place for the reply
                            // that serialNo identifies.
                            GameData.gameData.OnSendCmdReturn += new GameEventHandler(gameData_OnSendCmdReturn);
                            var pars = new List<object>();
                            // Command arguments: function ID, then the caller's args in order,
                            // then elapsedTime in hours.
                            pars.Add(pointFuncData.FuncID);
                            pars.AddRange(args);
                            pars.Add(elapsedTime);
                            serialNo = GameData.gameData.SendCmd(GameCmd.My_FuncUse, true, pars.ToArray());
                        }
                        break;

                    case BTN_PURCHASE:
                        new StoreUI().AddToPopup();
                        break;
                }

               btn=null;
               Close();
            }
        }


        private void CalPoint(ref System.DateTime startTime, int timeLong)
        {
            // Only the three completion functions have a timed price; every other function costs
            // its flat Point.
            switch (pointFuncData.FuncID)
            {
                case PointFuncData.FuncIDs.Build_Complete:         
                case PointFuncData.FuncIDs.Unit_Complete:       
                case PointFuncData.FuncIDs.Tech_Complete:
                    // hours = ceil((timeLong - 1) / 3600), so 7200 gives 2 and 7201 gives 3;
                    // elapsedTime is whole server-time hours since startTime. With Point 5, 2
                    // hours and 1 elapsed, total is 20 and the price 15.
                    int hours = Mathf.CeilToInt((timeLong - 1) / 3600f);
                    elapsedTime = (int)(GameData.gameData.ServerTime - startTime).TotalHours;
                    totalPoint = pointFuncData.Point * hours*2;
                    point = pointFuncData.Point * (hours+elapsedTime);
                    Debug.Log(timeLong+", "+hours + ", " + elapsedTime+", "+totalPoint+", "+point);
                    break;

                default:
                    point = pointFuncData.Point;
                    break;
            }

            // A price exactly equal to the balance counts as enough.
            enough = point <= GameData.gameData.userData.Point;
        }

        void gameData_OnSendCmdReturn(GameEventArgs e)
        {
            // Replies to other commands are ignored and the handler stays attached until its own
            // reply; removing it through a new delegate works because delegates compare equal by
            // target and method.
            if (serialNo == e.serialNo)
            {   
                GameData.gameData.OnSendCmdReturn -= new GameEventHandler(gameData_OnSendCmdReturn);
                if (callback != null)
                {
                    callback(e);
                }
            }
        }
    }
}
