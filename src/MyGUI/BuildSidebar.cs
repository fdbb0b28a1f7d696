/*
 * Shows a sidebar listing the buildings a city can still place at a chosen tile, and opens a
 * BuildUI popup when an entry is clicked. Update reads the city's class and takes that class's row
 * of resIDs, or, while a newcomer task is active, only the building mapped from that task in
 * resIDDic. For each entry it stores a RelInfo, and keeps the entry only if its count is below its
 * maximum. OnSidebar reruns Update whenever the timer is due and asks the callback to close the
 * sidebar once the city no longer exists. ItemOnGUI draws each row from buildResDatas and
 * buildRelInfos, which Update always rebuilds together.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Data;
using Data.Classes;
using Core;

namespace MyGUI
{
	public class BuildSidebar : SidebarBaseEx
	{
		private int cityID;
		private int clazz;
		private VList list;
		private Texture icon;
		private Dictionary<int, Texture> iconDic = new Dictionary<int, Texture>();
		/// <summary>
		/// Rows are indexed by cityData.Class, so the class must be 0 to 3; row 0 is empty, so a
		/// class-0 city lists nothing.
		/// </summary>
		private int[][] resIDs = { 
									 new int[]{},
									 new int[]{ 71016, 71017, 71001, 71002, 71008, 71004, 71005, 71007, 71006, 71009, 71015, 71010, 71012, 71011, 71013, 71014 },
		                             new int[]{ 72016, 72017, 72001, 72002, 72008, 72004, 72005, 72007, 72006, 72009, 72015, 72010, 72012, 72011, 72013, 72014 },
		                             new int[]{ 73016, 73017, 73001, 73002, 73008, 73004, 73005, 73007, 73006, 73009, 73015, 73010, 73012, 73011, 73013, 73014 }
								   };
		/// <summary>
		/// Maps a newcomer task ID to the single building offered while that task is current; a
		/// task missing here gives an empty list.
		/// </summary>
		private Dictionary<int, int> resIDDic = new Dictionary<int, int>()
		{
			{ 91001, 71016 },
			{ 92001, 72016 },
			{ 93001, 73016 },
			{ 91002, 71017 },
			{ 92002, 72017 },
			{ 93002, 73017 },
			{ 91005, 71002 },
			{ 92005, 72002 },
			{ 93005, 73002 },
			{ 91006, 71005 },
			{ 92006, 72005 },
			{ 93006, 73005 },
			{ 91007, 71009 },
			{ 92007, 72009 },
			{ 93007, 73009 },
			{ 91008, 71008 },
			{ 92008, 72008 },
			{ 93008, 73008 },
			{ 91010, 71004 },
			{ 92010, 72004 },
			{ 93010, 73004 },
			{ 91012, 71007 },
			{ 92012, 72007 },
			{ 93012, 73007 },
		};
		private List<BuildResData> buildResDatas;
		/// <summary>
		/// Keyed by ResID. ItemOnGUI indexes it for every listed entry, so each entry added to
		/// buildResDatas must get a key here too.
		/// </summary>
		private Dictionary<int, RelInfo> buildRelInfos;
		private Timer timer;
		private UIResult.Callback callback;
		private int buildX;
		private int buildY;

		private Rect boxRect;
		private Texture item1;
		private Texture item2;
		private GUIStyle numStyle;
		private GUIStyle nameStyle;
		private Texture lockIcon;

		/// <summary>
		/// Init has to run before SetXY, because SetXY calls Update, which starts the timer that
		/// Init creates. The rect starts at x = screen width, 200 wide and full screen height.
		/// </summary>
		public BuildSidebar(int cityID, int buildX, int buildY, UIResult.Callback callback)
		{
			this.callback = callback;
			this.cityID = cityID;
			Init(new Rect(Game.screenWidth, 0, 200, Game.screenHeight));
			this.SetXY(buildX, buildY);
			Update();
		}

		/// <summary>
		/// The tile coordinates are not used by the list itself; they are only passed on to each
		/// BuildUI this sidebar opens.
		/// </summary>
		public void SetXY(int buildX, int buildY)
		{
			this.buildX = buildX;
			this.buildY = buildY;
			this.Update();
		}

		protected override void Init(Rect rect)
		{
			base.Init(rect);
			boxRect = new Rect(0, 0, client.width, client.height);
			timer = new Timer(3000);
			item1 = Resources.Load("icon/res/10001", typeof(Texture)) as Texture;
			item2 = Resources.Load("icon/res/10002", typeof(Texture)) as Texture;
			lockIcon = Resources.Load("icon/build/lock", typeof(Texture)) as Texture;
			numStyle = new GUIStyle(GUIStyles.textFieldWhite);
			numStyle.alignment = TextAnchor.MiddleRight;
			numStyle.wordWrap = false;
			nameStyle = new GUIStyle(GUIStyles.textFieldWhite);
			nameStyle.alignment = TextAnchor.MiddleLeft;
			nameStyle.wordWrap = false;
			list = new VList(40, 4);
		}

		/// <summary>
		/// Returns false and leaves the previous list in place when the city is gone; OnSidebar
		/// treats that as the signal to close.
		/// </summary>
		public bool Update()
		{
			CityData cityData = null;
			if (!GameData.gameData.userData.Citys.TryGetValue(cityID, out cityData)) return false;
			clazz = cityData.Class;

			List<BuildResData> buildResDatass = new List<BuildResData>();
			buildRelInfos = new Dictionary<int, RelInfo>();
			if (GameData.gameData.userData.CurNewerTask == 0)
			{
				for (int i = 0; i < resIDs[clazz].Length; i++)
				{
					int resID = resIDs[clazz][i];
					BuildResData buildResData = null;
					if (GameData.gameData.envData.BuildRes.TryGetValue(resID, out buildResData))
					{
						RelInfo relInfo = DataUtil.GetRelInfo(cityData, buildResData, buildResData.Relation[0]);
						// Only the first relation is checked. An entry with curCount 2 and
						// maxCount 2 is hidden, while curCount 1 of 2 stays listed.
						if (relInfo.curCount < relInfo.maxCount)
						{
							buildResDatass.Add(buildResData);
							buildRelInfos.Add(buildResData.ResID, relInfo);
						}
					}
				}
			}
			else
			{
				int resID = 0;
				if (resIDDic.TryGetValue(GameData.gameData.userData.CurNewerTask, out resID))
				{
					BuildResData buildResData = null;
					if (GameData.gameData.envData.BuildRes.TryGetValue(resID, out buildResData))
					{
						buildResDatass.Add(buildResData);
						buildRelInfos.Add(buildResData.ResID, DataUtil.GetRelInfo(cityData, buildResData, buildResData.Relation[0]));
					}
				}
			}
			// The new list replaces the old one only after it is fully built, so the drawing code
			// never iterates a partly filled list.
			buildResDatas = buildResDatass;
			// Restarting here means the next automatic refresh is counted from the last refresh,
			// including ones triggered by SetXY.
			timer.Start();
			return true;
		}

		protected override void OnSidebar(bool enabled)
		{
			base.OnSidebar(enabled);
			if (timer != null && timer.Logic())
			{
				if (!Update())
				{
					if (this.callback != null) this.callback(new UIResult(UIResult.CMD.Close, null));
				}
			}
			list.OnGUI(enabled, boxRect, buildResDatas, ItemOnGUI, blankStyle);
		}

		/// <summary>
		/// Draws one row in item-local coordinates. The 38x38 icon sits at (1,1) and the name
		/// starts at 1 + 38 + 4 = 43; the count label is right-aligned and ends 8 px before the
		/// row's right edge.
		/// </summary>
		public void ItemOnGUI(bool enabled, Rect clip, Rect itemRect, BuildResData resData)
		{
			Rect iconRect = new Rect(1, 1, 38, 38);
			Rect rightTopRect = new Rect(itemRect.width - 40 - 8, 0, 40, 16);
			Rect nameRect = new Rect(iconRect.x + iconRect.height + 4, 2, 100, 16);
			Rect item1IconRect = new Rect(50, 20, 16, 16);
			Rect item2IconRect = new Rect(100, 20, 16, 16);
			Rect item1Rect = new Rect(70, 20, 40, 16);
			Rect item2Rect = new Rect(120, 20, 40, 16);

			RelInfo relInfo = buildRelInfos[resData.ResID];
			// Caches by ResID, including null results, so a missing texture is looked up in
			// Resources only once. The icon field is used here only as scratch.
			if (!iconDic.TryGetValue(resData.ResID, out this.icon))
			{
				this.icon = Resources.Load(string.Concat("icon/build/", resData.ResID), typeof(Texture)) as Texture;
				iconDic.Add(resData.ResID, this.icon);
			}
			// RelInfo.subResource must contain keys 10001 and 10002, or these indexers throw. An
			// amount turns red when its met flag is false.
			string item1CountStr = relInfo.subResource[10001].count.ToString();
			string item2CountStr = relInfo.subResource[10002].count.ToString();
			// Reads as, for example, "2/5": the built count against the building's MaxCount.
			string rightTopStr = relInfo.curCount.ToString() + "/" + resData.MaxCount.ToString();
			GUIStyle item1Style = relInfo.subResource[10001].met ? GUIStyles.textFieldWhite : GUIStyles.textFieldRed;
			GUIStyle item2Style = relInfo.subResource[10002].met ? GUIStyles.textFieldWhite : GUIStyles.textFieldRed;

			GUI2X.BeginGroup(itemRect, frameStyle);

			if (this.icon != null)
			{
				GUI2X.DrawTexture(iconRect, this.icon);
			}
			if (!relInfo.checkMet && lockIcon != null)
			{
				// Puts a 16x16 lock in the icon's top-right corner, at (39 - 18, 3) = (21, 3),
				// when requirements are not met.
				Rect r = new Rect(iconRect.xMax - 18, iconRect.y + 2, 16, 16);
				GUI2X.DrawTexture(r, lockIcon); 
			}

			GUI2X.DrawTexture(item1IconRect, this.item1);
			GUI2X.DrawTexture(item2IconRect, this.item2);

			GUI2X.Label(nameRect, resData.Name, nameStyle);
			GUI2X.Label(rightTopRect, rightTopStr, numStyle);
			GUI2X.Label(item1Rect, item1CountStr, item1Style);
			GUI2X.Label(item2Rect, item2CountStr, item2Style);

			GUI2X.EndGroup();

			if (enabled)
			{
				if (GUITouch.IsClick)
				{
					// The touch point is tested against itemRect intersected with clip, so a click
					// on a part of the row outside the clip does nothing.
					if (itemRect.Intersect(clip).Contains(GUI2X.ScreenToGUIPoint(GUITouch.position)))
					{
						Game.sfxSource.PlayOneShot(Sound.Button);
						// Opens the build dialog for this entry with the tile the sidebar was
						// given; the sidebar itself stays open.
						Game.game.popupManager.AddPopup(new MyGUI.BuildUI(cityID, resData.ResID, buildX, buildY));
					}
				}
			}
		}
	}
}
