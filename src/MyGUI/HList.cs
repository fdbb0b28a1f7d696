using System.Collections.Generic;
using UnityEngine;

namespace MyGUI
{
    /// <summary>
    /// Horizontal list of fixed-width items, scrolled by dragging inside it. Only items that
    /// overlap the list area are drawn.
    /// </summary>
    public class HList
    {
        /// <summary>
        /// Draws one item. Called inside the list's group: clip is the visible list area and r the
        /// item, both in list coordinates.
        /// </summary>
        public delegate void OnGUI_Item<T>(bool enabled, Rect clip, Rect r, T data);

        /// <summary>
        /// Scroll offset of the first item, 0 or negative.
        /// </summary>
        public float ox;

        private float itemWidth;
        private float gap;
        private bool doDrag;

        public HList(float itemWidth, float gap)
        {
            this.itemWidth = itemWidth;
            this.gap = gap;
        }

        /// <summary>
        /// Draws datas into r. With a blankStyle, the space right of the last item is filled with
        /// it.
        /// </summary>
        public void OnGUI<T>(bool enabled, Rect r, IList<T> datas, OnGUI_Item<T> item, GUIStyle blankStyle = null)
        {
            int count = datas == null ? 0 : datas.Count;
            float contentWidth = count * (itemWidth + gap);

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
                    ox += GUITouch.DragDelta.x;
                }
            }
            else
            {
                doDrag = false;
            }
            // The last gap does not count, so a full list ends flush with the right edge.
            ox = Mathf.Clamp(ox, Mathf.Min(0, r.width - (contentWidth - gap)), 0);

            GUI2X.BeginGroup(r);
            Rect clip = new Rect(0, 0, r.width, r.height);
            Rect itemRect = new Rect(ox, 0, itemWidth, r.height);
            for (int i = 0; i < count; i++)
            {
                if (itemRect.xMax > 0 && itemRect.x < r.width)
                {
                    item(enabled, clip, itemRect, datas[i]);
                }
                itemRect.x += itemWidth + gap;
            }
            if (blankStyle != null && itemRect.x < r.width)
            {
                GUI2X.Box(new Rect(itemRect.x, 0, r.width - itemRect.x, r.height), string.Empty, blankStyle);
            }
            GUI2X.EndGroup();
        }
    }
}
