/*
 * Shows a 200 by 240 window centred on screen with details of either an equipment entry or an item
 * count entry, followed by a Close button. Equipment of skill type is drawn with the skill label
 * and other equipment with the equip label; each constructor sets only one of the two data fields.
 */
using UnityEngine;
using Data;
using Data.Classes;

namespace MyGUI
{
    public class InfoEquipUI: WindowUIEx
    {
        private EquipData equipData;
        private IDCountData itemData;

        /// <summary>
        /// Shifting right by one halves the free screen space to centre the window.
        /// </summary>
        public InfoEquipUI(EquipData equipData)
            : base(new Rect((Game.screenWidth - 200) >> 1, (Game.screenHeight - 240) >> 1, 200, 240), equipData.EquipName)
        {
            this.equipData = equipData;
        }

        public InfoEquipUI(IDCountData itemData)
            : base(new Rect((Game.screenWidth - 200) >> 1, (Game.screenHeight - 240) >> 1, 200, 240), string.Empty)
        {
            this.itemData = itemData;
            ItemResData itemResData;
            // The item's name becomes the title only when its id is found in the item resource
            // table; otherwise the title stays empty.
            if(GameData.gameData.envData.ItemRes.TryGetValue(itemData.ID, out itemResData))
            {
                this.title = itemResData.Name;
            }
        }

        private EquipLabel equipLabel = new EquipLabel();
        private ItemLabel itemLabel = new ItemLabel();
        private SkillLabel skillLabel = new SkillLabel();

        protected override void OnWindow(bool enabled)
        {
            base.OnWindow(enabled);
            if(this.equipData != null)
            {
                if(this.equipData.equipType == EquipData.EquipType.Skill)
                {
                    // The bottom 38 units of the client area are left for the button row.
                    this.skillLabel.OnGUI(new Rect(0, 0, this.client.width, this.client.height - 38), this.equipData, new RectOffset(), null, enabled);
                }
                else
                {
                    this.equipLabel.OnGUI(new Rect(0, 0, this.client.width, this.client.height - 38), this.equipData, new RectOffset(), null, enabled);
                }
            }
            else if(this.itemData != null)
            {
                this.itemLabel.OnGUI(new Rect(0, 0, this.client.width, this.client.height - 38), this.itemData, new RectOffset(), null, enabled);
            }

            string click = this.OnGUI_Bottom(new string[] { "Close" }, new bool[] { enabled });
            switch(click)
            {
                case "Close":
                    this.Close();
                    break;
            }
        }
    }
}
