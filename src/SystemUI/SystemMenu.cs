/*
 * Draws a bottom-right toggle button that slides five item buttons up into a column when switched
 * on and back down when switched off, passing a clicked item to a callback. OnGUI applies any
 * pending nextState, animates or draws the items, then draws the toggle and queues the next
 * transition from its value, so state changes take effect on the following call. IsOver tests a
 * point against the button, or against the whole column while open.
 */
using UnityEngine;

namespace SystemUI
{
    public class SystemMenu
    {
        public delegate void Callback(MenuItems item);

        public enum MenuItems
        {
            Option,
            Items,
            Compose,
            Friends,
            Rank,
        }

        public enum State
        {
            None,
            Hide,
            TransToShow,
            Show,
            TransToHide,
        }

        private State curState;
        /// <summary>
        /// curState starts as None; the first OnGUI call promotes this pending Hide.
        /// </summary>
        private State nextState = State.Hide;

        private GUIStyle menuBtnStyle;
        /// <summary>
        /// One entry per MenuItems member, indexed by its integer value; a new item needs larger
        /// arrays.
        /// </summary>
        private Rect[] itemRects = new Rect[5];
        private GUIStyle[] itemStyles = new GUIStyle[5];

        public Rect rect;
        private bool selected = false;

        public SystemMenu()
        {
            // A 36×36 toggle, 2 units in from the right and bottom of the Game screen size; the
            // items start collapsed at its y.
            rect = new Rect(Game.screenWidth - 36 - 2, Game.screenHeight - 36 - 2, 36, 36);

            for (int i = itemRects.Length - 1; i >= 0; --i)
            {
                itemRects[i] = new Rect(Game.screenWidth - 100 - 1, rect.y, 100, 26);

                GUIStyle style = itemStyles[i] = new GUIStyle();

                string name = ((MenuItems)i).ToString();
                // Enum name with its first letter lowered: Compose loads gui/button/compose and
                // gui/button/compose_down.
                name = name[0].ToString().ToLower() + name.Substring(1);

                style.normal.background = GUI2X.Load("gui/button/" + name);
                style.active.background = GUI2X.Load("gui/button/" + name + "_down");
                style.normal.textColor = Color.white;
                style.active.textColor = Color.white;
                style.alignment = TextAnchor.MiddleCenter;
                style.padding = GUI2X.GetRectOffset(new RectOffset(30, 2, 0, 0));
                style.border = GUI2X.GetRectOffset(new RectOffset(38, 16, 0, 0));
                style.overflow = GUI2X.GetRectOffset(new RectOffset(4, 1, 3, 3));
            }

            menuBtnStyle = new GUIStyle();
            menuBtnStyle.normal.background = Resources.Load("gui/button/menu", typeof(Texture2D)) as Texture2D;
            menuBtnStyle.onNormal.background = Resources.Load("gui/button/menu_down", typeof(Texture2D)) as Texture2D;
            menuBtnStyle.overflow = new RectOffset(4, 3, 4, 2);
        }

        public bool IsOver(Vector2 pos)
        {
            if (selected)
            {
                // With five items top is rect.y − 160, so the area is 196 tall including the
                // button.
                float top = rect.y - itemRects.Length * 32;

                return new Rect(Game.screenWidth - 100 - 1, top, 100, rect.yMax - top).Contains(pos);
            }
            else
            {
                return rect.Contains(pos);
            }
        }

        public void OnGUI(bool enabled, Callback callBack)
        {
            if (nextState != State.None)
            {
                curState = nextState;
                nextState = State.None;
            }

            switch (curState)
            {
                case State.TransToShow: TransToShow_Render(); break;
                case State.TransToHide: TransToHide_Render(); break;
                case State.Show: RenderMenu(enabled, callBack); break;
            }

            GUI.enabled = enabled;

            // An item click in RenderMenu has already cleared selected, so the toggle switches off
            // this frame and the menu closes.
            selected = MyGUI.SoundToggle.OnGUI(rect, selected, string.Empty, menuBtnStyle);

            GUI.enabled = true;

            // Queued only when the toggle disagrees with the current direction; reversing
            // mid-animation starts from the items' current positions.
            if (selected && curState != State.Show && curState != State.TransToShow)
            {
                nextState = State.TransToShow;
            }
            if (!selected && curState != State.Hide && curState != State.TransToHide)
            {
                nextState = State.TransToHide;
            }
        }

        private void TransToHide_Render()
        {
            bool finished = true;

            for (int i = itemRects.Length - 1; i >= 0; --i)
            {
                if (itemRects[i].y < rect.y)
                {
                    // Speed scales with distance so all items land together: item i covers
                    // 32·(5−i) at 500·(5−i)/5 per second, 0.32 s each.
                    itemRects[i].y += Time.deltaTime * 500f * (itemRects.Length - i) / itemRects.Length;
                }
                if (itemRects[i].y >= rect.y)
                {
                    itemRects[i].y = rect.y;
                }
                else
                {
                    finished = false;
                }
            }

            if (finished)
            {
                nextState = State.Hide;
            }

            RenderMenu(false, null);
        }

        private void TransToShow_Render()
        {
            bool finished = true;

            for (int i = itemRects.Length - 1; i >= 0; --i)
            {
                // Item i opens 32·(5−i) above the toggle: Option ends highest at rect.y − 160,
                // Rank at rect.y − 32.
                float top = rect.y - 32 * (itemRects.Length - i);

                if (itemRects[i].y > top)
                {
                    itemRects[i].y -= Time.deltaTime * 500f * (itemRects.Length - i) / itemRects.Length;
                }
                if (itemRects[i].y <= top)
                {
                    itemRects[i].y = top;
                }
                else
                {
                    finished = false;
                }
            }

            if (finished)
            {
                nextState = State.Show;
            }

            // Moving items are drawn disabled with no callback, so they can't be clicked.
            RenderMenu(false, null);
        }

        private void RenderMenu(bool enabled, Callback callBack)
        {
            GUI.enabled = enabled;

            for (int i = itemRects.Length - 1; i >= 0; --i)
            {
                if (MyGUI.SoundButton.OnGUI(itemRects[i], ((MenuItems)i).ToString(), itemStyles[i]))
                {
                    if (callBack != null)
                    {
                        callBack((MenuItems)i);
                    }

                    selected = false;
                }
            }

            GUI.enabled = true;
        }
    }
}
