using System;
using System.Collections.Generic;
using System.Linq;
using CardCrawl.Player;
using CodeStage.AntiCheat.ObscuredTypes;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace CardCrawl.Tests
{
    /// <summary>Cards played by dragging them in GameScene. A daily run deals its deck in the order given.</summary>
    public class DragTests : Device
    {
        const string filler = ",M/2,M/2,M/2,M/2,M/2,M/2";

        internal static void Deal(string deck)
        {
            SceneTable.Register("android");
            ObscuredPrefs.SetString("gameMode", "daily");
            ObscuredPrefs.SetString("dailyDeck", deck + filler);
            ObscuredPrefs.SetString("fixedDailyTime", DateTime.Now.ToString());
            SceneManager.LoadScene("GameScene");
            EngineLoop.Run(10);
        }

        /// <summary>The first card on the screen showing that code ("M/5", "sap").</summary>
        static GameObject Card(string code)
        {
            return GameObject.FindGameObjectsWithTag("card").Select(go => go.GetComponent<cardData>())
                .FirstOrDefault(c => Code(c) == code)?.gameObject;
        }

        /// <summary>Drags the card onto a card, an object of the table, or nothing (null).</summary>
        static void Drag(string card, string target)
        {
            TouchDevice.Drag(Card(card), target == null ? null : Card(target) ?? Display.Find(target));
            EngineLoop.Run(4);
        }

        [Fact]
        public void HandsTakeCardsAndTheShieldInAHandBlocks()
        {
            Deal("C/5,D/6,M/3,M/9");
            Drag("C/5", "playerLeftHandButton");
            Drag("D/6", "playerRightHandButton");
            Assert.Equal("6", Text("textPlayerGold"));

            Drag("M/3", "C/5");
            Assert.NotNull(Card("C/2"));
            Assert.Null(Card("M/3"));
            Assert.Equal("13/13", Text("textPlayerHp"));
        }

        [Fact]
        public void MonsterDroppedOnThePlayerHurtsHim()
        {
            Deal("M/4,S/2,C/3,D/2");
            Drag("M/4", "playerButton");
            Assert.Equal("9/13", Text("textPlayerHp"));
            Assert.Null(Card("M/4"));
        }

        [Fact]
        public void ShopBoxBuysItemsButNoMonster()
        {
            Deal("S/4,M/3,D/2,H/5");
            Drag("S/4", "discard");
            Assert.Equal("4", Text("textPlayerGold"));
            Assert.Null(Card("S/4"));

            Drag("M/3", "discard");
            Assert.Equal("4", Text("textPlayerGold"));
            Assert.NotNull(Card("M/3"));
        }

        [Fact]
        public void SwordInAHandKillsOrWoundsTheMonster()
        {
            Deal("S/5,M/3,S/2,M/6");
            Drag("S/5", "playerLeftHandButton");
            Drag("S/5", "M/3");
            Assert.Null(Card("M/3"));
            Assert.Null(Card("S/5"));

            Drag("S/2", "playerRightHandButton");
            Drag("S/2", "M/6");
            Assert.NotNull(Card("M/4"));
            Assert.Null(Card("S/2"));
            Assert.Equal("13/13", Text("textPlayerHp"));
        }

        [Fact]
        public void CardThatNothingTakesGoesBackAndTheTableStaysPlayable()
        {
            Deal("M/5,S/3,H/4,D/2");
            Display.Find("playerButton").transform.localPosition = new Vector3(0, -600, 0);
            Vector3 place = Card("H/4").transform.localPosition;
            Drag("H/4", "playerButton");
            Assert.Equal(place.y, Card("H/4").transform.localPosition.y);

            Drag("S/3", "M/5");
            Drag("M/5", "playerLeftHandButton");
            Drag("D/2", null);
            Assert.True(new[] { "M/5", "S/3", "H/4", "D/2" }.All(code => Card(code)));
            Assert.Equal("13/13", Text("textPlayerHp"));

            Drag("D/2", "playerLeftHandButton");
            Assert.Equal("2", Text("textPlayerGold"));
        }

        [Fact]
        public void SpecialCardInAHandIsPlayedOnItsTarget()
        {
            Deal("M/5,leech,M/4,S/2");
            Drag("M/5", "playerButton");
            Drag("leech", "playerLeftHandButton");
            Drag("leech", "playerButton");
            Assert.NotNull(Card("leech"));

            Drag("leech", "M/4");
            Assert.Equal("12/13", Text("textPlayerHp"));
            Assert.Null(Card("leech"));
        }

        public static IEnumerable<object[]> Specials() { return specialCardTypes.cardTypes.Select(name => new object[] { name }); }

        [Theory, MemberData(nameof(Specials))]
        public void EverySpecialCardIsPlayedOnThePlayerOrACard(string name)
        {
            // a daily deck holds five specials, as its result screen shows
            Deal(name + ",M/5,M/3,H/4," + string.Join(",", specialCardTypes.cardTypes.Where(other => other != name).Take(4)));
            Drag(name, "playerLeftHandButton");
            Drag(name, "playerButton");
            EngineLoop.Run(8);
            if (Card(name)) Drag(name, "M/5");
            EngineLoop.Run(8);
            Assert.Null(Card(name));
        }
    }
}
