using System;
using CardCrawl.Player;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using Xunit;

namespace CardCrawl.Tests
{
    public class PluginTests : Device
    {
        // The settings menu of each platform: TMP_Text labels on android and ios, tk2dTextMesh on amazon.
        [Theory]
        [InlineData("android", typeof(settingsControllerAndroid))]
        [InlineData("ios", typeof(settingsController))]
        [InlineData("amazon", typeof(settingsControllerAmazon))]
        public void SettingsSoundButtonWritesThePrefAndItsText(string platform, Type menu)
        {
            Open(platform);
            Do("tap btnSettings", "wait 2");
            Assert.Contains(GameObject.Find("settingsMenu").GetComponents<MonoBehaviour>(), c => c.GetType() == menu);
            // Display.Show dumps each text as its path, two spaces, then the quoted text; sound
            // starts on.
            Assert.Contains("settingsMenu/btnSound/text  \"settings.soundon\"", Display.Show());

            Do("tap btnSound");
            Assert.False(ObscuredPrefs.GetBool("sound"));
            Assert.Contains("settingsMenu/btnSound/text  \"settings.soundoff\"", Display.Show());
        }

        // Amazon's username menu shows the old name in its tk2dTextMesh "pretext"; empty input keeps it.
        [Fact]
        public void AmazonSettingsChangeTheUsername()
        {
            ObscuredPrefs.SetString("username", "Hero");
            Open("amazon");
            Do("tap btnSettings", "wait 2", "tap btnUsername", "wait 3");
            Assert.Equal("Hero", Display.Find("pretext").GetComponent<tk2dTextMesh>().text);

            // Confirming with no input keeps the old name.
            Do("tap usernameMenu(Clone)/button", "wait 1");
            Assert.Equal("Hero", ObscuredPrefs.GetString("username"));

            Do("tap btnUsername", "wait 3");
            // Only letters and digits are kept: "Bob Smith-99" becomes "BobSmith99".
            Program.Execute(new[] { "type", "TextInput", "Bob Smith-99" });
            Do("tap usernameMenu(Clone)/button", "wait 1");
            Assert.Equal("BobSmith99", ObscuredPrefs.GetString("username"));

            // a name of no letter or digit keeps the old one; typing into what takes no text is refused
            Do("tap btnUsername", "wait 3");
            // Typing into an object that takes no text throws ArgumentException.
            Assert.Throws<ArgumentException>(() => Program.Execute(new[] { "type", "SceneTransitionManager", "Bob" }));
            Program.Execute(new[] { "type", "TextInput", "!?!" });
            Do("tap usernameMenu(Clone)/button", "wait 1");
            Assert.Equal("BobSmith99", ObscuredPrefs.GetString("username"));
        }
    }
}
