/*
 * Drives the game end to end through GameHarness and checks what the screen text shows. Each test
 * calls Start first, reaches the login menu, the role screen or the city, runs scripted harness
 * steps through Do, then asserts on strings in GameHarness.Screen. Where a wait has no fixed
 * length, the test calls Program.Frame itself in a bounded loop until a condition holds.
 */
using System.Threading;
using Xunit;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void GameStartsOnTheLoginMenu()
        {
            GameHarness.Start();
            string screen = GameHarness.Screen;
            Assert.Contains("Ver ", screen);
            Assert.Contains("CyleRo", screen);
            Assert.Contains("icon/option", screen);
        }

        [Fact]
        public void RegisterAndLogIn()
        {
            GameHarness.Start();
            GameHarness.Register();
            Assert.Contains("Next >", GameHarness.Screen);
        }

        [Fact]
        public void CreateRoleEntersTheCity()
        {
            GameHarness.Start();
            GameHarness.EnterCity();
            Assert.Contains("gui/city/topBar", GameHarness.Screen);
        }
    
        [Fact]
        public void LogOutAndInAgainEntersTheCity()
        {
            GameHarness.Start();
            GameHarness.EnterCity();
            // The Do steps run in the order given. Finding CyleRo afterwards shows the logout
            // returned to the login menu.
            GameHarness.Do("click Cancel", "click gui/button/menu", "click Option", "drag 480 420 480 150", "click Logout");
            Assert.Contains("CyleRo", GameHarness.Screen);
            // The password typed here does not match, so the error dialog must appear. After OK,
            // secret1 is expected to log in and reach the city within 60 frames.
            GameHarness.Do("click CyleRo", "type 2 wrong", "click Login");
            Assert.Contains("Wrong name or password.", GameHarness.Screen);
            GameHarness.Do("click OK", "type 2 secret1", "click Login", "frames 60");
            Assert.Contains("gui/city/topBar", GameHarness.Screen);
        }

        [Fact]
        public void ServerRestartReconnects()
        {
            GameHarness.Start();
            GameHarness.EnterCity();
            GameHarness.Do("click Cancel");
            GameHarness.RestartServer();
            bool reconnecting = false;
            // Polls at most 1000 frames, about 10 ms apart, so the test gives up after roughly ten
            // seconds. It stops at the first frame that shows the banner.
            for (int i = 0; i < 1000 && !reconnecting; i++)
            {
                Thread.Sleep(10);
                Program.Frame();
                reconnecting = GameHarness.Screen.Contains("Reconnecting...");
            }
            Assert.True(reconnecting);
            // Sixty more frames must finish the reconnect. By then the banner is gone and the city
            // bar is back.
            GameHarness.Do("frames 60");
            Assert.DoesNotContain("Reconnecting...", GameHarness.Screen);
            Assert.Contains("gui/city/topBar", GameHarness.Screen);
        }

        [Fact]
        public void ACommandLostOnTheNetworkReachesEveryHandler()
        {
            GameHarness.Start();
            GameHarness.EnterCity();
            GameHarness.Do("click Cancel");
            string code = null;
            // Keeps only the code of the Guild_Log reply, so replies to other commands leave code
            // null.
            Data.GameEventHandler handler = e => { if (e.cmd == Data.GameCmd.Guild_Log) code = e.code; };
            Data.GameData.gameData.OnSendCmdReturn += handler;
            // The command is sent inside the callback, while the server restarts. The loop waits
            // at most 500 frames for the reply.
            GameHarness.RestartServer(() =>
            {
                Data.GameData.gameData.SendCmd(Data.GameCmd.Guild_Log, false);
                for (int i = 0; i < 500 && code == null; i++)
                {
                    Thread.Sleep(10);
                    Program.Frame();
                }
            });
            // Removes the handler from the shared gameData, so later tests in the same process do
            // not run it.
            Data.GameData.gameData.OnSendCmdReturn -= handler;
            // Game's handler shows nothing for a reply without a message, and the handlers after it get the reply.
            Assert.Equal("error", code);
        }
    }
}
