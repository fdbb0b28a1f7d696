/*
 * Heals friendly units in an area once. After startTime calls it adds the scaled hp to each own
 * unit and sub-unit within r + radius, caps each at hpMax, and returns true at once.
 */
namespace Scene.War.Core.Skill {
	public class SkillEffect30106 : SkillEffect {
		public enum State {
			None,
			Init,
			Explode
		}

		public State curState;
		public State nextState;
		public int timer;
		public float radius;
		public float hp;
		public int startTime;
		public BattleField battleField;

		public SkillEffect30106(Skill skill) : base(skill) {
			battleField = skill.battleField;
			startTime = skill.rawData.StartTime;
			radius = skill.lvData.Radius;
			hp = skill.lvData.HP;
			nextState = State.Init;
		}

		public override bool Logic() {
			timer++;
			do {
				if (nextState != State.None) {
					timer = 0;
					curState = nextState;
					nextState = State.None;
					switch (curState) {
					case State.Explode:
						Army army = skill.skillManager.army;
						// Scaled like skill damage: hp 100 with mpMax 200 and cost 100 restores
						// 200, so a unit at 900 of 1000 ends at 1000.
						float recover = hp * skill.skillManager.mpMax / skill.cost;
						foreach (Unit unit in army.units) {
							if ((x - unit.x) * (x - unit.x) + (y - unit.y) * (y - unit.y) <= (unit.r + radius) * (unit.r + radius)) {
								unit.hp += recover;
								if (unit.hp > unit.hpMax) {
									unit.hp = unit.hpMax;
								}
								foreach (Unit subu in unit.subUnits) {
									subu.hp += recover;
									if (subu.hp > subu.hpMax) {
										subu.hp = subu.hpMax;
									}
								}
							}
						}
						return true;
					}
				}

				switch (curState) {
				case State.Init:
					if (timer >= startTime) {
						nextState = State.Explode;
					}
					break;
				}
			} while (nextState != State.None);
			return false;
		}
	}
}
