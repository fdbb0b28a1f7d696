/*
 * Draws the top status bar, a strip 28 pixels high across the screen. It shows the two resources
 * 10001 and 10002, gold, points, population and action points, plus the player's name and level,
 * and each one can be tapped to open an info popup. OnGUI reads the current city and user data on
 * every call, lays the values out in slots 57 pixels apart, and turns a count red when it reaches
 * its limit. A tap opens a popup only when the bar is enabled, the tap falls inside the slot's
 * touch area, and the caller's invalidRect does not overlap the slot. IsOver lets callers test
 * whether a point lies on the bar.
 */
using System;
using UnityEngine;
using Data;
using Data.Classes;


namespace MyGUI
{
    public class TopBarUI
    {
        /// <summary>
        /// The width comes from Game.screenWidth when the bar is constructed; OnGUI never resizes
        /// this rect.
        /// </summary>
        Rect rect = new Rect(0, 0, Game.screenWidth, 28);
        GUIStyle bgStyle;
        GUIStyle tileTextStyle;
        GUIStyle tileTextStyle2;

        public TopBarUI()
        {
            bgStyle = new GUIStyle();
            bgStyle.normal.background = GUI2X.Load("gui/city/topBar");
            // The 312-pixel left border of the background, scaled through GUI2X.GetRectOffset, is
            // not stretched, while the rest fills the screen width.
            bgStyle.border = GUI2X.GetRectOffset(new RectOffset(312, 4, 0, 0));

            tileTextStyle = new GUIStyle();
            tileTextStyle.normal.textColor = Color.white;
            tileTextStyle.font = GUIStyles.smallFont;
            tileTextStyle.alignment = TextAnchor.MiddleLeft;
            tileTextStyle.wordWrap = false;

            tileTextStyle2 = new GUIStyle(GUIStyles.textFieldWhite);
            tileTextStyle2.alignment = TextAnchor.MiddleCenter;
        }

        public void OnGUI(bool enabled, Rect invalidRect)
        {
            CityData cityData = GameData.gameData.userData.CurCity;

            GUI2X.BeginGroup(rect, bgStyle);

            // Each slot draws its value at y 4 and its limit 10 pixels lower. The touch area
            // reaches 22 pixels left of the number and is 20 pixels high, so the first slot's
            // touch area spans x 4..61.
            Rect numRect = new Rect(26, 4, 35, 10);
            Rect limitRect = numRect;
            Rect touchRect = numRect;

            //Item 10001
            limitRect.y += 10;
            touchRect.x -= 22;
            touchRect.width += 22;
            touchRect.height = 20;

            int count = cityData.GetItem(10001).Count;
            int limit = cityData.GetResLimit(10001).Count;

            // GUI.color tints the count red when it is at or above its limit and is set back to
            // white right after, so the limit label and later slots draw untinted.
            if (count >= limit) GUI.color = Color.red;
            GUI2X.Label(numRect, cityData.GetItem(10001).Count.ToString(), tileTextStyle);
            if (count >= limit) GUI.color = Color.white;

            GUI2X.Label(limitRect, cityData.GetResLimit(10001).Count.ToString(), tileTextStyle);

            // invalidRect lets the caller block taps where something overlaps the bar. The overlap
            // test uses the number rectangle, while the hit test uses touchRect against the tap
            // position converted by GUI2X.ScreenToGUIPoint.
            if (enabled && GUITouch.IsClick && !invalidRect.IntersectsWith(numRect))
            {
                if (touchRect.Contains(GUI2X.ScreenToGUIPoint(GUITouch.position)))
                {
                    new InfoResUI(InfoResUI.ResType.Crystal, touchRect.x).AddToPopup();
                }
            }

            // Slots advance by 57 pixels, so the second resource's number sits at x 83 and its
            // touch area starts at x 61.
            numRect.x += 57;
            limitRect.x = numRect.x;
            touchRect.x += 57;

            //Item 10002
            count = cityData.GetItem(10002).Count;
            limit = cityData.GetResLimit(10002).Count;

            if (count >= limit) GUI.color = Color.red;
            GUI2X.Label(numRect, cityData.GetItem(10002).Count.ToString(), tileTextStyle);
            if (count >= limit) GUI.color = Color.white;

            GUI2X.Label(limitRect, cityData.GetResLimit(10002).Count.ToString(), tileTextStyle);

            if (enabled && GUITouch.IsClick && !invalidRect.IntersectsWith(numRect))
            {
                if (touchRect.Contains(GUI2X.ScreenToGUIPoint(GUITouch.position)))
                {
                    new InfoResUI(InfoResUI.ResType.Gas, touchRect.x).AddToPopup();
                }
            }

            touchRect.x += 57;

            //Item Gold
            Rect goldRect = new Rect(numRect.x + 57, 4, 35, 20);
            GUI2X.Label(goldRect, GameData.gameData.userData.Money.ToString(), tileTextStyle);

            if (enabled && GUITouch.IsClick && !invalidRect.IntersectsWith(numRect))
            {
                if (touchRect.Contains(GUI2X.ScreenToGUIPoint(GUITouch.position)))
                {
                    new InfoResUI(InfoResUI.ResType.Gold, touchRect.x).AddToPopup();
                }
            }

            touchRect.x += 57;
            goldRect.x += 57;

            //Item C
            GUI2X.Label(goldRect, GameData.gameData.userData.Point.ToString(), tileTextStyle);

            if (enabled && GUITouch.IsClick && !invalidRect.IntersectsWith(numRect))
            {
                if (touchRect.Contains(GUI2X.ScreenToGUIPoint(GUITouch.position)))
                {
                    new InfoResUI(InfoResUI.ResType.C, touchRect.x).AddToPopup();
                }
            }

            // Population goes back to the number-over-limit layout at x 254, and its count turns
            // red once it reaches MaxPopu.
            numRect.x = goldRect.x + 57;
            limitRect.x = numRect.x;
            touchRect.x += 57;

            count = cityData.Popu;
            limit = cityData.MaxPopu;

            if (count >= limit) GUI.color = Color.red;
            GUI2X.Label(numRect, cityData.Popu.ToString(), tileTextStyle);
            if (count >= limit) GUI.color = Color.white;

            GUI2X.Label(limitRect, cityData.MaxPopu.ToString(), tileTextStyle);

            if (enabled && GUITouch.IsClick && !invalidRect.IntersectsWith(numRect))
            {
                if (touchRect.Contains(GUI2X.ScreenToGUIPoint(GUITouch.position)))
                {
                    new InfoResUI(InfoResUI.ResType.Supply, touchRect.x).AddToPopup();
                }
            }

            numRect.x += 57;
            limitRect.x = numRect.x;
            touchRect.x += 57;
            // The action point touch area is narrowed to 40 pixels, the rightmost of the tappable
            // slots.
            touchRect.width = 40;

            GUI2X.Label(numRect, GameData.gameData.userData.ActionValue.ToString(), tileTextStyle);
            GUI2X.Label(limitRect, GameData.gameData.userData.MaxActionValue.ToString(), tileTextStyle);

            if (enabled && GUITouch.IsClick && !invalidRect.IntersectsWith(numRect))
            {
                if (touchRect.Contains(GUI2X.ScreenToGUIPoint(GUITouch.position)))
                {
                    new InfoResUI(InfoResUI.ResType.ActionPoint, touchRect.x).AddToPopup();
                }
            }


            // Name and level are centred in the last 100 pixels of the screen width, and here the
            // label itself is the tap area.
            numRect.x = Game.screenWidth - 100;
            numRect.width = 100;
            limitRect.width = 100;

            numRect.height = 20;
            GUI2X.Label(numRect, GameData.gameData.userData.RoleName + " (Lv: " + GameData.gameData.userData.Level + ")", tileTextStyle2);

            if (enabled && GUITouch.IsClick && !invalidRect.IntersectsWith(numRect))
            {
                if (numRect.Contains(GUI2X.ScreenToGUIPoint(GUITouch.position)))
                {
                    new InfoMyUI().AddToPopup();
                }
            }

            GUI2X.EndGroup();
        }

        /// <summary>
        /// Tests against the bar's fixed rect, so mousePos must be in the same coordinate space as
        /// that rect.
        /// </summary>
        internal bool IsOver(Vector2 mousePos)
        {
            return rect.Contains(mousePos);
        }
    }
}
