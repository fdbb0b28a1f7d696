using System;
using Data;
using Data.Classes;
using MyGUI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The city's economy through the game and the server stand-in, and the rules
    /// they rest on. The city of a new role (stubs/Server/data/User.xml) is seen through the camera
    /// the city opens with, so its buildings are at fixed points: Command Center 480 100,
    /// Barracks 624 124, Laboratory 768 196, Garrison 480 196, Crystal Mine 336 268, the empty
    /// slot (3, 4) 624 460; a building's sidebar takes the screen's right side.
    /// </summary>
    public class EconomyTests
    {
        static void City(params string[] commands)
        {
            GameHarness.Start();
            GameHarness.EnterCity();
            // The first visit's windows (rating, and sharing at the first heartbeat) closed.
            GameHarness.Do("frames 30", "frames 30", "frames 30", "frames 30", "frames 30", "click Cancel", "click Cancel");
            GameHarness.Do(commands);
        }

        static string Points(int n)
        {
            return "label 394 8 70 40 " + n + "\n";
        }

        [Fact]
        public void TappingAReadyMineCollectsIt()
        {
            City("tap 336 268");
            Assert.Contains("label 52 8 70 20 5100\n", GameHarness.Screen);
            GameHarness.Do("tap 336 268");
            Assert.Contains("button 576 572 368 52 Get More\n", GameHarness.Screen);
            Assert.Contains("You can collect resources at every 1 hours.", GameHarness.Screen);
        }

        [Fact]
        public void GetMoreFromAMineSpendsPoints()
        {
            City("tap 336 268", "tap 336 268", "click Get More");
            Assert.Contains("Get 100 Crystal now for 5 C?", GameHarness.Screen);
            GameHarness.Do("click OK");
            Assert.Contains(Points(95), GameHarness.Screen);
        }

        [Fact]
        public void BuildOnAnEmptySlot()
        {
            City("tap 624 460", "tap 700 230");
            Assert.Contains("Command Center(Lv: 2)", GameHarness.Screen);
            Assert.Contains("button(disabled) 556 482 160 52 Build\n", GameHarness.Screen);
            GameHarness.Do("click Close", "tap 700 60", "click Build");
            Assert.Contains("Building...", GameHarness.Screen);
        }

        [Fact]
        public void UpgradeTheCommandCenter()
        {
            City("tap 480 100", "click Upgrade");
            Assert.Contains("Upgrade To Level: 2", GameHarness.Screen);
        }

        [Fact]
        public void DemolishTheBarracks()
        {
            City("tap 624 124", "click Details", "click Destroy");
            Assert.Contains("This will delete the structure.", GameHarness.Screen);
            GameHarness.Do("click Yes");
            Assert.DoesNotContain("Barracks", GameHarness.Screen);
        }

        [Fact]
        public void FinishAnUpgradeWithPoints()
        {
            City("tap 480 100", "click Upgrade", "click Complete");
            Assert.Contains("Finish now for 1 C (50 off 2)?", GameHarness.Screen);
            GameHarness.Do("click OK");
            Assert.Contains("Level: 1", GameHarness.Screen);
            Assert.Contains(Points(99), GameHarness.Screen);
        }

        [Fact]
        public void StopATraining()
        {
            City("tap 624 124", "tap 700 280", "click OK", "click gui/button/close");
            Assert.Contains("Stop this job?", GameHarness.Screen);
            GameHarness.Do("click Yes");
            Assert.DoesNotContain("Complete", GameHarness.Screen);
            Assert.Contains("label 706 284 80 32 10\n", GameHarness.Screen);
        }

        [Fact]
        public void RemoveTheRuin()
        {
            City("drag 480 500 480 200", "frames 30", "tap 336 330", "click Remove");
            Assert.Contains("Clear the ruin for 5 C?", GameHarness.Screen);
            // The map shows the cleared slot at its next refresh (every 3 s).
            GameHarness.Do("click OK", "frames 100", "tap 336 330");
            Assert.Contains("Crystal Mine", GameHarness.Screen);
            Assert.Contains(Points(95), GameHarness.Screen);
        }

        [Fact]
        public void RepairTheDefences()
        {
            City("tap 480 100", "click Repair");
            Assert.Contains("Durability: 1000/1000", GameHarness.Screen);
            Assert.Contains("button(disabled) 576 512 368 52 Repair\n", GameHarness.Screen);
        }

        [Fact]
        public void TrainTheMostTroopersThereIsRoomFor()
        {
            City("tap 624 124", "tap 700 280", "click Max");
            Assert.Contains("Count: 155/155", GameHarness.Screen);
            GameHarness.Do("click OK");
            Assert.Contains("label 615 292 35 18 155\n", GameHarness.Screen);
            Assert.Contains("Complete", GameHarness.Screen);
        }

        [Fact]
        public void ViewASoldierOfTheGarrison()
        {
            City("tap 480 196", "tap 614 276");
            Assert.Contains("Infantry.", GameHarness.Screen);
            // The window fits the screen, its Close on it.
            Assert.Contains("button 724 522 160 52 Close\n", GameHarness.Screen);
            GameHarness.Do("click Close");
            Assert.DoesNotContain("Infantry.", GameHarness.Screen);
        }

        [Fact]
        public void ResearchATech()
        {
            City("tap 768 196", "tap 700 280", "click Upgrade");
            Assert.Contains("button 794 280 142 40 Complete\n", GameHarness.Screen);
            // A tech researched to its maximum level is listed at that level.
            City();
            GameData.gameData.userData.Techs[61001] = new IDLevelData { ID = 61001, Level = 2 };
            GameHarness.Do("tap 768 196");
            Assert.Contains("label 594 292 56 18 Lv: 2\n", GameHarness.Screen);
        }

        [Fact]
        public void RelInfoChecksRequirementsAndCosts()
        {
            City();
            CityData city = GameData.gameData.userData.MainCity;
            BuildResData barracks = GameData.gameData.envData.BuildRes[71002];
            RelInfo build = DataUtil.GetRelInfo(city, barracks, barracks.Relation[0]);
            Assert.False(build.checkBuildMet);
            Assert.False(build.met);
            Assert.Equal(1, build.curCount);

            // Command Center level 2: 200 gold, 200 crystal, 100 gas; with a quarter off, 160 crystal.
            RelationData next = GameData.gameData.envData.BuildRes[71001].Relation[1];
            Assert.True(DataUtil.GetRelInfo(city, next, 0).met);
            Assert.Equal(160, DataUtil.GetRelInfo(city, next, 0.25f).subResource[10001].count);
            city.Items[10001].Count = 150;
            RelInfo poor = DataUtil.GetRelInfo(city, next, 0);
            Assert.False(poor.subResource[10001].met);
            Assert.True(poor.subResource[10002].met);
            Assert.False(poor.met);
        }

        [Fact]
        public void SoldierMaximumIsTheScarcestOfRoomAndCosts()
        {
            City();
            CityData city = GameData.gameData.userData.MainCity;
            // Room 200 - 45 = 155; a tank takes 4 (38), 20 gold (250), 30 crystal (166), 20 gas (150).
            Assert.Equal(38, DataUtil.getSoldierMaxOutputCount(city, GameData.gameData.envData.SoldierRes[11002], 0));
            city.Items[10002].Count = 100;
            Assert.Equal(5, DataUtil.getSoldierMaxOutputCount(city, GameData.gameData.envData.SoldierRes[11002], 0));
            city.Popu = city.MaxPopu;
            Assert.Equal(0, DataUtil.getSoldierMaxOutputCount(city, GameData.gameData.envData.SoldierRes[11001], 0));
        }

        [Fact]
        public void FinishingPriceCountsTheHoursGone()
        {
            City();
            // Two hours long, one gone, 1 C an hour: 3 of a full 4.
            Game.game.popupManager.AddPopup(new ConsumeUI(PointFuncData.FuncIDs.Build_Complete, GameData.gameData.ServerTime.AddHours(-1), 7200, null, 1));
            GameHarness.Do("frames 5");
            Assert.Contains("Finish now for 3 C (25 off 4)?", GameHarness.Screen);
            GameHarness.Do("click Cancel");
            // The server's times have whole seconds, so a job just begun may start a moment
            // after the client's clock: no hour gone yet, not one less.
            Game.game.popupManager.AddPopup(new ConsumeUI(PointFuncData.FuncIDs.Build_Complete, GameData.gameData.ServerTime.AddSeconds(1), 3600, null, 1));
            GameHarness.Do("frames 5");
            Assert.Contains("Finish now for 1 C (50 off 2)?", GameHarness.Screen);
            GameHarness.Do("click Cancel");
            // 300 hours cost more than the role's 100 points: no OK, only the store.
            Game.game.popupManager.AddPopup(new ConsumeUI(PointFuncData.FuncIDs.Build_Complete, GameData.gameData.ServerTime, 300 * 3600, null, 1));
            GameHarness.Do("frames 5");
            Assert.Contains("Finish now for 300 C", GameHarness.Screen);
            // A month-long time still shows whole hours, minutes and seconds.
            Assert.Equal("720:00:01", TimeUtil.getTimeStr(720 * 3600 * 1000.0 + 1000));
            Assert.DoesNotContain(" OK\n", GameHarness.Screen);
            GameHarness.Do("click Cancel");
        }
    }
}
