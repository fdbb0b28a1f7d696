/*
 * Holds a stat modifier for units chosen by id or by type mask, and builds one from battle buff
 * data. Parse fills select or selectMask, and target or targetMask, from strings, and CheckSelect
 * and CheckTarget then test a unit against them.
 */
using System;

namespace Scene.War.Core {
	public class Buff {
		public enum Type {
			None,
			Attack,
			Armor,
			HP,
			MP,
			Speed
		}

		public enum BaseType {
			None,
			Hero,
			Tech,
			Equip,
			Item,
			Skill
		}

		public Type type;
		public BaseType baseType;
		public int select;
		public int target;
		public Unit.TypeMask selectMask;
		public Unit.TypeMask targetMask;
		public float rate;
		public float value;

		public Buff() {
		}

		public Buff(Type type, BaseType baseType, int select, Unit.TypeMask selectMask, int target, Unit.TypeMask targetMask, float rate, float value) {
			this.type = type;
			this.baseType = baseType;
			this.select = select;
			this.selectMask = selectMask;
			this.target = target;
			this.targetMask = targetMask;
			this.rate = rate;
			this.value = value;
		}

		/// <summary>
		/// True when the unit's id equals select or its typeMask shares any bit with selectMask.
		/// </summary>
		public bool CheckSelect(Unit u) {
			return select == u.id || (selectMask & u.typeMask) != 0;
		}

		public bool CheckTarget(Unit u) {
			return target == u.id || (targetMask & u.typeMask) != 0;
		}

		public static Buff parse(Data.Classes.BattleData.ArmyData.BuffData data) {
			Buff buff = new Buff();
			buff._parse(data);
			return buff;
		}

		private void _parse(Data.Classes.BattleData.ArmyData.BuffData data) {
			try {
				string temp = data.select;
				if (!string.IsNullOrEmpty (temp)) {
					// A numeric string such as "12" becomes the id; otherwise TryParse leaves
					// select at 0 and the string goes to Unit.GetMask.
					if (!int.TryParse (temp, out select)) {
						selectMask = Unit.GetMask (temp);
					}
				}

				temp = data.target;
				if (!string.IsNullOrEmpty (temp)) {
					if (!int.TryParse (temp, out target)) {
						targetMask = Unit.GetMask (temp);
					}
				}

				rate = data.rate;
				value = data.value;

				// An unknown type name leaves type at None, and the outer catch likewise keeps
				// whatever fields were set before a failure.
				try {
					type = (Type)Enum.Parse (typeof(Type), data.type);
				} catch (Exception) {
				}
			} catch (Exception) {
			}
		}
	}
}
