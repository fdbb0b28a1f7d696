/*
 * Loads tech icons by numeric id; with no fallback, a missing id draws only the background.
 */
using UnityEngine;

namespace MyGUI
{
    public class TechIcon: IconBase
    {
        public TechIcon()
        {
        }

        protected override Texture GetNew(int id)
        {
            return Resources.Load("icon/tech/" + id) as Texture;
        }
    }
}
