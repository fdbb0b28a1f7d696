using System.Collections.Generic;
using System.Linq;
using Data;
using Data.Classes;

namespace MyGUI.Share
{
    /// <summary>
    /// Drives the share prompts that no button opens: the rate window (RateUI), and the event share
    /// (ShareUI) of each user event the server announces. The daily share has its own button
    /// (SystemBtns), and events already shown are shared again from TaskUI.
    /// </summary>
    public class ShareManager
    {
        public static ShareManager instance = new ShareManager();

        bool rateShown;
        List<UserEventData> events = new List<UserEventData>();

        /// <summary>
        /// Called once at start-up; reads whether this device has already been offered the rate
        /// window.
        /// </summary>
        public void Init()
        {
            rateShown = SaveData.saveData.RateShown;
            GameData.OnGameDataCreate -= GameData_OnGameDataCreate;
            GameData.OnGameDataCreate += GameData_OnGameDataCreate;
        }

        void GameData_OnGameDataCreate()
        {
            GameData.gameData.OnEventChange += gameData_OnEventChange;
            GameData.gameData.OnSendCmdReturn += gameData_OnSendCmdReturn;
        }

        /// <summary>
        /// A heartbeat's User/EventChange asks for the user's event list.
        /// </summary>
        void gameData_OnEventChange(GameEventArgs e)
        {
            GameData.gameData.SendCmd(GameCmd.My_EventList, false);
        }

        /// <summary>
        /// Each listed event (EventList/row) that this device has not shown yet and that Env
        /// describes waits for Logic to open its share window, which records it in
        /// SaveData.UserEvent.
        /// </summary>
        void gameData_OnSendCmdReturn(GameEventArgs e)
        {
            if (e.cmd != GameCmd.My_EventList || e.code != "0" || e.data == null || e.data.Element("EventList") == null)
            {
                return;
            }
            foreach (UserEventData item in e.data.Element("EventList").PareseArrayNode<UserEventData>("row").Where(i => !SaveData.saveData.UserEvent.ContainsKey(i.EventID) && GameData.gameData.envData.EnvUserEvent.ContainsKey(i.EventID)))
            {
                events.Add(item);
            }
        }

        /// <summary>
        /// Called every frame from the city, planet and space scenes. Once the player has finished
        /// the tutorial and no other window is open, the waiting event shares open one at a time;
        /// then the rate window (its reward is granted once by the server) is offered once per
        /// device.
        /// </summary>
        public void Logic(bool enabled)
        {
            if (!enabled || GameData.gameData.userData.CurNewerTask != 0 || Game.game.popupManager.Count > 0)
            {
                return;
            }
            if (events.Count > 0)
            {
                UserEventData item = events[0];
                events.RemoveAt(0);
                if (!SaveData.saveData.UserEvent.ContainsKey(item.EventID))
                    new ShareUI(item.ID, item.EventID, true, true, null).AddToPopup();
                return;
            }
            if (rateShown)
            {
                return;
            }
            rateShown = true;
            SaveData.saveData.RateShown = true;
            new RateUI().AddToPopup();
        }
    }
}
