/*
 * Shows every hero of one city in a scrolling list, and opens the tapped hero's HeroUI. The rows
 * come from the cached city data, not from a server request. Update copies the city's Heros into
 * heroList at construction and again each time the one-second timer fires inside OnWindow, so
 * changes to that data show up within about a second.
 */
using System.Collections.Generic;
using System.Linq;
using Core;
using Data;
using Data.Classes;
using UnityEngine;

namespace MyGUI
{
    /// <summary>
    /// Full-screen list of a city's heroes with their stats and current action; tapping a row
    /// opens that hero's HeroUI. The list is reloaded from the city data every second.
    /// </summary>
    public class HeroListUI : WindowUIEx
    {
        private int cityID;
        private List<HeroData> heroList = new List<HeroData>();
        private VList list = new VList(46, 4);
        private HeroIcon icon = new HeroIcon();
        private Timer timer = new Timer(1000);

        public HeroListUI(int cityID, int buildID)
            : base(new Rect(0, 0, Game.screenWidth, Game.screenHeight), "Hero List")
        {
            mono = true;
            this.cityID = cityID;
            Update();
            timer.Start();
        }

        private void Update()
        {
            CityData city;
            if (GameData.gameData.userData.Citys.TryGetValue(cityID, out city))
            {
                // A snapshot of the dictionary's values; if the city is no longer in Citys, the
                // previous list stays on screen.
                heroList = city.Heros.Values.ToList();
            }
        }

        protected override void OnWindow(bool enabled)
        {
            // Checked before drawing, so a refreshed list is drawn in the same frame.
            if (timer.Logic())
            {
                Update();
            }

            base.OnWindow(enabled);

            list.OnGUI<HeroData>(enabled, new Rect(0, 0, client.width, client.height - 38), heroList, ItemOnGUI, blankStyle);

            if (OnGUI_Bottom(new string[] { "Close" }, enabled) == "Close")
            {
                Close();
            }
        }

        private void ItemOnGUI(bool enabled, Rect clip, Rect itemRect, HeroData data)
        {
            // HeroBox's row layout, with the action and its time in a third column.
            Rect iconRect = new Rect(4, 4, 38, 38);
            Rect nameRect = new Rect(iconRect.xMax + 8, 2, 160, 14);
            Rect r = new Rect(nameRect.x, nameRect.yMax, 70, 14);
            GUI2X.BeginGroup(itemRect, frameStyle);
            icon.OnGUI(iconRect, data.Head, data.Quality);
            QualityLabel.OnGUI(nameRect, data.HeroName + " (Lv: " + data.Level + ")", data.Quality, textStyleL);
            GUI2X.Label(r, "HP: " + data.HP, textStyleL);
            r.x = r.xMax;
            GUI2X.Label(r, "EP: " + data.MP, textStyleL);
            r = new Rect(nameRect.x, r.yMax, 70, 14);
            GUI2X.Label(r, "Atk: " + data.Attack, textStyleL);
            r.x = r.xMax;
            GUI2X.Label(r, "Def: " + data.Armor, textStyleL);
            // Third column: the arguments read r before it is replaced, so with r ending at 190
            // the column starts at 198 and is itemRect.width - 206 wide, leaving 8 on the right.
            r = new Rect(r.xMax + 8, nameRect.y, itemRect.width - r.xMax - 16, 14);
            GUI2X.Label(r, "Str: " + data.FightValue + "  Sup: " + data.Popu + "/" + data.MaxPopu, textStyleL);
            r.y = r.yMax;
            GUI2X.Label(r, data.Action.ActionStr + " " + data.Action.DestName, textStyleL);
            r.y = r.yMax;
            GUI2X.Label(r, data.Action.StatusStr + " " + data.Action.TimeStr, textStyleL);
            GUI2X.EndGroup();

            if (enabled && GUITouch.IsClick)
            {
                // Only the visible part of the row counts, so a row partly scrolled past the list
                // edge opens only where it is shown.
                if (itemRect.Intersect(clip).Contains(GUI2X.ScreenToGUIPoint(GUITouch.position)))
                {
                    Game.sfxSource.PlayOneShot(Sound.Button);
                    new HeroUI(cityID, data.HeroID).AddToPopup();
                }
            }
        }
    }
}
