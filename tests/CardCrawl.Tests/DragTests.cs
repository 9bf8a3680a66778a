/*
 * Plays GameScene by dragging cards, as a player's finger would. Deal sets up a daily run with a
 * fixed deck and loads the scene, and Card finds a card on screen by its deck code. Drag moves one
 * card through TouchDevice and runs frames, Moves runs a comma list of drags, and Play takes a
 * special into the left hand and plays it between other moves. State reads the table back as one
 * line, which the theories match as an anchored regex. Each test starts from the fresh device that
 * Device builds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using CardCrawl.Player;
using CodeStage.AntiCheat.ObscuredTypes;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace CardCrawl.Tests
{
    /// <summary>Cards played by dragging them in GameScene. A daily run deals its deck in the order given; chance is seeded, so a shuffle comes out the same each run.</summary>
    public class DragTests : Device
    {
        /// <summary>
        /// Six M/2 follow the test's own cards, which is why the theories' slots fill with M/2 once
        /// those cards are used up.
        /// </summary>
        const string filler = ",M/2,M/2,M/2,M/2,M/2,M/2";

        /// <summary>
        /// Passing "" as rest leaves the deck as exactly the given cards, as the quest test does.
        /// </summary>
        internal static void Deal(string deck, string rest = filler)
        {
            SceneTable.Register("android");
            // The seed is set before the scene loads so that every draw made while dealing comes
            // from it.
            UnityEngine.Random.InitState(4);
            ObscuredPrefs.SetString("gameMode", "daily");
            ObscuredPrefs.SetString("dailyDeck", deck + rest);
            ObscuredPrefs.SetString("fixedDailyTime", DateTime.Now.ToString());
            SceneManager.LoadScene("GameScene");
            // Ten frames let the deal finish before a test looks for cards.
            EngineLoop.Run(10);
        }

        /// <summary>The first card on the screen showing that code ("M/5", "sap").</summary>
        static GameObject Card(string code)
        {
            // Matching goes through Code, so "M/5" finds a plain monster of 5 and "sap" a special;
            // with no match the ?. yields null.
            return GameObject.FindGameObjectsWithTag("card").Select(go => go.GetComponent<cardData>())
                .FirstOrDefault(c => Code(c) == code)?.gameObject;
        }

        /// <summary>Drags the card onto a card, an object of the table, or nothing (null).</summary>
        static void Drag(string card, string target)
        {
            // A target is tried first as a card code, then as the name of a table object; null
            // drops the card on nothing.
            TouchDevice.Drag(Card(card), target == null ? null : Card(target) ?? Display.Find(target));
            // Four frames let the drop's effects settle before the caller asserts.
            EngineLoop.Run(4);
        }

        [Fact]
        public void HandsTakeCardsAndTheShieldInAHandBlocks()
        {
            // C/5 goes to the left hand and D/6 to the right, where it counts as 6 gold.
            Deal("C/5,D/6,M/3,M/9");
            Drag("C/5", "playerLeftHandButton");
            Drag("D/6", "playerRightHandButton");
            Assert.Equal("6", Text("textPlayerGold"));

            // The shield takes the monster: 5 - 3 leaves C/2, the monster is gone, and health
            // stays 13/13.
            Drag("M/3", "C/5");
            Assert.NotNull(Card("C/2"));
            Assert.Null(Card("M/3"));
            Assert.Equal("13/13", Text("textPlayerHp"));
        }

        [Fact]
        public void MonsterDroppedOnThePlayerHurtsHim()
        {
            // M/4 on the player takes 13 down to 9.
            Deal("M/4,S/2,C/3,D/2");
            Drag("M/4", "playerButton");
            Assert.Equal("9/13", Text("textPlayerHp"));
            Assert.Null(Card("M/4"));
        }

        [Fact]
        public void ShopBoxBuysItemsButNoMonster()
        {
            // The shop box sells S/4 for 4 gold; the monster dropped there is refused, so gold
            // stays 4 and the card stays on the table.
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
            // S/5 in the left hand kills M/3 and is spent. S/2 in the right only wounds M/6,
            // leaving M/4 (6 - 2), and health is untouched.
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
            // The player button is moved down, and the potion dropped on it must come back to its
            // old height.
            Display.Find("playerButton").transform.localPosition = new Vector3(0, -600, 0);
            Vector3 place = Card("H/4").transform.localPosition;
            Drag("H/4", "playerButton");
            Assert.Equal(place.y, Card("H/4").transform.localPosition.y);

            // A sword with no hand, a monster into a hand, and a drop on nothing are all refused:
            // all four cards remain and health stays full.
            Drag("S/3", "M/5");
            Drag("M/5", "playerLeftHandButton");
            Drag("D/2", null);
            Assert.True(new[] { "M/5", "S/3", "H/4", "D/2" }.All(code => Card(code)));
            Assert.Equal("13/13", Text("textPlayerHp"));

            // A later valid drop still works, so the table was not left stuck.
            Drag("D/2", "playerLeftHandButton");
            Assert.Equal("2", Text("textPlayerGold"));
        }

        [Fact]
        public void SpecialCardInAHandIsPlayedOnItsTarget()
        {
            // M/5 first takes health to 8. Leech in a hand is refused on the player, then on M/4
            // lifts health by 4 to 12 and is used up.
            Deal("M/5,leech,M/4,S/2");
            Drag("M/5", "playerButton");
            Drag("leech", "playerLeftHandButton");
            Drag("leech", "playerButton");
            Assert.NotNull(Card("leech"));

            Drag("leech", "M/4");
            Assert.Equal("12/13", Text("textPlayerHp"));
            Assert.Null(Card("leech"));
        }

        [Fact]
        public void SpecialCardDroppedOnAHandsSlotTakesTheSpentPotionThere()
        {
            Deal("M/3,M/4,M/5,S/4,buff,H/1,S/2,S/3");
            // Tapping the deck button deals further cards, so buff and H/1 are on the table.
            TouchDevice.Tap(Display.Find("deckButton"));
            EngineLoop.Run(8);
            Drag("buff", "playerRightHandButton");
            Drag("H/1", "playerLeftHandButton");
            Assert.Equal("9/13", Text("textPlayerHp"));

            // Dropping buff on the slot holding the spent potion uses buff up and lifts health
            // from 9 to 12.
            Drag("buff", "playerLeftHandButton");
            Assert.Null(Card("buff"));
            Assert.Equal("12/13", Text("textPlayerHp"));
        }

        [Fact]
        public void StatusIconsCloseTheGapOfOneThatGoes()
        {
            // Three status specials go on the player while S/5 waits in the right hand.
            Deal("frenzy,revive,reflect,S/5");
            Moves("S/5 right,frenzy left,frenzy player,revive left,revive player,reflect left,reflect player");
            EngineLoop.Run(6);
            // Striking a filler M/2 ends frenzy. Its icon goes and the other two shift left to
            // -105 and -70, 35 apart.
            Moves("S/5 M/2");
            EngineLoop.Run(4);
            Assert.Null(GameObject.Find("frenzy"));
            Assert.Equal(new[] { -105f, -70f }, new[] { "revive", "reflect" }.Select(icon => GameObject.Find(icon).transform.localPosition.x));
        }

        [Fact]
        public void TrappedCardStaysTrappedWhenTheRunGoesOn()
        {
            // After the trap is set on M/5, reloading GameScene must deal M/5 again still trapped.
            Play("trap,M/5,M/3,H/4", "", "M/5", "M/3 player,H/4 pack");
            SceneManager.LoadScene("GameScene");
            EngineLoop.Run(10);
            Assert.True(Card("M/5").GetComponent<cardData>().isTrapped);
        }

        [Fact]
        public void WonRunThatCompletesAQuestCounterPopsItsBox()
        {
            // The counter starts at 9. D/51 and D/50 put 101 gold in the hands, and the specials
            // and then vanish go to the shop, ending the seven-card deck.
            ObscuredPrefs.SetInt("gamesWonOver100", 9);
            Deal("D/51,D/50,sap,trap,tame,feast,vanish", "");
            Moves("D/51 left,D/50 right,sap shop,trap shop,tame shop,feast shop");
            Drag("vanish", "discard");
            Assert.True(ObscuredPrefs.GetBool("dealerQuestBottomDone1"));
            Assert.Equal("quest.complete", GameObject.Find("questBox(Clone)").GetComponent<questBoxController>().text.GetComponent<TMP_Text>().text);
        }

        [Fact]
        public void WonRunUnlocksTheAchievementsItsGoldAndHealthEarn()
        {
            GooglePlayConnection.Instance.Connect();
            // the champion sells the backpack's potion for gold and wins at once; it is an ability card
            Deal("champion,H/100,M/10,M/4,sap,trap,tame,feast");
            // M/10 on the player leaves 13 - 10 = 3 health before the champion wins the run.
            Moves("champion left,H/100 pack,M/10 player,champion player");
            EngineLoop.Run(8);
            Assert.Equal("3/13", Text("textPlayerHp"));
            Assert.Equal(new[] { "ACHIEVEMENT_ID_1", "ACHIEVEMENT_ID_2", "ACHIEVEMENT_ID_3", "ACHIEVEMENT_ID_5" },
                GooglePlayManager.Instance.Achievements.Where(a => a.state == GPAchievementState.STATE_UNLOCKED).Select(a => a.id));
        }

        /// <summary>
        /// Short place words used in Moves and the theories; "shop" is the object named discard.
        /// </summary>
        static readonly Dictionary<string, string> places = new Dictionary<string, string>
        {
            ["left"] = "playerLeftHandButton", ["right"] = "playerRightHandButton", ["pack"] = "playerEquipHandButton", ["player"] = "playerButton", ["shop"] = "discard",
        };

        /// <summary>Drags ("S/5 right,S/5 M/3"): a card onto a card or a place of the table.</summary>
        static void Moves(string moves)
        {
            // Empty entries are dropped, so an empty before or after passed to Play adds no drag.
            // Each entry splits into a card code and a place word, target code or object name.
            foreach (string[] move in moves.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(m => m.Split(' ')))
            {
                Drag(move[0], places.ContainsKey(move[1]) ? places[move[1]] : move[1]);
                // Two more frames after Drag's four let chained effects finish before the next
                // move.
                EngineLoop.Run(2);
            }
        }

        /// <summary>Deals, takes the deal's first card (a special) into the left hand and plays it on the target, between the other moves.</summary>
        static string Play(string deal, string before, string target, string after)
        {
            Deal(deal);
            // The deal's first code is the special that gets played.
            string name = deal.Split(',')[0];
            // For example, Play("sap,M/5,M/3,H/4", "", "M/5", "") makes "sap left,,sap M/5": two
            // drags.
            Moves(name + " left," + before + "," + name + " " + target);
            EngineLoop.Run(10);
            Moves(after);
            EngineLoop.Run(6);
            return State();
        }

        /// <summary>Health, gold, the deck's count, the card on each room slot, hand and backpack ("-" for none), then the status icons shown.</summary>
        static string State()
        {
            GameObject[] cards = GameObject.FindGameObjectsWithTag("card");
            // A card counts as lying at a place when its world position is within 50 units of the
            // place's position.
            IEnumerable<string> lying = new[] { "slot0", "slot1", "slot2", "slot3", "playerLeftHandButton", "playerRightHandButton", "playerEquipHandButton" }
                .Select(place => cards.FirstOrDefault(c => (c.transform.position - Display.Find(place).transform.position).magnitude < 50))
                .Select(card => card ? Code(card.GetComponent<cardData>()) : "-");
            // Display.Show gives text in which shown objects appear in brackets; only names
            // starting with "status" are kept.
            IEnumerable<string> status = Regex.Matches(Display.Show(), @"\[(status\w+)\]").Cast<Match>().Select(m => m.Groups[1].Value);
            string deck = GameObject.Find("GameController").GetComponent<gameController>().deck.Count.ToString();
            // For example, "13/13 0 6 - M/5 M/3 H/4 - - -" reads as health, gold, deck count, four
            // room slots, left, right and backpack.
            return string.Join(" ", new[] { Text("textPlayerHp"), Text("textPlayerGold"), deck }.Concat(lying).Concat(status));
        }

        // the room is dealt from slot0, M/2s after the deal's cards; leech is played above, champion in the achievements test
        [Theory]
        [InlineData("vanish,M/5,M/3,H/4", "", "", "13/13 0 5 M/2 M/2 M/2 M/2 - - -")]
        [InlineData("swipe,M/3,H/4,C/2", "", "", "13/13 0 6 - - H/4 C/2 - - -")]
        [InlineData("bash,C/5,M/3,H/4", "C/5 right", "C/5 M/3", "13/13 0 3 M/2 M/2 M/2 H/4 - C/4 - statusbash")]
        [InlineData("reflect,M/5,M/3,H/4", "", "", "13/13 0 6 - M/5 M/3 H/4 - - - statusreflect")]
        [InlineData("revive,M/9,M/8,H/4", "", "M/9 player,M/8 player", "1/13 0 3 M/2 M/2 M/2 H/4 - - -")]
        [InlineData("frenzy,S/5,M/3,M/4", "S/5 right", "S/5 M/3", "13/13 0 3 M/2 M/2 M/2 M/4 - S/5 -")]
        [InlineData("deadlyShot,D/2,M/9,M/9", "D/2 right", "", "13/13 2 [23] M/2 M/2 M/[29] M/[29] - - -")]
        [InlineData("shield,M/5,M/3,H/4", "", "", "18/18 0 6 - M/5 M/3 H/4 - - -")]
        [InlineData("suicide,M/2,M/2,H/4", "", "", "13/13 8 5 M/2 M/2 M/2 M/2 - - -")]
        [InlineData("headhunt,S/10,M/10,H/4", "S/10 right,S/10 M/10", "", "13/13 5 3 M/2 M/2 M/2 H/4 - - -")]
        [InlineData("resurrect,M/5,M/3,H/4", "M/3 player", "", "10/13 0 8 - M/5 - H/4 - - -")]
        [InlineData("doom,M/5,M/3,H/4", "", "", "1/13 0 2 M/2 M/2 M/2 M/2 - - -")]
        [InlineData("stab,M/5,M/3,H/4", "", "", "13/13 0 4 M/2 M/2 M/2 M/2 - - -")]
        [InlineData("heist,M/5,M/3,H/4", "H/4 shop", "", "13/13 4 7 - M/5 M/3 - - - -")]
        [InlineData("chaos,M/5,sap,trap", "", "", "13/13 0 6 - M/5 sap trap - - -")]
        [InlineData("faith,M/5,M/3,H/4,C/3,D/2", "H/4 shop", "M/3 player", "10/13 4 5 C/6 M/5 D/4 M/2 - - -")]
        [InlineData("steal,M/5,M/3,H/4,C/3", "", "", "13/13 0 6 - M/5 M/3 H/4 - - C/3")]
        [InlineData("bleed,M/5,M/3,H/4", "M/3 player", "", "10/13 3 6 - M/5 - H/4 - - -")]
        public void SpecialCardPlayedOnThePlayer(string deal, string before, string after, string state)
        {
            // The expected state is anchored, so the whole line must match; brackets such as
            // M/[29] accept whichever value chance gave.
            Assert.Matches("^" + state + "$", Play(deal, before, "player", after));
        }

        /// <summary>
        /// Here the target is the room card named by its code, so the played special's effect shows
        /// in that card's slot.
        /// </summary>
        [Theory]
        [InlineData("sap,M/5,M/3,H/4", "", "M/5", "13/13 0 7 - - M/3 H/4 - - -")]
        [InlineData("sacrifice,M/5,M/9,H/4", "M/5 player", "M/9", "8/13 0 6 - - M/4 H/4 - - -")]
        [InlineData("killingBlow,S/2,M/5,H/4", "S/2 right,S/2 M/5", "M/3", "13/13 0 3 M/2 M/2 M/2 H/4 - - -")]
        [InlineData("exchange,M/5,M/3,H/4,sap", "", "M/5", "13/13 0 7 - sap M/3 H/4 - - -")]
        [InlineData("betrayal,M/2,M/3,M/4", "", "M/3", "13/13 0 6 - - M/3 M/1 - - -")]
        [InlineData("swap,M/5,M/3,H/4", "", "M/5", "13/13 0 6 - M/3 M/5 H/4 - - -")]
        [InlineData("morph,M/11,M/3,H/4", "", "M/11", "13/13 0 6 - [SCDHM]/([2-9]|10) M/3 H/4 - - -")]
        [InlineData("abilityMorph,M/5,M/3,H/4", "", "M/5", "13/13 0 6 - [a-zA-Z]+ M/3 H/4 - - -")]
        [InlineData("trap,M/5,M/3,H/4", "", "M/5", "13/13 0 6 - M/5 M/3 H/4 - - - statustrap")]
        [InlineData("bloodpact,M/5,M/3,H/4", "", "M/5", "5/13 0 6 - M/13 M/3 H/4 - - -")]
        [InlineData("battlecry,M/5,M/3,H/4", "", "M/3", "13/13 0 6 - M/3 M/3 H/3 - - -")]
        [InlineData("duplicate,M/5,M/3,H/4", "", "M/5", "13/13 0 7 - M/5 M/3 H/4 - - -")]
        [InlineData("bribe,M/5,M/3,D/6", "D/6 right", "M/3", "13/13 3 3 M/2 M/5 M/2 M/2 - - -")]
        [InlineData("tame,M/5,M/3,H/4", "", "M/5", "13/13 0 6 - tamed/5 M/3 H/4 - - -")]
        [InlineData("feast,M/5,M/3,H/4", "", "M/3", "13/13 0 6 - M/5 M/12 H/4 - - -")]
        public void SpecialCardPlayedOnARoomCard(string deal, string before, string target, string state)
        {
            Assert.Matches("^" + state + "$", Play(deal, before, target, ""));
        }

        // the deal's second card, a sword, is taken into the right hand and is the target
        [Theory]
        [InlineData("buff,S/5,M/3,H/4", "13/13 0 6 - - M/3 H/4 - S/8 -")]
        [InlineData("midas,S/5,M/3,H/4", "13/13 5 6 - - M/3 H/4 - D/0 -")]
        [InlineData("poisen,S/5,M/3,H/4", "13/13 0 6 - - M/3 H/4 - poisened/5 -")]
        [InlineData("potionMorph,S/5,M/3,H/4", "13/13 0 6 - - M/3 H/4 - H/0 -")]
        [InlineData("trade,S/5,M/3,H/4", "13/13 10 6 - - M/3 H/4 - - -")]
        [InlineData("abilityMorph,S/5,M/3,H/4", "13/13 0 6 - - M/3 H/4 - [a-zA-Z]+ -")]
        public void SpecialCardPlayedOnACardInAHand(string deal, string state)
        {
            // Before the play, S/5 goes to the right hand and is the target. Buff, for example,
            // brings its own 3 and turns it into S/8.
            Assert.Matches("^" + state + "$", Play(deal, "S/5 right", "S/5", ""));
        }
    }
}
