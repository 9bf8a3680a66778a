/*
 * Builds the card deck for a new run and starts dealing, and saves and restores a running game. A
 * delve deck is built from unlocked special cards plus fixed suit and monster lists, and a custom
 * deck from a stored dungeon definition. SaveGameState writes the deck, the removed, sold and
 * killed card lists, the counters, the player stats, the four play slots, both hands and the equip
 * slot as a JSON string in ObscuredPrefs, keyed by the current gameMode. CreateGameState reads
 * that string back and rebuilds the table, so the "type/amount" codes from GetCardCodeForCard must
 * stay readable as cardType strings. Quest boxes, the tutorial opening and the pause menu are
 * handled here too.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using Random = UnityEngine.Random;
using System.Linq;
using PathologicalGames;
using MiniJSON;
using CodeStage.AntiCheat.ObscuredTypes;
using I2.Loc;

public partial class gameController : MonoBehaviour
{

    private void CreateDelveDeck()
    {



        // Both special-card collections are rebuilt below. specialCardsSelected holds card type
        // names and specialCardsList holds their indices into specialCardTypes.cardTypes.
        specialCardsSelected.Clear();

        specialCardsList.Clear();

        // The stored value is a comma-separated flag list that lines up by position with
        // specialCardTypes.cardTypes, and a "1" at position i unlocks cardTypes[i]. For example,
        // "1,0,1" unlocks entries 0 and 2.
        List<string> values = ObscuredPrefs.GetString("specialCardUnlocked").Split(',').ToList<string>();

        List<string> unlockedValues = new List<string>();

        for (int i = 0; i < values.Count; i++)
        {
            if(values[i] == "1")
            {
                unlockedValues.Add(specialCardTypes.cardTypes[i]);
            }
        }

        // Picks five distinct special cards. The integer Random.Range excludes its upper bound, so
        // value is always a valid index, and each pick is removed so it cannot be drawn again. At
        // least five unlocked types are needed for all five picks to find an entry.
        for (int i = 0; i < 5; i++)
        {

            int value = Random.Range(0, unlockedValues.Count);

            specialCardsSelected.Add(unlockedValues[value]);

            // IndexOf maps the name back to its position in cardTypes. That index is what gets
            // saved and restored later.
            specialCardsList.Add(specialCardTypes.cardTypes.IndexOf(unlockedValues[value]));

            unlockedValues.Remove(unlockedValues[value]);

        }

        // The sorted indices are what SaveGameState writes under "specialCards" and
        // CreateGameState parses back into specialCardsList.
        specialCardsList.Sort();

        deck.Clear();

        // The base deck has 30 "suit/value" codes: C and S from 2 to 7, D and H from 2 to 10.
        // Assigning a new list replaces the one just cleared.
        deck = new List<string>() { "C/2", "C/3", "C/4", "C/5", "C/6", "C/7", "S/2", "S/3", "S/4", "S/5", "S/6", "S/7", "D/2", "D/3", "D/4", "D/5", "D/6", "D/7", "D/8", "D/9", "D/10", "H/2", "H/3", "H/4", "H/5", "H/6", "H/7", "H/8", "H/9", "H/10" };

        // 19 monster codes in total: two runs of M/2 to M/9 plus three M/10.
        List<string> monsters = new List<string>() { "M/2", "M/3", "M/4", "M/5", "M/6", "M/7", "M/8", "M/9", "M/10", "M/10", "M/10", "M/2", "M/3", "M/4", "M/5", "M/6", "M/7", "M/8", "M/9" };

        // Adds floor(delveScore / 2) extra monsters, numbered from M/1 upward. For a score of 5,
        // the integer division gives 2, so M/1 and M/2 are added. With a score of 0 or 1 the loop
        // would add nothing, so the guard does not change the result.
        if(ObscuredPrefs.GetInt("delveScore") > 1)
        {
            for (int i = 0; i < Mathf.Floor(ObscuredPrefs.GetInt("delveScore")/2); i++)
            {
                monsters.Add("M/" + (i+1));
            }
        }

        monsters = ShuffleList(monsters);

        specialCardsSelected = ShuffleList(specialCardsSelected);

        deck = ShuffleList(deck);

        // The shuffled monsters and then the shuffled special cards are combined into the shuffled
        // base deck through the MixSpecial extension. The order of the two calls decides which set
        // is mixed in last.
        deck = deck.MixSpecial(monsters).ToList();

        deck = deck.MixSpecial(specialCardsSelected).ToList();

        // Removes the first 4 and the last 7 cards (11 in total) and puts each one back at a
        // random index. The deck must hold at least 11 cards, or the removals run out of entries.
        List<string> selected = new List<string>();

        for (int i = 0; i < 4; i++)
        {
            selected.Add(deck[0]);
            deck.RemoveAt(0);
        }

        for (int i = 0; i < 7; i++)
        {
            selected.Add(deck[deck.Count - 1]);
            deck.RemoveAt(deck.Count - 1);
        }

        //shuffle deck and place cards below
        for (int i = 0; i < 11; i++)
        {
            // Random.Range(0, deck.Count) never returns Count, so a card is never appended after
            // the card that is last at the moment of insertion.
            deck.Insert(Random.Range(0, deck.Count), selected[i]);
        }

        // The display is refreshed before the deal coroutine starts, and the coroutine works on
        // the finished deck.
        UpdateMainDisplay();

        StartCoroutine(CoDealCards());



    }

    private void CreateCustomDeck()
    {
        // dungeonCards is a dash-separated string: field 0 holds monster codes, fields 1 to 4 hold
        // other card groups, and "empty" marks a group with no cards. At least five fields are
        // expected.
        string stringDeck = ObscuredPrefs.GetString("dungeonCards");

        // The player's max health comes from the stored dungeon definition, and the run starts at
        // full health.
        maxHealth = int.Parse(ObscuredPrefs.GetString("dungeonPlayer"));

        health = maxHealth;

        string[] splitNormalCards = stringDeck.Split('-');

        string normalCards = string.Empty;

        string monsterCards = string.Empty;

        if(splitNormalCards[0] != "empty")
        {
            monsterCards = splitNormalCards[0];
        }

        // Joins the non-empty groups 1 to 4 into one comma list. For
        // "M/3,M/5-empty-H/2,H/4-D/3-empty", groups 2 and 3 give "H/2,H/4,D/3," and the trailing
        // comma is stripped next.
        for (int i = 1; i < 5; i++)
        {
            if(splitNormalCards[i] != "empty")
            {
                normalCards += splitNormalCards[i];
                normalCards += ",";
            }
        }

        if (normalCards.EndsWith(","))
        {
            normalCards = normalCards.Remove(normalCards.Length - 1);
        }


        List<string> specialSelected = new List<string>();

        // The stored value is a comma list of indices into specialCardTypes.cardTypes, and only
        // its first five entries are read. Each index is turned into its card type name.
        List<string> specialCards = ObscuredPrefs.GetString("specialCardsSelected").Split(',').ToList<string>();

        for (int i = 0; i < 5; i++)
        {
            specialSelected.Add(specialCardTypes.cardTypes[int.Parse(specialCards[i])]);
        }

        List<string> monsters = new List<string>();

        // RemoveEmptyEntries makes an empty normalCards produce an empty deck instead of one blank
        // card.
        deck = new List<string>(normalCards.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));

        specialSelected = ShuffleList(specialSelected);

        deck = ShuffleList(deck);

        // Monsters are mixed in only when field 0 was not "empty". The special cards are mixed in
        // either way.
        if (string.IsNullOrEmpty(monsterCards))
        {
        } else
        {
            monsters = new List<string>(monsterCards.Split(',').ToList<string>());
            monsters = ShuffleList(monsters);

            deck = deck.MixSpecial(monsters).ToList();
        }

        deck = deck.MixSpecial(specialSelected).ToList();

        List<string> selected = new List<string>();

        // Same 11-card reinsertion as in the delve deck, so after mixing the deck needs at least
        // 11 cards.
        for (int i = 0; i < 4; i++)
        {
            selected.Add(deck[0]);
            deck.RemoveAt(0);
        }

        for (int i = 0; i < 7; i++)
        {
            selected.Add(deck[deck.Count - 1]);
            deck.RemoveAt(deck.Count - 1);
        }

        //shuffle deck and place cards below
        for (int i = 0; i < 11; i++)
        {
            deck.Insert(Random.Range(0, deck.Count), selected[i]);
        }

      

        UpdateMainDisplay();

        StartCoroutine(CoDealCards());
    }
    


    public void DisplayQuestBox(bool isDealerQuest, bool isTopQuest, int ID)
    {


        // Loads the questBox prefab from Resources and places it under the object named "UI", 150
        // units up, at unit scale.
        GameObject questObj = Instantiate((Resources.Load("questBox") as GameObject));

        questObj.transform.parent = GameObject.Find("UI").transform;

        questObj.transform.localPosition = new Vector3(0, 150, 0);

        questObj.transform.localScale = new Vector3(1, 1, 1);

        // The flags and the ID are assigned before Setup, so Setup can read them.
        questObj.GetComponent<questBoxController>().isDealerQuest = isDealerQuest;

        questObj.GetComponent<questBoxController>().isTopQuest = isTopQuest;

        questObj.GetComponent<questBoxController>().questID = ID;

        questObj.GetComponent<questBoxController>().Setup();

    }

    /// <summary>
    /// Builds the card code used in saves. A one-letter type always gets "/amount", for example H
    /// with amount 5 gives "H/5". A longer special type gets "/amount" only when the amount is
    /// above zero, so "headhunt" with amount 0 stays "headhunt".
    /// </summary>
    private string GetCardCodeForCard(GameObject card)
    {
        cardData cardData = card.GetComponent<cardData>();

        string type = cardData.cardType;
        string code = cardData.amount.ToString();

        if (type.Length > 1)
        {
            if (int.Parse(code) > 0)
            {
                type = type + "/" + code;
            }
        } else
        {
            type = type + "/" + code;
        }

        return type;
    }

    /// <summary>
    /// Records a sold card. A longer type uses the same rule as GetCardCodeForCard. A one-letter
    /// type records the larger of amount and maxAmount: H with amount 3 and maxAmount 5 gives
    /// "H/5", and amount 7 with maxAmount 5 gives "H/7".
    /// </summary>
    private void AddCardToSoldCards(GameObject card)
    {

        string code = string.Empty;

        cardData cardData = card.GetComponent<cardData>();

        if (cardData.cardType.Length > 1)
        {
            if (cardData.amount > 0)
            {
                code = cardData.cardType + "/" + cardData.amount;
            }
            else
            {
                code = cardData.cardType;
            }
        }
        else if (cardData.amount > cardData.maxAmount)
        {
            code = cardData.cardType + "/" + cardData.amount;
        }
        else
        {
            code = cardData.cardType + "/" + cardData.maxAmount;
        }

        cardsSold.Add(code);

    }

    /// <summary>
    /// Builds the code with the same rule as AddCardToSoldCards and adds it to cardsRemoved.
    /// Monster codes, whose prefix before "/" is "M", also go to killedMonsters and drive the quest
    /// and headhunt updates below.
    /// </summary>
    private void AddCardToRemovedCards(GameObject card)
    {



        string code = string.Empty;

        cardData cardData = card.GetComponent<cardData>();

        if (cardData.cardType.Length > 1)
        {
            if (cardData.amount > 0)
            {
                code = cardData.cardType + "/" + cardData.amount;
            }
            else
            {
                code = cardData.cardType;
            }
        }
        else if(cardData.amount > cardData.maxAmount)
        {
            code = cardData.cardType + "/" + cardData.amount;
        } else
        {
            code = cardData.cardType + "/" + cardData.maxAmount;
        }

        cardsRemoved.Add(code);

        string[] values = code.Split('/');

        if (values[0] == "M")
        {


            killedMonsters.Add(code);

            // Outside the custom and playtest modes, killing a monster with maxAmount of 20 or
            // more completes this quest. The saved flag makes this happen only once.
            if (ObscuredPrefs.GetString("gameMode") != "custom" && ObscuredPrefs.GetString("gameMode") != "playtest")
            {
                if (card.GetComponent<cardData>().maxAmount >= 20 && !ObscuredPrefs.GetBool("avatarQuestTopDone2"))
                {
                    ObscuredPrefs.SetBool("avatarQuestTopDone2", true);
                    ObscuredPrefs.Save();
                    DisplayQuestBox(false, true, 2);
                }
            }

            // Monsters with maxAmount of 10 or more raise headhuntAmount. Every headhunt card then
            // refreshes its shown amount from the new count.
            if (card.GetComponent<cardData>().maxAmount >= 10)
            {
                headhuntAmount++;
            }

            // FindGameObjectsWithTag returns only active objects, so only headhunt cards currently
            // in play are refreshed.
            GameObject[] cards = GameObject.FindGameObjectsWithTag("card");

            foreach (GameObject cardObj in cards)
            {
                if (cardObj.GetComponent<cardData>().cardType == "headhunt")
                {
                    
                    cardObj.GetComponent<cardData>().UpdateHeadHuntAmount();
          
                }
            }
        }
    }
    private void CreateGameState()
    {
        // The key is "gameState" followed by the current gameMode, the same key SaveGameState
        // writes, so each mode keeps its own save.
        string gameState = ObscuredPrefs.GetString("gameState" + ObscuredPrefs.GetString("gameMode"));

        Dictionary<string, object> dict = Json.Deserialize(gameState) as Dictionary<string, object>;

        object value;

        List<object> saveData = new List<object>();

        // With no "gameState" entry, saveData stays empty and nothing is restored: no display
        // update and no keeper coroutine.
        if (dict.TryGetValue("gameState", out value))
        {
            saveData = (List<object>)value;
        }

        if (saveData.Count > 0)
        {
            foreach (var item in saveData)
            {
                var entry = (Dictionary<string, object>)item;

              

                // SaveGameState writes "empty" for an empty list. Checking for it keeps the list
                // empty, whereas splitting an empty string would give one blank entry.
                deck.Clear();

                if ((string)entry["deck"] != "empty")
                {
                    string getDeck = (string)entry["deck"];
                    deck = getDeck.Split(',').ToList<string>();
                }


                cardsRemoved.Clear();

                if ((string)entry["cardsRemoved"] != "empty")
                {
                    string getCardsRemoved = (string)entry["cardsRemoved"];
                    cardsRemoved = getCardsRemoved.Split(',').ToList<string>();
                }

                killedMonsters.Clear();

                if ((string)entry["killedMonsters"] != "empty")
                {
                    string getKilledMonsters = (string)entry["killedMonsters"];
                    killedMonsters = getKilledMonsters.Split(',').ToList<string>();
                }

                cardsSold.Clear();

                if ((string)entry["cardsSold"] != "empty")
                {
                    string getCardsSold = (string)entry["cardsSold"];
                    cardsSold = getCardsSold.Split(',').ToList<string>();
                }



                // All values are saved as quoted strings, so numbers are read back with int.Parse.
                headhuntAmount = int.Parse((string)entry["headhuntAmount"]);

                gold = int.Parse((string)entry["gold"]);
                redrawCost = int.Parse((string)entry["redraw"]);

                // These flags mark the game as already dealt. canSkip starts true and is turned
                // off below if any play slot is empty.
                firstDeal = false;

                firstShuffle = false;

                canSkip = true;

                //deactivate banderole
                Destroy(GameObject.Find("maskAnim"));
                banderoleOpen = true;

                specialCardsList.Clear();
                string special = (string)entry["specialCards"];
                List<string> specialValues = special.Split(',').ToList<string>();

                // The saved indices are parsed back into ints, matching the list sorted in
                // CreateDelveDeck.
                specialCardsList = specialValues.Select(int.Parse).ToList();



                foreach (var player in (List<object>)entry["player"])
                {
                    var playerData = (Dictionary<string, object>)player;
                    // The player card takes the player button's local x and y, resets its rotation
                    // and restores its saved z before being moved to layer 4.
                    playerCard.transform.localPosition = playerButton.transform.localPosition;
                    playerCard.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
                    playerCard.transform.localPosition = new Vector3(playerCard.transform.localPosition.x, playerCard.transform.localPosition.y, int.Parse((string)playerData["z"]));
                    playerCard.GetComponent<playerCardController>().MoveToLayer(4);
                    health = int.Parse((string)playerData["health"]);
                    maxHealth = int.Parse((string)playerData["maxHealth"]);
                    string reflect = (string)playerData["reflect"];
                    string revive = (string)playerData["revive"];
                    string bash = (string)playerData["bash"];
                    string frenzy = (string)playerData["frenzy"];
                    // The saved counts are added to the current counter values. A status icon is
                    // shown for each counter that ends up above zero.
                    reflectActive += int.Parse(reflect);
                    reviveActive += int.Parse(revive);
                    bashActive += int.Parse(bash);
                    frenzyActive += int.Parse(frenzy);

                    if(reflectActive > 0)
                    {
                        AddStatusIcon("reflect");
                    }
                    if (reviveActive > 0)
                    {
                        AddStatusIcon("revive");
                    }
                    if (bashActive > 0)
                    {
                        AddStatusIcon("bash");
                    }
                    if (frenzyActive > 0)
                    {
                        AddStatusIcon("frenzy");
                    }



                }


                // Each play slot is saved as a list holding one object. The order of playCard0 to
                // playCard3 matches slot0 to slot3 and the indices of playCards.
                List<List<object>> savePlayCards = new List<List<object>>();

                savePlayCards.Add((List<object>)entry["playCard0"]);
                savePlayCards.Add((List<object>)entry["playCard1"]);
                savePlayCards.Add((List<object>)entry["playCard2"]);
                savePlayCards.Add((List<object>)entry["playCard3"]);

                GameObject[] slots = new GameObject[] {slot0,slot1,slot2,slot3 };

                for (int i = 0; i < 4; i++)
                {
                    var cardsData = savePlayCards[i];

                    foreach (var card in cardsData)
                    {
                        var cardInfo = (Dictionary<string, object>)card;
                        if ((string)cardInfo["cardType"] == "empty")
                        {
                            // An "empty" slot points at the shared empty object, which is what
                            // SaveGameState compares against, and it stops skipping.
                            playCards[i] = empty;

                            canSkip = false;
                        } else
                        {
                            // Restored cards are spawned from the "Pool" pool, placed on the table
                            // at their slot's position and set to z -1.
                            GameObject cardObj = PoolManager.Pools["Pool"].Spawn("card").gameObject;
                            cardObj.transform.parent = tableObj.transform;
                            cardObj.transform.position = slots[i].transform.position;
                            cardObj.transform.localScale = new Vector3(1f, 1f, 1f);
                            cardObj.transform.localPosition = new Vector3(cardObj.transform.localPosition.x, cardObj.transform.localPosition.y, -1);


                            cardData data = cardObj.GetComponent<cardData>();

                            string s = (string)cardInfo["cardType"];

                            string[] values = s.Split('/');

                            string prefix = string.Empty;

                            // specialParticle is set for codes with no "/" (such as "headhunt")
                            // and for codes whose prefix is longer than one letter. Plain codes
                            // such as "H/5" leave it unset.
                            if(values.Length > 1)
                            {
                                prefix = values[0];
                                if(prefix.Length > 1)
                                {
                                    data.specialParticle = true;
                                }
                            } else
                            {
                                data.specialParticle = true;
                            }

                            

                            // cardType is set before SetupCard, and the trap state is applied only
                            // after setup.
                            data.cardType = s;
                            data.SetupCard(string.Empty);
                            if (bool.Parse((string)cardInfo["isTrapped"])) data.Trap();
                            UpdateDeckDisplay();

                            if (cardObj.GetComponent<cardData>().cardType == "headhunt")
                            {

                                cardObj.GetComponent<cardData>().UpdateHeadHuntAmount();

                            }
                            playCards[i] = cardObj;
                        }

                        
                        
                    }
                }

                savePlayCards = new List<List<object>>();



                // The hands and the equip slot are restored in the order leftHand, rightHand,
                // equip. j indexes both handsAndEquip and the switch cases below.
                savePlayCards.Add((List<object>)entry["leftHand"]);
                savePlayCards.Add((List<object>)entry["rightHand"]);
                savePlayCards.Add((List<object>)entry["equip"]);

                GameObject[] handsAndEquip = new GameObject[] {playerLeftHandButton, playerRightHandButton, playerEquipHandButton };

                for (int j = 0; j < 3; j++)
                {
                    var cardsData = savePlayCards[j];

                    foreach (var card in cardsData)
                    {
                        var cardInfo = (Dictionary<string, object>)card;
                        if ((string)cardInfo["cardType"] == "empty")
                        {
                            switch (j)
                            {
                                case 0:
                                    leftHand = null;
                                    break;
                                case 1:
                                    rightHand = null;
                                    break;
                                case 2:
                                    equip = null;
                                    break;
                            }
                        } else
                        {
                            GameObject cardObj = PoolManager.Pools["Pool"].Spawn("card").gameObject;
                            cardObj.transform.parent = tableObj.transform;
                            cardObj.transform.position = handsAndEquip[j].transform.position;
                            cardObj.transform.localScale = new Vector3(1f, 1f, 1f);
                            // Unlike the play slots, hand and equip cards restore their saved z.
                            cardObj.transform.localPosition = new Vector3(cardObj.transform.localPosition.x, cardObj.transform.localPosition.y, int.Parse((string)cardInfo["z"]));


                            cardData data = cardObj.GetComponent<cardData>();

                            string s = (string)cardInfo["cardType"];

                            string[] values = s.Split('/');

                            string prefix = string.Empty;

                            if (values.Length > 1)
                            {
                                prefix = values[0];
                                if (prefix.Length > 1)
                                {
                                    data.specialParticle = true;
                                }
                            }
                            else
                            {
                                data.specialParticle = true;
                            }



                            data.cardType = s;
                            data.SetupCard(string.Empty);
                            UpdateDeckDisplay();

                            if (cardObj.GetComponent<cardData>().cardType == "headhunt")
                            {

                                cardObj.GetComponent<cardData>().UpdateHeadHuntAmount();

                            }

                            // A club in either hand with a saved z of -1 is restored as bashed:
                            // the flag is set and the top icon shows "statusbash", raised to y
                            // 165.
                            if (cardObj.GetComponent<cardData>().cardType == "C")
                            {
                                if (j == 0 || j == 1)
                                {
                                    if (int.Parse((string)cardInfo["z"]) == -1)
                                    {
                                        cardObj.GetComponent<cardData>().isBashed = true;
                                        tk2dSprite newSprite = cardObj.GetComponent<cardData>().iconTop.GetComponent<tk2dSprite>();
                                        newSprite.SetSprite("statusbash");
                                        newSprite.transform.localPosition = new Vector3(newSprite.transform.localPosition.x, 165, 0);
                                    }
                                }
                            }


                            switch (j)
                            {
                                case 0:
                                    leftHand = cardObj;
                                    break;
                                case 1:
                                    rightHand = cardObj;
                                    break;
                                case 2:
                                    equip = cardObj;
                                    break;
                            }

                            // Cards that were marked for removal when saved are put back into
                            // playedCardsToRemove.
                            if (bool.Parse((string)cardInfo["playedCardsToRemove"]))
                            {
                                switch (j)
                                {
                                    case 0:
                                        playedCardsToRemove.Add(leftHand);
                                        break;
                                    case 1:
                                        playedCardsToRemove.Add(rightHand);
                                        break;
                                    case 2:
                                        playedCardsToRemove.Add(equip);
                                        break;
                                }
                            }

                            // In a hand, an H or D card with amount 0 is deactivated. In the equip
                            // slot only D is checked.
                            if(j == 0 || j == 1)
                            {
                                if(data.cardType == "H" || data.cardType == "D")
                                {
                                    if(data.amount == 0)
                                    {
                                        data.DeactivateCard();
                                    }
                                }
                            }

                            if (j == 2)
                            {
                                if (data.cardType == "D" && data.amount == 0)
                                {
                                    data.DeactivateCard();
                                }
                            }
                        }
 
                    }
                }

            }

            // After restoring, the displays are refreshed, the pause button bounces to local (475,
            // 8) and is made clickable, and the keeper sequence runs.
            UpdateMainDisplay();
            UpdateDeckDisplay();

            iTween.MoveTo(pauseBtnObj, iTween.Hash("x", 475, "y", 8, "islocal", true, "easeType", "easeOutBounce", "time", 1f));

            pauseBtnObj.GetComponent<BoxCollider>().enabled = true;

            StartCoroutine(CoKeeperSaveGame());

        }

    }

    /// <summary>
    /// Short timed sequence after a restore. The keeper goes idle and refreshes its card stack, a
    /// shuffle sound plays, and then the room-complete check starts.
    /// </summary>
    private IEnumerator CoKeeperSaveGame()
    {
        yield return new WaitForSeconds(0.1f);
        keeper.PlayAnimation("idle");
        keeper.UpdateCardStack();
        
        // The "alchiShuffle" sound plays only when activeDealer is 1 and energySave is off. Every
        // other case plays "hoerniShuffle".
        if (activeDealer == 1 && !ObscuredPrefs.GetBool("energySave"))
        {
            AudioController.Play("alchiShuffle");
        }
        else
        {
            AudioController.Play("hoerniShuffle");
        }
        yield return new WaitForSeconds(0.2f);

        StartCoroutine(CoCheckIfRoomIsComplete());
    }

    private void SaveGameState()
    {

        // Builds the JSON by string concatenation. Every value is written as a quoted string,
        // which matches the (string) casts and int.Parse calls in CreateGameState.
        string s = "{\"gameState\": [{";

        s += "\"deck\":\"";

        // Lists are joined with commas, or written as "empty" when they have no entries. For
        // example, a deck of H/2 and M/5 gives "deck":"H/2,M/5".
        if (deck.Count > 0)
        {
            for (int i = 0; i < deck.Count; i++)
            {
                s += deck[i];
                if (i != deck.Count - 1)
                {
                    s += ",";
                }
            }
        }
        else
        {
            s += "empty";
        }

        s += "\",";

        s += "\"cardsRemoved\":\"";

        if (cardsRemoved.Count > 0)
        {
            for (int i = 0; i < cardsRemoved.Count; i++)
            {
                s += cardsRemoved[i];
                if (i != cardsRemoved.Count - 1)
                {
                    s += ",";
                }
            }
        }
        else
        {
            s += "empty";
        }

        s += "\",";

        s += "\"cardsSold\":\"";

        if (cardsSold.Count > 0)
        {
            for (int i = 0; i < cardsSold.Count; i++)
            {
                s += cardsSold[i];
                if (i != cardsSold.Count - 1)
                {
                    s += ",";
                }
            }
        }
        else
        {
            s += "empty";
        }

        s += "\",";

        s += "\"killedMonsters\":\"";



        if (killedMonsters.Count > 0)
        {
            for (int i = 0; i < killedMonsters.Count; i++)
            {
                s += killedMonsters[i];
                if (i != killedMonsters.Count - 1)
                {
                    s += ",";
                }
            }
        }
        else
        {
            s += "empty";
        }

        s += "\",";

        s += "\"headhuntAmount\":\"";
        s += headhuntAmount + "\",";

        s += "\"gold\":\"";
        s += gold + "\",";
        s += "\"delve\":\"";
        s += ObscuredPrefs.GetInt("delveScore") + "\",";
        s += "\"redraw\":\"";
        s += redrawCost + "\",";

        s += "\"specialCards\":\"";

        for (int i = 0; i < specialCardsList.Count; i++)
        {
            s += specialCardsList[i].ToString();
            if (i != specialCardsList.Count - 1)
            {
                s += ",";
            }
        }

        s += "\",";

        // The player is written as an array with one object, which CreateGameState iterates with
        // foreach. The sorting layer is saved as well.
        s += "\"player\":[{";

        s += "\"health\":\"";
        s += health + "\",";
        s += "\"maxHealth\":\"";
        s += maxHealth + "\",";
        s += "\"reflect\":\"" + reflectActive;
        s += "\",";
        s += "\"revive\":\"" + reviveActive;
        s += "\",";
        s += "\"bash\":\"" + bashActive;
        s += "\",";
        s += "\"frenzy\":\"" + frenzyActive;
        s += "\",";
        s += "\"z\":\"";
        s += playerCard.transform.localPosition.z + "\",";
        s += "\"layer\":\"";
        s += playerCard.GetComponent<tk2dSprite>().SortingOrder + "\"}],";

        //playcards
        for (int i = 0; i < 4; i++)
        {
            s += "\"playCard" + i + "\":[{";

            s += "\"cardType\":\"";

            // An empty slot writes "empty" for its type, amount and maxAmount and "false" for its
            // trap state. CreateGameState checks only the type.
            if (playCards[i] != empty)
            {
                s += GetCardCodeForCard(playCards[i]) + "\",";
            }
            else
            {
                s += "empty\",";
            }

            s += "\"isTrapped\":\"";

            if (playCards[i] != empty)
            {
                s += playCards[i].GetComponent<cardData>().isTrapped + "\",";
            }
            else
            {
                s += "false\",";
            }

            s += "\"amount\":\"";

            if (playCards[i] != empty)
            {
                s += playCards[i].GetComponent<cardData>().amount + "\",";
            }
            else
            {
                s += "empty\",";
            }

            s += "\"maxAmount\":\"";

            if (playCards[i] != empty)
            {
                s += playCards[i].GetComponent<cardData>().maxAmount + "\"}],";
            }
            else
            {
                s += "empty\"}],";
            }
        }

        //left hand
        s += "\"leftHand\":[{";

        if (leftHand != null)
        {
            s += "\"cardType\":\"";
            s += GetCardCodeForCard(leftHand) + "\",";
            s += "\"amount\":\"";
            s += leftHand.GetComponent<cardData>().amount + "\",";
            s += "\"maxAmount\":\"";
            s += leftHand.GetComponent<cardData>().maxAmount + "\",";
            // Contains checks whether this exact card object is in playedCardsToRemove. On load
            // the flag re-adds it.
            if (playedCardsToRemove.Contains(leftHand))
            {

                s += "\"playedCardsToRemove\":\"";
                s += "true\",";
            }
            else
            {
                s += "\"playedCardsToRemove\":\"";
                s += "false\",";
            }
            s += "\"z\":\"";
            // z is written as a float. CreateGameState reads it with int.Parse and treats -1 as
            // the bashed state for clubs in a hand.
            s += leftHand.transform.localPosition.z;
        }
        else
        {
            s += "\"cardType\":\"";
            s += "empty";
        }
        s += "\"}],";

        //right hand
        s += "\"rightHand\":[{";

        if (rightHand != null)
        {
            s += "\"cardType\":\"";
            s += GetCardCodeForCard(rightHand) + "\",";
            s += "\"amount\":\"";
            s += rightHand.GetComponent<cardData>().amount + "\",";
            s += "\"maxAmount\":\"";
            s += rightHand.GetComponent<cardData>().maxAmount + "\",";
            if (playedCardsToRemove.Contains(rightHand))
            {
                s += "\"playedCardsToRemove\":\"";
                s += "true\",";
            }
            else
            {
                s += "\"playedCardsToRemove\":\"";
                s += "false\",";
            }
            s += "\"z\":\"";
            s += rightHand.transform.localPosition.z;
        }
        else
        {
            s += "\"cardType\":\"";
            s += "empty";
        }
        s += "\"}],";

        //equip
        s += "\"equip\":[{";


        if (equip != null)
        {
            s += "\"cardType\":\"";
            s += GetCardCodeForCard(equip) + "\",";
            s += "\"amount\":\"";
            s += equip.GetComponent<cardData>().amount + "\",";
            s += "\"maxAmount\":\"";
            s += equip.GetComponent<cardData>().maxAmount + "\",";
            if (playedCardsToRemove.Contains(equip))
            {
                s += "\"playedCardsToRemove\":\"";
                s += "true\",";
            }
            else
            {
                s += "\"playedCardsToRemove\":\"";
                s += "false\",";
            }
            s += "\"z\":\"";
            s += equip.transform.localPosition.z;
        }
        else
        {
            s += "\"cardType\":\"";
            s += "empty";
        }

        s += "\"}]";

        s += "}]}";

        // Stored under the same per-mode key that CreateGameState reads. The gameStateSaved flag
        // is set with it, and Save writes both to storage.
        ObscuredPrefs.SetString("gameState" + ObscuredPrefs.GetString("gameMode"), s);

        ObscuredPrefs.SetBool("gameStateSaved" + ObscuredPrefs.GetString("gameMode"), true);
        ObscuredPrefs.Save();

    }

    /// <summary>
    /// After one second, shows the localized first tutorial bubble, sets the step to 1 and allows
    /// the tutorial to advance.
    /// </summary>
    IEnumerator CoStartTutorial()
    {
        yield return new WaitForSeconds(1f);
        CreateTutorialBubble(ScriptLocalization.Get("tutorial.step1"), 0f, -430);
        tutorialStep = 1;
        canAdvancedTutorial = true;
    }

    public void OpenPause()
    {
        AudioController.Play("button");
        canTap = false;

        StartCoroutine(CoPause());
    }

    /// <summary>
    /// Same as OpenPause, except that the menu opens only when no card is currently tapped.
    /// </summary>
    private void Pause()
    {
        if(cardTapedOn == null)
        {
            AudioController.Play("button");
            canTap = false;

            StartCoroutine(CoPause());
        }
        
    }

    private void DisablePauseButton()
    {
        pauseBtnObj.GetComponent<BoxCollider>().enabled = false;
    }

    private void EnablePauseButton()
    {
        pauseBtnObj.GetComponent<BoxCollider>().enabled = true;
    }


    IEnumerator CoPause()
    {
        // The menu is created only if no object named "pauseMenu" exists. Setting the name below
        // is what lets this check find it on later calls.
        if (!GameObject.Find("pauseMenu"))
        {
            GameObject menuObj = Instantiate((Resources.Load("pauseMenu") as GameObject));
            menuObj.transform.parent = scalerObj.transform;
            menuObj.transform.localScale = new Vector3(1, 1, 1);
            menuObj.transform.localPosition = new Vector3(0, 1845, 0);
            menuObj.name = "pauseMenu";

            // The pause button is disabled and moved into the menu. Its local y of -1845 cancels
            // the menu's y of 1845 at unit scale, so it stays on screen while moving with the
            // menu.
            pauseBtnObj.GetComponent<BoxCollider>().enabled = false;

            pauseBtnObj.transform.parent = menuObj.transform;
            pauseBtnObj.transform.localPosition = new Vector3(475, -1845, pauseBtnObj.transform.localPosition.z);

            pauseBtnObj.GetComponent<batController>().Active();

        }
        
        yield return new WaitForSeconds(0.01f);
    }
}
