/*
 * Carries a window's outcome to a Callback delegate: a command code plus an untyped payload c,
 * with isClose left at its default false.
 */
using UnityEngine;

namespace MyGUI
{
    public class UIResult
    {
        public enum CMD
        {
            Close,
            OK,
            Yes,
            No,
            Refresh
        }

        public delegate void Callback(UIResult r);

        public CMD cmd;

        public bool isClose;

        public object c;

        public UIResult(CMD cmd, object c)
        {
            this.cmd = cmd;
            this.c = c;
        }
    }
}
