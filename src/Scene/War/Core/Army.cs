/*
 * Builds one side of a battle from its BattleData.ArmyData and turns the result back into losses.
 * Init merges tech, equipment, item and skill buffs into per-stat lists, scales the hero's stats,
 * then turns those stats into army-wide buffs. It then places towers and soldier groups on the
 * formation grid. Unit templates are cached per unit id with buffs applied once and cloned per
 * group. CalResult must run after the battle, while units holds only survivors, because it counts
 * every unit and its subUnits as alive.
 */
using Data.Classes;
using Scene.War.Core.Skill;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Scene.War.Core
{
	public class Army
	{
		private const float HERO_ATK_RATE = 0.01f;
		private const float HERO_DEF_RATE = 0.01f;
		private const float HERO_HP_RATE = 0.005f;
		private const int maxUnitCount = 50;
		public List<Buff> atkBuff = new List<Buff>();
		public List<Buff> defBuff = new List<Buff>();
		public List<Buff> hpBuff = new List<Buff>();
		public List<Buff> mpBuff = new List<Buff>();
		public List<Buff> spdBuff = new List<Buff>();
		public List<Unit> units = new List<Unit>();
		private Dictionary<int, Unit> unitCache = new Dictionary<int, Unit>();
		public BattleField battleField;
		public float direct;
		private Random random;
		public bool isAttacker;
		public bool isUser;
		public bool hasAntiStealth;
		public BattleData.ArmyData armyData;
		public SkillManager skillManager;
		public float recoverRate;

		/// <summary>
		/// Starts by marking every real entry as fully lost, then subtracts each unit on the field.
		/// Each unit counts as itself plus its subUnits; for example, a unit with 4 subUnits cuts
		/// an entry with lost 30 down to 25.
		/// </summary>
		public void CalResult()
		{
			foreach (BattleData.ArmyData.SoldierData soldier in this.armyData.soldierDatas)
			{
				if (soldier.id != 0 && soldier.count != 0)
				{
					soldier.lost = soldier.count;
				}
			}
			foreach (Unit unit in this.units)
			{
				Unit u = unit;
				int survivors = 1 + u.subUnits.Count;
				BattleData.ArmyData.SoldierData soldierData = (from i in this.armyData.soldierDatas
				where i.id == u.id && i.lost > 0
				select i).FirstOrDefault<BattleData.ArmyData.SoldierData>();
				while (soldierData != null && survivors > 0)
				{
					// Survivors beyond one entry's remaining loss carry over to the next entry
					// with the same id. The value is still kept at zero or above.
					int taken = Mathf.Min(survivors, soldierData.lost);
					soldierData.lost -= taken;
					survivors -= taken;
					if (soldierData.lost < 0)
					{
						soldierData.lost = 0;
					}
					soldierData = (from i in this.armyData.soldierDatas
					where i.id == u.id && i.lost > 0
					select i).FirstOrDefault<BattleData.ArmyData.SoldierData>();
				}
			}
			// popLost is each entry's remaining loss times its unit's Popu. An entry whose lookup
			// or product throws adds nothing to the total.
			this.armyData.popLost = 0;
			foreach (BattleData.ArmyData.SoldierData soldier in this.armyData.soldierDatas)
			{
				if (soldier.id != 0 && soldier.count != 0)
				{
					try
					{
						this.armyData.popLost += soldier.lost * this.battleField.unitsData[soldier.id].Popu;
					}
					catch (Exception)
					{
					}
				}
			}
		}
		/// <summary>
		/// Buffs whose type is none of the five stat types are dropped.
		/// </summary>
		private void AddBuff(Buff buff)
		{
			switch (buff.type)
			{
			case Buff.Type.Attack:
				this.atkBuff.Add(buff);
				break;
			case Buff.Type.Armor:
				this.defBuff.Add(buff);
				break;
			case Buff.Type.HP:
				this.hpBuff.Add(buff);
				break;
			case Buff.Type.MP:
				this.mpBuff.Add(buff);
				break;
			case Buff.Type.Speed:
				this.spdBuff.Add(buff);
				break;
			}
		}
		/// <summary>
		/// Order matters: hero stats must be fully scaled before they become army buffs, and the
		/// SkillManager is built only after armyData and the tech, equip and item buffs are in
		/// place.
		/// </summary>
		public void Init(BattleField battleField, bool isAttacker, BattleData.ArmyData o, bool userEnable)
		{
			this.armyData = o;
			this.battleField = battleField;
			this.random = battleField.random;
			this.isAttacker = isAttacker;
			// An attacker faces +x at 0 rad, and a defender faces -x at π rad.
			if (isAttacker)
			{
				this.direct = Mathf.Atan2(0f, 1f);
			}
			else
			{
				this.direct = Mathf.Atan2(0f, -1f);
			}
			if (userEnable)
			{
				this.isUser = (o.roleID > 1);
			}
			else
			{
				this.isUser = false;
			}
			foreach (BattleData.ArmyData.BuffData techData in o.ableDatas)
			{
				Buff techBuff = Buff.parse(techData);
				techBuff.baseType = Buff.BaseType.Tech;
				this.AddBuff(techBuff);
			}
			foreach (BattleData.ArmyData.BuffData equipData in o.equipOptDatas)
			{
				Buff equipBuff = Buff.parse(equipData);
				equipBuff.baseType = Buff.BaseType.Equip;
				this.AddBuff(equipBuff);
			}
			foreach (BattleData.ArmyData.BuffData itemData in o.itemAbleDatas)
			{
				Buff itemBuff = Buff.parse(itemData);
				itemBuff.baseType = Buff.BaseType.Item;
				this.AddBuff(itemBuff);
			}
			// Only Hero-masked MP buffs count, and their rates add; for example, rates of 0.1 and
			// 0.2 give mp × 1.3.
			float mpRate = 1f;
			foreach (Buff buff in this.mpBuff)
			{
				if (buff.selectMask == Unit.TypeMask.Hero)
				{
					mpRate += buff.rate;
				}
			}
			this.armyData.mp *= mpRate;
			this.skillManager = new SkillManager(this);
			foreach (Skill.Skill skill in this.skillManager.skills)
			{
				if (skill != null)
				{
					List<Buff> skillBuffs = skill.GetBuff();
					if (skillBuffs != null)
					{
						foreach (Buff buff in skillBuffs)
						{
							this.AddBuff(buff);
						}
					}
				}
			}
			// Hero skill buffs and Hero-masked buffs already in the lists, including the skill
			// buffs just added, sum into one rate per stat.
			float attackRate = 1f;
			float armorRate = 1f;
			float hpRate = 1f;
			foreach (Skill.Skill skill in this.skillManager.skills)
			{
				if (skill != null)
				{
					List<Buff> heroBuff = skill.GetHeroBuff();
					if (heroBuff != null)
					{
						foreach (Buff buff in heroBuff)
						{
							switch (buff.type)
							{
							case Buff.Type.Attack:
								attackRate += buff.rate;
								break;
							case Buff.Type.Armor:
								armorRate += buff.rate;
								break;
							case Buff.Type.HP:
								hpRate += buff.rate;
								break;
							}
						}
					}
				}
			}
			foreach (Buff buff in this.atkBuff)
			{
				if (buff.selectMask == Unit.TypeMask.Hero)
				{
					attackRate += buff.rate;
				}
			}
			foreach (Buff buff in this.defBuff)
			{
				if (buff.selectMask == Unit.TypeMask.Hero)
				{
					armorRate += buff.rate;
				}
			}
			foreach (Buff buff in this.hpBuff)
			{
				if (buff.selectMask == Unit.TypeMask.Hero)
				{
					hpRate += buff.rate;
				}
			}
			this.armyData.attack *= attackRate;
			this.armyData.armor *= armorRate;
			this.armyData.hp *= hpRate;
			this.recoverRate = 0f;
			foreach (Skill.Skill skill in this.skillManager.skills)
			{
				if (skill != null)
				{
					this.recoverRate += skill.GetRecoverRate();
				}
			}
			// The scaled hero stats become army-wide Hero buffs. For example, hero hp 1000 gives
			// an HP rate of 5.0, which ApplyHpAR applies as heroRate.
			if (this.armyData.attack > 0f)
			{
				this.AddBuff(new Buff(Buff.Type.Attack, Buff.BaseType.Hero, 0, Unit.TypeMask.All, 0, Unit.TypeMask.None, this.armyData.attack * 0.01f, 0f));
			}
			if (this.armyData.armor > 0f)
			{
				this.AddBuff(new Buff(Buff.Type.Armor, Buff.BaseType.Hero, 0, Unit.TypeMask.All, 0, Unit.TypeMask.None, this.armyData.armor * 0.01f, 0f));
			}
			if (this.armyData.hp > 0f)
			{
				this.AddBuff(new Buff(Buff.Type.HP, Buff.BaseType.Hero, 0, Unit.TypeMask.All, 0, Unit.TypeMask.None, this.armyData.hp * 0.005f, 0f));
			}
			Dictionary<int, UnitData> unitsData = this.battleField.unitsData;
			float towerX = 0.8f;
			// Levels are grouped by tower id, with count and level each raised to at least 1; for
			// example, count 3 at level 2 gives [2, 2, 2].
			Dictionary<int, List<int>> towerLevels = new Dictionary<int, List<int>>();
			foreach (BattleData.ArmyData.TowerData towerData in this.armyData.towerDatas)
			{
				int towerId = towerData.id;
				List<int> levels;
				if (!towerLevels.TryGetValue(towerId, out levels))
				{
					levels = new List<int>();
					towerLevels.Add(towerId, levels);
				}
				int towerCount = Mathf.Max(1, towerData.count);
				while (--towerCount >= 0)
				{
					levels.Add(Mathf.Max(1, towerData.level));
				}
			}
			foreach (int towerId in towerLevels.Keys)
			{
				UnitData towerUnitData;
				if (unitsData.TryGetValue(towerId, out towerUnitData))
				{
					this.SetTower(towerUnitData, towerLevels[towerId], towerX);
				}
				// Each distinct id moves the next column 0.1 toward the centre, even when the id
				// has no unit data.
				towerX -= 0.1f;
			}
			// Only ids whose value mod 1000 is below 100 count toward the total that sets the
			// group size.
			int soldierTotal = 0;
			BattleData.ArmyData.SoldierData[] soldierDatas = this.armyData.soldierDatas;
			for (int i = 0; i < soldierDatas.Length; i++)
			{
				BattleData.ArmyData.SoldierData soldierData = soldierDatas[i];
				int soldierId = soldierData.id;
				if (soldierId % 1000 < 100)
				{
					if (soldierId != 0 && soldierData.count != 0)
					{
						soldierTotal += soldierData.count;
					}
				}
			}
			// At most about 50 groups fit across the army. For example, 200 soldiers give
			// groupSize 4, so an entry of 30 soldiers gets ceil(7.5) = 8 groups.
			float groupSize = Mathf.Max(1f, (float)soldierTotal / maxUnitCount);
			FormationData formationData = null;
			formationData = this.armyData.formation;
			if (formationData == null)
			{
				formationData = new FormationData();
			}
			UnityEngine.Debug.Log(formationData.ToString());
			for (int index = 0; index < this.armyData.soldierDatas.Length; index++)
			{
				BattleData.ArmyData.SoldierData soldier = this.armyData.soldierDatas[index];
				if (soldier.id != 0 && soldier.count != 0)
				{
					UnitData unitData;
					if (unitsData.TryGetValue(soldier.id, out unitData))
					{
						int groupCount = Mathf.CeilToInt(soldier.count / groupSize);
						List<Vector2> positions = new List<Vector2>();
						// Each 5×5 formation cell that holds this entry's pos becomes a slot at
						// the cell centre, from 0.1 to 0.9 on each axis.
						for (int row = 0; row < 5; row++)
						{
							for (int col = 0; col < 5; col++)
							{
								if (formationData.Data[row][col] > 0 && formationData.Data[row][col] == soldier.pos)
								{
									positions.Add(new Vector2(0.1f + 0.2f * col, 0.1f + 0.2f * row));
								}
							}
						}
						if (positions.Count == 0)
						{
							this.SetUnit(unitData, new Vector2(0.5f, 0.5f), soldier.count, groupCount);
						}
						else
						{
							// Soldiers and groups are split evenly over the remaining slots using
							// whole-number quotients. For example, with 30 soldiers, 8 groups and
							// 3 slots, the split is (10, 2), then (10, 3), then (10, 3). The last
							// slot takes all that is left, so remaining reaches zero before slots
							// does.
							int remaining = soldier.count;
							int slots = Mathf.Min(groupCount, positions.Count);
							foreach (Vector2 position in positions)
							{
								int share = Mathf.CeilToInt((float)(remaining / slots));
								int groups = Mathf.CeilToInt((float)(groupCount / slots));
								this.SetUnit(unitData, position, Mathf.Min(remaining, share), groups);
								remaining -= share;
								slots--;
								groupCount -= groups;
								if (remaining <= 0)
								{
									break;
								}
							}
						}
					}
				}
			}
			// Units end up sorted by y ascending. Differences under 0.001 compare as equal.
			this.units.Sort((Unit x, Unit y) => {
                return (int)((x.y - y.y) * 1000f);
            });
		}
		/// <summary>
		/// Rates add before flat values apply; for example, speed 10 with rate 0.2 and value 1
		/// gives 13.
		/// </summary>
		private void ApplySpeedAR(Unit u)
		{
			float rate = 1f;
			float bonus = 0f;
			foreach (Buff buff in this.spdBuff)
			{
				if (buff.CheckSelect(u))
				{
					rate += buff.rate;
					bonus += buff.value;
				}
			}
			u.speed = u.speed * rate + bonus;
		}
		/// <summary>
		/// Equip, tech and skill buffs add in one step, hero buffs multiply on top of that, and
		/// item buffs only scale by rate. For example, hp 100 with tech 0.1, equip 0.1, hero rate
		/// 0.5 and value 20, and item 0.1 gives ((120 × 1.5) + 20) × 1.1 = 220.
		/// </summary>
		private void ApplyHpAR(Unit u)
		{
			float techRate = 0f;
			float techValue = 0f;
			float heroRate = 0f;
			float heroValue = 0f;
			float equipRate = 0f;
			float equipValue = 0f;
			float skillRate = 0f;
			float skillValue = 0f;
			float itemRate = 1f;
			foreach (Buff buff in this.hpBuff)
			{
				if (buff.CheckSelect(u))
				{
					switch (buff.baseType)
					{
					case Buff.BaseType.Tech:
						techValue += buff.value;
						techRate += buff.rate;
						break;
					case Buff.BaseType.Hero:
						heroValue += buff.value;
						heroRate += buff.rate;
						break;
					case Buff.BaseType.Equip:
						equipValue += buff.value;
						equipRate += buff.rate;
						break;
					case Buff.BaseType.Skill:
						skillValue += buff.value;
						skillRate += buff.rate;
						break;
					case Buff.BaseType.Item:
						itemRate += buff.rate;
						break;
					}
				}
			}
			float totalValue = equipValue + techValue + skillValue;
			float totalRate = 1f + equipRate + techRate + skillRate;
			u.hp = ((u.hp * totalRate + totalValue) * (1f + heroRate) + heroValue) * itemRate;
			u.hpMax = u.hp;
		}
		/// <summary>
		/// The template is built and buffed once per UnitData.ID, so every group of that type
		/// shares the same hp and speed results.
		/// </summary>
		private Unit GetUnit(UnitData o)
		{
			Unit unit;
            int id = o.ID;
			if (!this.unitCache.TryGetValue(id, out unit))
			{
				unit = new Unit();
				unit.Init(this, o);
				this.ApplyHpAR(unit);
				this.ApplySpeedAR(unit);
				this.unitCache.Add(id, unit);
			}
			return unit;
		}
		/// <summary>
		/// Towers skip the cache and speed buffs. Damage grows ×1.2 per level, so level 3 gives
		/// 1.44×.
		/// </summary>
		private void SetTower(UnitData o, List<int> lvs, float pX)
		{
			pX = BattleField.formationWidth * (this.isAttacker ? pX : (1f - pX));
			int index = lvs.Count;
			foreach (int level in lvs)
			{
				Unit unit = new Unit();
				unit.Init(this, o);
				this.ApplyHpAR(unit);
				unit.weapon.data.damage *= Mathf.Pow(1.2f, level - 1);
				unit.x = pX;
				// Towers are spaced evenly and never sit on an edge; with 3 levels, y is 3/4, 2/4
				// and 1/4 of the height.
				unit.y = (float)index * (1f / ((float)lvs.Count + 1f)) * BattleField.formationHeight;
				this.units.Add(unit);
				index--;
			}
		}
		/// <summary>
		/// Places sdCount groups of count soldiers around p, spiralling outward from a random start
		/// angle (degrees to radians) until a spot is free.
		/// </summary>
		private void SetUnit(UnitData o, Vector2 p, int count, int sdCount)
		{
			if (!this.isAttacker)
			{
				p.x = 1f - p.x;
			}
			Unit unit = this.GetUnit(o);
			p = new Vector2(BattleField.formationWidth * p.x, BattleField.formationHeight * p.y);
			float radius = 0f;
			float startAngle = this.random.NextMax(360) * 0.0174532924f;
			float angle = startAngle;
			float step = 6.28318548f;
			while (count > 0)
			{
				Unit clone = unit.Clone();
				// Each group takes count / sdCount in whole numbers; for example, 10 soldiers in 2
				// groups gives 5 and then 5.
				int combo = Mathf.CeilToInt((float)(count / sdCount));
				clone.Combo(combo);
				clone.lastDirect = this.direct;
				clone.avoidDirect = ((this.random.NextMax(2) != 0) ? 1 : -1);
				// The first ring has radius 0 and a 2π step, so it offers one spot. After each
				// full turn, the radius grows by r+1 and the step becomes 2·asin((r+1)/radius),
				// which keeps neighbours on the ring about r+1 apart.
				do
				{
					if (angle >= startAngle + 6.28318548f)
					{
						angle -= 6.28318548f;
						startAngle = angle;
						radius += (float)(clone.r + 1);
						step = Mathf.Asin((float)(clone.r + 1) / radius) * 2f;
					}
					clone.offsetX = radius * Mathf.Cos(angle);
					clone.offsetY = radius * Mathf.Sin(angle);
					clone.x = p.x + clone.offsetX;
					clone.y = p.y + clone.offsetY;
					angle += step;
				}
				while (this.TouchUnits(clone));
				this.units.Add(clone);
				count -= combo;
				sdCount--;
			}
		}
		/// <summary>
		/// Being off the formation counts as touching, so placement keeps moving. Units overlap
		/// only when their bodyMasks share a bit and their centres are within r₁+r₂.
		/// </summary>
		private bool TouchUnits(Unit u)
		{
			if (u.x < 0f || u.x >= BattleField.formationWidth || u.y < 0f || u.y >= BattleField.formationHeight)
			{
				return true;
			}
			foreach (Unit current in this.units)
			{
				if ((u.bodyMask & current.bodyMask) != 0 && (u.x - current.x) * (u.x - current.x) + (u.y - current.y) * (u.y - current.y) <= (float)((u.r + current.r) * (u.r + current.r)))
				{
					return true;
				}
			}
			return false;
		}
	}
}
