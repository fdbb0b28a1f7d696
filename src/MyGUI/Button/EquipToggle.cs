/*
 * Draws an equipment icon as a selectable tile. A selected tile gets the race-specific background.
 * An unselected tile reports a click when a tap lands inside it, and plays the button sound. It
 * returns true only for that click, and the caller keeps track of which tile is selected.
 */
using UnityEngine;
using System;
using Data;
using Data.Classes;
using System.Linq;

namespace MyGUI.Button
{
    public class EquipToggle
    {
        EquipIcon icon;
        protected GUIStyle bgStyle;

        public EquipToggle()
        {
            icon = new EquipIcon();
            bgStyle = new GUIStyle();
            // The background texture name includes the player's race number, so each race gets its
            // own tile frame.
            bgStyle.normal.background = Resources.Load("icon/bg" + GameData.gameData.userData.Race) as Texture2D;
            bgStyle.border = new RectOffset(10, 10, 10, 10);
        }

        public bool OnGUI(Rect rect, int resID, int quality, int count, bool value)
        {
            bool clicked = false;

            if (value)
            {
                GUI2X.BeginGroup(rect, bgStyle);
            }
            else
            {
                GUI2X.BeginGroup(rect);
            }

            // The rect is reused as the icon area in group coordinates, inset by 4 on every side.
            // A 64×64 tile becomes (4, 4, 56, 56).
            rect.x = 4;
            rect.y = 4;
            rect.width -= 8;
            rect.height -= 8;
            icon.OnGUI(rect, resID, quality, count);

            // An already selected tile never reports a click, and disabled GUI ignores taps.
            if (!value && GUI.enabled && GUITouch.IsClick)
            {
                if (rect.Contains(GUI2X.ScreenToGUIPoint(GUITouch.position)))
                {
                    clicked = true;
                    Game.sfxSource.PlayOneShot(Sound.Button);
                }
            }

            GUI2X.EndGroup();

            return clicked;
        }
    }
}
