/*
 * Shows a full-screen report of one battle: a banner with base name and time, side-by-side
 * attacker and defender panels, a loot banner, and Close and Review buttons. The data comes either
 * straight from the second constructor or asynchronously. In that case the first constructor sends
 * a War_Play command and subscribes to OnSendCmdReturn, and the handler builds BattleData from the
 * reply's War element once its serial number matches. Until then data is null, so OnWindow draws
 * empty frames and keeps Review disabled. Init builds the red and green text styles and the icon
 * helpers that OnWindow uses on every call.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Scene.War
{
    public class BattleReport : MyGUI.WindowUIEx
    {
        /// <summary>
        /// Serial number returned by SendCmd; the handler ignores replies whose serialNo differs,
        /// since they answer other requests.
        /// </summary>
        private string serialno;
        Data.Classes.BattleData data;
        GUIStyle textStyleM_Red, textStyleM_Green;
        MyGUI.HeroIcon heroIcon;
        MyGUI.SoldierIcon soldierIcon;
        /// <summary>
        /// Resource textures keyed by id and filled lazily by GetResIcon, so each id is loaded at
        /// most once.
        /// </summary>
        Dictionary<int, Texture> resIconCache = new Dictionary<int, Texture>();
        MyGUI.EquipIcon equipIcon = new MyGUI.EquipIcon();

        /// <summary>
        /// 从服务器获取战报
        /// </summary>
        /// <param name="warID"></param>
        public BattleReport(string warID): base(new Rect(0,0, Game.screenWidth, Game.screenHeight), "Report")
        {
            // The handler is attached before the command is sent; the serial number it will match
            // is only known once SendCmd returns.
            Data.GameData.gameData.OnSendCmdReturn += gameData_OnSendCmdReturn;
            serialno = Data.GameData.gameData.SendCmd(Data.GameCmd.War_Play, false, warID);
        }
        /// <summary>
        /// 外面已经有战斗数据
        /// </summary>
        /// <param name="warData"></param>
        public BattleReport(Data.Classes.BattleData warData)
            : base(new Rect(0, 0, Game.screenWidth, Game.screenHeight), "Report")
        {
            data = warData;
        }
        protected override void Init(Rect rect, string title)
        {
            base.Init(rect, title);
            // Both extra styles start as copies of textStyleM with the small font; green is cloned
            // from red, so only the color differs. They show each soldier slot's lost and rebirth
            // counts.
            textStyleM_Red = new GUIStyle(textStyleM);
            textStyleM_Red.normal.textColor = Color.red;
            textStyleM_Red.font = GUIStyles.smallFont;
            textStyleM_Green = new GUIStyle(textStyleM_Red);
            textStyleM_Green.normal.textColor = Color.green;
            heroIcon = new MyGUI.HeroIcon();
            soldierIcon = new MyGUI.SoldierIcon();
        }

        /// <summary>
        /// Unsubscribes on the first reply with the matching serial number, whether or not it
        /// succeeded; only code "0" sets data, so on any other code the report stays empty.
        /// </summary>
        void gameData_OnSendCmdReturn(Data.GameEventArgs e)
        {
            if (serialno == e.serialNo)
            {
                Data.GameData.gameData.OnSendCmdReturn -= gameData_OnSendCmdReturn;
                if (e.code == "0")
                {
                    data = new Data.Classes.BattleData(e.data.Element("War"));
                }
            }
        }
        protected override void OnWindow(bool enabled)
        {
            base.OnWindow(enabled);
            // Top banner, 30 high and as wide as the client; base name and time share one rect,
            // one left-aligned and one right-aligned.
            Rect rect = new Rect(0, 0, client.width, 30);
            GUI2X.BeginGroup(rect, bannerStyle);
            if (data != null)
            {
                Rect r = new Rect(8, 0, rect.width - 16, 30);
                GUI2X.Label(r, "From: " + data.attackerData.baseName, textStyleL);
                GUI2X.Label(r, "Time: " + data.execTime.ToString("M/d/yy HH:mm"), textStyleR);
            }
            GUI2X.EndGroup();

            // rect.y is 0 here, so it becomes 30 + 4 = 34, just under the banner. Each side panel
            // is half the client width less 2: a 480-wide client gives 238-wide panels, with the
            // right one at x 242, leaving a 4-pixel gap.
            rect.y += rect.yMax + 4;
            rect.width = Mathf.FloorToInt(client.width / 2) - 2;
            rect.height = 158;
            GUI2X.BeginGroup(rect, frameStyle);
            if (data != null)
            {
                // warResult is read from the attacker's side: positive is Win, negative Loss, zero
                // Draw; the defender panel inverts the sign test.
                GUI2X.Label(new Rect(rect.width - 60 - 8, 8, 60, 12), data.warResult != 0 ? data.warResult > 0 ? "Win" : "Loss" : "Draw", textStyleR);
                Rect r = new Rect(8, 8, 40, 40);
                heroIcon.OnGUI(r, data.attackerData.head, data.attackerData.quality);
                r.x += 48;
                r.width = rect.width - 48 - 8 - 8;
                r.height = 13;
                MyGUI.QualityLabel.OnGUI(r, data.attackerData.heroName, data.attackerData.quality, textStyleL);
                r.y += 14;
                GUI2X.Label(r, "Lv: " + data.attackerData.lv, textStyleL);
                r.y += 14;
                GUI2X.Label(r, "Player: " + data.attackerData.roleName, textStyleL);

                r.y = r.yMax + 10;
                r.x = 8;
                r.width = (rect.width - 16) / 2;
                r.height = 20;
                GUI2X.Label(r, "Sup: " + data.attackerData.popLost + "/" + data.attackerData.pop, textStyleL);
                r.x += r.width;
                GUI2X.Label(r, "Str: " + data.attackerData.strLost + "/" + data.attackerData.str, textStyleL);
                
                r.y = r.yMax + 8;
                r.x = 8;
                r.width = 32;
                r.height = 32;
                // Five 32-pixel slots span the panel inside its 8-pixel margins; the leftover
                // width is split into four gaps and added to the icon width to get the step. For a
                // 238-wide panel, (238 - 16 - 160) / 4 = 15.5, so each slot starts 47.5 right of
                // the previous one.
                float gap = ((rect.width - 16 - 160) / 4) + 32;

                int i = 0;
                foreach (Data.Classes.BattleData.ArmyData.SoldierData soldierData in data.attackerData.soldierDatas)
                {
                    // An entry with id 0 or count 0 is drawn as an empty slot; otherwise the icon
                    // shows the count, with lost in red and rebirth in green underneath.
                    if (soldierData.id != 0 && soldierData.count != 0)
                    {
                        soldierIcon.OnGUI(r, soldierData.id, soldierData.count);
                        Rect rr = new Rect(r.x, r.yMax + 4, r.width, 12);
                        GUI2X.Label(rr, soldierData.lost.ToString(), textStyleM_Red);
                        rr.y += 12;
                        GUI2X.Label(rr, soldierData.rebirth.ToString(), textStyleM_Green);
                    }
                    else
                    {
                        soldierIcon.OnGUI(r, null);
                    }
                    r.x += gap;
                    i++;
                }
                // Pads the row up to five slots; i carries on from the foreach count, so with five
                // or more entries this loop draws nothing.
                for (; i < 5; i++)
                {
                    soldierIcon.OnGUI(r, null);
                    r.x += gap;
                }
            }
            GUI2X.EndGroup();

            // Defender panel, same size and placed against the right edge; its hero icon sits on
            // the right and its labels are right-aligned, mirroring the attacker panel.
            rect.x = client.width - rect.width;
            GUI2X.BeginGroup(rect, frameStyle);
            if (data != null)
            {
                GUI2X.Label(new Rect(8, 8, 60, 12), data.warResult != 0 ? data.warResult < 0 ? "Win" : "Loss" : "Draw", textStyleL);
                Rect r = new Rect(rect.width - 40 - 8, 8, 40, 40);
                heroIcon.OnGUI(r, data.defenderData.head, data.defenderData.quality);
                r.x = 8;
                r.width = rect.width - 48 - 8 - 8;
                r.height = 13;
                MyGUI.QualityLabel.OnGUI(r, data.defenderData.heroName, data.defenderData.quality, textStyleR);
                r.y += 14;
                GUI2X.Label(r, "Lv: " + data.defenderData.lv, textStyleR);
                r.y += 14;
                GUI2X.Label(r, "Player: " + data.defenderData.roleName, textStyleR);

                r.y = r.yMax + 10;
                r.x = 8;
                r.width = (rect.width - 16) / 2;
                r.height = 20;
                GUI2X.Label(r, "Sup: " + data.defenderData.popLost + "/" + data.defenderData.pop, textStyleL);
                r.x += r.width;
                GUI2X.Label(r, "Str: " + data.defenderData.strLost + "/" + data.defenderData.str, textStyleL);

                r.y = r.yMax + 8;
                r.x = 8;
                r.width = 32;
                r.height = 32;
                float gap = ((rect.width - 16 - 160) / 4) + 32;

                int i = 0;
                foreach (Data.Classes.BattleData.ArmyData.SoldierData soldierData in data.defenderData.soldierDatas)
                {
                    if (soldierData.id != 0 && soldierData.count != 0)
                    {
                        soldierIcon.OnGUI(r, soldierData.id, soldierData.count);
                        Rect rr = new Rect(r.x, r.yMax + 4, r.width, 12);
                        GUI2X.Label(rr, soldierData.lost.ToString(), textStyleM_Red);
                        rr.y += 12;
                        GUI2X.Label(rr, soldierData.rebirth.ToString(), textStyleM_Green);
                    }
                    else
                    {
                        soldierIcon.OnGUI(r, null);
                    }
                    r.x += gap;
                    i++;
                }
                for (; i < 5; i++)
                {
                    soldierIcon.OnGUI(r, null);
                    r.x += gap;
                }
            }
            GUI2X.EndGroup();

            // Loot banner across the full width under the panels. Resources, exp and gold run left
            // to right, while equipment and function items run right to left from the right edge.
            rect.x = 0;
            rect.y = rect.yMax + 4;
            rect.width = client.width;
            rect.height = 50;
            GUI2X.BeginGroup(rect, bannerStyle);
            if (data != null)
            {
                // Each resource with a positive count takes a 16-pixel icon, 2 pixels of space, a
                // 50-wide count label and 4 more, 72 pixels in all; a null icon leaves its space
                // blank.
                Rect r = new Rect(8, (rect.height - 16) / 2, 16, 16); //资源
                foreach (Data.Classes.BattleData.ArmyData.ItemData itemData in data.attackerData.items)
                {
                    if (itemData.count > 0)
                    {
                        r.width = 16;
                        Texture resIcon = GetResIcon(itemData.id);
                        if (resIcon != null)
                        {
                            GUI2X.DrawTexture(r, resIcon);
                        }
                        r.x = r.xMax + 2;
                        r.width = 50;
                        GUI2X.Label(r, itemData.count.ToString(), textStyleL);
                        r.x = r.xMax + 4;
                    }
                }
                // Exp and Gold continue on the same row after the resources, and each appears only
                // when positive.
                if (data.attackerData.exp > 0)
                {
                    r.width = 60;
                    GUI2X.Label(r, "Exp: " + data.attackerData.exp, textStyleL);
                }
                if (data.attackerData.money > 0)
                {
                    r.x = r.xMax + 4;
                    r.width = 100;
                    GUI2X.Label(r, "Gold: " + data.attackerData.money, textStyleL);
                }

                // Items start 8 from the right edge and step left by 36; equipment comes first,
                // then function items, which are drawn with quality 3.
                r = new Rect(rect.width - 32 - 8, (rect.height - 32) / 2, 32, 32); //物品
                foreach (Data.Classes.EquipData equipData in data.attackerData.equips)
                {
                    equipIcon.OnGUI(r, equipData.ResID, equipData.Quality);
                    // A click opens an info popup only while enabled is true.
                    if (enabled && GUITouch.IsGUIRectClick(r))
                    {
                        new MyGUI.InfoEquipUI(equipData).AddToPopup();
                    }
                    r.x -= 36;
                }
                foreach (var itemData in data.attackerData.funcItems)
                {
                    equipIcon.OnGUI(r, itemData.id, 3);
                    if (enabled && GUITouch.IsGUIRectClick(r))
                    {
                        new MyGUI.InfoEquipUI(new Data.Classes.IDCountData(itemData.id, itemData.count)).AddToPopup();
                    }
                    r.x -= 36;
                }
            }
            GUI2X.EndGroup();

            // A 4-high separator line, with the button row 4 below it.
            rect.y = rect.yMax + 4;
            rect.height = 4;
            GUI2X.Box(rect, string.Empty, lineStyle);

            rect.y = rect.yMax + 4;
            rect.height = 26;
            rect.width = 80;
            rect.x = client.width - rect.width;
            // GUI.enabled gates the buttons: Close follows enabled, and Review also needs loaded
            // data. It is reset to true afterwards so later GUI code is not left disabled.
            GUI.enabled = enabled;
            if (MyGUI.SoundButton.OnGUI(rect, "Close", GUIStyles.button))
            {
                Close();
                // The handler is also detached on close, for when no matching reply has come yet;
                // removing a handler that is not attached does nothing in C#.
                Data.GameData.gameData.OnSendCmdReturn -= gameData_OnSendCmdReturn;
            }

            rect.x -= rect.width + 4;
            GUI.enabled = enabled && data != null;
            if (MyGUI.SoundButton.OnGUI(rect, "Review", GUIStyles.button))
            {
                // Review pushes a BattleFieldScene and passes it this BattleData.
                Game.game.PushScene(new BattleFieldScene(), data);
            }
            GUI.enabled = true;

            // Fills the space left of the two buttons, from x 0 to 4 short of Review, with a blank
            // box.
            rect.width = rect.x - 4;
            rect.x = 0;
            GUI2X.Box(rect, string.Empty, blankStyle);
        }

        /// <summary>
        /// Negative ids return null and are not cached; any other id is loaded from
        /// icon/res/&lt;id&gt; once and cached, including when the load gives null.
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
