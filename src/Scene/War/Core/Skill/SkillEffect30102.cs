/*
 * Runs one shot of a delayed ground barrage queued by Skill.Cast30102. It waits delay calls, picks
 * its ground target by index, reports itself through OnEffectAdded, waits startTime, and on
 * entering Explode damages the target and nearby ground units. It returns true after endTime, or
 * at once when the enemy has no ground unit.
 */
using System;
using System.Collections.Generic;

namespace Scene.War.Core.Skill {
	public class SkillEffect30102 : SkillEffect {
		public enum State {
			None,
			Delay,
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
		public int delay;
		public int index;
		public Unit target;
		public BattleField battleField;

		public SkillEffect30102(Skill skill) : base(skill) {
			battleField = skill.battleField;
			startTime = skill.rawData.StartTime;
			endTime = skill.rawData.EndTime;
			radius = skill.lvData.Radius;
			damage = skill.lvData.Damage;
			nextState = State.Delay;
		}

		public override bool Logic() {
			timer++;
			do {
				if (nextState != State.None) {
					timer = 0;
					curState = nextState;
					nextState = State.None;
					switch (curState) {
					case State.Init:
						Army targetArmy = (skill.skillManager.army.isAttacker) ? battleField.defender : battleField.attacker;
						List<Unit> candidates = new List<Unit> ();
						foreach (Unit unit in targetArmy.units) {
							if (unit.IsGround) {
								candidates.Add (unit);
							}
						}
						if (candidates.Count > 0) {
							// Sorts by ascending hp, so index 0 takes the weakest unit, and the
							// int cast makes hp gaps under 1 compare equal. With two candidates,
							// indexes 0, 1 and 2 pick units 0, 1 and 0.
							candidates.Sort ((a, b) => (int)(a.hp - b.hp));
							target = candidates [index % candidates.Count];
							x = target.x;
							y = target.y;
							battleField.OnEffectAdded (new BFEventArgs (this, !skill.skillManager.army.isAttacker));
						} else {
							return true;
						}
						break;
					case State.Explode:
						targetArmy = (skill.skillManager.army.isAttacker) ? battleField.defender : battleField.attacker;
						foreach (Unit unit in targetArmy.units) {
							// The chosen target is hit at any distance while it is still in the
							// enemy list; other units must be ground units within r + radius.
							if (unit == target || (unit.IsGround && (x - unit.x) * (x - unit.x) + (y - unit.y) * (y - unit.y) <= (unit.r + radius) * (unit.r + radius))) {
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
				case State.Delay:
					if (timer >= delay) {
						nextState = State.Init;
					}
					break;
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
