/*
 * Draws hero portraits through the shared icon drawing, with an optional level text and a
 * background chosen by quality from the equip quality textures.
 */
using UnityEngine;
using System.Collections.Generic;

namespace MyGUI
{
    public class HeroIcon: IconBase
    {
        public HeroIcon()
        {
        }

        protected override Texture GetNew(int id)
        {
            return Resources.Load("icon/hero/" + id) as Texture;
        }

        protected override Texture GetDefault()
        {
            return Resources.Load("icon/hero/default") as Texture;
        }

        private Dictionary<int, GUIStyle> qualityBgs = new Dictionary<int, GUIStyle>();
        private GUIStyle GetQualityBg(int quality)
        {
            GUIStyle bg;
            if(!this.qualityBgs.TryGetValue(quality, out bg))
            {
                bg = new GUIStyle(this.bgStyle);
                bg.normal.background = Resources.Load("icon/equip/quality" + quality) as Texture2D;
                this.qualityBgs.Add(quality, bg);
            }
            return bg;
        }

        public void OnGUI(Rect rect, int head, int quality)
        {
            // An empty level string draws no label.
            this.OnGUI(rect, head, quality, string.Empty);
        }

        /// <summary>
        /// Swaps the quality background into the shared bgStyle field for one base draw, then
        /// restores it, so later plain draws keep the race background.
        /// </summary>
        public void OnGUI(Rect rect, int head, int quality, string lv)
        {
            GUIStyle tempStyle = this.bgStyle;
            this.bgStyle = this.GetQualityBg(quality);
            this.OnGUI(rect, head, lv);
            this.bgStyle = tempStyle;
        }
    }
}
