/*
 * Tests that play each game mode from the start screen and check the room it deals. Tavern opens
 * the start screen for every test and gives the shared helpers: Game finds the live controller,
 * Table reads the cards lying on the table as deck codes, and Buy unlocks the full version. Each
 * test sets any prefs the mode reads, drives the screen with scripted taps, drags and waits
 * through Do, then compares the table, the on-screen texts and the controller's deck against
 * expected values.
 */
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
    /// <summary>The device on the start screen, played with the player's commands.</summary>
    public abstract class Tavern : Device
    {
        protected Tavern()
        {
            // xUnit builds a new instance for every test, so each test body starts on a freshly
            // opened start screen.
            Open();
        }

        /// <summary>
        /// Looked up again on every access, so it finds the controller of whatever scene is loaded
        /// now; if no GameController object exists, GameObject.Find gives null and the GetComponent
        /// call throws.
        /// </summary>
        protected static gameController Game { get { return GameObject.Find("GameController").GetComponent<gameController>(); } }

        /// <summary>The cards on the table as deck codes.</summary>
        protected static List<string> Table()
        {
            // Only cards whose parent is named table count, so cards in the hands, the deck or the
            // discard are left out; assertions that compare whole lists depend on the order in
            // which the tagged objects are returned.
            return GameObject.FindGameObjectsWithTag("card").Where(go => go.transform.parent.name == "table")
                .Select(go => Code(go.GetComponent<cardData>())).ToList();
        }

        /// <summary>The full version, bought through the unlock menu that the screen opened.</summary>
        protected static void Buy()
        {
            // The purchase is marked as done first, so the tap on unlockButton that follows finds
            // the full version already bought; the first wait gives the unlock menu time to
            // appear.
            AndroidInAppPurchaseManager.TestSetPurchased(androidStoreManager.UNLOCK);
            Do("wait 1", "tap unlockButton", "wait 1");
        }
    }

    /// <summary>
    /// Each test starts a run in one mode and checks that a room of four cards is dealt, along with
    /// that mode's own state.
    /// </summary>
    public class ModeTests : Tavern
    {
        [Fact]
        public void NormalRunIsDealtFromTheFullDeck()
        {
            Do("tap btnPlay", "wait 10");
            Assert.Equal(4, Table().Count);
            Assert.Equal("50", Text("textMainDisplay"));
            Assert.Equal("13/13", Text("textPlayerHp"));
            // the merge the deal is made with: the mixed cards spread while they last, nothing mixed in when there are none
            Assert.Equal(new[] { 1, 7, 2, 8, 3, 9, 4, 5 }, new[] { 1, 2, 3, 4, 5 }.Mix(new[] { 7, 8, 9 }));
            Assert.Equal(new[] { 1, 2 }, new[] { 1, 2 }.Mix(new int[0]));
        }

        [Fact]
        public void DelveRunShowsItsDepthAndAddsMonsters()
        {
            ObscuredPrefs.SetInt("delveScore", 4);
            Do("tap btnDelve", "wait 10");
            Assert.Equal(4, Table().Count);
            Assert.Equal("4", Text("textDelve"));
            // The display reads 52 here, against 50 for a normal run.
            Assert.Equal("52", Text("textMainDisplay"));
        }

        [Fact]
        public void ConstructedRunHoldsThePickedCards()
        {
            // Writes one "1" for each special card type, joined by commas, so every type is
            // unlocked and can be picked.
            ObscuredPrefs.SetString("specialCardUnlocked", string.Join(",", specialCardTypes.cardTypes.Select(t => "1")));
            Do("tap btnConstructed");
            Buy();
            // A tap on a slot frees it, so all five slots are empty before the picked cards are
            // dragged in.
            for (int i = 0; i < 5; i++) Do("tap cardSlot" + i, "wait 1");
            string[] picked = { "champion", "chaos", "doom", "stab", "faith" };
            foreach (string name in picked)
            {
                TouchDevice.Drag(GameObject.FindGameObjectsWithTag("card").First(c => c.GetComponent<cardData>().cardType == name), Display.Find("slot"));
                Do("wait 3");
            }
            Do("tap playButton", "wait 10");
            Assert.Equal(4, Table().Count);
            // The controller keeps the picked cards as their indices in cardTypes, sorted, so the
            // order in which they were dragged does not matter.
            Assert.Equal(picked.Select(n => specialCardTypes.cardTypes.IndexOf(n)).OrderBy(id => id), Game.specialCardsList);
            // Both sides are sorted before they are compared, so each picked card must appear
            // exactly once across the deck and the table, and no other special type may appear.
            Assert.Equal(picked.OrderBy(n => n), Game.deck.Concat(Table()).Where(specialCardTypes.cardTypes.Contains).OrderBy(n => n));
        }

        [Fact]
        public void TutorialIsPlayedToItsEndAndGoesOnAsANormalRun()
        {
            Do("tap btnSettings", "wait 1", "tap btnTutorial", "wait 3");
            Bubbles(10);
            Assert.Equal(new[] { "S/5", "C/2", "D/3", "H/4" }, Table());
            // During the tutorial the deck counter is not on screen; Display.Find throws
            // ArgumentException when no object matches.
            Assert.Throws<ArgumentException>(() => Display.Find("textDeck"));
            // Card names carry the numeric suffix of each spawned clone, so every move refers to a
            // specific card of the scripted tutorial room.
            Play("drag card(Clone)001 playerLeftHandButton", "drag card(Clone)002 playerRightHandButton", "drag card(Clone)004 playerEquipHandButton");
            Bubbles(3);
            Play("drag card(Clone)001 card(Clone)005");
            Bubbles(1);
            Play("drag card(Clone)006 playerRightHandButton", "drag card(Clone)004 playerRightHandButton", "drag card(Clone)003 playerLeftHandButton");
            Bubbles(9);
            Play("drag card(Clone)002 discard", "drag card(Clone)004 discard", "drag card(Clone)001 discard");
            Bubbles(3);
            TouchDevice.LongPress(null); // a press on no card
            Play("hold card(Clone)003");
            Bubbles(1);
            Play("drag card(Clone)003 playerLeftHandButton", "drag card(Clone)003 card(Clone)005");
            Bubbles(5);
            Do("wait 10");
            // When the tutorial ends, the mode pref is switched to normal and a full room is
            // dealt.
            Assert.Equal("normal", ObscuredPrefs.GetString("gameMode"));
            Assert.Equal(4, Table().Count);
        }

        /// <summary>
        /// Each tap on the deck button moves the tutorial text on by one bubble; the wait lets the
        /// bubble settle before the next tap.
        /// </summary>
        static void Bubbles(int taps)
        {
            for (int i = 0; i < taps; i++) Do("tap deckButton", "wait 3");
        }

        /// <summary>
        /// Every move is followed by a wait of 3, so animations finish before the next drag or hold
        /// starts.
        /// </summary>
        static void Play(params string[] moves)
        {
            foreach (string move in moves) Do(move, "wait 3");
        }

        [Fact]
        public void CustomRunDealsTheDungeonWithItsHealth()
        {
            ObscuredPrefs.SetString("gameMode", "custom");
            ObscuredPrefs.SetString("dungeonCards", "M/9,M/9,M/9,M/9,M/9,M/9-S/2,S/2,S/2-empty-H/4,H/4-D/7,D/7");
            ObscuredPrefs.SetString("dungeonPlayer", "21");
            // Loading the constructed scene directly skips the menu; the play button works only
            // once the full version is bought.
            SceneManager.LoadScene("ConstructedScene");
            Buy();
            Do("tap playButton", "wait 10");
            Assert.Equal(4, Table().Count);
            Assert.Equal("21/21", Text("textPlayerHp"));
            Assert.Equal(14, Game.deck.Count);
        }

        [Fact]
        public void PlaytestRunDealsTheBuildersDungeonOfMonstersOnly()
        {
            ObscuredPrefs.SetBool("hasDoneBuilderTutorial", true);
            Do("tap btnBuilder", "wait 3");
            Buy();
            // The plus button on the player card raises the player's health from its starting
            // value, and the run later shows 2/2.
            Do("tap builderButton", "wait 1", "tap draftButton", "wait 3", "tap BuilderController/playerCard/plusButton");
            for (int i = 0; i < 25; i++) Do("tap addMonsterButton");
            Do("tap builderButton", "wait 2", "tap playButton", "wait 10");
            Assert.Equal(4, Table().Count);
            Assert.Equal("2/2", Text("textPlayerHp"));
            // Worked count: the 26 cards in the deck plus the 4 on the table make 30, which is the
            // 25 added monsters plus the 5 special cards counted below.
            Assert.Equal(26, Game.deck.Count);
            Assert.Equal(5, Game.deck.Concat(Table()).Count(card => specialCardTypes.cardTypes.Contains(card)));
        }

        [Fact]
        public void PlaytestResultRetriesALostRunAndMarksAWonOneComplete()
        {
            ObscuredPrefs.SetString("gameMode", "playtest");
            // The draft id picks which completion pref the result writes, here isComplete1.
            ObscuredPrefs.SetInt("draftID", 1);
            ObscuredPrefs.SetString("dungeonCards", "empty-S/2,S/2-C/2,C/2-H/2,H/2-D/2,D/2");
            ObscuredPrefs.SetString("dungeonPlayer", "2");
            SceneManager.LoadScene("GameScene");
            // the knife costs more than the 2 life
            Do("wait 10", "tap deckButton", "wait 15", "tap btnRetry", "wait 12");
            Assert.Equal(4, Table().Count);
            Assert.Equal("2/2", Text("textPlayerHp"));
            Assert.False(ObscuredPrefs.GetBool("isComplete1"));

            // every card to the shop box
            for (int i = 0; i < 30 && !GameObject.Find("playtestMenu"); i++)
            {
                // The loop ends as soon as the playtest menu appears and is capped at 30 passes; a
                // pass that finds no card on the table only waits.
                GameObject card = GameObject.FindGameObjectsWithTag("card").FirstOrDefault(c => c.transform.parent.name == "table");
                if (card) TouchDevice.Drag(card, Display.Find("discard"));
                Do("wait 4");
            }
            Assert.True(ObscuredPrefs.GetBool("isComplete1"));
        }

        [Fact]
        public void DailyRunDealsTheServersDeckInOrder()
        {
            ObscuredPrefs.SetString("gameMode", "daily");
            ObscuredPrefs.SetString("dailyDeck", "M/7,C/5,sap,D/4,S/6,H/3,M/2");
            SceneManager.LoadScene("GameScene");
            EngineLoop.Run(10);
            // The first four entries of the daily deck string are dealt in the order they are
            // listed.
            Assert.Equal(new[] { "M/7", "C/5", "sap", "D/4" }, Table());
            // sap is the only special card in this deck, and its id is 0.
            Assert.Equal(new[] { 0 }, Game.specialCardsList);
        }

        [Fact]
        public void SavedRunIsResumedWithItsRoom()
        {
            Do("tap btnPlay", "wait 10");
            List<string> room = Table();
            SceneManager.LoadScene("StartScene");
            // Going back to the start scene and pressing play again resumes the saved run instead
            // of dealing a new one.
            Do("wait 1", "tap btnPlay", "wait 5");
            Assert.Equal(room, Table());
            Assert.Equal("50", Text("textMainDisplay"));
        }

        [Fact]
        public void SkippingARoomCostsLifeAndPutsItsCardsUnderTheDeck()
        {
            Do("tap btnPlay", "wait 10");
            List<string> room = Table();
            Do("tap deckButton", "wait 6");
            // Skipping the room cost 5 life, taking it from 13 down to 8.
            Assert.Equal("8/13", Text("textPlayerHp"));
            Assert.Equal(4, Table().Count);
            // The four skipped cards must now be the last four of the deck, in the order they lay
            // on the table.
            Assert.Equal(room, Game.deck.Skip(Game.deck.Count - 4));
        }

        [Fact]
        public void RestartFromPauseDealsANewRun()
        {
            // Restart is pressed after a skip, so a fresh run must also undo that room's loss of
            // life.
            Do("tap btnPlay", "wait 10", "tap deckButton", "wait 10", "tap btnPause", "wait 1", "tap btnRestart", "wait 15");
            Assert.Equal(4, Table().Count);
            Assert.Equal("13/13", Text("textPlayerHp"));
            Assert.Equal("50", Text("textMainDisplay"));
        }
    }
}
