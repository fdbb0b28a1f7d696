/*
 * Draws a scrollable detail panel for one piece of equipment. OnGUI frames the area and draws the
 * name with a black drop shadow and quality colour. It then passes the rest of the area to
 * EquipOnGUI, which stacks the slot, stats, level requirement, extra attributes, description and
 * sell price downward. A touch that starts inside the body arms dragging, and vertical drag then
 * moves scrollPosition. After drawing, the offset is clamped to the measured content height.
 * Scroll state persists between frames and resets whenever a different EquipData instance is
 * passed in.
 */
using Data.Classes;
using System.Collections.Generic;
using UnityEngine;

namespace MyGUI
{
	/// <summary>
	/// 装备详细信息
	/// </summary>
	public class EquipLabel
	{
		/// <summary>
		/// Set when a touch begins inside the body area, so a drag keeps scrolling after the finger
		/// leaves the box, until the touch is released.
		/// </summary>
		private bool isMouseDown = false;
		/// <summary>
		/// Vertical content offset in GUI units, where 0 shows the top; it is clamped to [0,
		/// maxScrollPosition] at the end of each EquipOnGUI call.
		/// </summary>
		public float scrollPosition = 0;

		/// <summary>
		/// Last equipment drawn, compared by reference to detect a change and reset scrolling.
		/// </summary>
		private EquipData preEquip;
		protected GUIStyle textStyleL;
		private GUIStyle shadowStyleL;
		protected GUIStyle textStyleR;
		private GUIStyle nameStyleL;
		/// <summary>
		/// Stays -1 until the first layout pass measures the content.
		/// </summary>
		private float maxScrollPosition = -1;
		
		/// <summary>
		/// ctor and init GUIStyles
		/// </summary>
		public EquipLabel()
		{
			// All styles derive from this left-aligned text style; Overflow clipping lets long
			// text draw past the label rect instead of being cut.
			textStyleL = new GUIStyle(GUIStyles.textFieldWhite);
			textStyleL.alignment = TextAnchor.MiddleLeft;
			textStyleL.clipping = TextClipping.Overflow;

			textStyleR = new GUIStyle(textStyleL);
			textStyleR.alignment = TextAnchor.MiddleRight;

			nameStyleL = new GUIStyle(textStyleL);
			nameStyleL.font = GUIStyles.largeFont;
			
			// The shadow keeps the large font so the black copy, offset by (2,2), lines up under
			// the coloured name.
			shadowStyleL = new GUIStyle(nameStyleL);
			shadowStyleL.normal.textColor = Color.black;
		}
		
		public void OnGUI(Rect rect, EquipData equipData, RectOffset padding, GUIStyle frameStyle, bool enabled)
		{
			// Forces drawing enabled so the panel never looks greyed out; interaction is gated
			// separately by the enabled argument.
			GUI.enabled = true;

			if (equipData != preEquip)
			{
				scrollPosition = 0f;
				preEquip = equipData;
			}

			if (frameStyle != null)
			{
				GUI2X.BeginGroup(rect, frameStyle);
			}
			else
			{
				GUI2X.BeginGroup(rect);
			}

			if (equipData != null)
			{
				// 装备名
				string equipName = equipData.EquipName + (equipData.StarLev > 0 ? " (+" + equipData.StarLev + ")" : string.Empty);

				int w = (int)(rect.width - padding.right - padding.left);
				// The name height is measured at the padded width, so a long name wraps and pushes
				// the body down.
				float h = GUI2X.CalcHeight2X(nameStyleL, new GUIContent(equipName), w);

				Rect nameRect = new Rect(padding.left, padding.top, rect.width - padding.right - padding.left, h);
				GUI2X.Label(nameRect.Offset(new Vector2(2, 2)), equipName, shadowStyleL);
				QualityLabel.OnGUI(nameRect, equipName, equipData.Quality, nameStyleL);

				Rect boxRect = new Rect();
				boxRect.x = padding.left;
				boxRect.y = nameRect.yMax;
				boxRect.width = rect.width - padding.left - padding.right;
				// The body fills from below the name to the bottom padding; coordinates are
				// already relative to the group.
				boxRect.height = rect.height - padding.bottom - boxRect.y;

				EquipOnGUI(boxRect, padding, equipData, enabled);
			}

			GUI2X.EndGroup();
		}

		private void EquipOnGUI(Rect boxRect, RectOffset padding, EquipData equipData, bool enabled)
		{
			// Dragging only arms when the press lands inside the body, in this group's GUI
			// coordinates.
			if (enabled && GUITouch.IsDown && boxRect.Contains(GUI2X.ScreenToGUIPoint(GUITouch.position)))
			{
				isMouseDown = true;
			}

			if (enabled && isMouseDown && GUITouch.IsDrag)
			{
				// Dragging upward (negative delta y) increases the offset, which moves the content
				// up.
				scrollPosition -= GUITouch.DragDelta.y;
			}

			if (isMouseDown && !GUITouch.IsDownOrHold)
			{
				isMouseDown = false;
			}

			GUI2X.BeginGroup(boxRect);
			// Single-line row height comes from measuring "Wj", which covers ascender and
			// descender; every row starts at -scrollPosition to apply the scroll.
			Rect rect = new Rect(0, -scrollPosition, boxRect.width, GUI2X.CalcSize2X(textStyleL, new GUIContent("Wj")).y);

			if (!string.IsNullOrEmpty(equipData.SlotName))
			{
				GUI2X.Label(rect, equipData.SlotName, textStyleL);
				rect.y += rect.height;
			}
							
			// Mounts only show a sell price; every other type shows the full stat block.
			if (equipData.equipType != EquipData.EquipType.Mount)
			{
				List<string> texts = new List<string>();
				// Each positive base stat becomes one line, and a positive StarUpRate is appended
				// to each as a percentage.
				if (equipData.Base.Attack > 0) texts.Add("+" + equipData.Base.Attack + " Attack" + (equipData.StarUpRate <= 0 ? string.Empty : " (+" + equipData.StarUpRate + "%)"));
				if (equipData.Base.Armor > 0) texts.Add("+" + equipData.Base.Armor + " Defense" + (equipData.StarUpRate <= 0 ? string.Empty : " (+" + equipData.StarUpRate + "%)"));
				if (equipData.Base.HP > 0) texts.Add("+" + equipData.Base.HP + " HP" + (equipData.StarUpRate <= 0 ? string.Empty : " (+" + equipData.StarUpRate + "%)"));
				if (equipData.Base.MP > 0) texts.Add("+" + equipData.Base.MP + " EP" + (equipData.StarUpRate <= 0 ? string.Empty : " (+" + equipData.StarUpRate + "%)"));

				if (texts.Count > 0)
				{
					string text = string.Join("\n", texts.ToArray());

					Rect labelRect = new Rect(rect.x, rect.y, rect.width, GUI2X.CalcHeight2X(textStyleL, new GUIContent(text), rect.width));
					QualityLabel.OnGUI(labelRect, text, equipData.Quality, textStyleL);
					rect.y = labelRect.yMax;
				}

				if (equipData.HeroLevel > 0)
				{
					GUI2X.Label(rect, "Requires Level " + equipData.HeroLevel, textStyleL);
					rect.y += rect.height;
				}

				// 拓展属性
				texts.Clear();

				// The stat list is reused here: the item's own attributes go first, then each
				// smelting gem's attributes, all in one label.
				if (equipData.Expand.Length > 0)
				{
					foreach (EquipData.EquipExpandData item in equipData.Expand)
					{
						texts.Add(item.Text);
					}
				}

				if (equipData.ExGemList.Length > 0)
				{
					GUI2X.Label(rect, "Smelting: ", textStyleL);

					foreach (EquipData.EquipExGemData item in equipData.ExGemList)
					{
						foreach (EquipData.EquipExpandData item2 in item.Expand)
						{
							texts.Add(item2.Text);
						}
					}
				}

				if (texts.Count > 0)
				{
					string text = string.Join("\n", texts.ToArray());

					Rect labelRect = new Rect(rect.x, rect.y, rect.width, GUI2X.CalcHeight2X(textStyleL, new GUIContent(text), rect.width));
					QualityLabel.OnGUI(labelRect, text, equipData.Quality, textStyleL);
					rect.y = labelRect.yMax;
				}

				if (!string.IsNullOrEmpty(equipData.Desc))
				{
					Rect labelRect = rect;
					labelRect.height = GUI2X.CalcHeight2X(textStyleL, new GUIContent(equipData.Desc), rect.width);
					GUI2X.Label(labelRect, equipData.Desc, textStyleL);
					rect.y = labelRect.yMax;
				}

				if (equipData.MoneySell > 0)
				{
					GUI2X.Label(rect, "Sell Price " + equipData.MoneySell, textStyleL);
					rect.y += rect.height;
				}
			}
			else
			{
				GUI2X.Label(rect, "Sell Price " + equipData.MoneySell, textStyleL);
				rect.y += rect.height;
			}

			GUI2X.EndGroup();

			// rect.y + scrollPosition is the total content height. Content ending at y=150 with
			// offset 20 in a 100-high box gives a max of 70. Content shorter than the box gives 0,
			// which disables scrolling.
			maxScrollPosition = Mathf.Max(rect.y + scrollPosition - boxRect.height, 0);
			scrollPosition = Mathf.Clamp(scrollPosition, 0f, maxScrollPosition);
		}
	}
}
