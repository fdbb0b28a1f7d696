/*
 * Applies an attack buff to friendly units in an area for a limited time. After startTime calls it
 * adds one shared Buff to each own unit and sub-unit in range. It then waits last calls in Last,
 * removes the buff from every recorded unit, and returns true.
 */
using System;
using System.Collections.Generic;

namespace Scene.War.Core.Skill {
	public class SkillEffect30104 : SkillEffect {
		public enum State {
			None,
			Init,
			Explode,
			Last
		}

		public State curState;
		public State nextState;
		public int timer;
		public float radius;
		public float rate;
		public int last;
		public int startTime;

		public BattleField battleField;
		private Buff buff;
		private List<Unit> targets = new List<Unit>();

		public SkillEffect30104(Skill skill) : base(skill) {
			battleField = skill.battleField;
			startTime = skill.rawData.StartTime;
			radius = skill.lvData.Radius;
			rate = skill.lvData.Rate;
			// Last is multiplied by 30, so a data value of 5 keeps the buff for 150 calls.
			last = skill.lvData.Last * 30;
			buff = new Buff (Buff.Type.Attack, Buff.BaseType.Skill, 0, Unit.TypeMask.All, 0, Unit.TypeMask.None, rate, 0);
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
						foreach (Unit unit in army.units) {
							if ((x - unit.x) * (x - unit.x) + (y - unit.y) * (y - unit.y) <= (unit.r + radius) * (unit.r + radius)) {
								unit.skillBuffs.Add (buff);
								targets.Add (unit);
								foreach (Unit subu in unit.subUnits) {
									subu.skillBuffs.Add (buff);
									targets.Add (subu);
								}
							}
						}
						nextState = State.Last;
						break;
					}
				}

				switch (curState) {
				case State.Init:
					if (timer >= startTime) {
						nextState = State.Explode;
					}
					break;
				case State.Last:
					if (timer >= last) {
						foreach (Unit unit in targets) {
							// Buff defines no Equals, so Remove takes out this exact instance once
							// per entry in targets.
							unit.skillBuffs.Remove (buff);
						}
						targets.Clear ();
						return true;
					}
					break;
				}
			} while (nextState != State.None);
			return false;
		}
	}
}
