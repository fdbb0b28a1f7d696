using System;
using System.IO;
using Data;
using Scene.City;
using Scene.Planet;
using Scene.Space;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Navigation through the game and the server stand-in. In space the shared
    /// planet is at 480 440 and the Alien planet (race 2) at 480 160; on the planet the camera
    /// opens on the main city at 480 320 (stubs/Server/data/Map_StarInfo.xml); the second own
    /// city, Outpost, is in the section east of it.
    /// </summary>
    public class NavigationTests
    {
        static void City()
        {
            GameHarness.Start();
            GameHarness.EnterCity();
            GameHarness.Do("frames 30", "frames 30", "frames 30", "frames 30", "frames 30", "click Cancel", "click Cancel");
        }

        [Fact]
        public void BrowseThePlanetAndEnterTheOtherCity()
        {
            City();
            // Another race's planet does not open.
            GameHarness.Do("click gui/button/exit", "frames 30", "tap 480 160", "frames 5");
            Assert.IsType<SpaceScene>(Game.game.scene);
            string log = GameHarness.Sent("tap 480 440", "frames 60", "drag 500 400 50 400", "frames 60", "drag 500 400 50 400", "frames 60", "tap 455 322", "frames 40");
            Assert.Contains("ExecCmd Map_StarInfo Data=10101", log);
            Assert.Contains("ExecCmd Map_CityInfo Data=2001", log);
            Assert.Contains("label 728 68 216 28 Player: Bob\n", GameHarness.Screen);
            log = GameHarness.Sent("click gui/button/base", "frames 20", "click gui/button/base", "frames 60", "tap 480 320", "frames 40", "click Enter", "frames 30");
            Assert.Contains("ExecCmd Map_StarInfo Data=10201", log);
            Assert.IsType<CityScene>(Game.game.scene);
            Assert.Equal(1002, GameData.gameData.userData.curCityID);
        }

        [Fact]
        public void SwitchToTheOtherOwnCity()
        {
            City();
            object scene = Game.game.scene;
            // Picking the city one is in changes nothing.
            GameHarness.Do("tap 480 614", "frames 5", "tap 480 254", "frames 10");
            Assert.Same(scene, Game.game.scene);
            GameHarness.Do("tap 480 614", "frames 5", "tap 480 350", "frames 30");
            Assert.NotSame(scene, Game.game.scene);
            Assert.Equal(1002, GameData.gameData.userData.curCityID);
            Assert.Contains("button 360 588 240 52 Outpost\n", GameHarness.Screen);
        }
    }
}
