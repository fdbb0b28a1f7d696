/*
 * Copies a weapon bonus from unit data; a Mask string that fails to parse leaves mask at its
 * default value.
 */
using System;
using Scene.War.Core.Skill;

namespace Scene.War.Core {
	public class Bonus {
		public Unit.TypeMask mask;
		public float rate;
		public float value;

		public Bonus(Data.Classes.UnitData.Weapon.Bonus data) {
			try {
				mask = (Unit.TypeMask)Enum.Parse (typeof(Unit.TypeMask), data.Mask);
			} catch (Exception) {
			}
			value = data.Value;
			rate = data.Rate;
		}
	}
}
