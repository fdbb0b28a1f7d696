/*
 * Base window that lets the player pick a source city and one of its idle heroes, and leaves the
 * target panel, the target title and the bottom buttons to subclasses. On every OnWindow pass it
 * rebuilds and sorts the city list and the hero list from game data, resets any selection that is
 * no longer in its list, then draws the "From" banner, the hero panel and the subclass parts. The
 * chosen city and hero live in selectedCity and selectedHero between frames. The static
 * lastSelectedHeroID lets a later window start with the hero that was last sent.
 */
using Data;
using System;
using System.Collections.Generic;
using System.Linq;
using U = UnityEngine;

namespace MyGUI
{
    public abstract class AttackUI : WindowUIEx
    {
        /// <summary>
        /// Both strips are fields rather than locals, so the same HList instance is reused on every
        /// frame.
        /// </summary>
        protected HList heroList = new HList(32, 4);
        protected HList cityList = new HList(24, 2);
        protected HeroIcon heroIcon;
        protected SoldierIcon soldierIcon;
        protected CityIcon cityIcon;

        protected Data.Classes.CityData selectedCity;
        protected Data.Classes.HeroData selectedHero;
        /// <summary>
        /// Used both in the constructor and on each frame to decide which heroes are listed. It is
        /// protected, so a subclass can replace the default idle-only test.
        /// </summary>
        protected Func<Data.Classes.HeroData, bool> filter;
        /// <summary>
        /// Shared by all instances and 0 until a subclass stores a hero. If no idle hero in the
        /// current city has this ID, selectedHero starts null and OnWindow picks the highest-level
        /// hero instead.
        /// </summary>
        protected static int lastSelectedHeroID = 0;

        /// <summary>
        /// Centers a fixed 430x282 window. For example, a screen width of 1280 gives x = (1280 -
        /// 430) / 2 = 425.
        /// </summary>
        public AttackUI(string title) : base(new U.Rect((Game.screenWidth - 430) / 2, (Game.screenHeight - 282) / 2, 430, 282), title)
        {
            heroIcon = new HeroIcon();
            soldierIcon = new SoldierIcon();
            cityIcon = new CityIcon();

            filter = i => i.Idle;

            selectedCity = GameData.gameData.userData.CurCity;
            selectedHero = selectedCity.Heros.Values.Where(filter).FirstOrDefault(i => i.HeroID == lastSelectedHeroID);
        }

        protected override void OnWindow(bool enabled)
        {
            base.OnWindow(enabled);

            // Half the client width minus a 2 px half-gap. For example, a 420 px client gives 208.
            int mid = (int)client.width / 2 - 2;

            // From
            List<Data.Classes.CityData> cityDatas = new List<Data.Classes.CityData>(GameData.gameData.userData.Citys.Values);
            // Puts the main city first, then sorts the rest by ascending CityID. For example, IDs
            // 5 (main), 9 and 2 become 5, 2, 9.
            cityDatas.Sort((x, y) => {
                if (x.IsMain)
                    return -1;
                if (y.IsMain)
                    return 1;
                return x.CityID - y.CityID;
            });
            // Falls back to the first sorted entry, which is the main city if there is one. This
            // also repairs the null that the selector callback leaves when its ID is not found.
            if (selectedCity == null || !cityDatas.Contains(selectedCity))
            {
                selectedCity = cityDatas[0];
            }

            // From
            U.Rect from_r = new U.Rect(0, 0, client.width, 30);
            GUI2X.BeginGroup(from_r, bannerStyle);
            {
                U.GUIContent content = new U.GUIContent("From: " + (selectedCity.CityName));
                U.Vector2 size = GUI2X.CalcSize2X(textStyleL, content);
                U.Rect r = new U.Rect(8, 3, size.x, 24);
                GUI2X.Label(r, content, textStyleL);

                // A tap on the city-name label opens the city selector. The touch position is
                // converted to GUI coordinates before the hit test.
                if (enabled && GUITouch.IsClick && r.Contains(GUI2X.ScreenToGUIPoint(GUITouch.position)))
                {
                    new CitySelectorUI(default(U.Rect), null, false, delegate(int id)
                    {
                        // TryGetValue writes null into selectedCity when the ID is missing. The
                        // check on the next frame then resets it to the first city.
                        GameData.gameData.userData.Citys.TryGetValue(id, out selectedCity);
                    }).AddToPopup();
                }

                // The city strip starts 4 px after the label and ends at mid, so it stays in the
                // left half of the banner.
                r.x = r.xMax + 4;
                r.width = mid - r.x;
                r.height = 24;
                cityList.OnGUI(enabled, r, cityDatas, delegate(bool _enabled, U.Rect _clip, U.Rect _r, Data.Classes.CityData _cityData)
                {
                    if (_enabled && GUITouch.IsClick)
                    {
                        if (_r.Intersect(_clip).Contains(GUI2X.ScreenToGUIPoint(GUITouch.position)))
                        {
                            selectedCity = _cityData;
                        }
                    }

                    // The selected city icon is drawn at full size. Other icons are 2 px narrower
                    // and 2 px shorter with their bottom edge aligned, so the selected one looks
                    // larger.
                    U.Rect r2 = (selectedCity == _cityData) ? _r : new U.Rect(_r.x + 1, _r.y + 2, _r.width - 2, _r.height - 2);
                    cityIcon.OnGUI(r2, _cityData.Class);
                });

                // The title area spans the whole banner minus 8 px and is drawn after the strip,
                // on top of the same group.
                r.x = 0;
                r.width = (from_r.width - 8);
                OnGUI_TargetTitle(r);
            }
            GUI2X.EndGroup();

            // My
            List<Data.Classes.HeroData> myHeros = new List<Data.Classes.HeroData>(selectedCity.Heros.Values.Where(filter));
            // Sorts by level, highest first. For example, levels 3, 10, 7 become 10, 7, 3.
            myHeros.Sort((x, y) => {
                return y.Level - x.Level;
            });

            // Keeps the current hero while it is still listed. Otherwise it takes the
            // highest-level hero, or null when the city has none, in which case the detail block
            // is skipped.
            if (selectedHero == null || !myHeros.Contains(selectedHero))
            {
                if (myHeros.Count > 0)
                {
                    selectedHero = myHeros[0];
                }
                else
                {
                    selectedHero = null;
                }
            }

            // The y value goes from 0 to 0 + 30 + 4 = 34, just below the banner. The height of 174
            // fits the 130 px frame, a 4 px gap and the 40 px hero strip.
            from_r.y += from_r.yMax + 4;
            from_r.width = (int)client.width / 2 - 2;
            from_r.height = 174;
            OnGUI_Hero(enabled, from_r, selectedHero, myHeros);

            // With a 420 px client the width is 208 and the right panel starts at 212, leaving a 4
            // px gap in the middle.
            from_r.x = client.width - from_r.width;
            OnGUI_Target(enabled, from_r);

            OnGUI_Btns(enabled);
        }

        /// <summary>
        /// Draws a 130 px frame with the given hero's portrait, stats and soldier slots, then a 40
        /// px banner with the hero strip below it.
        /// </summary>
        protected void OnGUI_Hero(bool enabled, U.Rect r, Data.Classes.HeroData heroData, List<Data.Classes.HeroData> myHeros)
        {
            int count = myHeros.Count;

            GUI2X.BeginGroup(r);
            {
                U.Rect r2 = new U.Rect(0, 0, r.width, 130);
                GUI2X.BeginGroup(r2, frameStyle);
                {
                  
                    if (heroData != null)
                    {
                        U.Rect r3 = new U.Rect(8, 8, 40, 40);
                        heroIcon.OnGUI(r3, heroData.Head, heroData.Quality, "Lv: " + heroData.Level);

                        r3.x += 48;
                        r3.width = r.width - 48 - 8 - 8;
                        r3.height = 13;
                        QualityLabel.OnGUI(r3, heroData.HeroName, heroData.Quality, textStyleL);
                      
                        // GUI.enabled is global Unity state. It is restored to true after the
                        // button, otherwise every later control this frame would stay disabled.
                        U.GUI.enabled = enabled && selectedHero != null;
                        if (SoundButton.OnGUI(new U.Rect(r2.width - 64, 4, 60, 20), "Details", GUIStyles.button))
                        {
                            Game.game.popupManager.AddPopup(new HeroUI(selectedCity.CityID, selectedHero.HeroID));
                        }
                        U.GUI.enabled = true;

                        // Subclass hook drawn inside the frame group, after the Details button and
                        // before the stats. It gets no rect, so an override works in frame
                        // coordinates.
                        OnGUI_HeroExtra(enabled, heroData);

                        r3.y += 14;
                        // Splits the row into two equal columns. The x is moved by one column
                        // width and then moved back for the next row.
                        r3.width /= 2;
                        GUI2X.Label(r3, "HP: " + heroData.HP, textStyleL);
                        r3.x += r3.width;
                        GUI2X.Label(r3, "EP: " + heroData.MP, textStyleL);

                        r3.x -= r3.width;
                        r3.y += 14;
                        GUI2X.Label(r3, "Atk: " + heroData.Attack, textStyleL);
                        r3.x += r3.width;
                        GUI2X.Label(r3, "Arm: " + heroData.Armor, textStyleL);

                        r3.y = r3.yMax + 20;
                        r3.x = 8;
                        r3.width = (r.width - 16) / 2;
                        r3.height = 14;
                        GUI2X.Label(r3, "Sup: " + heroData.Popu + "/" + heroData.MaxPopu, textStyleL);
                        r3.x += r3.width;
                        GUI2X.Label(r3, "Str: " + heroData.FightValue, textStyleL);

                        r3.y = r3.yMax + 4;
                        r3.x = 8;
                        r3.width = 32;
                        r3.height = 32;
                        // At most 5 slots are shown. For example, with a SoldierPosCount of 3,
                        // slots 0–2 are drawn as empty or filled, and slots 3–4 are drawn as
                        // locked. A Soldiers array shorter than the open slot count shows the
                        // extra slots as empty.
                        int size = U.Mathf.Min(5, heroData.SoldierPosCount);
                        for (int i = 0; i < size; ++i)
                        {
                            Data.Classes.IDCountData idCountData = i < heroData.Soldiers.Length ? heroData.Soldiers[i] : null;
                            if (idCountData == null || idCountData.Count == 0)
                            {
                                soldierIcon.OnGUI_Empty(r3, i);
                            }
                            else
                            {
                                soldierIcon.OnGUI_No(enabled, r3, idCountData.ID, i, idCountData.Count);
                            }
                            // Each slot takes 32 px plus a 7 px gap, so five slots span 8 + 5 × 39
                            // − 7 = 196 px.
                            r3.x = r3.xMax + 7;
                        }
                        // Reuses size as the counter, so locked icons continue from the first slot
                        // that is not open.
                        for (; size < 5; ++size)
                        {
                            soldierIcon.OnGUI_Lock(r3);
                            r3.x = r3.xMax + 7;
                        }
                    }
                }
                GUI2X.EndGroup();

                r2.x = 0;
                r2.y = r2.yMax + 4;
                r2.width = r.width;
                r2.height = 40;
                GUI2X.BeginGroup(r2, bannerStyle);
                {
                    // A tap changes selectedHero while the strip is drawing, but the frame above
                    // was already drawn with the old hero. The new choice shows on the next frame.
                    heroList.OnGUI(enabled, new U.Rect(4, 4, r2.width - 8, 32), myHeros, delegate(bool _enabled, U.Rect _clip, U.Rect _r, Data.Classes.HeroData _heroData) {
                        if (_enabled && GUITouch.IsClick)
                        {
                            if (_r.Intersect(_clip).Contains(GUI2X.ScreenToGUIPoint(GUITouch.position)))
                            {
                                selectedHero = _heroData;
                            }
                        }

                        // Heroes that are not selected are inset by 2 px on each side and 4 px at
                        // the top, with their bottom edge aligned.
                        U.Rect r3 = (selectedHero == _heroData) ? _r : new U.Rect(_r.x + 2, _r.y + 4, _r.width - 4, _r.height - 4);
                        heroIcon.OnGUI(r3, _heroData.Head, _heroData.Quality, "Lv: " + _heroData.Level);
                    });
                }
                GUI2X.EndGroup();
            }
            GUI2X.EndGroup();
        }

        public virtual void OnGUI_HeroExtra(bool enabled, Data.Classes.HeroData heroData)
        {
        }

        /// <summary>
        /// Called once per frame from OnWindow, inside the "From" banner group, with the full
        /// banner width.
        /// </summary>
        protected abstract void OnGUI_TargetTitle(U.Rect r);
        /// <summary>
        /// Receives the right-half panel, which is the same size as the hero panel.
        /// </summary>
        protected abstract void OnGUI_Target(bool enabled, U.Rect r);
        /// <summary>
        /// Called last, after both panels have been drawn.
        /// </summary>
        protected abstract void OnGUI_Btns(bool enabled);
    }
}
