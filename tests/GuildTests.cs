using System;
using System.IO;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Guilds through the game and the server stand-in. The role's Embassy
    /// (7x006) is at 600 317 as the city opens; Guild_New's reply puts the role at the head of
    /// the stand-in's guild Wolf Pack (stubs/Server/data/Guild_Info.xml), with Erin (admin), Frank
    /// and Gina; the list's guilds are Star Fleet (the role's race) and Nova Order (race 2).
    /// </summary>
    public class GuildTests
    {
        static void City(params string[] commands)
        {
            GameHarness.Start();
            GameHarness.EnterCity();
            GameHarness.Do("click Cancel");
            GameHarness.Do(commands);
        }

        static void OwnGuild(params string[] commands)
        {
            City("tap 600 317", "click Create", "type 1 Wolf Pack", "click Create");
            GameHarness.Do(commands);
        }

        [Fact]
        public void CreateAGuild()
        {
            City("tap 600 317", "click Create");
            // No name typed: Create stays disabled.
            Assert.DoesNotContain("Guild_New", GameHarness.Sent("click Create"));
            GameHarness.Do("type 1 Wolf Pack", "click Create");
            Assert.Contains("label 16 8 928 40 Wolf Pack\n", GameHarness.Screen);
            Assert.Contains("button 448 572 160 52 Dissolve\n", GameHarness.Screen);
            GameHarness.Do("click Close");
            Assert.Contains("Guild Details", GameHarness.Screen);
        }

        [Fact]
        public void ApplyToJoinAGuildOfOnesRace()
        {
            City("tap 600 317", "click Join", "tap 400 190");
            Assert.Contains("button(disabled) 416 432 160 52 Join\n", GameHarness.Screen);
            GameHarness.Do("click Close", "tap 400 136", "click Join", "type 1 I mine crystal.");
            Assert.Contains("ExecCmd Guild_Add Data=1 | I mine crystal.", GameHarness.Sent("click Send"));
            Assert.DoesNotContain("Input message:", GameHarness.Screen);
        }

        [Fact]
        public void ManageTheMembers()
        {
            OwnGuild("click Edit", "type 1 Be online at nine.");
            Assert.Contains("ExecCmd Guild_SetNotice Data=9 | Be online at nine.", GameHarness.Sent("click OK"));
            GameHarness.Do("click Member", "tap 300 200");
            Assert.Contains("ExecCmd Guild_SetRight Data=5 | 0", GameHarness.Sent("click Demote"));
            GameHarness.Do("tap 300 270");
            Assert.Contains("ExecCmd Guild_Kick Data=6", GameHarness.Sent("click Remove"));
            GameHarness.Do("tap 300 330", "click Transfer");
            Assert.Contains("ExecCmd Guild_MasterChange Data=7", GameHarness.Sent("click Yes"));
            Assert.Contains("button(disabled) 448 572 160 52 Dissolve\n", GameHarness.Screen);
        }

        [Fact]
        public void DonateGoldAndItems()
        {
            OwnGuild("click Construction", "tap 848 90");
            // Nothing chosen yet: OK stays disabled.
            Assert.Contains("button(disabled) 416 402 160 52 OK\n", GameHarness.Screen);
            GameHarness.Do("tap 692 354");
            Assert.Contains("ExecCmd Guild_Donate Data=9 | 100 | ", GameHarness.Sent("click OK"));
            GameHarness.Do("tap 848 166", "tap 692 354");
            Assert.Contains("ExecCmd Guild_Donate Data=9 | 0 | 10651,1", GameHarness.Sent("click OK"));
        }

        [Fact]
        public void TaxGoesUpToThirty()
        {
            // Near the track's right end, then the right button twice: it stops at 30.
            OwnGuild("click Construction", "tap 848 242", "tap 651 354", "tap 692 354", "tap 692 354");
            Assert.Contains("Tax: 30/30", GameHarness.Screen);
            Assert.Contains("ExecCmd Guild_SetTax Data=9 | 30", GameHarness.Sent("click OK"));
        }

        [Fact]
        public void LevelTheGuildUp()
        {
            OwnGuild("click Construction");
            Assert.Contains("Next Level:", GameHarness.Screen);
            Assert.Contains("ExecCmd Guild_LevelUp Data=9", GameHarness.Sent("click LevelUp"));
        }

        [Fact]
        public void ReadTheLog()
        {
            OwnGuild("click Construction", "click Log");
            Assert.Contains("Erin joined the guild.", GameHarness.Screen);
        }

        [Fact]
        public void LeaveThenDissolve()
        {
            OwnGuild("click Leave", "click Yes");
            Assert.Contains("button 576 572 368 52 Join\n", GameHarness.Screen);
            GameHarness.Do("click Create", "type 1 Wolf Pack", "click Create", "click Dissolve");
            Assert.Contains("ExecCmd Guild_Remove", GameHarness.Sent("click Yes"));
            Assert.Contains("button 576 572 368 52 Join\n", GameHarness.Screen);
        }
    }
}
