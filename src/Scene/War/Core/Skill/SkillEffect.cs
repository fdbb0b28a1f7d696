/*
 * Base for a skill's timed effects. It holds the casting skill and the effect's position, and
 * ProcessDamage turns a skill's damage into hp loss after armor.
 */
namespace Scene.War.Core.Skill {
	public abstract class SkillEffect {
		public Skill skill;
		public float x;
		public float y;

		public SkillEffect(Skill skill) {
			this.skill = skill;
		}

		public abstract bool Logic();

		public string Name { get { return "skill-" + skill.id; } }

		public void ProcessDamage(Unit u, float damage) {
			// Damage is scaled by mpMax over cost and then divided by armor/100 after buffs. For
			// example, mpMax 100, cost 50 and damage 30 give 60, and armor 200 with no buffs
			// leaves hp reduced by 30.
			float costRate = skill.skillManager.mpMax / skill.cost;
			damage *= costRate;
			float baseD = 0;
			float baseR = 1;
			float tD = 0;
			float tR = 1;
			float hD = 0;
			float hR = 1;
			float eD = 0;
			float eR = 1;
			float sD = 0;
			float sR = 1;
			// Buff values add across all categories, while rates add within a category and
			// multiply across categories; None and Item buffs are skipped here.
			foreach (Buff buff in u.army.defBuff) {
				if (buff.CheckSelect (u)) {
					switch (buff.baseType) {
					case Buff.BaseType.Tech:
						tD += buff.value;
						tR += buff.rate;
						break;
					case Buff.BaseType.Hero:
						hD += buff.value;
						hR += buff.rate;
						break;
					case Buff.BaseType.Equip:
						eD += buff.value;
						eR += buff.rate;
						break;
					case Buff.BaseType.Skill:
						sD += buff.value;
						sR += buff.rate;
						break;
					}
				}
			}
			foreach (Buff buff in u.skillBuffs) {
				if (buff.CheckSelect (u)) {
					sD += buff.value;
					sR += buff.rate;
				}
			}
			float bonusD = baseD + eD + hD + tD + sD;
			float bonusR = baseR * eR * hR * tR * sR;
			float armor = (u.armor + bonusD) * bonusR / 100;
			if (armor < 1) {
				armor = 1;
			}

			u.hp -= damage / armor;
		}
	}
}
