/*
 * Runs a timed area skill that applies one shared Speed buff to enemy units within range and to
 * their sub units, and recomputes their velocity when the buff is applied and again when it
 * expires. Logic steps through Init, Explode and Last once per call, chaining transitions in a
 * loop, and returns true on the call that removes the buff. CalSpeedRate turns each unit's whole
 * buff list into a speed factor, so overlapping speed skills combine instead of overwriting each
 * other.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Scene.War.Core.Skill {
    public class SkillEffect30108 : SkillEffect {
        public State curState, nextState;
        public int timer;

        public float radius, rate;
        public int last;
        public int startTime;

        public BattleField battleField;
        private List<Unit> targets = new List<Unit>();
        private Buff buff;

        public SkillEffect30108(Skill skill) : base(skill) {
            battleField = skill.battleField;
            startTime = skill.rawData.StartTime;
            radius = skill.lvData.Radius;
            rate = skill.lvData.Rate;
            last = skill.lvData.Last * 30;
            buff = new Buff(Buff.Type.Speed, Buff.BaseType.Skill, 0, Unit.TypeMask.All, 0, Unit.TypeMask.None, rate, 0f);

            nextState = State.Init;
        }

        public enum State {
            None, Init, Explode, Last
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
                            Army enemyArmy = skill.skillManager.army.isAttacker ? battleField.defender : battleField.attacker;
                            foreach (var u in enemyArmy.units) {
                                // A unit is hit when its body circle overlaps the effect circle,
                                // meaning the squared centre distance is at most (u.r + radius)
                                // squared; for example u.r 10, radius 50 and a distance of 60 is a
                                // hit.
                                if ((x - u.x) * (x - u.x) + (y - u.y) * (y - u.y) <= (u.r + radius) * (u.r + radius)) {
                                    u.skillBuffs.Add(buff);
                                    targets.Add(u);

                                    u.speedRate = CalSpeedRate(u);
                                    // The velocity is rebuilt from the raw speed in the last
                                    // heading, scaled by the new speedRate.
                                    u.speedX = u.speed * u.speedRate * Mathf.Cos(u.lastDirect);
                                    u.speedY = u.speed * u.speedRate * Mathf.Sin(u.lastDirect);

                                    foreach (var su in u.subUnits) {
                                        su.skillBuffs.Add(buff);
                                        targets.Add(su);
                                        // Sub units take the parent's factor, while their own
                                        // speedX and speedY are left as they are.
                                        su.speedRate = u.speedRate;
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
                            foreach (var u in targets) {
                                u.skillBuffs.Remove(buff);
                                // The factor is recomputed after the removal, so any other Speed
                                // buff still on the unit keeps its effect; sub units, being in
                                // targets, are recalculated here from their own lists.
                                u.speedRate = CalSpeedRate(u);
                                u.speedX = u.speed * u.speedRate * Mathf.Cos(u.lastDirect);
                                u.speedY = u.speed * u.speedRate * Mathf.Sin(u.lastDirect);
                            }
                            targets.Clear();
                            return true;
                        }
                        break;
                }
            } while (nextState != State.None);

            return false;
        }

        /// <summary>
        /// Starts from 1 and adds each Speed buff's rate: rates of -0.3 and -0.2 give 0.5, and with
        /// no Speed buffs the factor is 1.
        /// </summary>
        private float CalSpeedRate(Unit u) {
            float rate = 1;

            foreach (var b in u.skillBuffs) {
                if (b.type == Buff.Type.Speed) {
                    rate += b.rate;
                }
            }

            return rate;
        }
    }
}
