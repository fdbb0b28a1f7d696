using System.Collections.Generic;
using UnityEngine;
using Data.Classes;
namespace Scene.City
{
    /// <summary>
    /// A building on the city map, drawn from the stage's "b_" + BuildRes seed; a building still
    /// under construction or waiting to be built is drawn half transparent. The level badge and
    /// the upgrade, lock and number markers are drawn by CityScene and the sprites beside this one.
    /// </summary>
    public class BuildingSpr : Sprite2D
    {
        public BuildData data;

        public BuildingSpr(BuildData data, Dictionary<string, Sprite2D> spriteSeeds, int clazz)
        {
            Update(data, spriteSeeds, clazz);
        }

        /// <summary>
        /// The seed is only taken again when the building type changed, so the animation carries
        /// over a refresh. Each race's city has its own buildings, so clazz is not needed to pick
        /// the seed.
        /// </summary>
        public void Update(BuildData data, Dictionary<string, Sprite2D> spriteSeeds, int clazz)
        {
            this.data = data;
            string seedName = "b_" + data.BuildRes;
            if (name != seedName)
            {
                CloneForm(spriteSeeds[seedName]);
            }
            Alpha = data.Status == BuildData.BuildStatus.Building || data.Status == BuildData.BuildStatus.BuildWait ? 0.5f : 1.0f;
        }

        public void Logic()
        {
            if (curAnim != null)
            {
                NextFrameLoop();
            }
        }
    }
}
