/*
 * Picker window that lists a hero's formations as cards in a horizontal list, with up to four
 * visible. Each frame OnGUI rebuilds the list from the hero and resizes and recentres the window
 * for 2 to 4 cards. After drawing, a chosen card's 1-based index is passed to the callback and the
 * window closes. Tapping a locked card opens a ConsumeUI purchase popup instead of selecting it.
 * With no formations the window closes, and with exactly one that formation is chosen
 * automatically.
 */
using Data;
using Data.Classes;
using System.Collections.Generic;
using UnityEngine;

namespace MyGUI
{
	/// <summary>
	/// 编队选择界面
	/// </summary>
	public class FormationSelectorUI : WindowUIEx
	{
		public delegate void OnFormationSelected(int formationIndex);

		/// <summary>
		/// Number of cards visible at once; each list item is 80 wide.
		/// </summary>
		private const int MaxShow = 4;
		private HList list = new HList(80, MaxShow);
		private float oxMin;
		private float ox;

		// UI
		private int selectedFormationID = 0;

		private HeroData heroData;
		private FormationIcon formtaionIcon;
		private List<FormationData> formationDatas;

		private OnFormationSelected callback;

		public FormationSelectorUI(Rect rect, HeroData heroData, OnFormationSelected onHeroSelected)
			: base(rect, "Select formation")
		{
			this.heroData = heroData;
			this.callback = onHeroSelected;
			formtaionIcon = new FormationIcon();
		}
		
		#region OnGUI
		
		public override bool OnGUI(bool enabled)
		{
			// Rebuilt every frame so changes to the hero's formations appear immediately.
			formationDatas = new List<FormationData>(heroData.Formations);
			int count = formationDatas.Count;

			if (count <= 0)
			{
				Close();
			}
			else if (count == 1 && !IsClosingOrClosed)
			{
				selectedFormationID = 1;
			}

			// Each card takes 84 units (80 plus a 4 gap), minus the trailing gap, so 3 formations
			// give 248. The count is clamped so the client fits two to four cards. The window
			// changes by the same amount as the client, keeping its border.
			Rect newClient = new Rect(client.x, client.y, 84 * Mathf.Clamp(count, 2, 4) - 4, 142);
			rect.width = rect.width - client.width + newClient.width;
			rect.x = (Game.screenWidth - rect.width) / 2;
			rect.height = rect.height - client.height + newClient.height;
			rect.y = (Game.screenHeight - rect.height) / 2;
			client = newClient;

			bool result = base.OnGUI(enabled);

			// Checked after drawing, so a selection made by a tap this frame is reported in the
			// same frame.
			if (selectedFormationID > 0)
			{
				if (callback != null) callback(selectedFormationID);
				selectedFormationID = 0;
				Close();
			}

			return result;
		}

		protected override void OnWindow(bool enabled)
		{
			list.OnGUI(enabled, new Rect(0, 0, client.width, client.height - 38), formationDatas, OnGUIFormationItem, blankStyle);

			string result = OnGUI_Bottom(new string[] { "Close" }, new bool[] { enabled });
			switch (result)
			{
				case "Close":
					Close();
					break;
			}
		}

		private void OnGUIFormationItem(bool enabled, Rect clip, Rect r, FormationData formationData)
		{
			if (enabled && GUITouch.IsClick)
			{
				if (r.Intersect(clip).Contains(GUI2X.ScreenToGUIPoint(GUITouch.position)))
				{
					if (formationData.Lock)
					{
						new ConsumeUI(PointFuncData.FuncIDs.Hero_MoreFormationGrid, 
							new ConsumeUI.Callback(i => { }), heroData.CityID, heroData.HeroID)
							.AddToPopup();
					}
					else
					{
						// The index is 1-based so that 0 can mean nothing is selected.
						selectedFormationID = formationDatas.IndexOf(formationData) + 1;
					}
				}
			}

			int artWidth = 80;
			int artHeight = 80;
			int artSpacingY = 4;

			int bannerWidth = 80;
			int bannerHeight = 20;

			GUI2X.BeginGroup(r);

			// Icon
			Rect frameRect = new Rect(0, 0, artWidth, artHeight);
			GUI2X.Box(frameRect, string.Empty, frameStyle);
			// Centres a 64x64 icon in the 80x80 frame.
			frameRect = new Rect((frameRect.width - 64) / 2, (frameRect.height - 64) / 2, 64, 64);
			formtaionIcon.OnGUI(frameRect, formationData);

			// 方阵名字栏目
			Rect rect = new Rect(0, artHeight + artSpacingY, bannerWidth, bannerHeight);
			GUI2X.Box(rect, string.Empty, bannerStyle);
			rect.x = 8;
			// Insets the name label 8 units on each side of the banner.
			rect.width = rect.width - 2 * rect.x;
			GUI2X.Label(rect, formationData.Name, textStyleM);

			GUI2X.EndGroup();
		}

		#endregion
	}
}
