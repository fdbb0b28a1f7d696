using Data;

namespace MyGUI.Share
{
    /// <summary>
    /// Drives the share prompts that no button opens: the rate window (RateUI). The daily and event
    /// shares have their own buttons (SystemBtns, TaskUI).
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
        }

        /// <summary>
        /// Called every frame from the city, planet and space scenes. The rate window (its reward is
        /// granted once by the server) is offered once per device: the first time a logged-in
        /// player who has finished the tutorial is in one of these scenes with no other window
        /// open.
        /// </summary>
        public void Logic(bool enabled)
        {
            if (!enabled || rateShown)
            {
                return;
            }
            GameData gameData = GameData.gameData;
            if (!gameData.Logined || gameData.userData == null || gameData.userData.CurNewerTask != 0 || Game.game.popupManager.Count > 0)
            {
                return;
            }
            rateShown = true;
            SaveData.saveData.RateShown = true;
            new RateUI().AddToPopup();
        }
    }
}
