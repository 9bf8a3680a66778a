using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using PathologicalGames;
using TMPro;
using UnityEngine;

public partial class gameController : MonoBehaviour
{
    public GameObject textDelve;

    // the tutorial's cards
    List<string> tutorialDeck = new List<string>() { "S/5", "C/2", "D/3", "H/4", "M/4", "M/5", "H/2", "M/3", "S/4", "D/2", "C/3", "S/3", "trap", "D/4", "M/6", "H/3", "D/5" };

    void Start()
    {
        string gameMode = ObscuredPrefs.GetString("gameMode");

        playCards = new GameObject[] { empty, empty, empty, empty };
        playedCardsToRemove = new List<GameObject>();
        statusIcons = new List<GameObject>();
        cardsAllowedToDrag = new List<GameObject>();
        cardsSold = new List<string>();
        cardsRemoved = new List<string>();
        killedMonsters = new List<string>();
        specialCardsSelected = new List<string>();
        dailySpecialCardsUsed = new List<string>();
        specialCardsList = new List<int>();
        deck = new List<string>();

        canShake = true;
        firstShuffle = true;
        firstDeal = true;
        resetDamageTaken = true;
        canGoToNextRoom = gameMode != "tutorial";
        health = 13;
        maxHealth = 13;
        gold = 0;
        room = 1;
        redrawCost = 5;
        activeDealer = ObscuredPrefs.GetInt("activeDealer");
        if (ObscuredPrefs.GetString("unlockedDealers").Split(',')[activeDealer] != "1")
        {
            activeDealer = 0;
        }

        if (!playerCard)
        {
            playerCard = Instantiate(Resources.Load("playerCard")) as GameObject;
            playerCard.name = "playerCard";
            playerCard.transform.parent = tableObj.transform;
            playerCard.transform.position = dealAnchorObj.transform.position;
        }

        UpdateDelveUI();

        if (ObscuredPrefs.GetBool("gameStateSaved" + gameMode))
        {
            CreateGameState();
        }
        else if (gameMode == "tutorial")
        {
            deck = new List<string>(tutorialDeck);
            // deck shown at step 23
            textDeck.SetActive(false);
            knifeIcon.SetActive(false);
            deckBg.SetActive(false);
            maskAnim.SetActive(false);
            UpdateMainDisplay();
            StartCoroutine(CoStartTutorial());
        }
        else if (gameMode == "delve")
        {
            CreateDelveDeck();
        }
        else if (gameMode == "custom" || gameMode == "playtest")
        {
            // the picked specials
            specialCardsList = ObscuredPrefs.GetString("specialCardsSelected").Split(',').Select(int.Parse).OrderBy(id => id).ToList();
            CreateCustomDeck();
        }
        else if (gameMode == "daily")
        {
            // the server's deck
            deck = ObscuredPrefs.GetString("dailyDeck").Split(',').ToList();
            specialCardsList = deck.Where(card => specialCardTypes.cardTypes.Contains(card)).Select(card => specialCardTypes.cardTypes.IndexOf(card)).ToList();
            UpdateMainDisplay();
            StartCoroutine(CoDealCards());
        }
        else
        {
            ShuffleDeck();
            UpdateMainDisplay();
            StartCoroutine(CoDealCards());
        }

        if (gameMode == "daily")
        {
            dailySpecialCardsUsed = specialCardsList.Select(id => specialCardTypes.cardTypes[id]).ToList();
        }
    }

    public void UpdateDelveUI()
    {
        bool delve = ObscuredPrefs.GetString("gameMode") == "delve";
        textDelve.SetActive(delve);
        if (delve)
        {
            textDelve.GetComponent<TMP_Text>().text = ObscuredPrefs.GetInt("delveScore").ToString();
        }
    }

    // skip the room
    IEnumerator CoSkipRoom()
    {
        canTap = false;
        pauseBtnObj.GetComponent<BoxCollider>().enabled = false;

        int lifeDeducted = redrawCost;
        redrawCost = redrawCost + redrawRaise;

        StartCoroutine(CoCreateRedrawKnife(playerCard));
        yield return new WaitForSeconds(1.5f);

        playerCard.GetComponent<playerCardController>().CheckPlayerHp(health, health - lifeDeducted);
        health -= lifeDeducted;
        if (health < 0)
        {
            health = 0;
        }
        CreateFloaterAtCard(playerCard, "-" + lifeDeducted);
        UpdateMainDisplay();
        UpdateDeckDisplay();

        if (health <= 0)
        {
            StartCoroutine(CoPlayerDeath());
            yield break;
        }

        foreach (GameObject card in playCards)
        {
            if (card != empty)
            {
                card.GetComponent<cardData>().HideCard();
                yield return new WaitForSeconds(0.3f);
            }
        }

        foreach (GameObject card in playCards)
        {
            if (card != empty)
            {
                deck.Add(GetCardCodeForCard(card));
                PlayCardsRemove(card);
                AudioController.Play("cardHoerniPlay");

                GameObject target = activeDealer == 1 ? dealAnchorObj : deckButton;
                iTween.MoveTo(card, iTween.Hash("x", target.transform.position.x, "y", target.transform.position.y, "islocal", false, "easeType", "easeOutQuad", "time", 0.2f));
                iTween.ScaleTo(card, iTween.Hash("x", 0.5f, "y", 0.5f, "z", 0.5f, "islocal", true, "easeType", "easeOutQuad", "time", 0.2f));

                yield return new WaitForSeconds(0.3f);
                keeper.UpdateCardStack();
                PoolManager.Pools["Pool"].Despawn(card.transform, PoolManager.Pools["Pool"].transform);
            }
        }

        StartCoroutine(CoCheckIfRoomIsComplete());
    }
}
