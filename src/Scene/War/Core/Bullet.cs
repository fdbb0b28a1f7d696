/*
 * Represents a projectile fired by a unit's weapon: a position with a per-call velocity, a state
 * with its timer, and the launcher and target units. Init or Clone attach the weapon, whose data
 * supplies the speed, range and target masks that TouchAttack uses.
 */
using System.Collections.Generic;

namespace Scene.War.Core {
	public class Bullet {
		public float x;
		public float y;
		public float speedX;
		public float speedY;
		public float speed;
		public float maxSpeed;
		public int combo = 1;

		public enum State {
			None,
			Init,
			Move,
			Attack,
			Die,
			Hold,
			DirectMove,
			StepMove
		}

		public State curState;
		public State nextState;
		public int timer;
		public Unit target;
		public Unit launcher;
		public int anchorIndex;
		public int chainCounter;
		public int stepCounter;

		public HashSet<Unit> attackedUnits = new HashSet<Unit> ();

		public Weapon weapon;

		public Bullet() {
			nextState = State.Init;
		}

		public Weapon.TrackType trackType{get{ return this.weapon.data.trackType;}}

		public string Name { get { return weapon.data.name; } }

		public void Movs() {
			x += speedX;
			y += speedY;
		}

		/// <summary>
		/// Copies only weapon, maxSpeed and combo; position, velocity, target, launcher and state
		/// start fresh, with nextState Init.
		/// </summary>
		public Bullet Clone() {
			return new Bullet {
				weapon = weapon,
				maxSpeed = maxSpeed,
				combo = combo,
			};
		}

		public void Init(Weapon weapon) {
			this.weapon = weapon;
			maxSpeed = weapon.data.speed;
		}

		/// <summary>
		/// Requires all four checks: the unit is visible, it has at least one bit of targetMask1,
		/// it has every bit of targetMask2, and the squared distance is within (range + r) squared,
		/// so range 3 and r 1 hit up to distance 4.
		/// </summary>
		public bool TouchAttack(Unit other) {
			if (!See (other)) {
				return false;
			}

			if ((weapon.data.targetMask1 & other.typeMask) == 0) {
				return false;
			}

			if ((weapon.data.targetMask2 & other.typeMask) != weapon.data.targetMask2) {
				return false;
			}

			float squarDist = (x - other.x) * (x - other.x) + (y - other.y) * (y - other.y);
			if (squarDist > (weapon.data.range + other.r) * (weapon.data.range + other.r)) {
				return false;
			}
			return true;
		}

		public bool See(Unit other) {
			return other.army == launcher.army || !other.Stealth;
		}
	}
}
