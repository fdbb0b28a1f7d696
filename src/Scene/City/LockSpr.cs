/*
 * Lock marker sprite cloned from the seed for its class number; it holds its IDCountData and sorts
 * by Y.
 */
using System.Collections.Generic;
using UnityEngine;
using Data.Classes;
namespace Scene.City
{
    public class LockSpr : Sprite2D, System.IComparable<LockSpr>
    {
        public IDCountData data;

        public LockSpr(IDCountData data, int clazz, Dictionary<string, Sprite2D> spriteSeeds)
        {
            Update(data);
            Sprite2D seed = spriteSeeds["s_lock" + clazz];
            CloneForm(seed);
            Alpha = 1.0f;
        }
        public void Update(IDCountData data)
        {
            this.data = data;
        }
        public void Logic()
        {
            NextFrameLoop();
        }
        public int CompareTo(LockSpr other)
        {
            if (other == null) return 0;
            // Orders by Y ascending, but the difference is truncated, so sprites less than one
            // unit apart compare as equal, as does a null other.
            return (int)(Y - other.Y);
        }
    }
}
