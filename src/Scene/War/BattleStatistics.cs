/*
 * Shows a sliding statistics window for one battle. It has a row per side, with the hero and
 * animated bars for units, supply, units lost and supply lost, plus the attacker's loot banner.
 * The constructor sums each side's soldier entries into ArmyStatisticsData and gives both sides a
 * shared maximum per field, so their bars scale against the same value. OnGUI replaces the base
 * drawing with its own state handling: it measures deltaTime, slides the window in from the left,
 * then calls OnWindow, whose OnGUI_Row draws and advances the counting animation. Close both
 * closes the window and pops the current scene.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Scene.War
{
    public class BattleStatistics : MyGUI.WindowUIEx
    {
        /// <summary>
        /// Field order fixes the array indexes and must match the titles after "Hero": unit is
        /// Unit, pop is Supply, unitLost is Unit Lost and popLost is Sup Lost.
        /// </summary>
        public enum DataField 
        { 
            unit,
            pop,
            unitLost,
            popLost,
        }
        /// <summary>
        /// Per-side values: data holds the final totals, dataMax the larger total of the two sides,
        /// and dataNow the displayed value, which climbs from 0 toward data.
        /// </summary>
        class ArmyStatisticsData
        {
            /// <summary>
            /// Length popLost + 1 gives one slot per field as long as popLost stays the last
            /// member.
            /// </summary>
            public int[] data = new int[(int)DataField.popLost + 1];
            public int[] dataMax = new int[(int)DataField.popLost + 1];
            public float[] dataNow = new float[(int)DataField.popLost + 1];
        }
        
        string[] titles = new string[] { "Hero", "Unit", "Supply", "Unit Lost", "Sup Lost"};
        Data.Classes.BattleData data;

        Dictionary<int, Texture> resIconCache = new Dictionary<int, Texture>();

        GUIStyle textStyle;
        GUIStyle progressBarFrame;
        Texture progressBar;

        MyGUI.HeroIcon heroIcon;
        MyGUI.EquipIcon equipIcon = new MyGUI.EquipIcon();

        ArmyStatisticsData attackerStatisticsData, defenderStatisticsData;

        /// <summary>
        /// Horizontal offset of the window during the slide-in; 0 means it is in place.
        /// </summary>
        float ox;
        float deltaTime;
        
        /// <summary>
        /// Built on the first OnWindow call from the client width and reused on every call after
        /// that.
        /// </summary>
        float[] colWidths;

        public BattleStatistics(Data.Classes.BattleData warData):base(new Rect(0, 0, Game.screenWidth, Game.screenHeight), "Statistics")
        {
            mono = true;
            textStyle = new GUIStyle(GUIStyles.textFieldWhite);
            textStyle.alignment = TextAnchor.MiddleCenter;

            progressBar = (Texture)Resources.Load("GUI/progressBar/bar", typeof(Texture));
            progressBarFrame = new GUIStyle();
            progressBarFrame.border = new RectOffset(3, 3, 3, 3);
            progressBarFrame.normal.background = (Texture2D)Resources.Load("gui/progressBar/frame");
            heroIcon = new MyGUI.HeroIcon();

            data = warData;
            attackerStatisticsData = new ArmyStatisticsData();
            defenderStatisticsData = new ArmyStatisticsData();
            GenStatisticsData(data.attackerData, attackerStatisticsData);
            GenStatisticsData(data.defenderData, defenderStatisticsData);
            // Each field's maximum is the larger of the two totals and is written to both sides,
            // so the larger side's bar ends full. With 120 attacking units and 80 defending, both
            // get max 120, and the defender's bar fills two thirds.
            attackerStatisticsData.dataMax[(int)DataField.unit] = defenderStatisticsData.dataMax[(int)DataField.unit] = Mathf.Max(attackerStatisticsData.data[(int)DataField.unit] , defenderStatisticsData.data[(int)DataField.unit]);
            attackerStatisticsData.dataMax[(int)DataField.unitLost] = defenderStatisticsData.dataMax[(int)DataField.unitLost] = Mathf.Max(attackerStatisticsData.data[(int)DataField.unitLost], defenderStatisticsData.data[(int)DataField.unitLost]);
            attackerStatisticsData.dataMax[(int)DataField.pop] = defenderStatisticsData.dataMax[(int)DataField.pop] = Mathf.Max(attackerStatisticsData.data[(int)DataField.pop], defenderStatisticsData.data[(int)DataField.pop]);
            attackerStatisticsData.dataMax[(int)DataField.popLost] = defenderStatisticsData.dataMax[(int)DataField.popLost] = Mathf.Max(attackerStatisticsData.data[(int)DataField.popLost], defenderStatisticsData.data[(int)DataField.popLost]);
        }
        /// <summary>
        /// Counts only entries with a nonzero id and count. Supply multiplies by the soldier type's
        /// Popu from envData.SoldierRes, looked up by id: 10 soldiers with Popu 3 and 4 lost give
        /// pop 30 and popLost 12.
        /// </summary>
        private void GenStatisticsData(Data.Classes.BattleData.ArmyData armyData, ArmyStatisticsData statisticsData)
        {
            foreach (var soldierData in armyData.soldierDatas)
            {
                if (soldierData.id != 0 && soldierData.count != 0)
                {
                    statisticsData.data[(int)DataField.unit] += soldierData.count;
                    statisticsData.data[(int)DataField.unitLost] += soldierData.lost;
                    statisticsData.data[(int)DataField.pop] += soldierData.count * Data.GameData.gameData.envData.SoldierRes[soldierData.id].Popu;
                    statisticsData.data[(int)DataField.popLost] += soldierData.lost * Data.GameData.gameData.envData.SoldierRes[soldierData.id].Popu;
                }
            }
        }

        public override bool OnGUI(bool enabled)
        {
            // lastTime 0 marks the first call, so that frame counts no elapsed time. Later calls
            // within the same frame see the same Time.time and get deltaTime 0, so the animations
            // advance once per frame however often OnGUI runs.
            if (lastTime == 0)
            {
                deltaTime = 0;
            }
            else
            {
                deltaTime = Time.time - lastTime;
            }
            lastTime = Time.time;

            // A pending state is applied at the start of the call; entering Showing moves the
            // window one screen width to the left.
            if (nextState != MyGUI.WindowUI.State.None)
            {
                curState = nextState;
                nextState = MyGUI.WindowUI.State.None;
                switch (curState)
                {
                    case MyGUI.WindowUI.State.Showing:
                        ox = -Game.screenWidth;
                        break;
                }
            }
            switch (curState)
            {
                // While Showing, input is off and ox moves right by 2000 pixels per second until
                // it is clamped to 0 and the state turns to Show. On a 960-wide screen the slide
                // takes 0.48 seconds.
                case MyGUI.WindowUI.State.Showing:
                    enabled = false;
                    if (ox < 0)
                    {
                        ox += deltaTime * 2000;
                    }
                    if (ox >= 0)
                    {
                        ox = 0;
                        nextState = MyGUI.WindowUI.State.Show;
                    }
                    break;
                // Closing has no animation: the next call sets Close, and the method then returns
                // true.
                case MyGUI.WindowUI.State.Closing:
                    enabled = false;
                    nextState = MyGUI.WindowUI.State.Close;
                    break;
            }

            // The whole window, background and title included, is drawn shifted by ox.
            GUI2X.BeginGroup(new Rect(rect.x + ox, rect.y, rect.width, rect.height), MyGUI.WindowUI.bg);
            GUI2X.Label(new Rect(8, 0, 140, 20), title, titleStyle);

            GUI2X.BeginGroup(client);
            OnWindow(enabled);
            GUI2X.EndGroup();

            GUI2X.EndGroup();

            // Restores GUI.enabled in case OnWindow left it off.
            GUI.enabled = true;
            return curState == MyGUI.WindowUI.State.Close;
        }

        protected override void OnWindow(bool enabled)
        {
            base.OnWindow(enabled);

            Rect rect = new Rect(0, 0, client.width, 26);

            GUI2X.BeginGroup(rect, bannerStyle);
            // The hero column gets 110, and the other four share what is left after 8 more. A
            // 478-wide client gives (478 - 8 - 110) / 4 = 90 each. Because this runs once, later
            // changes to the client width are not picked up.
            if (colWidths == null)
            {
                float rw = (client.width - 8 - 110) / 4;
                colWidths = new float[] { 110, rw, rw, rw, rw };
            }
            Rect r = new Rect(4, 0, colWidths[0], rect.height);
            for (int i = 0; i < colWidths.Length; i++)
            {
                r.width = colWidths[i];
                GUI2X.Label(r, titles[i], textStyle);
                r.x += r.width;
            }
            GUI2X.EndGroup();

            // Attacker row, then defender row, each 32 high with a 1-pixel gap between them.
            rect.y = rect.yMax + 1;
            rect.height = 32;
            OnGUI_Row(rect, data.attackerData, attackerStatisticsData);
            rect.y = rect.yMax + 1;

            OnGUI_Row(rect, data.defenderData, defenderStatisticsData);
            rect.x = 0;
            // The loot banner is anchored 50 + 38 above the client bottom, leaving 38 pixels
            // beneath it.
            rect.y = client.height - 38 - 50;
            rect.width = client.width;
            rect.height = 50;

            GUI2X.BeginGroup(rect, bannerStyle);
            if (data != null)
            {
                // Same loot layout as the report window: resources, exp and gold from the left,
                // and equipment and function items from the right in 36-pixel steps.
                Rect ri = new Rect(8, (rect.height - 16) / 2, 16, 16); //资源
                foreach (Data.Classes.BattleData.ArmyData.ItemData itemData in data.attackerData.items)
                {
                    if (itemData.count > 0)
                    {
                        ri.width = 16;
                        Texture resIcon = GetResIcon(itemData.id);
                        if (resIcon != null)
                        {
                            GUI2X.DrawTexture(ri, resIcon);
                        }
                        ri.x = ri.xMax + 2;
                        ri.width = 50;
                        GUI2X.Label(ri, itemData.count.ToString(), textStyleL);
                        ri.x = ri.xMax + 4;
                    }
                }
                if (data.attackerData.exp > 0)
                {
                    ri.width = 60;
                    GUI2X.Label(ri, "Exp: " + data.attackerData.exp, textStyleL);
                }
                if (data.attackerData.money > 0)
                {
                    ri.x = ri.xMax + 4;
                    ri.width = 100;
                    GUI2X.Label(ri, "Gold: " + data.attackerData.money, textStyleL);
                }

                ri = new Rect(rect.width - 32 - 8, (rect.height - 32) / 2, 32, 32); //物品
                foreach (Data.Classes.EquipData equipData in data.attackerData.equips)
                {
                    equipIcon.OnGUI(ri, equipData.ResID, equipData.Quality);
                    if (enabled && GUITouch.IsGUIRectClick(ri))
                    {
                        new MyGUI.InfoEquipUI(equipData).AddToPopup();
                    }
                    ri.x -= 36;
                }
                foreach (var itemData in data.attackerData.funcItems)
                {
                    equipIcon.OnGUI(ri, itemData.id, 3);
                    if (enabled && GUITouch.IsGUIRectClick(ri))
                    {
                        new MyGUI.InfoEquipUI(new Data.Classes.IDCountData(itemData.id, itemData.count)).AddToPopup();
                    }
                    ri.x -= 36;
                }
            }
            GUI2X.EndGroup();

            // Besides closing the window, Close pops the current scene.
            if (OnGUI_Bottom(new string[] { "Close" }, new bool[] { enabled }) == "Close")
            {
                Close();
                Game.game.PopScene();
            }

        }

        /// <summary>
        /// Draws one side: hero icon and quality-colored name in the first column, then four bars
        /// in field order. Each bar fills dataNow / dataMax of its width less 2, and a zero max
        /// draws no fill, which avoids dividing by zero.
        /// </summary>
        private void OnGUI_Row(Rect r, Data.Classes.BattleData.ArmyData armyData, ArmyStatisticsData statisticsData)
        {
            GUI2X.BeginGroup(r, frameStyle);

            heroIcon.OnGUI(new Rect(4, 6, 20, 20), armyData.head, armyData.quality);
            MyGUI.QualityLabel.OnGUI(new Rect(26, 0, colWidths[0] - 26, r.height), armyData.heroName, armyData.quality, textStyle);

            Rect rr = new Rect(colWidths[0] + 8, 9, colWidths[1] - 8, 14);

            for (int i = 1; i < colWidths.Length; i++)
            {
                int k = i - 1;
                GUI2X.BeginGroup(rr, progressBarFrame);
                {
                    GUI2X.DrawTexture(new Rect(1, 1, statisticsData.dataMax[k] == 0 ? 0 : ((rr.width - 2) * (statisticsData.dataNow[k] / statisticsData.dataMax[k])), rr.height - 2), progressBar);
                }
                GUI2X.EndGroup();
                // The label shows dataNow cut to an int, so it counts up with the bar.
                GUI2X.Label(rr, ((int)statisticsData.dataNow[k]).ToString(), textStyle);
                // dataNow grows by data times deltaTime each frame, so every bar reaches its total
                // in about one second whatever its size, and the clamp stops it overshooting. For
                // data 300 at 0.02 seconds a frame, it adds 6 per frame for about 50 frames.
                if (statisticsData.dataNow[k] < statisticsData.data[k])
                {
                    statisticsData.dataNow[k] += statisticsData.data[k] * deltaTime;
                }
                if (statisticsData.dataNow[k] > statisticsData.data[k])
                {
                    statisticsData.dataNow[k] = statisticsData.data[k];
                }
                // The next bar starts 8 past this one; every bar uses colWidths[1] - 8 as its
                // width, which fits because columns 1 to 4 are equal.
                rr.x = rr.xMax + 4 + 4;
            }
            GUI2X.EndGroup();
        }

        /// <summary>
        /// Same lazy cache as in the report: negative ids give null without caching, and any other
        /// id is loaded once, null results included.
        /// </summary>
        private Texture GetResIcon(int id)
        {
            Texture resIcon = null;
            if (id >= 0 && !resIconCache.TryGetValue(id, out resIcon))
            {
                resIcon = (Texture)Resources.Load("icon/res/" + id);
                resIconCache.Add(id, resIcon);
            }
            return resIcon;
        }
    }

}
