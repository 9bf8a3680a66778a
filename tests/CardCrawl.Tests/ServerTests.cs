/*
 * Integration tests for the game's online features. Each ServerTests instance starts a separate
 * server process on a free loopback port, points Application.server at it and loads the start
 * scene, and Dispose kills that process. Tests drive the game through Run, which feeds text
 * commands to Program.Execute and advances the engine loop between them, then read scene text,
 * prefs and the cards on the table. Score posts other players' daily results straight to the
 * server by HTTP GET before the game asks for them. OfflineTests loads the same scene without
 * starting a server, so the online screens show their errors.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using CardCrawl.Player;
using CodeStage.AntiCheat.ObscuredTypes;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace CardCrawl.Tests
{
    /// <summary>The jobs that talk to the game's web servers, against the server stand-in on a free loopback port.</summary>
    public class ServerTests : Device
    {
        /// <summary>
        /// The server process owned by this test instance; its standard output is redirected so the
        /// constructor can wait for its ready line.
        /// </summary>
        readonly Process server;

        public ServerTests()
        {
            // Binding port 0 lets the OS pick a free port; the listener is stopped at once so the
            // server process can bind that same port.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            // Five "../" steps climb from the test assembly's folder to reach the server build.
            string exe = Path.Combine(Path.GetDirectoryName(typeof(ServerTests).Assembly.Location), "../../../../../stubs/GameServer/bin/Release/net48/GameServer.exe");
            // The exe path is quoted so spaces in it survive, and the port is the only other
            // argument.
            server = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + port) { UseShellExecute = false, RedirectStandardOutput = true });
            // Blocks until the server prints its first line, so no test sends a request before it
            // listens; any other first line fails construction.
            Assert.Equal("listening on " + port, server.StandardOutput.ReadLine());
            // All game requests and Score build their URLs from this value.
            Application.server = "http://127.0.0.1:" + port;
            SceneTable.Register("android");
            SceneManager.LoadScene("StartScene");
        }

        public override void Dispose()
        {
            // Ends the process started in the constructor before the base cleanup runs.
            server.Kill();
            server.Dispose();
            base.Dispose();
        }

        /// <summary>Runs the player's commands, three seconds apart.</summary>
        internal static void Run(params string[] commands)
        {
            // A one-second step comes first so the loaded scene settles; with no commands Run does
            // only this step, which the yesterday test relies on.
            EngineLoop.Run(1);
            foreach (string command in commands)
            {
                // Commands are split on spaces, so "type dungeonNameInput Crypt" becomes a verb, a
                // target and the text.
                Program.Execute(command.Split(' '));
                EngineLoop.Run(3);
            }
        }

        /// <summary>
        /// Table cards are the card-tagged objects whose direct parent is named table; their
        /// cardData components come back in find order.
        /// </summary>
        static cardData[] Table() { return GameObject.FindGameObjectsWithTag("card").Where(c => c.transform.parent.name == "table").Select(c => c.GetComponent<cardData>()).ToArray(); }

        // another player's score for the day, as their game uploads it
        static void Score(DateTime day, string id, string name, int score, string result)
        {
            // The date is sent without zero padding, so month 3 day 7 becomes 3-7, not 03-07.
            new WebClient().DownloadString(Application.server + "/CardCrawl/Daily/insertDailyDeckHighscore.php?id=" + id + "&username=" + name
                + "&score=" + score + "&date=" + day.Year + "-" + day.Month + "-" + day.Day + "&result=" + result);
        }

        [Fact]
        public void SharedDungeonIsInTheNewListIsFoundBySearchAndPlays()
        {
            ObscuredPrefs.SetBool("hasDoneBuilderTutorial", true);
            Run("tap btnBuilder");
            Assert.Throws<ArgumentException>(() => Run("tap draftButton")); // the draft slots open only through the licensed builder button
            // Marking the unlock purchase as owned lets unlockButton succeed, after which
            // builderButton opens the draft slots.
            AndroidInAppPurchaseManager.TestSetPurchased(androidStoreManager.UNLOCK);
            Run("tap unlockButton", "tap builderButton", "tap draftButton");
            // i % 5 cycles the five add buttons, so each card kind is added five times for 25
            // cards, the count the list entry shows later.
            for (int i = 0; i < 25; i++) Run("tap " + new[] { "addMonsterButton", "addSwordButton", "addShieldButton", "addPotionButton", "addCoinButton" }[i % 5]);
            // a won playtest marks the draft complete (playtestMenuController), which opens the share button
            ObscuredPrefs.SetBool("isComplete0", true);
            Run("tap closeBtn", "tap builderButton", "tap draftButton", "tap builderButton",
                "type dungeonNameInput Crypt", "type creatorNameInput Hero", "tap button", "tap tweetButton");
            Assert.Equal("Check out my new Dungeon Deck for @CardCrawl with this ID: 1", AndroidSocialGate.shares.Last().message);
            Run("tap closeButton");

            Assert.Equal("Crypt", Text("DungeonSelectionController/scrollUI/Content/selectionItem(Clone)/dungeonNameText"));
            Assert.Equal("25", Text("DungeonSelectionController/scrollUI/Content/selectionItem(Clone)/cardText"));
            // The shared dungeon got ID 1, so searching 2 finds nothing and shows the error key,
            // while 1 finds the Hero entry.
            Run("tap searchButton", "type searchInput 2", "tap searchSearchButton");
            Assert.Equal("search.error", Text("searchErrorText"));
            Run("type searchInput 1", "tap searchSearchButton");
            Assert.Equal("Hero", Text("DungeonSelectionController/searchBox/selectionItem(Clone)/creatorText"));

            Run("tap playButton", "tap playButton", "wait 5");
            Assert.Equal("GameScene", SceneManager.GetActiveScene().name);
            Assert.Equal("custom", ObscuredPrefs.GetString("gameMode"));
            // Starting the custom dungeon deals four cards to the table.
            Assert.Equal(4, Table().Length);
        }

        [Fact]
        public void DailyDungeonIsDownloadedDecryptedAndDealtFromTheTop()
        {
            Run("tap btnDaily", "type TextInput Hero", "tap button", "wait 5");

            Assert.Equal("daily", ObscuredPrefs.GetString("gameMode"));
            string[] deck = ObscuredPrefs.GetString("dailyDeck").Split(',');
            // The last code must hold no NUL characters left over from decryption.
            Assert.DoesNotContain('\0', deck.Last());
            Assert.Equal(54, deck.Length);
            // Five of the 54 codes are special card types.
            Assert.Equal(5, deck.Count(specialCardTypes.cardTypes.Contains));
            // The four table cards must be the first four deck codes; both sides are sorted so
            // deal order does not matter.
            Assert.Equal(deck.Take(4).OrderBy(c => c), Table().Select(Code).OrderBy(c => c));
        }

        [Fact]
        public void DailyScoreIsUploadedAndShownInTheHighscores()
        {
            // Rival's score for today is posted before the daily starts, so the result list shows
            // it.
            Score(DateTime.UtcNow, "rival", "Rival", 40, "win");
            ObscuredPrefs.SetString("username", "Hero");
            ObscuredPrefs.SetString("ID", "hero");
            Run("tap btnDaily");
            // monsters onto the player, other cards to the discard, the knife when only special cards are left
            for (int i = 0; i < 60 && !GameObject.Find("dailyResultMenu"); i++)
            {
                // A monster is preferred; if none is on the table any non-special card is taken,
                // and if neither exists the deck is tapped.
                cardData card = Table().FirstOrDefault(c => c.cardType == "M") ?? Table().FirstOrDefault(c => !c.specialCard);
                if (card) TouchDevice.Drag(card.gameObject, Display.Find(card.cardType == "M" ? "playerButton" : "discard"));
                else Run("tap deckButton");
                // Each move gets four seconds before the table is read again.
                EngineLoop.Run(4);
            }

            Assert.Equal("Rival", Text("Scaler/dailyResultMenu/content/dailyResultListItem(Clone)/userName"));
            Run("tap Scaler/dailyResultMenu/button", "tap btnTrophies", "tap dailyButton");
            Assert.Equal("40", Text("Scaler/dailyHighscoreMenu/content/dailyResultListItem(Clone)/userScore"));
            // The state text reports that the player died in today's daily.
            Assert.Equal("trophy.daily.died", Text("Scaler/dailyHighscoreMenu/stateText"));
        }

        [Fact]
        public void YesterdaysResultsShowWhenTheGameStarts()
        {
            // All three scores are for the previous UTC day, which the start scene shows as
            // yesterday's results.
            DateTime yesterday = DateTime.UtcNow.AddDays(-1);
            Score(yesterday, "rival", "Rival", 50, "win");
            Score(yesterday, "hero", "Hero", 30, "win");
            Score(yesterday, "other", "Other", 10, "loose");
            ObscuredPrefs.SetString("username", "Hero");
            ObscuredPrefs.SetString("ID", "hero");
            Run();

            // Winners are ranked by score, highest first, and the "loose" result is left out of
            // the list but counted as lost: 3 players, 2 won, 1 lost.
            Assert.Equal("1. $50 Rival\n2. $30 Hero\n", Text("resultText"));
            Assert.Equal("3 start.players\n2 start.won\n1 start.lost", Text("statsText"));
        }
    }

    /// <summary>
    /// No server is started here, so each online screen tested shows its error key.
    /// </summary>
    public class OfflineTests : Device
    {
        [Fact]
        public void WithoutTheServerTheDailyDungeonAndTheBrowserShowTheirError()
        {
            SceneTable.Register("android");
            SceneManager.LoadScene("StartScene");
            ServerTests.Run("tap btnDaily");
            Assert.Equal("start.ineterror", Text("Scaler/dailyErrorMenu/text"));
            ServerTests.Run("tap Scaler/dailyErrorMenu/button", "tap btnBuilder");
            Assert.Equal("selection.fail", Text("errorText"));
            // The unlock menu is closed first; bestButton then fails with the same key.
            ServerTests.Run("tap Scaler/androidUnlockMenu/closeButton", "tap bestButton");
            Assert.Equal("selection.fail", Text("errorText"));
        }
    }
}
