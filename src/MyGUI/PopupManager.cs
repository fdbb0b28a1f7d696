using System.Collections.Generic;

namespace MyGUI
{
    /// <summary>
    /// The stack of open popups, drawn bottom to top every frame. Only the top window gets input,
    /// and a window is dropped once its OnGUI reports it closed.
    /// </summary>
    public class PopupManager
    {
        public List<WindowUI> popupWindows = new List<WindowUI>();

        public int Count
        {
            get { return popupWindows.Count; }
        }

        /// <summary>
        /// A window already in the list (a reopened singleton such as the chat) is not added
        /// twice.
        /// </summary>
        public void AddPopup(WindowUI window)
        {
            if (!popupWindows.Contains(window))
            {
                popupWindows.Add(window);
            }
        }

        public void Remove(WindowUI window)
        {
            popupWindows.Remove(window);
        }

        public void Clear()
        {
            popupWindows.Clear();
        }

        public void OnGUI(bool enabled)
        {
            // A copy, so windows opened or removed while drawing take effect next frame.
            WindowUI[] windows = popupWindows.ToArray();

            // Drawing starts at the topmost shown mono window; everything beneath it is covered.
            int start = 0;
            for (int i = windows.Length - 1; i >= 0; i--)
            {
                if (windows[i].mono && windows[i].IsShown)
                {
                    start = i;
                    break;
                }
            }
            for (int i = start; i < windows.Length; i++)
            {
                if (windows[i].OnGUI(enabled && i == windows.Length - 1))
                {
                    popupWindows.Remove(windows[i]);
                }
            }
        }
    }
}
