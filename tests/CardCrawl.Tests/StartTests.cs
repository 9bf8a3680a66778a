using System.Linq;
using CardCrawl.Player;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace CardCrawl.Tests
{
    public class StartTests : Device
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
