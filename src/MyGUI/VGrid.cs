/*
 * Lays items out as a scrolling grid: the list is split into rows, and each row goes to the VList
 * base as one item, with itemHeight and vGap passed to the base. Within a row, items are placed
 * left to right at a fixed width and gap.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MyGUI
{
    public class VGrid : VList
    {
        private int itemWidth;
        private int hGap;
        private int itemHeight;

        public VGrid(int itemWidth, int itemHeight, int vGap, int hGap)
            : base(itemHeight, vGap)
        {
            this.itemWidth = itemWidth;
            this.itemHeight = itemHeight;
            this.hGap = hGap;
        }

        public void OnGUI<T>(bool enabled, Rect r, List<T> datas, OnGUI_Item<T> onGUI_Item, GUIStyle blankStyle)
        {
            // The last column fits without its trailing gap. Width 290, item 90 and gap 10 give
            // floor(290 / 100) = 2, plus 1 because the leftover 90 holds an item, so 3 columns.
            int columns = Mathf.FloorToInt(r.width / (itemWidth + hGap));
            int extraColumn = r.width - columns * (itemWidth + hGap) >= itemWidth ? 1 : 0;
            columns = Mathf.Max(columns + extraColumn, 1);

            List<List<T>> newDatas = new List<List<T>>();
            List<T> newData = null;
            for (int count = 0; count < datas.Count; count++)
            {
                // At least one column is used; if r is narrower than one item, each row holds one
                // item.
                if (count % columns == 0)
                {
                    if (newData != null)
                    {
                        newDatas.Add(newData);
                    }
                    newData = new List<T>();
                }
                if (newData != null)
                    newData.Add(datas[count]);
            }
            // Adds the final, possibly short row; an empty list yields no rows.
            if (newData != null)
                newDatas.Add(newData);
            base.OnGUI<List<T>>(enabled, r, newDatas, (bool enabled2, Rect clip2, Rect r2, List<T> data2) =>
            {
                int x = 0;

                // The clip is moved into row-local coordinates to match the group opened next, so
                // item callbacks compare it with rects in the same space.
                Rect clipInRow = r2.Intersect(clip2);
                clipInRow.x -= r2.x;
                clipInRow.y -= r2.y;

                GUI2X.BeginGroup(r2);

                for (int i = 0; i < data2.Count; i++)
                {
                    Rect rr = new Rect(x, 0, itemWidth, itemHeight);
                    onGUI_Item(enabled2, clipInRow, rr, data2[i]);
                    x += itemWidth + hGap;
                }
                GUI2X.EndGroup();
            }, blankStyle);
        }
    }
}
