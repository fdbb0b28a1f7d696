/*
 * Shows a full-screen window with the details of one hero, loaded from the server by hero id.
 * Update subscribes On_View_HeroInfo and sends View_HeroInfo, and OnWindow repeats this every 10
 * seconds. The handler matches the reply by serial number, unsubscribes and builds heroData.
 * OnWindow draws a three-tab grid: tab 0 shows stats with equip and skill icons, tab 1 runs
 * EquipBoxOnGUI beside a detail label, and tab 2 runs SkillOnGUI. Init must run before the first
 * draw because every Rect is computed from the client area.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Data;
using Data.Classes;

namespace MyGUI
{
	public class InfoHeroUI : WindowUIEx
	{
		private int heroID;
		private HeroData heroData;
		private Rect gridRect;
		/// <summary>
		/// Selected tab, an index into gridStrings: 0 summary, 1 equipment, 2 skills.
		/// </summary>
		public int gridInt = 0;
		public string[] gridStrings = new string[] { "Ability", "Equip", "Skill" };
		/// <summary>
		/// Time.time of the last request, which OnWindow uses to re-request after 10 seconds.
		/// </summary>
		private float preTime;
		/// <summary>
		/// Serial number of the latest request; replies with any other serial are ignored.
		/// </summary>
		private string serialNo;

		private Rect blankRect;
		private Rect blankRect2;
		private Rect lineRect;
		private Rect closeRect;
		private Rect heroRect;
		private Rect heroEquipRect2;
		private Rect heroSkillRect2;
		private Rect iconRect;

		private Rect equipFrameRect;
		private Rect heroEquipRect;
		/// <summary>
		/// -1 cast to the enum means no slot is selected, so no equip toggle starts on.
		/// </summary>
		private EquipData.EquipType selectedEquipType = (EquipData.EquipType)(-1);
		private HeroIcon heroIcon;
		private EquipIcon equipIcon;
		private SkillData selectedSkill;
		private int selectSkillIndex = -1;

		private Rect skillFrameRect;
		private Rect descRect;

		private VList     equipList;
		private EquipData selectedEquip;
		private GUIStyle  listItemStyle;
		private EquipLabel equipLabel;
		private GUIStyle  descStyle;
		private SkillLabel skillDescLabel;

		/// <summary>
		/// The window is as large as the screen, so the centring arithmetic gives x = 0 and y = 0.
		/// The first info request is sent right away.
		/// </summary>
		public InfoHeroUI (int heroID)
		{
			this.heroID = heroID;
			Rect rect = new Rect ();
			rect.width = Game.screenWidth;
			rect.height = Game.screenHeight;
			rect.x = Mathf.FloorToInt ((Game.screenWidth - rect.width) / 2);
			rect.y = Mathf.FloorToInt ((Game.screenHeight - rect.height) / 2);
			Init (rect, string.Empty);
			Update ();
		}

		protected override void Init (Rect rect, string title)
		{
			base.Init (rect, title);
			// Vertical tab grid, 30 units per tab less 4, so 3 tabs give a height of 86.
			gridRect = new Rect (0, 0, 80, 30 * gridStrings.Length - 4);
			gridInt = 0;

			// Close sits bottom-right. blankRect fills the strip to its left, and lineRect is a
			// 4-high divider 8 above it.
			closeRect = new Rect (client.width - 80, client.height - 26, 80, 26);
			blankRect = new Rect (0, closeRect.y, closeRect.x - 4, 26);
			lineRect = new Rect (0, closeRect.y - 8, rect.width, 4);

			// Fills the left column from just below the grid down to 4 above the divider.
			blankRect2 = new Rect (0, gridRect.y + gridRect.height + 4, gridRect.width, lineRect.y - 4 - (gridRect.y + gridRect.height + 4));

			var x = 84;

			iconRect = new Rect (8, 8, 60, 60);
			// Tall enough for the 60-high icon with 8 of margin above and below, 76 in all.
			heroRect = new Rect (x, 0, client.width - x, iconRect.height + iconRect.y * 2);
			// A 32-high caption row, plus a 32-high icon row, plus 8.
			heroEquipRect2 = new Rect (x, heroRect.y + heroRect.height + 4, client.width - x, 32 * 2 + 8);
			heroSkillRect2 = new Rect (x, heroEquipRect2.y + heroEquipRect2.height + 4, client.width - x, 0);
			heroSkillRect2.height = lineRect.y - 4 - heroSkillRect2.y;

			// Tabs 1 and 2 both split the content into a 168-wide list on the right and a detail
			// area filling the gap to its left.
			equipFrameRect = new Rect (client.width - 168, 0, 168, lineRect.y - 4);
			heroEquipRect = new Rect (x, 0, client.width - equipFrameRect.width - x - 4, lineRect.y - 4);

			skillFrameRect = new Rect (client.width - 168, 0, 168, lineRect.y - 4);
			descRect = new Rect (x, 0, client.width - skillFrameRect.width - x - 4, lineRect.y - 4);

			listItemStyle = new GUIStyle (frameStyle);
			listItemStyle.onNormal.background = (Texture2D)Resources.Load ("gui/window/frame_selected");

			descStyle = new GUIStyle (GUIStyles.textFieldWhite);
			descStyle.alignment = TextAnchor.UpperLeft;

			heroIcon = new HeroIcon ();
			equipIcon = new EquipIcon ();
			equipList = new VList (40, 1);
			skillDescLabel = new SkillLabel ();
			equipLabel = new EquipLabel ();
		}

		/// <summary>
		/// Subscribes before sending, so the handler is attached whenever the reply comes. It
		/// always returns true.
		/// </summary>
		public bool Update ()
		{
			Data.GameData.gameData.OnSendCmdReturn += On_View_HeroInfo;
			serialNo = Data.GameData.gameData.SendCmd (Data.GameCmd.View_HeroInfo, false, 0, heroID);
			preTime = Time.time;

			return true;
		}

		protected override void OnWindow(bool enabled)
		{
			// The new serial number replaces the old one, so only the newest reply is accepted.
			if (Time.time - preTime > 10)
				Update ();

			base.OnWindow (enabled);

			// The grid stays disabled until heroData has loaded, so it cannot leave tab 0 before
			// then. Tabs 1 and 2 read heroData without a null check.
			GUI.enabled = enabled && heroData != null;
			gridInt = SoundGrid.OnGUI (gridRect, gridInt, gridStrings, 1, GUIStyles.button);
			GUI.enabled = true;

			switch (gridInt)
			{
			case 0:
				GUI2X.BeginGroup (heroRect, frameStyle);
				if (heroData != null)
				{
					// head
					heroIcon.OnGUI (iconRect, heroData.Head, heroData.Quality);

					// info left
					var r = new Rect (iconRect.x + iconRect.width + 8, iconRect.y, 200, 16);
					QualityLabel.OnGUI (r, heroData.HeroName + "(Lv: " + heroData.Level + ")", heroData.Quality, textStyleL);

					r.y += r.height;
					GUI2X.Label (r, "Player: " + heroData.RoleName, textStyleL);
					if (enabled && GUITouch.IsClick && r.Contains (GUI2X.ScreenToGUIPoint (GUITouch.position)))	// click player
					{
						Game.sfxSource.PlayOneShot (Sound.Button);
						Game.game.popupManager.AddPopup (new InfoRoleUI (heroData.RoleID));
					}

					r.y += r.height;
					GUI2X.Label (r, "HP: " + heroData.HP, textStyleL);
					r.y += r.height;
					GUI2X.Label (r, "Atk: " + heroData.Attack, textStyleL);

					// info right
					r = new Rect (iconRect.x + iconRect.width + 8 + 150, iconRect.y + 32, 200, 16);
					GUI2X.Label (r, "EP: " + heroData.MP, textStyleL);
					r.y += r.height;
					GUI2X.Label (r, "Def: " + heroData.Armor, textStyleL);
				}
				GUI2X.EndGroup ();

				GUI2X.BeginGroup (heroEquipRect2, bannerStyle);
				if (heroData != null)
				{
					var r = new Rect (8, 0, 200, 32);
					var r2 = new Rect (8, r.height, 32, 32);

					GUI2X.Label (r, "Equip: ", textStyleL);

					// One 32-square icon per equipment type, 36 apart. Equips is keyed by the
					// type's int value, and types missing from it draw as empty placeholders.
					foreach (var type in EquipData.equipTypes)
					{
						EquipData equip;
						if (heroData.Equips.TryGetValue ((int)type, out equip))
							equipIcon.OnGUI (r2, equip.ResID, equip.Quality);
						else
							equipIcon.OnGUI_Empty (r2, (int)type);

						r2.x += 36;
					}
				}
				GUI2X.EndGroup ();

				GUI2X.BeginGroup (heroSkillRect2, bannerStyle);
				if (heroData != null)
				{
					var r = new Rect (8, 0, 200, 32);
					var r2 = new Rect (8, r.height, 32, 32);

					GUI2X.Label (r, "Skill: ", textStyleL);

					// Three skill slots are always drawn. Indices past Skills.Length show a lock,
					// and null entries show an empty icon.
					for (int i = 0; i < 3; i ++)
					{
						if (i < heroData.Skills.Length)
						{
							var skill = heroData.Skills[i];
							if (skill == null)
								equipIcon.OnGUI_Empty (r2, 10);
							else
								equipIcon.OnGUI (r2, skill.ResID, skill.Quality);
						}
						else
							equipIcon.OnGUI_Lock (r2);

						r2.x += 36;
					}
				}
				GUI2X.EndGroup ();
				break;

			case 1:
				// Shows whatever was last picked in the equipment list. It gets null after an
				// empty slot is picked.
				equipLabel.OnGUI (heroEquipRect, selectedEquip,
					new RectOffset (8, 8, 8, 8),
					bannerStyle,
					enabled);

				EquipBoxOnGUI (heroData, enabled);
				break;

			case 2:
				SkillOnGUI (heroData, enabled);
				break;
			}

			GUI2X.Box (lineRect, string.Empty, lineStyle);
			GUI2X.Box (blankRect, string.Empty, blankStyle);
			GUI2X.Box (blankRect2, string.Empty, blankStyle);

			GUI.enabled = enabled;
			if (SoundButton.OnGUI (closeRect, "Close", GUIStyles.button))
				Close ();
			GUI.enabled = true;
		}

		/// <summary>
		/// Builds one row per type in EquipData.equipTypes order. A filled slot adds its EquipData
		/// and an empty one adds the EquipType itself, and the row callback tells them apart by
		/// runtime type.
		/// </summary>
		private void EquipBoxOnGUI(HeroData heroData, bool enabled)
		{
			var datas = new List<object>();
			for (int i = 0; i < EquipData.equipTypes.Length; i ++)
			{
				var equipType = EquipData.equipTypes[i];
				EquipData equip = null;
				if (heroData.Equips.TryGetValue ((int)equipType, out equip))
					datas.Add (equip);
				else
					datas.Add (equipType);
			}
			equipList.OnGUI<object> (enabled, equipFrameRect, datas, (enabled2, clip, r, data) =>
				{
					if (data is EquipData)
					{
						var equip = data as EquipData;

						GUI2X.BeginGroup (r);

						GUI.enabled = enabled2;
						if (SoundToggle.OnGUI (new Rect (0, 0, r.width, r.height),
							selectedEquipType == equip.equipType, string.Empty, listItemStyle))
						{
							// Selection is tracked by slot type. The chosen item feeds the detail
							// label in tab 1.
							selectedEquipType = equip.equipType;
							selectedEquip = equip;
						}
						GUI.enabled = true;

						equipIcon.OnGUI (new Rect (4, 4, 32, 32), equip.ResID, equip.Quality);
						QualityLabel.OnGUI (new Rect (40, 4, r.width - 44, 32), equip.EquipName, equip.Quality, textStyleM);

						GUI2X.EndGroup ();
					}
					else if (data is EquipData.EquipType)
					{
						GUI2X.BeginGroup (r, frameStyle);

						GUI.enabled = enabled;
						if (SoundToggle.OnGUI (new Rect (0, 0, r.width, r.height),
							(int)selectedEquipType == (int)data, string.Empty, listItemStyle))
						{
							// Picking an empty slot clears selectedEquip, so the detail label
							// receives null.
							selectedEquipType = (EquipData.EquipType)(int)data;
							selectedEquip = null;
						}
						GUI.enabled = true;

						equipIcon.OnGUI_Empty (new Rect (4, 4, 32, 32), (int)data);
						GUI2X.Label (new Rect (40, 4, r.width - 44, 32), "Empty", textStyleM);

						GUI2X.EndGroup ();
					}
				}, blankStyle);
		}

		/// <summary>
		/// Draws three 40-high rows spaced 41 apart inside skillFrameRect, then a filler box below
		/// them, then the description of selectedSkill to the left.
		/// </summary>
		public void SkillOnGUI(HeroData heroData, bool enabled)
		{
			GUI.enabled = true;

			GUI2X.BeginGroup (skillFrameRect);

			var r = new Rect (0, 0, skillFrameRect.width, 40);
			var iconRect2 = new Rect (4, 4, 32, 32);
			var labelRect2 = new Rect (iconRect2.x + iconRect2.width + 4, iconRect2.y, 0, iconRect2.height);
			labelRect2.width = r.width - labelRect2.x;

			for (int i = 0; i < 3; i ++)
			{
				GUI.enabled = true;
				if (i < heroData.Skills.Length)
				{
					var skill = heroData.Skills[i];
					if (skill == null)
					{
						GUI2X.BeginGroup (r, frameStyle);
						// Skill slots can be selected only while the hero is idle.
						GUI.enabled = enabled && heroData.Idle;
						if (SoundToggle.OnGUI (new Rect (0, 0, r.width, r.height),
							i == selectSkillIndex, string.Empty, listItemStyle))
						{
							selectSkillIndex = i;
							selectedSkill = null;
						}
						equipIcon.OnGUI_Empty (iconRect2, 10);
						GUI2X.Label (labelRect2, "Empty", textStyleM);
						GUI2X.EndGroup ();
					}
					else
					{
						GUI2X.BeginGroup (r);
						GUI.enabled = enabled && heroData.Idle;
						if (SoundToggle.OnGUI (new Rect (0, 0, r.width, r.height),
							selectSkillIndex == skill.Position, string.Empty, listItemStyle))
						{
							selectSkillIndex = i;
							selectedSkill = skill;
						}

						equipIcon.OnGUI (iconRect2, skill.ResID, skill.Quality);
						QualityLabel.OnGUI (labelRect2, skill.ResData.Name, skill.Quality, textStyleM);
						GUI2X.EndGroup ();
					}
				}
				else
				{
					GUI2X.BeginGroup (r, frameStyle);
					equipIcon.OnGUI_Lock (iconRect2);
					GUI2X.Label (labelRect2, "Lock", textStyleM);
					GUI2X.EndGroup ();
				}

				r.y += r.height + 1;
			}

			// Height left under the third row, which ends at y = 123. A 300-high frame gets a
			// 177-high filler; none is drawn if the height is not positive.
			r.height = skillFrameRect.height - r.y;
			if (r.height > 0)
				GUI2X.Box (r, string.Empty, blankStyle);

			GUI2X.EndGroup ();

			skillDescLabel.OnGUI (descRect, selectedSkill,
				new RectOffset (8, 8, 8, 8),
				bannerStyle,
				enabled);
		}

		/// <summary>
		/// A matching reply always unsubscribes the handler. Only code "0" replaces heroData and
		/// the title; otherwise the earlier data stays.
		/// </summary>
		protected void On_View_HeroInfo(GameEventArgs e)
		{
			if (serialNo == e.serialNo)
			{
				Data.GameData.gameData.OnSendCmdReturn -= On_View_HeroInfo;
				if (e.code == "0")
				{
					heroData = new HeroData (e.data.Element ("View").Element ("Hero").Element ("row"));
					title = heroData.HeroName + " (Lv: " + heroData.Level + ")";
				}
			}
		}
	}
}
