using System.Xml.Linq;
using Data;
using Data.Classes;
using UnityEngine;

namespace MyGUI
{
    /// <summary>
    /// One hero offered by the hero shop, with its stats and hiring price, and a Hire button. The
    /// hero is read from a fresh shop list; complete turns true once a hire succeeds, which the
    /// tutorial waits for.
    /// </summary>
    public class HeroShopUI : WindowUIEx
    {
        public static bool complete = false;

        private const string BTN_HIRE = "Hire";
        private const string BTN_CLOSE = "Close";
        private string[] btns = new string[] { BTN_HIRE, BTN_CLOSE };

        private int cityID;
        private int buildID;
        private int heroID;
        private UIResult.Callback callback;
        private HeroData heroData;
        private string serialNo;
        private HeroIcon heroIcon = new HeroIcon();

        public HeroShopUI(int cityID, int buildID, int heroID, UIResult.Callback callback)
            : base(new Rect((Game.screenWidth - 300) / 2, (Game.screenHeight - 200) / 2, 300, 200), "Hire Hero")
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
                // The hired hero arrives with the User data of the reply; on a failing code the
                // window stays open.
                if (e.code == "0")
                {
                    complete = true;
                    Close();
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

            switch (OnGUI_Bottom(btns, enabled && heroData != null && !GameData.gameData.cmdLock, enabled))
            {
                case BTN_HIRE:
                    GameData.gameData.OnSendCmdReturn += On_My_HeroShopBuy;
                    serialNo = GameData.gameData.SendCmd(GameCmd.My_HeroShopBuy, true, cityID, buildID, heroID);
                    break;
                case BTN_CLOSE:
                    Close();
                    break;
            }
        }
    }
}
