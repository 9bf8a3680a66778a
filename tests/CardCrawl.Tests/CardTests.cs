/*
 * Checks how cards come out of two paths: a daily deal from deck codes, made by DragTests.Deal,
 * and the constructed screen, opened from the start screen once every special card is marked
 * unlocked.
 */
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using TMPro;
using UnityEngine;
using Xunit;

namespace CardCrawl.Tests
{
    public class CardTests : Device
    {
        [Fact]
        public void DealtCardsAreSetUpFromTheDeckCodes()
        {
            DragTests.Deal("M/7,buff,headhunt/10,sap");
            // Sorting by x puts the cards in screen order, which is the order the code string
            // lists them.
            cardData[] dealt = GameObject.FindGameObjectsWithTag("card").Select(c => c.GetComponent<cardData>()).OrderBy(c => c.transform.position.x).ToArray();
            // a special card brings its own value unless the code gives one; the headhunt shows its gold for the kills so far
            Assert.Equal(new[] { "M 7 7", "buff 3 3", "headhunt 10 0", "sap 0 " }, dealt.Select(c => c.cardType + " " + c.amount + " " + c.transform.Find("numberTop").GetComponent<TMP_Text>().text));
            // Only the plain M/7 is not special.
            Assert.Equal(new[] { false, true, true, true }, dealt.Select(c => c.specialCard));
        }

        [Fact]
        public void ConstructedListsEachUnlockedSpecialCard()
        {
            Open();
            // Writes one "1" per entry of cardTypes, comma-joined, so every type reads as
            // unlocked.
            ObscuredPrefs.SetString("specialCardUnlocked", string.Join(",", specialCardTypes.cardTypes.Select(t => "1")));
            Do("tap btnConstructed", "wait 5");
            cardData[] cards = GameObject.FindGameObjectsWithTag("card").Select(c => c.GetComponent<cardData>()).ToArray();
            // The found cards are not sorted, so this relies on the find order following the
            // listing.
            Assert.Equal(specialCardTypes.cardTypes, cards.Select(c => c.cardType));
            Assert.All(cards, c => Assert.True(c.specialCard));
        }
    }
}
