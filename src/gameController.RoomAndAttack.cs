/*
 * Coroutines on the game controller that resolve a player's action on the table and then decide
 * whether the current room is finished. An attack (CoAttackMonsterWithSword, reached directly or
 * via MoveSwordOnMonster) or a sale to the shop box (CoCheckDiscard) ends by starting
 * CoCheckIfRoomIsComplete. That coroutine either declares a win, hands input back, or clears the
 * played cards, increments room and starts CoDealCards. They share controller state:
 * selectedPlayCard and activeSwordHand as inputs, leftHand/rightHand/equip slots, the
 * canTap/canSkip flags, frenzyActive and the playedCardsToRemove list. Every card and effect is
 * timed with WaitForSeconds so animations finish before pooled objects are despawned.
 */
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using Holoville.HOTween;
using I2.Loc;
using PathologicalGames;
using UnityEngine;

public partial class gameController : MonoBehaviour {
    #region room completion
    /// <summary>
    /// Runs after each resolved action. When canGoToNextRoom is false it only saves and returns,
    /// leaving canTap unchanged. Otherwise it counts live table cards and picks one of four
    /// outcomes: win, keep playing with an empty deck, advance to the next room, or keep playing
    /// the current room.
    /// </summary>
    IEnumerator CoCheckIfRoomIsComplete() {                
        // The save happens before any room decision, so progress after every action persists in
        // these two modes, whether or not the room ends.
        if (ObscuredPrefs.GetString("gameMode") == "normal" || ObscuredPrefs.GetString("gameMode") == "constructed") {
            SaveGameState();
        }
        
        if (canGoToNextRoom) {
            // Input is blocked while the decision is made. The two branches that keep the current
            // room open set it back to true. The win and next-room branches leave it false.
            canTap = false;
            bool playCardsEmpty = true;
            foreach (GameObject card in playCards) {
                // Slots holding the shared `empty` placeholder and trapped cards do not count as
                // live. A table holding only trapped cards therefore counts as empty.
                if (card != empty && !card.GetComponent<cardData>().isTrapped) {
                    playCardsEmpty = false;
                }
            }

            // A win needs both conditions: no cards left to deal and no live card on the table.
            if (deck.Count == 0 && playCardsEmpty) {
                //Completed game
                yield return new WaitForSeconds(0.3f);

                //Sell equipped item remaining

                if(equip != null) {
                    // Only equipment of these five types is cashed in at the end. Its current
                    // amount is paid out as that many coin particles plus a floater, then set to 0
                    // and redrawn. Equipment of any other type is left as is.
                    if(equip.GetComponent<cardData>().cardType == "S" || equip.GetComponent<cardData>().cardType == "C" || equip.GetComponent<cardData>().cardType == "H" || equip.GetComponent<cardData>().cardType == "tamed" || equip.GetComponent<cardData>().cardType == "poisened") {
                        equip.GetComponent<cardData>().DeactivateCard();
                        CreateFloaterAtCard(equip, "+<sprite=\"CardCrawlIcons\" index=1 tint=1>" + equip.GetComponent<cardData>().amount);
                        AudioController.Play("equipCoin");
                        StartCoroutine(CreateMovingCoinFloater(equip.GetComponent<cardData>().amount, "equip"));
                        StartCoroutine(CreateCoinParticleAt(equip));
                        equip.GetComponent<cardData>().amount = 0;
                        equip.GetComponent<cardData>().DisplayValues();
                    }
                }

                yield return new WaitForSeconds(0.5f);
                // Each played card gets 0.4 s to fade before it is despawned, so clearing N cards
                // takes about 0.4·N seconds.
                foreach (GameObject card in playedCardsToRemove) {
                    card.GetComponent<cardData>().MoveCardToLayer(GetNextHighestSortLayer());
                    AudioController.Play("cardHoerniPlay");
                    card.GetComponent<BoxCollider>().enabled = false;

                    // The hand or equip slot is cleared before the card goes back to the pool.
                    // Pooled objects are respawned later, and a leftover slot reference would then
                    // point at an unrelated card.
                    if (card == leftHand) {
                        leftHand = null;
                    }
                    else if (card == rightHand) {
                        rightHand = null;
                    }
                    else if (card == equip) {
                        equip = null;
                    }

                    card.GetComponent<cardData>().MoveCardToLayer(GetNextHighestSortLayer());
                    card.GetComponent<cardData>().FadeOut(true);
                    AddCardToRemovedCards(card);

                    yield return new WaitForSeconds(0.4f);

                    // Despawning reparents the card under the pool's own transform, taking it off
                    // the table hierarchy.
                    PoolManager.Pools["Pool"].Despawn(card.transform, PoolManager.Pools["Pool"].transform);
                }
                // The list is cleared only after the loop, because a List cannot be modified while
                // foreach is iterating it.
                playedCardsToRemove.Clear();

                // GameOver("win") is the final step. yield break stops the coroutine so none of
                // the later branches run.
                GameOver("win");
                yield break;
            }
            else if (deck.Count == 0 && (!playCardsEmpty)) {
                // The deck is empty but live cards remain, so the room cannot advance; the player
                // just gets input back to keep playing.
                canTap = true;
            }
            else if (deck.Count >= 1) {
                // A new room is dealt once fewer than two live cards remain. Example: four slots
                // with three `empty` placeholders and one monster gives cardsLeft = 1, so the room
                // advances. With two monsters left, cardsLeft = 2 and only canTap is restored.
                int cardsLeft = 0;
                foreach (GameObject card in playCards) {
                    if (card != empty && !card.GetComponent<cardData>().isTrapped) {
                        cardsLeft++;
                    }
                }

                if (cardsLeft < 2) {
                    yield return new WaitForSeconds(0.3f);
                    // This is the same staggered fade-and-despawn of played cards as in the win
                    // path, including clearing the hand and equip references.
                    foreach (GameObject card in playedCardsToRemove) {
                        card.GetComponent<cardData>().MoveCardToLayer(GetNextHighestSortLayer());
                        AudioController.Play("cardHoerniPlay");
                        card.GetComponent<BoxCollider>().enabled = false;
                        if (card == leftHand) {
                            leftHand = null;
                        } else if (card == rightHand) {
                            rightHand = null;
                        } else if (card == equip) {
                            equip = null;
                        }

                        card.GetComponent<cardData>().MoveCardToLayer(GetNextHighestSortLayer());
                        card.GetComponent<cardData>().FadeOut(true);
                        AddCardToRemovedCards(card);

                        yield return new WaitForSeconds(0.4f);

                        PoolManager.Pools["Pool"].Despawn(card.transform, PoolManager.Pools["Pool"].transform);
                    }
                    playedCardsToRemove.Clear();
                    // All four steps follow the clearing of played cards. room is incremented
                    // before UpdateMainDisplay so the new room number is shown, and CoDealCards
                    // starts last, once the table has been emptied of played cards.
                    resetDamageTaken = true;
                    room++;
                    UpdateMainDisplay();
                    StartCoroutine(CoDealCards());
                } else {
                    canTap = true;
                }
            }
        }
    }
    #endregion

    #region discard
    /// <summary>
    /// Sells selectedPlayCard to the shop box, but only when it is one of the table cards or the
    /// equipped card. Anything else, such as a card held in leftHand or rightHand, is refused and
    /// input is simply handed back.
    /// </summary>
    IEnumerator CoCheckDiscard() {
        bool isNotInHand = false;
        foreach (GameObject playCard in playCards) {
            if (playCard == selectedPlayCard) {
                isNotInHand = true;
            }
        }
        if (isNotInHand || selectedPlayCard == equip) {
            // Selling a table card uses up the option to skip. Selling the equipped card leaves
            // canSkip untouched.
            if (selectedPlayCard != equip) {
                canSkip = false;
            }
            UpdateDeckDisplay();
            selectedPlayCard.GetComponent<cardData>().MoveCardToLayer(GetNextHighestSortLayer());
            // The card is taken out of the table list before its move tween starts. Any room check
            // after this no longer counts it as live.
            PlayCardsRemove(selectedPlayCard);
            selectedPlayCard.GetComponent<cardData>().HideCard();
            selectedPlayCard.GetComponent<BoxCollider>().enabled = false;
            iTween.MoveTo(selectedPlayCard, iTween.Hash("x", discard.transform.position.x, "y", discard.transform.position.y, "time", 0.3f));

            // In the tutorial, pooled highlight objects may sit under the card as children. They
            // are despawned here so they are not carried into the pool along with the card.
            if (ObscuredPrefs.GetString("gameMode") == "tutorial") {
                foreach (Transform child in selectedPlayCard.transform) {
                    if (child.tag == "highlight") {
                        PoolManager.Pools["Pool"].Despawn(child, PoolManager.Pools["Pool"].transform);
                    }
                }
            }

            yield return new WaitForSeconds(0.5f);

            // The reward depends on the type. Special and tamed cards only show the "discard"
            // text. Type D shows the "thanks" text. Every other card pays out its amount: a card
            // of amount 4 spawns 4 coin particles and a "+4" floater.
            if (selectedPlayCard.GetComponent<cardData>().specialCard || selectedPlayCard.GetComponent<cardData>().cardType == "tamed") {
                CreateFloaterAtCard(selectedPlayCard, ScriptLocalization.Get("game.discard"), true);
            }
            else if (selectedPlayCard.GetComponent<cardData>().cardType == "D") {
                CreateFloaterAtCard(selectedPlayCard, ScriptLocalization.Get("game.thanks"), true);
            }
            else {
                // "shop" matches none of the named sources in CreateMovingCoinFloater, so these
                // coins start from random points around the discard pile.
                StartCoroutine(CreateMovingCoinFloater(selectedPlayCard.GetComponent<cardData>().amount, "shop"));
                CreateFloaterAtCard(selectedPlayCard, "+<sprite=\"CardCrawlIcons\" index=1 tint=1>" + selectedPlayCard.GetComponent<cardData>().amount, true);
                StartCoroutine(CreateCoinParticleAt(selectedPlayCard));
            }
            shopbox.PlayAnimation("eat");
            AudioController.Play("shopBox");
            selectedPlayCard.GetComponent<cardData>().FadeOut(false);
            AddCardToRemovedCards(selectedPlayCard);
            // A sold card is recorded both as removed and as sold.
            AddCardToSoldCards(selectedPlayCard);

            yield return new WaitForSeconds(0.3f);

            // The card is despawned 0.3 s after fading starts. The comparisons below still work
            // afterwards because they use reference equality only.
            PoolManager.Pools["Pool"].Despawn(selectedPlayCard.transform, PoolManager.Pools["Pool"].transform);

            // The equipment is also dropped from playedCardsToRemove. Otherwise the
            // room-completion loop would later fade and despawn a card that has already gone back
            // to the pool.
            if (selectedPlayCard == equip) {
                playedCardsToRemove.Remove(equip);
                equip = null;
            }

            selectedPlayCard = null;
            UpdateMainDisplay();
            // The room check runs last, once the sale is fully resolved and selectedPlayCard is
            // null. That check also saves the game.
            StartCoroutine(CoCheckIfRoomIsComplete());
        } else {
            canTap = true;
        }
    }
    #endregion 

    #region particles
    /// <summary>
    /// Spawns `amount` pooled coin particles in a single frame; an amount of 0 or less spawns none.
    /// Each particle is placed at a random point in a box around the source. The box is ±50 around
    /// the discard pile by default, and ±77 horizontally and ±100 vertically around a hand, equip,
    /// player or target card. For example, amount 3 with "equip" puts three coins inside a 154×200
    /// area centred on the equip button.
    /// </summary>
    IEnumerator CreateMovingCoinFloater(int amount, string source, GameObject target = null) {
        for (int i = 0; i < amount; i++) {
            GameObject floaterClone = PoolManager.Pools["Pool"].Spawn("coinParticleMove").gameObject;

            if (floaterClone != null) {
                floaterClone.transform.parent = scalerObj.transform;

                // These discard-pile coordinates stay in effect when source is null or is any
                // string not matched below, such as "shop".
                float posX = Random.Range(discard.transform.position.x - 50, discard.transform.position.x + 50);
                float posY = Random.Range(discard.transform.position.y - 50, discard.transform.position.y + 50);

                if (source != null) {
                    if (source == "leftHand") {
                        posX = Random.Range(playerLeftHandButton.transform.position.x - 77, playerLeftHandButton.transform.position.x + 77);
                        posY = Random.Range(playerLeftHandButton.transform.position.y - 100, playerLeftHandButton.transform.position.y + 100);
                    }
                    else if (source == "rightHand") {
                        posX = Random.Range(playerRightHandButton.transform.position.x - 77, playerRightHandButton.transform.position.x + 77);
                        posY = Random.Range(playerRightHandButton.transform.position.y - 100, playerRightHandButton.transform.position.y + 100);
                    }
                    else if (source == "equip") {
                        posX = Random.Range(playerEquipHandButton.transform.position.x - 77, playerEquipHandButton.transform.position.x + 77);
                        posY = Random.Range(playerEquipHandButton.transform.position.y - 100, playerEquipHandButton.transform.position.y + 100);
                    }
                    else if (source == "playerCard") {
                        posX = Random.Range(playerCard.transform.position.x - 77, playerCard.transform.position.x + 77);
                        posY = Random.Range(playerCard.transform.position.y - 100, playerCard.transform.position.y + 100);
                    } else if (source == "card") {
                        // Only the "card" source reads target, so target must be passed whenever
                        // source is "card".
                        posX = Random.Range(target.transform.position.x - 77, target.transform.position.x + 77);
                        posY = Random.Range(target.transform.position.y - 100, target.transform.position.y + 100);
                    }
                }

                floaterClone.transform.position = new Vector2(posX, posY);
                // Assigning transform.parent keeps the world scale, which changes localScale.
                // Resetting it to 1 makes the particle take on scalerObj's scale.
                floaterClone.transform.localScale = new Vector3(1, 1, 1);
                // The source string is handed to the particle's controller before StartMove, so
                // the controller knows where the coin came from when it starts moving.
                floaterClone.GetComponent<coinParticleController>().obj = source;
                floaterClone.GetComponent<coinParticleController>().StartMove();
            }
        }
        // This single short wait comes after the loop, so it delays only the end of the coroutine,
        // not the spawning.
        yield return new WaitForSeconds(0.01f);
    }

    /// <summary>
    /// Spawns `amount` heart particles at random points within ±77 horizontally and ±100 vertically
    /// of the player card, then starts each one moving.
    /// </summary>
    IEnumerator CreateMovingHeartFloater(int amount) {
        for (int i = 0; i < amount; i++) {
            // Unlike the coin particles, hearts are created with Instantiate from Resources on
            // every call rather than taken from the pool.
            GameObject floaterClone = Instantiate(Resources.Load("heartParticleMove")) as GameObject;

            floaterClone.transform.parent = scalerObj.transform;

            float posX = Random.Range(playerCard.transform.position.x - 77, playerCard.transform.position.x + 77);
            float posY = Random.Range(playerCard.transform.position.y - 100, playerCard.transform.position.y + 100);

            // z = -1 puts the heart just in front of the cards at depth 0.
            floaterClone.transform.position = new Vector3(posX, posY, -1);
            floaterClone.transform.localScale = new Vector3(1, 1, 1);
            floaterClone.GetComponent<heartParticleController>().StartMove();
        }
        yield return new WaitForSeconds(0.01f);
    }
    #endregion

    /// <summary>
    /// Drags a monster back to its original local position, then places the sword 100 units below
    /// that point, with 0.4 s and 0.3 s pauses so each tween finishes before the next step.
    /// </summary>
    IEnumerator MoveSwordOnMonster(GameObject monster, GameObject sword, float orgX, float orgY) {
        AudioController.Play("cardHoerniPlay");
        UpdateDeckDisplay();
        iTween.MoveTo(monster, iTween.Hash("x", orgX, "y", orgY, "islocal", true, "easeType", "easeOutQuad", "time", 0.3f));
        yield return new WaitForSeconds(0.4f);

        sword.GetComponent<cardData>().MoveCardToLayer(GetNextHighestSortLayer());
        AudioController.Play("cardHoerniPlay");
        iTween.MoveTo(sword, iTween.Hash("x", orgX, "y", orgY - 100, "islocal", true, "easeType", "easeOutQuad", "time", 0.3f));
        yield return new WaitForSeconds(0.3f);

        // These two fields are the only inputs CoAttackMonsterWithSword reads, so they must be set
        // before it is started.
        activeSwordHand = sword;
        selectedPlayCard = monster;
        StartCoroutine(CoAttackMonsterWithSword());
    }

    #region Card Actions

    #region Game logic

    /// <summary>
    /// Resolves one blow of activeSwordHand against selectedPlayCard. Types S and tamed deal damage
    /// equal to their amount and are used up unless frenzy is active. Type C deals the same damage
    /// but loses 1 point per blow and is removed at 0. Any other type only moves over the monster.
    /// Every path ends with the frenzy countdown and a room check.
    /// </summary>
    IEnumerator CoAttackMonsterWithSword() {
        UpdateDeckDisplay();
        activeSwordHand.GetComponent<cardData>().MoveCardToLayer(GetNextHighestSortLayer());
        AudioController.Play("cardHoerniPlay");
        iTween.MoveTo(activeSwordHand, iTween.Hash("x", selectedPlayCard.transform.localPosition.x, "y", selectedPlayCard.transform.localPosition.y - 100, "islocal", true, "easeType", "easeOutQuad", "time", 0.3f));
        yield return new WaitForSeconds(0.3f);

        if (activeSwordHand.GetComponent<cardData>().cardType == "S" || activeSwordHand.GetComponent<cardData>().cardType == "tamed") {
            // While frenzy is active the weapon returns to its hand, so it is not faded out here.
            if(frenzyActive == 0) {
                activeSwordHand.GetComponent<cardData>().FadeOut(false);
            }
            yield return new WaitForSeconds(0.3f);
            CreateFloaterAtCard(selectedPlayCard, "-" + activeSwordHand.GetComponent<cardData>().amount);

            // The shake duration is the weapon amount divided by 10, capped at 0.6 s, and its
            // strength is amount + 5. A weapon of 4 shakes for 0.4 s at strength 9; a weapon of 12
            // shakes for 0.6 s at strength 17.
            float duration = activeSwordHand.GetComponent<cardData>().amount;
            duration /= 10;

            if (duration > 0.6f) {
                duration = 0.6f;
            }
            StartCoroutine(Shake(activeSwordHand.GetComponent<cardData>().amount + 5, duration));
            // A tamed card raises displayMonsterAttackFx, so CreateAttackParticleAt plays the
            // monster-attack clip once and then clears the flag.
            if (activeSwordHand.GetComponent<cardData>().cardType != "tamed") {
                AudioController.Play("swordHit");
                StartCoroutine(CreateAttackParticleAt(selectedPlayCard));
            } else {
                displayMonsterAttackFx = true;
                StartCoroutine(CreateAttackParticleAt(selectedPlayCard));
            }

            selectedPlayCard.GetComponent<cardData>().Hit();
            AudioController.Play("monsterHit2");

            // Because the test is >=, an equal value kills. A sword of 5 against a monster of 5
            // kills it; a sword of 3 against a monster of 5 leaves the monster at 2.
            if (activeSwordHand.GetComponent<cardData>().amount >= selectedPlayCard.GetComponent<cardData>().amount) {
                canSkip = false;
                AudioController.Play("monsterDie1");
                selectedPlayCard.GetComponent<cardData>().amount = 0;
                selectedPlayCard.GetComponent<cardData>().DisplayValues();

                // With frenzy active, the weapon flies back to the button of whichever hand holds
                // it and keeps its value. Once the tween ends its z is forced back to -1.
                if (frenzyActive > 0) {
                    AudioController.Play("cardHoerniPlay");
                    if (activeSwordHand == leftHand) {
                        iTween.MoveTo(activeSwordHand, iTween.Hash("x", playerLeftHandButton.transform.localPosition.x, "y", playerLeftHandButton.transform.localPosition.y, "islocal", true, "easeType", "easeOutQuad", "time", 0.3f));
                    } else if (activeSwordHand == rightHand) {
                        iTween.MoveTo(activeSwordHand, iTween.Hash("x", playerRightHandButton.transform.localPosition.x, "y", playerRightHandButton.transform.localPosition.y, "islocal", true, "easeType", "easeOutQuad", "time", 0.3f));
                    }
                    yield return new WaitForSeconds(0.4f);
                    activeSwordHand.transform.localPosition = new Vector3(activeSwordHand.transform.localPosition.x, activeSwordHand.transform.localPosition.y, -1f);
                } else {
                    AddCardToRemovedCards(activeSwordHand);
                    // This path assumes the weapon sits in a hand: any card other than leftHand
                    // clears rightHand.
                    if (activeSwordHand == leftHand) {
                        leftHand = null;
                    } else {
                        rightHand = null;
                    }
                    PoolManager.Pools["Pool"].Despawn(activeSwordHand.transform, PoolManager.Pools["Pool"].transform);
                }

                yield return new WaitForSeconds(0.5f);
                // The dead monster fades, is recorded as removed and leaves the table list. It is
                // despawned 0.3 s later, when the fade is under way.
                selectedPlayCard.GetComponent<cardData>().FadeOut(true);
                AddCardToRemovedCards(selectedPlayCard);
                PlayCardsRemove(selectedPlayCard);
                yield return new WaitForSeconds(0.3f);
                PoolManager.Pools["Pool"].Despawn(selectedPlayCard.transform, PoolManager.Pools["Pool"].transform);
                selectedPlayCard = null;
            } else {
                // A surviving monster keeps its slot with its amount reduced by the weapon's
                // amount.
                selectedPlayCard.GetComponent<cardData>().amount = selectedPlayCard.GetComponent<cardData>().amount - activeSwordHand.GetComponent<cardData>().amount;
                selectedPlayCard.GetComponent<cardData>().DisplayValues();
                yield return new WaitForSeconds(0.5f);

                if(frenzyActive > 0) {
                    AudioController.Play("cardHoerniPlay");
                    if (activeSwordHand == leftHand) {
                        iTween.MoveTo(activeSwordHand, iTween.Hash("x", playerLeftHandButton.transform.localPosition.x, "y", playerLeftHandButton.transform.localPosition.y, "islocal", true, "easeType", "easeOutQuad", "time", 0.3f));
                    } else if (activeSwordHand == rightHand) {
                        iTween.MoveTo(activeSwordHand, iTween.Hash("x", playerRightHandButton.transform.localPosition.x, "y", playerRightHandButton.transform.localPosition.y, "islocal", true, "easeType", "easeOutQuad", "time", 0.3f));
                    }
                    yield return new WaitForSeconds(0.4f);
                    activeSwordHand.transform.localPosition = new Vector3(activeSwordHand.transform.localPosition.x, activeSwordHand.transform.localPosition.y, -1f);
                } else {
                    AddCardToRemovedCards(activeSwordHand);
                    if (activeSwordHand == leftHand) {
                        leftHand = null;
                    } else {
                        rightHand = null;
                    }
                    PoolManager.Pools["Pool"].Despawn(activeSwordHand.transform, PoolManager.Pools["Pool"].transform);
                }
            }
        } else if (activeSwordHand.GetComponent<cardData>().cardType == "C") {
            // The shield deals damage equal to its amount, like a weapon, but plays block effects
            // instead of the sword hit.
            CreateFloaterAtCard(selectedPlayCard, "-" + activeSwordHand.GetComponent<cardData>().amount);

            float duration = activeSwordHand.GetComponent<cardData>().amount;
            duration /= 10;

            if (duration > 0.6f) {
                duration = 0.6f;
            }
            StartCoroutine(Shake(activeSwordHand.GetComponent<cardData>().amount + 5, duration));
            StartCoroutine(CreateBlockParticleAt(selectedPlayCard));
            AudioController.Play("shieldHit0");
            selectedPlayCard.GetComponent<cardData>().Hit();
            AudioController.Play("monsterHit2");
            yield return new WaitForSeconds(0.5f);

            // The kill test is the same as for weapons: a shield of 3 kills a monster of 3 or
            // less.
            if (activeSwordHand.GetComponent<cardData>().amount >= selectedPlayCard.GetComponent<cardData>().amount) {
                canSkip = false;
                AudioController.Play("monsterDie1");
                selectedPlayCard.GetComponent<cardData>().amount = 0;
                selectedPlayCard.GetComponent<cardData>().DisplayValues();

                if (frenzyActive > 0) {
                    AudioController.Play("cardHoerniPlay");
                    if (activeSwordHand == leftHand) {
                        iTween.MoveTo(activeSwordHand, iTween.Hash("x", playerLeftHandButton.transform.localPosition.x, "y", playerLeftHandButton.transform.localPosition.y, "islocal", true, "easeType", "easeOutQuad", "time", 0.3f));
                    } else if (activeSwordHand == rightHand) {
                        iTween.MoveTo(activeSwordHand, iTween.Hash("x", playerRightHandButton.transform.localPosition.x, "y", playerRightHandButton.transform.localPosition.y, "islocal", true, "easeType", "easeOutQuad", "time", 0.3f));
                    }
                    yield return new WaitForSeconds(0.4f);
                    activeSwordHand.transform.localPosition = new Vector3(activeSwordHand.transform.localPosition.x, activeSwordHand.transform.localPosition.y, -1f);
                }
                else if(activeSwordHand.GetComponent<cardData>().amount - 1 > 0) {
                    // A shield with amount 2 or more (amount - 1 > 0) returns to its hand one
                    // point weaker, so a shield of 3 comes back as 2. A shield of 1 drops to 0 and
                    // is removed in the next branch. Frenzy takes priority and skips the wear
                    // entirely.
                    AudioController.Play("cardHoerniPlay");
                    if(activeSwordHand == leftHand) {
                        iTween.MoveTo(activeSwordHand, iTween.Hash("x", playerLeftHandButton.transform.localPosition.x, "y", playerLeftHandButton.transform.localPosition.y, "islocal", true, "easeType", "easeOutQuad", "time", 0.3f));
                    } else if (activeSwordHand == rightHand) {
                        iTween.MoveTo(activeSwordHand, iTween.Hash("x", playerRightHandButton.transform.localPosition.x, "y", playerRightHandButton.transform.localPosition.y, "islocal", true, "easeType", "easeOutQuad", "time", 0.3f));
                    }
                    yield return new WaitForSeconds(0.4f);
                    activeSwordHand.transform.localPosition = new Vector3(activeSwordHand.transform.localPosition.x, activeSwordHand.transform.localPosition.y, -1f);
                    activeSwordHand.GetComponent<cardData>().amount = activeSwordHand.GetComponent<cardData>().amount -1;
                    activeSwordHand.GetComponent<cardData>().DisplayValues();
                    CreateFloaterAtCard(activeSwordHand, "-1");
                } else {
                    CreateFloaterAtCard(activeSwordHand, "-1");
                    activeSwordHand.GetComponent<cardData>().amount = 0;
                    activeSwordHand.GetComponent<cardData>().DisplayValues();
                    activeSwordHand.GetComponent<cardData>().FadeOut(true);
                    AddCardToRemovedCards(activeSwordHand);
                    yield return new WaitForSeconds(0.3f);
                    if (activeSwordHand == leftHand) {
                        // When a worn-out shield is removed, the hand button's collider is
                        // switched back on before the slot is cleared.
                        playerLeftHandButton.GetComponent<BoxCollider>().enabled = true;
                    } else {
                        playerRightHandButton.GetComponent<BoxCollider>().enabled = true;
                    }

                    if (activeSwordHand == leftHand) {
                        leftHand = null;
                    } else {
                        rightHand = null;
                    }
                    PoolManager.Pools["Pool"].Despawn(activeSwordHand.transform, PoolManager.Pools["Pool"].transform);
                }

                yield return new WaitForSeconds(0.5f);
                selectedPlayCard.GetComponent<cardData>().FadeOut(true);
                AddCardToRemovedCards(selectedPlayCard);
                PlayCardsRemove(selectedPlayCard);
                yield return new WaitForSeconds(0.3f);
                PoolManager.Pools["Pool"].Despawn(selectedPlayCard.transform, PoolManager.Pools["Pool"].transform);
                selectedPlayCard = null;
            } else {
                // A monster that survives a shield blow is reduced by the shield's full amount,
                // before the shield's own wear is applied below.
                selectedPlayCard.GetComponent<cardData>().amount = selectedPlayCard.GetComponent<cardData>().amount - activeSwordHand.GetComponent<cardData>().amount;
                selectedPlayCard.GetComponent<cardData>().DisplayValues();


                if (frenzyActive > 0) {
                    AudioController.Play("cardHoerniPlay");
                    if (activeSwordHand == leftHand) {
                        iTween.MoveTo(activeSwordHand, iTween.Hash("x", playerLeftHandButton.transform.localPosition.x, "y", playerLeftHandButton.transform.localPosition.y, "islocal", true, "easeType", "easeOutQuad", "time", 0.3f));
                    } else if (activeSwordHand == rightHand) {
                        iTween.MoveTo(activeSwordHand, iTween.Hash("x", playerRightHandButton.transform.localPosition.x, "y", playerRightHandButton.transform.localPosition.y, "islocal", true, "easeType", "easeOutQuad", "time", 0.3f));
                    }
                    yield return new WaitForSeconds(0.4f);
                    activeSwordHand.transform.localPosition = new Vector3(activeSwordHand.transform.localPosition.x, activeSwordHand.transform.localPosition.y, -1f);
                }
                else if(activeSwordHand.GetComponent<cardData>().amount - 1 > 0) {
                    AudioController.Play("cardHoerniPlay");
                    if(activeSwordHand == leftHand) {
                        iTween.MoveTo(activeSwordHand, iTween.Hash("x", playerLeftHandButton.transform.localPosition.x, "y", playerLeftHandButton.transform.localPosition.y, "islocal", true, "easeType", "easeOutQuad", "time", 0.3f));
                    } else if (activeSwordHand == rightHand) {
                        iTween.MoveTo(activeSwordHand, iTween.Hash("x", playerRightHandButton.transform.localPosition.x, "y", playerRightHandButton.transform.localPosition.y, "islocal", true, "easeType", "easeOutQuad", "time", 0.3f));
                    }
                    yield return new WaitForSeconds(0.4f);
                    // This is the same wear step as in the kill branch, with the floater and the
                    // decrement in the opposite order, which gives the same result.
                    CreateFloaterAtCard(activeSwordHand, "-1");
                    activeSwordHand.GetComponent<cardData>().amount = activeSwordHand.GetComponent<cardData>().amount - 1;
                    activeSwordHand.GetComponent<cardData>().DisplayValues();
                    activeSwordHand.transform.localPosition = new Vector3(activeSwordHand.transform.localPosition.x, activeSwordHand.transform.localPosition.y, -1f);
                } else {
                    CreateFloaterAtCard(activeSwordHand, "-1");
                    activeSwordHand.GetComponent<cardData>().amount = 0;
                    activeSwordHand.GetComponent<cardData>().DisplayValues();
                    activeSwordHand.GetComponent<cardData>().FadeOut(true);
                    AddCardToRemovedCards(activeSwordHand);
                    yield return new WaitForSeconds(0.3f);
                    if (activeSwordHand == leftHand) {
                        playerLeftHandButton.GetComponent<BoxCollider>().enabled = true;
                    } else {
                        playerRightHandButton.GetComponent<BoxCollider>().enabled = true;
                    }

                    if (activeSwordHand == leftHand) {
                        leftHand = null;
                    } else {
                        rightHand = null;
                    }
                    PoolManager.Pools["Pool"].Despawn(activeSwordHand.transform, PoolManager.Pools["Pool"].transform);
                }
            }
        }

        // frenzyActive counts the attacks that still return the weapon. It drops by one per
        // attack, whatever the card type and whether or not the monster died, and the status icon
        // goes away when it reaches 0. A starting value of 2 protects exactly two attacks.
        if(frenzyActive > 0) {
            frenzyActive--;
            if(frenzyActive == 0) {
                RemoveStatusIcon("frenzy");
            }
        }

        // Both inputs are cleared before the room check, so no later action can reuse a despawned
        // card.
        selectedPlayCard = null;
        activeSwordHand = null;
        StartCoroutine(CoCheckIfRoomIsComplete());
    }

    #endregion

    #region base particle and GO handling
    /// <summary>
    /// Spawns a pooled effect on the target and picks the clip. The player button always gets the
    /// monster-attack clip. Otherwise the clip depends on displayMonsterAttackFx, which is consumed
    /// here. All other targets get the plain attack clip. The effect is despawned after 1 s.
    /// </summary>
    IEnumerator CreateAttackParticleAt(GameObject target) {
        GameObject hit = PoolManager.Pools["Pool"].Spawn("specialFX").gameObject;
        hit.transform.parent = target.transform;
        hit.transform.localScale = new Vector3(1f, 1f, 1f);
        hit.transform.position = target.transform.position;
        // The labelled frame is selected with gotoAndStop and the child clip is restarted from
        // frame 1. A reused pooled instance therefore always plays from the beginning.
        pumpkin.display.MovieClip mc = hit.GetComponent<MovieClipBehaviour>().movieClip;
        if (target == playerButton) {            
            mc.gotoAndStop("attackMonster");
            pumpkin.display.MovieClip attack = mc.getChildByName<pumpkin.display.MovieClip>("attackMonster");
            attack.gotoAndPlay(1);
        } else if (displayMonsterAttackFx) {
            mc.gotoAndStop("attackMonster");
            pumpkin.display.MovieClip attack = mc.getChildByName<pumpkin.display.MovieClip>("attackMonster");
            attack.gotoAndPlay(1);
            displayMonsterAttackFx = false;
        } else {
            mc.gotoAndStop("attack");
            pumpkin.display.MovieClip attack = mc.getChildByName<pumpkin.display.MovieClip>("attack");
            attack.gotoAndPlay(1);
        }

        // An order 10 above the next free sorting layer draws the effect over every card that has
        // been raised so far.
        hit.GetComponent<SortingLayerExposed>().order = (GetNextHighestSortLayer() + 10);
        hit.GetComponent<SortingLayerExposed>().UpdateOrder();
        yield return new WaitForSeconds(1f);
        PoolManager.Pools["Pool"].Despawn(hit.transform, PoolManager.Pools["Pool"].transform);
    }

    /// <summary>
    /// Shows a short block flash on the target. The flash is pinned to the target's position at z =
    /// -1, grows toward 1.1 scale, fades out after 0.3 s and returns to the pool after 0.6 s in
    /// total.
    /// </summary>
    IEnumerator CreateBlockParticleAt(GameObject target) {
        GameObject hit = PoolManager.Pools["Pool"].Spawn("blockFx").gameObject;
        // Alpha and scale are reset because this pooled object was left faded to 0 and scaled up
        // after its previous use.
        hit.transform.parent = target.transform;
        hit.transform.localScale = new Vector3(1f, 1f, 1f);
        hit.GetComponent<tk2dSprite>().color = new Color(1f, 1f, 1f, 1f);
        hit.transform.localPosition = new Vector3(0, 0, -1);
        // After positioning relative to the target, the effect is moved under tableObj. Setting
        // transform.parent keeps its world position, so the flash stays where it was placed even
        // if the target moves.
        hit.transform.parent = tableObj.transform;
        hit.GetComponent<tk2dSprite>().SortingOrder = (GetNextHighestSortLayer() + 10);
        hit.GetComponent<tk2dSpriteAnimator>().PlayFromFrame(1);
        // The 2 s scale tween outlasts the 0.6 s lifetime, so only part of the growth toward 1.1
        // is seen before despawn.
        iTween.ScaleTo(hit, iTween.Hash("x", 1.1f, "y", 1.1f, "islocal", true, "easeType", "easeOutQuad", "time", 2f));
        yield return new WaitForSeconds(0.3f);
        tk2dSprite sprite = hit.GetComponent<tk2dSprite>();
        // HOTween fades only the alpha to 0 over 0.3 s. The RGB values are copied from the current
        // colour so the tint does not change.
        HOTween.To(sprite, 0.3f, new TweenParms().Prop("color", new Color(sprite.color.r, sprite.color.g, sprite.color.b, 0f)));
        yield return new WaitForSeconds(0.3f);
        PoolManager.Pools["Pool"].Despawn(hit.transform, PoolManager.Pools["Pool"].transform);
    }
    #endregion

    #endregion
}
