using System.Collections.Generic;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using Xunit;

namespace CardCrawl.Tests
{
    public class CardTests : Device
    {
        [Fact]
        public void DealtCardsAreSetUpFromTheDeckCodes()
        {
            Open();
            Random.InitState(4); // a delve deck with a special card in the first room (a normal deck has its first at the tenth card)
            Do("tap btnDelve", "wait 0.5");
            List<string> codes = GameObject.Find("GameController").GetComponent<gameController>().deck.Take(4).ToList();

            Do("wait 8");
            List<string> dealt = GameObject.FindGameObjectsWithTag("card").Select(c => Code(c.GetComponent<cardData>())).ToList();
            Assert.Equal(codes.OrderBy(c => c), dealt.OrderBy(c => c));
            Assert.Contains(dealt, specialCardTypes.cardTypes.Contains);
        }

        [Fact]
        public void ConstructedListsEachUnlockedSpecialCard()
        {
            Open();
            ObscuredPrefs.SetString("specialCardUnlocked", string.Join(",", specialCardTypes.cardTypes.Select(t => "1")));
            Do("tap btnConstructed", "wait 5");
            cardData[] cards = GameObject.FindGameObjectsWithTag("card").Select(c => c.GetComponent<cardData>()).ToArray();
            Assert.Equal(specialCardTypes.cardTypes, cards.Select(c => c.cardType));
            Assert.All(cards, c => Assert.True(c.specialCard));
        }
    }
}
