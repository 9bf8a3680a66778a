/*
 * Tests that start-screen buttons open their screens and that each screen returns to StartScene.
 * Do returns the active scene name after its commands, which the assertions compare. Each close
 * string may hold several commands separated by semicolons; they are split and a five-second wait
 * is appended so the scene change finishes before the check.
 */
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using Xunit;

namespace CardCrawl.Tests
{
    public class StartTests : Device
    {
        [Fact]
        public void BuilderButtonOpensTheSelectionWithTheTraderEntrance()
        {
            Open();
            Assert.Equal("BuilderSelectionScene", Do("tap btnBuilder", "wait 5"));
            // The trader music must already be playing when the builder selection opens.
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
    }
}
