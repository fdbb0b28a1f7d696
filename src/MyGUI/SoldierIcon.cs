/*
 * Draws soldier icons through the shared icon drawing, adding a slot letter A to E in the top-left
 * corner, plus an empty-slot view with a small letter picture and a locked view. Clicking a drawn
 * soldier while enabled opens the soldier popup for its id.
 */
using UnityEngine;

namespace MyGUI
{
    public class SoldierIcon: IconBase
    {
        private Texture2D lockIcon;
        protected GUIStyle textStyleLU;
        private string[] indexStrs = new string[] { "A", "B", "C", "D", "E" };
        private Texture2D[] indexIcons = new Texture2D[5];

        public SoldierIcon()
        {
            for(int i = 0; i < 5; i++)
            {
                // Slot letter pictures are loaded by the letter names, so index i maps to the
                // letter at position i.
                this.indexIcons[i] = Resources.Load("icon/soldier/" + this.indexStrs[i]) as Texture2D;
            }

            this.lockIcon = Resources.Load("icon/soldier/lock") as Texture2D;

            this.textStyleLU = new GUIStyle(this.textStyleRD);
            this.textStyleLU.alignment = TextAnchor.MiddleLeft;
        }

        public void OnGUI_Lock(Rect rect)
        {
            GUI2X.Box(rect, string.Empty, this.bgStyle);
            GUI2X.DrawTexture(rect, this.lockIcon);
        }

        public void OnGUI_Empty(Rect rect, int index)
        {
            GUI2X.Box(rect, string.Empty, this.bgStyle);
            // A negative index draws just the background; otherwise a 16 by 16 picture sits 8
            // units in from the top-left.
            if(index >= 0)
            {
                rect.x += 8;
                rect.y += 8;
                rect.width = 16;
                rect.height = 16;
                GUI2X.DrawTexture(rect, this.indexIcons[index]);
            }
        }

        public void OnGUI_No(bool enabled, Rect rect, int id, int index, int count)
        {
            // An index of 5 or more draws nothing at all, not even the icon.
            if(index >= this.indexStrs.Length)
            {
                return;
            }

            this.OnGUI(rect, id, count);

            GUIContent content = new GUIContent(this.indexStrs[index]);
            Vector2 size = GUI2X.CalcSize2X(this.textStyleRD, content);
            // The letter width is measured with the bottom-right style but drawn with the
            // left-aligned copy.
            GUI2X.Label(new Rect(rect.x + 1, rect.y + 1, size.x, 9), this.indexStrs[index], this.textStyleLU);

            if(enabled && GUITouch.IsGUIRectClick(rect))
            {
                new SoldierUI(id).AddToPopup();
            }
        }

        protected override Texture GetNew(int id)
        {
            return Resources.Load("icon/soldier/" + id) as Texture;
        }

        protected override Texture GetDefault()
        {
            return Resources.Load("icon/soldier/default") as Texture;
        }
    }
}
