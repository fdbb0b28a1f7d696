/*
 * Shows a window for moving soldiers from a city's garrison to one hero, and can replace a soldier
 * type the hero already holds (delID). The constructor calls Update, which loads the city and hero
 * from GameData and lists the garrison stacks that match the hero's class. It then sizes the
 * window and centres it. Each frame, OnWindow reloads the data if more than 3 seconds have passed,
 * then draws the count slider, the stats of the selected type, a preview of the hero's totals, and
 * the list. Every change of selection goes through the selectedID setter, which calls SelectUpdate
 * to recompute the count limits. OK, or a second click on the selected row, sends
 * My_SoldierAssign. On_My_SoldierAssign matches the reply by serial number, and on code "0" it
 * saves, calls the callback and closes.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Data;
using Data.Classes;

namespace MyGUI
{
	public class SoldierSelectUI : WindowUIEx
	{
        //属性
        float preTime;
        Rect boxFrameRect;
        Rect lineRect;
        Rect blankRect;
        Rect closeRect;
        Rect okRect;
        Rect soldierDataRect;
        Rect heroDataRect;

        bool isMouseDown;

        string serialNo;
        int heroID;
        HeroData heroData;
        int cityID;
        CityData cityData;
        SoldierResData soldierRes;

        /// <summary>
        /// ID of the hero's soldier type that the new assignment replaces; 0 or less means nothing
        /// is replaced.
        /// </summary>
        int delID = 0;
        /// <summary>
        /// Garrison stacks of the hero's class that have a positive count, sorted, and shown in the
        /// list; Update rebuilds this list.
        /// </summary>
        List<IDCountData> citySoldiers = new List<IDCountData>();
        
        SoldierIcon citySoldierIcon;
        Rect valueRect;
        int count;
        Rect maxBtnRect;
        Rect sliderRect;
        int minCount;
        int maxCount;
        int popuRemain;
        int heroPopu;
        int heroMaxBear;
        int heroFightValue;
        Rect valueLabelRect;
        UIResult.Callback callback;
        Rect citySoldierLabel;
        int index;
        int _selectedID;
        ComboSliderUI slider;
        VList list;
        GUIStyle listItemStyle;
        //方法
        public SoldierSelectUI(int cityID, int heroID, int delID, int index, UIResult.Callback callback = null)
        {
            this.heroID = heroID;
            this.cityID = cityID;
            this.delID = delID;
            // Goes through the setter, but SelectUpdate returns early because heroData is still
            // null here.
            this.selectedID = 0;
            this.callback = callback;
            this.index = index;
            // Must run before Init, because the window title on the next lines reads heroData.
            this.Update();
            Rect r = new Rect();
            r.width = 340;
            r.height = 318;
            // Centres the window, e.g. a 1024-wide screen gives (1024 - 340) / 2 = 342.
            r.x = Mathf.FloorToInt((Game.screenWidth - r.width) / 2);
            r.y = Mathf.FloorToInt((Game.screenHeight - r.height) / 2);
            Init(r, heroData.HeroName + "(Lv: " + heroData.Level + ")");
        }

        /// <summary>
        /// Changing to a different ID resets count to 1, so each new type starts at one soldier.
        /// Setting the same ID keeps count but still reruns SelectUpdate against the current data.
        /// </summary>
        int selectedID
        {
            get { return _selectedID; }
            set
            {
                if (_selectedID != value)
                {
                    count = 1;
                }
                _selectedID = value;
                SelectUpdate();
            }
        }

        protected override void Init(Rect rect, string title)
        {
            base.Init(rect, title);
            heroDataRect = new Rect(0, 0, 152, 64);
            // The soldier stats panel sits under the hero panel (64 + 4 = 68). The list frame sits
            // to the right of it at x = 152 + 4 = 156.
            soldierDataRect = new Rect(0, 68, 152, 124);
            boxFrameRect = new Rect(soldierDataRect.x + soldierDataRect.width + 4, 0, 168, 192);
            citySoldierLabel = new Rect(8, 0, boxFrameRect.width, 20);
            valueRect = new Rect(0, boxFrameRect.y + boxFrameRect.height + 4, client.width, 48);
            citySoldierIcon = new SoldierIcon();

            // The Cancel button sits bottom right, OK sits 84 px to its left, and the blank bar
            // fills the remaining width on the left.
            closeRect = new Rect(client.width - 80, client.height - 26, 80, 26);
            okRect = new Rect(closeRect.x - 80 - 4, client.height - 26, 80, 26);
            blankRect = new Rect(0, closeRect.y, okRect.x - 4, 26);
            lineRect = new Rect(0, closeRect.y - 8, client.width, 4);

            maxBtnRect = new Rect(valueRect.width - 60 - 6, 20, 60, 20);
            // The slider runs from the left margin to 20 px short of the Max button.
            sliderRect = new Rect(8, 20, maxBtnRect.x - 20 - 8, 20);
            valueLabelRect = new Rect(8, 4, client.width - 16, 16);
            slider = new ComboSliderUI();
            list = new VList(40, 1);

            // Copies frameStyle and gives only the on-state a selected frame, so the toggled
            // (selected) list row stands out.
            listItemStyle = new GUIStyle(frameStyle);
            listItemStyle.onNormal.background = (Texture2D)Resources.Load("gui/window/frame_selected");
        }

        void SelectUpdate()
        {
            if (heroData == null || cityData == null) return;
            heroPopu = heroData.Popu;
            heroFightValue = heroData.FightValue;
            heroMaxBear = heroData.MaxBear;
            // With no selection the hero's free supply is shown, and every count limit is zero.
            if (_selectedID <= 0)
            {
                popuRemain = heroData.MaxPopu - heroData.Popu;
                maxCount = 0;
                count = 0;
                minCount = 0;
                soldierRes = null;
            }
            else
            {
                GameData.gameData.envData.SoldierRes.TryGetValue(_selectedID, out soldierRes);
                // When replacing another type, the hero's whole stack of delID is taken off the
                // supply and strength baselines, and its Bear once off the load baseline. For
                // example, Popu 50 with 10 replaced soldiers at Popu 2 gives heroPopu 30. Nothing
                // is subtracted when the replaced type is the one selected.
                if (delID > 0 && delID != selectedID)
                {
                    int delCount = 0;
                    SoldierResData delSoldierRes;
                    GameData.gameData.envData.SoldierRes.TryGetValue(delID,out delSoldierRes);
                    IDCountData delCountData = heroData.Soldiers.Where(item => item != null && item.ID == delID).FirstOrDefault();
                    if (delCountData != null) {
                        delCount = delCountData.Count;
                    }
                    heroPopu = heroData.Popu - (delCount * delSoldierRes.Popu);
                    heroFightValue = heroData.FightValue - (delCount * delSoldierRes.FightValue);
                    heroMaxBear = heroData.MaxBear - delSoldierRes.Bear;
                }
                IDCountData citySolider;//士兵数据
                cityData.Soldiers.TryGetValue(selectedID,out citySolider);//获取选中士兵数据
                if (citySolider != null)
                {
                    popuRemain = heroData.MaxPopu - heroPopu;//剩余人口
                    // For example, MaxPopu 100 and heroPopu 30 leave 70. At Popu 3 per soldier
                    // that allows 23, and a garrison of 15 caps maxCount at 15.
                    maxCount = Mathf.Min(Mathf.FloorToInt(popuRemain / soldierRes.Popu), citySolider.Count);//最大数量
                    // The lower bound is 1 whenever any soldier fits, and the clamp pulls a stale
                    // count back into the new range.
                    minCount = maxCount > 0 ? 1 : 0;//最小数量
                    count = Mathf.Clamp(count, minCount, maxCount);//修正数量
                }
                else
                {
                    // The selected type is no longer in the city's garrison, so nothing can be
                    // added.
                    maxCount = 0;
                    count = 0;
                    minCount = 0;
                }
            }
        }
		
		public bool Update()
		{
            // Marks the time of this load for the 3-second refresh in OnWindow.
            preTime = Time.time;
            // On a missing city or hero this logs and returns false, and leaves the previous list
            // and selection untouched.
            if (!GameData.gameData.userData.Citys.TryGetValue(cityID, out cityData))
            {
                Debug.LogError("ID=" + cityID + " cityData is null");
                return false;
            }
            if (!cityData.Heros.TryGetValue(heroID, out heroData))
            {
                Debug.LogError("cityID=" + cityID + " heroID=" + heroID + " heroData is null");
                return false;
            }
            List<SoldierResData> soldierlist= new List<SoldierResData>(GameData.gameData.envData.SoldierRes.Values.Where(i=>i.Class == heroData.Class));
            // Sorts with SoldierResData's own default comparison.
            soldierlist.Sort();
            citySoldiers.Clear();
            foreach (var solr in soldierlist)
            {
                IDCountData idCount=null;
                if (cityData.Soldiers.TryGetValue(solr.ResID, out idCount)) {
                    if (idCount.Count > 0)
                    {
                        citySoldiers.Add(idCount);
                    }
                }
                
            }
            // Keeps the current selection if that type is still in the rebuilt list, and clears it
            // otherwise. Both branches go through the setter, so the limits are recomputed against
            // the fresh data.
            IDCountData def = citySoldiers.Where(item => item.ID == selectedID).FirstOrDefault();
            if (def == null)
            {
                selectedID = 0;
            }
            else
            {
                selectedID = def.ID;
            }
            return true;
		}

		protected override void OnWindow(bool enabled)
        {
			// Reloads the data every 3 seconds while the window is drawn, so garrison changes made
			// elsewhere show up.
			if(Time.time - preTime > 3)
			{
				Update();
			}
			base.OnWindow(enabled);
            valueOnGUI(enabled);
            SoldierResOnGUI(soldierRes, enabled);
            HeroOnGUI(heroData, enabled);

            list.OnGUI(enabled, boxFrameRect, citySoldiers, OnGUI_ListItem, blankStyle);

            GUI2X.Box(lineRect, string.Empty, lineStyle);
            GUI2X.Box(blankRect, string.Empty, blankStyle);
            // OK is clickable only when no command is pending, a type is selected, and count lies
            // between 1 and maxCount.
            GUI.enabled = enabled && !GameData.gameData.cmdLock && soldierRes!=null && count>0 && count <= maxCount;
            if (SoundButton.OnGUI(okRect, "OK", GUIStyles.button))
            {
                AddSoldier(selectedID, count, this.delID);
            }
            // Restored before Cancel, so Cancel still works while OK is disabled.
            GUI.enabled = enabled;
            if (SoundButton.OnGUI(closeRect, "Cancel", GUIStyles.button))
            {
                Close();
            }
            GUI.enabled = enabled;
        }

       

        void valueOnGUI(bool enabled)
        {
            GUI2X.BeginGroup(valueRect, bannerStyle);
            if (soldierRes == null)
            {
                GUI2X.Label(valueLabelRect, "Sup: 0", textStyleL);
                GUI2X.Label(valueLabelRect, "Count: 0/0", textStyleR);
            }
            else
            {
                // Supply used by the chosen count, e.g. 5 soldiers at Popu 3 shows "Sup: 15".
                GUI2X.Label(valueLabelRect, "Sup: " + (count*soldierRes.Popu), textStyleL);
                GUI2X.Label(valueLabelRect, "Count: " + count + "/" + maxCount, textStyleR);
            }
            GUI.enabled = enabled && selectedID > 0 && maxCount > 0;
            if (SoundButton.OnGUI(maxBtnRect, "Max", GUIStyles.button))
			{
				count = maxCount;
			}
            // Clamps before the slider, because a refresh can lower maxCount below the current
            // count; the slider then returns the user's new value.
            count = Mathf.Clamp(count, minCount, maxCount);
            count = slider.OnGUI(sliderRect, count, minCount, maxCount);
            GUI.enabled = true;
            GUI2X.EndGroup();
        }

        protected void HeroOnGUI(HeroData heroData, bool enabled)
        {
            GUI2X.BeginGroup(heroDataRect, bannerStyle);
            if (heroData != null)
            {
                int pop = 0;
                int fight = 0;
                int load = 0;
                // Preview of the hero after the assignment, built on the baselines that already
                // exclude a replaced stack. For example, heroPopu 30 plus 3 × 5 shows "45/100".
                // With no selection all three values show 0.
                if (soldierRes != null)
                {
                    pop = heroPopu + soldierRes.Popu * count ;
                    fight = heroFightValue + soldierRes.FightValue * count ;
                    load = heroMaxBear + soldierRes.Bear * count ;
                }
                // Rows are 14 px tall and stacked downward; the width comes from soldierDataRect,
                // which is as wide as the hero panel.
                Rect rect = new Rect(8, 4, soldierDataRect.width - 16, 14);
                QualityLabel.OnGUI(rect, heroData.HeroName + "(Lv: " + heroData.Level + ")", heroData.Quality, textStyleL);
                rect.y += rect.height;
                GUI2X.Label(rect, "Sup: ", textStyleL);
                GUI2X.Label(rect, pop + "/" + heroData.MaxPopu, textStyleR);
                rect.y += rect.height;
                GUI2X.Label(rect, "Str: ", textStyleL);
                GUI2X.Label(rect, fight.ToString(), textStyleR);
                rect.y += rect.height;
                GUI2X.Label(rect, "Load: ", textStyleL);
                GUI2X.Label(rect, load.ToString(), textStyleR);
            }
            GUI2X.EndGroup();
        }

        protected void SoldierResOnGUI(SoldierResData soldierRes, bool enabled)
        {
            GUI2X.BeginGroup(soldierDataRect, bannerStyle);
            // With no selected type, only the empty panel frame is drawn.
            if (soldierRes != null)
            {
                Rect rect = new Rect(8, 4, soldierDataRect.width - 16, 14);
                GUI2X.Label(rect, soldierRes.Name, textStyleL);
                rect.y += rect.height;
                GUI2X.Label(rect, "HP: ", textStyleL);
                GUI2X.Label(rect, soldierRes.HP.ToString(), textStyleR);
                rect.y += rect.height;
                GUI2X.Label(rect, "Atk: ", textStyleL);
                GUI2X.Label(rect, soldierRes.Damage.ToString(), textStyleR);
                rect.y += rect.height;
                GUI2X.Label(rect, "Def: ", textStyleL);
                GUI2X.Label(rect, soldierRes.Armor.ToString(), textStyleR);
                rect.y += rect.height;
                GUI2X.Label(rect, "Target: ", textStyleL);
                GUI2X.Label(rect, soldierRes.attackTypeStr.ToString(), textStyleR);
                rect.y += rect.height;
                GUI2X.Label(rect, "Range: ", textStyleL);
                GUI2X.Label(rect, soldierRes.Range.ToString(), textStyleR);
                rect.y += rect.height;
                GUI2X.Label(rect, "Load: ", textStyleL);
                GUI2X.Label(rect, soldierRes.Bear.ToString(), textStyleR);
                rect.y += rect.height;
                GUI2X.Label(rect, "Sup: ", textStyleL);
                GUI2X.Label(rect, soldierRes.Popu.ToString(), textStyleR);
            }
            GUI2X.EndGroup();
        }
        private void OnGUI_ListItem(bool enabled, Rect clip,Rect r, IDCountData data)
        {
            // A click on the row that is already selected acts like OK under the same conditions.
            // Only the part of the row inside the list's clip area counts, so rows scrolled partly
            // out of view react only where they are visible. The sound is played here because this
            // path is not a button.
            if (enabled && data.ID == selectedID && count > 0 && count <= maxCount && GUITouch.IsClick && !GameData.gameData.cmdLock)
            {
                if (r.Intersect(clip).Contains(GUI2X.ScreenToGUIPoint(GUITouch.position)))
                {
                    Game.sfxSource.PlayOneShot(Sound.Button);
                    AddSoldier(selectedID, count, this.delID);
                }
            }
            GUI2X.BeginGroup(r);
            GUI.enabled = enabled;
            if (SoundToggle.OnGUI(new Rect(0, 0, r.width, r.height), data.ID == selectedID, string.Empty, listItemStyle))
            {
                // Goes through the setter, so choosing another type resets count to 1 and
                // recomputes its limits.
                selectedID = data.ID;
            }
            GUI.enabled = true;
            citySoldierIcon.OnGUI(new Rect(4, 4, 32, 32), data.ID, data.Count);

            SoldierResData solRes;
            // The name is drawn only when the type exists in the resource table; the icon above is
            // drawn either way.
            if (GameData.gameData.envData.SoldierRes.TryGetValue(data.ID, out solRes))
            {
                GUI2X.Label(new Rect(40, 4, r.width - 44, 32), solRes.Name, textStyleM);
            }
            GUI2X.EndGroup();
        }

        protected void AddSoldier(int resID, int count, int delID)
        {
            // Subscribes before sending and keeps the returned serial number, so the handler can
            // ignore replies to other commands. The two soldier strings are built by heroData from
            // the type, the count, the slot index passed to the constructor, and the replaced
            // type.
            GameData.gameData.OnSendCmdReturn += On_My_SoldierAssign;//发送指令返回事件
            serialNo = GameData.gameData.SendCmd(GameCmd.My_SoldierAssign, true, cityID.ToString(), heroID.ToString(), heroData.GetSoldierString(resID,count,delID),heroData.GetSoldierIndexString(resID,index,delID));//分配士兵指令

        }

        protected void On_My_SoldierAssign(GameEventArgs e)
        {
            // Only the reply to this window's own command is handled, and the handler unsubscribes
            // once it arrives. On a code other than "0" the window stays open with no handler
            // attached, and a new OK subscribes again.
            if (serialNo == e.serialNo)
            {
                GameData.gameData.OnSendCmdReturn -= On_My_SoldierAssign;
                if (e.code == "0")
                {
                    // Success saves the hero's soldiers, notifies the caller with a null argument,
                    // and then closes the window.
                    HeroData.SoldierSave(heroData.HeroID);
                    if (callback != null)
                    {
                        callback(null);
                    }
                    Close();
                }
            }
        }
    } 
}
