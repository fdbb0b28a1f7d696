using System;
using System.IO;
using Data;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Items through the game and the server stand-in. The bag of a new role
    /// (stubs/Server/data/User.xml) holds the Pulse Rifle (501), 2 Iron Ore and 1 Crystal Shard;
    /// Env EquipRes has the recipes of the Laser Rifle (21001) and the Plated Helmet (21004, 3
    /// shards).
    /// </summary>
    public class ItemTests
    {
        static void City(params string[] commands)
        {
            GameHarness.Start();
            GameHarness.EnterCity();
            GameHarness.Do("frames 30", "frames 30", "frames 30", "frames 30", "frames 30", "click Cancel", "click Cancel");
            GameHarness.Do(commands);
        }

        [Fact]
        public void SellAnEquipment()
        {
            City("click gui/button/menu", "frames 5", "click Items", "frames 10", "click Item", "frames 2", "tap 816 104", "frames 2");
            // A material of the city's items is not for sale.
            Assert.Contains("button(disabled) 616 572 160 52 Sell\n", GameHarness.Screen);
            string log = GameHarness.Sent("click Equip", "frames 2", "tap 736 104", "frames 2", "click Sell", "frames 20");
            Assert.Contains("ExecCmd My_EquipRemove Data=501", log);
            Assert.DoesNotContain("icon/equip/20101", GameHarness.Screen);
        }

        [Fact]
        public void ReplenishAndCompose()
        {
            City("click gui/button/menu", "frames 5", "click Compose", "frames 10", "tap 770 220", "frames 2");
            Assert.Contains("label 260 158 316 20 1/3\n", GameHarness.Screen);
            Assert.Contains("button(disabled) 616 572 160 52 Compose\n", GameHarness.Screen);
            string log = GameHarness.Sent("click Replenish", "frames 5", "click OK", "frames 40");
            Assert.Contains("ExecCmd My_FuncUse Data=Equip_Replenish | 20002,2 | 0", log);
            Assert.Contains("label 260 158 316 20 3/3\n", GameHarness.Screen);
            log = GameHarness.Sent("click Compose", "frames 20");
            Assert.Contains("ExecCmd My_EquipMake Data=21004", log);
            Assert.Contains("Compose Successful!", GameHarness.Screen);
            GameHarness.Do("click OK", "frames 2");
        }

        [Fact]
        public void ChatLineAddsAnEquipment()
        {
            City("click gui/button/chat", "frames 5", "type 1 /equipadd 21001");
            string log = GameHarness.Sent("click Send", "frames 20");
            Assert.Contains("ExecCmd My_EquipNew Data=21001", log);
            Assert.Equal(21001, GameData.gameData.userData.Equips[701].ResID);
        }
    }
}
