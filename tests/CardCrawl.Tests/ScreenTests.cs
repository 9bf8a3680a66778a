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
        Process server;

        /// <summary>The web servers' stand-in on a free loopback port.</summary>
        string Serve()
        {
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            string exe = Path.Combine(Path.GetDirectoryName(GetType().Assembly.Location), "../../../../../stubs/GameServer/bin/Release/net48/GameServer.exe");
            server = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + port) { UseShellExecute = false, RedirectStandardOutput = true });
            server.StandardOutput.ReadLine();
            return Application.server = "http://127.0.0.1:" + port;
        }

        public override void Dispose()
        {
            if (server != null) server.Kill();
            base.Dispose();
        }

        static T[] All<T>() { return EngineLoop.Objects.SelectMany(go => go.GetComponents<T>()).ToArray(); }

        static string Sprite(string name) { return Display.Find(name).GetComponent<tk2dBaseSprite>().spriteName; }

        [Fact]
        public void CoinTakenIntoAHandGoesToTheGold()
        {
            ObscuredPrefs.SetString("gameMode", "daily");
            ObscuredPrefs.SetString("dailyDeck", "D/4,M/2,M/3,M/5,M/6,M/7");
            SceneManager.LoadScene("GameScene");
            EngineLoop.Run(10);
            Do("drag card(Clone)001 playerLeftHandButton", "wait 3");
            Assert.Equal(4, Game.gold);
            Assert.Equal("4", Text("textPlayerGold"));
        }

        [Fact]
        public void AlchemistsFloatingCardsShowTheDeck()
        {
            ObscuredPrefs.SetInt("activeDealer", 1);
            Do("tap btnPlay", "wait 12");
            Assert.Equal(50, GameObject.Find("floatingCards").GetComponent<floatingCardController>().cards.Count);
        }

        [Fact]
        public void ResultOfAWonRunShowsTheGoldAndAddsItToTheTotals()
        {
            GooglePlayConnection.Instance.Connect();
            Do("tap btnPlay", "wait 10");
            string state = ObscuredPrefs.GetString("gameStatenormal");
            state = Regex.Replace(state, "\"(deck|cardType)\":\"[^\"]*\"", "\"$1\":\"empty\"");
            ObscuredPrefs.SetString("gameStatenormal", Regex.Replace(state, "\"gold\":\"0\"", "\"gold\":\"70\""));
            SceneManager.LoadScene("StartScene");
            Do("wait 1", "tap btnPlay", "wait 15");
            Assert.Equal("70 game.gold", Text("resultText"));
            Assert.Equal(70 + 16 * 2, ObscuredPrefs.GetInt("totalGold"));
            Assert.Equal(1, ObscuredPrefs.GetInt("totalWins"));
            long score = GooglePlayManager.Instance.GetLeaderBoard("LEADERBOARD_ID_NORMAL").GetScore(1, GPBoardTimeSpan.ALL_TIME, GPCollectionType.GLOBAL).LongScore;
            Assert.Equal("2070" + string.Concat(Game.specialCardsList.Select(id => id.ToString("000"))), score.ToString());
        }

        [Fact]
        public void ResultOfALostRunShowsTheCardsLeftAndKeepsTheTotals()
        {
            Do("tap btnPlay", "wait 10");
            for (int i = 0; i < 3; i++) Do("tap deckButton", "wait 8");
            Do("wait 10");
            Assert.Equal("0 game.gold", Text("resultText"));
            Assert.Equal("result.dailyLose" + Game.deck.Count, Text("stateText"));
            Assert.Equal(0, ObscuredPrefs.GetInt("totalGold"));
        }

        [Fact]
        public void ResultOfACustomDungeonShowsItsPickedCards()
        {
            ObscuredPrefs.SetString("gameMode", "custom");
            ObscuredPrefs.SetString("specialCardsSelected", "7,1,2,3,4");
            ObscuredPrefs.SetString("dungeonCards", "M/9,M/9,M/9,M/9,M/9,M/9-S/2,S/2,S/2-empty-H/4,H/4-D/7,D/7");
            ObscuredPrefs.SetString("dungeonPlayer", "5");
            SceneManager.LoadScene("GameScene");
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
            Assert.Equal(75, ObscuredPrefs.GetInt("totalGold"));
            Assert.Equal("1", ObscuredPrefs.GetString("specialCardUnlocked").Split(',')[8]);
            Assert.False(All<collectionItemController>().First(i => i.cardId == 8).transform.Find("pack").gameObject.activeInHierarchy);
        }

        [Fact]
        public void BuilderValueIsPickedWithPlusAndMinus()
        {
            ObscuredPrefs.SetBool("hasDoneBuilderTutorial", true);
            Do("tap btnBuilder", "wait 3");
            Buy();
            Do("tap builderButton", "wait 1", "tap draftButton", "wait 3");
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
            Assert.Equal("1,2,3,4", ObscuredPrefs.GetString("specialCardsSelected"));
            Assert.Throws<System.ArgumentException>(() => Display.Find("ConstructedController/cardSlot0/icon"));
            GameObject sap = All<cardData>().First(c => c.cardType == "sap").gameObject;
            TouchDevice.Drag(sap, Display.Find("slot"));
            Do("wait 3");
            Assert.Equal("1,2,3,4,0", ObscuredPrefs.GetString("specialCardsSelected"));
            Assert.Equal("sap", Sprite("ConstructedController/cardSlot0/icon"));
        }

        [Fact]
        public void BrowserItemStartsItsDungeonAsACustomRun()
        {
            string url = Serve() + "/CardCrawl/dungeons/uploadDungeon.php?info=";
            new WebClient().DownloadString(url + WebUtility.UrlEncode(crypt.EncryptRJ256("Crypt#Ann#M/9,M/9-S/2-empty-H/4-D/7#9#5")));
            Do("tap btnBuilder", "wait 3");
            Buy();
            Do("tap newButton", "wait 3", "tap playButton", "wait 2");
            Assert.Equal("ConstructedScene", SceneManager.GetActiveScene().name);
            Assert.Equal("custom", ObscuredPrefs.GetString("gameMode"));
            Assert.Equal("M/9,M/9-S/2-empty-H/4-D/7", ObscuredPrefs.GetString("dungeonCards"));
            Assert.Equal("9", ObscuredPrefs.GetString("dungeonPlayer"));
        }

        [Fact]
        public void TrophyItemShowsTheDecodedScoreAfterSignIn()
        {
            Serve();
            GooglePlayConnection.Instance.Connect();
            GooglePlayManager.Instance.SubmitScoreById("LEADERBOARD_ID_NORMAL", 2070000001002003004);
            Do("tap btnTrophies", "wait 3");
            Assert.Equal("70 game.gold", Text("userGold"));
            Assert.Equal("potionMorph", Sprite("cardIcon4"));
        }
    }
}
