/*
 * Provides shared fonts, GUIStyles and colors that are built lazily on first access and then
 * cached in static fields. Fonts are loaded from Resources at a size picked by GUI2X.is2X. The
 * button and text styles take midFont, so the first access of any of them also loads that font.
 * Textures come from Resources, and lineStyle goes through GUI2X.Load to prefer an @2x asset.
 * Margins and the line border are scaled through GUI2X.GetRectOffset, while the other borders keep
 * fixed values.
 */
using UnityEngine;


public static class GUIStyles
{
    // variables

    private static Font _smallFont;
    private static Font _midFont;
    private static Font _largeFont;

    private static GUIStyle _button;
    private static GUIStyle _button2;

    private static GUIStyle _bannerStyle;
    private static GUIStyle _frameStyle;
    private static GUIStyle _lineStyle;
    private static GUIStyle _blankStyle;

    private static GUIStyle _textFieldWhite;
    private static GUIStyle _textFieldRed;
    private static GUIStyle _textFieldBlack;


    #region 这个游戏哪玩意乱七八糟的

    /// <summary>
    /// ColorNormal is read when button is first built, so changing it afterwards does not recolor
    /// the cached button.
    /// </summary>
    public static Color ColorNormal = Color.white;
    public static Color ColorSp = new Color(0.94140625f, 0.57421875f, 0.30078125f);
    public static Color ColorDark = new Color(0.7f, 0.7f, 0.7f, 0.7f);

    #endregion

    public static Font smallFont
    {
        get
        {
            // The null check doubles as the cache test: if Resources.Load finds no font, or the
            // asset is not a Font, the field stays null and every later access tries the load
            // again.
            if (_smallFont == null)
            {
                // Each font has a base path and a 2X path at twice the size number; the choice
                // follows is2X at the first successful load.
                _smallFont = Resources.Load(GUI2X.is2X ? "font/font18" : "font/font9", typeof(Font)) as Font;
                
            }
            return _smallFont;
        }
    }
    public static Font midFont
    {
        get
        {
            if (_midFont == null)
            {
                _midFont = Resources.Load(GUI2X.is2X ? "font/font22" : "font/font11", typeof(Font)) as Font;
            }
            return _midFont;
        }
    }
    public static Font largeFont
    {
        get
        {
            if (_largeFont == null)
            {
                _largeFont = Resources.Load(GUI2X.is2X ? "font/font24" : "font/font12", typeof(Font)) as Font;
                
            }
            return _largeFont;
        }
    }
    public static GUIStyle button
    {
        get
        {
            if (_button == null)
            {
 
                // Built in a local and stored in _button only once fully set up.
                GUIStyle button = new GUIStyle();
                button.normal.background = Resources.Load("gui/button/btn", typeof(Texture2D)) as Texture2D;
                button.normal.textColor = ColorNormal;

                button.active.background = Resources.Load("gui/button/btn_down", typeof(Texture2D)) as Texture2D;
                button.active.textColor = ColorNormal;

                // onNormal reuses the pressed texture, so a button drawn in its on state looks
                // held down.
                button.onNormal.background = button.active.background;
                button.onNormal.textColor = Color.white;

                button.alignment = TextAnchor.MiddleCenter;
                // The border stays unscaled in both modes, while the margin below is doubled by
                // GetRectOffset in 2X mode.
                button.border = new RectOffset(5, 9, 5, 9);
                button.font = midFont;
                button.margin = GUI2X.GetRectOffset(new RectOffset(4, 4, 4, 4));
                button.wordWrap = true;
                _button = button;
            }
            return _button;
        }
    }
    public static GUIStyle button2
    {
        get
        {
            if (_button2 == null)
            {
                // Unlike button, the cache field is assigned before setup, so it is already
                // non-null while the remaining properties are being set.
                _button2 = new GUIStyle();
                _button2.normal.background = Resources.Load("gui/button/payBtn", typeof(Texture2D)) as Texture2D;
                // Both states use the same fixed Color32 text color; there is no onNormal setup,
                // so the on state keeps the GUIStyle defaults.
                _button2.normal.textColor = new Color32(90, 0, 8, 255);

                _button2.active.background = Resources.Load("gui/button/payBtn_down", typeof(Texture2D)) as Texture2D;
                _button2.active.textColor = new Color32(90, 0, 8, 255);

                _button2.alignment = TextAnchor.MiddleCenter;
                _button2.font = midFont;
                _button2.border = new RectOffset(5, 9, 5, 9);
                _button2.margin = GUI2X.GetRectOffset(new RectOffset(4, 4, 4, 4));
            }
            return _button2;
        }
    }

    public static GUIStyle bannerStyle
    {
        get
        {
            if (_bannerStyle == null)
            {
                _bannerStyle = new GUIStyle();
                _bannerStyle.normal.background = Resources.Load("gui/window/banner", typeof(Texture2D)) as Texture2D;
            }
            return _bannerStyle;
        }
    }
    public static GUIStyle frameStyle
    {
        get
        {
            if (_frameStyle == null)
            {
                _frameStyle = new GUIStyle();
                _frameStyle.normal.background = Resources.Load("gui/window/frame", typeof(Texture2D)) as Texture2D;
                // This border keeps fixed values in both modes.
                _frameStyle.border = new RectOffset(20, 4, 4, 4);

            }
            return _frameStyle;
        }
    }
    public static GUIStyle lineStyle
    {
        get
        {
            if (_lineStyle == null)
            {
                _lineStyle = new GUIStyle();
                // The only style here loaded through GUI2X.Load, so it can pick up an @2x texture;
                // its border is doubled to match.
                _lineStyle.normal.background = GUI2X.Load("gui/window/line");
                _lineStyle.border = GUI2X.GetRectOffset(new RectOffset(22, 0, 0, 0));
            }
            return _lineStyle;
        }
    }
    public static GUIStyle blankStyle
    {
        get
        {
            if (_blankStyle == null)
            {
                _blankStyle = new GUIStyle();
                _blankStyle.normal.background = Resources.Load("gui/window/blank", typeof(Texture2D)) as Texture2D;
            }
            return _blankStyle;
        }
    }

    public static GUIStyle textFieldWhite
    {
        get
        {
            if (_textFieldWhite == null)
            {
                _textFieldWhite = new GUIStyle();
                // The three text styles differ only in text color: each is left-aligned,
                // word-wrapped, uses midFont and has no background set.
                _textFieldWhite.normal.textColor = Color.white;
                _textFieldWhite.font = midFont;
                _textFieldWhite.alignment = TextAnchor.MiddleLeft;
                _textFieldWhite.wordWrap = true;
            }
            return _textFieldWhite;
        }
    }
    public static GUIStyle textFieldRed
    {
        get
        {
            if (_textFieldRed == null)
            {
                _textFieldRed = new GUIStyle();
                _textFieldRed.normal.textColor = Color.red;
                _textFieldRed.font = midFont;
                _textFieldRed.alignment = TextAnchor.MiddleLeft;
                _textFieldRed.wordWrap = true;
            }
            return _textFieldRed;
        }
    }
    public static GUIStyle textFieldBlack
    {
        get
        {
            if (_textFieldBlack == null)
            {
                _textFieldBlack = new GUIStyle();
                _textFieldBlack.normal.textColor = Color.black;
                _textFieldBlack.font = midFont;
                _textFieldBlack.alignment = TextAnchor.MiddleLeft;
                _textFieldBlack.wordWrap = true;
            }
            return _textFieldBlack;
        }
    }

}
