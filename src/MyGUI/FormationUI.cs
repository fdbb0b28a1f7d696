/*
 * Formation editor for one hero. The left side shows the hero's icon, name, level and five soldier
 * slots, plus a text field for the formation name. The right side is a 5x5 grid where each cell
 * holds 0 for empty or a soldier position number. Edits go to a clone of the current formation, so
 * Restore recopies the original and Clear zeroes the grid. Save sends My_HeroEditFormation; the
 * matching reply unsubscribes the handler. On code "0" it closes the window and applies the
 * returned HeroFormation when its HeroID matches.
 */
using Data;
using Data.Classes;
using System.Xml.Linq;
using UnityEngine;

namespace MyGUI
{
	/// <summary>
	/// 编队配置界面
	/// </summary>
	public class FormationUI : WindowUIEx
	{
		private const string BTN_RESTORE = "Restore";
		private const string BTN_CLEAR = "Clear";
		private const string BTN_SAVE = "Save";
		private const string BTN_CLOSE = "Close";

		/// <summary>
		/// This order sets the order of buttons in the bottom bar, and each name is matched in the
		/// switch below.
		/// </summary>
		private string[] btns = new string[] { BTN_RESTORE, BTN_CLEAR, BTN_SAVE, BTN_CLOSE };

		private HeroIcon heroIcon;
		private SoldierIcon soldierIcon;
		private HeroData selectedHero;
		private GUIStyle textfieldStyle;
		private FormationData oldData;
		private FormationData newData;
		private string serialNo;

		public FormationUI(HeroData heroData)
			: base(new Rect((Game.screenWidth - 398) / 2, (Game.screenHeight - 250) / 2, 398, 250), "Formation Editor")
		{
			this.selectedHero = heroData;

			this.oldData = heroData.CurFormaton;

			this.heroIcon = new HeroIcon();
			this.soldierIcon = new SoldierIcon();

			// 方阵命名
			textfieldStyle = new GUIStyle();
			textfieldStyle.font = GUIStyles.midFont;
			textfieldStyle.normal.background = Resources.Load("gui/textfield/bg") as Texture2D;
			textfieldStyle.normal.textColor = Color.white;
			textfieldStyle.alignment = TextAnchor.MiddleLeft;
			textfieldStyle.border = new RectOffset(3, 3, 3, 3);
			textfieldStyle.padding = new RectOffset(4, 4, 0, 0);

			// Edits go to this copy, while oldData keeps the hero's formation for Restore.
			newData = oldData.Clone();
		}

		protected override void OnWindow(bool enabled)
		{
			base.OnWindow(enabled);

			Rect r = new Rect(0f, 0f, 200f, 176f);
			OnGUI_Hero(enabled, r, selectedHero);

			r.x = r.xMax + 4;
			r.width = 176f;
			OnGUI_Formation(enabled, r);
			
			string result = OnGUI_Bottom(btns, new bool[] { enabled, enabled, enabled, enabled });
			switch (result)
			{
				case BTN_RESTORE:
					newData = oldData.Clone();
					break;
				case BTN_CLEAR:
					// Zeroes all 25 cells, marking every grid position empty.
					for (int i = 0; i < 5; i++)
					{
						for (int j = 0; j < 5; j++)
						{
							newData.Data[i][j] = 0;
						}
					}
					break;
				case BTN_SAVE:
					if (!GameData.gameData.cmdLock)
					{
						// Subscribed on each save and unsubscribed once the reply carrying this
						// serial number arrives.
						GameData.gameData.OnSendCmdReturn += gameData_OnSendCmdReturn;
						serialNo = GameData.gameData.SendCmd(GameCmd.My_HeroEditFormation, true, selectedHero.HeroID, selectedHero.Formation, newData.Result);
					}
					break;
				case BTN_CLOSE:
					Close();
					break;
			}
		}

		private void OnGUI_Hero(bool enabled, Rect r, HeroData heroData)
		{
			GUI2X.BeginGroup(r);

			Rect heroRect = new Rect(0f, 0f, r.width, 100f);
			GUI2X.BeginGroup(heroRect, frameStyle);
			{
				// icon
				Rect rect = new Rect(8f, 8f, 40f, 40f);
				heroIcon.OnGUI(rect, heroData.Head);

				// name
				rect.x += 48;
				rect.width = heroRect.width - 48 - 8 - 8;
				rect.height = 13;
				QualityLabel.OnGUI(rect, heroData.HeroName, heroData.Quality, textStyleL);

				// level
				rect.y += 20;
				GUI2X.Label(rect, "Lv: " + heroData.Level, textStyleL);

				// soldiers line
				rect.y = heroRect.height - 40;
				rect.x = 8;
				rect.width = 32;
				rect.height = 32;
				
				// Five slots are always drawn. Slots past SoldierPosCount, or with no soldier or a
				// zero count, are drawn empty with their index.
				int soldierCount = Mathf.Min(5, heroData.SoldierPosCount);
				for (int i = 0; i < soldierCount; i++)
				{
					IDCountData soldier = i < heroData.Soldiers.Length ? heroData.Soldiers[i] : null;
					if (soldier == null || soldier.Count == 0)
					{
						soldierIcon.OnGUI_Empty(rect, i);
					}
					else
					{
						soldierIcon.OnGUI_No(enabled, rect, soldier.ID, i, soldier.Count);
					}
					rect.x = rect.xMax + 6;
				}

				for (int i = soldierCount; i < 5; i++)
				{
					soldierIcon.OnGUI_Empty(rect, i);
					rect.x = rect.xMax + 6;
				}
			}
			GUI2X.EndGroup();

			#region 编队栏目
			{
				heroRect.y = heroRect.yMax + 4;
				heroRect.height = 72f;
				GUI2X.BeginGroup(heroRect, bannerStyle);
				Rect rect = new Rect(8f, 8f, heroRect.width - 16, 14f);
				GUI2X.Label(rect, "Formation Name: ", textStyleL);
				rect.y = rect.yMax + 4;
				rect.height = 24f;
				// The text field writes directly into the clone's name every frame.
				newData.Name = GUI2X.TextField(rect, newData.Name, textfieldStyle);
				GUI2X.EndGroup();
			}
			#endregion
			GUI2X.EndGroup();
		}

		private void OnGUI_Formation(bool enabled, Rect r)
		{
			GUI2X.BeginGroup(r, frameStyle);

			int iconSize = 32;  // 图标尺寸

			Rect rect = new Rect(8, 8, iconSize, iconSize);

			for (int j = 0; j < 5; j++)
			{
				rect.x = 8;

				for (int k = 0; k < 5; k++)
				{
					// Cells store 1-based positions, so subtracting 1 gives the icon index and an
					// empty cell passes -1.
					int pos = newData.Data[j][k] - 1;
					soldierIcon.OnGUI_Empty(rect, pos);

					// 设定兵位
					if (enabled && GUITouch.IsClick && rect.Contains(GUI2X.ScreenToGUIPoint(GUITouch.position)))
					{
						// Each tap cycles the cell through 0..SoldierPosCount and back to 0; with
						// 3 positions, a cell at 3 becomes 0.
						newData.Data[j][k]++;
						if (newData.Data[j][k] > selectedHero.SoldierPosCount) newData.Data[j][k] = 0; ;
					}

					rect.x += iconSize;
				}
				rect.y += iconSize;
			}

			GUI2X.EndGroup();
		}

		private void gameData_OnSendCmdReturn(GameEventArgs e)
		{
			if (e.serialNo == serialNo)
			{
				GameData.gameData.OnSendCmdReturn -= gameData_OnSendCmdReturn;
				if (e.code == "0")
				{
					this.Close();
					XElement newFormationElement = e.data.Element("HeroFormation");
					if (newFormationElement != null)
					{
						int heroID = newFormationElement.ElementOrDefault("HeroID").Int32Value();
						if (heroID == selectedHero.HeroID)
						{
							// Applies the update only when the reply refers to the hero being
							// edited.
							selectedHero.UpdateFormationData(newFormationElement);
						}
					}
				}
			}
		}
	}
}
