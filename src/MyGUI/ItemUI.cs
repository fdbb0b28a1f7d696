/*
 * Builds a full-screen inventory window with tabs for equipment, skills and items. Update rebuilds
 * a flat list from the user's pack for the current tab and restarts a refresh timer. OnWindow
 * calls Update again when that timer fires, draws the tabs and an icon grid of the list, and picks
 * a detail panel by the type of the selected entry. The selection is kept both as an object and as
 * an index, and the index is used to pick an entry again after the list has been rebuilt. Selling
 * sends a remove command, and On_My_EquipRemove handles the matching reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Data;
using Data.Classes;
using Core;
using UnityEngine;

namespace MyGUI
{
    public class ItemUI : WindowUIEx
    {
        #region ▷ 变量

        #region ~ override/virtual method BEGIN

        /// <summary>
        /// Tab labels; the clicked index becomes btnInt, which Update switches on, and the count
        /// sets the tab column height at 30 px per tab.
        /// </summary>
        private string[] gridStrings = new string[] {"Equip", "SKill", "Item"};

        #endregion ~ override/virtual method END

        #region ~ 组件

        // 刷新计时器
        private Timer timer;

        // 按钮风格数据索引
        private int btnInt;

        // 按钮组位置
        private Rect btnGridRect;

        // 底框位置
        private Rect boxRect;

        // 底框位置
        private Rect boxFrameRect;

        // 分割线位置
        private Rect lineRect;

        // 空白框位置
        private Rect blankRect;

        /// <summary>
        /// Filler under the tab buttons, reaching down to just above the divider.
        /// </summary>
        private Rect blankRect2;

        // close按钮位置
        private Rect closeRect;

        /// <summary>
        /// Sell button, placed left of Close with a 4 px gap.
        /// </summary>
        private Rect sellRect;

        /// <summary>
        /// Detail panel area between the tab column and the grid frame.
        /// </summary>
        private Rect selectEquipRect;

        // 装备2维列表
        private List<object> items;

        private MyGUI.Button.EquipToggle equipToggle;

        /// <summary>
        /// Serial number of the pending sell command, so On_My_EquipRemove ignores replies to other
        /// commands.
        /// </summary>
        private string serialNo;

        #region ^ 当前消息

        // 当前消息
        private object selectedItem;

        #endregion

        #region ^ 组件显示

        // 装备列表框
        private VGrid grid;

        // 装备消息
        private EquipLabel equipLabel;

        // 装备技能
        private SkillLabel skillLabel;

        private ItemLabel itemLabel;

        #endregion

        private ScrollLabel label;

        /// <summary>
        /// Index of the selection in items, used to pick an entry again when selectedItem has been
        /// cleared.
        /// </summary>
        private int selectedIndex = 0;

        #endregion

        #endregion

        #region ▷ 初始化

        /// <summary>
        /// index picks the tab that is shown first.
        /// </summary>
        public  ItemUI(int index = 0)
        {
            mono = true;
            Rect rect =  new Rect();
            rect.width = Game.screenWidth;
            rect.height = Game.screenHeight;
            // With the rect as large as the screen this gives 0; the formula centres a rect of any
            // size.
            rect.x = Mathf.FloorToInt((Game.screenWidth - rect.width) / 2F);
            rect.y = Mathf.FloorToInt((Game.screenHeight - rect.height) / 2F);
            
            
            
            btnInt = index;
            Init(rect, "Item");
            // Fills the list before the first frame and starts the timer; this must follow Init,
            // which creates the timer.
            this.Update();
        }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="title"></param>
        /// <returns></returns>
        protected override void Init(Rect rect, string title)
        {
            // 基类初始化
            base.Init(rect, title);

            // 按钮组
            btnGridRect = new Rect(0F, 0F, 80, 30 * gridStrings.Length);

            // 选择按钮
            closeRect = new Rect(client.width - 80, client.height - 26, 80, 26);
            sellRect = new Rect(closeRect.x - 80 - 4, closeRect.y, 80, 26);

            // 分割线
            lineRect = new Rect(0F, closeRect.y - 8, client.width, 4);

            // 填充
            blankRect = new Rect(0F, closeRect.y, sellRect.x - 4F, 26);
            blankRect2 = new Rect(btnGridRect.x, btnGridRect.y + btnGridRect.height + 4, btnGridRect.width, 0F);
            // The filler ends 4 px above the divider line.
            blankRect2.height = (lineRect.y - 4) - blankRect2.y;

            // 框
            boxFrameRect = new Rect(client.width - 168, 0F, 168, lineRect.y - 4);
            // Grid area inside the frame group, inset 4 px on every side.
            boxRect = new Rect(4F, 4F, boxFrameRect.width - 8, boxFrameRect.height - 8);

            selectEquipRect = new Rect(btnGridRect.xMax + 4, 0F, 0F, lineRect.y - 4);
            // Fills the gap up to 4 px before the frame; e.g. client width 800 puts the frame at
            // 632, the panel at 84, width 544.
            selectEquipRect.width = boxFrameRect.x - 4 - selectEquipRect.x;

            // 选择开关
            equipToggle = new MyGUI.Button.EquipToggle();
            // 装备栏
            grid = new VGrid(40, 40, 0, 0);
            // 装备消息
            equipLabel = new EquipLabel();
            skillLabel = new SkillLabel();
            itemLabel = new ItemLabel();

            label = new ScrollLabel();

            // Its Logic result drives the periodic refresh in OnWindow.
            timer = new Timer(3000);
        }

        #endregion

        #region ▷ 函数

        /// <summary>
        /// 刷新装备列表
        /// </summary>
        /// <returns></returns>
        public bool Update()
        {
            // A new list replaces the old one; selectedItem may still refer to an object from the
            // previous list.
            items = new List<object>();
            switch (btnInt)
            {
                // 装备
                case 0:
                    // 装备
                    foreach (EquipData item in GameData.gameData.userData.getPackEquipList(EquipData.EquipType.NONE, int.MaxValue).Where(
                        item => item.equipType == EquipData.EquipType.Weapon || item.equipType == EquipData.EquipType.Gloves || item.equipType == EquipData.EquipType.Cuff ||
                            item.equipType == EquipData.EquipType.Helmet || item.equipType == EquipData.EquipType.Chest || item.equipType == EquipData.EquipType.Pants || item.equipType == EquipData.EquipType.Boots || item.equipType == EquipData.EquipType.Amulet || item.equipType == EquipData.EquipType.Helmet))
                    {
                        items.Add(item);
                    }
                    // List<object>.Sort uses the elements' default comparer, so the entries must
                    // be mutually comparable.
                    items.Sort();
                    break;
                // 技能
                case 1:
                    foreach (EquipData item in GameData.gameData.userData.getPackEquipList(EquipData.EquipType.Skill, int.MaxValue))
                    {
                        items.Add(item);
                    }
                    items.Sort();
                    break;
                // 物品
                case 2:
                    // 消耗品
                    foreach (EquipData item in GameData.gameData.userData.getPackEquipList(EquipData.EquipType.Item, int.MaxValue))
                    {
                        items.Add(item);
                    }
                    // On the item tab the equipment-type consumables are sorted on their own, and
                    // the materials are appended after them.
                    items.Sort();
                    // 材料
                    List<IDCountData> iDCountDataList = GameData.gameData.userData.Items.Values
                        .Where(i => i != null && i.Count > 0)
                        .ToList();
                    // Materials include only non-null entries with a positive count.
                    iDCountDataList.Sort();
                    foreach (IDCountData data in iDCountDataList)
                    {
                        items.Add(data);
                    }
                    break;
                // 坐骑
                case 3:
                    foreach (EquipData item in GameData.gameData.userData.getPackEquipList(EquipData.EquipType.Mount, int.MaxValue))
                    {
                        items.Add(item);
                    }
                    items.Sort();
                    break;
            }
            // Any refresh, manual or timed, restarts the timer and so postpones the next automatic
            // one.
            timer.Start();
            return true;
        }

        #endregion

        #region ▷ GUI
        protected override void OnWindow(bool enabled)
        {
            if (timer.Logic())
            {
                Update();
            }
            // 拉伸UI
            base.OnWindow(enabled);

            int oldValue = btnInt;
            GUI.enabled = enabled;
            // Returns the tab index that is now active, changed if a button was clicked.
            btnInt = SoundGrid.OnGUI(btnGridRect, btnInt, gridStrings, 1, GUIStyles.button);
            if (oldValue != btnInt)
            {
                // A tab change clears the selection and points the index at the first entry before
                // rebuilding.
                selectedItem = null;
                selectedIndex = 0;
                Update();
            }

            // With nothing selected, the entry at selectedIndex is taken, clamped to the last
            // entry; e.g. after selling the last of 5 entries, index 4 becomes 3 in the new
            // 4-entry list.
            if (selectedItem == null && items != null && items.Count > 0)
            {
                if (selectedIndex >= items.Count)
                {
                    selectedIndex = items.Count - 1;
                    selectedItem = items[selectedIndex];
                }
                else
                {
                    selectedItem = items[selectedIndex];
                }
            }


            // 绘制框
            GUI2X.BeginGroup(boxFrameRect, frameStyle);
            // Each cell is drawn through the delegate, and clicking a toggle makes its entry the
            // selection and records its index.
            grid.OnGUI<object>(enabled, boxRect, items, delegate(bool enabled2, Rect clip, Rect r, object data)
                               {
                                   if (data is EquipData)
                                   {
                                       EquipData item = data as EquipData;
                                       // Equipment is highlighted by matching EquipID; when the
                                       // selection is not EquipData the compared value is 0.
                                       if (equipToggle.OnGUI(r, item.ResID, item.Quality, item.Count, (selectedItem is EquipData ? (selectedItem as EquipData).EquipID : 0) == item.EquipID))
                                       {
                                           selectedItem = data;
                                           selectedIndex = items.IndexOf(data);
                                       }
                                   }
                                   else
                                   {
                                       IDCountData item = data as IDCountData;
                                       // Materials are drawn with quality fixed at 3 and
                                       // highlighted by matching ID.
                                       if (equipToggle.OnGUI(r, item.ID, 3, item.Count, (selectedItem is IDCountData ? (selectedItem as IDCountData).ID : 0) == item.ID))
                                       {
                                           selectedItem = data;
                                           selectedIndex = items.IndexOf(data);
                                       }
                                   }
                               }, blankStyle);
            GUI2X.EndGroup();

            // 装备详细面板
            if (selectedItem is EquipData)
            {
                EquipData itemData = selectedItem as EquipData;
                // Skill-type equipment uses the skill panel, and all other equipment uses the
                // equipment panel.
                if (itemData.equipType == EquipData.EquipType.Skill)
                {
                    skillLabel.OnGUI(selectEquipRect, itemData, new RectOffset(8, 8, 8, 8), bannerStyle, enabled);
                }
                else
                {
                    equipLabel.OnGUI(selectEquipRect, itemData, new RectOffset(8, 8, 8, 8), bannerStyle, enabled);
                }
            }
            else if (selectedItem is IDCountData)
            {
                itemLabel.OnGUI(selectEquipRect, selectedItem as IDCountData, new RectOffset(8, 8, 8, 8), bannerStyle, enabled);
            }
            else
            {
                // With nothing selected an empty banner fills the panel area.
                GUI2X.Box(selectEquipRect, string.Empty, bannerStyle);
            }

            GUI2X.Box(lineRect, string.Empty, lineStyle);
            GUI2X.Box(blankRect, string.Empty, blankStyle);
            GUI2X.Box(blankRect2, string.Empty, blankStyle);

            GUI.enabled = enabled;
            // Sell is only clickable for equipment with a positive sell price.
            GUI.enabled = (enabled && selectedItem != null && selectedItem is EquipData && ((EquipData)selectedItem).MoneySell > 0);
            // A click is also ignored while the command lock is set.
            if (SoundButton.OnGUI(sellRect, "Sell", GUIStyles.button) && !GameData.gameData.cmdLock && selectedItem is EquipData)
            {
                // Subscribed for each sell and removed again in On_My_EquipRemove once the
                // matching reply arrives.
                GameData.gameData.OnSendCmdReturn += On_My_EquipRemove;
                serialNo = GameData.gameData.SendCmd(GameCmd.My_EquipRemove, true, (selectedItem as EquipData).EquipID);
            }

            // 关闭按钮
            GUI.enabled = enabled;
            if (SoundButton.OnGUI(closeRect, "Close", GUIStyles.button))
            {
                Close();
            }

            // 控制权
            GUI.enabled = enabled;
        }

        protected void On_My_EquipRemove(GameEventArgs e)
        {
            // Replies with other serial numbers are ignored and the handler stays subscribed.
            if (this.serialNo == e.serialNo)
            {
                GameData.gameData.OnSendCmdReturn -= On_My_EquipRemove;
                // Only code "0" clears the selection and rebuilds the list; any other code leaves
                // both as they are.
                if (e.code == "0")
                {
                    selectedItem = null;
                    // The next frame picks an entry again by the kept index, clamped to the new
                    // list length.
                    this.Update();
                }
            }
        }

        #endregion
    }
}
