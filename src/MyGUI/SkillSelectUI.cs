/*
 * A window for choosing a pack skill to put into one skill slot of a hero in a city. Update
 * reloads the city, the hero, the skill now in the slot, and the pack skills allowed at the hero's
 * level. It runs once at construction and again every 3 seconds while the window is drawn.
 * OnWindow draws the selectable list, a card for the current skill and one for the selected skill,
 * and the Equip and Close buttons. Equipping sends My_HeroSetSkill and subscribes to command
 * returns; the handler matches the serial number, unsubscribes, and closes the window when the
 * code is "0".
 */
using Data;
using Data.Classes;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MyGUI
{
    public class SkillSelectUI : WindowUIEx
    {
        /// <summary>
        /// Time.time of the last Update; OnWindow uses it to refresh every 3 seconds.
        /// </summary>
        private float preTime;
        /// <summary>
        /// EquipID of the highlighted list row; 0 means nothing is chosen, and AddSkill ignores it.
        /// </summary>
        int selectID = 0;
        private Rect boxFrameRect;
        private Rect lineRect;
        private Rect blankRect;
        private Rect closeRect;
        private Rect okRect;
        private Rect heroEquipRect;
        private Rect selectEquipRect;

        private List<EquipData> skills;
        private SkillData heroSkill;
        private EquipData selectedSkill;
        /// <summary>
        /// The hero skill slot being filled; it indexes heroData.Skills and is sent with the
        /// command.
        /// </summary>
        private int skillIndex;
        private EquipIcon equipIcon;
        EquipData.EquipType equipType;
        /// <summary>
        /// Serial of the last command sent; On_My_HeroSetSkill uses it to pick out the matching
        /// reply.
        /// </summary>
        string serialNo;
        int heroID;
        HeroData heroData;
        int cityID;
        CityData cityData;

        private SkillLabel heroSkillLabel;
        private SkillLabel selectSkillLabel;

        private GUIStyle descStyle;
        private GUIStyle listItemStyle;

        VList list;
        /// <summary>
        /// Update runs before Init, so the data exists before layout. The 392x266 window is
        /// centred: a screen 960 wide gives x = floor(568 / 2) = 284. The title is the name of the
        /// Skill enum member.
        /// </summary>
        public SkillSelectUI(int cityID, int heroID, int index)
            : base()
        {
            this.skillIndex = index;
            this.heroID = heroID;
            this.cityID = cityID;
            this.equipType = EquipData.EquipType.Skill;

            Update();

            Rect r;
            r = new Rect();
            r.width = 392;
            r.height = 266;
            r.x = Mathf.FloorToInt((Game.screenWidth - r.width) / 2);
            r.y = Mathf.FloorToInt((Game.screenHeight - r.height) / 2);
            Init(r, Enum.GetName(typeof(EquipData.EquipType), equipType));
        }

        protected override void Init(Rect rect, String title)
        {
            base.Init(rect, title);

            // The list column sits at x 208, to the right of the 204-wide cards plus a 4-unit gap.
            boxFrameRect = new Rect(208, 0, 168, 192);
            equipIcon = new EquipIcon();

            // The bottom row of client is right-aligned: Close at the far right, Equip 4 units to
            // its left, and a blank strip filling the space up to 4 units before Equip.
            closeRect = new Rect(client.width - 80, client.height - 26, 80, 26);
            okRect = new Rect(closeRect.x - 80 - 4, client.height - 26, 80, 26);
            blankRect = new Rect(0, closeRect.y, okRect.x - 4, 26);
            // A divider 4 tall, placed 8 units above the button row.
            lineRect = new Rect(0, closeRect.y - 8, client.width, 4);

            heroEquipRect = new Rect(0, 0, 204, 94);
            // The second card sits 4 units below the first: y = 0 + 94 + 4 = 98.
            selectEquipRect = new Rect(0, heroEquipRect.y + heroEquipRect.height + 4, 204, 94);

            descStyle = new GUIStyle(textStyleL);
            descStyle.alignment = TextAnchor.UpperLeft;

            heroSkillLabel = new SkillLabel();
            selectSkillLabel = new SkillLabel();

            listItemStyle = new GUIStyle(frameStyle);
            listItemStyle.onNormal.background = Resources.Load("gui/window/frame_selected") as Texture2D;
            list = new VList(40, 1);
        }

        /// <summary>
        /// Requires cityID and heroID to be present in the user data, because the results of
        /// TryGetValue are used without a check. Returns true.
        /// </summary>
        public bool Update()
        {
            preTime = Time.time;

            Data.GameData.gameData.userData.Citys.TryGetValue(cityID, out cityData);
            cityData.Heros.TryGetValue(heroID, out heroData);

            heroSkill = heroData.Skills[skillIndex];
            skills = GameData.gameData.userData.getPackEquipList(equipType, heroData.Level);
            // Finds the selection again in the fresh list by EquipID. If that ID is gone, selectID
            // resets to 0 and selectedSkill is null, which disables Equip.
            selectedSkill = skills.Where(item => item.EquipID == selectID).FirstOrDefault();
            if (selectedSkill == null)
            {
                selectID = 0;
            }
            return true;
        }
        protected override void OnWindow(bool enabled)
        {
            // Refreshes at most once per 3 seconds of game time while the window is drawn.
            if (Time.time - preTime > 3)
            {
                Update();
            }

            base.OnWindow(enabled);

            // Called for each row, with clip as the visible list area and r as the row rect.
            list.OnGUI<EquipData>(enabled, boxFrameRect, skills, (bool enabled2, Rect clip, Rect r, EquipData data) =>
            {
                // Clicking a row that is already selected equips it at once, but only while
                // enabled, while cmdLock is false, and when the touch falls in the visible part of
                // the row.
                if (enabled && selectID == data.EquipID && GUITouch.IsClick && !Data.GameData.gameData.cmdLock)
                {
                    if (r.Intersect(clip).Contains(GUI2X.ScreenToGUIPoint(GUITouch.position)))
                    {
                        Game.sfxSource.PlayOneShot(Sound.Button);
                        AddSkill(selectID);
                    }
                }

                GUI2X.BeginGroup(r);
                GUI.enabled = enabled;
                // Radio
                if (SoundToggle.OnGUI(new Rect(0, 0, r.width, r.height), selectID == data.EquipID, string.Empty, listItemStyle))
                {
                    // Toggling a row makes it the selection, and the lower card shows it in this
                    // same frame because the cards are drawn after the list.
                    selectID = data.EquipID;
                    selectedSkill = data;
                }
                GUI.enabled = true;
                equipIcon.OnGUI(new Rect(4, 4, 32, 32), data.ResID);
                QualityLabel.OnGUI(new Rect(40/*32 + 8*/, 4, r.width - 44, 32), data.EquipName, data.Quality, textStyleM);

                GUI2X.EndGroup();
            }, blankStyle);

            // The upper card shows the slot's current skill and the lower card the list selection;
            // a null one is drawn as an empty frame.
            heroSkillLabel.OnGUI(heroEquipRect, heroSkill, new RectOffset(8, 8, 8, 8), bannerStyle, enabled);
            selectSkillLabel.OnGUI(selectEquipRect, selectedSkill, new RectOffset(8, 8, 8, 8), bannerStyle, enabled);

            GUI2X.Box(lineRect, string.Empty, lineStyle);
            GUI2X.Box(blankRect, string.Empty, blankStyle);

            // Equip is clickable only when a skill is selected; cmdLock is checked after the
            // button, so a click while it is set does nothing.
            GUI.enabled = enabled && selectedSkill != null;
            if (SoundButton.OnGUI(okRect, "Equip", GUIStyles.button) && !Data.GameData.gameData.cmdLock)
            {
                AddSkill(selectID);
            }
            GUI.enabled = enabled;
            if (SoundButton.OnGUI(closeRect, "Close", GUIStyles.button))
            {
                Close();
            }
            GUI.enabled = true;
        }

        /// <summary>
        /// IDs of 0 or less are ignored. Each send adds the handler again, and the handler removes
        /// itself when the matching reply arrives. The city, hero, skill ID and slot index are sent
        /// as strings, in that order.
        /// </summary>
        protected void AddSkill(int skillID)
        {
            if (skillID > 0)
            {
                Data.GameData.gameData.OnSendCmdReturn += On_My_HeroSetSkill;
                serialNo = Data.GameData.gameData.SendCmd(Data.GameCmd.My_HeroSetSkill, true, cityID.ToString(), heroID.ToString(), skillID.ToString(), skillIndex.ToString());
            }
        }

        protected void On_My_HeroSetSkill(Data.GameEventArgs e)
        {
            // Replies to other commands are ignored and leave the handler subscribed.
            if (serialNo == e.serialNo)
            {
                Data.GameData.gameData.OnSendCmdReturn -= On_My_HeroSetSkill;
                // Code "0" closes the window; any other code leaves it open so the player can try
                // again.
                if (e.code == "0")
                {
                    Close();
                }
            }
        }
    }
}
