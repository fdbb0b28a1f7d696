/*
 * Wraps a GUI2X toggle and plays the button sound only when it turns from off to on, not when it
 * is switched off.
 */
using UnityEngine;

namespace MyGUI
{
    public static class SoundToggle
    {
        public static bool OnGUI(Rect position, bool value, string text, GUIStyle style)
        {
            bool pre = value;
            value = GUI2X.Toggle(position, value, text, style);
            if (!pre && value)
            {
                Game.sfxSource.PlayOneShot(Sound.Button);
            }
            return value;
        }
    }
}
