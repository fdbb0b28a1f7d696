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
            GameHarness.Do("click Cancel", "click gui/button/menu", "click Option", "drag 480 420 480 150", "click Logout");
            Assert.Contains("CyleRo", GameHarness.Screen);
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
            for (int i = 0; i < 1000 && !reconnecting; i++)
            {
                Thread.Sleep(10);
                Program.Frame();
                reconnecting = GameHarness.Screen.Contains("Reconnecting...");
            }
            Assert.True(reconnecting);
            GameHarness.Do("frames 60");
            Assert.DoesNotContain("Reconnecting...", GameHarness.Screen);
            Assert.Contains("gui/city/topBar", GameHarness.Screen);
        }
    }
}
