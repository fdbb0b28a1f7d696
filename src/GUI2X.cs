/*
 * Mirrors a set of UnityEngine.GUI calls so callers can lay out in one base size and get doubled
 * geometry on taller screens. A single static flag, is2X, is chosen once from Screen.height and
 * decides for every call whether the rect goes to GUI as given or after Scale with (2, 2). The
 * measuring helpers go the other way, halving sizes and points back into base units. Load and
 * GetRectOffset pick doubled assets and offsets under the same flag.
 */
using UnityEngine;

/// <summary>
/// 提供2倍界面显示支持
/// </summary>
public static class GUI2X
{
    /// <summary>
    /// 当前是否处于2倍显示尺寸段
    /// </summary>
    public static bool is2X = Screen.height >= 480;

    /// <summary>
    /// The factor each wrapper hands to Scale while is2X is true; is2X itself is read once from
    /// Screen.height when the class initializes, so a later resize does not switch modes.
    /// </summary>
    static Vector2 scale2 = new Vector2(2, 2);

    public static bool Button(Rect position, string text, GUIStyle style)
    {
        // Every wrapper follows this pattern, and the caller's rect is used unchanged when is2X is
        // false.
        return GUI.Button(is2X ? position.Scale(scale2) : position, text, style);
    }

    public static bool RepeatButton(Rect position, string text, GUIStyle style)
    {
        return GUI.RepeatButton(is2X ? position.Scale(scale2) : position, text, style);
    }

    public static void Label(Rect position, string text, GUIStyle style)
    {
        GUI.Label(is2X ? position.Scale(scale2) : position, text, style);
    }

    public static void Label(Rect position, GUIContent content, GUIStyle style)
    {
        GUI.Label(is2X ? position.Scale(scale2) : position, content, style);
    }

    public static bool Toggle(Rect position, bool value, string text, GUIStyle style)
    {
        return GUI.Toggle(is2X ? position.Scale(scale2) : position, value, text, style);
    }

    public static string TextField(Rect position, string text, GUIStyle style)
    {
        return GUI.TextField(is2X ? position.Scale(scale2) : position, text, style);
    }

    public static string TextField(Rect position, string text, int maxLength, GUIStyle style)
    {
        return GUI.TextField(is2X ? position.Scale(scale2) : position, text, maxLength, style);
    }

    public static string PasswordField(Rect position, string password, char maskChar, GUIStyle style)
    {
        return GUI.PasswordField(is2X ? position.Scale(scale2) : position, password, maskChar, style);
    }

    public static string PasswordField(Rect position, string password, char maskChar, int maxLength, GUIStyle style)
    {
        return GUI.PasswordField(is2X ? position.Scale(scale2) : position, password, maskChar, maxLength, style);
    }

    public static string TextArea(Rect position, string text, GUIStyle style)
    {
        return GUI.TextArea(is2X ? position.Scale(scale2) : position, text, style);
    }

    public static string TextArea(Rect position, string text, int maxLength, GUIStyle style)
    {
        return GUI.TextArea(is2X ? position.Scale(scale2) : position, text, maxLength, style);
    }

    public static int SelectionGrid(Rect position, int selected, string[] texts, int xCount, GUIStyle style)
    {
        return GUI.SelectionGrid(is2X ? position.Scale(scale2) : position, selected, texts, xCount, style);
    }

    public static void Box(Rect position, string text, GUIStyle style)
    {
        GUI.Box(is2X ? position.Scale(scale2) : position, text, style);
    }

    public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue, GUIStyle slider, GUIStyle thumb)
    {
        return GUI.HorizontalSlider(is2X ? position.Scale(scale2) : position, value, leftValue, rightValue, slider, thumb);
    }

    public static void BeginGroup(Rect position)
    {
        // Group rects are doubled like any other; each group opened here pairs with EndGroup
        // below, which takes no rect.
        GUI.BeginGroup(is2X ? position.Scale(scale2) : position);
    }

    public static void BeginGroup(Rect position, Texture image)
    {
        GUI.BeginGroup(is2X ? position.Scale(scale2) : position, image);
    }

    public static void BeginGroup(Rect position, GUIStyle style)
    {
        GUI.BeginGroup(is2X ? position.Scale(scale2) : position, style);
    }

    public static void EndGroup()
    {
        GUI.EndGroup();
    }

    public static void DrawTexture(Rect position, Texture image)
    {
        GUI.DrawTexture(is2X ? position.Scale(scale2) : position, image);
    }

    public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode)
    {
        GUI.DrawTexture(is2X ? position.Scale(scale2) : position, image, scaleMode);
    }

    public static Vector2 CalcSize2X(this GUIStyle style, GUIContent content)
    {
        // Halves the measured size so the result is in the base units callers pass to the
        // wrappers.
        return is2X ? style.CalcSize(content) / 2 : style.CalcSize(content);
    }

    public static float CalcHeight2X(this GUIStyle style, GUIContent content, float width)
    {
        // Measures at doubled width to match the doubled rect the text will be drawn in, then
        // halves the height. Example: width 100 is measured at 200, and a measured 40 comes back
        // as 20.
        return is2X ? style.CalcHeight(content, width * 2) / 2 : style.CalcHeight(content, width);
    }

    public static Vector2 ScreenToGUIPoint(Vector2 screenPoint)
    {
        // Halves the GUI point so it lines up with base-unit rects.
        return is2X ? GUIUtility.ScreenToGUIPoint(screenPoint) / 2 : GUIUtility.ScreenToGUIPoint(screenPoint);
    }

    public static Texture2D Load(string path)
    {
        Texture2D texture = null;
        if (is2X)
        {
            // Tries the path with an @2x suffix first; if that yields null, the plain path below
            // is loaded instead. Outside 2X mode only the plain path is tried.
            texture = (Texture2D)Resources.Load(path + "@2x", typeof(Texture2D));
            if (texture != null)
            {
                return texture;
            }
        }
        return (Texture2D)Resources.Load(path, typeof(Texture2D));
    }

    public static RectOffset GetRectOffset(RectOffset offset)
    {
        // Returns a new doubled offset in 2X mode and the same instance otherwise. Example: (4, 4,
        // 4, 4) becomes (8, 8, 8, 8).
        return is2X ? new RectOffset(offset.left * 2, offset.right * 2, offset.top * 2, offset.bottom * 2) : offset;
    }
}
