/*
 * Tests for the store unlock flow and the shop's card list, driving StartScene through Device's
 * Open and Do helpers. The unlock test runs with and without an owned purchase and checks the
 * saved flag, the last message title and whether the menu closed. The shop test swipes the list up
 * and checks the next item.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using TMPro;
using UnityEngine;
using Xunit;

namespace CardCrawl.Tests
{
    public class ServiceTests : Device
    {
        [Theory]
        [InlineData(false, "androidUnlock.error.title")]
        [InlineData(true, "androidUnlock.restore.title")]
        public void UnlockMenuBuysThroughTheStoreAndOnlyAnOwnedPurchaseUnlocks(bool owned, string message)
        {
            // Cleared first so a title left by an earlier test cannot satisfy the assertion.
            AndroidMessage.lastTitle = null;
            Open();
            Do("tap btnBuilder", "wait 5");
            // Ownership is set after the builder opens but before unlockButton asks the store.
            if (owned) AndroidInAppPurchaseManager.TestSetPurchased(androidStoreManager.UNLOCK);

            Do("tap unlockButton", "wait 1");
            Assert.Equal(owned, ObscuredPrefs.GetBool("androidIsUnlocked"));
            Assert.Equal(message, AndroidMessage.lastTitle);
            Assert.Equal(owned, GameObject.Find("androidUnlockMenu") == null);
        }

        [Fact]
        public void SwipeUpInTheShopShowsTheNextCard()
        {
            Open();
            Do("tap btnShop", "wait 5");
            // A 300-unit upward swipe moves the list from item 0 to item 1.
            TouchDevice.Swipe(GameObject.Find("listMover"), new Vector2(0, 300));
            EngineLoop.Run(2);
            Assert.Equal(1, ObscuredPrefs.GetInt("activeItem"));
            Assert.Equal("cardtype.vanish", GameObject.Find("cardNameText").GetComponent<TMP_Text>().text);
        }
    }
}
