/*
 * Draws a detail panel for one IDCountData. It looks up the entry's resource record by ID, then
 * draws the name in a large font over a black shadow. Below the name it draws a description area
 * that can be scrolled by touch. OnGUI lays out the name and passes the space left under it to
 * EquipOnGUI. The scroll offset and the pressed flag carry over between frames, and the offset is
 * reset to zero whenever a different data object is passed in.
 */
using Data;
using Data.Classes;
using UnityEngine;

namespace MyGUI
{
    public class ItemLabel
    {
        #region ▷ 变量

        #region ~ 私有变量

        // 是否按下
        private bool isMouseDown = false;

        #endregion

        #region ~ 公共变量

        // 内容位置
        public float scrollPosition = 0F;

        #endregion

        #region ~ 保护变量

        // 样式
        protected GUIStyle textStyleL;

        // 样式
        protected GUIStyle textStyleR;

        #endregion

        #region ~ 其它

        /// <summary>
        /// Last data object drawn, compared by reference on each call to detect a new selection and
        /// reset the scroll offset.
        /// </summary>
        private IDCountData preEquip = null;

        // 样式
        private GUIStyle nameStyleL;

        // 样式
        private GUIStyle shadowStyleL;

        // 最大拉动值
        private float maxScrollPosition = -1F;

        /// <summary>
        /// Resource record for the current ID, looked up again by TryGetValue on every OnGUI call.
        /// </summary>
        private ItemResData itemRes;

        #endregion

        #endregion

        #region ▷ 初始化

        public ItemLabel()
        {
            // 文字样式
            textStyleL = new GUIStyle(GUIStyles.textFieldWhite);
            textStyleL.alignment = TextAnchor.MiddleLeft;
            // Overflow clipping lets text draw past its label rect instead of being cut off there.
            textStyleL.clipping = TextClipping.Overflow;
            // Each style is built as a copy, so changing alignment or font here leaves the shared
            // GUIStyles base untouched.
            textStyleR = new GUIStyle(textStyleL);
            textStyleR.alignment = TextAnchor.MiddleRight;
            // 名字样式
            nameStyleL = new GUIStyle(textStyleL);
            nameStyleL.font = GUIStyles.largeFont;
            // 样式
            shadowStyleL = new GUIStyle(nameStyleL);
            // The shadow keeps the name's large font so both sets of glyphs line up; only the
            // colour differs.
            shadowStyleL.normal.textColor = Color.black;
        }

        #endregion

        #region ▷ GUI

        public void OnGUI(Rect rect, IDCountData itemData, RectOffset padding, GUIStyle frameStyle, bool enabled)
        {
            // The label is always drawn in the normal enabled state; the enabled parameter only
            // gates scrolling in EquipOnGUI.
            GUI.enabled = true;

            // Switching to another object starts its description at the top.
            if (itemData != preEquip)
            {
                scrollPosition = 0;
                preEquip = itemData;
            }

            // 底板
            if (frameStyle != null)
            {
                GUI2X.BeginGroup(rect, frameStyle);
            }
            else
            {
                GUI2X.BeginGroup(rect);
            }

            if (itemData != null)
            {
                GameData.gameData.envData.ItemRes.TryGetValue(itemData.ID, out this.itemRes);
                // 名称位置
                Rect nameRect = new Rect();
                {
                    // Content width inside the horizontal padding, truncated to int; e.g. a 300
                    // wide rect with 8 and 8 padding gives 284.
                    int width = (int)(rect.width - padding.right - padding.left);
                    // The name wraps at that width, so a long name takes more height and pushes
                    // the description down.
                    int height = (int)GUI2X.CalcHeight2X(nameStyleL, new GUIContent(itemRes.Name), width);
                    nameRect = new Rect(padding.left, padding.top, width, height);
                    // The shadow is drawn first, 2 px right and down, so the name drawn next sits
                    // on top of it.
                    GUI2X.Label(nameRect.Offset(new Vector2(2F, 2F)), itemRes.Name, shadowStyleL);
                    GUI2X.Label(nameRect, itemRes.Name, nameStyleL);
                }

                Rect equipRect = new Rect();
                {
                    // 内容位置
                    equipRect.x = padding.left;
                    equipRect.y = nameRect.y + nameRect.height;
                    equipRect.width = rect.width - padding.left - padding.right;
                    // Fills the rest above the bottom padding; e.g. height 200, top padding 8,
                    // name height 20, bottom padding 8 gives y 28 and height 164.
                    equipRect.height = rect.height - padding.bottom - equipRect.y;
                }

                // 绘制内容
                EquipOnGUI(equipRect, padding, itemRes, enabled);
            }

            // 底板
            GUI2X.EndGroup();
        }

        /// <summary>
        /// Handles touch scrolling, then draws the description shifted up by scrollPosition inside
        /// a group clipped to boxRect, and finally recomputes the scroll limit.
        /// </summary>
        private void EquipOnGUI(Rect boxRect, RectOffset padding, ItemResData itemRes, bool enabled)
        {
            // 可滚动	
            if (enabled && GUITouch.IsDown && boxRect.Contains(GUI2X.ScreenToGUIPoint(GUITouch.position)))
            {
                // A drag is only tracked if the press starts inside the box; the touch point is
                // converted from screen to GUI coordinates first.
                isMouseDown = true;
            }
            if (enabled && isMouseDown && GUITouch.IsDrag)
            {
                // The vertical drag delta is subtracted from the offset; the out-of-range result
                // is clamped at the end of this method.
                scrollPosition -= (GUITouch.DragDelta.y);
            }
            // Releasing ends the drag wherever the touch is and whether or not the panel is
            // enabled.
            if (isMouseDown && !GUITouch.IsDownOrHold)
            {
                isMouseDown = false;
            }

            GUI2X.BeginGroup(boxRect);

            // 说明
            Rect descRect = new Rect(0F, -scrollPosition, boxRect.width, 14F);

            // The text always starts with a heading line, followed by the description when there
            // is one.
            string str = "Item" + "\n";
            if (!string.IsNullOrEmpty(itemRes.Desc))
            {
                str += itemRes.Desc;
            }
            // Height is measured for the full wrapped text, so the label can extend below the box;
            // the group clips what falls outside.
            descRect.height = GUI2X.CalcHeight2X(textStyleL, new GUIContent(str), descRect.width);
            GUI2X.Label(descRect, str, textStyleL);

            GUI2X.EndGroup();

            // descRect.yMax + scrollPosition is the text's bottom at zero offset; e.g. text ending
            // at 300 in a 164 tall box gives a limit of 136, and shorter text gives 0.
            maxScrollPosition = Mathf.Max(descRect.yMax + scrollPosition - boxRect.height, 0F);
            // Clamping happens after drawing, so a drag past either end is shown for one frame and
            // pulled back on the next.
            scrollPosition = Mathf.Clamp(scrollPosition, 0F, maxScrollPosition);
        }
        #endregion
    }
}
