using System.Collections.Generic;
using UnityEngine;

namespace MyGUI
{
    /// <summary>
    /// Vertical list of fixed-height rows, scrolled by dragging inside it. Only rows that overlap
    /// the list area are drawn.
    /// </summary>
    public class VList
    {
        /// <summary>
        /// Draws one row. Called inside the list's group: clip is the visible list area and r the
        /// row, both in list coordinates.
        /// </summary>
        public delegate void OnGUI_Item<T>(bool enabled, Rect clip, Rect r, T data);

        /// <summary>
        /// Scroll offset of the first row, 0 or negative.
        /// </summary>
        public float oy;

        private float itemHeight;
        private float gap;
        private bool doDrag;

        public VList(float itemHeight, float gap)
        {
            this.itemHeight = itemHeight;
            this.gap = gap;
        }

        /// <summary>
        /// Draws datas into r. With a blankStyle, the space below the last row is filled with it.
        /// </summary>
        public void OnGUI<T>(bool enabled, Rect r, IList<T> datas, OnGUI_Item<T> item, GUIStyle blankStyle = null)
        {
            int count = datas == null ? 0 : datas.Count;
            float contentHeight = count * (itemHeight + gap);

            // A drag counts only when it started inside the list, and ends with the release.
            if (enabled)
            {
                if (GUITouch.IsDown && r.Contains(GUI2X.ScreenToGUIPoint(GUITouch.position)))
                {
                    doDrag = true;
                }
                if (doDrag && !GUITouch.IsDownOrHold)
                {
                    doDrag = false;
                }
                if (doDrag && GUITouch.IsDrag)
                {
                    oy += GUITouch.DragDelta.y;
                }
            }
            else
            {
                doDrag = false;
            }
            // The last gap does not count, so a full list ends flush with the bottom edge.
            oy = Mathf.Clamp(oy, Mathf.Min(0, r.height - (contentHeight - gap)), 0);

            GUI2X.BeginGroup(r);
            Rect clip = new Rect(0, 0, r.width, r.height);
            Rect itemRect = new Rect(0, oy, r.width, itemHeight);
            for (int i = 0; i < count; i++)
            {
                if (itemRect.yMax > 0 && itemRect.y < r.height)
                {
                    item(enabled, clip, itemRect, datas[i]);
                }
                itemRect.y += itemHeight + gap;
            }
            if (blankStyle != null && itemRect.y < r.height)
            {
                GUI2X.Box(new Rect(0, itemRect.y, r.width, r.height - itemRect.y), string.Empty, blankStyle);
            }
            GUI2X.EndGroup();
        }
    }
}
