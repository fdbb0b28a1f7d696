/*
 * Draws one Core.Bullet as a battlefield sprite, turning its logical position into a screen
 * position on each Logic call. The constructor records the launcher's position plus an offset: the
 * weapon anchor from the launcher's UnitUI for most track types, and a lift for air units. It also
 * records an end offset for the target. Logic then places, rotates or stretches the sprite
 * according to the track type, and when the bullet switches target it restarts from the previous
 * target.
 */
using UnityEngine;

namespace Scene.War
{
    public class BulletUI : BFSprite
    {
        public Core.Bullet bullet;
        Core.Unit lastTarget;
        Vector2 start;
        Vector2 startOffset;
        Vector2 endOffset;
        /// <summary>
        /// Depth sorting follows the bullet's logical y.
        /// </summary>
        public override float SortY
        {
            get
            {
                return bullet.y;
            }
        }
        /// <summary>
        /// The anchor offset comes from cdGroups[1] at the bullet's anchorIndex, with x negated
        /// when the launcher is mirrored. Fly and Step bullets, and launchers without a UnitUI,
        /// start at the launcher itself. An air unit adds -50 in y at either end; a ground target
        /// gets -10.
        /// </summary>
        public BulletUI(BattleFieldScene bfs, Core.Bullet bullet)
        {
            this.bullet = bullet;
            this.priority = 1;

            lastTarget = bullet.target;
            UnitUI unitUI;
            if (bullet.trackType != Core.Weapon.TrackType.Fly && bullet.trackType != Core.Weapon.TrackType.Step && bfs.unitDic.TryGetValue(bullet.launcher, out unitUI))
            {
                Rect offset = unitUI.cdGroups[1][bullet.anchorIndex];
                startOffset.x = unitUI.mirrored ? -offset.x : offset.x;
                startOffset.y = offset.y;
            }

            this.start.x = bullet.launcher.x;
            this.start.y = bullet.launcher.y;
            if (bullet.launcher.IsAir)
            {
                startOffset.y += -50;
            }
            endOffset.y = bullet.target.IsAir ? -50 : -10;
        }

        public void Logic()
        {
            if (bullet.timer > 0)//防止被鞭尸，保留2帧显示
            {
                NextFrameLoop();
            }

            // On a target switch, the bullet carries on from the previous target's position with
            // no anchor offset.
            if (lastTarget != bullet.target)//目标发生变化，子弹位置也跳到那执行位置
            {
                this.start.x = lastTarget.x;
                this.start.y = lastTarget.y;
                startOffset.x = 0;
                startOffset.y = lastTarget.IsAir ? -50 : 0;
                endOffset.y = bullet.target.IsAir ? -50 : -10;
                lastTarget = bullet.target;
            }

            Vector2 start = this.start + startOffset;
            Vector2 target = new Vector2(bullet.target.x, bullet.target.y) + endOffset;
            switch (bullet.trackType)
            {
                case Core.Weapon.TrackType.Fly:
                case Core.Weapon.TrackType.Chain:
                    // When the target stands exactly at start, the rate below would divide by
                    // zero, so the sprite is placed on the target.
                    if (bullet.target.x == this.start.x && bullet.target.y == this.start.y)//飞到脚上
                    {
                        this.X = target.x;
                        this.Y = target.y;
                    }
                    else
                    {
                        // rate is how far the bullet has moved from start toward its target along
                        // x, or along y when x does not change, applied to the offset screen path.
                        // With start.x 100, target.x 200 and bullet.x 150, rate is 0.5, the
                        // midpoint.
                        float rate = 0f;
                        if (bullet.target.x != this.start.x)
                        {
                            rate = (bullet.x - this.start.x) / (bullet.target.x - this.start.x);
                        }
                        else
                        {
                            rate = (bullet.y - this.start.y) / (bullet.target.y - this.start.y);
                        }
                        this.X = rate * (target.x - start.x) + start.x;
                        this.Y = rate * (target.y - start.y) + start.y;
                    }

                    rotation = Mathf.Atan2(target.y - Y, target.x - X);
                    break;
                case Core.Weapon.TrackType.Hold:
                    {
                        // Hold is a beam from start to target: the sprite is stretched along x by
                        // distance / 16, so 80 pixels gives scale 5, and rotated to face the
                        // target.
                        float distant = (target - start).magnitude;
                        scale.x = distant / 16f;
                        rotation = Mathf.Atan2(target.y - start.y, target.x - start.x);

                        pos = start;
                    }
                    break;
                case Core.Weapon.TrackType.Hold_fly:
                    // Hold_fly adds the bullet's logical movement since start to the offset start,
                    // and faces along that movement.
                    X = start.x + bullet.x - this.start.x;
                    Y = start.y + bullet.y - this.start.y;
                    rotation = Mathf.Atan2(bullet.y - this.start.y, bullet.x - this.start.x);
                    break;
                case Core.Weapon.TrackType.Immediately:
                    // Immediately sits on the target; Step uses the bullet's logical position with
                    // no offsets.
                    pos = target;
                    break;
                case Core.Weapon.TrackType.Step:
                    pos = new Vector2(bullet.x, bullet.y);
                    break;
            }
        }
    }
}
