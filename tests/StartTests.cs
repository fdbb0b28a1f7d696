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
    }
}
