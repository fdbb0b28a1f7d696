/*
 * Supplies city icons to the shared icon drawing; textures come from a numbered city resource,
 * falling back to city0.
 */
using UnityEngine;

namespace MyGUI
{
    public class CityIcon: IconBase
    {
        public CityIcon()
        {
        }

        protected override Texture GetNew(int id)
        {
            return Resources.Load("icon/city/city" + id) as Texture;
        }

        protected override Texture GetDefault()
        {
            return Resources.Load("icon/city/city0") as Texture;
        }
    }
}
