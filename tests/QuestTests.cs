using System;
using System.IO;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Jobs I: quests and the new player's tutorial.
    /// </summary>
    public class QuestTests
    {
        [Fact]
        public void TakeAndCompleteDailyQuests()
        {
            GameHarness.Start();
            GameHarness.EnterCity();
            GameHarness.Do("click Cancel", "frames 30", "click gui/button/quest2");
            Assert.Contains("Crystal mines: 1/2", GameHarness.Screen);
            // The quest is running: Take does nothing.
            string log = GameHarness.Sent("click Take", "click Daily", "click Take", "tap 700 236", "click Complete");
            Assert.DoesNotContain("My_TaskGet Data=40001", log);
            Assert.Contains("ExecCmd My_TaskList Data=Day", log);
            Assert.Contains("ExecCmd My_TaskGet Data=40002", log);
            Assert.Contains("ExecCmd My_TaskSubmit Data=40003 | 1001", log);
            Assert.Contains("Battles won: 1/1", GameHarness.Screen);
        }

        [Fact]
        public void TutorialRunsToItsEnd()
        {
            GameHarness.Start();
            // The heartbeat announces event 1 during the tutorial, as it does in play: its share waits.
            SaveData.saveData.UserEvent.Remove(1);
            GameHarness.Register();
            GameHarness.Do("tap 180 456", "click Next >", "type 1 Newbie", "type 2 Camp", "click Complete >", "frames 60");
            Assert.Contains("Tap the hero shop and hire your first hero.", GameHarness.Screen);
            // The chat button is not the step's target: the tutorial keeps it shut.
            GameHarness.Do("click OK", "frames 30", "tap 192 600", "frames 10");
            Assert.DoesNotContain("Chat", GameHarness.Screen);
            // The Tavern, its first hero, Hire, Close.
            string log = GameHarness.Sent("tap 128 195", "frames 30", "tap 760 330", "frames 30", "tap 130 516", "frames 30", "tap 860 594", "frames 60");
            Assert.True(MyGUI.HeroShopUI.complete);
            Assert.Contains("ExecCmd My_HeroShopBuy Data=1001 | 4 | 101", log);
            Assert.Contains("ExecCmd My_NewerTaskSubmit", log);
            // The monster map opens itself: the monster, Attack, View, the battle, Close three times.
            Assert.Contains("Pick one on the map and attack it", GameHarness.Screen);
            log = GameHarness.Sent("click OK", "frames 30", "tap 440 160", "frames 30", "tap 640 560", "frames 30", "tap 395 398", "frames 600",
                "tap 860 594", "frames 30", "tap 860 594", "frames 30", "tap 860 594", "frames 60");
            Assert.Contains("ExecCmd My_HeroAttackDemon2", log);
            Assert.Contains("ExecCmd My_NewerTaskSubmit", log);
            Assert.Equal(0, Data.GameData.gameData.userData.CurNewerTask);
            Assert.Contains("gui/button/quest2", GameHarness.Screen);
            // Then the event's share window opens, once.
            GameHarness.Do("frames 30");
            Assert.Contains("Share the game and get 5 C.", GameHarness.Screen);
            GameHarness.Do("click Cancel", "frames 30");
            Assert.DoesNotContain("Share the game", GameHarness.Screen);
        }
    }
}
