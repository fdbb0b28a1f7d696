/*
 * Runs one shot of a delayed strike on enemy air units queued by Skill.Cast30103. After the delay
 * it picks a target by index, announces itself, waits startTime, hits only that target on entering
 * Explode, and finishes after endTime. If Init finds no air units, it returns true and does
 * nothing.
 */
using System;
using System.Collections.Generic;

namespace Scene.War.Core.Skill {
	public class SkillEffect30103 : SkillEffect {
		public enum State {
			None,
			Delay,
			Init,
			Explode
		}

		public State curState;
		public State nextState;
		public int timer;
		public float damage;
		public int startTime;
		public int endTime;
		public int delay;
		public int index;
		public Unit target;
		public BattleField battleField;

		public SkillEffect30103(Skill skill) : base(skill) {
			battleField = skill.battleField;
			startTime = skill.rawData.StartTime;
			endTime = skill.rawData.EndTime;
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
							if (unit.IsAir) {
								candidates.Add (unit);
							}
						}
						if (candidates.Count > 0) {
							// Units that are not anti-stealth come first, then lower hp, so
							// anti-stealth A with hp 5 sorts after B with hp 80 that is not.
							candidates.Sort ((a, b) => !a.IsAntiStealth && b.IsAntiStealth ? -1 : (a.IsAntiStealth && !b.IsAntiStealth ? 1 : (int)(a.hp - b.hp)));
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
							// Damage applies only if the target is still in the enemy list, and
							// unlike in 30102, sub-units take none.
							if (unit == target) {
								ProcessDamage (unit, damage);
								battleField.ProcessComboedUnit (unit);
								break;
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
