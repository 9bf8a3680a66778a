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
            Assert.Contains("settingsMenu/btnSound/text  \"settings.soundon\"", Display.Show());

            Do("tap btnSound");
            Assert.False(ObscuredPrefs.GetBool("sound"));
            Assert.Contains("settingsMenu/btnSound/text  \"settings.soundoff\"", Display.Show());
        }
    }
}
