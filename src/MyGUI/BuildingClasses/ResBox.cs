/*
 * Draws the sidebar panel for a resource-producing building: a countdown title, a description with
 * the collection interval and per-harvest yield, and one button at the bottom. While the next
 * collection time is still ahead, the button opens a purchase popup for extra resources. That
 * popup is sized by summing the yield of every building in the city that produces the same
 * resource. Once the time has passed, the button becomes Harvest, which sends the collect command
 * and listens for its reply by serial number.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Data;
using Data.Classes;

namespace MyGUI.BuildingClasses
{
    public class ResBox : IBuildingView
    {
        public Rect rect = new Rect();
        public Rect boxRect;
        public Rect getRect;

        GUIStyle titleStyle;
        GUIStyle noticeStyle;
        Rect labelRect;
        Rect titleRect;

        float preTime;
        string serialNo;
        string serialno;
        GUIStyle descStyle;
        int buildID;
        int cityID;

        public ResBox(Rect rect, int cityID, int buildID, GUIStyle frameStyle, GUIStyle bannerStyle)
        {
            this.rect = new Rect(rect);
            this.cityID = cityID;
            this.buildID = buildID;
            // The layout is built from both ends. With a height of 300, the title takes 0–20, the
            // button sits at y 274, and the description box starts at 24 with height 274 - 4 - 24
            // = 246.
            getRect = new Rect(0, this.rect.height - 26, this.rect.width, 26);

            titleRect = new Rect(0, 0, rect.width, 20);
            boxRect = new Rect(0, titleRect.y + titleRect.height + 4, rect.width, 0);
            boxRect.height = getRect.y - 4 - boxRect.y;

            // Both styles are built with GUIStyle's copy constructor, so changing fonts and
            // colours here leaves the sidebar's shared banner and frame styles untouched.
            titleStyle = new GUIStyle(bannerStyle);
            titleStyle.font = GUIStyles.midFont;
            titleStyle.alignment = TextAnchor.MiddleCenter;
			titleStyle.normal.textColor = GUIStyles.ColorSp;
            titleStyle.font = GUIStyles.largeFont;

            descStyle = new GUIStyle(frameStyle);
			descStyle.normal.textColor = GUIStyles.ColorNormal;
            descStyle.font = GUIStyles.midFont;
            descStyle.alignment = TextAnchor.UpperLeft;
            descStyle.wordWrap = true;
            descStyle.padding = new RectOffset(8, 8, 8, 8);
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

            // When AddResID is not positive, nothing is drawn inside the group.
            if (buildData.AddResID > 0)
            {
                GUI2X.Label(titleRect, "Next harvest: " + TimeUtil.getTimeRemainingStr(buildData.NextCollectTime), titleStyle);

                // The yield shown is AddResHour scaled by the city's percentage rate and floored.
                // For example, AddResHour 125 at ResCollRate 120 gives floor(150.0) = 150.
                GUI2X.Label(boxRect, buildData.ResData.Desc + " You can collect resources at every "
                    + GameData.gameData.envData.Params.Base_ResCollectTime + " hours.\n\nNext harvest: "
                    + Mathf.FloorToInt(buildData.AddResHour * cityData.ResCollRate / 100f), descStyle);

                GUI.enabled = enabled;

                TimeSpan leftTime = TimeUtil.getTimeRemaining(buildData.NextCollectTime);
                // A positive remaining time means collection is not yet due, so the purchase
                // button is offered instead of Harvest.
                if (leftTime.TotalMilliseconds > 0)
                {
                    if (SoundButton.OnGUI(getRect, "Get More", GUIStyles.button2))
                    {
                        ItemResData resData = null;
                        if (GameData.gameData.envData.ItemRes.TryGetValue(buildData.AddResID, out resData))
                        {
                            int quantity = 0;
                            string resName = resData.Name;
                            // The quantity sums the floored yield of each building in the city
                            // with the same AddResID, this one included. Two such buildings at 150
                            // and one at 75 give 375.
                            foreach (BuildData vBuildData in cityData.Builds.Values)
                            {
                                if (vBuildData.AddResID == buildData.AddResID)
                                {
                                    quantity += Mathf.FloorToInt(vBuildData.AddResHour * cityData.ResCollRate / 100f);
                                }
                            }
                            // The quantity and resource name are passed under brace-delimited
                            // keys, together with the city ID and resource ID.
                            Game.game.popupManager.AddPopup(new ConsumeUI(PointFuncData.FuncIDs.MoreResource,
                                new Dictionary<string, string>{
                                    {"{quantity}", quantity.ToString()},
                                    {"{resName}", resName}},
                                null, cityData.CityID, buildData.AddResID));
                        }
                    }
                }
                else
                {
                    // cmdLock suppresses a second collect request while one is still pending.
                    if (SoundButton.OnGUI(getRect, "Harvest", GUIStyles.button) && !GameData.gameData.cmdLock)
                    {
                        GameData.gameData.OnSendCmdReturn += On_My_CityCollectRes;
                        serialno = GameData.gameData.SendCmd(GameCmd.My_CityCollectRes, true, cityData.CityID, buildData.ID);
                    }
                }
                // GUI.enabled is reset to true only inside the branch that changed it.
                GUI.enabled = true;
            }

            GUI2X.EndGroup();

            // The panel leaves GUI.enabled equal to the caller's enabled flag, not true.
            GUI.enabled = enabled;
        }

        /// <summary>
        /// The handler removes itself when a reply carries the serial number stored by the last
        /// Harvest click.
        /// </summary>
        protected void On_My_CityCollectRes(GameEventArgs e)
        {
            if (e.serialNo == serialno)
            {
                GameData.gameData.OnSendCmdReturn -= On_My_CityCollectRes;
            }
        }

        public void Release()
        {
        }

        #endregion
    }
}
