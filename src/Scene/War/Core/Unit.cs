/*
 * Models one battle unit: stats loaded from UnitData by Init, a bit-flag TypeMask describing its
 * kinds, position and velocity, a state with a timer, a weapon and a list of skill buffs. Combo
 * adds copies of the unit as sub units that share its weapon data. The geometry helpers treat
 * every unit as a circle of radius r and compare squared distances, while See and the attack
 * checks combine the stealth rules with the weapon's two target masks. Skill effects change
 * speedRate and skillBuffs from outside, and Movs then applies whatever speedX and speedY they
 * left.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Scene.War.Core {
        public class Unit {
                public Army army;
                public TypeMask typeMask;
                public int id;
                public string name;
                public float x;
                public float y;
                public int gx;
                public int gy;
                public float speedX;
                public float speedY;
                public float speed;
                public string SEDie;

                public Queue<Unit> subUnits = new Queue<Unit>();
                /// <summary>
                /// Buffs are held by reference: skill effects add and remove the same Buff
                /// instance, and the list allows the same buff to appear more than once.
                /// </summary>
                public List<Buff> skillBuffs = new List<Buff>();

                /// <summary>
                /// Factor applied by Speed; 1 means unmodified, and skill effects rebuild it from
                /// the Speed buffs.
                /// </summary>
                public float speedRate = 1;

                public enum State {
                        None, Init, StartMov, PathMov, TargetMov, PrepareAtk, StartAtk, Atk, Cooldown, ReleaseAtk, Stand, Dieing, Die
                }

                public State curState;
                public State nextState;
                public int timer;

                public Unit target;

                public TypeMask bodyMask;
                public int r;
                public float hp;
                public float hpMax;

                /// <summary>
                /// A nonzero beAntiStealthTimer cancels this unit's stealth, as Stealth shows.
                /// </summary>
                public int beAntiStealthTimer;
                public int antiStealthTimer;

                public string deadEffect;

                public Weapon weapon;
                public int armor;
                public int avoidDirect;
                public int avoidTimer;

                [Flags]
                public enum Tag {
                        None = 0,
                        Hold = 1 << 0
                }
                public Tag tag;

                [Flags]
                public enum TypeMask {
                        None = 0,
                        Hero = 1 << 0,
                        Soldier = 1 << 1,

                        Foot = 1 << 2,
                        Tank = 1 << 3,
                        Air = 1 << 4,
                        Tower = 1 << 5,

                        Ground = 1 << 6,

                        Small = 1 << 7,
                        Mid = 1 << 8,
                        Large = 1 << 9,

                        Biological = 1 << 10,
                        Mechanical = 1 << 11,

                        Light = 1 << 12,
                        Armored = 1 << 13,

                        Stealth = 1 << 14,
                        AntiStealth = 1 << 15,

                        Near = 1 << 16,
                        Far = 1 << 17,

                        C1 = 1 << 18,
                        C2 = 1 << 19,
                        C3 = 1 << 20,

                        User = 1 << 21,

                        /// <summary>
                        /// All sets every bit, so testing All against any mask that has at least
                        /// one flag gives a nonzero result.
                        /// </summary>
                        All = ~0,
                }

                public Unit() {
                        // New units, clones included, start with Init queued as nextState.
                        nextState = State.Init;
                }

                public bool IsHero { get { return (typeMask & TypeMask.Hero) != 0; } }
                public bool IsSoldier { get { return (typeMask & TypeMask.Soldier) != 0; } }

                public bool IsTower { get { return (typeMask & TypeMask.Tower) != 0; } }
                public bool IsFoot { get { return (typeMask & TypeMask.Foot) != 0; } }
                public bool IsTank { get { return (typeMask & TypeMask.Tank) != 0; } }
                public bool IsGround { get { return (typeMask & TypeMask.Ground) != 0; } }
                public bool IsAir { get { return (typeMask & TypeMask.Air) != 0; } }

                public bool IsSmall { get { return (typeMask & TypeMask.Small) != 0; } }
                public bool IsMid { get { return (typeMask & TypeMask.Mid) != 0; } }
                public bool IsLarge { get { return (typeMask & TypeMask.Large) != 0; } }

                public bool IsBiological { get { return (typeMask & TypeMask.Biological) != 0; } }
                public bool IsMechanical { get { return (typeMask & TypeMask.Mechanical) != 0; } }

                public bool IsLight { get { return (typeMask & TypeMask.Light) != 0; } }
                public bool IsArmored { get { return (typeMask & TypeMask.Armored) != 0; } }

                public bool IsStealth { get { return (typeMask & TypeMask.Stealth) != 0; } }
                public bool IsAntiStealth { get { return (typeMask & TypeMask.AntiStealth) != 0; } }

                public bool IsNear { get { return (typeMask & TypeMask.Near) != 0; } }
                public bool IsFar { get { return (typeMask & TypeMask.Far) != 0; } }

                public bool IsC1 { get { return (typeMask & TypeMask.C1) != 0; } }
                public bool IsC2 { get { return (typeMask & TypeMask.C2) != 0; } }
                public bool IsC3 { get { return (typeMask & TypeMask.C3) != 0; } }

                /// <summary>
                /// The first matching class wins: a mask with C1 and C3 gives 1, and a mask with
                /// none of them gives 0.
                /// </summary>
                public int Cls { get { return IsC1 ? 1 : (IsC2 ? 2 : (IsC3 ? 3 : 0)); } }

                public bool IsUser { get { return (typeMask & TypeMask.User) != 0; } }

                /// <summary>
                /// Parses a comma-separated list of TypeMask names, ignoring case and underscores;
                /// empty or unknown tokens are skipped, so "foot,anti_stealth,xyz" yields
                /// Foot|AntiStealth plus Ground.
                /// </summary>
                public static TypeMask GetMask(string v) {
                        if (string.IsNullOrEmpty(v)) {
                                return TypeMask.None;
                        }

                        string[] p = v.Split(',');
                        TypeMask m = TypeMask.None;

                        foreach (var pp in p) {
                                try {
                                        if (!string.IsNullOrEmpty(pp)) {
                                                m |= (TypeMask)Enum.Parse(typeof(TypeMask), pp.Replace("_", string.Empty), true);
                                        }
                                }
                                catch (Exception) {
                                }
                        }
                        
                        // Any of Foot, Tank or Tower implies Ground, so a target mask that names
                        // Ground matches these units even when the data leaves Ground out.
                        if ((m & (TypeMask.Foot | TypeMask.Tank | TypeMask.Tower)) != 0) {
                                m |= TypeMask.Ground;
                        }

                        return m;
                }

                /// <summary>
                /// Copies stats from UnitData and sets hpMax to the starting hp; the army is
                /// assigned first because its isUser flag adds the User bit.
                /// </summary>
                public void Init(Army army, Data.Classes.UnitData o) {
                        this.army = army;

                        id = o.ID;
                        name = o.Name;
                        typeMask = GetMask(o.TypeMask);
                        if (army.isUser) {
                                typeMask |= TypeMask.User;
                        }
                        speed = o.Speed;

                        r = o.R;
                        hp = o.HP;
                        hpMax = hp;
                        armor = o.Armor;

                        SEDie = o.SEDie;

                        Debug.Log(name);
                        if (o.weaponData != null) {
                                weapon = new Weapon();
                                weapon.Init(o.weaponData);
                                // Names the weapon data after the unit id, so id 12 gives "12_w0".
                                weapon.data.name = id + "_w0";
                        }

                        // bodyMask keeps only Air or Ground, and TouchBody needs a shared bit, so
                        // flying units and ground units never touch.
                        bodyMask = IsAir ? TypeMask.Air : TypeMask.Ground;
                }

                /// <summary>
                /// Copies the stats and shares the weapon data through Weapon.clone. Position,
                /// velocity, state, tag, buffs and sub units are not copied, so a clone starts at
                /// 0,0 with empty lists.
                /// </summary>
                public Unit Clone() {
                        Unit clone = new Unit() {
                                typeMask = typeMask,
                                army = army,
                                id = id,
                                name = name,
                                speed = speed,
                                bodyMask = bodyMask,
                                r = r,
                                hp = hp,
                                hpMax = hpMax,
                                armor = armor,
                                SEDie = SEDie,
                                deadEffect = deadEffect,
                                weapon = weapon.clone(),
                        };

                        return clone;
                }

                /// <summary>
                /// Adds c - 1 clones, so c of 3 gives two sub units and ComboCount 3; a c of 1 or
                /// less adds none, and each further call adds more.
                /// </summary>
                public void Combo(int c) {
                        for (; c > 1; c--) {
                                Unit su = Clone();
                                subUnits.Enqueue(su);
                        }
                }

                public int ComboCount { get { return subUnits.Count + 1; } }

                public void SetTag(Tag tag) {
                        this.tag = tag;
                }

                public void AddTag(Tag tag) {
                        this.tag |= tag;
                }

                public void RemoveTag(Tag tag) {
                        this.tag &= ~tag;
                }

                public bool CheckTag(Tag tag) {
                        return (this.tag & tag) != 0;
                }

                /// <summary>
                /// A unit with the Stealth type counts as hidden only while beAntiStealthTimer is
                /// 0.
                /// </summary>
                public bool Stealth { get { return beAntiStealthTimer == 0 && IsStealth; } }

                /// <summary>
                /// Tests whether two axis-aligned rectangles overlap, using strict comparisons so
                /// that rectangles which only share an edge do not count; it reads no unit fields.
                /// </summary>
                public bool CDRect(int sx, int sy, int sw, int sh, int dx, int dy, int dw, int dh) {
                        return sx < dx + dw && dx < sx + sw && sy < dy + dh && dy < sy + sh;
                }

                public bool TouchBody(Unit other) {
                        // Needs a shared bodyMask bit and overlapping circles; for example radii
                        // 10 and 15 touch up to a distance of 25, and comparing squares avoids a
                        // square root.
                        return (bodyMask & other.bodyMask) != 0 && (x - other.x) * (x - other.x) + (y - other.y) * (y - other.y) <= (r + other.r) * (r + other.r);
                }

                public bool TouchBodyWithoutMask(Unit other) {
                        return (x - other.x) * (x - other.x) + (y - other.y) * (y - other.y) <= (r + other.r) * (r + other.r);
                }

                public bool TouchAttackWithoutRange(Unit other) {
                        // targetMask1 needs any one bit of the target and targetMask2 needs all of
                        // its bits, so a targetMask2 of Ground|Armored rejects an unarmored ground
                        // unit and None accepts everything; an army with hasAntiStealth skips the
                        // See check.
                        return ((army.hasAntiStealth || See(other)) && (weapon.data.targetMask1 & other.typeMask) != 0 && (weapon.data.targetMask2 & other.typeMask) == weapon.data.targetMask2);
                }

                public bool TouchAttackWithRange(Unit other, int range) {
                        if (TouchAttackWithoutRange(other)) {
                                float d = (x - other.x) * (x - other.x) + (y - other.y) * (y - other.y);
                                // Range is measured edge to edge: r 10, range 100 and other.r 10
                                // reach a centre distance of 120.
                                if (d > (r + range + other.r) * (r + range + other.r)) {
                                        return false;
                                }
                                return true;
                        }

                        return false;
                }

                /// <summary>
                /// Uses the same edge-to-edge distance as TouchAttackWithRange but with the
                /// weapon's own Range, and does no mask or stealth check.
                /// </summary>
                public bool TargetInRange(Unit other) {
                        float d = (x - other.x) * (x - other.x) + (y - other.y) * (y - other.y);
                        if (d > (r + weapon.Range + other.r) * (r + weapon.Range + other.r)) {
                                return false;
                        }

                        return true;
                }

                public bool TouchAttack(Unit other) {
                        // Unlike TouchAttackWithoutRange, this check ignores the army's
                        // anti-stealth; only the unit's own See decides.
                        return See(other) && (weapon.data.targetMask1 & other.typeMask) != 0 && (weapon.data.targetMask2 & other.typeMask) == weapon.data.targetMask2 && TargetInRange(other);
                }

                public bool See(Unit other) {
                        // Anti-stealth units, towers and allies see everything; any other target
                        // is visible unless its Stealth is currently true.
                        return IsAntiStealth || IsTower || other.army == army || !other.Stealth;
                }

                internal float offsetX, offsetY;

                public Unit other;

                public float lastDirect;

                /// <summary>
                /// Anti-stealth units never report that they are attacking, whatever their state.
                /// </summary>
                public bool IsAttacking { get { return !IsAntiStealth && (curState == State.StartAtk || curState == State.PrepareAtk || curState == State.Atk || curState == State.Cooldown || curState == State.ReleaseAtk); } }
                public bool IsMoving { get { return curState == State.PathMov || curState == State.StartMov || curState == State.TargetMov; } }

                public float Speed { get { return speed * speedRate; } }

                public int touchCount;

                public void Movs() {
                        x += speedX;
                        y += speedY;
                }

                /// <summary>
                /// Sets the velocity from the raw speed without speedRate, in direction d given in
                /// radians as Mathf.Cos takes it, then moves one step.
                /// </summary>
                public void MovWithAngle(float d) {
                        speedX = speed * Mathf.Cos(d);
                        speedY = speed * Mathf.Sin(d);

                        x += speedX;
                        y += speedY;
                }
        }
}
