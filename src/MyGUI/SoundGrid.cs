/*
 * Wraps a GUI2X selection grid, playing the button sound once whenever the returned selection
 * differs from the one passed in.
 */
using UnityEngine;

namespace MyGUI
{
    public static class SoundGrid
    {
        public static int OnGUI(Rect position, int selected, string[] texts, int xCount, GUIStyle style)
        {
            int tmp = GUI2X.SelectionGrid(position, selected, texts, xCount, style);
            if (tmp != selected)
            {
                Game.sfxSource.PlayOneShot(Sound.Button);
            }
            return tmp;
        }
    }
}
