/*
 * Sprite that plays a skill effect's animation at the position the effect had when the sprite was
 * created, sorted by the effect's current y.
 */
using UnityEngine;

namespace Scene.War {
    public class EffectUI : BFSprite {
        public Core.Skill.SkillEffect effect;

        public int timer;

        public EffectUI(Core.Skill.SkillEffect effect, bool mirrored) {
            this.effect = effect;
            this.mirrored = mirrored;
            X = effect.x;
            Y = effect.y;
        }

        public override float SortY {
            get {
                return effect.y;
            }
        }

        /// <summary>
        /// The first call only counts and returns false; later calls return the result of
        /// NextFrame.
        /// </summary>
        public bool Logic() {
            if (timer > 0) {
                return NextFrame();
            }

            timer++;

            return false;
        }
    }
}
