/*
 * Holds one army's skills and the mana pool they share, refilling mana on each call and resetting
 * it to zero whenever a skill's Logic returns true.
 */
using System.Collections.Generic;
using Data.Classes;

namespace Scene.War.Core.Skill {
    public class SkillManager {
        public Army army;
        public List<Skill> skills = new List<Skill>();
        public const int cooldown = 120;

        public float mp, mpMax;

        public SkillManager(Army army) {
            this.army = army;

            mp = mpMax = army.armyData.mp;

            foreach (var skillData in army.armyData.skillDatas) {
                if (army.battleField.skillsData.ContainsKey(skillData.id)) {
                    skills.Add(new Skill(this, skillData.id, skillData.lv));
                } else {
                    // A null keeps the list aligned with armyData.skillDatas when an id is missing
                    // from the battlefield's skill table; Logic skips it.
                    skills.Add(null);
                }
            }
        }

        public void Logic() {
            if (mp < mpMax) {
                // Mana refills by mpMax/120 per call, so an empty pool is full after 120 calls;
                // the clamp below stops it overshooting.
                mp += mpMax / cooldown;

                if (mp > mpMax) {
                    mp = mpMax;
                }
            }

            foreach (var skill in skills) {
                if (skill == null) {
                    continue;
                }

                if (skill.Logic()) {
                    mp = 0;
                }
            }
        }
    }
}
