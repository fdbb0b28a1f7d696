/*
 * Wraps the weapon settings read from unit data. From them it derives how many attacks each volley
 * fires, a ratio that keeps the total attack count, and a filtered bonus list. Weapon holds a
 * WeaponData and a Bullet seed made from it, and Init must run before the read-only properties are
 * used, because they all read data. clone shares both references and starts cdTimer at 0, so every
 * copy of a weapon sees the same WeaponData.
 */
using System;
using System.Collections.Generic;
using Data.Classes;
using UnityEngine;

namespace Scene.War.Core {
    public class Weapon {
        public WeaponData data;
        public Bullet bulletSeed;
        public int cdTimer;

        public float Damage { get { return data.damage; } }
        public int Attacks { get { return data.attacks; } }
        public int Range { get { return data.range; } }
        public int Cooldown { get { return data.cooldown; } }
        public Unit.TypeMask TargetType { get { return data.targetMask1; } }

        public List<Bonus> Bonus { get { return data.bonus; } }

        public enum Type {
            Attack, Health, Bomb, Buff, AntiStealth
        }

        public enum TrackType {
            Immediately, Fly,
            Hold,
            Chain,
            Self,
            Hold_fly,
            Step
        }

        public enum RangeType {
            Point,
            Area,
            PointAndArea
        }

        /// <summary>
        /// Holds the parsed settings for one weapon; times such as prepareTime, intervalTime and
        /// lastTime are copied as given, and the volley fields below are derived from them.
        /// </summary>
        public class WeaponData {
            public string name;
            public Type type;
            public Unit.TypeMask targetMask1, targetMask2;
            public bool stealth;
            public RangeType rangeType;
            public int aniIndex;

            public float damage;
            public int radius;
            public float rangeRatio;
            public int range;

            public int prepareTime;
            public int startTime;
            public int intervalTime;
            public int lastTime;
            public int offsetTime;
            public int cooldown;

            public int releaseTime;

            public TrackType trackType;
            public int chainCount;
            public float chainRatio;
            public int stepCount;
            public int stepInterval;
            public float length;
            public int targetPos;
            public float speed;
            public string SEAttack;

            public int attacks = 1;
            public int attacksPerTimes;
            public float attacksPerTimesRatio;

            public int anchorCount = 1;

            public List<Bonus> bonus;

            public WeaponData(Data.Classes.UnitData.Weapon o) {
                // A Type string that does not parse leaves the default Attack; rangeType and
                // trackType fall back to Point and Immediately in the same way.
                try {
                    type = (Type)Enum.Parse(typeof(Type), o.Type, true);
                }
                catch (Exception) {
                }

                targetMask1 = Unit.GetMask(o.TargetMask1);
                targetMask2 = Unit.GetMask(o.TargetMask2);
                try {
                    rangeType = (RangeType)Enum.Parse(typeof(RangeType), o.RangeType, true);
                }
                catch (Exception) {
                }

                damage = o.Damage;
                aniIndex = o.AniIndex;
                radius = o.Radius;
                rangeRatio = o.RangeRatio;
                range = o.RangeMax;
                attacks = o.Attacks;
                anchorCount = o.AnchorCount;

                prepareTime = o.PrepareTime;
                startTime = o.StartTime;
                intervalTime = o.IntervalTime;
                lastTime = o.LastTime;
                offsetTime = o.OffsetTime;
                cooldown = o.Cooldown;

                releaseTime = o.ReleaseTime;

                try {
                    trackType = (TrackType)Enum.Parse(typeof(TrackType), o.TrackType, true);
                }
                catch (Exception) {
                }
                chainCount = o.ChainCount;
                chainRatio = o.ChainRatio;
                stepCount = o.StepCount;
                stepInterval = o.StepInterval;
                length = o.Length;
                speed = o.Speed;

                SEAttack = o.SEAttack;

                // anchorCount is forced to at least 1 because the ratio below divides by it.
                if (anchorCount <= 0) {
                    anchorCount = 1;
                }

                // An intervalTime of 0 counts as a single volley. As an example, lastTime 30 and
                // interval 10 give 3 volleys; with attacks 7 that is 2 per volley and a ratio of
                // 7/6, or about 1.17, which restores the lost remainder.
                int volleys = intervalTime != 0 ? Mathf.Max(1, lastTime / intervalTime) : 1;
                // A number of attacks below the volley count still gives 1 per volley: 2 attacks
                // over 3 volleys yields 1, and the ratio then becomes 2/3.
                attacksPerTimes = Mathf.Max(1, attacks / volleys);
                // anchorCount also divides the ratio, so the example of 7 attacks over 3 volleys
                // with anchorCount 2 gives 7/12.
                attacksPerTimesRatio = attacks / (float)(attacksPerTimes * volleys * anchorCount);

                switch (trackType) {
                    case TrackType.Hold:
                        // For Hold weapons the ratio is spread over lastTime, so 1.0 with a
                        // lastTime of 60 becomes about 0.017.
                        attacksPerTimesRatio = attacksPerTimesRatio / lastTime;
                        break;
                }

                bonus = new List<Bonus>();
                Bonus bb;
                // Only bonuses with a nonzero mask and a nonzero value or rate are kept, so empty
                // rows in the data produce no entries.
                foreach (var b in o.Bonuses) {
                    bb = new Bonus(b);
                    if (bb.mask != 0) {
                        if (bb.value != 0 || bb.rate != 0) {
                            bonus.Add(bb);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds data and a fresh bullet seed from the unit's weapon config.
        /// </summary>
        public void Init(UnitData.Weapon o) {
            data = new WeaponData(o);
            bulletSeed = new Bullet();
            bulletSeed.Init(this);
        }

        public Weapon clone() {
            return new Weapon() {
                data = data,
                bulletSeed = bulletSeed
            };
        }
    }
}
