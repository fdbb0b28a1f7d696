/*
 * Runs one area strike of a skill. It waits startTime calls, then on entering Explode damages
 * every enemy unit, and that unit's sub-units, whose circle overlaps the blast radius. It stays in
 * Explode until endTime calls pass and then returns true, so Skill.Logic drops it.
 */
namespace Scene.War.Core.Skill {
	public class SkillEffect30101 : SkillEffect {
		public enum State {
			None,
			Init,
			Explode
		}

		public State curState;
		public State nextState;
		public int timer;
		public float radius;
		public float damage;
		public int startTime;
		public int endTime;

		public BattleField battleField;

		public SkillEffect30101(Skill skill) : base(skill) {
			battleField = skill.battleField;
			startTime = skill.rawData.StartTime;
			endTime = skill.rawData.EndTime;
			radius = skill.lvData.Radius;
			damage = skill.lvData.Damage;
			nextState = State.Init;
		}

		public override bool Logic() {
			// Each transition resets timer to 0, so startTime and endTime count calls from the
			// start of Init and of Explode.
			timer++;
			do {
				if (nextState != State.None) {
					timer = 0;
					curState = nextState;
					nextState = State.None;
					switch (curState) {
					case State.Explode:
						Army targetArmy = (skill.skillManager.army.isAttacker) ? battleField.defender : battleField.attacker;
						foreach (Unit unit in targetArmy.units) {
							// The squared-distance test avoids a square root: a distance of 5 with
							// unit r 2 and radius 4 gives 25 <= 36, which is a hit.
							if ((x - unit.x) * (x - unit.x) + (y - unit.y) * (y - unit.y) <= (unit.r + radius) * (unit.r + radius)) {
								ProcessDamage (unit, damage);
								foreach (Unit subu in unit.subUnits) {
									ProcessDamage (subu, damage);
								}
								battleField.ProcessComboedUnit (unit);
							}
						}
						break;
					}
				}

				switch (curState) {
				case State.Init:
					if (timer >= startTime) {
						nextState = State.Explode;
					}
					break;
				case State.Explode:
					if (timer >= endTime) {
						return true;
					}
					break;
				}
			} while (nextState != State.None);
			return false;
		}
	}
}
