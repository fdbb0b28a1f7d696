/*
 * Draws a formation preview: a background box and then either a lock picture or a five-by-five
 * grid of letters. A cell value of 1 to 5 in the formation data is shown as A to E; values of 0 or
 * below leave the cell blank.
 */
using UnityEngine;
using System.Collections.Generic;

namespace MyGUI
{
    public class FormationIcon
    {
        protected GUIStyle bgStyle;
        protected GUIStyle textStyle;

        /// <summary>
        /// The default background is chosen by the player's race, read from global game data at
        /// construction.
        /// </summary>
        public FormationIcon()
            : this("icon/bg" + Data.GameData.gameData.userData.Race, new RectOffset(10, 10, 10, 10))
        {
        }

        private Texture2D lockIcon;
        private string[] indexStrs = new string[] { "A", "B", "C", "D", "E" };

        protected Dictionary<int, Texture> iconDic = new Dictionary<int, Texture>();

        public FormationIcon(string bg, RectOffset border)
        {
            this.bgStyle = new GUIStyle();
            this.bgStyle.normal.background = Resources.Load(bg) as Texture2D;
            this.bgStyle.border = border;

            this.textStyle = new GUIStyle(GUIStyles.textFieldWhite);
            this.textStyle.alignment = TextAnchor.MiddleCenter;

            this.lockIcon = Resources.Load("icon/soldier/lock") as Texture2D;
        }

        public void OnGUI(Rect rect, Data.Classes.FormationData formationData)
        {
            GUI2X.Box(rect, string.Empty, this.bgStyle);
            if(formationData.Lock)
            {
                GUI2X.DrawTexture(new Rect(rect.x + 1, rect.y + 1, rect.width - 2, rect.height - 2), this.lockIcon);
            }
            else
            {
                // The inner area, inset by one unit on each side, is split into five equal steps;
                // for example, a 52-wide rect gives cells 10 wide starting at x+1.
                float width = (rect.width - 2) / 5;
                float height = (rect.height - 2) / 5;
                Rect indexRect = new Rect(1, 1, width, height);
                float y = rect.y + 1;
                for(int row = 0; row < 5; row++)
                {
                    float x = rect.x + 1;
                    for(int col = 0; col < 5; col++)
                    {
                        // Data is indexed row first, and cell values must be at most 5, since the
                        // value minus one indexes the five-letter table.
                        if(formationData.Data[row][col] > 0)
                        {
                            indexRect.x = x;
                            indexRect.y = y;
                            GUI2X.Label(indexRect, this.indexStrs[formationData.Data[row][col] - 1], this.textStyle);
                        }
                        x += height;
                    }
                    y += width;
                }
            }
        }
    }
}
