/*
 * Runs one army's skill as a per-call state machine: Init loads the start cooldown, Cooldown
 * counts it down, and Cast retries until a cast succeeds, then goes back to Cooldown. Each Cast
 * method picks a unit by its own priority, creates an effect at that unit or queues several, and
 * adds it to effects. While castable, Logic also advances every effect on each call and drops
 * those that finish.
 */
using System;
using System.Collections.Generic;
using Data;

namespace Scene.War.Core.Skill {
	public class Skill {
		public enum State {
			None,
			Init,
			Cooldown,
			Cast
		}

		public BattleField battleField;
		public SkillManager skillManager;

		public int id;
		public string name;
		public string desc;
		public int startCooldown;
		public int cooldown;
		public int cdTimer;
		public int cost;
		public bool mpEnough;
		public bool castable;

		public int lv;
		public State curState;
		public State nextState;
		public int timer;

		public Data.Classes.SkillResData rawData;
		public Data.Classes.SkillResData.LVData lvData;

		public List<SkillEffect> effects = new List<SkillEffect> ();

		/// <summary>
		/// lv is 1-based, so lv 1 reads lvDatas[0]. Cooldowns are multiplied by 30, so a Cooldown
		/// of 2 gives 60 calls in Cooldown. A cost above mpMax leaves castable false.
		/// </summary>
		public Skill(SkillManager skillManager, int id, int lv) {
			this.skillManager = skillManager;
			battleField = skillManager.army.battleField;
			this.id = id;
			this.lv = lv;
			rawData = battleField.skillsData [id];
			lvData = rawData.lvDatas [lv - 1];
			name = rawData.Name;
			desc = rawData.GetDesc (lv - 1);
			cooldown = rawData.Cooldown * 30;
			startCooldown = rawData.StartCooldown * 30;
			cost = lvData.Cost;
			mpEnough = cost <= skillManager.mpMax;
			castable = mpEnough;

			nextState = State.Init;
		}

		/// <summary>
		/// These return no buffs and zero recovery, so callers must accept null.
		/// </summary>
		public List<Buff> GetBuff() {
			return null;
		}

		public List<Buff> GetHeroBuff() {
			return null;
		}

		public float GetRecoverRate() {
			return 0;
		}

		public bool Logic() {
			bool result = false;
			timer++;
			// Loops while a transition is pending, so several states can run in one call: with
			// startCooldown 0, the first call goes through Init, then Cooldown (cdTimer 0 to -1),
			// then Cast.
			do {
				if (nextState != State.None) {
					timer = 0;
					curState = nextState;
					nextState = State.None;
					switch (curState) {
					case State.Init:
						if (castable) {
							cdTimer = startCooldown;
							nextState = State.Cooldown;
						} else {
							// Without enough mpMax for the cost, the skill stays in Init and its
							// effects are not advanced.
							nextState = State.None;
						}
						break;
					}
				}

				switch (curState) {
				case State.Cooldown:
					// Counts once per call; a cdTimer of 60 reaches 0 on the 60th call, and Cast
					// runs in that same call.
					cdTimer--;
					if (cdTimer <= 0) {
						nextState = State.Cast;
					}
					break;

				case State.Cast:
					// A failed cast sets no transition, so the skill stays in Cast and retries on
					// the next call.
					result = Cast ();
					if (result) {
						cdTimer = cooldown;
						nextState = State.Cooldown;
					}
					break;
				}
			} while (nextState != State.None);

			if (castable) {
				// Keeps only effects whose Logic returned false, so an effect that returns true is
				// dropped after its last step.
				effects = effects.FindAll (delegate(SkillEffect effect) {
					if (effect.Logic ()) {
						return false;
					} else {
						return true;
					}
				});
			}
			return result;
		}

		protected bool Cast() {
			// Casting needs mp at or above mpMax; otherwise timer is set to -1, so the next call's
			// increment brings it back to 0.
			if (skillManager.mp < skillManager.mpMax) {
				timer = -1;
				return false;
			}
			// Ids in each case group share one handler; any other id casts nothing and returns
			// false.
			switch (id) {
			case 30101:
			case 30201:
			case 30301:
				return Cast30101 ();
			case 30102:
			case 30202:
			case 30302:
				return Cast30102 ();
			case 30103:
			case 30203:
			case 30303:
				return Cast30103 ();
			case 30104:
			case 30204:
			case 30304:
				return Cast30104 ();
			case 30105:
			case 30205:
			case 30305:
				return Cast30105 ();
			case 30106:
			case 30206:
			case 30306:
				return Cast30106 ();
			case 30107:
			case 30207:
			case 30307:
				return Cast30107 ();
			case 30108:
			case 30208:
			case 30308:
				return Cast30108 ();
			}
			return false;
		}

		private bool Cast30101() {
			// Targets the opposing army; with no enemy units nothing is cast and the skill keeps
			// retrying.
			Army army = (skillManager.army.isAttacker) ? battleField.defender : battleField.attacker;
			if (army.units.Count > 0) {
				Unit target = null;
				foreach (Unit unit in army.units) {
					if (target == null) {
						target = unit;
					} else if (!unit.IsAntiStealth && target.IsAntiStealth || (unit.IsAntiStealth == target.IsAntiStealth && unit.hp < target.hp)) {
						target = unit;
					}
				}

				SkillEffect30101 effect30101 = new SkillEffect30101 (this);
				effect30101.x = target.x;
				effect30101.y = target.y;
				effects.Add (effect30101);
				battleField.OnEffectAdded (new BFEventArgs (effect30101));
				return true;
			}
			return false;
		}

		/// <summary>
		/// Needs at least one enemy ground unit, then queues lvData.Count effects at once. Each
		/// effect picks its own target later, so no effect event is raised here.
		/// </summary>
		private bool Cast30102() {
			Army army = (skillManager.army.isAttacker) ? battleField.defender : battleField.attacker;
			if (army.units.Count > 0) {
				foreach (Unit unit in army.units) {
					if (unit.IsGround) {
						int interval = rawData.IntervalTime;
						// Counts down from Count - 1: with Count 3 and interval 10, indexes 2, 1
						// and 0 get delays 20, 10 and 0. A Count of 0 queues nothing but still
						// returns true.
						for (int i = lvData.Count; --i >= 0;) {
							SkillEffect30102 effect30102 = new SkillEffect30102 (this);
							effect30102.delay = i * interval;
							effect30102.index = i;
							effects.Add (effect30102);
						}
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Works like Cast30102, but for enemy air units.
		/// </summary>
		private bool Cast30103() {
			Army army = (skillManager.army.isAttacker) ? battleField.defender : battleField.attacker;
			if (army.units.Count > 0) {
				foreach (Unit unit in army.units) {
					if (unit.IsAir) {
						int interval = rawData.IntervalTime;
						for (int i = lvData.Count; --i >= 0;) {
							SkillEffect30103 effect30103 = new SkillEffect30103 (this);
							effect30103.delay = i * interval;
							effect30103.index = i;
							effects.Add (effect30103);
						}
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Targets the caster's own army and picks at random within the first non-empty group:
		/// attacking non-tower units, then attacking towers, then units that are not anti-stealth,
		/// then any unit.
		/// </summary>
		private bool Cast30104() {
			Army army = skillManager.army;
			if (army.units.Count > 0) {
				List<Unit> attackHeros = new List<Unit> ();
				List<Unit> canStealthHeros = new List<Unit> ();
				List<Unit> attackTowers = new List<Unit> ();
				foreach (Unit unit in army.units) {
					if (!unit.IsAntiStealth) {
						canStealthHeros.Add (unit);
					}
					if (unit.IsAttacking && !unit.IsTower) {
						attackHeros.Add (unit);
					}
					if (unit.IsAttacking && unit.IsTower) {
						attackTowers.Add (unit);
					}
				}
				Unit target = (attackHeros.Count > 0) ? attackHeros [battleField.random.NextMax (attackHeros.Count)]
					: ((attackTowers.Count > 0) ? attackTowers [battleField.random.NextMax (attackTowers.Count)]
						: ((canStealthHeros.Count > 0) ? canStealthHeros [battleField.random.NextMax (canStealthHeros.Count)] : army.units [battleField.random.NextMax (army.units.Count)]));
				SkillEffect30104 effect30104 = new SkillEffect30104 (this);
				effect30104.x = target.x;
				effect30104.y = target.y;
				effects.Add (effect30104);
				battleField.OnEffectAdded (new BFEventArgs (effect30104));
				return true;
			}
			return false;
		}

		/// <summary>
		/// Collects, without duplicates, the living units that enemy units target and that are not
		/// anti-stealth. It prefers those targeted by attacking enemies, then any of them, then
		/// attacking own units, then any own unit, each picked at random.
		/// </summary>
		private bool Cast30105() {
			Army army = skillManager.army;
			if (army.units.Count > 0) {
				List<Unit> list = new List<Unit> ();
				List<Unit> attackHeros = new List<Unit> ();
				List<Unit> attackTowers = new List<Unit> ();
				Army targetArmy = skillManager.army.isAttacker ? battleField.defender : battleField.attacker;
				foreach (Unit unit in targetArmy.units) {
					if (unit.target != null && unit.target.hp > 0 && !unit.target.IsAntiStealth && !list.Contains(unit.target)) {
						list.Add (unit.target);
						if (unit.IsAttacking) {
							attackHeros.Add (unit.target);
						}
					}
				}
				foreach (Unit unit in army.units) {
					if (unit.IsAttacking) {
						attackTowers.Add (unit);
					}
				}
				Unit target = (attackHeros.Count > 0) ? attackHeros [battleField.random.NextMax (attackHeros.Count)]
					: ((list.Count > 0) ? list [battleField.random.NextMax (list.Count)]
						: ((attackTowers.Count > 0) ? attackTowers [battleField.random.NextMax (attackTowers.Count)] : army.units [battleField.random.NextMax (army.units.Count)]));
				SkillEffect30105 effect30105 = new SkillEffect30105 (this);
				effect30105.x = target.x;
				effect30105.y = target.y;
				effects.Add (effect30105);
				battleField.OnEffectAdded (new BFEventArgs (effect30105));
				return true;
			}
			return false;
		}

		/// <summary>
		/// Picks the own unit missing the most hp: units at 300/500 and 450/1000 give diffs of 200
		/// and 550, so the second wins, and ties keep the first.
		/// </summary>
		private bool Cast30106() {
			Army army = skillManager.army;
			if (army.units.Count > 0) {
				Unit target = null;
				float biggestDiff = 0;
				foreach (Unit unit in army.units) {
					float diff = unit.hpMax - unit.hp;
					if (diff > biggestDiff) {
						target = unit;
						biggestDiff = diff;
					}
				}
				// If no unit is damaged, no diff exceeds 0, so a random own unit is used.
				if (target == null) {
					target = army.units [battleField.random.NextMax (army.units.Count)];
				}
				SkillEffect30106 effect30106 = new SkillEffect30106 (this);
				effect30106.x = target.x;
				effect30106.y = target.y;
				effects.Add (effect30106);
				battleField.OnEffectAdded (new BFEventArgs (effect30106));
				return true;
			}
			return false;
		}

		/// <summary>
		/// Places the effect on an enemy: first the living targets of own units, preferring those
		/// of attacking units, then any such target, and otherwise a random unit of the opposing
		/// army.
		/// </summary>
		private bool Cast30107() {
			Army army = (skillManager.army.isAttacker) ? battleField.defender : battleField.attacker;
			if (army.units.Count > 0) {
				List<Unit> list = new List<Unit> ();
				List<Unit> attackHeros = new List<Unit> ();
				Army targetArmy = skillManager.army;
				foreach (Unit unit in targetArmy.units) {
					if (unit.target != null && unit.target.hp > 0 && !list.Contains (unit.target)) {
						list.Add (unit.target);
						if (unit.IsAttacking) {
							attackHeros.Add (unit.target);
						}
					}
				}
				Unit target = (attackHeros.Count > 0) ? attackHeros [battleField.random.NextMax (attackHeros.Count)]
					: ((list.Count > 0) ? list [battleField.random.NextMax (list.Count)] : army.units [battleField.random.NextMax (army.units.Count)]);
				SkillEffect30107 effect30107 = new SkillEffect30107 (this);
				effect30107.x = target.x;
				effect30107.y = target.y;
				effects.Add (effect30107);
				battleField.OnEffectAdded (new BFEventArgs (effect30107));
				return true;
			}
			return false;
		}

		/// <summary>
		/// Picks a random moving enemy unit, or any enemy unit when none is moving.
		/// </summary>
		private bool Cast30108() {
			Army army = (skillManager.army.isAttacker) ? battleField.defender : battleField.attacker;
			if (army.units.Count > 0) {
				List<Unit> list = new List<Unit> ();
				foreach (Unit unit in army.units) {
					if (unit.IsMoving) {
						list.Add (unit);
					}
				}
				Unit target = (list.Count > 0) ? list [battleField.random.NextMax (list.Count)] : army.units [battleField.random.NextMax (army.units.Count)];
				SkillEffect30108 effect30108 = new SkillEffect30108 (this);
				effect30108.x = target.x;
				effect30108.y = target.y;
				effects.Add (effect30108);
				battleField.OnEffectAdded (new BFEventArgs (effect30108));
				return true;
			}
			return false;
		}
	}
}
