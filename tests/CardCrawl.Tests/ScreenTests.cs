/*
 * Tests of the shop, collection, quest, builder, constructed, statistics, trophy and result
 * screens, each driven from the start screen that Tavern opens. Most tests preset prefs or edit a
 * saved game state, tap through to a screen, then read prefs, sprite names, texts or component
 * fields. Serve starts a separate stub game-server process on a free loopback port and points
 * Application.server at it; Dispose kills that process before the base cleanup. All and Sprite
 * read components from the scene by component type or by path.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using CardCrawl.Player;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace CardCrawl.Tests
{
    /// <summary>The item and result components, each doing its job on the screen that uses it.</summary>
    public class ScreenTests : Tavern
    {
        /// <summary>
        /// Set only by Serve and killed in Dispose; it stays null in tests that do not call Serve.
        /// </summary>
        Process server;

        /// <summary>The web servers' stand-in on a free loopback port.</summary>
        string Serve()
        {
            // Binding to port 0 makes the system pick a free port; the listener is stopped
            // straight away so the stub can bind that port itself.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            // The stub's path is resolved relative to the folder of the test assembly, and the
            // stub is run under mono.
            string exe = Path.Combine(Path.GetDirectoryName(GetType().Assembly.Location), "../../../../../stubs/GameServer/bin/Release/net48/GameServer.exe");
            server = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + port) { UseShellExecute = false, RedirectStandardOutput = true });
            // Blocks until the server writes its first line, so the URL is handed out only after
            // the process has produced output.
            server.StandardOutput.ReadLine();
            return Application.server = "http://127.0.0.1:" + port;
        }

        public override void Dispose()
        {
            // Kill comes before base.Dispose.
            if (server != null) server.Kill();
            base.Dispose();
        }

        /// <summary>
        /// Collects every component of type T on every object the engine loop holds, so tests can
        /// pick objects by a field value rather than by path.
        /// </summary>
        static T[] All<T>() { return EngineLoop.Objects.SelectMany(go => go.GetComponents<T>()).ToArray(); }

        static string Sprite(string name) { return Display.Find(name).GetComponent<tk2dBaseSprite>().spriteName; }

        [Fact]
        public void AlchemistsFloatingCardsShowTheDeck()
        {
            // Dealer 1 is active, and the second entry of unlockedDealers marks it as unlocked.
            ObscuredPrefs.SetInt("activeDealer", 1);
            ObscuredPrefs.SetString("unlockedDealers", "1,1,0");
            Do("tap btnPlay", "wait 12");
            Assert.Equal(50, GameObject.Find("floatingCards").GetComponent<floatingCardController>().cards.Count);
        }

        [Fact]
        public void LockedDealerShownOnTheQuestScreenDoesNotDeal()
        {
            // The unlock menu is closed without buying, so the dealer is shown on the quest screen
            // while still locked.
            Do("tap btnQuests", "wait 3", "tap Scaler/androidUnlockMenu/closeButton", "wait 2", "tap handR", "wait 2", "tap QuestController/closeButton", "wait 3");
            Assert.Equal(1, ObscuredPrefs.GetInt("activeDealer"));
            Do("tap btnPlay", "wait 12");
            // The pref now names dealer 1, but the run itself deals with dealer 0 and has no
            // floating cards.
            Assert.Equal(0, Game.activeDealer);
            Assert.Empty(GameObject.Find("floatingCards").GetComponent<floatingCardController>().cards);
        }

        [Fact]
        public void ResultOfAWonRunShowsTheGoldAndAddsItToTheTotals()
        {
            GooglePlayConnection.Instance.Connect();
            Do("tap btnPlay", "wait 10");
            string state = ObscuredPrefs.GetString("gameStatenormal");
            // Every deck and cardType value in the saved state is set to empty, and its gold is
            // raised from 0 to 70, so the resumed run has nothing left and ends as a win.
            state = Regex.Replace(state, "\"(deck|cardType)\":\"[^\"]*\"", "\"$1\":\"empty\"");
            ObscuredPrefs.SetString("gameStatenormal", Regex.Replace(state, "\"gold\":\"0\"", "\"gold\":\"70\""));
            SceneManager.LoadScene("StartScene");
            Do("wait 1", "tap btnPlay", "wait 15");
            Assert.Equal("70 game.gold", Text("resultText"));
            Assert.Equal(70 + 16 * 2, ObscuredPrefs.GetInt("totalGold"));
            Assert.Equal(1, ObscuredPrefs.GetInt("totalWins"));
            long score = GooglePlayManager.Instance.GetLeaderBoard("LEADERBOARD_ID_NORMAL").GetScore(1, GPBoardTimeSpan.ALL_TIME, GPCollectionType.GLOBAL).LongScore;
            // The score is 2070 followed by each special card id padded to three digits; for
            // example, ids 1 and 12 would give 2070001012.
            Assert.Equal("2070" + string.Concat(Game.specialCardsList.Select(id => id.ToString("000"))), score.ToString());
        }

        [Fact]
        public void ResultOfALostRunShowsTheCardsLeftAndKeepsTheTotals()
        {
            Do("tap btnPlay", "wait 10");
            // Three skips in a row end the run in a loss.
            for (int i = 0; i < 3; i++) Do("tap deckButton", "wait 8");
            Do("wait 10");
            Assert.Equal("0 game.gold", Text("resultText"));
            // The lose text key has the number of cards still in the deck appended to it.
            Assert.Equal("result.dailyLose" + Game.deck.Count, Text("stateText"));
            Assert.Equal(0, ObscuredPrefs.GetInt("totalGold"));
        }

        [Fact]
        public void StatisticsShowTheGamesPlayedAndCloseBackToAWorkingMenu()
        {
            // Quitting a run from the pause menu counts as one game played and lost.
            Do("tap btnPlay", "wait 10", "tap btnPause", "wait 2", "tap btnQuit", "wait 5");
            Do("tap btnSettings", "wait 2", "tap btnStatistic", "wait 3");
            Assert.Equal("statistic.total: 1 statistic.played, 0 statistic.won, 1 statistic.lost", Text("Scaler/UI/statisticMenu/total"));
            Assert.Equal("statistic.normal: 1 statistic.played, 0 statistic.won, 1 statistic.lost", Text("Scaler/UI/statisticMenu/normal"));
            Assert.Equal("statistic.delve: 0 statistic.played, 0 statistic.won, 0 statistic.lost", Text("Scaler/UI/statisticMenu/delve"));
            Do("tap btnClose", "wait 2");
            // Do returns the name of the loaded scene, which shows that the menu still works after
            // the statistics screen is closed.
            Assert.Equal("GameScene", Do("tap btnDelve", "wait 3"));
        }

        [Fact]
        public void ResumedDailyRunShowsItsSpecialCardsAtTheEnd()
        {
            ObscuredPrefs.SetString("gameMode", "daily");
            ObscuredPrefs.SetString("dailyDeck", "M/7,C/5,M/4,D/4,sap,vanish,leech,trade,swap,S/6,H/3,M/2");
            ObscuredPrefs.SetString("fixedDailyTime", DateTime.Now.ToString());
            SceneManager.LoadScene("GameScene");
            Do("wait 10");
            // Loading the scene a second time resumes the saved daily run instead of dealing a new
            // one.
            SceneManager.LoadScene("GameScene");
            Do("wait 10");
            for (int i = 0; i < 3; i++) Do("tap deckButton", "wait 8");
            Do("wait 10");
            GameObject[] icons = GameObject.Find("dailyResultMenu").GetComponent<dailyResultController>().cardIcons;
            // The result icons list the five special cards of the daily deck, in the order they
            // appear in the deck.
            Assert.Equal(new[] { "sap", "vanish", "leech", "trade", "swap" }, icons.Select(icon => icon.GetComponent<tk2dBaseSprite>().spriteName));
        }

        [Fact]
        public void ResultOfACustomDungeonShowsItsPickedCards()
        {
            ObscuredPrefs.SetString("gameMode", "custom");
            ObscuredPrefs.SetString("specialCardsSelected", "7,1,2,3,4");
            ObscuredPrefs.SetString("dungeonCards", "M/9,M/9,M/9,M/9,M/9,M/9-S/2,S/2,S/2-empty-H/4,H/4-D/7,D/7");
            ObscuredPrefs.SetString("dungeonPlayer", "5");
            SceneManager.LoadScene("GameScene");
            // With 5 health, one skip is enough to lose the run.
            Do("wait 10", "tap deckButton", "wait 20");
            Assert.Equal("0 game.gold", Text("Scaler/customResultMenu/resultText"));
            Assert.Equal("steal", Sprite("Scaler/customResultMenu/cardIcon4"));
        }

        [Fact]
        public void ShopItemUnlocksItsCardForGold()
        {
            ObscuredPrefs.SetInt("activeItem", 8);
            ObscuredPrefs.SetInt("totalGold", 200);
            Do("tap btnShop", "wait 2", "tap unlockArea/key", "wait 4");
            // Unlocking the card costs 125 gold, taking the total from 200 down to 75.
            Assert.Equal(75, ObscuredPrefs.GetInt("totalGold"));
            // The unlock flags are indexed by card id, so entry 8 belongs to the active item.
            Assert.Equal("1", ObscuredPrefs.GetString("specialCardUnlocked").Split(',')[8]);
            // The unlocked collection item hides its pack child.
            Assert.False(All<collectionItemController>().First(i => i.cardId == 8).transform.Find("pack").gameObject.activeInHierarchy);
        }

        [Fact]
        public void BuilderValueIsPickedWithPlusAndMinus()
        {
            ObscuredPrefs.SetBool("hasDoneBuilderTutorial", true);
            Do("tap btnBuilder", "wait 3");
            Buy();
            Do("tap builderButton", "wait 1", "tap draftButton", "wait 3");
            // Two presses up and one down leave the value at 2, and adding the monster copies that
            // value to monsterValueText.
            Do("tap BuilderController/monsterCard/plusButton", "tap BuilderController/monsterCard/plusButton", "tap BuilderController/monsterCard/minusButton", "tap addMonsterButton");
            Assert.Equal("2", Text("BuilderController/monsterCard/valueText"));
            Assert.Equal("2", Text("monsterValueText"));
        }

        [Fact]
        public void ConstructedSlotIsFreedByATapAndFilledByPickingACard()
        {
            Do("tap btnConstructed");
            Buy();
            Do("tap cardSlot0", "wait 1");
            // Freeing slot 0 removes its id from the selection list.
            Assert.Equal("1,2,3,4", ObscuredPrefs.GetString("specialCardsSelected"));
            Assert.Throws<ArgumentException>(() => Display.Find("ConstructedController/cardSlot0/icon"));
            GameObject sap = All<cardData>().First(c => c.cardType == "sap").gameObject;
            TouchDevice.Drag(sap, Display.Find("slot"));
            Do("wait 3");
            // The picked card's id is added to the end of the list, even though its icon goes into
            // slot 0.
            Assert.Equal("1,2,3,4,0", ObscuredPrefs.GetString("specialCardsSelected"));
            Assert.Equal("sap", Sprite("ConstructedController/cardSlot0/icon"));
        }

        [Fact]
        public void QuestScreenUnlocksADealerWhoseTwoQuestsAreDone()
        {
            ObscuredPrefs.SetBool("dealerQuestTopDone1", true);
            ObscuredPrefs.SetBool("dealerQuestBottomDone1", true);
            Do("tap btnQuests", "wait 3", "tap handR", "wait 1", "tap questBoxDealerButton", "wait 2");
            // Without the full version, the tap leaves the dealer locked even though both of its
            // quests are done.
            Assert.Equal("1,0,0", ObscuredPrefs.GetString("unlockedDealers"));
            Buy();
            Do("tap questBoxDealerButton", "wait 3");
            // After buying, the same tap unlocks the second dealer and makes it the active one.
            Assert.Equal("1,1,0", ObscuredPrefs.GetString("unlockedDealers"));
            Assert.Equal(1, ObscuredPrefs.GetInt("activeDealer"));
        }

        [Fact]
        public void QuestScreenPutsTheAndroidInFrontOfTheFirstAvatarWhenTurnedOn()
        {
            ObscuredPrefs.SetString("unlockedAvatars", "1,1,0,0");
            ObscuredPrefs.SetInt("activeAvatar", 1);
            Do("tap btnQuests", "wait 3");
            Buy();
            // The android avatar is the third item in the avatar list.
            GameObject first = Display.Find("avatarList/avatarItem(Clone)"), android = Display.Find("avatarList/avatarItem(Clone)[2]");
            float front = first.transform.localPosition.x;
            Do("tap avatarList/avatarItem(Clone)[2]");
            Assert.True(ObscuredPrefs.GetBool("androidActive"));
            // Turned on, the android takes the first avatar's x position; turned off, the first
            // avatar moves back to that position.
            Assert.Equal(front, android.transform.localPosition.x);
            Do("tap avatarList/avatarItem(Clone)[2]");
            Assert.Equal(front, first.transform.localPosition.x);
        }

        [Fact]
        public void TrophyItemShowsTheDecodedScoreAfterSignIn()
        {
            // The trophy screen talks to the server, so the stub must be running before the score
            // is submitted.
            Serve();
            GooglePlayConnection.Instance.Connect();
            // The submitted score has the same layout as the score checked after a won run, so the
            // screen has to split it back into gold and card ids.
            GooglePlayManager.Instance.SubmitScoreById("LEADERBOARD_ID_NORMAL", 2070000001002003004);
            Do("tap btnTrophies", "wait 3");
            Assert.Equal("70 game.gold", Text("userGold"));
            Assert.Equal("potionMorph", Sprite("cardIcon4"));
        }
    }
}
