/*
 * Lists the heroes that other players have stationed to defend the current city, and lets the
 * player send each one home. On opening, the window fixes cityID to the current city and sends
 * My_CityHelpAgainstList; the reply fills heros, which OnWindow draws through the VList. A
 * confirmed Send Back sends My_CityHelpAgainstKick, and a successful reply to that requests the
 * list again. One serialNo field holds the serial of the latest request, and each reply handler
 * acts only on a reply that carries it.
 */
using Data;
using Data.Classes;
using UnityEngine;

namespace MyGUI
{
    /// <summary>
    /// The heroes that guild-mates sent to help defend the current base. Each row can send its
    /// hero back; the list is fetched on opening and after every send-back.
    /// </summary>
    public class HelpDefUI : WindowUIEx
    {
        /// <summary>
        /// Read once in the constructor, so the list and every send-back use the same city even if
        /// the current city changes while the window is open.
        /// </summary>
        private int cityID;
        private HeroData[] heros = new HeroData[0];
        private VList list = new VList(46, 4);
        private HeroIcon icon = new HeroIcon();
        private string serialNo;

        public HelpDefUI()
            : base(new Rect(0, 0, Game.screenWidth, Game.screenHeight), "Help Defense")
        {
            mono = true;
            cityID = GameData.gameData.userData.curCityID;
            Update();
        }

        /// <summary>
        /// Subscribes, then sends; the handler removes itself when its matching reply arrives, so
        /// each call adds exactly one subscription.
        /// </summary>
        private void Update()
        {
            GameData.gameData.OnSendCmdReturn += On_My_CityHelpAgainstList;
            serialNo = GameData.gameData.SendCmd(GameCmd.My_CityHelpAgainstList, false, cityID);
        }

        public override void Close()
        {
            base.Close();
            GameData.gameData.OnSendCmdReturn -= On_My_CityHelpAgainstList;
            GameData.gameData.OnSendCmdReturn -= On_My_CityHelpAgainstKick;
        }

        protected void On_My_CityHelpAgainstList(GameEventArgs e)
        {
            if (serialNo == e.serialNo)
            {
                GameData.gameData.OnSendCmdReturn -= On_My_CityHelpAgainstList;
                // On a failing code heros keeps its previous rows, so the window goes on showing
                // the last list it received.
                if (e.code == "0")
                {
                    heros = DataUtil.PareseArrayNode<HeroData>(e.data.Element("CityHelpAgainst"), "row");
                }
            }
        }

        protected void On_My_CityHelpAgainstKick(GameEventArgs e)
        {
            if (serialNo == e.serialNo)
            {
                GameData.gameData.OnSendCmdReturn -= On_My_CityHelpAgainstKick;
                if (e.code == "0")
                {
                    Update();
                }
            }
        }

        protected override void OnWindow(bool enabled)
        {
            base.OnWindow(enabled);

            Rect r = new Rect(0, 0, client.width, client.height - 38);
            if (heros.Length > 0)
            {
                list.OnGUI<HeroData>(enabled, r, heros, ItemOnGUI, blankStyle);
            }
            else
            {
                GUI2X.Box(r, string.Empty, blankStyle);
                GUI2X.Label(r, "No guild member is helping to defend this base.", textStyleM);
            }

            if (OnGUI_Bottom(new string[] { "Close" }, enabled) == "Close")
            {
                Close();
            }
        }

        private void ItemOnGUI(bool enabled, Rect clip, Rect itemRect, HeroData data)
        {
            Rect iconRect = new Rect(4, 4, 38, 38);
            Rect r = new Rect(iconRect.xMax + 8, 2, 200, 14);
            // Right-aligned in the row, 80 wide with an 8 margin: in a 300-wide row it spans x 212
            // to 292.
            Rect btnRect = new Rect(itemRect.width - 80 - 8, 10, 80, 26);
            GUI2X.BeginGroup(itemRect, frameStyle);
            icon.OnGUI(iconRect, data.Head, data.Quality);
            QualityLabel.OnGUI(r, data.HeroName + " (Lv: " + data.Level + ")", data.Quality, textStyleL);
            r.y = r.yMax;
            GUI2X.Label(r, "Owner: " + data.RoleName, textStyleL);
            r.y = r.yMax;
            GUI2X.Label(r, "Str: " + data.FightValue + "  Sup: " + data.Popu, textStyleL);

            GUI.enabled = enabled && !GameData.gameData.cmdLock;
            if (SoundButton.OnGUI(btnRect, "Send Back", GUIStyles.button))
            {
                // The city and hero go into the dialog's args and come back in mr.args, which are
                // passed straight on as the command's parameters.
                MessageBox.Show("Send " + data.HeroName + " back?", new object[] { cityID, data.HeroID }, (MessageBox.Result mr) =>
                {
                    if (mr.result == "Yes")
                    {
                        GameData.gameData.OnSendCmdReturn += On_My_CityHelpAgainstKick;
                        serialNo = GameData.gameData.SendCmd(GameCmd.My_CityHelpAgainstKick, true, (object[])mr.args);
                    }
                }, "Yes", "No");
            }
            GUI.enabled = true;
            GUI2X.EndGroup();
        }
    }
}
