using System.Linq;
using CardCrawl.Player;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace CardCrawl.Tests
{
    /// <summary>A device started as the player starts it (scene table, StartScene), driven by the player's commands.</summary>
    public abstract class StartedDevice : Device
    {
        protected static void Open(string platform = "android")
        {
            SceneTable.Register(platform);
            SceneManager.LoadScene("StartScene");
            EngineLoop.Run(1);
        }

        /// <summary>Runs player commands ("tap btnShop", "wait 5") and gives the scene they end in.</summary>
        protected static string Do(params string[] commands)
        {
            foreach (string command in commands) Program.Execute(command.Split(' '));
            return SceneManager.GetActiveScene().name;
        }
    }

    public class StartTests : StartedDevice
    {
        [Theory]
        [InlineData("btnPlay", "GameScene", "normal")]
        [InlineData("btnDelve", "GameScene", "delve")]
        [InlineData("btnConstructed", "ConstructedScene", "constructed")]
        [InlineData("btnShop", "ShopScene", "")]
        [InlineData("btnTrophies", "TrophyScene", "")]
        [InlineData("btnQuests", "QuestScene", "")]
        public void StartButtonLoadsItsScene(string button, string scene, string gameMode)
        {
            Open();
            Assert.Equal(scene, Do("tap " + button, "wait 5"));
            Assert.Equal(gameMode, ObscuredPrefs.GetString("gameMode"));
        }

        [Fact]
        public void BuilderButtonOpensTheSelectionWithTheTraderEntrance()
        {
            Open();
            Assert.Equal("BuilderSelectionScene", Do("tap btnBuilder", "wait 5"));
            Assert.True(GameObject.Find("MusicTrader").GetComponent<AudioSource>().isPlaying);
            Assert.False(ObscuredPrefs.GetBool("startTrader"));
        }

        [Theory]
        [InlineData("btnShop", "tap closeButton")]
        [InlineData("btnQuests", "tap QuestController/closeButton")]
        [InlineData("btnTrophies", "tap GameCenterController/closeButton")]
        [InlineData("btnConstructed", "tap ConstructedController/closeButton")]
        [InlineData("btnBuilder", "tap closeBtnSelection")]
        [InlineData("btnPlay", "wait 5;tap btnPause;wait 2;tap btnQuit")]
        public void ScreenClosesBackToStartScene(string button, string close)
        {
            Open();
            Do("tap " + button, "wait 5");
            Assert.Equal("StartScene", Do(close.Split(';').Concat(new[] { "wait 5" }).ToArray()));
            Assert.True(GameObject.Find("StartController"));
        }

        [Fact]
        public void FirstStartWritesThePrefsTheScreensReadAndALaterStartKeepsThem()
        {
            Open();
            string[] unlocked = ObscuredPrefs.GetString("specialCardUnlocked").Split(',');
            Assert.Equal(specialCardTypes.cardTypes.Count, unlocked.Length);
            Assert.True(unlocked.Count(u => u == "1") >= 5);
            Assert.Equal("0,1,2,3,4", ObscuredPrefs.GetString("specialCardsSelected"));
            Assert.Equal("1,0,0", ObscuredPrefs.GetString("unlockedDealers"));
            Assert.Equal("1,0,0,0", ObscuredPrefs.GetString("unlockedAvatars"));
            Assert.True(ObscuredPrefs.GetBool("sound") && ObscuredPrefs.GetBool("music"));

            ObscuredPrefs.SetBool("sound", false);
            Do("tap btnShop", "wait 5", "tap closeButton", "wait 5");
            Assert.False(ObscuredPrefs.GetBool("sound"));
        }
    }
}
