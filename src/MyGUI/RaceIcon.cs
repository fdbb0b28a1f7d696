/*
 * Supplies race logo textures by id to the shared icon drawing, falling back to logo_0 under the
 * city icon folder.
 */
using UnityEngine;

namespace MyGUI
{
    public class RaceIcon: IconBase
    {
        public RaceIcon()
        {
        }

        protected override Texture GetNew(int id)
        {
            return Resources.Load("icon/race/logo_" + id) as Texture;
        }

        protected override Texture GetDefault()
        {
            return Resources.Load("icon/city/logo_0") as Texture;
        }
    }
}
