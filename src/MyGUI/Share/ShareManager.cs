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
        /// describes opens its share window, which records it in SaveData.UserEvent.
        /// </summary>
        void gameData_OnSendCmdReturn(GameEventArgs e)
        {
            if (e.cmd != GameCmd.My_EventList || e.code != "0" || e.data == null || e.data.Element("EventList") == null)
            {
                return;
            }
            foreach (UserEventData item in e.data.Element("EventList").PareseArrayNode<UserEventData>("row").Where(i => !SaveData.saveData.UserEvent.ContainsKey(i.EventID) && GameData.gameData.envData.EnvUserEvent.ContainsKey(i.EventID)))
            {
                new ShareUI(item.ID, item.EventID, true, true, null).AddToPopup();
            }
        }

        /// <summary>
        /// Called every frame from the city, planet and space scenes. The rate window (its reward is
        /// granted once by the server) is offered once per device: the first time a player
        /// who has finished the tutorial is in one of these scenes with no other window
        /// open.
        /// </summary>
        public void Logic(bool enabled)
        {
            if (!enabled || rateShown || GameData.gameData.userData.CurNewerTask != 0 || Game.game.popupManager.Count > 0)
            {
                return;
            }
            rateShown = true;
            SaveData.saveData.RateShown = true;
            new RateUI().AddToPopup();
        }
    }
}
