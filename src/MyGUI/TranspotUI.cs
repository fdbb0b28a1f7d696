/*
 * Window for sending the selected hero with amounts of two resources, ids 10001 and 10002, from
 * one owned city to another. Each OnWindow frame rebuilds the sorted city list and settles the
 * source city, target city and hero, keeping earlier picks while they are still valid. It then
 * draws the banner pickers, the hero panel and the transport panel, and draws the buttons last.
 * The transport panel computes the slider limits, the counts and curLoad that the buttons read in
 * the same frame. A button press subscribes gameData_OnTransportReturn before sending the command;
 * that handler unsubscribes itself and closes the window on code "0".
 */
using Data;
using Data.Classes;
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace MyGUI
{
    public class TranspotUI : WindowUIEx
    {
        const string BTN_CLOSE = "Close";
        const string BTN_DISPATCH = "Dispatch";
		const string BTN_TRANSPORT = "Transport";

        HeroIcon heroIcon;
        SoldierIcon soldierIcon;
        CityIcon cityIcon;

        /// <summary>
        /// Filled lazily by GetResIcon; the result of Resources.Load is stored even when it is
        /// null, so a missing texture is not loaded again.
        /// </summary>
        Dictionary<int, UnityEngine.Texture> resIconCache = new Dictionary<int, UnityEngine.Texture>();
        /// <summary>
        /// One slider instance draws both resource rows.
        /// </summary>
        ComboSliderUI slider = new ComboSliderUI();

        protected HList heroList = new HList(32, 4);

        protected HList cityList = new HList(24, 2);

        CityData selectedCity;
        CityData targetCity;
        HeroData selectedHero;

        Func<HeroData, bool> filter;
        Func<CityData, bool> cityFilter;

        /// <summary>
        /// The order must match the enabled-flag array built in OnGUI_Btns, which is indexed in
        /// parallel.
        /// </summary>
        string[] btns = new string[] { BTN_TRANSPORT, BTN_DISPATCH, BTN_CLOSE};

        /// <summary>
        /// Slider upper bounds, recomputed each frame in OnGUI_Transport from source stock and free
        /// capacity at the target.
        /// </summary>
        int res1Max = 0;
        int res2Max = 0;

        int res1Count;
        int res2Count;

        /// <summary>
        /// Combined resource amount from the last transport panel pass; it enables the Transport
        /// button.
        /// </summary>
        int curLoad;

        public TranspotUI(CityData selectedCity)
            : base(
            new Rect((Game.screenWidth - 430) / 2, (Game.screenHeight - 282) / 2, 430, 282), "Transport")
        {
            // Resolves the passed city to the instance in the user's current city collection by
            // CityID; if no city matches, this is null and OnWindow falls back to the first sorted
            // city.
            this.selectedCity = GameData.gameData.userData.Citys.Values.Where(i => i.CityID == selectedCity.CityID).FirstOrDefault();
            this.heroIcon = new HeroIcon();
            this.soldierIcon = new SoldierIcon();
            this.cityIcon = new CityIcon();

            // Only idle heroes are offered.
            filter = i => i.Idle;
        }

        protected override void OnWindow(bool enabled)
        {
            base.OnWindow(enabled);
            int hw = (int)client.width / 2 - 2;
            List<CityData> myCitys = new List<CityData>(GameData.gameData.userData.Citys.Values);
            // A transfer needs a source and at least one other city, so with one city or none the
            // window closes at once.
            if (myCitys.Count <= 1)
            {
                Close();
                return;
            }
            // The main city comes first and the rest follow in ascending CityID order; for
            // example, cities 7, 3 (main) and 5 become 3, 5, 7.
            myCitys.Sort((x, y) => x.IsMain ? -1 : (y.IsMain ? 1 : x.CityID - y.CityID));

            if (selectedCity == null)
            {
                selectedCity = myCitys[0];
            }
            // Built each frame so that changing the source immediately removes it from the target
            // candidates.
            cityFilter = i => i != selectedCity;
            List<CityData> slist = new List<CityData>(myCitys.Where(cityFilter));
            // Keeps the previous target while it is still a candidate; otherwise picks the first
            // remaining city, or null if there is none.
            if (targetCity == null || !slist.Contains(targetCity))
            {
                Debug.Log(targetCity);
                if (slist.Count <= 0)
                {
                    targetCity = null;
                }
                else
                {
                    targetCity = slist[0];
                }
            }


            Rect tr = new Rect(0, 0, client.width, 30);
            GUI2X.BeginGroup(tr, bannerStyle);
            GUIContent content = new GUIContent("From: " + selectedCity.CityName);
            Vector2 size = GUI2X.CalcSize2X(textStyleL, content);
            Rect gr = new Rect(8, 3, size.x, 24);
            GUI2X.Label(gr, content, textStyleL);
            // Tapping the source label opens a city picker. TryGetValue in the callback sets
            // selectedCity to null for an unknown id, and the next frame then falls back to
            // myCitys[0].
            if (enabled && myCitys.Count > 1)
            {
                if (GUITouch.IsClick && gr.Contains(GUI2X.ScreenToGUIPoint(GUITouch.position)))
                {
                    new CitySelectorUI(Rect.zero, null, false, i =>
                    {
                        GameData.gameData.userData.Citys.TryGetValue(i, out this.selectedCity);
                    }).AddToPopup();
                }
            }
            gr.x = gr.xMax + 4;
            gr.width = hw - gr.x;
            gr.height = 24;
            // Icon strip after the label. A tap selects a city only if the touch lies in the
            // visible, clipped part of its cell. The selected city is drawn full size and the
            // others are inset by 1 left and 2 top.
            cityList.OnGUI(enabled, gr, myCitys, (_enabled, _clip, _r, _cityData) =>
            {
                if (_enabled && GUITouch.IsClick)
                {
                    if (_r.Intersect(_clip).Contains(GUI2X.ScreenToGUIPoint(GUITouch.position)))
                    {
                        selectedCity = _cityData;
                    }
                }
                Rect r2 = selectedCity == _cityData ? _r : new Rect(_r.x + 1, _r.y + 2, _r.width - 2, _r.height - 2);
                cityIcon.OnGUI(r2, _cityData.Class);
            }, null);

            content = new GUIContent("Target: " + targetCity.CityName);
            size = GUI2X.CalcSize2X(textStyleR, content);
            gr = new Rect(tr.width - 8 - size.x, 3, size.x, 24);
            GUI2X.Label(gr, content, textStyleR);
            // The target picker opens only when there is more than one candidate, and it receives
            // cityFilter so the source city cannot be chosen.
            if (enabled && slist.Count > 1)
            {
                if (GUITouch.IsClick && gr.Contains(GUI2X.ScreenToGUIPoint(GUITouch.position)))
                {
                    new CitySelectorUI(Rect.zero, cityFilter, false, i =>
                    {
                        GameData.gameData.userData.Citys.TryGetValue(i, out this.targetCity);
                    }).AddToPopup();
                }
            }
            // The width is computed from the label's x before gr.x is moved, so the strip fills
            // the space from the banner midpoint to the target label; swapping these two lines
            // would break that.
            gr.width = gr.x - 4 - (tr.width - hw);
            gr.x = tr.width - hw;
            gr.height = 24;
            cityList.OnGUI(enabled, gr, slist, (_enabled, _clip, _r, _cityData) =>
            {
                if (_enabled && GUITouch.IsClick)
                {
                    if (_r.Intersect(_clip).Contains(GUI2X.ScreenToGUIPoint(GUITouch.position)))
                    {
                        targetCity = _cityData;
                    }
                }
                Rect r2 = targetCity == _cityData ? _r : new Rect(_r.x + 1, _r.y + 2, _r.width - 2, _r.height - 2);
                cityIcon.OnGUI(r2, _cityData.Class);
            }, null);
            GUI2X.EndGroup();

            List<HeroData> myHeros = null;
            if (selectedCity == null)
            {
                myHeros = new List<HeroData>();
                this.selectedHero = null;
            }
            else
            {
                // Idle heroes of the source city, highest level first; the current hero is kept if
                // still listed, else the top one is picked, or null when the list is empty.
                myHeros = new List<HeroData>(selectedCity.Heros.Values.Where(filter));
                myHeros.Sort((x, y) => y.Level - x.Level);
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
            }


            // Two side-by-side panels, each half the client width minus 2; the transport panel is
            // then aligned to the right edge.
            Rect r = new Rect(0, tr.yMax + 4, (int)client.width / 2 - 2, 174);
            OnGUI_Hero(enabled, r, selectedHero, myHeros);
            r.x = client.width - r.width;
            OnGUI_Transport(enabled, r, targetCity);


            // Buttons come last so their enabled flags see the curLoad and counts computed this
            // frame.
            OnGUI_Btns(enabled);
        }

        void OnGUI_Hero(bool enabled, Rect r, HeroData heroData, List<HeroData> myHeros)
        {
            int filterCount = myHeros.Count;

            GUI2X.BeginGroup(r);
            float top = 0;
            Rect r2 = new Rect(0, top, r.width, 130);
            GUI2X.BeginGroup(r2, frameStyle);
            if (heroData != null)
            {
                Rect r3 = new Rect(8, 8, 40, 40);
                heroIcon.OnGUI(r3, heroData.Head, heroData.Quality, "Lv: " + heroData.Level);

                r3.x += 48;
                r3.width = r.width - 48 - 8 - 8;
                r3.height = 13;
                QualityLabel.OnGUI(r3, heroData.HeroName, heroData.Quality, textStyleL);
                // Details is disabled without a hero; GUI.enabled is reset afterwards so later
                // controls are not affected.
                GUI.enabled = enabled && this.selectedHero != null;
                if (SoundButton.OnGUI(new Rect(r2.width - 64, 4, 60, 20), "Details", GUIStyles.button))
                {
                    Game.game.popupManager.AddPopup(new HeroUI(selectedCity.CityID, this.selectedHero.HeroID));
                }
                GUI.enabled = true;
                r3.y += 14;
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
                // Always five slots. Indices below SoldierPosCount show a soldier, or an empty
                // slot if there is no entry or the count is 0; the rest use OnGUI with null. For
                // example, with SoldierPosCount 3 and two soldiers, slots 0–1 show soldiers, slot
                // 2 is empty and slots 3–4 get null.
                int c = Mathf.Min(5, heroData.SoldierPosCount);
                for (int i = 0; i < c; ++i)
                {
                    IDCountData soldierData = i >= heroData.Soldiers.Length ? null : heroData.Soldiers[i];
                    if (soldierData == null || soldierData.Count == 0)
                    {
                        soldierIcon.OnGUI_Empty(r3, i);
                    }
                    else
                    {
                        soldierIcon.OnGUI_No(enabled, r3, soldierData.ID, i, soldierData.Count);
                    }
                    // Each slot is 32 wide plus a 7 gap, so slots step by 39.
                    r3.x = r3.xMax + 7;
                }
                for (; c < 5; ++c)
                {
                    soldierIcon.OnGUI(r3, null);
                    r3.x = r3.xMax + 7;
                }
            }
            GUI2X.EndGroup();

            r2.x = 0;
            r2.y = r2.yMax + 4;
            r2.width = r.width;
            r2.height = 40;
            GUI2X.BeginGroup(r2, bannerStyle);
            // Hero strip using the same tap-inside-clip selection as the city strips; unselected
            // icons are inset by 2 and 4.
            heroList.OnGUI(enabled, new Rect(4, 4, r2.width - 8, 32), myHeros, (_enabled, _clip, _r, _heroData) =>
            {
                if (_enabled && GUITouch.IsClick)
                {
                    if (_r.Intersect(_clip).Contains(GUI2X.ScreenToGUIPoint(GUITouch.position)))
                    {
                        selectedHero = _heroData;
                    }
                }
                Rect r4 = selectedHero == _heroData ? _r : new Rect(_r.x + 2, _r.y + 4, _r.width - 4, _r.height - 4);
                heroIcon.OnGUI(r4, _heroData.Head, _heroData.Quality, "Lv: " + _heroData.Level);
            }, null);
            GUI2X.EndGroup();
            GUI2X.EndGroup();
        }

        void OnGUI_Transport(bool enabled, Rect r, CityData cityData)
        {
            GUI2X.BeginGroup(r);
            float top = 0;
            Rect r2 = new Rect(0, top, r.width, 130);
            GUI2X.BeginGroup(r2, frameStyle);
            if (cityData != null)
            {
                Rect r3 = new Rect(8, 8, 40, 40);
				cityIcon.OnGUI(r3, cityData.Class);

                r3.x += 48;
                r3.width = r.width - 48 - 8 - 8;
                r3.height = 13;
                GUI2X.Label(r3, "Cost AP: " + GameData.gameData.envData.Params.Action_ResTrans, textStyleL);
                r3.y += 14;
                GUI2X.Label(r3, "Time: " + GetTime(), textStyleL);
                r3.y += 14;
                Vector2 pos = cityData.PosOfWorld;
                // The world position is cast to int and divided by 10 for display.
                GUI2X.Label(r3, "Location: " + (int)pos.x / 10 + ", " + (int)pos.y / 10, textStyleL);
                r3.y = r3.yMax + 4;
                r3.x = 8;
                r3.width = r.width - 16;
                r3.height = 14;
                if (selectedHero != null)
                {
                    GUI2X.Label(r3, "Load: " + curLoad + "/" + selectedHero.MaxBear, textStyleL);
                }

                if (selectedHero != null)
                {
                    // For each resource, the limit is the smaller of the source stock and the
                    // target's free room (limit minus current), floored at 0; missing entries
                    // count as 0. For example, a source with 500 and a target holding 800 of 1000
                    // gives min(500, 200) = 200.
                    int count1_from = 0, count1_to = 0, count1_boxMax = 0;
                    IDCountData data;
                    if (selectedCity.Items.TryGetValue(10001, out data))
                    {
                        count1_from = data.Count;
                    }
                    if (targetCity.Items.TryGetValue(10001, out data))
                    {
                        count1_to = data.Count;
                    }
                    if (targetCity.ResLimit.TryGetValue(10001, out data))
                    {
                        count1_boxMax = data.Count;
                    }
					res1Max = Mathf.Max(0, Mathf.Min(count1_from, count1_boxMax - count1_to));

                    count1_from = 0;
                    count1_to = 0;
                    count1_boxMax = 0;
                    if (selectedCity.Items.TryGetValue(10002, out data))
                    {
                        count1_from = data.Count;
                    }
                    if (targetCity.Items.TryGetValue(10002, out data))
                    {
                        count1_to = data.Count;
                    }
                    if (targetCity.ResLimit.TryGetValue(10002, out data))
                    {
                        count1_boxMax = data.Count;
                    }
                    res2Max = Mathf.Max(0, Mathf.Min(count1_from, count1_boxMax - count1_to));

                    r3.x = 8;
                    r3.y += 24;
                    r3.width = 16;
                    r3.height = 16;
                    GUI2X.DrawTexture(r3, GetResIcon(10001));
                    Rect sr = new Rect(r3.xMax + 2, r3.y - 2, 0, 20);
                    sr.width = r2.width - 8 - sr.x;
                    GUI.enabled = enabled;
                    // The slider returns the new value. GUI.enabled follows the window state while
                    // drawing it, so a disabled window shows the values but cannot edit them.
                    res1Count = slider.OnGUI(sr, res1Count, 0, res1Max);
                    GUI.enabled = true;
                    r3.y += 24;
                    GUI2X.DrawTexture(r3, GetResIcon(10002));
                    sr.y += 24;
                    GUI.enabled = enabled;
                    res2Count = slider.OnGUI(sr, res2Count, 0, res2Max);
                    GUI.enabled = true;

                    // If the combined load exceeds MaxBear, the second resource is trimmed first.
                    // With MaxBear 300, res1 200 and res2 150, res2 becomes 100. With res1 at 350,
                    // res2 becomes 0 and res1 is clamped to 300.
                    if (res1Count + res2Count > selectedHero.MaxBear)
                    {
                        res2Count = Mathf.Max(0, selectedHero.MaxBear - res1Count);
                        res1Count = Mathf.Clamp(res1Count, 0, selectedHero.MaxBear - res2Count);
                    }
                    curLoad = res1Count + res2Count;
                }
                else
                {
                    // Without a hero the counts are zeroed, so the summary and any command never
                    // carry amounts chosen for another hero.
                    res1Count = 0;
                    res2Count = 0;
                }
            }

            GUI2X.EndGroup();

            r2.x = 0;
            r2.y = r2.yMax + 4;
            r2.width = r.width;
            r2.height = 40;
            GUI2X.BeginGroup(r2, bannerStyle);

            Rect ir = new Rect(8, (r2.height - 16) / 2, 16, 16);
            GUI2X.DrawTexture(ir, GetResIcon(10001));
            ir.x = ir.xMax + 4;
            ir.width = 100;
            GUI2X.Label(ir, res1Count.ToString(), textStyleL);
            ir.x = r2.width / 2;
            ir.width = 16;
            GUI2X.DrawTexture(ir, GetResIcon(10002));
            ir.x = ir.xMax + 4;
            ir.width = 100;
            GUI2X.Label(ir, res2Count.ToString(), textStyleL);
            GUI2X.EndGroup();
            GUI2X.EndGroup();
        }

        protected void OnGUI_Btns(bool enabled)
        {
            // Flags in btns order: Transport needs a hero, a target and a positive load; Dispatch
            // needs a hero and a target; Close needs only an enabled window.
            switch (OnGUI_Bottom(btns, new bool[] { enabled && selectedHero != null && curLoad > 0 && targetCity != null, enabled && selectedHero != null && targetCity != null, enabled }))
            {
                case BTN_CLOSE:
                    Close();
                    break;
				case BTN_DISPATCH:
				    // If action points are below the dispatch cost, no command is sent; an
				    // AP-recovery cost is shown instead. For example, with Point 10, a max of 500
				    // and a current value of 20: (479 / 100 + 1) × 10 = 50.
				    if (GameData.gameData.userData.ActionValue < GameData.gameData.envData.Params.Action_HeroSend)
                    {
                        PointFuncData pfd;
                        if (GameData.gameData.envData.PointFuncs.TryGetValue(PointFuncData.FuncIDs.AP_Recover, out pfd))
                        {
                            int needGold = pfd.Point * ((GameData.gameData.userData.MaxActionValue - GameData.gameData.userData.ActionValue - 1) / 100 + 1);
                            new ConsumeUI(PointFuncData.FuncIDs.Charge_Give, new Dictionary<string, string> { { "{point}", needGold.ToString() } }, null, GameData.gameData.userData.RoleID).AddToPopup();
                        }
                    }
                    else
                    {
                        // Skipped while cmdLock is set. The return handler is attached before
                        // sending so the reply is caught. Resources go as "10001,<n>|10002,<m>".
                        if (!GameData.gameData.cmdLock)
                        {
                            GameData.gameData.OnSendCmdReturn += gameData_OnTransportReturn;
                            GameData.gameData.SendCmd(GameCmd.My_HeroSend, true, selectedCity.CityID, selectedHero.HeroID, targetCity.CityID, "10001," + res1Count + "|10002," + res2Count, selectedHero.Formation);
                        }
                    }
					break;
				case BTN_TRANSPORT:
				    // Same flow as Dispatch, but it checks against Action_ResTrans and sends
				    // My_HeroTrans.
				    if (GameData.gameData.userData.ActionValue < GameData.gameData.envData.Params.Action_ResTrans)
                    {
                        PointFuncData pfd;
                        if (GameData.gameData.envData.PointFuncs.TryGetValue(PointFuncData.FuncIDs.AP_Recover, out pfd))
                        {
                            int needGold = pfd.Point * ((GameData.gameData.userData.MaxActionValue - GameData.gameData.userData.ActionValue - 1) / 100 + 1);
                            new ConsumeUI(PointFuncData.FuncIDs.Charge_Give, new Dictionary<string, string> { { "{point}", needGold.ToString() } }, null, GameData.gameData.userData.RoleID).AddToPopup();
                        }
                    }
                    else
                    {
                        if (!GameData.gameData.cmdLock)
                        {
                            GameData.gameData.OnSendCmdReturn += gameData_OnTransportReturn;
                            GameData.gameData.SendCmd(GameCmd.My_HeroTrans, true, selectedCity.CityID, selectedHero.HeroID, targetCity.CityID, "10001," + res1Count + "|10002," + res2Count, selectedHero.Formation);
                        }
                    }
					break;
			}
        }

        void gameData_OnTransportReturn(GameEventArgs e)
        {
            // Ignores other commands. It detaches on either success or failure so handlers do not
            // accumulate, and closes only when the code is "0".
            if (e.cmd == GameCmd.My_HeroSend || e.cmd == GameCmd.My_HeroTrans)
            {
                GameData.gameData.OnSendCmdReturn -= gameData_OnTransportReturn;

                if (e.code == "0")
                {
                    Close();
                }
            }
        }

        string GetTime()
        {
            float time = 0;
            if (selectedHero != null && targetCity != null)
            {
                // Cities count as the same map when MapID / 10000 is equal, e.g. 20015 and 20340.
                // Travel time is distance × 60 / (base speed × hero speed) plus a base time; for
                // example, distance 100 with speeds 2 and 3 gives 1000 plus the base. Across maps,
                // PlanetTime hours are converted to seconds and a base world time is added.
                if (selectedCity.MapID / 10000 == targetCity.MapID / 10000)
                {
                    float len = Vector2.Distance(selectedCity.PosOfWorld, targetCity.PosOfWorld);
                    float heroSpeed = selectedHero.ActionSpeed;
                    time = len * 60 / (GameData.gameData.envData.Params.Base_HeroInMapSpeed * heroSpeed);
                    time += GameData.gameData.envData.Params.Base_HeroInMapTime;
                }
                else
                {
                    time = GameData.gameData.envData.Params.PlanetTime * 3600;
                    time += GameData.gameData.envData.Params.Base_HeroWorldTime;
                }
            }
            // Time stays 0 without a hero or target; the value is scaled by 1000 and divided by 4
            // before formatting.
            return TimeUtil.getTimeStr(time * 1000 / 4);
        }

        UnityEngine.Texture GetResIcon(int id)
        {
            UnityEngine.Texture texture = null;
            // Negative ids return null without touching the cache or loading anything.
            if (id >= 0)
            {
                if (!resIconCache.TryGetValue(id, out texture))
                {
                    texture = (UnityEngine.Texture)Resources.Load("icon/res/" + id);
                    resIconCache.Add(id, texture);
                }
            }
            return texture;
        }
    }
}
