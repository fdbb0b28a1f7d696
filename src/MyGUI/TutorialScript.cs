/*
 * Describes one step of a scripted tutorial: a step kind plus either a screen rect (click and
 * button steps) or an index into the tutorial text table (text steps). The constructor is private,
 * so instances come only from the static Create factories. Each factory sets the kind and, where
 * needed, converts a rect from a 480 by 320 layout space to the current screen. The Anchor passed
 * in decides which screen edge or centre the rect stays attached to. Callers read the step back
 * through the type, rect and desc properties.
 */
using UnityEngine;
using Data;

namespace MyGUI
{
    public class TutorialScript
    {
        /// <summary>
        /// Only Click, GUIClick, CityClick and button steps get a rect from their factories, and
        /// only desc steps get a text index.
        /// </summary>
        public enum ScriptType
        {
            desc,
            Click,
            GUIClick,
            button,
            end,
            toNormal,
            waitTaskFinsh,
            custom, 
            waitWarEnd,
            waitHeroShopBoxComplete,
            waitHeroShopUIComplete,
            waitMonsterMapUIMsgShow,
            waitMonsterMapUIMapShow,
            CityClick
        }

        /// <summary>
        /// Transform treats LT, LB and LVC as left-attached, RT, RB and RVC as right-attached, and
        /// HCT, HCB and HVC as horizontally centred. For y, the T members keep the top, the B
        /// members keep the bottom and the VC members stay centred.
        /// </summary>
        public enum Anchor
        {
            LT,
            LB,

            RT,
            RB,

            LVC,
            RVC,

            HCT,
            HCB,
            HVC
        }

        private ScriptType _type;

        private Rect _rect;

        /// <summary>
        /// Index into EnvTutorials, set only by CreateDesc and read by desc.
        /// </summary>
        private int _desc;

        private TutorialScript()
        {
        }

        public ScriptType type { get { return _type; } }

        public Rect rect { get { return _rect; } }

        /// <summary>
        /// Looks the text up on every read, so it reflects the tutorial table at the time of
        /// access.
        /// </summary>
        public string desc { get { return Data.GameData.gameData.envData.EnvTutorials[_desc].Desc; } }

        /// <summary>
        /// Scaled conversion: x and y are each moved from the 480 by 320 layout to the screen
        /// around their anchor, and width and height are multiplied by s. For a right anchor on a
        /// 960 wide screen with s = 2, x = 400 becomes (400 - 480) * 2 + 960 = 800.
        /// </summary>
        public Rect Transform(Rect r, Anchor a, float s)
        {
            if (s == 1) return Transform(r, a);

            switch (a)
            {
                case Anchor.LT:
                case Anchor.LB:
                case Anchor.LVC:
                    r.x = r.x * s;
                    break;

                case Anchor.HCT:
                case Anchor.HCB:
                case Anchor.HVC:
                    // Offset from the centre is scaled: with s = 2 and a 960 wide screen, x
                    // = 250 becomes (250 - 240) * 2 + 480 = 500.
                    r.x = (r.x - 240f) * s + Game.screenWidth / 2f;
                    break;

                case Anchor.RT:
                case Anchor.RB:
                case Anchor.RVC:
                    r.x = (r.x - 480f) * s + Game.screenWidth;
                    break;
            }

            switch (a)
            {
                case Anchor.LT:
                case Anchor.RT:
                case Anchor.HCT:
                    r.y = r.y * s;
                    break;

                case Anchor.LVC:
                case Anchor.RVC:
                case Anchor.HVC:
                    // Vertical centring scales the offset from half of 320 and adds half the
                    // screen height.
                    r.y = (r.y - 160f) * s + Game.screenHeight / 2f;
                    break;

                case Anchor.LB:
                case Anchor.RB:
                case Anchor.HCB:
                    // Bottom anchors keep a scaled distance to the bottom edge: y = 300 on a 640
                    // high screen with s = 2 gives (300 - 320) * 2 + 640 = 600.
                    r.y = (r.y - 320f) * s + Game.screenHeight;
                    break;
            }

            r.width *= s;
            r.height *= s;

            return r;
        }

        /// <summary>
        /// Unscaled conversion shifts only x: by all of the extra width for right anchors, or half
        /// of it for centred ones. y, width and height come back as given. On a 960 wide screen, a
        /// right-anchored x of 400 becomes 880.
        /// </summary>
        public Rect Transform(Rect r, Anchor a)
        {
            switch (a)
            {
                case Anchor.RT:
                case Anchor.RB:
                case Anchor.RVC:
                    r.x += Game.screenWidth - 480;
                    break;

                case Anchor.HCT:
                case Anchor.HCB:
                case Anchor.HVC:
                    r.x += (Game.screenWidth - 480) / 2f;
                    break;
            }

            return r;
        }

        public static TutorialScript CreateToNormal()
        {
            return new TutorialScript() { _type = ScriptType.toNormal };
        }

        public static TutorialScript CreateDesc(int desc)
        {
            TutorialScript script = new TutorialScript();
            script._type = ScriptType.desc;
            script._desc = desc;
            return script;
        }

        public static TutorialScript CreateClick(Rect rect, Anchor a)
        {
            TutorialScript script = new TutorialScript();
            script._type = ScriptType.Click;
            script._rect = script.Transform(rect, a);
            return script;
        }  
        public static TutorialScript CreateGUIClick(Rect rect, Anchor a)
        {
            TutorialScript script = new TutorialScript();
            script._type = ScriptType.GUIClick;
            script._rect = script.Transform(rect, a);
            return script;
        }
        /// <summary>
        /// Unlike the other click factories, this one scales the rect by the city scene's scale as
        /// it is when the step is created.
        /// </summary>
        public static TutorialScript CreateCityClick(Rect rect, Anchor a)
        {
            TutorialScript script = new TutorialScript();
            script._type = ScriptType.CityClick;
            script._rect = script.Transform(rect, a, Scene.City.CityScene.scale);
            return script;
        }

        public static TutorialScript CreateBtn(Rect rect, Anchor a)
        {
            TutorialScript script = new TutorialScript();
            script._type = ScriptType.button;
            script._rect = script.Transform(rect, a);
            return script;
        }

        public static TutorialScript CreateEnd()
        {
            return new TutorialScript() { _type = ScriptType.end };
        }

        public static TutorialScript CreateWaitTaskFinsh()
        {
            return new TutorialScript() { _type = ScriptType.waitTaskFinsh };
        }

        public static TutorialScript CreateCustom()
        {
            return new TutorialScript() { _type = ScriptType.custom };
        }

        public static TutorialScript CreateWaitWarEnd()
        {
            return new TutorialScript() { _type = ScriptType.waitWarEnd };
        }

        public static TutorialScript CreateWaitHeroShopBoxComplete()
        {
            return new TutorialScript() { _type = ScriptType.waitHeroShopBoxComplete };
        }

        public static TutorialScript CreateWaitHeroShopUIComplete()
        {
            return new TutorialScript() { _type = ScriptType.waitHeroShopUIComplete };
        }

        public static TutorialScript CreateWaitMonsterMapUIMsgShow()
        {
            return new TutorialScript() { _type = ScriptType.waitMonsterMapUIMsgShow };
        }

        public static TutorialScript CreateWaitMonsterMapUIMapShow()
        {
            return new TutorialScript() { _type = ScriptType.waitMonsterMapUIMapShow };
        }
    }
}
