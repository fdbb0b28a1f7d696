/*
 * Exercises mail, guild join requests, chat channels and translation, the notice ticker, friends
 * and rankings from inside the city. The City helper starts the game, enters the city, dismisses
 * the first popup with Cancel and then runs the given commands. GameHarness.Sent returns what went
 * out while its commands ran, such as ExecCmd lines and HTTP requests, and the tests check that
 * log as well as GameHarness.Screen.
 */
using System;
using System.IO;
using Data;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Mail, chat, friends, inspecting others and rankings through the game and
    /// the server stand-in (stubs/Server/data: the role's mail in User.xml, Bob as the other
    /// player, the rankings of Server_Order*.xml and Guild_List.xml).
    /// </summary>
    public class SocialTests
    {
        /// <summary>
        /// Only one Cancel is clicked here, and no frames pass before the test's own commands run.
        /// </summary>
        static void City(params string[] commands)
        {
            GameHarness.Start();
            GameHarness.EnterCity();
            GameHarness.Do("click Cancel");
            GameHarness.Do(commands);
        }

        [Fact]
        public void ReadReplyToAndDeleteMail()
        {
            // The tab is named "User *" while it holds unread mail; the tap at 560 130 opens the
            // first mail.
            City("click gui/button/mail2", "click User *", "tap 560 130");
            Assert.Contains("Good luck out there.", GameHarness.Screen);
            // Field 3 takes the reply text, and the tap at 696 598 sends it.
            GameHarness.Do("click Reply", "type 3 Thanks", "tap 696 598");
            Assert.Contains("Sent mail successfully!", GameHarness.Screen);
            // Read: the tab's unread mark is gone. Delete with nothing ticked sends nothing.
            GameHarness.Do("click OK", "click User");
            // Only the Delete click's own log is checked, so the request must be missing from that
            // click.
            Assert.DoesNotContain("ExecCmd Mail_Delete", GameHarness.Sent("click Delete"));
            GameHarness.Do("tap 912 130");
            Assert.DoesNotContain("label 408 98 304 64 Hello\n", GameHarness.Screen);
        }

        [Fact]
        public void AgreeToAGuildJoinRequest()
        {
            City("click gui/button/mail2", "click Guild *", "tap 560 130");
            Assert.Contains("Bob asks to join your guild.", GameHarness.Screen);
            // Agree sends Mail_Opr at once; reopening the mail then shows no Agree button, so a
            // request can be answered only once.
            Assert.Contains("ExecCmd Mail_Opr Data=4 | 1", GameHarness.Sent("click Agree"));
            GameHarness.Do("tap 560 130");
            Assert.DoesNotContain("Agree", GameHarness.Screen);
        }

        [Fact]
        public void ChatToRaceAndWorld()
        {
            City("click gui/button/chat", "type 1 hi all", "click Send");
            Assert.Contains("[Human]Cmd", GameHarness.Screen);
            Assert.Contains("[World]Bob: Hello, new neighbour!", GameHarness.Screen);
            // World chat takes a Loudspeaker; with none left, one is bought with points.
            GameData.gameData.userData.Items.Remove(10651);
            GameHarness.Do("tap 90 600", "frames 60", "click World", "frames 60", "type 1 hello world", "click Send");
            Assert.Contains("Speak in world chat for 1 C?", GameHarness.Screen);
            // OK only buys the Loudspeaker; the message has to be typed and sent again.
            GameHarness.Do("click OK", "type 1 hello world", "click Send");
            Assert.Contains("[World]Cmd", GameHarness.Screen);
            GameHarness.Do("tap 90 600", "frames 60", "click Private", "frames 30", "type 2 Bob", "click OK", "frames 30", "type 1 psst", "click Send");
            Assert.Contains("[Whisper]You whisper to Bob: psst", GameHarness.Screen);
            // /cls clears the chat log, so Bob's greeting is gone.
            GameHarness.Do("type 1 /cls", "click Send");
            Assert.DoesNotContain("neighbour", GameHarness.Screen);
        }

        [Fact]
        public void ChatTranslatedThroughTheLanguagePicker()
        {
            City("click gui/button/chat", "tap 228 8");
            // Picking zh-CN sends a GET with the chat line URL-encoded (%2c for the comma, %21 for
            // "!") and a langpair that ends in zh-CN; the reply shows with a [zh-CN] prefix.
            Assert.Contains("GET ajax.googleapis.com/ajax/services/language/translate?v=1.0&q=Hello%2c+new+neighbour%21&langpair=%7Czh-CN",
                GameHarness.Sent("click zh-CN", "frames 60"));
            Assert.Contains("[World]Bob: [zh-CN] Hello, new neighbour!", GameHarness.Screen);
            // The blank entry turns translation off.
            GameHarness.Do("tap 228 8", "tap 480 190", "frames 10");
            Assert.Contains("[World]Bob: Hello, new neighbour!", GameHarness.Screen);
        }

        [Fact]
        public void TheTickerShowsNotices()
        {
            // The notice comes with the first heartbeat, 150 frames (5 s of game time) after login,
            // and scrolls by in a few seconds.
            City();
            // Polls up to 100 rounds of 5 frames, 500 frames in all, well past the 150-frame
            // heartbeat plus the scroll time.
            for (int i = 0; i < 100 && !GameHarness.Screen.Contains("Server maintenance at 02:00."); i++)
                GameHarness.Do("frames 5");
            Assert.Contains("Server maintenance at 02:00.", GameHarness.Screen);
        }

        [Fact]
        public void FriendsAndFindingThemOnFacebook()
        {
            City("click gui/button/menu", "frames 30", "click Friends", "tap 400 100");
            Assert.Contains("Star Fleet", GameHarness.Screen);
            GameHarness.Do("click Close", "click Find", "click Facebook");
            // The second Facebook click is the one that sends the lookup.
            Assert.Contains("ExecCmd My_SNSInfo Data=facebook", GameHarness.Sent("click Facebook", "frames 20"));
            // The count shows; the window closes with the reply.
            Assert.Contains("0 new friend(s) found!", GameHarness.Screen);
            Assert.DoesNotContain("Find your friends via:", GameHarness.Screen);
        }

        [Fact]
        public void InspectAHeroAndAGuild()
        {
            // The Hero tab's first row opens that hero's details.
            City("click gui/button/menu", "frames 30", "click Rank", "click Hero", "tap 400 136");
            Assert.Contains("Nova (Lv: 12)", GameHarness.Screen);
            // The Fame tab's first row, then the tap at 480 364, opens a panel with Bob's name.
            GameHarness.Do("click Close", "click Fame", "tap 400 136", "tap 480 364");
            Assert.Contains("label 232 204 496 32 Bob\n", GameHarness.Screen);
        }

        [Fact]
        public void RankingsPageOn()
        {
            City("click gui/button/menu", "frames 30", "click Rank");
            Assert.Contains("Carol", GameHarness.Screen);
            // ">" asks for page 2 of the Rep ranking, and the page label then reads 2/2.
            Assert.Contains("ExecCmd Server_OrderRole Data=Rep |  | 2", GameHarness.Sent("click >", "frames 60"));
            Assert.Contains("2/2", GameHarness.Screen);
            GameHarness.Do("click Arena");
            Assert.Contains("Vega", GameHarness.Screen);
        }
    }
}
