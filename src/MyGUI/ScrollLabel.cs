/*
 * Draws text inside a clipped, padded box and lets the player scroll it vertically by dragging a
 * touch that started inside the box. OnGUI must run every GUI pass: it updates the drag state,
 * measures the wrapped text height, clamps scrollPosition to the overflow and draws the label
 * shifted up by that amount. New text resets the scroll to the top.
 */
using System;
using System.Linq;
using UnityEngine;

namespace MyGUI
{
    /// <summary>
    /// 滚动Label
    /// </summary>
    public class ScrollLabel
    {
        /// <summary>
        /// Set when a touch goes down inside the box and kept until no touch is down or held, so a
        /// drag that leaves the box still scrolls.
        /// </summary>
        bool isMouseDown;
        /// <summary>
        /// Callers may set this; OnGUI clamps it to 0..maxScrollPosition before drawing.
        /// </summary>
        public float scrollPosition;
        float maxScrollPosition = -1;

        Rect rect;
        Rect textRect;
        string preText;
        GUIStyle defaultTextStyle;

        public ScrollLabel()
        {
            defaultTextStyle = new GUIStyle(GUIStyles.textFieldWhite);
            defaultTextStyle.alignment = TextAnchor.UpperLeft;
        }

        public void OnGUI(Rect rect, string text, RectOffset padding, GUIStyle frameStyle, GUIStyle textStyle, bool enabled)
        {
            this.rect = rect;
            // Forces GUI on so the text draws undimmed; the enabled argument only decides whether
            // touches scroll.
            GUI.enabled = true;
            Rect r;
            r = new Rect();
            r.x = padding.left;
            r.y = padding.top;
            r.width = this.rect.width - padding.left - padding.right;
            r.height = this.rect.height - padding.top - padding.bottom;
            if (enabled)
            {
                if (GUITouch.IsDown && rect.Contains(GUI2X.ScreenToGUIPoint(GUITouch.position)))
                {
                    isMouseDown = true;
                }
                if (isMouseDown && GUITouch.IsDrag)
                {
                    scrollPosition -= GUITouch.DragDelta.y;
                }
                if (!GUITouch.IsDownOrHold)
                {
                    isMouseDown = false;
                }
            }
            if (preText != text)
            {
                scrollPosition = 0;
                textRect.y = 0;
                preText = text;
            }
            if (frameStyle != null)
            {
                GUI2X.BeginGroup(rect, frameStyle);
            }
            else
            {
                GUI2X.BeginGroup(rect);
            }
            // The inner group clips the text to the padded area; r is relative to the outer group,
            // so its origin is the padding corner.
            GUI2X.BeginGroup(r);
            textStyle = textStyle == null ? defaultTextStyle : textStyle;
            textRect = new Rect(0, 0, r.width, GUI2X.CalcHeight2X(textStyle, new GUIContent(text), r.width));
            // Example: text 200 high in an inner box 64 high allows scrolling up to 136; text
            // shorter than the box gives 0, so it can't scroll.
            maxScrollPosition = Mathf.Max(textRect.height - r.height, 0f);
            scrollPosition = Mathf.Clamp(scrollPosition, 0, maxScrollPosition);
            textRect.y = -scrollPosition;
            GUI2X.Label(textRect, text, textStyle);
            GUI2X.EndGroup();
            GUI2X.EndGroup();
        }
    }
}
