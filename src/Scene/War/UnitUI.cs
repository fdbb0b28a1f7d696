/*
 * Draws a unit's sprite each frame. Logic advances the animation, picks the facing, and copies the
 * position and a stealth alpha. Render draws the sprite plus one icon for each kind of buff shown.
 */
using Scene.War.Core;
using UnityEngine;

namespace Scene.War {
    public class UnitUI : BFSprite {
        public Unit unit;
        public int direct;

        public BattleFieldScene scene;

        private float lastX, lastY;

        public UnitUI(BattleFieldScene bfs, Unit unit) {
            scene = bfs;
            this.unit = unit;
            priority = 0;

            lastX = unit.x;
            lastY = unit.y;
        }

        public override float SortY { get { return unit.y; } }

        /// <summary>
        /// Facing is 0 or 2. A unit that moved faces by the sign of speedX, a still unit with a
        /// target faces that target, and otherwise attackers face 0 and defenders 2. A unit that
        /// moved while its velocity is zero keeps its current facing.
        /// </summary>
        private void ChangeDirect() {
            int d = unit.army.isAttacker ? 0 : 2;
            if (lastX != unit.x || lastY != unit.y) {
                lastX = unit.x;
                lastY = unit.y;

                if (unit.speedX == 0 && unit.speedY == 0) {
                    return;
                }

                if (unit.speedX >= 0) {
                    d = 0;
                } else {
                    d = 2;
                }
            } else {
                if (unit.target != null) {
                    if (unit.target.x >= unit.x) {
                        d = 0;
                    } else {
                        d = 2;
                    }
                }
            }

            if (d != direct) {
                direct = d;
                mirrored = direct == 2;
            }
        }

        public void Logic() {
            // The animation advances only while the unit's state timer is above 0.
            if (unit.timer > 0) {
                NextFrameLoop();
            }
            ChangeDirect();

            X = unit.x;
            // Air units are drawn 50 units higher than their position.
            Y = unit.y + (unit.IsAir ? -50 : 0);

            Alpha = unit.Stealth ? 0.5f : 1;
        }

        public override void Render(Matrix4x4 m) {
            if (!visible) {
                return;
            }

            base.Render(m);

            // A set is used, so several buffs of the same kind show one icon; only attack up,
            // armor up, armor down and speed down have icons.
            System.Collections.Generic.HashSet<Sprite2D> icons = new System.Collections.Generic.HashSet<Sprite2D>();
            foreach (var b in unit.skillBuffs) {
                if (b.type == Buff.Type.Attack) {
                    if (b.rate > 0) {
                        icons.Add(scene.buffIcon_atkUp);
                    }
                }
                else if (b.type == Buff.Type.Armor) {
                    if (b.rate > 0) {
                        icons.Add(scene.buffIcon_defUp);
                    }
                    else if (b.rate < 0) {
                        icons.Add(scene.buffIcon_defDown);
                    }
                }
                else if (b.type == Buff.Type.Speed) {
                    if (b.rate < 0) {
                        icons.Add(scene.buffIcon_spdDown);
                    }
                }
            }

            // Icons are placed 10 apart starting at -(n-1)*10 from the sprite, so three icons land
            // at -20, -10 and 0.
            float x = -(icons.Count - 1) * 10;
            foreach (var icon in icons) {
                icon.X = X + x;
                icon.Y = Y - 10;
                icon.Render(m);

                x += 10;
            }
        }
    }
}
