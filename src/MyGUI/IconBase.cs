/*
 * Provides the shared icon drawing used by the icon classes: a bordered background box, a texture
 * inset by one unit, and an optional small text label in the bottom-right corner. Textures are
 * resolved by id through GetIcon, which asks the subclass's GetNew, falls back to GetDefault, and
 * caches the result per id, so each id is loaded at most once per instance.
 */
using UnityEngine;
using System.Collections.Generic;

namespace MyGUI
{
    public class IconBase
    {
        protected GUIStyle bgStyle;
        protected GUIStyle textStyleRD;

        /// <summary>
        /// The default background is picked by the player's race, read from global game data.
        /// </summary>
        public IconBase()
            : this("icon/bg" + Data.GameData.gameData.userData.Race, new RectOffset(10, 10, 10, 10))
        {
        }

        protected Dictionary<int, Texture> iconDic = new Dictionary<int, Texture>();

        public IconBase(string bg, RectOffset border)
        {
            this.bgStyle = new GUIStyle();
            this.bgStyle.normal.background = Resources.Load(bg) as Texture2D;
            this.bgStyle.border = border;

            this.textStyleRD = new GUIStyle(GUIStyles.textFieldWhite);
            this.textStyleRD.alignment = TextAnchor.MiddleLeft;
            this.textStyleRD.wordWrap = false;
            this.textStyleRD.font = GUIStyles.smallFont;
            this.textStyleRD.clipping = TextClipping.Overflow;
            this.textStyleRD.padding = new RectOffset(1, 1, 1, 0);

            this.textStyleRD.normal.background = Resources.Load("icon/textBg") as Texture2D;
        }

        public void OnGUI(Rect rect, int id, string text)
        {
            this.OnGUI(rect, this.GetIcon(id), text);
        }

        public void OnGUI(Rect rect, int id)
        {
            // A count of -1 becomes a null text, so no label is drawn; any count of 0 or more is
            // shown.
            this.OnGUI(rect, id, -1);
        }

        public void OnGUI(Rect rect, int id, int count)
        {
            this.OnGUI(rect, this.GetIcon(id), count);
        }

        public void OnGUI(Rect rect, Texture icon)
        {
            this.OnGUI(rect, icon, null);
        }

        public void OnGUI(Rect rect, Texture icon, int count)
        {
            this.OnGUI(rect, icon, count >= 0 ? count.ToString() : null);
        }

        public void OnGUI(Rect rect, Texture icon, string text)
        {
            GUI2X.Box(rect, string.Empty, this.bgStyle);
            if(icon != null)
            {
                GUI2X.DrawTexture(new Rect(rect.x + 1, rect.y + 1, rect.width - 2, rect.height - 2), icon);
            }

            this.OnGUI_Label(ref rect, text);
        }

        /// <summary>
        /// The label's width comes from measuring the text; it is nine units tall and sits one unit
        /// in from the bottom and right edges.
        /// </summary>
        protected void OnGUI_Label(ref Rect rect, string text)
        {
            if(!string.IsNullOrEmpty(text))
            {
                GUIContent content = new GUIContent(text);
                Vector2 size = GUI2X.CalcSize2X(this.textStyleRD, content);
                GUI2X.Label(new Rect(rect.xMax - size.x - 1, rect.yMax - 9 - 1, size.x, 9), content, this.textStyleRD);
            }
        }

        protected Texture GetIcon(int id)
        {
            Texture icon = null;
            if(!this.iconDic.TryGetValue(id, out icon))
            {
                icon = this.GetNew(id);
                if(icon == null)
                {
                    icon = this.GetDefault();
                }

                // The cached value may be null when both hooks return null, as they do in the base
                // class; drawing then skips the texture.
                this.iconDic.Add(id, icon);
            }

            return icon;
        }

        protected virtual Texture GetNew(int id)
        {
            return null;
        }

        protected virtual Texture GetDefault()
        {
            return null;
        }
    }
}
