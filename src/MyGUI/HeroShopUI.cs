using System.Xml.Linq;
using Data;
using Data.Classes;
using UnityEngine;

namespace MyGUI
{
    /// <summary>
    /// One hero offered by the hero shop, with its stats and hiring price, and a Hire button. The
    /// hero is read from a fresh shop list; complete turns true once it is shown, which the
    /// tutorial waits for before it points at Hire (10,246) and then at Close (392,285), so the
    /// window fills the screen and stays open after the hire.
    /// </summary>
    public class HeroShopUI : WindowUIEx
    {
        public static bool complete = false;

        private const string BTN_HIRE = "Hire";
        private const string BTN_CLOSE = "Close";
        private string[] btns = new string[] { BTN_CLOSE };

        private int cityID;
        private int buildID;
        private int heroID;
        private UIResult.Callback callback;
        private HeroData heroData;
        private string serialNo;
        private HeroIcon heroIcon = new HeroIcon();
        private bool hired;

        public HeroShopUI(int cityID, int buildID, int heroID, UIResult.Callback callback)
            : base(new Rect(0, 0, Game.screenWidth, Game.screenHeight), "Hire Hero")
        {
            this.cityID = cityID;
            this.buildID = buildID;
            this.heroID = heroID;
            this.callback = callback;
            complete = false;

            GameData.gameData.OnSendCmdReturn += On_My_HeroShopList;
            serialNo = GameData.gameData.SendCmd(GameCmd.My_HeroShopList, false, cityID);
        }

        /// <summary>
        /// Only the list request is dropped; a hire already sent still completes.
        /// </summary>
        public override void Close()
        {
            base.Close();
            GameData.gameData.OnSendCmdReturn -= On_My_HeroShopList;
        }

        protected void On_My_HeroShopList(GameEventArgs e)
        {
            if (serialNo == e.serialNo)
            {
                GameData.gameData.OnSendCmdReturn -= On_My_HeroShopList;
                if (e.code == "0")
                {
                    foreach (XElement row in e.data.Element("HeroShop").Elements("row"))
                    {
                        HeroData hero = new HeroData(row);
                        if (hero.HeroID == heroID)
                        {
                            heroData = hero;
                            complete = true;
                        }
                    }
                    // The shop has refreshed since its list was drawn; the box reloads it.
                    if (heroData == null)
                    {
                        MessageBox.Show("This hero is no longer in the shop.", null, null, "OK");
                        Close();
                        if (callback != null) callback(new UIResult(UIResult.CMD.Refresh, null));
                    }
                }
            }
        }

        protected void On_My_HeroShopBuy(GameEventArgs e)
        {
            if (serialNo == e.serialNo)
            {
                GameData.gameData.OnSendCmdReturn -= On_My_HeroShopBuy;
                // The hired hero arrives with the User data of the reply; on a failing code Hire
                // stays enabled.
                if (e.code == "0")
                {
                    hired = true;
                    if (callback != null) callback(new UIResult(UIResult.CMD.Refresh, null));
                }
            }
        }

        protected override void OnWindow(bool enabled)
        {
            base.OnWindow(enabled);

            Rect r = new Rect(0, 0, client.width, client.height - 38);
            GUI2X.BeginGroup(r, frameStyle);
            if (heroData != null)
            {
                heroIcon.OnGUI(new Rect(8, 8, 60, 60), heroData.Head, heroData.Quality);
                Rect r2 = new Rect(76, 8, r.width - 84, 20);
                QualityLabel.OnGUI(r2, heroData.HeroName + " (Lv: " + heroData.Level + ")", heroData.Quality, textStyleL);
                // Two columns of stats beside the icon, 20 high each.
                r2 = new Rect(76, 28, 90, 20);
                GUI2X.Label(r2, "HP: " + heroData.HP, textStyleL);
                r2.x = r2.xMax;
                GUI2X.Label(r2, "EP: " + heroData.MP, textStyleL);
                r2 = new Rect(76, r2.yMax, 90, 20);
                GUI2X.Label(r2, "Atk: " + heroData.Attack, textStyleL);
                r2.x = r2.xMax;
                GUI2X.Label(r2, "Def: " + heroData.Armor, textStyleL);
                r2 = new Rect(76, r2.yMax, 90, 20);
                GUI2X.Label(r2, "Str: " + heroData.FightValue, textStyleL);
                r2.x = r2.xMax;
                GUI2X.Label(r2, "Load: " + heroData.MaxBear, textStyleL);
                GUI2X.Label(new Rect(8, r2.yMax + 8, r.width - 16, 20), "Hiring cost: " + heroData.Money + " Gold", textStyleL);
            }
            else
            {
                GUI2X.Label(new Rect(0, 0, r.width, r.height), "Loading...", textStyleM);
            }
            GUI2X.EndGroup();

            GUI.enabled = enabled && heroData != null && !hired && !GameData.gameData.cmdLock;
            if (SoundButton.OnGUI(new Rect(2, 218, 118, 24), BTN_HIRE, GUIStyles.button2))
            {
                GameData.gameData.OnSendCmdReturn += On_My_HeroShopBuy;
                serialNo = GameData.gameData.SendCmd(GameCmd.My_HeroShopBuy, true, cityID, buildID, heroID);
            }
            GUI.enabled = true;

            switch (OnGUI_Bottom(btns, enabled))
            {
                case BTN_CLOSE:
                    Close();
                    break;
            }
        }
    }
}
