/*
 * Shows a guild's details fetched from the server in a 280 by 180 centred window, with Close and
 * Join buttons. The constructor subscribes to command returns before sending the Guild_Info
 * request, and the handler accepts only the reply whose serial number matches, unsubscribing then;
 * Close also unsubscribes. Join is enabled only when the player has no guild, owns a finished
 * building of the race-specific kind, the reply has arrived and the guild's class matches the
 * player's race.
 */
using UnityEngine;
using Data;
using Data.Classes;

namespace MyGUI
{
    public class InfoGuildUI: WindowUIEx
    {
        private Rect closeRect;
        private Rect blankRect;
        private Rect lineRect;
        private Rect dataRect;
        private Rect joinRect;
        private string serialNo;
        private GuildInfoData guildData;
        private bool canJoin;

        public InfoGuildUI(int guildID)
        {
            Rect rect;
            rect = new Rect();
            rect.width = 280;
            rect.height = 180;
            rect.x = Mathf.FloorToInt((Game.screenWidth - rect.width) / 2);
            rect.y = Mathf.FloorToInt((Game.screenHeight - rect.height) / 2);
            Init(rect, string.Empty);

            // The handler is attached before the request goes out, so a reply raised while SendCmd
            // runs is still received.
            GameData.gameData.OnSendCmdReturn += On_Guild_Info;
            this.serialNo = GameData.gameData.SendCmd(GameCmd.Guild_Info, false, guildID);

            this.canJoin = false;
            if(GameData.gameData.userData.GuildID == 0)
            {
                // Races 1, 2 and 3 require building resources 71006, 72006 and 73006; any other
                // race gets -1.
                int requireBuild = GameData.gameData.userData.Race == 1 ? 71006 : (GameData.gameData.userData.Race == 2 ? 72006 : (GameData.gameData.userData.Race == 3 ? 73006 : -1));
                foreach(CityData city in GameData.gameData.userData.Citys.Values)
                {
                    foreach(BuildData build in city.Builds.Values)
                    {
                        // A building still under construction or waiting to build does not count;
                        // the first qualifying one stops both loops.
                        if(build.BuildRes == requireBuild && build.Status != BuildData.BuildStatus.Building && build.Status != BuildData.BuildStatus.BuildWait)
                        {
                            this.canJoin = true;
                            break;
                        }
                    }
                    if(this.canJoin)
                    {
                        break;
                    }
                }
            }
        }

        public override void Close()
        {
            base.Close();
            GameData.gameData.OnSendCmdReturn -= On_Guild_Info;
        }

        protected override void Init(Rect rect, string title)
        {
            base.Init(rect, title);
            // Layout runs from the bottom right: Close is 80 by 26 in the corner, Join sits 4
            // units to its left, a blank strip fills the rest of that row, a 4-high line sits 8
            // above, and the data panel fills everything above the line less 4.
            this.closeRect = new Rect(this.client.width - 80, this.client.height - 26, 80, 26);
            this.joinRect = new Rect(this.closeRect.x - 80 - 4, this.closeRect.y, 80, 26);
            this.blankRect = new Rect(0, this.closeRect.y, this.joinRect.x - 4, 26);
            this.lineRect = new Rect(0, this.closeRect.y - 8, this.client.width, 4);
            this.dataRect = new Rect(0, 0, this.client.width, this.lineRect.y - 4);
        }

        protected override void OnWindow(bool enabled)
        {
            base.OnWindow(enabled);

            GUI2X.BeginGroup(this.dataRect, this.frameStyle);
            if(this.guildData != null)
            {
                // Rows are 16 units high, starting 4 units down, and each draws its caption
                // left-aligned and its value right-aligned in the same rect.
                Rect rect = new Rect(8, 4, this.dataRect.width - 16, 16);
                GUI2X.Label(rect, "Leader: ", this.textStyleL);
                GUI2X.Label(rect, this.guildData.Master, this.textStyleR);
                rect.y += rect.height;
                GUI2X.Label(rect, "Member: ", this.textStyleL);
                GUI2X.Label(rect, this.guildData.NowCount + "/" + this.guildData.MaxCount, this.textStyleR);
                rect.y += rect.height;
                GUI2X.Label(rect, "Rank: ", this.textStyleL);
                GUI2X.Label(rect, this.guildData.Order.ToString(), this.textStyleR);
                rect.y += rect.height;
                GUI2X.Label(rect, "Exp: ", this.textStyleL);
                GUI2X.Label(rect, this.guildData.Exp.ToString(), this.textStyleR);
                rect.y += rect.height;
                GUI2X.Label(rect, "Race: ", this.textStyleL);
                GUI2X.Label(rect, DataUtil.ClassToName(this.guildData.Class), this.textStyleR);
            }
            GUI2X.EndGroup();

            GUI2X.Box(this.lineRect, string.Empty, this.lineStyle);
            GUI2X.Box(this.blankRect, string.Empty, this.blankStyle);

            GUI.enabled = enabled;
            if(SoundButton.OnGUI(this.closeRect, "Close", GUIStyles.button))
            {
                this.Close();
            }

            GUI.enabled = enabled && this.canJoin && this.guildData != null && this.guildData.Class == GameData.gameData.userData.Race;
            if(SoundButton.OnGUI(this.joinRect, "Join", GUIStyles.button))
            {
                Game.game.popupManager.AddPopup(new GuildApplyUI(this.guildData.GuildID));
            }
        }

        protected void On_Guild_Info(GameEventArgs e)
        {
            if(this.serialNo == e.serialNo)
            {
                GameData.gameData.OnSendCmdReturn -= On_Guild_Info;
                // A non-zero code leaves guildData null, so the data panel stays empty and Join
                // stays disabled.
                if(e.code == "0")
                {
                    this.guildData = new GuildInfoData(e.data.Element("GuildInfo"));
                    this.title = this.guildData.Name;
                }
            }
        }
    }
}
