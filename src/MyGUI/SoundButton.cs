/*
 * Wraps a GUI2X button so a click plays the shared button sound once and the click result is still
 * returned.
 */
using UnityEngine;

namespace MyGUI
{
    public static class SoundButton
    {
        public static bool OnGUI(Rect position, string text, GUIStyle style)
        {
            bool pre = GUI2X.Button(position, text, style);
            if (pre)
            {
                Game.sfxSource.PlayOneShot(Sound.Button);
            }
            return pre;
        }
    }
}
