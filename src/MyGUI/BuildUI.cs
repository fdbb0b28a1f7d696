/*
 * Popup window that shows one building's description, costs, requirements and build time, and
 * sends the build command. The constructor stores the city, building and tile, Init loads
 * textures, and Update recomputes every string, style and rectangle from the building's first
 * relation and the city's current data. OnWindow calls Update again whenever the timer is due,
 * then draws from those fields. The Build button is enabled only when relInfo.met is true; it
 * registers On_My_BuildNew on OnSendCmdReturn and sends My_BuildNew. That handler unsubscribes on
 * the matching reply, refreshes the city scene and selects the new building on success, then
 * closes the window.
 */
using System;
using UnityEngine;
using Core;
using Data;
using Data.Classes;

namespace MyGUI
{
	public class BuildUI : WindowUIEx
	{
		private Texture item1;
		private Texture item2;
		private Texture funcItem;
		private Texture icon;

		private Rect buildBtnRect;
		private Rect closeRect;
		private Rect tileRect;
		private Rect iconRect;
		private Rect descRect;
		private Rect item1NumRect;
		private Rect item2NumRect;
		private Rect funcItemNumRect;
		private Rect item1Rect;
		private Rect item2Rect;
		private Rect funcItemRect;
		private Rect checkTextRect;
		private Rect subTipRect;
		private Rect timeRect;
		private Rect blankRect;

		private Rect mainFrame;
		private Rect resFrame;
		private Rect lineRect;

		private int cityID;
		private int resID;

		private int buildX;
		private int buildY;

		private BuildResData resData;
		private BuildData buildData;
		private CityData cityData;
		private RelationData nextRelData;

		private Timer timer;

		private string item1NumStr;
		private string item2NumStr;
		private string funcItemNumStr;
		private string checkTipStr;
		private string subTipStr;
		private string ableDescStr;
		private string timeStr;

		private GUIStyle item1Style;
		private GUIStyle item2Style;
		private GUIStyle funcItemStyle;
		private GUIStyle descStyle;

		private RelInfo relInfo;

		private ScrollLabel descLabel;
		
		/// <summary>
		/// Sets no fields and runs neither Init nor Update.
		/// </summary>
		public BuildUI() {}
			
		public BuildUI(int cityID, int resID, int buildX, int buildY)
		{
			this.cityID = cityID;
			this.resID = resID;
			this.buildX = buildX;
			this.buildY = buildY;
			// resID must be assigned before Init, because Init builds the icon path from it. rect
			// and title are the window's inherited fields as they stand at this point.
			Init(rect, title);
			Update();
		}

		protected override void Init(Rect rect, string title)
		{
			base.Init(rect, title);
			item1 = Resources.Load("icon/res/10001", typeof(Texture)) as Texture;
			item2 = Resources.Load("icon/res/10002", typeof(Texture)) as Texture;
			icon = Resources.Load(string.Concat("icon/build/", resID), typeof(Texture)) as Texture;
			descStyle = new GUIStyle(GUIStyles.textFieldWhite);
			descStyle.alignment = TextAnchor.UpperLeft;
			descLabel = new ScrollLabel();
			iconRect = new Rect(8, 8, 60, 60);
			timer = new Timer(1000);
		}

		public void Update()
		{
			GameData.gameData.userData.Citys.TryGetValue(cityID, out cityData);
			GameData.gameData.envData.BuildRes.TryGetValue(resID, out resData);
			// Like the sidebar, only the first relation is used for cost, time and requirement
			// checks.
			nextRelData = resData.Relation[0];

			title = resData.Name;
			ableDescStr = string.Empty;
			if (!string.IsNullOrEmpty(nextRelData.Able.Desc))
			{
				ableDescStr = nextRelData.Able.Desc;
			}
			// A positive ar_BuildTime shortens the shown time. The base UpTime is divided by 1
			// plus that value, and the result is multiplied by 1000 before formatting.
			timeStr = "Build Time: " + TimeUtil.getTimeStr((int)(nextRelData.UpTime / (1 + cityData.Able.ar_BuildTime) * 1000));

			relInfo = DataUtil.GetRelInfo(cityData, resData, nextRelData);

			item1Style = relInfo.subResource[10001].met ? GUIStyles.textFieldWhite : GUIStyles.textFieldRed;
			item2Style = relInfo.subResource[10002].met ? GUIStyles.textFieldWhite : GUIStyles.textFieldRed;
			item1NumStr = relInfo.subResource[10001].count.ToString();
			item2NumStr = relInfo.subResource[10002].count.ToString();

			subTipStr = "Consumes: ";
			if (relInfo.subItem.Count > 0)
			{
				funcItemStyle = relInfo.subItemMet ? GUIStyles.textFieldWhite : GUIStyles.textFieldRed;

				// With several sub-items, each pass overwrites the icon and name, so only the last
				// item's are shown.
				foreach (var pair in relInfo.subItem)
				{
					funcItem = Resources.Load(string.Concat("icon/equip/", pair.Value.resID), typeof(Texture)) as Texture;
					funcItemNumStr = pair.Value.name;
				}
			}

			// When both checks fail, the tech tip is assigned last and wins. checkTipStr is drawn
			// only while checkMet is false.
			if (!relInfo.checkBuildMet)
			{
				checkTipStr = "Building Requires: ";
			}
			if (!relInfo.checkTeckMet)
			{
				checkTipStr = "Tech Requires: ";
			}

			// The window is 230 high instead of 210 when a requirement line must fit. It is
			// centred on screen: on a 960-wide screen, x = (960 - 420) / 2 = 270.
			if (relInfo.checkMet)
			{
				rect.width = 420;
				rect.height = 210;
				rect.x = Mathf.FloorToInt((Game.screenWidth - rect.width) / 2);
				rect.y = Mathf.FloorToInt((Game.screenHeight - rect.height) / 2);
				ResetRect(rect);
			}
			else
			{
				rect.width = 420;
				rect.height = 230;
				rect.x = Mathf.FloorToInt((Game.screenWidth - rect.width) / 2);
				rect.y = Mathf.FloorToInt((Game.screenHeight - rect.height) / 2);
				ResetRect(rect);
			}

			mainFrame = new Rect(0, 0, client.width, 76);
			descRect = new Rect(iconRect.xMax + 8, 0, 0, mainFrame.height);
			descRect.width = mainFrame.width - descRect.x;
			// Cost row from left to right: the tip covers 8 to 78, icon 1 at 78, its amount from
			// 98 (width 50, ending at 148), icon 2 at 148, its amount from 168 to 218, then the
			// item icon at 218 and its name from 238.
			subTipRect = new Rect(8, 8, 70, 20);
			item1Rect = new Rect(subTipRect.xMax, 10, 16, 16);
			item1NumRect = new Rect(item1Rect.xMax + 4, subTipRect.y, 70 - item1Rect.width - 4, 20);
			item2Rect = new Rect(item1NumRect.xMax, item1Rect.y, 16, 16);
			item2NumRect = new Rect(item2Rect.xMax + 4, subTipRect.y, 70 - item2Rect.width - 4, 20);
			funcItemRect = new Rect(item2NumRect.xMax, item1Rect.y, 16, 16);
			funcItemNumRect = new Rect(funcItemRect.xMax + 4, subTipRect.y, 200, 20);
			// When all checks are met, the 56-high frame holds the cost and time rows. Otherwise
			// it is 76 high, with the requirement line between them, stretching to 8 px before the
			// frame's right edge.
			if (relInfo.checkMet)
			{
				resFrame = new Rect(0, mainFrame.y + mainFrame.height + 4, client.width, 56);
				timeRect = new Rect(subTipRect.x, subTipRect.y + subTipRect.height, 200, 20);
			}
			else
			{
				resFrame = new Rect(0, mainFrame.y + mainFrame.height + 4, client.width, 76);
				checkTextRect = new Rect(subTipRect.x, subTipRect.y + subTipRect.height, 0, 20);
				checkTextRect.width = resFrame.width - 8 - checkTextRect.x;
				timeRect = new Rect(checkTextRect.x, checkTextRect.y + checkTextRect.height, 200, 20);
			}

			lineRect = new Rect(0, resFrame.y + resFrame.height + 4, client.width, 4);

			// Bottom row, 26 high: Close at the right edge, Build 84 px to its left, and the blank
			// box filling the rest up to 4 px before Build.
			closeRect = new Rect(client.width - 80, client.height - 26, 80, 26);
			buildBtnRect = new Rect(closeRect.x - 80 - 4, client.height - 26, 80, 26);
			blankRect = new Rect(0, client.height - 26, buildBtnRect.x - 4, 26);

			timer.Start();
		}

		protected override void OnWindow(bool enabled)
		{
			// Periodic refresh, so costs, red/white styles and the Build button follow resource
			// changes while the window stays open.
			if (timer != null && timer.Logic())
			{
				Update();
			}

			GUI2X.BeginGroup(mainFrame, frameStyle);
			if (this.icon != null)
			{
				GUI2X.DrawTexture(iconRect, icon);
			}
			descLabel.OnGUI(descRect, resData.Desc + "\n" + ableDescStr, new RectOffset(0, 0, 8, 8), null, descStyle, enabled);
			GUI2X.EndGroup();

			GUI2X.BeginGroup(resFrame, bannerStyle);
			if (!relInfo.checkMet)
			{
				string checkStr = string.Empty;
				// The tip label is sized to its own text so that the unmet names can start right
				// after it.
				Rect r = new Rect(checkTextRect);
				Vector2 size = GUI2X.CalcSize2X(GUIStyles.textFieldWhite, new GUIContent(checkTipStr));
				r.width = size.x;
				GUI2X.Label(r, checkTipStr, GUIStyles.textFieldWhite);
				if (!relInfo.checkBuildMet)
				{
					int n = 0;
					foreach (var pair in relInfo.checkBuild)
					{
						if (!pair.Value.met)
						{
							// Only unmet entries are listed. The first gets a leading space and
							// the rest ", ", giving for example " A(Lv: 3), B(Lv: 2)".
							checkStr += (n > 0 ? ", " : " ") + pair.Value.name + "(Lv: " + pair.Value.count + ")";
							n += 1;
						}
					}
				}
				else if (!relInfo.checkTeckMet)
				{
					int n = 0;
					foreach (var pair in relInfo.checkTech)
					{
						if (!pair.Value.met)
						{
							checkStr += (n > 0 ? ", " : " ") + pair.Value.name + "(Lv: " + pair.Value.count + ")";
							n += 1;
						}
					}
				}
				if (!string.IsNullOrEmpty(checkStr))
				{
					// Starts the red list where the tip ended, using the width left in
					// checkTextRect.
					r.x = r.xMax;
					r.width = checkTextRect.width - r.x;
					GUI2X.Label(r, checkStr, GUIStyles.textFieldRed);
				}
			}
			GUI2X.Label(subTipRect, subTipStr, GUIStyles.textFieldWhite);
			GUI2X.DrawTexture(item1Rect, this.item1);
			GUI2X.Label(item1NumRect, item1NumStr, item1Style);
			GUI2X.DrawTexture(item2Rect, this.item2);
			GUI2X.Label(item2NumRect, item2NumStr, item2Style);
			if (relInfo.subItem.Count > 0)
			{
				if (this.funcItem != null)
				{
					GUI2X.DrawTexture(funcItemRect, this.funcItem);
				}
				GUI2X.Label(funcItemNumRect, funcItemNumStr, funcItemStyle);
			}
			GUI2X.Label(timeRect, timeStr, GUIStyles.textFieldWhite);
			GUI2X.EndGroup();

			GUI2X.Box(lineRect, string.Empty, lineStyle);
			GUI2X.Box(blankRect, string.Empty, blankStyle);

			// GUI.enabled disables Build unless the requirements are met. It is then set back for
			// Close and finally to true, so later GUI code is not left disabled.
			GUI.enabled = relInfo.met && enabled;
			if (SoundButton.OnGUI(buildBtnRect, "Build", GUIStyles.button))
			{
				// Removing before adding keeps at most one subscription when Build is clicked
				// again before a reply arrives.
				GameData.gameData.OnSendCmdReturn -= On_My_BuildNew;
				GameData.gameData.OnSendCmdReturn += On_My_BuildNew;
				GameData.gameData.SendCmd(GameCmd.My_BuildNew, true, cityID, resID, buildX, buildY);
			}
			GUI.enabled = enabled;
			if (SoundButton.OnGUI(closeRect, "Close", GUIStyles.button))
			{
				this.Close();
			}
			GUI.enabled = true;
		}

		protected void On_My_BuildNew(GameEventArgs e)
		{
			// Replies to other commands are ignored; only the build reply closes this window.
			if (e.cmd == GameCmd.My_BuildNew) 
			{
				// Unsubscribes first, so later replies no longer reach a window that is about to
				// close.
				GameData.gameData.OnSendCmdReturn -= On_My_BuildNew;
                if (e.code == "0" && Game.game.scene is Scene.City.CityScene)
				{
					(Game.game.scene as Scene.City.CityScene).Refresh(false);

					try
					{
                        // Reads the new building's ID from the reply XML path
                        // User/Citys/City/Builds/row/ID. If any element is missing, the chain
                        // throws, and the catch below selects 0 instead.
                        int sid = XmlExtension.Int32Value(e.data.Element("User").Element("Citys").Element("City").Element("Builds").Element("row").Element("ID"));
						(Game.game.scene as Scene.City.CityScene).ChangeSelect(sid);
                        NativeUnit.Update();
					}
					catch (Exception ex)
					{
						UnityEngine.Debug.LogError(ex);
						(Game.game.scene as Scene.City.CityScene).ChangeSelect(0);
					}
				}
				// Runs on failure codes too, so any build reply closes the window.
				Close();
			}
		}
	}
}
