/*
 * Runs a frame-stepped battle between two armies, driven by repeated calls to Logic after Init has
 * loaded a BattleData. Each Logic call advances death countdowns, recomputes anti-stealth flags,
 * and runs the unit state machines and then the bullet state machines for each side. It then runs
 * both skill managers, moves dead units and finished bullets into countdown lists, and checks the
 * end conditions. UpdateCurAttacker switches the shared curAttacker/curDefender/curAttackerBullets
 * fields, so the targeting, collision and damage helpers work from whichever side is acting.
 * Presentation is driven through events, and Result turns the finished armies into a win/loss code
 * and per-soldier rebirth counts on the same BattleData.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Data;
using System.Linq;
using Data.Classes;
using System.Xml.Linq;

using CSRandom = Scene.War.Core.Random;

namespace Scene.War.Core
{
    public class BattleField
    {
        /// <summary>
        /// Only the width is used here: in StartMov a unit that crosses battleFieldWidth / 2 (480)
        /// switches to TargetMov.
        /// </summary>
        public const int battleFieldWidth = 960;
        public const int battleFieldHeight = 640;
        public const int formationWidth = 430;
        public const int formationHeight = 460;

        /// <summary>
        /// Frame cap of 9000; once frame reaches it, Logic returns true whether or not both armies
        /// still have units.
        /// </summary>
        private const int WAR_TIME_MAX = 500 * 18;
        /// <summary>
        /// Number of Logic calls that still run after done is set, before Logic reports the end;
        /// Clear restores it.
        /// </summary>
        private const int DONE_DELAY = 30;

        private const int bit = 7;

        public string version = "1.2.3";


        /// <summary>
        /// Unit definitions keyed by unit ID; Result sorts a copy of the values by FightValue to
        /// hand out rebirths.
        /// </summary>
        public Dictionary<int, UnitData> unitsData;
        public XElement formationsData;
        public Dictionary<int, SkillResData> skillsData;

        public string warID;
        public int seed;
        public Army attacker, defender;
        /// <summary>
        /// Each side's live bullets. LogicUnit and step bullets append through curAttackerBullets,
        /// and Logic drops the ones in the Die state at the end of every frame.
        /// </summary>
        public List<Bullet> attackerBullets, defenderBullets;
        /// <summary>
        /// Seeded from warData.Seed in Init; GetTargetAttack and GetTargetWithout draw from it, so
        /// the order of those calls affects every later draw.
        /// </summary>
        public CSRandom random;

        /// <summary>
        /// Each event is raised only when a subscriber is attached; the string in BFEventArgs is an
        /// animation name such as "die", "move", "bomb" or "atk&lt;n&gt;_start".
        /// </summary>
        public event BFEventHandler UnitChangeAni, UnitRemoved, BulletChangeAni, BulletAdded, BulletRemoved, EffectAdded;
        public event BFSEEventHandler SEAdded;

        /// <summary>
        /// Incremented on every Logic call, including the call that returns true; the 50-frame
        /// reachability check and the frame cap both read it.
        /// </summary>
        private int frame;
        /// <summary>
        /// Becomes true when a side has no units or when no unit on either side can reach an enemy;
        /// only Clear sets it back to false.
        /// </summary>
        private bool done;
        private int doneDelay;

        public BattleData warData;

        /// <summary>
        /// Units already removed from their army list whose death animation is still counting;
        /// their timer is reset to 0 when they are added, and UnitRemoved fires when it reaches 16.
        /// </summary>
        private List<Unit> dieingUnits = new List<Unit>();
        private List<Bullet> dieingBullets = new List<Bullet>();

        private List<Unit>[,] attackerGrids, defenderGrids;
        private int gridCountX, gridCountY;

        /// <summary>
        /// Takes the unit and skill tables from the global game data, so GameData.gameData must be
        /// loaded before a BattleField is built.
        /// </summary>
        public BattleField()
        {
            unitsData = GameData.gameData.envData.UnitRes;
            skillsData = GameData.gameData.envData.SkillRes;
        }

        /// <summary>
        /// Returns the BattleData object that Init received, modified in place. Each read calls
        /// CalResult on both armies and overwrites warResult and the rebirth counts.
        /// </summary>
        public BattleData Result
        {
            get
            {
                attacker.CalResult();
                defender.CalResult();

                // Defeat ratio is population lost over population, and an army with pop 0 counts
                // as fully defeated. Example: pop 200 and popLost 50 give 0.25.
                float attackerDefeat = warData.attackerData.pop == 0 ? 1 : (float)warData.attackerData.popLost / warData.attackerData.pop;
                float defenderDefeat = warData.defenderData.pop == 0 ? 1 : (float)warData.defenderData.popLost / warData.defenderData.pop;
                // Result 0 when both ratios are below 1 or when they are equal. Otherwise at least
                // one ratio is 1 or more: 2 if the attacker lost nothing, -2 if the defender lost
                // nothing, 1 if the attacker's ratio is smaller, else -1. Example: 0.3 against 1
                // gives 1; 0 against 1 gives 2.
                warData.warResult = (attackerDefeat < 1 && defenderDefeat < 1) || attackerDefeat == defenderDefeat ? 0 : attackerDefeat == 0 ? 2 : defenderDefeat == 0 ? -2 : attackerDefeat < defenderDefeat ? 1 : -1;

                // The comparer returns y - x, so the list runs from highest to lowest FightValue
                // and the rebirth budget is spent on the strongest unit types first.
                List<UnitData> unitsByFightValue = new List<UnitData>(unitsData.Values);
                unitsByFightValue.Sort((UnitData x, UnitData y) => y.FightValue - x.FightValue);

                // The budget n is ceil(popLost × recoverRate) in population points. Each soldier
                // type gets num = min(max(1, n / Popu), ceil(lost × rate)), and n drops by num ×
                // Popu. Example: popLost 100 and rate 0.3 give n = 30. A type with Popu 4 and lost
                // 20 gets min(7, 6) = 6, leaving n = 6. A type with Popu 10 and lost 5 gets min(1,
                // 2) = 1, leaving n = -4, and the loop stops.
                float reborn = attacker.recoverRate;
                if (reborn > 0)
                {
                    int n = Mathf.CeilToInt(warData.attackerData.popLost * reborn);
                    foreach (UnitData sd in unitsByFightValue)
                    {
                        // Unit types this army never fielded give null and are skipped without
                        // touching the budget.
                        BattleData.ArmyData.SoldierData warSoldier = warData.attackerData.soldierDatas.Where(i => i.id == sd.ID).FirstOrDefault();
                        if (warSoldier != null)
                        {
                            // The max(1, …) lets a type take one rebirth even when the remaining
                            // budget is smaller than its Popu, so n can end negative.
                            int num = Mathf.Min(Math.Max(1, n / sd.Popu), Mathf.CeilToInt(warSoldier.lost * reborn));
                            // num is 0 only when the lost count times the rate rounds up to 0,
                            // that is when nothing of this type was lost; rebirth is then left
                            // unchanged and n is not reduced.
                            if (num > 0)
                            {
                                warSoldier.rebirth = num;
                            }
                            int pop = num * sd.Popu;
                            n -= pop;
                            if (n <= 0)
                            {
                                break;
                            }
                        }
                    }
                }
                // The defender's rebirths follow the same budget rules, using its own recoverRate
                // and losses.
                reborn = defender.recoverRate;
                if (reborn > 0)
                {
                    int n = Mathf.CeilToInt(warData.defenderData.popLost * reborn);
                    foreach (UnitData sd in unitsByFightValue)
                    {
                        BattleData.ArmyData.SoldierData warSoldier = warData.defenderData.soldierDatas.Where(i => i.id == sd.ID).FirstOrDefault();
                        if (warSoldier != null)
                        {
                            int num = Mathf.Min(Math.Max(1, n / sd.Popu), Mathf.CeilToInt(warSoldier.lost * reborn));
                            if (num > 0)
                            {
                                warSoldier.rebirth = num;
                            }
                            int pop = num * sd.Popu;
                            n -= pop;
                            if (n <= 0)
                            {
                                break;
                            }
                        }
                    }
                }

                return warData;
            }
        }

        /// <summary>
        /// Resets per-battle fields so Init can reuse this instance; doneDelay goes back to
        /// DONE_DELAY and frame back to 0.
        /// </summary>
        public void Clear()
        {
            done = false;
            doneDelay = DONE_DELAY;
            warData = null;
            warID = null;
            attacker = null;
            defender = null;
            attackerBullets = null;
            defenderBullets = null;
            attackerGrids = defenderGrids = null;
            random = null;
            curAttacker = curDefender = null;
            curAttackerBullets = null;
            curAttackerGrids = curDefenderGrids = null;
            frame = 0;
        }

        /// <summary>
        /// Must run before Logic or Result. The random generator exists before Army.Init runs, and
        /// Army.Init receives this BattleField.
        /// </summary>
        public void Init(BattleData o)
        {
            Clear();

            warData = o;
            attackerBullets = new List<Bullet>();
            defenderBullets = new List<Bullet>();

            warID = warData.WarID;
            seed = warData.Seed;
            random = new CSRandom(seed);

            attacker = new Army();
            defender = new Army();

            // The same flag goes to both armies, and it is true only when both roleIDs are greater
            // than 1.
            bool joinRandom = warData.attackerData.roleID > 1 && warData.defenderData.roleID > 1;
            attacker.Init(this, true, warData.attackerData, joinRandom);
            defender.Init(this, false, warData.defenderData, joinRandom);

            // Shifts the positions Army.Init produced: every unit moves down 90, and defender
            // units also move right 530, which puts the two formations on opposite sides of the
            // field.
            foreach (Unit u in attacker.units)
            {
                u.y += 90;
            }
            foreach (Unit u in defender.units)
            {
                u.x += 530;
                u.y += 90;
            }

            InitGrid();
        }

        private void InitGrid()
        {
        }

        private void ClearGrid()
        {
        }

        private void UpdateGrid(List<Unit> units, List<Unit>[,] grids)
        {
        }

        private Army curAttacker, curDefender;
        private List<Bullet> curAttackerBullets;
        private List<Unit>[,] curAttackerGrids, curDefenderGrids;

        /// <summary>
        /// Sets the acting side. GetTarget, TouchSprites, ProcessDamage, the chain logic and bullet
        /// spawning all read these fields, so it must be called before running either side's units
        /// or bullets.
        /// </summary>
        private void UpdateCurAttacker(bool isAttacker)
        {
            if (isAttacker)
            {
                curAttacker = attacker;
                curDefender = defender;
                curAttackerBullets = attackerBullets;
                curAttackerGrids = attackerGrids;
                curDefenderGrids = defenderGrids;
            }
            else
            {
                curAttacker = defender;
                curDefender = attacker;
                curAttackerBullets = defenderBullets;
                curAttackerGrids = defenderGrids;
                curDefenderGrids = attackerGrids;
            }
        }

        /// <summary>
        /// Advances one frame and returns true when the battle should stop. Countdowns run first,
        /// so units culled at the end of one call start their death countdown on the next.
        /// </summary>
        public bool Logic()
        {
            // A unit added at the end of frame F with timer 0 reaches 16 on the sixteenth later
            // call, when UnitRemoved fires and it leaves the list.
            if (dieingUnits.Count > 0)
            {
                foreach (Unit u in dieingUnits)
                {
                    u.timer++;
                }
                // FindAll builds a new list of the units still counting; the predicate raises
                // UnitRemoved as a side effect for the ones it drops.
                dieingUnits = dieingUnits.FindAll(i => {
                    if (i.timer >= 16)
                    {
                        if (UnitRemoved != null)
                        {
                            UnitRemoved(new BFEventArgs(i));
                        }
                        return false;
                    }
                    return true;
                });
            }
            // Dying bullets follow the same 16-call countdown, ending with BulletRemoved.
            if (dieingBullets.Count > 0)
            {
                foreach (Bullet b in dieingBullets)
                {
                    b.timer++;
                }
                dieingBullets = dieingBullets.FindAll(i => {
                    if (i.timer >= 16)
                    {
                        if (BulletRemoved != null)
                        {
                            BulletRemoved(new BFEventArgs(i));
                        }
                        return false;
                    }
                    return true;
                });
            }
            // After done is set, each call lowers doneDelay. On the thirtieth call it reaches 0
            // and the check below returns true before any simulation, so 29 more full frames run
            // first.
            if (done && doneDelay > 0)
            {
                doneDelay--;
            }
            // frame++ compares the old value, so frames 0 to 8999 are simulated and the call that
            // sees 9000 returns true; frame is incremented even on that call.
            if (frame++ >= WAR_TIME_MAX || done && doneDelay <= 0)
            {
                return true;
            }

            // Recomputed from scratch each frame, stopping at the first unit whose IsAntiStealth
            // is set.
            attacker.hasAntiStealth = false;
            foreach (Unit u in attacker.units)
            {
                if (u.IsAntiStealth)
                {
                    attacker.hasAntiStealth = true;
                    break;
                }
            }
            defender.hasAntiStealth = false;
            foreach (Unit u in defender.units)
            {
                if (u.IsAntiStealth)
                {
                    defender.hasAntiStealth = true;
                    break;
                }
            }

            ClearGrid();
            UpdateGrid(attacker.units, attackerGrids);
            UpdateGrid(defender.units, defenderGrids);

            // Every attacker unit acts before any defender unit, so defenders see attacker
            // positions and hp already updated this frame.
            UpdateCurAttacker(true);
            foreach (Unit u in attacker.units)
            {
                LogicUnit(u);
            }
            UpdateCurAttacker(false);
            foreach (Unit u in defender.units)
            {
                LogicUnit(u);
            }

            // The loop indexes by position and re-reads Count, because LogicBullet can append step
            // bullets to this same list; appended bullets, and those spawned by units this frame,
            // are processed in the same pass.
            UpdateCurAttacker(true);
            for (int i = 0; i < attackerBullets.Count; i++)
            {
                Bullet b = attackerBullets[i];
                LogicBullet(b);
            }

            UpdateCurAttacker(false);
            for (int i = 0; i < defenderBullets.Count; i++)
            {
                Bullet b = defenderBullets[i];
                LogicBullet(b);
            }

            // Skill managers run after all movement and damage for the frame and before dead units
            // are culled.
            attacker.skillManager.Logic();
            defender.skillManager.Logic();

            // Units at or below 0 hp leave the army list, get the "die" animation, restart their
            // timer at 0 and join dieingUnits; SEAdded receives the unit's SEDie with 1. Bomb
            // launchers set their own hp to 0 when they fire, so they are culled here.
            attacker.units = attacker.units.FindAll(i => {
                if (i.hp <= 0)
                {
                    if (UnitChangeAni != null)
                    {
                        UnitChangeAni(new BFEventArgs(i, "die"));
                    }
                    i.timer = 0;
                    dieingUnits.Add(i);
                    if (SEAdded != null)
                    {
                        SEAdded(i.SEDie, 1);
                    }
                    return false;
                }
                return true;
            });
            defender.units = defender.units.FindAll(i => {
                if (i.hp <= 0)
                {
                    if (UnitChangeAni != null)
                    {
                        UnitChangeAni(new BFEventArgs(i, "die"));
                    }
                    i.timer = 0;
                    dieingUnits.Add(i);
                    if (SEAdded != null)
                    {
                        SEAdded(i.SEDie, 1);
                    }
                    return false;
                }
                return true;
            });

            // Bullets that entered Die this frame already had their timer reset to 0 by
            // LogicBullet, so they begin the 16-call removal countdown from there.
            attackerBullets = attackerBullets.FindAll(i => {
                if (i.curState != Bullet.State.Die)
                {
                    return true;
                }
                dieingBullets.Add(i);
                return false;
            });
            defenderBullets = defenderBullets.FindAll(i => {
                if (i.curState != Bullet.State.Die)
                {
                    return true;
                }
                dieingBullets.Add(i);
                return false;
            });

            // Every 50th frame (after the increment), the battle is marked done when no unit on
            // either side passes HasTarget. Defenders are checked only if no attacker can reach
            // anything.
            if (!done && frame % 50 == 0)
            {
                bool noneCanReach = true;
                UpdateCurAttacker(true);
                foreach (Unit u in attacker.units)
                {
                    if (HasTarget(u))
                    {
                        noneCanReach = false;
                        break;
                    }
                }
                if (noneCanReach)
                {
                    UpdateCurAttacker(false);
                    foreach (Unit u in defender.units)
                    {
                        if (HasTarget(u))
                        {
                            noneCanReach = false;
                            break;
                        }
                    }
                }
                done = noneCanReach;
            }
            // An empty unit list on either side also ends the battle, after the DONE_DELAY tail.
            if (!done)
            {
                done = defender.units.Count == 0 || attacker.units.Count == 0;
            }

            return false;
        }

        /// <summary>
        /// Only Attack and Bomb weapons with nonzero damage change hp; any other weapon type leaves
        /// the target untouched.
        /// </summary>
        private void CalDamage(Bullet b, Unit target, float ratio)
        {
            Weapon w = b.weapon;
            float damage = 0;

		    switch (w.data.type) {
			case Weapon.Type.Attack:case Weapon.Type.Bomb:
				// A zero-damage Attack or Bomb weapon skips all buff collection and deals nothing.
				if (w.data.damage == 0) {
					break;
				}
				float bonusValue = 0f;
				float bonusRate = 1f;

				float techAtkValue = 0f, techAtkRate = 0f, heroAtkValue = 0f, heroAtkRate = 0f, equipAtkValue = 0f, equipAtkRate = 0f, skillAtkValue = 0f, skillAtkRate = 0f, itemAtkRate = 1f;
				float armorValue = 0f, armorRate = 1f;
				float techDefValue = 0f, techDefRate = 0f, heroDefValue = 0f, heroDefRate = 0f, equipDefValue = 0f, equipDefRate = 0f, skillDefValue = 0f, skillDefRate = 0f, itemDefRate = 1f;

				Buff.BaseType t;
				// An army attack buff counts when it selects the launcher or targets the target.
				// Values and rates add up per base type; every rate starts at 0 except the item
				// rate, which starts at 1 and multiplies the final power.
				foreach (Buff buff in b.launcher.army.atkBuff) {
					if (buff.CheckSelect(b.launcher) || buff.CheckTarget(target)) {
						t = buff.baseType;
						switch (t) {
							case Buff.BaseType.Tech:
								techAtkValue += buff.value;
								techAtkRate += buff.rate;
								break;
							case Buff.BaseType.Hero:
								heroAtkValue += buff.value;
								heroAtkRate += buff.rate;
								break;
							case Buff.BaseType.Equip:
								equipAtkValue += buff.value;
								equipAtkRate += buff.rate;
								break;
							case Buff.BaseType.Skill:
								skillAtkValue += buff.value;
								skillAtkRate += buff.rate;
								break;
							case Buff.BaseType.Item:
								itemAtkRate += buff.rate;
								break;
						}
					}
				}
				// Defence buffs mirror the attack side with the roles swapped: the buff must
				// select the target or target the launcher.
				foreach (Buff buff in target.army.defBuff) {
					if (buff.CheckSelect(target) || buff.CheckTarget(b.launcher)) {
						t = buff.baseType;
						switch (t) {
							case Buff.BaseType.Tech:
								techDefValue += buff.value;
								techDefRate += buff.rate;
								break;
							case Buff.BaseType.Hero:
								heroDefValue += buff.value;
								heroDefRate += buff.rate;
								break;
							case Buff.BaseType.Equip:
								equipDefValue += buff.value;
								equipDefRate += buff.rate;
								break;
							case Buff.BaseType.Skill:
								skillDefValue += buff.value;
								skillDefRate += buff.rate;
								break;
							case Buff.BaseType.Item:
								itemDefRate += buff.rate;
								break;
						}
					}
				}

				int m;
				// A weapon bonus applies when its mask shares any bit with the target's type mask.
				// Matching bonuses stack additively into a flat add (bonusValue) and a rate that
				// starts at 1 (bonusRate).
				foreach (Bonus bonus in w.data.bonus) {
					m = (int)bonus.mask;
					if ((m & (int)target.typeMask) != 0) {
						bonusValue += bonus.value;
						bonusRate += bonus.rate;
					}
				}
				// Unit skill buffs on the launcher always add to the skill attack terms, whatever
				// their baseType.
				foreach (Buff buff in b.launcher.skillBuffs) {
					if (buff.CheckSelect(b.launcher) || buff.CheckTarget(target)) {
						skillAtkValue += buff.value;
						skillAtkRate += buff.rate;
					}
				}
				// Skill buffs on the target likewise always add to the skill defence terms.
				foreach (Buff buff in target.skillBuffs) {
					if (buff.CheckSelect(target) || buff.CheckTarget(b.launcher)) {
						skillDefValue += buff.value;
						skillDefRate += buff.rate;
					}
				}

				///计算伤害
				float atkAdd = techAtkValue + equipAtkValue + skillAtkValue;
				// Hero rates and values stay out of these sums, so the hero rate later multiplies
				// the whole tech/equip/skill result instead of adding to it.
				float atkRate = 1f + techAtkRate + equipAtkRate + skillAtkRate;
				float defAdd = techDefValue + equipDefValue + skillDefValue;
				float defRate = 1f + techDefRate + equipDefRate + skillDefRate;
				// Power is computed as ((damage + bonusValue) * bonusRate * (1 + tech/equip/skill
				// rates) + tech/equip/skill values), then scaled by (1 + hero rate), plus the hero value,
				// then multiplied by the item multiplier. Example: damage 100 with no buffs gives
				// 100.
				float power = (((w.data.damage + bonusValue) * bonusRate * atkRate + atkAdd) * (1 + heroAtkRate) + heroAtkValue) * itemAtkRate;
				// The combo count is copied from the launcher's ComboCount when the bullet is
				// fired, so it scales every hit this bullet makes.
				ratio *= b.combo;
				float factor = 1f;
				// armorValue and armorRate stay at 0 and 1 in this method, so the base is armor * (1 +
				// defence rates) + defence values, followed by the hero terms, the same as on the
				// attack side.
				float defense = ((target.armor + armorValue) * armorRate * defRate + defAdd) * (1f + heroDefRate) + heroDefValue;
				// Defence is divided by 100 and floored at 1, so damage is power / max(1, defence
				// × itemDefRate / 100). Example: power 100 against armor 200 with no buffs gives
				// defence 2 and damage 50 × ratio. Against armor 50, 0.5 is raised to 1 and damage
				// is 100 × ratio.
				defense = defense * itemDefRate / 100;
				if (defense < 1) {
					defense = 1;
				}
				damage = power / defense;
				damage *= ratio * factor;
				// Negative buff sums can drive power below zero; the clamp stops the hit from
				// healing the target.
				if (damage < 0f) {
					damage = 0f;
				}
				// hp may go below zero; ProcessComboedUnit then rolls over to a sub-unit, and
				// Logic culls units still at or below zero.
				target.hp -= damage;
				break;
			}
        }

        /// <summary>
        /// With once set, attackedUnits keeps each unit from being hit twice by the same bullet.
        /// Hold bullets pass once = false, so they hit the same units on every frame of their life.
        /// </summary>
        private void ProcessDamage(Bullet b, float ratio = 1, bool once = true)
        {
            switch (b.trackType)
            {
                case Weapon.TrackType.Chain:
                    // Each chain hop weakens the hit by chainRatio raised to the hop count.
                    // Example: chainRatio 0.8 on the third hop (counter 2) gives 0.64.
                    ratio *= Mathf.Pow(b.weapon.data.chainRatio, b.chainCounter);
                    break;
            }

            switch (b.weapon.data.rangeType)
            {
                case Weapon.RangeType.Point:
                case Weapon.RangeType.PointAndArea:
                    // Point damage goes to b.target only; with once = false the attackedUnits
                    // check is bypassed.
                    if (!once || !b.attackedUnits.Contains(b.target))
                    {
                        CalDamage(b, b.target, ratio);
                        bool success = ProcessComboedUnit(b.target);
                        if (once || success)
                        {
                            b.attackedUnits.Add(b.target);
                        }
                    }
                    break;
            }
            switch (b.weapon.data.rangeType)
            {
                case Weapon.RangeType.Area:
                case Weapon.RangeType.PointAndArea:
                    // Area damage uses the acting side's enemies, compared by squared distances: a
                    // unit is hit when its centre is within radius plus its own r of the bullet
                    // and its typeMask shares a bit with targetMask1. PointAndArea skips b.target,
                    // which already took the point hit.
                    foreach (Unit u in curDefender.units)
                    {
                        if (b.weapon.data.rangeType == Weapon.RangeType.PointAndArea && u == b.target)
                        {
                            continue;
                        }
                        if (once && b.attackedUnits.Contains(u))
                        {
                            continue;
                        }
                        if ((b.weapon.data.targetMask1 & u.typeMask) != 0 &&
                            (b.x - u.x) * (b.x - u.x) + (b.y - u.y) * (b.y - u.y) <= (u.r + b.weapon.data.radius) * (u.r + b.weapon.data.radius))
                        {
                            CalDamage(b, u, b.weapon.data.rangeRatio * ratio);
                            // Each queued sub-unit of a unit caught in the area also takes the
                            // area damage.
                            foreach (Unit v in u.subUnits)
                            {
                                CalDamage(b, v, b.weapon.data.rangeRatio * ratio);
                            }
                            bool success = ProcessComboedUnit(u);
                            if (once || success)
                            {
                                b.attackedUnits.Add(u);
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Handles units that carry a queue of sub-units. While the unit's hp is at or below 0,
        /// sub-units are dequeued, raising UnitRemoved with the parent for each, until one with
        /// positive hp passes its hp to the parent. If the queue runs out, hp stays at or below 0
        /// for Logic to cull.
        /// </summary>
        public bool ProcessComboedUnit(Unit u)
        {
            if (u.hp <= 0)
            {
                while (u.subUnits.Count > 0)
                {
                    if (UnitRemoved != null)
                    {
                        UnitRemoved(new BFEventArgs(u));
                    }
                    Unit subUnit = u.subUnits.Dequeue();
                    if (subUnit.hp > 0)
                    {
                        u.hp = subUnit.hp;
                        break;
                    }
                }
                // Returns true whenever hp was at or below 0 on entry, even when a sub-unit has
                // refilled it.
                return true;
            }
            return false;
        }

        /// <summary>
        /// Bullet state machine. Setting nextState triggers the entry actions and resets timer to
        /// 0, and the do-while keeps applying transitions within one frame, so several states can
        /// be passed through in a single call.
        /// </summary>
        private void LogicBullet(Bullet b)
        {
            b.timer++;
            do
            {
                if (b.nextState != Bullet.State.None)
                {
                    b.timer = 0;
                    b.curState = b.nextState;
                    b.nextState = Bullet.State.None;
                    switch (b.curState)
                    {
                        // The track type picks the first real state: Self and Immediately hit at
                        // once, Hold lingers, Fly and Chain home in, Hold_fly flies straight, and
                        // Step advances in steps.
                        case Bullet.State.Init:
                            switch (b.trackType)
                            {
                                case Weapon.TrackType.Self:
                                    b.nextState = Bullet.State.Attack;
                                    break;
                                // Immediately bullets jump to the target and take the Attack
                                // transition in the same frame.
                                case Weapon.TrackType.Immediately:
                                    b.x = b.target.x;
                                    b.y = b.target.y;
                                    b.nextState = Bullet.State.Attack;
                                    break;
                                case Weapon.TrackType.Hold:
                                    b.nextState = Bullet.State.Hold;
                                    break;
                                case Weapon.TrackType.Fly:
                                case Weapon.TrackType.Chain:
                                    b.nextState = Bullet.State.Move;
                                    break;
                                // Hold_fly starts at full speed, and its heading is fixed once
                                // when DirectMove is entered.
                                case Weapon.TrackType.Hold_fly:
                                    b.speed = b.maxSpeed;
                                    b.nextState = Bullet.State.DirectMove;
                                    break;
                                case Weapon.TrackType.Step:
                                    b.speed = b.maxSpeed;
                                    b.nextState = Bullet.State.StepMove;
                                    break;
                            }
                            break;
                        case Bullet.State.Move:
                            if (BulletChangeAni != null)
                            {
                                BulletChangeAni(new BFEventArgs(b, "move"));
                            }
                            break;
                        case Bullet.State.Attack:
                            if (BulletChangeAni != null)
                            {
                                BulletChangeAni(new BFEventArgs(b, "bomb"));
                            }
                            // Damage is applied on entry to Attack, scaled by
                            // attacksPerTimesRatio.
                            ProcessDamage(b, b.weapon.data.attacksPerTimesRatio);
                            switch (b.trackType)
                            {
                                case Weapon.TrackType.Chain:
                                    b.chainCounter++;
                                    // A chain ends once chainCounter reaches chainCount; otherwise
                                    // it looks for the next unit.
                                    if (b.chainCounter >= b.weapon.data.chainCount)
                                    {
                                        b.nextState = Bullet.State.Die;
                                        break;
                                    }
                                    List<Unit> units = null;
                                    // Attack and Bomb chains jump between enemies; Health and Buff
                                    // chains jump between the launcher's own side.
                                    switch (b.weapon.data.type)
                                    {
                                        case Weapon.Type.Attack:
                                        case Weapon.Type.Bomb:
                                            units = curDefender.units;
                                            break;
                                        case Weapon.Type.Health:
                                        case Weapon.Type.Buff:
                                            units = curAttacker.units;
                                            break;
                                    }
                                    bool found = false;
                                    foreach (Unit u in units)
                                    {
                                        // The first unit other than the current target that
                                        // TouchAttack accepts becomes the new target. Units hit
                                        // earlier in the chain can be picked again.
                                        if (u != b.target && b.TouchAttack(u))
                                        {
                                            found = true;
                                            b.target = u;
                                            b.nextState = Bullet.State.Move;
                                            // The return leaves nextState as Move, so the Move
                                            // transition is applied at the start of the next
                                            // frame's loop.
                                            return;
                                        }
                                    }
                                    if (!found)
                                    {
                                        b.nextState = Bullet.State.Die;
                                    }
                                    break;
                                default:
                                    b.nextState = Bullet.State.Die;
                                    break;
                            }
                            break;
                        // StepMove entry aims at the target, using angle 0 when the bullet sits
                        // exactly on it, and moves once.
                        case Bullet.State.StepMove:
                            float stepAngle = 0;
                            if (b.target.x != b.x || b.target.y != b.y)
                            {
                                stepAngle = Mathf.Atan2(b.target.y - b.y, b.target.x - b.x);
                            }
                            b.speedX = b.speed * Mathf.Cos(stepAngle);
                            b.speedY = b.speed * Mathf.Sin(stepAngle);
                            b.Movs();
                            break;
                        case Bullet.State.DirectMove:
                            if (BulletChangeAni != null)
                            {
                                BulletChangeAni(new BFEventArgs(b, "move"));
                            }
                            float angle = 0;
                            if (b.target.x != b.x || b.target.y != b.y)
                            {
                                angle = Mathf.Atan2(b.target.y - b.y, b.target.x - b.x);
                            }
                            b.speedX = b.speed * Mathf.Cos(angle);
                            b.speedY = b.speed * Mathf.Sin(angle);
                            break;
                        // Dropping attackedUnits on Die means no further ProcessDamage can run for
                        // this bullet.
                        case Bullet.State.Die:
                            b.attackedUnits = null;
                            break;
                    }
                }
                switch (b.curState)
                {
                    case Bullet.State.Move:
                        // Arrival is reached when the remaining distance is within one frame's
                        // speed: the bullet snaps onto the target and attacks in the same frame.
                        if ((b.x - b.target.x) * (b.x - b.target.x) + (b.y - b.target.y) * (b.y - b.target.y) <= b.speed * b.speed)
                        {
                            b.x = b.target.x;
                            b.y = b.target.y;
                            b.nextState = Bullet.State.Attack;
                        }
                        else
                        {
                            // Speed rises by maxSpeed / 8 per frame until it reaches maxSpeed;
                            // from 0 that takes eight frames.
                            if (b.speed < b.maxSpeed)
                            {
                                b.speed += b.maxSpeed / 8;
                                if (b.speed > b.maxSpeed)
                                {
                                    b.speed = b.maxSpeed;
                                }
                            }

                            float angle = Mathf.Atan2(b.target.y - b.y, b.target.x - b.x);
                            b.speedX = b.speed * Mathf.Cos(angle);
                            b.speedY = b.speed * Mathf.Sin(angle);

                            // On the frame Move is entered timer is 0, so the bullet only takes
                            // its heading and starts moving on the next frame.
                            if (b.timer > 0) {
                                b.Movs();
                            }
                        }
                        break;
                    case Bullet.State.Hold:
                        // Hold bullets deal damage on timer 0 through lastTime - 1, so lastTime
                        // frames of hits; example: lastTime 20 gives 20 hits per unit in the area.
                        if (b.timer < b.weapon.data.lastTime)
                        {
                            ProcessDamage(b, b.weapon.data.attacksPerTimesRatio, false);
                        }
                        else
                        {
                            b.nextState = Bullet.State.Die;
                        }
                        break;
                    case Bullet.State.DirectMove:
                        // Lifetime is ceil(length / speed) + 1 frames; example: length 300 and
                        // speed 20 give 16. Each unit the bullet passes is hit at most once.
                        int time = Mathf.CeilToInt(b.weapon.data.length / b.speed) + 1;
                        if (b.timer < time)
                        {
                            if (b.timer > 0) {
                                b.Movs();
                            }
                            ProcessDamage(b, b.weapon.data.attacksPerTimesRatio);
                        }
                        else
                        {
                            b.nextState = Bullet.State.Die;
                        }
                        break;
                    case Bullet.State.StepMove:
                        // Damage lands on timer 1, the frame after the step was entered or
                        // spawned.
                        if (b.timer == 1)
                        {
                            if (BulletChangeAni != null)
                            {
                                BulletChangeAni(new BFEventArgs(b, "bomb"));
                            }
                            ProcessDamage(b, b.weapon.data.attacksPerTimesRatio);
                        }
                        if (b.timer >= b.weapon.data.stepInterval)
                        {
                            // After stepInterval frames a clone is spawned one step further on,
                            // until stepCount pieces exist; example: stepCount 3 gives step
                            // counters 0, 1 and 2, and piece 2 spawns nothing. The current piece
                            // dies either way.
                            if (b.stepCounter < b.weapon.data.stepCount - 1)
                            {
                                // The clone takes StepMove directly with no entry transition,
                                // keeps the parent's velocity, and is moved one step at once.
                                Bullet b2 = b.Clone();
                                b2.x = b.x;
                                b2.y = b.y;
                                b2.speedX = b.speedX;
                                b2.speedY = b.speedY;
                                b2.stepCounter = b.stepCounter + 1;
                                b2.curState = Bullet.State.StepMove;
                                b2.nextState = Bullet.State.None;
                                b2.launcher = b.launcher;
                                b2.target = b.target;
                                b2.Movs();
                                // Added to the acting side's list, so when spawned during the
                                // bullet loop it is processed later in the same pass.
                                curAttackerBullets.Add(b2);

                                if (BulletAdded != null)
                                {
                                    BulletAdded(new BFEventArgs(b2));
                                }
                            }
                            b.nextState = Bullet.State.Die;
                        }
                        break;
                }
            }
            while (b.nextState != Bullet.State.None);
        }

        /// <summary>
        /// Unit tick: timers, the anti-stealth scan and cooldown come first, then the state machine
        /// uses the same nextState pattern as bullets. The moved flag allows only one movement call
        /// per frame, however many states are passed through.
        /// </summary>
        private void LogicUnit(Unit u)
        {
            u.timer++;

            // This mark is set to 11 by an enemy scanner and counts down in the marked unit's own
            // tick.
            if (u.beAntiStealthTimer > 0)
            {
                u.beAntiStealthTimer--;
            }

            if (u.IsAntiStealth)
            {
                if (u.antiStealthTimer > 0)
                {
                    u.antiStealthTimer--;
                }
                else
                {
                    // The scan runs on the frame the timer is found at 0 and then waits 9 frames,
                    // so it repeats every 10 frames. The mark lasts 11, so an enemy staying in
                    // range stays marked without a gap.
                    u.antiStealthTimer = 9;
                    foreach (Unit u2 in curDefender.units)
                    {
                        // Squared-distance test against u.r plus weapon range plus u2.r.
                        if ((u2.x - u.x) * (u2.x - u.x) + (u2.y - u.y) * (u2.y - u.y) <= 
							(u.r + u.weapon.Range + u2.r) * (u.r + u.weapon.Range + u2.r))
                        {
                            u2.beAntiStealthTimer = 11;
                        }
                    }
                }
            }

            // Weapon cooldown drains every frame in every state.
            if (u.weapon.cdTimer > 0)
            {
                u.weapon.cdTimer--;
            }

            bool moved = false;
            do
            {
                if (u.nextState != Unit.State.None)
                {
                    u.timer = 0;
                    u.curState = u.nextState;
                    u.nextState = Unit.State.None;
                    switch (u.curState)
                    {
                        // Init picks the first target: StartMov when one exists, else Stand; both
                        // play "stand" on entry.
                        case Unit.State.Init:
                            Unit target = GetTarget(u);
                            u.target = target;
                            if (target != null)
                            {
                                u.nextState = Unit.State.StartMov;
                            }
                            else
                            {
                                u.nextState = Unit.State.Stand;
                            }
                            if (UnitChangeAni != null)
                            {
                                UnitChangeAni(new BFEventArgs(u, "stand"));
                            }
                            break;
                        case Unit.State.Stand:
                            u.SetTag(Unit.Tag.Hold);
                            if (UnitChangeAni != null)
                            {
                                UnitChangeAni(new BFEventArgs(u, "stand"));
                            }
                            break;
                        case Unit.State.StartMov:
                            // StartMov advances straight along x: +speed for the attacker, -speed
                            // for the defender.
                            u.speedX = u.army.isAttacker ? u.speed : -u.speed;
                            u.speedY = 0;
                            u.SetTag(Unit.Tag.None);

                            if (UnitChangeAni != null)
                            {
                                UnitChangeAni(new BFEventArgs(u, "move"));
                            }
                            break;
                        case Unit.State.TargetMov:
                            u.SetTag(Unit.Tag.None);
                            if (UnitChangeAni != null)
                            {
                                UnitChangeAni(new BFEventArgs(u, "move"));
                            }
                            break;
                        case Unit.State.PrepareAtk:
                            u.SetTag(Unit.Tag.Hold);
                            if (UnitChangeAni != null)
                            {
                                UnitChangeAni(new BFEventArgs(u, "atk" + u.weapon.data.aniIndex + "_prepare"));
                            }
                            break;
                        case Unit.State.StartAtk:
                            u.SetTag(Unit.Tag.Hold);
                            if (UnitChangeAni != null)
                            {
                                UnitChangeAni(new BFEventArgs(u, "atk" + u.weapon.data.aniIndex + "_start"));
                            }
                            break;
                        case Unit.State.Atk:
                            u.SetTag(Unit.Tag.Hold);
                            if (UnitChangeAni != null)
                            {
                                UnitChangeAni(new BFEventArgs(u, "atk" + u.weapon.data.aniIndex + "_attack"));
                            }
                            break;
                        case Unit.State.Cooldown:
                            u.SetTag(Unit.Tag.Hold);
                            if (UnitChangeAni != null)
                            {
                                UnitChangeAni(new BFEventArgs(u, "atk" + u.weapon.data.aniIndex + "_cooldown"));
                            }
                            break;
                        case Unit.State.ReleaseAtk:
                            u.SetTag(Unit.Tag.Hold);
                            if (UnitChangeAni != null)
                            {
                                UnitChangeAni(new BFEventArgs(u, "atk" + u.weapon.data.aniIndex + "_release"));
                            }
                            break;
                    }
                }

                switch (u.curState)
                {
                    case Unit.State.Stand:
                        // Standing units look again on timer 1, 5, 9, …, and move off only toward
                        // a target they can See; an unseen target is still stored.
                        if ((u.timer & 3) == 1)
                        {
                            Unit target = GetTarget(u);
                            u.target = target;
                            if (target != null && u.See(target))
                            {
                                u.target = target;
                                u.nextState = Unit.State.TargetMov;
                            }
                        }
                        break;
                    case Unit.State.StartMov:
                        // The check also runs on timer 0, the entry frame. An enemy already in
                        // attack range sends the unit to TargetMov without moving this frame;
                        // otherwise the target is refreshed with GetTarget.
                        if ((u.timer & 15) == 0)
                        {
                            u.target = GetTargetAttack(u);
                            if (u.target != null)
                            {
                                u.nextState = Unit.State.TargetMov;
                                break;
                            }
                            u.target = GetTarget(u);
                        }

                        if (!moved)
                        {
                            moved = true;
                            u.Movs();
                            // Crossing the field's midline hands control to TargetMov even without
                            // a target, and TargetMov then falls back to Stand if nothing is
                            // found.
                            if ((u.army.isAttacker && u.x > battleFieldWidth / 2) || (!u.army.isAttacker && u.x < battleFieldWidth / 2))
                            {
                                u.nextState = Unit.State.TargetMov;
                            }
                        }
                        break;
                    case Unit.State.TargetMov:
                        // The target is dropped if lost, or if it is farther than 1.4 × weapon
                        // range, and replaced with GetTarget; with nothing found the unit stands.
                        if (TargetLost(u) || TargetOutOfRange(u))
                        {
                            Unit target = GetTarget(u);
                            if (target != null)
                            {
                                u.target = target;
                            }
                            else
                            {
                                u.nextState = Unit.State.Stand;
                                break;
                            }
                        }
                        else if ((u.timer & 15) == 0)
                        {
                            // Every 16 frames the unit switches to an enemy that is attacking it
                            // right now.
                            Unit target = GetTarget(u);
                            if (target != null && target.target == u && target.IsAttacking)
                            {
                                u.target = target;
                            }
                        }
                        // With the weapon ready and the target in range, TryMov may record a
                        // blocking friendly in u.other; the unit only goes on to PrepareAtk (or
                        // Stand if it cannot see the target) when nothing is blocking.
                        if (u.weapon.cdTimer <= 0 && u.TargetInRange(u.target))
                        {
                            if (!moved)
                            {
                                moved = true;
                                TryMov(u);
                            }
                            if (u.other == null)
                            {
                                if (u.See(u.target))
                                {
                                    u.nextState = Unit.State.PrepareAtk;
                                }
                                else
                                {
                                    u.nextState = Unit.State.Stand;
                                }
                            }
                        }
                        else if (!moved)
                        {
                            moved = true;
                            // Otherwise it walks straight at the target and stores the heading in
                            // lastDirect.
                            u.lastDirect = Mathf.Atan2((float)(u.target.y - u.y), (float)(u.target.x - u.x));
                            u.MovWithAngle(u.lastDirect);
                        }
                        break;
                    case Unit.State.PrepareAtk:
                        // A lost target is replaced only by an enemy already in attack range;
                        // failing that, the unit goes back to TargetMov.
                        if (TargetLost(u))
                        {
                            Unit target = GetTargetAttack(u);
                            if (target != null)
                            {
                                u.target = target;
                            }
                            else
                            {
                                u.nextState = Unit.State.TargetMov;
                                break;
                            }
                        }
                        // Leaving range cancels the preparation; the attack starts when cooldown
                        // is 0 and at least prepareTime frames have passed.
                        if (!u.TargetInRange(u.target))
                        {
                            u.nextState = Unit.State.TargetMov;
                        }
                        else if (u.weapon.cdTimer <= 0 && u.timer >= u.weapon.data.prepareTime)
                        {
                            u.nextState = Unit.State.StartAtk;
                        }
                        break;
                    case Unit.State.StartAtk:
                        // StartAtk lasts startTime frames, then Atk begins.
                        if (u.timer >= u.weapon.data.startTime)
                        {
                            u.nextState = Unit.State.Atk;
                        }
                        break;
                    case Unit.State.Atk:
                        if (u.timer >= u.weapon.data.lastTime)
                        {
                            // The cooldown left after the attack is cooldown - startTime -
                            // lastTime, floored at 0, so start, attack and wait together take
                            // cooldown frames. Example: 60, 10 and 20 leave 30.
                            u.weapon.cdTimer = Mathf.Max(0, u.weapon.data.cooldown - u.weapon.data.startTime - u.weapon.data.lastTime);
                            u.nextState = Unit.State.Cooldown;
                        }
                        else if (u.weapon.data.type != Weapon.Type.AntiStealth)
                        {
                            // The attack sound plays once, on the frame timer equals offsetTime,
                            // with 0.3 as its argument; AntiStealth weapons play no sound and fire
                            // no bullets.
                            if (u.timer == u.weapon.data.offsetTime && SEAdded != null) {
                                SEAdded(u.weapon.data.SEAttack, 0.3f);
                            }
                            // Volleys fire whenever timer mod intervalTime equals offsetTime; an
                            // intervalTime of 0 fires one volley, at offsetTime. Each
                            // volley spawns attacksPerTimes × anchorCount bullets; anchorIndex
                            // counts down from anchorCount - 1 to 0.
                            if ((u.weapon.data.intervalTime != 0 ? u.timer % u.weapon.data.intervalTime : u.timer) == u.weapon.data.offsetTime)
                            {
                                // Bullets are copies of the weapon's bulletSeed, starting at the
                                // unit's position and aimed at its current target.
                                int h = u.weapon.data.attacksPerTimes;
                                while (--h >= 0)
                                {
                                    int j = u.weapon.data.anchorCount;
                                    while (--j >= 0)
                                    {
                                        Bullet b = u.weapon.bulletSeed.Clone();
                                        b.launcher = u;
                                        b.x = u.x;
                                        b.y = u.y;
                                        b.combo = u.ComboCount;
                                        // Firing a Bomb sets the launcher's hp to 0 and empties
                                        // its sub-unit queue, raising UnitRemoved once per
                                        // sub-unit; Logic culls the launcher at the end of the
                                        // frame.
                                        if (u.weapon.data.type == Weapon.Type.Bomb)
                                        {
                                            u.hp = 0;
                                            int k = u.subUnits.Count;
                                            while (--k >= 0)
                                            {
                                                if (UnitRemoved != null)
                                                {
                                                    UnitRemoved(new BFEventArgs(u));
                                                }
                                            }
                                            u.subUnits.Clear();
                                        }
                                        b.target = u.target;
                                        b.anchorIndex = j;
                                        curAttackerBullets.Add(b);
                                        if (BulletAdded != null)
                                        {
                                            BulletAdded(new BFEventArgs(b));
                                        }
                                    }
                                }
                            }
                        }
                        break;
                    case Unit.State.Cooldown:
                        // As in TargetMov, every 16 frames the unit switches to an enemy currently
                        // attacking it.
                        if ((u.timer & 15) == 0)
                        {
                            Unit target = GetTarget(u);
                            if (target != null && target.target == u && target.IsAttacking)
                            {
                                u.target = target;
                            }
                        }
                        // If the target is lost, only an in-range enemy is accepted; failing that,
                        // the unit releases.
                        if (TargetLost(u))
                        {
                            Unit target = GetTargetAttack(u);
                            if (target != null)
                            {
                                u.target = target;
                            }
                            else
                            {
                                u.nextState = Unit.State.ReleaseAtk;
                                break;
                            }
                        }
                        // During cooldown a target out of range ends the cycle with ReleaseAtk; a
                        // ready weapon goes straight back to StartAtk, skipping PrepareAtk.
                        if (!u.TargetInRange(u.target))
                        {
                            u.nextState = Unit.State.ReleaseAtk;
                        }
                        else if (u.weapon.cdTimer <= 0)
                        {
                            u.nextState = Unit.State.StartAtk;
                        }
                        break;
                    case Unit.State.ReleaseAtk:
                        // After releaseTime frames the unit returns to TargetMov and its movement
                        // rules.
                        if (u.timer >= u.weapon.data.releaseTime)
                        {
                            u.nextState = Unit.State.TargetMov;
                        }
                        break;
                }
            }
            while (u.nextState != Unit.State.None);
        }

        /// <summary>
        /// Movement step taken when the weapon is ready and the target is in range. If a same-side
        /// unit holding position blocks the spot, it picks a sidestep heading; u.other and
        /// avoidTimer keep that heading for the next frames.
        /// </summary>
        private bool TryMov(Unit u)
        {
            bool canAtk = true;

            if (u.other != null)
            {
                // While avoidTimer stays at 0 or above the unit keeps moving along lastDirect;
                // once it drops below 0 the blocker is forgotten and normal movement resumes in
                // the same call.
                if (--u.avoidTimer < 0)
                {
                    u.other = null;
                }
            }
            if (u.other == null)
            {
                // The heading is toward the target, or the army's direct when there is no target.
                u.lastDirect = u.target == null ? curAttacker.direct : Mathf.Atan2((float)(u.target.y - u.y), (float)(u.target.x - u.x));
                u.MovWithAngle(u.lastDirect);
                if (u.TargetInRange(u.target))
                {
                    Unit u2 = TouchSprites(u);
                    if (u2 != null)
                    {
                        u.other = u2;
                        // The avoid time is the blocker's radius divided by speed, rounded up;
                        // example: r 20 and speed 3 give 7.
                        u.avoidTimer = Mathf.CeilToInt(u2.r / u.speed);

                        bool success = false;
                        float ox = u.x, oy = u.y;
                        Vector3 cpV = new Vector2(u.x - u.target.x, u.y - u.target.y);
                        float oMagnitude = cpV.magnitude;
                        // The angular step is one unit radius of arc at the current distance from
                        // the target; example: r 10 at distance 100 gives 0.1 rad, so about 31
                        // steps fit below π.
                        float iAngle = u.r / oMagnitude;
                        float off = 0;
                        Vector3 v;
                        for (float angle = iAngle; angle < Mathf.PI; angle += iAngle)
                        {
                            // Each step tries rotating the unit's offset around the target by
                            // +angle, then by -angle, then a forward nudge of half a radius more
                            // each time along lastDirect. A free rotated spot sets lastDirect
                            // toward it; a free nudge keeps the current heading.
                            v = Quaternion.Euler(0, 0, angle * Mathf.Rad2Deg) * cpV;
                            u.x = v.x + u.target.x;
                            u.y = v.y + u.target.y;
                            if (TouchSprites(u) == null)
                            {
                                u.lastDirect = Mathf.Atan2(v.y - cpV.y, v.x - cpV.x);
                                success = true;
                                break;
                            }
                            v = Quaternion.Euler(0, 0, -angle * Mathf.Rad2Deg) * cpV;
                            u.x = v.x + u.target.x;
                            u.y = v.y + u.target.y;
                            if (TouchSprites(u) == null)
                            {
                                u.lastDirect = Mathf.Atan2(v.y - cpV.y, v.x - cpV.x);
                                success = true;
                                break;
                            }
                            off += u.r / 2;
                            u.x = ox + off * Mathf.Cos(u.lastDirect);
                            u.y = oy + off * Mathf.Sin(u.lastDirect);
                            if (TouchSprites(u) == null)
                            {
                                success = true;
                                break;
                            }
                        }
                        // The probes only move the unit temporarily; its position is restored
                        // here, and the new heading takes effect on later frames.
                        u.x = ox;
                        u.y = oy;
                        // With no free spot, the unit switches to a random other enemy within
                        // twice weapon range, preferring visible ones.
                        if (!success)
                        {
                            Unit target = GetTargetWithout(u, u.target);
                            if (target != null)
                            {
                                u.target = target;
                            }
                        }
                    }
                }
            }
            else
            {
                u.MovWithAngle(u.lastDirect);
            }
            return canAtk;
        }

        private Unit TouchSprites(Unit u)
        {
            // Only units with a nonzero bodyMask collide, and only with same-side units tagged
            // Hold; the first match is returned.
            if (u.bodyMask != 0)
            {
                foreach (Unit u2 in curAttacker.units)
                {
                    if (u != u2 && u2.CheckTag(Unit.Tag.Hold) && u.TouchBody(u2))
                    {
                        return u2;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The cut-off is 1.4 × weapon range, truncated to int; example: Range 100 gives 140.
        /// </summary>
        private bool TargetOutOfRange(Unit u)
        {
            return !u.TouchAttackWithRange(u.target, (int)(u.weapon.Range * 1.4f));
        }

        /// <summary>
        /// A target counts as lost when it is null, cannot be seen, or has been culled from its
        /// army's list; the unit's target is cleared as a side effect.
        /// </summary>
        private bool TargetLost(Unit u)
        {
            if (u.target == null || !u.See(u.target) || !u.target.army.units.Contains(u.target))
            {
                u.target = null;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Attack and Bomb pick among enemies accepted by TouchAttackWithoutRange, by squared
        /// distance. First choice is the nearest visible, non-anti-stealth enemy that targets u;
        /// then the nearest visible enemy; then the nearest at all. AntiStealth weapons take the
        /// nearest enemy in stealth with no range test; other weapon types get null.
        /// </summary>
        private Unit GetTarget(Unit u, Unit without = null)
        {
            switch (u.weapon.data.type)
            {
                case Weapon.Type.Attack:
                case Weapon.Type.Bomb:
                    Unit seeTarget1 = null;
                    float seeDist1 = float.MaxValue;
                    Unit seeTarget2 = null;
                    float seeDist2 = float.MaxValue;
                    Unit unseeTarget = null;
                    float unseeDist = float.MaxValue;
                    foreach (Unit u2 in curDefender.units)
                    {
                        if (u2 == without)
                        {
                            continue;
                        }
                        if (u.TouchAttackWithoutRange(u2))
                        {
                            float d = (u.x - u2.x) * (u.x - u2.x) + (u.y - u2.y) * (u.y - u2.y);
                            if (d < unseeDist)
                            {
                                unseeTarget = u2;
                                unseeDist = d;
                            }
                            if (d < seeDist2 && u.See(u2))
                            {
                                seeTarget2 = u2;
                                seeDist2 = d;
                            }
                            // Counter-targeting takes priority so units pair off with whoever is
                            // attacking them.
                            if (d < seeDist1 && !u2.IsAntiStealth && u.See(u2))
                            {
                                if (u2.target == u)
                                {
                                    seeTarget1 = u2;
                                    seeDist1 = d;
                                }
                            }
                        }
                    }
                    if (seeTarget1 != null)
                    {
                        return seeTarget1;
                    }
                    if (seeTarget2 != null)
                    {
                        return seeTarget2;
                    }
                    if (unseeTarget != null)
                    {
                        return unseeTarget;
                    }
                    break;
                case Weapon.Type.AntiStealth:
                    Unit stealthTarget = null;
                    float stealthDist = float.MaxValue;
                    foreach (Unit u2 in curDefender.units)
                    {
                        if (u2.Stealth)
                        {
                            float d = (u.x - u2.x) * (u.x - u2.x) + (u.y - u2.y) * (u.y - u2.y);
                            if (d < stealthDist)
                            {
                                stealthTarget = u2;
                                stealthDist = d;
                            }
                        }
                    }
                    if (stealthTarget != null)
                    {
                        return stealthTarget;
                    }
                    break;
            }
            return null;
        }

        /// <summary>
        /// Used only for the end-of-battle check. A unit without a weapon, or whose IsAntiStealth
        /// is set, never counts as reaching anything.
        /// </summary>
        private bool HasTarget(Unit u)
        {
            if (u.weapon == null) {
                return false;
            }
            foreach (Unit u2 in curDefender.units)
            {
                if (u.IsAntiStealth || !u.TouchAttackWithoutRange(u2))
                {
                    continue;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Enemies inside attack range are sorted by ascending hp, and one of the first min(2,
        /// count) is chosen with random. The comparer scales hp differences by 1000 and truncates
        /// them, so units less than 0.001 hp apart compare equal. A random draw is made only when
        /// there are candidates.
        /// </summary>
        private Unit GetTargetAttack(Unit u)
        {
            if (u.weapon == null)
            {
                return null;
            }
            Weapon w = u.weapon;
            switch (w.data.type)
            {
                case Weapon.Type.Attack:
                case Weapon.Type.Bomb:
                case Weapon.Type.AntiStealth:
                    List<Unit> units = new List<Unit>();
                    foreach (Unit u2 in curDefender.units)
                    {
                        if (u.TouchAttack(u2))
                        {
                            units.Add(u2);
                        }
                    }

                    if (units.Count > 0)
                    {
                        units.Sort((Unit x, Unit y) => (int)((x.hp - y.hp) * 1000));
                        return units[random.NextMax(Mathf.Min(2, units.Count))];
                    }
                    break;
            }
            return null;
        }

        /// <summary>
        /// Excludes one unit and looks within twice weapon range, picking uniformly at random among
        /// visible enemies first, else among all found.
        /// </summary>
        private Unit GetTargetWithout(Unit u, Unit without)
        {
            switch (u.weapon.data.type)
            {
                case Weapon.Type.Attack:
                case Weapon.Type.Bomb:
                    List<Unit> unseeUnits = new List<Unit>();
                    List<Unit> seeUnits = new List<Unit>();
                    foreach (Unit u2 in curDefender.units)
                    {
                        if (u2 == without)
                        {
                            continue;
                        }
                        if (u.TouchAttackWithRange(u2, u.weapon.Range * 2))
                        {
                            unseeUnits.Add(u2);
                            if (u.See(u2))
                            {
                                seeUnits.Add(u2);
                            }
                        }
                    }

                    if (seeUnits.Count > 0)
                    {
                        return seeUnits[random.NextMax(seeUnits.Count)];
                    }
                    if (unseeUnits.Count > 0)
                    {
                        return unseeUnits[random.NextMax(unseeUnits.Count)];
                    }
                    break;
            }
            return null;
        }

        /// <summary>
        /// C# events can only be invoked inside the class that declares them, so other classes
        /// raise EffectAdded through this method.
        /// </summary>
        public void OnEffectAdded(BFEventArgs e)
        {
            if (EffectAdded != null)
            {
                EffectAdded(e);
            }
        }
    }
}
