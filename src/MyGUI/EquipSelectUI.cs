/*
 * Full-screen window for swapping the equipment in one hero slot. A right-hand list shows pack
 * equipment of that slot type usable at the hero's level. Two EquipLabel panels on the left
 * compare the worn item with the selected one. Data loads at construction and reloads at most
 * every three seconds while drawn. Pressing Equip, or tapping an already selected row, sends
 * My_EquipAssginHero. The reply handler matches it by serial number and unsubscribes; on code "0"
 * it closes the window and reports OK with the equip type through the callback.
 */
using Data;
using Data.Classes;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MyGUI
{
	/// <summary>
	/// 更换装备窗口
	/// </summary>
	public class EquipSelectUI : WindowUIEx
	{
		/// <summary>
		/// Time of the last Update, used to throttle reloads to one per three seconds.
		/// </summary>
		private float preTime;

		private Rect boxFrameRect;
		private Rect lineRect;
		private Rect blankRect;
		private Rect closeRect;
		private Rect okRect;
		private Rect heroEquipRect;  // 人物装备栏
		private Rect selectEquipRect;  // 选择的装备栏

		private List<EquipData> equips;
		private EquipData heroEquip;
		private int heroEquipID;
		private EquipIcon equipIcon;
		private int heroLevel;
		private EquipData.EquipType equipType;
		private string serialNo;

		private int heroID;
		private EquipData selectedEquip;
		/// <summary>
		/// EquipID of the highlighted list row; 0 means nothing is selected.
		/// </summary>
		private int selectedID = 0;
		private UIResult.Callback callback;

		private EquipLabel heroEquipLabel;
		private EquipLabel selectEquipLabel;

		private VList list;
		private GUIStyle listItemStyle;

		public EquipSelectUI(int equipID, EquipData.EquipType equipType, int heroID, int heroLevel, UIResult.Callback callback)
		{
			mono = true;
			this.heroEquipID = equipID;
			this.heroLevel = heroLevel;
			this.equipType = equipType;
			this.heroID = heroID;
			this.callback = callback;
			// Loads data before Init, so the list and panels have content on the first frame.
			Update();
			Rect winRect;
			winRect = new Rect();
			winRect.width = Game.screenWidth;
			winRect.height = Game.screenHeight;
			// The window matches the screen size, so this centring math yields offsets of 0.
			winRect.x = Mathf.FloorToInt((Game.screenWidth - winRect.width) / 2);
			winRect.y = Mathf.FloorToInt((Game.screenHeight - winRect.height) / 2);
			// The title is the enum member name of the slot type.
			Init(winRect, System.Enum.GetName(typeof(EquipData.EquipType), equipType));
		}

		protected override void Init(Rect rect, string title)
		{
			base.Init(rect, title);

			// Buttons sit at the bottom right, with Close rightmost and Equip 4 units to its left;
			// the blank strip fills the rest of that row.
			closeRect = new Rect(client.width - 80f, client.height - 26f, 80f, 26f);
			okRect = new Rect(closeRect.x - 80f - 4f, client.height - 26f, 80f, 26f);
			blankRect = new Rect(0, closeRect.y, okRect.x - 4, 26);
			lineRect = new Rect(0, closeRect.y - 8, client.width, 4f);

			// The list column is 168 wide on the right, and the two detail panels split the
			// remaining width equally with 4-unit gaps.
			boxFrameRect = new Rect(0, 0, 168, lineRect.y - 4);
			boxFrameRect.x = client.width - boxFrameRect.width;
			heroEquipRect = new Rect(0, 0, (client.width - boxFrameRect.width - 4 - 4) / 2, lineRect.y - 4);
			selectEquipRect = new Rect(heroEquipRect.xMax + 4, heroEquipRect.y, heroEquipRect.width, lineRect.y - 4);

			equipIcon = new EquipIcon();
			heroEquipLabel = new EquipLabel();
			selectEquipLabel = new EquipLabel();
			list = new VList(40, 1);
			listItemStyle = new GUIStyle(frameStyle);
			// The onNormal background marks the row that is toggled on.
			listItemStyle.onNormal.background = Resources.Load("gui/window/frame_selected") as Texture2D;
		}

		public bool Update()
		{
			this.preTime = Time.time;

			// heroEquip becomes null if the ID is not among the user's equipment, and the left
			// panel then shows an empty frame.
			GameData.gameData.userData.Equips.TryGetValue(heroEquipID, out heroEquip);
			this.equips = GameData.gameData.userData.getPackEquipList(equipType, heroLevel);
			// Re-finds the selection in the freshly loaded list so selectedEquip refers to the new
			// objects; if the item is gone, the selection clears.
			selectedEquip = equips.Where(item => item.EquipID == this.selectedID).FirstOrDefault();
			if (selectedEquip == null) selectedID = 0;
			return true;
		}

		protected override void OnWindow(bool enabled)
		{
			if (Time.time - this.preTime > 3f)
			{
				this.Update();
			}

			base.OnWindow(enabled);

			#region 底下栏

			#region 选择装备列表

			list.OnGUI<EquipData>(enabled, boxFrameRect, equips,
				(enabled2, clip, r, data) =>
				{
					// A click on the row that is already selected equips it at once; this check
					// runs before the toggle, so the first click on a row only selects it.
					if (selectedID == data.EquipID)
					{
						if (enabled && GUITouch.IsClick && !GameData.gameData.cmdLock)
						{
							// The hit test uses the row clipped to the visible list area, so
							// scrolled-out parts do not react.
							if (r.Intersect(clip).Contains(GUI2X.ScreenToGUIPoint(GUITouch.position)))
							{
								Game.sfxSource.PlayOneShot(Sound.Button);
								selectedEquip = data;
								ChangeEquip(selectedID);
							}
						}
					}
					GUI2X.BeginGroup(r);

					GUI.enabled = enabled;
					if (SoundToggle.OnGUI(new Rect(0, 0, r.width, r.height), selectedID == data.EquipID, string.Empty, listItemStyle))
					{
						selectedID = data.EquipID;
						selectedEquip = data;
					}
					GUI.enabled = true;

					equipIcon.OnGUI(new Rect(4, 4, 32, 32), data.ResID, data.Quality);
					QualityLabel.OnGUI(new Rect(40, 4, r.width - 44, 32), data.EquipName, data.Quality, textStyleM);

					GUI2X.EndGroup();
				}
			, blankStyle);

			#endregion

			#region 人物装备显示

			Rect boxRect = heroEquipRect;
			boxRect.height = 20;
			GUI2X.Box(boxRect, string.Empty, bannerStyle);
			GUI2X.Label(boxRect, "Equiped", textStyleM);

			boxRect.y = boxRect.yMax + 4;
			boxRect.height = heroEquipRect.height - boxRect.y;
			heroEquipLabel.OnGUI(boxRect, heroEquip, new RectOffset(8, 8, 8, 8), bannerStyle, enabled);

			#endregion

			#region 选中装备栏目

			boxRect = selectEquipRect;
			boxRect.height = 20;
			GUI2X.Box(boxRect, string.Empty, frameStyle);
			GUI2X.Label(boxRect, "Selected", textStyleM);

			boxRect.y = boxRect.yMax + 4;
			boxRect.height = selectEquipRect.height - boxRect.y;
			selectEquipLabel.OnGUI(boxRect, selectedEquip, new RectOffset(8, 8, 8, 8), frameStyle, enabled);

			#endregion

			#endregion// 底下栏

			#region 上方栏

			#region 间隔栏

			GUI2X.Box(lineRect, string.Empty, lineStyle);

			#endregion

			#region 空白栏

			GUI2X.Box(blankRect, string.Empty, blankStyle);

			#endregion

			#region 按钮

			GUI.enabled = enabled;
			if (SoundButton.OnGUI(okRect, "Equip", GUIStyles.button) &&
				enabled && !GameData.gameData.cmdLock)
			{
				// Equip does nothing while nothing is selected.
				if (selectedEquip != null) ChangeEquip(selectedEquip.EquipID);
			}
			if (SoundButton.OnGUI(closeRect, "Close", GUIStyles.button) &&
				enabled)
			{
				Close();
			}
			GUI.enabled = true;

			#endregion

			#endregion// 上方栏
		}

		/// <summary>
		/// 更换英雄的装备
		/// </summary>
		/// <param name="id"></param>
		protected void ChangeEquip(int id)
		{
			// IDs of 0 or less are ignored.
			if (id > 0)
			{
				// The handler is added on each send and removed only when a matching reply
				// arrives.
				GameData.gameData.OnSendCmdReturn += On_My_EquipAssginHero;
				serialNo = GameData.gameData.SendCmd(GameCmd.My_EquipAssginHero, true, new object[] { id.ToString(), heroID.ToString(), ((int)this.equipType).ToString() });
			}
		}

		protected void On_My_EquipAssginHero(GameEventArgs e)
		{
			if (e.cmd == GameCmd.My_EquipAssginHero && this.serialNo == e.serialNo)
			{
				GameData.gameData.OnSendCmdReturn -= On_My_EquipAssginHero;
				if (e.code == "0")
				{
					this.Close();
					// The equip type is read from selectedEquip at reply time.
					this.callback.Invoke(new UIResult(UIResult.CMD.OK, this.selectedEquip.equipType));
				}
			}
		}
	}
}
