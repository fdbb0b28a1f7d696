/*
 * Runs battles in the background for the server. Start sends a War_Get request, and the matching
 * reply starts a BattleField simulation. Logic advances it up to ten steps per call, uploads the
 * result with War_Result, and requests the next battle. Replies are matched by serial number. When
 * the server has no battle, the request timer waits longer, up to 60000. keepAlive re-sends the
 * request if no reply arrives in time.
 */
using System;
using System.Xml.Linq;
using UnityEngine;
using Data;
using Data.Classes;
using Core;
using Scene.War.Core;

namespace Scene.War
{
    public class BattleProcessor
    {
        global::Core.Timer timer;
        /// <summary>
        /// Re-sends the request when no reply to the last one has come in.
        /// </summary>
        global::Core.Timer keepAlive;

        Scene.War.Core.BattleField battleField;
        Data.Classes.BattleData warData;
        /// <summary>
        /// The current retry wait. It is reset to the default when a battle arrives and grows on
        /// empty replies.
        /// </summary>
        int calcTimeInterval;
        int defaultCalcTimeInterval;
        /// <summary>
        /// Simulation steps taken since the current battle was initialised, reported as the
        /// battle's duration.
        /// </summary>
        int frames = 0;

        string serialNo;
        public BattleProcessor()
        {
            timer = new global::Core.Timer(1, 1);
            keepAlive = new global::Core.Timer(300000, 1);
        }
        /// <summary>
        /// Must run before Logic, which uses battleField. WarCalcTimeLong is multiplied by 1000,
        /// and a zero setting falls back to 60000.
        /// </summary>
        public void Start()
        {
            battleField = new BattleField();

            defaultCalcTimeInterval = GameData.gameData.envData.Params.WarCalcTimeLong * 1000;
            if (defaultCalcTimeInterval == 0)
                defaultCalcTimeInterval = 60000;

            calcTimeInterval = defaultCalcTimeInterval;
            timer.startTime = calcTimeInterval;

            OnTimer();
        }
        public void Stop()
        {
            warData = null;
            timer.Stop();
            keepAlive.Stop();
        }
        public void Logic()
        {
            // A fresh request replaces serialNo, so only the reply to the newest request is
            // accepted.
            if (keepAlive.Logic())
            {
                serialNo = null;
                OnTimer();
            }

            if (timer.Logic())
            {
                OnTimer();
            }
            if (warData != null)
            {
                bool gameover = false;
                int count = 10;
                // At most ten simulation steps per call, stopping early when the battle ends.
                while (count > 0)
                {
                    try
                    {
                        gameover = battleField.Logic();
                    }
                    catch (Exception e)
                    {
                        Debug.Log(e);
                        // When the simulation throws, the battle is dropped and the next request
                        // goes out when the timer fires.
                        warData = null;
                        timer.Reset();
                        timer.Start();
                        return;
                    }
                    frames++;
                    count--;
                    if (gameover)
                    {
                        break;
                    }
                }
                // A finished battle is uploaded right away, and the next one is requested
                // immediately instead of waiting for the timer.
                if (gameover)
                {
                    warData = battleField.Result;
                    UploadResult(warData);
                    warData = null;
                    OnTimer();
                }
            }
        }

        /// <summary>
        /// Also called by BattleFieldScene with its own result. The version and frames sent are
        /// always this processor's. The duration is ceil(frames / 30) + 10. For 905 frames that is
        /// 31 + 10 = 41. Returns the serial number from SendCmd.
        /// </summary>
        public string UploadResult(BattleData warData)
        {
            string key;
            string msg;
            warData.ResultString(out key, out msg);

            Debug.Log(GameCmd.War_Result);

            return GameData.gameData.SendCmd(GameCmd.War_Result, false,
                                warData.WarID, battleField.version, warData.warResult, key, msg, Mathf.CeilToInt(frames / 30f) + 10);
        }
        void OnTimer()
        {
            Debug.Log(GameCmd.War_Get);

            Data.GameData.gameData.OnSendCmdReturn += new GameEventHandler(gameData_OnSendCmdReturn);
             serialNo = GameData.gameData.SendCmd(GameCmd.War_Get, false, battleField.version);
             keepAlive.Reset();
             keepAlive.Start();
        }

        /// <summary>
        /// Replies with another serial are ignored. The new GameEventHandler passed to -= equals
        /// the one subscribed, because delegate equality compares target and method.
        /// </summary>
        void gameData_OnSendCmdReturn(GameEventArgs e)
        {
            if (e.serialNo == serialNo)
            {
                keepAlive.Stop();

                Data.GameData.gameData.OnSendCmdReturn -= new GameEventHandler(gameData_OnSendCmdReturn);
                if (e.code == "0")
                {
                    XElement root = e.data.Element("War");
                    if (root != null)
                    {
                        calcTimeInterval = defaultCalcTimeInterval;
                        warData = new BattleData(root);

                        Debug.Log("War_Get: "+warData.WarID);

                        timer.startTime = calcTimeInterval;

                        battleField.Init(warData);

                        frames = 0;
                    }
                    else
                    {
                        Debug.Log("Empty");
                        // Each empty reply adds 10000 to the wait, capped at 60000. A 30000
                        // default grows to 40000, 50000, then stays at 60000.
                        calcTimeInterval += 10000;
                        if (calcTimeInterval > 60000)
                            calcTimeInterval = 60000;
                        Debug.Log(calcTimeInterval);
                        timer.startTime = calcTimeInterval;

                        timer.Reset();
                        timer.Start();

                    }
                }
                else
                {
                    // On an error code, the request is retried after the current interval
                    // unchanged.
                    timer.Reset();
                    timer.Start();
                }
            }
        }
    }
}
