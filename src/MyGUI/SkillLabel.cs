/*
 * Draws a skill card: a name line in its quality colour over a black drop shadow, then a
 * scrollable block with the description, EP cost and cooldown. The two OnGUI overloads use the
 * same layout. One reads an EquipData and the other a SkillData, and both take the level from
 * StarLev. Each call opens a GUI group for rect, so coordinates inside are relative to it, and
 * closes the group even when no data is given.
 */
using UnityEngine;

namespace MyGUI
{
    public class SkillLabel
    {
        protected GUIStyle textStyleL;
        /// <summary>
        /// Black copy of the text style, drawn 2 units right and down of the name to act as its
        /// shadow.
        /// </summary>
        private GUIStyle shadowStyleL;
        /// <summary>
        /// Created once and reused on every draw call.
        /// </summary>
        private ScrollLabel scrollLabel;

        private GUIStyle descStyle;
        public SkillLabel()
        {
            textStyleL = new GUIStyle(GUIStyles.textFieldWhite);
            textStyleL.alignment = TextAnchor.MiddleLeft;
            textStyleL.clipping = TextClipping.Overflow;
            shadowStyleL = new GUIStyle(textStyleL);
            shadowStyleL.normal.textColor = Color.black;
            scrollLabel = new ScrollLabel();

            descStyle = new GUIStyle(textStyleL);
            descStyle.alignment = TextAnchor.UpperLeft;
        }
        /// <summary>
        /// frameStyle may be null, in which case the group opens without a style; padding insets
        /// the name row and the scroll area from the group's edges.
        /// </summary>
        public void OnGUI(Rect rect, Data.Classes.EquipData skillData, RectOffset padding, GUIStyle frameStyle, bool enabled)
        {
            GUI.enabled = true;
            if (frameStyle != null)
            {
                GUI2X.BeginGroup(rect, frameStyle);
            }
            else
            {
                GUI2X.BeginGroup(rect);
            }
            // With null skillData the group still opens and closes, so the card is drawn empty.
            if (skillData != null)
            {
                Rect r0;// name
                // The name row is 20 tall at the top padding: for a rect 204 wide with padding 8,
                // it spans x 8 to 196.
                r0 = new Rect(padding.left, padding.top, rect.width - padding.right - padding.left, 20);
                // A positive StarLev adds a suffix: a name N with StarLev 2 reads N(+2).
                if (skillData.StarLev > 0)
                {
                    // The shadow is drawn first, so the coloured text lands on top of it at the
                    // unshifted position.
                    GUI2X.Label(r0.Offset(new Vector2(2, 2)), skillData.EquipName + "(+" + skillData.StarLev + ")", shadowStyleL);
                    QualityLabel.OnGUI(r0, skillData.EquipName + "(+" + skillData.StarLev + ")", skillData.Quality, textStyleL);
                }
                else
                {
                    GUI2X.Label(r0.Offset(new Vector2(2, 2)), skillData.EquipName, shadowStyleL);
                    QualityLabel.OnGUI(r0, skillData.EquipName, skillData.Quality, textStyleL);
                }

                Rect scrollRect;
                scrollRect = new Rect();
                scrollRect.x = padding.left;
                // The scroll area fills the space from under the name row down to the bottom
                // padding: with rect height 94 and padding 8, y is 28 and height is 94 - 8 - 28 =
                // 58.
                scrollRect.y = r0.yMax;
                scrollRect.width = rect.width - padding.left - padding.right;
                scrollRect.height = rect.height - padding.bottom - scrollRect.y;

                // The description and cost depend on StarLev and the cooldown does not; the inner
                // offset is zero because scrollRect already includes the padding.
                scrollLabel.OnGUI(scrollRect, string.Format("{0}\nEP Cost: {1}\nCooldown: {2} seconds", skillData.SkillResData.GetDesc(skillData.StarLev), skillData.SkillResData.GetCost(skillData.StarLev), skillData.SkillResData.Cooldown), new RectOffset(0, 0, 0, 0), null, descStyle, enabled);
            }
            GUI2X.EndGroup();
        }
        /// <summary>
        /// Same layout as the EquipData overload, but it reads the name, description, cost and
        /// cooldown from ResData; here r0.y + r0.height equals the r0.yMax used there.
        /// </summary>
        public void OnGUI(Rect rect, Data.Classes.SkillData skillData, RectOffset padding, GUIStyle frameStyle, bool enabled)
        {
            GUI.enabled = true;

            if (frameStyle != null)
            {
                GUI2X.BeginGroup(rect, frameStyle);
            }
            else
            {
                GUI2X.BeginGroup(rect);
            }

            if (skillData != null)
            {
                Rect r0;// name
                r0 = new Rect(padding.left, padding.top, rect.width - padding.right - padding.left, 20);
                if (skillData.StarLev > 0)
                {
                    GUI2X.Label(r0.Offset(new Vector2(2, 2)), skillData.ResData.Name + "(+" + skillData.StarLev + ")", shadowStyleL);
                    QualityLabel.OnGUI(r0, skillData.ResData.Name + "(+" + skillData.StarLev + ")", skillData.Quality, textStyleL);
                }
                else
                {
                    GUI2X.Label(r0.Offset(new Vector2(2, 2)), skillData.ResData.Name, shadowStyleL);
                    QualityLabel.OnGUI(r0, skillData.ResData.Name, skillData.Quality, textStyleL);
                }

                Rect scrollRect;
                scrollRect = new Rect();
                scrollRect.x = padding.left;
                scrollRect.y = r0.y + r0.height;
                scrollRect.width = rect.width - padding.left - padding.right;
                scrollRect.height = rect.height - padding.bottom - scrollRect.y;

                scrollLabel.OnGUI(scrollRect, string.Format("{0}\nEP Cost: {1}\nCooldown: {2} seconds", skillData.ResData.GetDesc(skillData.StarLev), skillData.ResData.GetCost(skillData.StarLev), skillData.ResData.Cooldown), new RectOffset(0, 0, 0, 0), null, descStyle, enabled);
            }
            // Closes the group opened in either branch at the top, which keeps Begin and End
            // balanced.
            GUI2X.EndGroup();
        }
    }
}
