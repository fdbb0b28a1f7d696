/*
 * Drives the game end to end, from the login screen or the city, through posts to Facebook and
 * Twitter, share rewards, event share windows, rating, options that must outlast a restart, and
 * the top-bar panels. Each test starts the game through GameHarness, sends it tap, click, type and
 * frames commands, and then checks GameHarness.Screen, the text dump of what is drawn, together
 * with the Calls logs of FacebookBinding, TwitterBinding and NativeBinding. Sign-ins, saved events
 * and options live in shared static state, so the tests log the accounts out and reset what they
 * saved before they end.
 */
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using Data;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Jobs K and L: sharing, rating, the options and the info panels, from the program's start.
    /// </summary>
    public class ShareOptionTests
    {
        [Fact]
        public void PostsToFacebookAndTwitterFromTheLoginScreen()
        {
            GameHarness.Start();
            // The Facebook icon signs in first, the next tap opens the post window.
            GameHarness.Do("tap 688 572", "tap 688 572");
            Assert.Contains("Share to Facebook", GameHarness.Screen);
            // An empty message does not post: the window stays open after Share.
            GameHarness.Do("type 1 ", "click Share");
            Assert.Contains("Share to Facebook", GameHarness.Screen);
            GameHarness.Do("type 1 Join my fleet", "click Share");
            // The post carries the typed text, then " |" and a link part that the test does not
            // pin down.
            Assert.StartsWith("postMessageWithLink Join my fleet |", FacebookBinding.Calls.Last());
            Assert.DoesNotContain("Share to Facebook", GameHarness.Screen);

            // Twitter works the same way: the first tap signs in and the second opens the post
            // window.
            GameHarness.Do("tap 788 572", "tap 788 572", "type 1 Join my fleet", "click Share");
            Assert.Equal("publishStream Join my fleet", TwitterBinding.Calls.Last());
            // Logging both accounts out makes the next test's first tap a sign-in again.
            AccountData.facebook.Logout();
            AccountData.twitter.Logout();
        }

        [Fact]
        public void DailyShareGrantsItsReward()
        {
            GameHarness.Start();
            GameHarness.EnterCity();
            GameHarness.Do("click Cancel", "click gui/button/share", "click Facebook", "click Share", "frames 5");
            Assert.Contains("Share succeeded. You have gained 5 C in game!", GameHarness.Screen);
            // The label at 394 8 reads 105 after the grant, so the reward shows on screen and not
            // only in the message.
            Assert.Contains("label 394 8 70 40 105", GameHarness.Screen);
            // Facebook's button is gone, so the same window cannot claim twice.
            int posts = FacebookBinding.Calls.Count;
            GameHarness.Do("click OK", "click Facebook");
            // The call count is unchanged, so the second click posted nothing.
            Assert.Equal(posts, FacebookBinding.Calls.Count);
            Assert.DoesNotContain("Share to Facebook", GameHarness.Screen);
            GameHarness.Do("click Cancel");
            AccountData.facebook.Logout();
        }

        [Fact]
        public void EventShareGrantsItsRewardAndIsKept()
        {
            // A device that was shown event 1 (server ID 7) keeps it in its Share tab.
            SaveData.saveData.UserEvent = new Dictionary<int, List<string>> { { 1, new List<string> { "1", "7", "12/13/2026" } } };
            GameHarness.Start();
            GameHarness.EnterCity();
            // Pressing the button at 696 598 before an event row is picked opens no share window;
            // the row tap at 776 156 comes first.
            GameHarness.Do("click Cancel", "click gui/button/quest2", "click Share", "tap 696 598");
            Assert.DoesNotContain("Share the game and get 5 C.", GameHarness.Screen);
            GameHarness.Do("tap 776 156", "tap 696 598", "click Twitter", "click Share", "frames 5");
            Assert.Contains("Share succeeded. You have gained 5 C in game!", GameHarness.Screen);
            // After the post, the event's saved list also names the channel that was used.
            Assert.Contains("Twitter", SaveData.saveData.UserEvent[1]);
            GameHarness.Do("click OK", "click Cancel", "click Close");
            // Emptying the saved events keeps this record from reaching later tests.
            SaveData.saveData.UserEvent = new Dictionary<int, List<string>>();
            AccountData.twitter.Logout();
        }

        [Fact]
        public void AnnouncedEventOpensItsShareOnce()
        {
            GameHarness.Start();
            // Clearing the saved events after Start means event 1 is not yet recorded, so the
            // announcement has to open its window.
            SaveData.saveData.UserEvent = new Dictionary<int, List<string>>();
            GameHarness.EnterCity();
            bool shown = false;
            // Polls up to 1000 frames with 10 ms sleeps in between, about 10 seconds of real time,
            // since the announcement waits on the heartbeat and not on a frame count.
            for (int i = 0; i < 1000 && !shown; i++)
            {
                Thread.Sleep(10);
                Program.Frame();
                shown = GameHarness.Screen.Contains("Share the game and get 5 C.");
            }
            Assert.True(shown);
            // The record saved for event 1 holds the server ID "7" at index 1.
            Assert.Equal("7", SaveData.saveData.UserEvent[1][1]);
            GameHarness.Do("click Cancel", "click Cancel");
        }

        [Fact]
        public void RatingOpensTheStoreAndGrantsItsReward()
        {
            // Clearing RateShown before Start makes the rating offer due again.
            SaveData.saveData.RateShown = false;
            GameHarness.Start();
            GameHarness.EnterCity();
            // Waits up to 20 rounds of 30 frames for a line ending in " Rate" in the dump.
            for (int i = 0; i < 20 && !GameHarness.Screen.Contains(" Rate\n"); i++)
                GameHarness.Do("frames 30");
            // The HUD under the rate window takes no touch.
            GameHarness.Do("tap 136 104");
            Assert.DoesNotContain("Share this game", GameHarness.Screen);
            GameHarness.Do("click Rate", "frames 5");
            // Rate hands a store URL to NativeBinding and grants 100 C.
            Assert.StartsWith("openUrl itms-apps://", NativeBinding.Calls.Last());
            Assert.Contains("You have gained 100 C in game!", GameHarness.Screen);
            GameHarness.Do("click OK");
            Assert.Equal(0, Game.game.popupManager.Count);
        }

        [Fact]
        public void OptionsChangeTheSoundAndBadgesAndOutlastARestart()
        {
            GameHarness.Start();
            GameHarness.EnterCity();
            GameHarness.Do("click Cancel", "click gui/button/menu", "click Option",
                "click Bgm  On", "click SE  On", "click Show building's level  Off");
            Assert.True(Game.bgmSource.mute && Game.sfxSource.mute);
            Assert.Contains("Bgm  Off", GameHarness.Screen);
            // With building levels turned on, gui/xp shows up in the dump.
            Assert.Contains("gui/xp", GameHarness.Screen);
            GameHarness.Do("click Close");

            // A second Start stands for a restart: the mute flags and a new SaveData must both
            // keep the choices made before it.
            GameHarness.Start();
            Assert.True(Game.bgmSource.mute && Game.sfxSource.mute);
            SaveData saved = new SaveData();
            Assert.False(saved.Bgm || saved.Sfx);
            Assert.True(saved.ShowBuildingLv);
            // The login screen's options have no Purchase: naming it changes nothing.
            GameHarness.Do("tap 888 572");
            string before = GameHarness.Screen;
            GameHarness.Do("click Purchase", "frames 2");
            Assert.Equal(before, GameHarness.Screen);
            // The buttons now read Off, since each label shows the current state; these clicks
            // turn sound back on for later tests.
            GameHarness.Do("click Bgm  Off", "click SE  Off", "click Close");
            Assert.False(Game.bgmSource.mute || Game.sfxSource.mute);
            // Building levels are reset directly, as the login options offer no button for them.
            SaveData.saveData.ShowBuildingLv = false;
        }

        [Fact]
        public void TopBarOpensTheResourceAndPlayerPanels()
        {
            GameHarness.Start();
            GameHarness.EnterCity();
            GameHarness.Do("click Cancel", "tap 87 28");
            Assert.Contains("Crystal is a valuable resource", GameHarness.Screen);
            GameHarness.Do("click Close", "tap 860 20");
            Assert.Contains("Race:", GameHarness.Screen);
            // The top bar under the player panel takes no touch.
            GameHarness.Do("tap 87 28");
            Assert.DoesNotContain("Crystal is a valuable resource", GameHarness.Screen);
            GameHarness.Do("click Close");
            // With both panels closed, no popup remains open.
            Assert.Equal(0, Game.game.popupManager.Count);
        }
    }
}
