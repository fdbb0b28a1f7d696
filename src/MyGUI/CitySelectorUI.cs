/*
 * Shows a centred, resizable window that lists the player's cities, optionally including lost
 * cities still in transformation, and reports the chosen city's ID once through a callback before
 * closing. Each frame, OnGUI rebuilds and sorts the list, sizes the window to it and draws through
 * the base window. OnWindow then draws the rows, and OnGUICityItem records a click in
 * selectedCityID. OnGUI reads that field after base.OnGUI returns. A positive ID fires the
 * callback and closes the window, so a city whose ID is 0 can never be reported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Data.Classes;
using UnityEngine;
using Data;

namespace MyGUI
{
    public class CitySelectorUI : WindowUIEx
    {
        CityIcon cityIcon = new CityIcon();

        public delegate void OnCitySelected(int cityID);
        /// <summary>
        /// Optional predicate applied to the player's own cities; null keeps all of them.
        /// </summary>
        private Func<CityData, bool> filter;
        /// <summary>
        /// When true, lost cities whose transformation has not yet ended are appended to the list.
        /// </summary>
        private bool containsLost;

        /// <summary>
        /// Zero means no selection yet; it is set by a click or by auto-selection and consumed in
        /// OnGUI.
        /// </summary>
        private int selectedCityID = 0;
        private const int MaxShow = 4;
        private float oxMin;
        private float ox;

        private List<CityData> cityDatas;
        VList list = new VList(44, 4);

        private OnCitySelected callback;

        public CitySelectorUI(Rect rect, Func<CityData, bool> filter, bool containsLost, OnCitySelected onCitySelected)
            : base(rect, "Select Base")
        {
            this.filter = filter;
            this.containsLost = containsLost;
            this.callback = onCitySelected;
        }

        int listHeight;

        public override bool OnGUI(bool enabled)
        {
            bool close = false;

            // The list is rebuilt every frame, so it tracks changes to the game data and drops
            // lost cities as their transformation time passes.
            cityDatas = (filter == null ? GameData.gameData.userData.Citys.Values : GameData.gameData.userData.Citys.Values.Where(filter)).ToList();
            if (containsLost)
            {
                cityDatas.AddRange(GameData.gameData.userData.LostCitys.Values.Where(i => i.TransEndTime > GameData.gameData.ServerTime));
            }
            // The main city comes first, and the rest follow in ascending CityID order.
            cityDatas.Sort((x, y) => x.IsMain != y.IsMain ? (x.IsMain ? -1 : 1) : x.CityID - y.CityID);

            int count = cityDatas.Count;
            // With nothing to choose, the window closes itself; a single candidate is picked
            // without waiting for a click.
            if (count <= 0)
            {
                Close();
            }
            else if (count == 1 && !IsClosingOrClosed)
            {
                selectedCityID = cityDatas[0].CityID;
            }

            // Each row takes 48 units, clamped to between 2 and 4 visible rows, minus the trailing
            // 4-unit gap. For example, 3 cities give 140, and 10 cities give 4 rows, which is 188.
            listHeight = 48 * Mathf.Clamp(count, 2, MaxShow) - 4;

            // The client area is fixed at 200 wide, with 38 extra units below the list. The outer
            // rect keeps its frame size and is re-centred on the screen.
            Rect r2 = new Rect(client.x, client.y, 200, listHeight + 38);
            this.rect.width = this.rect.width - client.width + r2.width;
            this.rect.x = (Game.screenWidth - this.rect.width) / 2;
            this.rect.height = this.rect.height - client.height + r2.height;
            this.rect.y = (Game.screenHeight - this.rect.height) / 2;

            client = r2;

            close = base.OnGUI(enabled);

            // The selection is handled after the window has drawn so that a click made this frame
            // is seen. It is reset before Close so the callback fires only once.
            if (selectedCityID > 0)
            {
                if (callback != null) callback(selectedCityID);
                selectedCityID = 0;
                Close();
            }

            return close;
        }

        protected override void OnWindow(bool enabled)
        {
            Rect r = new Rect(0, 0, client.width, listHeight);

            list.OnGUI(enabled, r, cityDatas, OnGUICityItem);
            string cmd = OnGUI_Bottom(new string[] { "Close" }, new bool[] { enabled });
            switch (cmd)
            {
                case "Close":
                    Close();
                    break;
            }
        }

        private void OnGUICityItem(bool enabled, Rect clip, Rect r, CityData cityData)
        {
            if (enabled && GUITouch.IsClick)
            {
                // Only clicks on the visible, clipped part of the row count, so partly scrolled
                // rows cannot be hit outside the list.
                if (r.Intersect(clip).Contains(GUI2X.ScreenToGUIPoint(GUITouch.position)))
                {
                    selectedCityID = cityData.CityID;
                }
            }

            // Cities this role owned before are drawn dimmed, and the colour is restored to white
            // after the row.
            if (cityData.OldRoleID == GameData.gameData.userData.RoleID)
            {
                GUI.color = GUIStyles.ColorDark;
            }
            if (cityData.OldRoleID > 0)
            {
                Debug.Log(cityData.OldRoleID + ": " + cityData.OldRoleName);
            }

            GUI2X.BeginGroup(r, frameStyle);
            Rect r2 = new Rect(4, 4, 36, 36);
            cityIcon.OnGUI(r2, cityData.Class);

            r2.x = r2.xMax + 4;
            r2.width = r.width - r2.x - 4;

            // For a city with a former owner, a second line shows the time left until its
            // transformation ends.
            if (cityData.OldRoleID > 0)
            {
                GUI2X.Label(r2, cityData.CityName + "\nTransform Time: " + TimeUtil.getTimeRemainingStr(cityData.TransEndTime), textStyleM);
            }
            else
            {
                GUI2X.Label(r2, cityData.CityName, textStyleM);
            }
            GUI2X.EndGroup();

            if (cityData.OldRoleID == GameData.gameData.userData.RoleID)
            {
                GUI.color = Color.white;
            }
        }
    }
}
