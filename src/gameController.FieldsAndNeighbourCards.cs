/*
 * Resolves a magic card played from a hand slot (activeMagicHand) onto a chosen table card
 * (selectedPlayCard), with one coroutine per effect: duplicate, buff, swap, poison, battlecry and
 * betrayal. Each coroutine first moves the magic card just below the target. It then changes the
 * amount and maxAmount of the target or of its neighbours in playCards, where the `empty` object
 * marks a vacant slot. Every one of them ends the same way: it despawns the magic card to the
 * "Pool" pool, clears whichever of leftHand or rightHand held it, nulls both shared fields,
 * refreshes the deck display and starts CoCheckIfRoomIsComplete. The caller must set
 * selectedPlayCard and activeMagicHand before starting a coroutine, and must not change them until
 * it ends, because both are read again after each yield.
 */
using I2.Loc;
using PathologicalGames;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

public partial class gameController : MonoBehaviour
{
    public GameObject deckButton;
    public GameObject playerCard;
    public GameObject empty;

    /// <summary>
    /// Target card of the magic card being resolved; the coroutines read it across several yields
    /// and set it to null as their last state change.
    /// </summary>
    GameObject selectedPlayCard;

    GameObject leftHand;
    GameObject rightHand;
    GameObject equip;

    /// <summary>
    /// Magic card currently being played; the coroutines compare it by reference with leftHand and
    /// rightHand to decide which hand slot to clear, even after it has been despawned.
    /// </summary>
    GameObject activeMagicHand;
    /// <summary>
    /// CoDuplicate reads this value: when it is 1, the copy flies to dealAnchorObj; any other value
    /// sends it to deckButton.
    /// </summary>
    public int activeDealer = 0;

    /// <summary>
    /// CoBetrayal sets this to true for each neighbour it hits.
    /// </summary>
    private bool displayMonsterAttackFx = false;

    public GameObject tableObj;
    public GameObject dealAnchorObj;

    /// <summary>
    /// The row of table cards. A card's neighbours are the entries at its index minus one and plus
    /// one, and vacant positions hold the `empty` object rather than null.
    /// </summary>
    GameObject[] playCards;
    int health;
    int maxHealth;
    /// <summary>
    /// Poison, battlecry and betrayal set this to false whenever they change or remove a card.
    /// </summary>
    bool canSkip = false;

    /// <summary>
    /// Card codes still to be drawn; CoDuplicate inserts copies into it.
    /// </summary>
    public List<string> deck;

    public GameObject playerButton;
    public GameObject playerLeftHandButton;
    public GameObject playerRightHandButton;
    public GameObject playerEquipHandButton;
    public GameObject pauseBtnObj;
    public GameObject scalerObj;
    public GameObject discard;
    public GameObject slot0;
    public GameObject slot1;
    public GameObject slot2;
    public GameObject slot3;
    public GameObject deckBg;
    public GameObject knifeIcon;
    public GameObject maskAnim;
    public GameObject shopboxObj;
    public GameObject textDeck;
    public GameObject textMainDisplay;
    public GameObject textPlayerGold;
    public GameObject textPlayerHp;
    public GameObject pool;
    public keeperController keeper;
    public shopBoxAnimationController shopbox;
    public int redrawRaise;

    GameObject activeSwordHand;
    GameObject cardHighlight;
    GameObject tooltip;
    GameObject tutorialBubble;
    GameObject cardHoldOn;
    GameObject currentHighlightSlot;
    GameObject cardAllowedToDrag;
    GameObject cardTapedOn;

    List<GameObject> playedCardsToRemove;
    List<GameObject> statusIcons;
    List<GameObject> cardsAllowedToDrag;
    List<string> cardsSold;
    List<string> cardsRemoved;
    List<string> killedMonsters;
    List<string> specialCardsSelected;
    List<string> dailySpecialCardsUsed;
    public List<int> specialCardsList;

    public int gold;
    public int headhuntAmount;
    int tutorialStep;
    int frenzyActive;
    int reviveActive;
    int reflectActive;
    int bashActive;
    int redrawCost;
    int room;
    int damageTakenThisTurn;

    public bool canTap;
    bool canAdvancedTutorial;
    bool banderoleOpen;
    bool canGoToNextRoom;
    bool canPlacesCard;
    bool canShake;
    bool firstDeal;
    bool firstShuffle;
    bool highlightCreated;
    bool resetDamageTaken;
    bool abilityCardUsed;

    /// <summary>
    /// Adds a copy of the target's card code to the deck and plays a short animation of a temporary
    /// card that shows the copy and then flies to the deck. The target itself is left unchanged.
    /// </summary>
    IEnumerator CoDuplicate()
    {
        // The pause button stays disabled for the whole sequence and is enabled again only after
        // the magic card has been despawned; the other coroutines here leave it alone.
        DisablePauseButton();

        activeMagicHand.GetComponent<cardData>().MoveCardToLayer(GetNextHighestSortLayer());
        AudioController.Play("cardHoerniPlay");
        // Slides the magic card to 100 units below the target in table-local coordinates over 0.3
        // s, then waits 0.5 s so the move finishes before the effect.
        iTween.MoveTo(activeMagicHand, iTween.Hash("x", selectedPlayCard.transform.localPosition.x, "y", selectedPlayCard.transform.localPosition.y - 100, "islocal", true, "time", 0.3f));
        yield return new WaitForSeconds(0.5f);

        StartCoroutine(ActivateSpecialCard(activeMagicHand));

        CreateFloaterAtCard(selectedPlayCard, ScriptLocalization.Get("cardtype." + activeMagicHand.GetComponent<cardData>().cardType));
        AudioController.Play("duplicate");
        // The spawned card is only a visual; the real copy is the code inserted into the deck
        // below.
        GameObject card = PoolManager.Pools["Pool"].Spawn("card").gameObject;
        card.transform.parent = tableObj.transform;
        card.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
        // Starts 100 units above the target at z -1 so it is drawn in front of the table cards,
        // and at a tenth of its scale so it can grow in.
        card.transform.localPosition = new Vector3(selectedPlayCard.transform.localPosition.x, selectedPlayCard.transform.localPosition.y + 100, -1);

        string cardType = GetCardCodeForCard(selectedPlayCard);
        // Random.Range with int arguments excludes the maximum, so for a non-empty deck the copy
        // goes in at index 0 to Count-1 and is never appended after the last entry; for an empty
        // deck Range(0, 0) gives 0.
        deck.Insert(UnityEngine.Random.Range(0, deck.Count), cardType);

        string nextCard = cardType;
        // The cardType variable is reused here as scratch. The special particle is set when the
        // code has no '/', or when the part before the first '/' is longer than one character:
        // "ab/3" and "x" get it, "a/3" does not.
        string[] cardDetails = nextCard.Split('/');
        cardType = string.Empty;
        if (cardDetails.Length > 1)
        {
            cardType = cardDetails[0];
            if (cardType.Length > 1)
            {
                card.GetComponent<cardData>().specialParticle = true;
            }
        }
        else
        {
            card.GetComponent<cardData>().specialParticle = true;
        }

        card.GetComponent<cardData>().cardType = nextCard;
        // Set the display code on the pooled card first so that SetupCard builds its face from
        // this code.
        card.GetComponent<cardData>().SetupCard(string.Empty);

        UpdateDeckDisplay();
        card.GetComponent<cardData>().MoveCardToLayer(GetNextHighestSortLayer());
        card.GetComponent<cardData>().EnableShadow();

        // Grows to full scale with a bounce over 0.5 s and tilts by a random whole number of
        // degrees. The argument order is (3, -3), and the result is shown for 2 s.
        iTween.ScaleTo(card, iTween.Hash("x", 1, "y", 1, "z", 1, "islocal", true, "easeType", "easeOutBounce", "time", 0.5f));
        iTween.RotateTo(card, iTween.Hash("z", UnityEngine.Random.Range(3, -3), "islocal", true, "easeType", "easeOutQuad", "time", 0.3f));
        yield return new WaitForSeconds(2.0f);

        // Hides the face, then waits 0.6 s before shrinking it and flying it off.
        card.GetComponent<cardData>().HideCard();

        yield return new WaitForSeconds(0.6f);

        card.GetComponent<cardData>().DisableShadow();

        iTween.ScaleTo(card, iTween.Hash("x", 0.3f, "y", 0.3f, "z", 0.3f, "islocal", true, "easeType", "easeOutQuad", "time", 0.3f));
        GameObject target = deckButton;
        if(activeDealer == 1)
        {
            target = dealAnchorObj;
        }
        // Uses world coordinates ("islocal" false) because the anchor objects are read through
        // their world transform.position rather than through the table's local space.
        iTween.MoveTo(card, iTween.Hash("x", target.transform.position.x, "y", target.transform.position.y, "islocal", false, "easeType", "easeOutQuad", "time", 0.3f));

       
        yield return new WaitForSeconds(0.3f);
        // Returns the temporary card to the pool once its 0.3 s flight ends; the deck already
        // holds its code.
        PoolManager.Pools["Pool"].Despawn(card.transform, PoolManager.Pools["Pool"].transform);

        // Turns off the collider so the spent magic card cannot be tapped during the final
        // half-second before it is despawned.
        activeMagicHand.GetComponent<BoxCollider>().enabled = false;
        yield return new WaitForSeconds(0.5f);

        PoolManager.Pools["Pool"].Despawn(activeMagicHand.transform, PoolManager.Pools["Pool"].transform);
        // Frees whichever hand slot the magic card came from; a magic card outside both hands
        // clears neither.
        if (activeMagicHand == leftHand)
        {
            leftHand = null;
        }
        else if (activeMagicHand == rightHand)
        {
            rightHand = null;
        }

        selectedPlayCard = null;
        activeMagicHand = null;

        UpdateDeckDisplay();

        EnablePauseButton();
        StartCoroutine(CoCheckIfRoomIsComplete());
    }

    /// <summary>
    /// Adds the magic card's amount to the target. If the target is a hand card of type "H" or "D",
    /// it is cashed in on the spot and its amount is zeroed.
    /// </summary>
    IEnumerator CoBuff()
    {
        activeMagicHand.GetComponent<cardData>().MoveCardToLayer(GetNextHighestSortLayer());
        AudioController.Play("cardHoerniPlay");
        iTween.MoveTo(activeMagicHand, iTween.Hash("x", selectedPlayCard.transform.localPosition.x, "y", selectedPlayCard.transform.localPosition.y - 100, "islocal", true, "time", 0.3f));
        yield return new WaitForSeconds(0.5f);

        StartCoroutine(ActivateSpecialCard(activeMagicHand));

        CreateFloaterAtCard(selectedPlayCard, "+" + activeMagicHand.GetComponent<cardData>().amount + " " + ScriptLocalization.Get("cardtype." + activeMagicHand.GetComponent<cardData>().cardType));
        AudioController.Play("buff");
        
        // Raises maxAmount whenever the new amount passes it, so the amount never shows above its
        // maximum. For example, amount 4 with max 5 plus a buff of 3 gives 7 with max 7.
        selectedPlayCard.GetComponent<cardData>().amount += activeMagicHand.GetComponent<cardData>().amount;

        if (selectedPlayCard.GetComponent<cardData>().amount > selectedPlayCard.GetComponent<cardData>().maxAmount)
        {
            selectedPlayCard.GetComponent<cardData>().maxAmount = selectedPlayCard.GetComponent<cardData>().amount;
        }

        selectedPlayCard.GetComponent<cardData>().DisplayValues();
        selectedPlayCard.GetComponent<cardData>().Hit();

        yield return new WaitForSeconds(0.5f);

        activeMagicHand.GetComponent<BoxCollider>().enabled = false;
        yield return new WaitForSeconds(0.5f);

        PoolManager.Pools["Pool"].Despawn(activeMagicHand.transform, PoolManager.Pools["Pool"].transform);

        // An "H" card sitting in the left or right hand heals the player at once with its boosted
        // amount. A card of that type still on the table only keeps the higher value.
        if (selectedPlayCard.GetComponent<cardData>().cardType == "H")
        {
            if (selectedPlayCard == leftHand || selectedPlayCard == rightHand)
            {
                CreateFloaterAtCard(playerCard, "+" + selectedPlayCard.GetComponent<cardData>().amount);
                AudioController.Play("equipPotion");
                selectedPlayCard.GetComponent<cardData>().DeactivateCard();
                
                // Receives the old health and the unclamped sum, before the clamp below is
                // applied.
                playerCard.GetComponent<playerCardController>().CheckPlayerHp(health, health + selectedPlayCard.GetComponent<cardData>().amount);

                // Health is capped at maxHealth. For example, health 8, max 13 and a boosted
                // amount of 7 gives 13, not 15.
                if (health + selectedPlayCard.GetComponent<cardData>().amount >= maxHealth)
                {
                    health = maxHealth;
                }
                else
                {
                    health += selectedPlayCard.GetComponent<cardData>().amount;
                }

                // Zeroes the card's value once it has been spent, so it cannot pay out again.
                selectedPlayCard.GetComponent<cardData>().amount = 0;
                selectedPlayCard.GetComponent<cardData>().DisplayValues();
                UpdateMainDisplay();
            }
        }
        // A "D" card in either hand or in the equip slot is cashed in. The moving coin floater
        // gets the slot name, so its animation starts from that slot.
        if (selectedPlayCard.GetComponent<cardData>().cardType == "D")
        {
            if (selectedPlayCard == leftHand || selectedPlayCard == rightHand || selectedPlayCard == equip)
            {
                selectedPlayCard.GetComponent<cardData>().DeactivateCard();
                CreateFloaterAtCard(selectedPlayCard, "+<sprite=\"CardCrawlIcons\" index=1 tint=1>" + selectedPlayCard.GetComponent<cardData>().amount);
                AudioController.Play("equipCoin");

                StartCoroutine(CreateCoinParticleAt(selectedPlayCard));

                if (selectedPlayCard == leftHand)
                {
                    StartCoroutine(CreateMovingCoinFloater(selectedPlayCard.GetComponent<cardData>().amount, "leftHand"));
                }
                else if (selectedPlayCard == rightHand)
                {
                    StartCoroutine(CreateMovingCoinFloater(selectedPlayCard.GetComponent<cardData>().amount, "rightHand"));
                }
                else if (selectedPlayCard == equip)
                {
                    StartCoroutine(CreateMovingCoinFloater(selectedPlayCard.GetComponent<cardData>().amount, "equip"));
                }

                selectedPlayCard.GetComponent<cardData>().amount = 0;
                selectedPlayCard.GetComponent<cardData>().DisplayValues();
            }
        }

        // The magic card was despawned above, but the reference comparison still picks out the
        // hand slot it came from.
        if (activeMagicHand == leftHand)
        {
            leftHand = null;
        }
        else if (activeMagicHand == rightHand)
        {
            rightHand = null;
        }

       

        selectedPlayCard = null;
        activeMagicHand = null;

        UpdateDeckDisplay();
        StartCoroutine(CoCheckIfRoomIsComplete());
    }

    /// <summary>
    /// Exchanges the target's amount with that of one neighbour. Only neighbours that are not
    /// `empty` and whose amount is not zero can take part.
    /// </summary>
    IEnumerator CoSwap()
    {
        activeMagicHand.GetComponent<cardData>().MoveCardToLayer(GetNextHighestSortLayer());
        AudioController.Play("cardHoerniPlay");
        iTween.MoveTo(activeMagicHand, iTween.Hash("x", selectedPlayCard.transform.localPosition.x, "y", selectedPlayCard.transform.localPosition.y - 100, "islocal", true, "time", 0.3f));
        yield return new WaitForSeconds(0.5f);

        StartCoroutine(ActivateSpecialCard(activeMagicHand));
        GameObject cardLeft = null;
        GameObject cardRight = null;
        GameObject swapCard = null;

        // The scan goes over the whole row. If the target is not in playCards, both neighbours
        // stay null and the swap fails.
        for (int c = 0; c < playCards.Length; c++)
        {
            if (playCards[c] == selectedPlayCard)
            {
                if (c - 1 >= 0 && playCards[c - 1] != empty && playCards[c - 1].GetComponent<cardData>().amount != 0)
                {
                    cardLeft = playCards[c - 1];
                }
                if (c + 1 < playCards.Length && playCards[c + 1] != empty && playCards[c + 1].GetComponent<cardData>().amount != 0)
                {
                    cardRight = playCards[c + 1];
                }
            }
        }

        // With no usable neighbour, the magic card shows "can't swap". It is still consumed by the
        // cleanup below.
        if (cardLeft == null && cardRight == null)
        {
            CreateFloaterAtCard(activeMagicHand, ScriptLocalization.Get("game.cantswap"));
        }
        else
        {
            if ((cardLeft == null && cardRight != null) || (cardLeft != null && cardRight == null))
            {
                if (cardLeft != null)
                {
                    swapCard = cardLeft;
                }
                else if (cardRight != null)
                {
                    swapCard = cardRight;
                }
            }
            else if (cardLeft != null && cardRight != null)
            {
                // When both neighbours qualify, one is picked at random; Range(0, 2) returns 0 or
                // 1.
                GameObject[] choices = new GameObject[] { cardLeft, cardRight };
                swapCard = choices[UnityEngine.Random.Range(0, choices.Length)];
            }

            AudioController.Play("swap");
            CreateFloaterAtCard(selectedPlayCard, ScriptLocalization.Get("cardtype." + activeMagicHand.GetComponent<cardData>().cardType));
            CreateFloaterAtCard(swapCard, ScriptLocalization.Get("cardtype." + activeMagicHand.GetComponent<cardData>().cardType));

            // Both values are saved before either is written, so the exchange does not lose one of
            // them.
            int amountSelected = selectedPlayCard.GetComponent<cardData>().amount;
            int amountSwap = swapCard.GetComponent<cardData>().amount;

            selectedPlayCard.GetComponent<cardData>().amount = amountSwap;
            swapCard.GetComponent<cardData>().amount = amountSelected;

            // Each card's maxAmount rises to its new amount if needed. For example, target 2/2
            // with neighbour 9/9 becomes target 9/9 and neighbour 2/9.
            if (selectedPlayCard.GetComponent<cardData>().amount > selectedPlayCard.GetComponent<cardData>().maxAmount)
            {
                selectedPlayCard.GetComponent<cardData>().maxAmount = selectedPlayCard.GetComponent<cardData>().amount;
            }

            if (swapCard.GetComponent<cardData>().amount > swapCard.GetComponent<cardData>().maxAmount)
            {
                swapCard.GetComponent<cardData>().maxAmount = swapCard.GetComponent<cardData>().amount;
            }

            selectedPlayCard.GetComponent<cardData>().DisplayValues();
            swapCard.GetComponent<cardData>().DisplayValues();

            // This pause runs only after a successful swap; a failed swap goes straight to
            // cleanup.
            yield return new WaitForSeconds(0.5f);
        }

        activeMagicHand.GetComponent<BoxCollider>().enabled = false;
        yield return new WaitForSeconds(0.5f);

        PoolManager.Pools["Pool"].Despawn(activeMagicHand.transform, PoolManager.Pools["Pool"].transform);
        if (activeMagicHand == leftHand)
        {
            leftHand = null;
        }
        else if (activeMagicHand == rightHand)
        {
            rightHand = null;
        }

        selectedPlayCard = null;
        activeMagicHand = null;
        UpdateDeckDisplay();
        StartCoroutine(CoCheckIfRoomIsComplete());
    }

    /// <summary>
    /// Deals the magic card's amount to the target and half of it, rounded down, to each non-empty
    /// neighbour. Any card brought to zero or below is removed from play.
    /// </summary>
    IEnumerator CoPoisened()
    {
        activeMagicHand.GetComponent<cardData>().MoveCardToLayer(GetNextHighestSortLayer());
        AudioController.Play("cardHoerniPlay");
        iTween.MoveTo(activeMagicHand, iTween.Hash("x", selectedPlayCard.transform.localPosition.x, "y", selectedPlayCard.transform.localPosition.y - 100, "islocal", true, "time", 0.3f));
        yield return new WaitForSeconds(0.5f);

        AudioController.Play("poisen_glass");
        // Unlike the other effects, this one does not call ActivateSpecialCard. It records the
        // magic card as removed and fades it right away, though the object is despawned only at
        // the end.
        activeMagicHand.GetComponent<BoxCollider>().enabled = false;
        AddCardToRemovedCards(activeMagicHand);
        activeMagicHand.GetComponent<cardData>().FadeOut(true);

        // Neighbours are any non-empty slots, whatever their amount, and they are captured before
        // the target may be removed.
        GameObject cardLeft = null;
        GameObject cardRight = null;

        for (int c = 0; c < playCards.Length; c++)
        {
            if (playCards[c] == selectedPlayCard)
            {
                if (c - 1 >= 0 && playCards[c - 1] != empty)
                {
                    cardLeft = playCards[c - 1];
                }
                if (c + 1 < playCards.Length && playCards[c + 1] != empty)
                {
                    cardRight = playCards[c + 1];
                }
            }
        }


        cardData selectedData = selectedPlayCard.GetComponent<cardData>();

        int damage = activeMagicHand.GetComponent<cardData>().amount;
        // The int division already drops the remainder, so Mathf.Floor does not change it. Damage
        // 5 gives splash 2, and damage 1 gives splash 0, which still shows as "-0" with hit
        // effects.
        int splashDamage = (int)Mathf.Floor(damage / 2);

        canSkip = false;

        if (damage > 0)
        {
            CreateFloaterAtCard(selectedPlayCard, "-" + damage);
            StartCoroutine(CreateAttackParticleAt(selectedPlayCard));
            StartCoroutine(Shake(8f, 0.3f));
            selectedPlayCard.GetComponent<cardData>().Hit();
            AudioController.Play("monsterHit2");
            AudioController.Play("poisen");

            // A killed target is set to 0, faded, made untappable, taken out of playCards,
            // recorded as removed and despawned, in that order.
            if (selectedData.amount - damage <= 0)
            {
                selectedData.amount = 0;
                selectedData.DisplayValues();

                yield return new WaitForSeconds(0.4f);

                selectedPlayCard.GetComponent<cardData>().FadeOut(true);
                yield return new WaitForSeconds(0.5f);

                selectedPlayCard.GetComponent<BoxCollider>().enabled = false;

                PlayCardsRemove(selectedPlayCard);
                AddCardToRemovedCards(selectedPlayCard);
                PoolManager.Pools["Pool"].Despawn(selectedPlayCard.transform, PoolManager.Pools["Pool"].transform);
            }
            else
            {
                selectedData.amount -= damage;
                selectedData.DisplayValues();

                yield return new WaitForSeconds(0.5f);
            }

            // With no neighbours there is no splash to deal.
            if (cardLeft == null && cardRight == null)
            {

            }
            else
            {
                GameObject[] targets = new GameObject[] { cardLeft, cardRight };

                foreach (GameObject target in targets)
                {
                    if (target != null)
                    {
                        cardData targetData = target.GetComponent<cardData>();

                        CreateFloaterAtCard(target, "-" + splashDamage);
                        StartCoroutine(CreateAttackParticleAt(target));
                        StartCoroutine(Shake(8f, 0.3f));
                        target.GetComponent<cardData>().Hit();
                        AudioController.Play("monsterHit2");

                        // A neighbour that already stands at zero or below is removed without
                        // taking damage. One with a positive amount is removed only if the splash
                        // brings it to zero or below.
                        if (targetData.amount > 0)
                        {
                            if (targetData.amount - splashDamage <= 0)
                            {
                                targetData.amount = 0;
                                targetData.DisplayValues();

                                yield return new WaitForSeconds(0.4f);

                                target.GetComponent<cardData>().FadeOut(true);
                                yield return new WaitForSeconds(0.5f);

                                target.GetComponent<BoxCollider>().enabled = false;

                                PlayCardsRemove(target);
                                AddCardToRemovedCards(target);
                                PoolManager.Pools["Pool"].Despawn(target.transform, PoolManager.Pools["Pool"].transform);
                            }
                            else
                            {
                                targetData.amount -= splashDamage;
                                targetData.DisplayValues();
                            }
                        }
                        else
                        {
                            yield return new WaitForSeconds(0.4f);

                            target.GetComponent<cardData>().FadeOut(true);
                            yield return new WaitForSeconds(0.5f);

                            target.GetComponent<BoxCollider>().enabled = false;

                            PlayCardsRemove(target);
                            AddCardToRemovedCards(target);
                            PoolManager.Pools["Pool"].Despawn(target.transform, PoolManager.Pools["Pool"].transform);
                        }
                    }
                }
            }
        }
        else
        {
            // A magic card with zero or negative damage misses entirely, and its neighbours are
            // not touched.
            CreateFloaterAtCard(selectedPlayCard, ScriptLocalization.Get("game.missed"));
        }

        yield return new WaitForSeconds(0.5f);

        // The magic card is despawned here after its earlier fade; it was already recorded as
        // removed.
        PoolManager.Pools["Pool"].Despawn(activeMagicHand.transform, PoolManager.Pools["Pool"].transform);
        if (activeMagicHand == leftHand)
        {
            leftHand = null;
        }
        else if (activeMagicHand == rightHand)
        {
            rightHand = null;
        }

        selectedPlayCard = null;
        activeMagicHand = null;
        UpdateDeckDisplay();
        StartCoroutine(CoCheckIfRoomIsComplete());
    }

    /// <summary>
    /// Sets the amount of each non-empty neighbour equal to the target's amount. The target itself
    /// is unchanged, and values can go down as well as up.
    /// </summary>
    IEnumerator CoBattlecry()
    {
        activeMagicHand.GetComponent<cardData>().MoveCardToLayer(GetNextHighestSortLayer());
        AudioController.Play("cardHoerniPlay");
        iTween.MoveTo(activeMagicHand, iTween.Hash("x", selectedPlayCard.transform.localPosition.x, "y", selectedPlayCard.transform.localPosition.y - 100, "islocal", true, "time", 0.3f));
        yield return new WaitForSeconds(0.5f);

        StartCoroutine(ActivateSpecialCard(activeMagicHand));

        AudioController.Play("equalize");

        GameObject cardLeft = null;
        GameObject cardRight = null;

        for (int c = 0; c < playCards.Length; c++)
        {
            if (playCards[c] == selectedPlayCard)
            {
                if (c - 1 >= 0 && playCards[c - 1] != empty)
                {
                    cardLeft = playCards[c - 1];
                }
                if (c + 1 < playCards.Length && playCards[c + 1] != empty)
                {
                    cardRight = playCards[c + 1];
                }
            }
        }

        if (cardLeft == null && cardRight == null)
        {
            CreateFloaterAtCard(activeMagicHand, ScriptLocalization.Get("game.missed"));
        }
        else
        {
            GameObject[] targets = new GameObject[] { cardLeft, cardRight };

            foreach (GameObject target in targets)
            {
                if (target != null)
                {
                    // A special neighbour is set only if its amount is above zero; otherwise it
                    // shows "missed". A non-special neighbour is always set.
                    if (target.GetComponent<cardData>().specialCard)
                    {
                        if (target.GetComponent<cardData>().amount > 0)
                        {
                            canSkip = false;
                            // maxAmount is only raised, never lowered. With the target at 6, a
                            // neighbour at 3/4 becomes 6/6 and one at 8/8 becomes 6/8.
                            target.GetComponent<cardData>().amount = selectedPlayCard.GetComponent<cardData>().amount;
                            if (target.GetComponent<cardData>().amount > target.GetComponent<cardData>().maxAmount)
                            {
                                target.GetComponent<cardData>().maxAmount = target.GetComponent<cardData>().amount;
                            }

                            target.GetComponent<cardData>().DisplayValues();
                            StartCoroutine(Shake(8f, 0.3f));
                            target.GetComponent<cardData>().Hit();
                            CreateFloaterAtCard(target, selectedPlayCard.GetComponent<cardData>().amount.ToString());
                        }
                        else
                        {
                            CreateFloaterAtCard(target, ScriptLocalization.Get("game.missed"));
                        }
                    }
                    else
                    {
                        canSkip = false;
                        target.GetComponent<cardData>().amount = selectedPlayCard.GetComponent<cardData>().amount;
                        if (target.GetComponent<cardData>().amount > target.GetComponent<cardData>().maxAmount)
                        {
                            target.GetComponent<cardData>().maxAmount = target.GetComponent<cardData>().amount;
                        }

                        target.GetComponent<cardData>().DisplayValues();
						StartCoroutine(Shake(8f, 0.3f));
                        target.GetComponent<cardData>().Hit();
                        CreateFloaterAtCard(target, selectedPlayCard.GetComponent<cardData>().amount.ToString());
                    }
                }
            }
        }

        activeMagicHand.GetComponent<BoxCollider>().enabled = false;
        yield return new WaitForSeconds(0.5f);

        PoolManager.Pools["Pool"].Despawn(activeMagicHand.transform, PoolManager.Pools["Pool"].transform);
        if (activeMagicHand == leftHand)
        {
            leftHand = null;
        }
        else if (activeMagicHand == rightHand)
        {
            rightHand = null;
        }

        selectedPlayCard = null;
        activeMagicHand = null;
        UpdateDeckDisplay();
        StartCoroutine(CoCheckIfRoomIsComplete());
    }

    /// <summary>
    /// Strikes each non-empty neighbour with the target's amount. The target keeps its own amount.
    /// </summary>
    IEnumerator CoBetrayal()
    {
        activeMagicHand.GetComponent<cardData>().MoveCardToLayer(GetNextHighestSortLayer());
        AudioController.Play("cardHoerniPlay");
        iTween.MoveTo(activeMagicHand, iTween.Hash("x", selectedPlayCard.transform.localPosition.x, "y", selectedPlayCard.transform.localPosition.y - 100, "islocal", true, "time", 0.3f));
        yield return new WaitForSeconds(0.5f);

        StartCoroutine(ActivateSpecialCard(activeMagicHand));
        
        GameObject cardLeft = null;
        GameObject cardRight = null;

        for (int c = 0; c < playCards.Length; c++)
        {
            if (playCards[c] == selectedPlayCard)
            {
                if (c - 1 >= 0 && playCards[c - 1] != empty)
                {
                    cardLeft = playCards[c - 1];
                }
                if (c + 1 < playCards.Length && playCards[c + 1] != empty)
                {
                    cardRight = playCards[c + 1];
                }
            }
        }

        if (cardLeft == null && cardRight == null)
        {
            CreateFloaterAtCard(activeMagicHand, ScriptLocalization.Get("game.missed"));
        }
        else
        {
            GameObject[] targets = new GameObject[] { cardLeft, cardRight };

            foreach (GameObject target in targets)
            {
                if (target != null)
                {
                    // Set before the branch, so any neighbour, even one that is only damaged,
                    // turns this flag on.
                    displayMonsterAttackFx = true;

                    // A special neighbour is removed outright, whatever its amount.
                    if (target.GetComponent<cardData>().specialCard)
                    {
                        canSkip = false;
                        CreateFloaterAtCard(target, ScriptLocalization.Get("game.remove"));
                        AudioController.Play("betrayal");
                        StartCoroutine(CreateAttackParticleAt(target));
                        StartCoroutine(Shake(8f, 0.3f));
                        target.GetComponent<cardData>().Hit();
                        yield return new WaitForSeconds(0.4f);

                        target.GetComponent<cardData>().FadeOut(true);
                        AddCardToRemovedCards(target);
                        yield return new WaitForSeconds(0.5f);

                        target.GetComponent<BoxCollider>().enabled = false;

                        PlayCardsRemove(target);
                        PoolManager.Pools["Pool"].Despawn(target.transform, PoolManager.Pools["Pool"].transform);
                    }
                    else
                    {
                        // A non-special neighbour is removed when the target's amount is at least
                        // its own. With the target at 5, a neighbour at 5 is removed and one at 7
                        // drops to 2.
                        if (selectedPlayCard.GetComponent<cardData>().amount >= target.GetComponent<cardData>().amount)
                        {
                            canSkip = false;
                            CreateFloaterAtCard(target, "-" + selectedPlayCard.GetComponent<cardData>().amount);
                            AudioController.Play("betrayal");
                            StartCoroutine(Shake(8f, 0.3f));
                            StartCoroutine(CreateAttackParticleAt(target));
                            target.GetComponent<cardData>().Hit();

                            target.GetComponent<cardData>().amount = 0;
                            target.GetComponent<cardData>().DisplayValues();

                            yield return new WaitForSeconds(0.4f);

                            target.GetComponent<cardData>().FadeOut(true);
                            AddCardToRemovedCards(target);
                            yield return new WaitForSeconds(0.5f);

                            target.GetComponent<BoxCollider>().enabled = false;

                            PlayCardsRemove(target);
                            PoolManager.Pools["Pool"].Despawn(target.transform, PoolManager.Pools["Pool"].transform);
                        }
                        else
                        {
                            // Partial damage leaves canSkip as it was; only a removal sets it to
                            // false.
                            CreateFloaterAtCard(target, "-" + selectedPlayCard.GetComponent<cardData>().amount);
                            AudioController.Play("betrayal");
                            StartCoroutine(Shake(8f, 0.3f));
                            StartCoroutine(CreateAttackParticleAt(target));
                            target.GetComponent<cardData>().Hit();
                            target.GetComponent<cardData>().amount -= selectedPlayCard.GetComponent<cardData>().amount;
                            target.GetComponent<cardData>().DisplayValues();
                        }
                    }
                }
            }
        }

        // Shared cleanup: the spent magic card is made untappable, despawned after half a second,
        // and its hand slot and the shared selection fields are cleared.
        activeMagicHand.GetComponent<BoxCollider>().enabled = false;
        yield return new WaitForSeconds(0.5f);

        PoolManager.Pools["Pool"].Despawn(activeMagicHand.transform, PoolManager.Pools["Pool"].transform);
        if (activeMagicHand == leftHand)
        {
            leftHand = null;
        }
        else if (activeMagicHand == rightHand)
        {
            rightHand = null;
        }

        selectedPlayCard = null;
        activeMagicHand = null;
        UpdateDeckDisplay();
        StartCoroutine(CoCheckIfRoomIsComplete());
    }
}
