using System.Collections.Generic;
using MyGUI;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The popup framework (WindowUI, WindowUIEx, PopupManager, VList).
    /// </summary>
    public class PopupTests
    {
        [Fact]
        public void BottomButtonClosesAPopup()
        {
            GameHarness.Start();
            string pressed = null;
            MessageBox.Show("Leave the game?", null, r => pressed = r.result, "Yes", "No");
            // The window fades in over 0.2 s (6 frames) before its buttons take input.
            GameHarness.Do("frames 10");
            Assert.Contains("Leave the game?", GameHarness.Screen);
            GameHarness.Do("click No", "frames 10");
            Assert.Equal("No", pressed);
            Assert.Equal(0, Game.game.popupManager.Count);
            Assert.DoesNotContain("Leave the game?", GameHarness.Screen);
        }

        [Fact]
        public void VListGivesEachVisibleRowItsRect()
        {
            GameHarness.Start();
            VList list = new VList(32, 4);
            list.oy = -20;
            List<Rect> rows = new List<Rect>();
            list.OnGUI(false, new Rect(0, 0, 100, 100), new string[] { "a", "b", "c", "d", "e" }, (enabled, clip, r, data) => rows.Add(r));
            // Row a shows its lower part, e (y 124) is below the list.
            Assert.Equal(new Rect[] { new Rect(0, -20, 100, 32), new Rect(0, 16, 100, 32), new Rect(0, 52, 100, 32), new Rect(0, 88, 100, 32) }, rows);
        }
    }
}
