/*
 * Draws equipment slots on top of the shared icon drawing: a filled slot gets a background picked
 * by quality, the cached equip texture inset by one unit and an optional count, while empty and
 * locked slots reuse the quality-0 background with a slot-type or lock picture. The per-quality
 * background styles and the per-type slot textures are each loaded on first request and then kept
 * for the lifetime of the instance.
 */
using UnityEngine;
using System.Collections.Generic;

namespace MyGUI
{
    public class EquipIcon: IconBase
    {
        private Texture2D lockIcon;
        private Dictionary<int, Texture> typeIcons = new Dictionary<int, Texture>();

        public EquipIcon(string bg, RectOffset border)
            : base(bg, border)
        {
            this.lockIcon = Resources.Load("icon/soldier/lock") as Texture2D;
        }

        public EquipIcon()
        {
            this.lockIcon = Resources.Load("icon/soldier/lock") as Texture2D;
        }

        protected override Texture GetNew(int id)
        {
            return Resources.Load("icon/equip/" + id) as Texture;
        }

        protected override Texture GetDefault()
        {
            return Resources.Load("gui/hero/default") as Texture;
        }

        /// <summary>
        /// Caches the slot-type picture per type, including a null result from a missing resource,
        /// so each type is loaded at most once.
        /// </summary>
        private Texture GetTypeIcon(int type)
        {
            Texture typeIcon;
            if(!this.typeIcons.TryGetValue(type, out typeIcon))
            {
                typeIcon = Resources.Load("gui/hero/equip" + type) as Texture;
                this.typeIcons.Add(type, typeIcon);
            }
            return typeIcon;
        }

        private Dictionary<int, GUIStyle> qualityBgs = new Dictionary<int, GUIStyle>();
        /// <summary>
        /// Each quality gets its own copy of the base background style, keeping its border but
        /// swapping the texture; it is built once and reused.
        /// </summary>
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

        public void OnGUI(Rect rect, int resID, int quality)
        {
            this.OnGUI(rect, resID, quality, 0);
        }

        public void OnGUI(Rect rect, int resID, int quality, int count)
        {
            GUI2X.Box(rect, string.Empty, this.GetQualityBg(quality));

            Texture icon = this.GetIcon(resID);
            if(icon != null)
            {
                GUI2X.DrawTexture(new Rect(rect.x + 1, rect.y + 1, rect.width - 2, rect.height - 2), icon);
            }

            // A count of 0 or 1 draws no label; the three-argument overload passes 0.
            if(count > 1)
            {
                this.OnGUI_Label(ref rect, count.ToString());
            }
        }

        public void OnGUI_Empty(Rect rect, int type)
        {
            GUI2X.Box(rect, string.Empty, this.GetQualityBg(0));

            if(type > 0 && type < 14)
            {
                GUI2X.DrawTexture(rect, this.GetTypeIcon(type));
            }
        }

        public void OnGUI_Lock(Rect rect)
        {
            GUI2X.Box(rect, string.Empty, this.GetQualityBg(0));
            GUI2X.DrawTexture(rect, this.lockIcon);
        }
    }
}
