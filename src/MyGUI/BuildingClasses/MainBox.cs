/*
 * Draws the sidebar panel for the base's main building. It shows a scrolling description with
 * durability and repair cost at the top, and a Repair button and a Transpot button stacked along
 * the bottom. The constructor lays out the three sub-rects from the bottom up, and OnGUI draws
 * them inside a group each frame from the CityData and BuildData it is handed. Pressing Repair
 * subscribes On_My_CityRepairStrong to the command-return event and stores the returned serial
 * number, and the handler unsubscribes once the matching reply arrives.
 */
using UnityEngine;
using Data;
using Data.Classes;

namespace MyGUI.BuildingClasses
{
    public class MainBox : IBuildingView
    {
        public Rect rect = new Rect();		
		public Rect boxRect;			//简介区域
        public Rect transpotRect;		//运送区域
        public Rect  repairRect;		//修理区域

        int cityID;						//城市ID
		
		Rect labelRect;		
		GUIStyle noticeStyle;
		float preTime;
        string serialNo;
        string serialno;
        GUIStyle descStyle;
        GUIStyle frameStyle;
        ScrollLabel label;

        public MainBox(Rect rect, int cityID, GUIStyle frameStyle, GUIStyle bannerStyle)
        {
            this.cityID = cityID;
            this.rect = new Rect(rect);

            // These rects are relative to the group opened in OnGUI. With a height of 300,
            // transpot sits at y 274, repair at 274 - 26 - 4 = 244, and the description box runs
            // from 0 with height 244 - 4 = 240.
            transpotRect = new Rect(0, this.rect.height - 26, this.rect.width, 26);
            repairRect = new Rect(0, transpotRect.y - 26 - 4, this.rect.width, 26);

            boxRect = new Rect(0, 0, rect.width, 0);
            boxRect.height = repairRect.y - 4 - boxRect.y;

			descStyle = new GUIStyle (GUIStyles.textFieldWhite);
			descStyle.alignment = TextAnchor.UpperLeft;

            this.frameStyle = frameStyle;
            label = new ScrollLabel();
        }

		#region IBuildingView 成员

		public float X
		{
			get { return rect.x; }
			set { rect.x = value; }
		}

		public float Y
		{
			get { return rect.y; }
			set { rect.y = value; }
		}

		public float Width
		{
			get { return rect.width; }
			set { rect.width = value; }
		}

		public float Height
		{
			get { return rect.height; }
			set { rect.height = value; }
		}

		public void OnGUI(CityData cityData, BuildData buildData, bool enabled)
		{
			GUI2X.BeginGroup(rect);

            string labelInfo= buildData.ResData.Desc + "\nDurability is the defence quality of your base, if it below 0, your base will be captured by enemy.";
            // At full durability the repair cost is shown as 0 instead of the city's
            // RepairStrongMoney.
            if (cityData.Strong == cityData.MaxStrong)
            {
                labelInfo += "\n\nDurability: " + cityData.Strong + "/" + cityData.MaxStrong + "\nRepair Gold: 0";
            }
            else
            {
                labelInfo += "\n\nDurability: " + cityData.Strong + "/" + cityData.MaxStrong + "\nRepair Gold: " + cityData.RepairStrongMoney;
            }

            label.OnGUI(boxRect, labelInfo, new RectOffset(8, 8, 8, 8),
                frameStyle, descStyle, enabled);
			
			// Repair is clickable only when the caller enables the panel and durability is below
			// its maximum.
			GUI.enabled = enabled&&cityData != null &&cityData.Strong < cityData.MaxStrong;

            // cmdLock suppresses a new request while one is pending, and the stored serial number
            // lets the handler pick out this request's reply.
            if (SoundButton.OnGUI(repairRect, "Repair", GUIStyles.button) && !GameData.gameData.cmdLock)
			{
				GameData.gameData.OnSendCmdReturn += On_My_CityRepairStrong;
                serialno = GameData.gameData.SendCmd(GameCmd.My_CityRepairStrong, true, cityData.CityID);
			}

            // Transport needs the player to own more than one city.
            GUI.enabled = enabled && GameData.gameData.userData.Citys.Count > 1;
            if (SoundButton.OnGUI(transpotRect, "Transpot", GUIStyles.button))
            {
                Game.game.popupManager.AddPopup(new TranspotUI(cityData));
            }
			
			// GUI.enabled is reset to true so that controls drawn after this panel are not left
			// disabled.
			GUI.enabled = true;
			GUI2X.EndGroup();
		}

        /// <summary>
        /// The handler removes itself only for a reply whose command and serial both match the last
        /// repair request, so unrelated replies leave the subscription in place.
        /// </summary>
        protected void On_My_CityRepairStrong(GameEventArgs e)
        {
            if (e.cmd == GameCmd.My_CityRepairStrong && e.serialNo == serialno)
            {
                GameData.gameData.OnSendCmdReturn -= On_My_CityRepairStrong;
            }
        }

		public void Update()
		{
		}
		
		public void Release()
		{
		}
		
		#endregion
	}
}
