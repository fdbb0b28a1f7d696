/*
 * Runs a timed area skill that gives every enemy unit within range, and each of its sub units, one
 * shared Armor buff, then removes it after a set span. Logic is called once per tick and walks
 * through the states Init, Explode and Last. It returns true on the call that takes the buff off
 * again. The targets list records who received the buff so that the same units lose it at the end.
 */
using System.Collections.Generic;

namespace Scene.War.Core.Skill {
    public class SkillEffect30107 : SkillEffect {
        public State curState, nextState;
        public int timer;

        public float radius, rate;
        public int last;
        public int startTime;

        public BattleField battleField;
        private List<Unit> targets = new List<Unit>();
        private Buff buff;

        public SkillEffect30107(Skill skill) : base(skill) {
            battleField = skill.battleField;
            startTime = skill.rawData.StartTime;
            radius = skill.lvData.Radius;
            rate = skill.lvData.Rate;
            // last is Last times 30 and is compared with timer counted from entry into Last, so
            // Last 4 gives 120 calls.
            last = skill.lvData.Last * 30;
            // One Buff object is shared by all targets, so the later Remove on each unit's list
            // takes out this exact instance.
            buff = new Buff(Buff.Type.Armor, Buff.BaseType.Skill, 0, Unit.TypeMask.All, 0, Unit.TypeMask.None, rate, 0f);

            nextState = State.Init;
        }

        public enum State {
            None, Init, Explode, Last
        }

        public override bool Logic() {
            timer++;

            // The loop lets several transitions happen in one call: with startTime 0 and Last 0,
            // the first call enters Init, Explode and Last and returns true.
            do {
                if (nextState != State.None) {
                    // Entering a state resets timer, so startTime and last count the calls made
                    // after that state began.
                    timer = 0;
                    curState = nextState;
                    nextState = State.None;

                    switch (curState) {
                        case State.Explode:
                            // The enemy army is the defender when the caster's army attacks, and
                            // the attacker otherwise.
                            Army enemyArmy = skill.skillManager.army.isAttacker ? battleField.defender : battleField.attacker;
                            foreach (var u in enemyArmy.units) {
                                if ((x - u.x) * (x - u.x) + (y - u.y) * (y - u.y) <= (u.r + radius) * (u.r + radius)) {
                                    u.skillBuffs.Add(buff);
                                    targets.Add(u);

                                    foreach (var su in u.subUnits) {
                                        su.skillBuffs.Add(buff);
                                        targets.Add(su);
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
                            }
                            targets.Clear();
                            return true;
                        }
                        break;
                }
            } while (nextState != State.None);

            return false;
        }
    }
}
