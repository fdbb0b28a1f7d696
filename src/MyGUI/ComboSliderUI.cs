/*
 * Draws an integer slider flanked by decrement and increment buttons inside a given rect. The
 * constructor loads the four textures from Resources and builds their styles once. OnGUI applies
 * button steps first and then lets the slider override the value.
 */
using UnityEngine;

namespace MyGUI
{
    public class ComboSliderUI
    {
        private GUIStyle leftStyle;
        private GUIStyle rightStyle;
        private GUIStyle sliderStyle;
        private GUIStyle thumbStyle;

        public ComboSliderUI()
        {
            leftStyle = new GUIStyle();
            leftStyle.normal.background = (Texture2D)Resources.Load("gui/slider/left", typeof(Texture2D));
            leftStyle.border = new RectOffset(2, 2, 2, 2);
            leftStyle.overflow = GUI2X.GetRectOffset(new RectOffset(-4, -4, -4, -4));

            rightStyle = new GUIStyle();
            rightStyle.normal.background = (Texture2D)Resources.Load("gui/slider/right", typeof(Texture2D));
            rightStyle.border = new RectOffset(2, 2, 2, 2);
            rightStyle.overflow = GUI2X.GetRectOffset(new RectOffset(-4, -4, -4, -4));

            sliderStyle = new GUIStyle();
            sliderStyle.normal.background = (Texture2D)Resources.Load("gui/slider/bg", typeof(Texture2D));
            sliderStyle.overflow = GUI2X.GetRectOffset(new RectOffset(0, 0, -6, -6));
            sliderStyle.border = new RectOffset(2, 2, 2, 2);

            thumbStyle = new GUIStyle();
            thumbStyle.normal.background = (Texture2D)Resources.Load("gui/slider/thumb", typeof(Texture2D));
            thumbStyle.border = new RectOffset(3, 3, 3, 3);
            thumbStyle.padding = GUI2X.GetRectOffset(new RectOffset(6, 6, 0, 0));
            thumbStyle.overflow = GUI2X.GetRectOffset(new RectOffset(-1, -1, -4, -4));
        }

        /// <summary>
        /// Buttons move by interval only if the result stays within range. For example, with min 0,
        /// max 10, interval 3 and value 9, the right button does nothing because 9 exceeds 7.
        /// </summary>
        public int OnGUI(Rect rect, int value, int min, int max, int interval)
        {
            GUI2X.BeginGroup(rect);
            Rect r = new Rect(0, 0, rect.width, rect.height);
            // Both buttons are square, with sides equal to the rect height, at the left and right
            // edges.
            r.width = r.height;
            if (SoundButton.OnGUI(r, string.Empty, leftStyle))
            {
                if (value >= min + interval)
                {
                    value -= interval;
                }
            }
            r.x = rect.width - r.width;
            if (SoundButton.OnGUI(r, string.Empty, rightStyle))
            {
                if (value <= max - interval)
                {
                    value += interval;
                }
            }

            r.height = 18;
            // The 18-high track fills the width between the two buttons, less 20, and is centred
            // in both axes.
            r.width = rect.width - rect.height * 2 - 20;
            r.x = (rect.width - r.width) / 2;
            r.y = (rect.height - r.height) / 2;
            // A zero-width range draws only the empty track and pins the value to min.
            if (min == max)
            {
                value = min;
                GUI2X.Box(r, string.Empty, sliderStyle);
            }
            else
                value = (int)GUI2X.HorizontalSlider(r, value, min, max, sliderStyle, thumbStyle);
            GUI2X.EndGroup();
            return value;
        }

        public int OnGUI(Rect rect, int value, int min, int max)
        {
            // Uses a step of 1 for the buttons.
            return OnGUI(rect, value, min, max, 1);
        }
    }
}
