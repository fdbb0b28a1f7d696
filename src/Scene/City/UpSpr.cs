/*
 * Upgrade indicator sprite for a building ID, cloned from the upgrading seed; it holds the
 * building status and sorts by Y.
 */
using System.Collections.Generic;
using UnityEngine;
using Data.Classes;
namespace Scene.City
{
    /// <summary>
    /// 建筑升级
    /// </summary>
    public class UpSpr : Sprite2D, System.IComparable<UpSpr>
    {
        public int ID;
        public BuildData.BuildStatus status;
        public UpSpr(int id, BuildData.BuildStatus status, Dictionary<string, Sprite2D> spriteSeeds)
        {
            Update(id, status);
            Sprite2D seed = spriteSeeds["s_upgrading"];
            CloneForm(seed);
            Alpha = 1.0f;
        }
        public void Update(int id, BuildData.BuildStatus status)
        {
            ID = id;
            this.status = status;
        }
        public void Logic()
        {
            // Frames advance only while the status is Uping, so any other status holds the current
            // frame.
            if (status == BuildData.BuildStatus.Uping)
            {
                NextFrameLoop();
            }
        }
        public int CompareTo(UpSpr other)
        {
            if (other == null) return 0;
            return (int)(Y - other.Y);
        }
    }
}
