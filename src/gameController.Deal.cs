/*
 * Deals cards from the `deck` list into the four table slots and runs the knife "stab" sequence
 * that hurts one dealt card and then sends every remaining card back into the deck. `CoDealCards`
 * fills each empty entry of `playCards` from the front of `deck`. `CoStab` damages a random entry,
 * returns the rest to the end of `deck`, and then starts the room-complete check.
 * `CoCreateRedrawKnife` only plays the knife effect for `CoStab`. The coroutines share `canTap`,
 * `canSkip`, `playCards`, `deck`, `selectedPlayCard` and the hand references. `CoStab` turns
 * `canTap` and `canSkip` off, and in this code only the end of a `CoDealCards` pass sets `canTap`
 * back on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;
using Holoville.HOTween;
using CodeStage.AntiCheat.ObscuredTypes;
using PathologicalGames;


public partial class gameController : MonoBehaviour
{
    /// <summary>
    /// Tweens a card back over 0.2s. A card held as `leftHand`, `rightHand` or `equip` goes to its
    /// matching button's local position and ignores `x` and `y`. Any other card goes to (`x`, `y`).
    /// </summary>
    IEnumerator MoveCardToOrgPosition(GameObject card, float x, float y)
    {
        // Taps are blocked for the whole tween and are re-enabled only after the 0.25s wait below.
        canTap = false;

        AudioController.Play("cardHoerniPlay");

        if (card == leftHand)
        {
            iTween.MoveTo(card, iTween.Hash("x", playerLeftHandButton.transform.localPosition.x, "y", playerLeftHandButton.transform.localPosition.y, "z", -1, "islocal", true, "easeType", "easeOutQuad", "time", 0.2f));
        }
        else if (card == rightHand)
        {
            iTween.MoveTo(card, iTween.Hash("x", playerRightHandButton.transform.localPosition.x, "y", playerRightHandButton.transform.localPosition.y, "z", -1, "islocal", true, "easeType", "easeOutQuad", "time", 0.2f));
        }
        else if (card == equip)
        {
            iTween.MoveTo(card, iTween.Hash("x", playerEquipHandButton.transform.localPosition.x, "y", playerEquipHandButton.transform.localPosition.y, "z", -1, "islocal", true, "easeType", "easeOutQuad", "time", 0.2f));
        }
        else
        {
            iTween.MoveTo(card, iTween.Hash("x", x, "y", y, "z", -1, "islocal", true, "easeType", "easeOutQuad", "time", 0.2f));
        }

        // Waits 0.25s, a little longer than the 0.2s tween, so the tween has finished before z is
        // pinned.
        yield return new WaitForSeconds(0.25f);

        // Both branches pin z at -1 while keeping the x and y where the tween left them.
        if (card == leftHand || card == rightHand || card == equip)
        {
            card.transform.localPosition = new Vector3(card.transform.localPosition.x, card.transform.localPosition.y, -1f);
        }
        else
        {
            card.transform.localPosition = new Vector3(card.transform.localPosition.x, card.transform.localPosition.y, -1f);
        }

        // The selection is cleared before taps come back, so the next tap starts with no card
        // selected.
        selectedPlayCard = null;
        canTap = true;
    }

    /// <summary>
    /// Resets the card to unit scale on all three axes.
    /// </summary>
    void AdjustScale(GameObject card)
    {
        card.transform.localScale = new Vector3(1, 1, 1);
    }

    /// <summary>
    /// The `gameMode` pref picks the path. The normal game plays a one-time intro and then fills
    /// the empty slots. In the tutorial, step 2 plays only the intro and moves to step 3. Any other
    /// tutorial step deals like the normal game but without saving.
    /// </summary>
    IEnumerator CoDealCards()
    {
        if (ObscuredPrefs.GetString("gameMode") != "tutorial")
        {
            // `firstDeal` is cleared at once, so the intro runs only on the first call.
            if (firstDeal)
            {
                firstDeal = false;

                yield return new WaitForSeconds(1f);

                GameObject playerCard = GameObject.Find("playerCard");
                // The player card starts at 1.2 scale and the ScaleTo below shrinks it to 1 over
                // 0.5s while it moves to the player button.
                playerCard.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);

                AudioController.Play("cardHoerniPlay");
                iTween.MoveTo(playerCard, iTween.Hash("x", playerButton.transform.localPosition.x, "y", playerButton.transform.localPosition.y, "islocal", true, "easeType", "easeOutCirc", "time", 0.6f));
                iTween.ScaleTo(playerCard, iTween.Hash("x", 1, "y", 1, "z", 1, "islocal", true, "easeType", "easeOutQuad", "time", 0.5f));
                iTween.RotateTo(playerCard, iTween.Hash("z", Random.Range(3, -3), "islocal", true, "easeType", "easeOutQuad", "time", 0.9f));

                yield return new WaitForSeconds(1f);

                // For dealer 1 with energy saving off, each child particle system under the three
                // flame objects gets an emission rate of 3.
                if (activeDealer == 1)
                {
                    if (!ObscuredPrefs.GetBool("energySave"))
                    {
                        // hack to make candels bigger again
                        foreach (Transform particle in GameObject.Find("alchiFlameParticles").transform)
                        {
                            ParticleSystem.EmissionModule em = particle.gameObject.GetComponent<ParticleSystem>().emission;
                            em.rate = new ParticleSystem.MinMaxCurve(3f);
                        }

                        foreach (Transform particle in GameObject.Find("alchiFlameRight").transform)
                        {
                            ParticleSystem.EmissionModule em = particle.gameObject.GetComponent<ParticleSystem>().emission;
                            em.rate = new ParticleSystem.MinMaxCurve(3f);
                        }

                        foreach (Transform particle in GameObject.Find("alchiFlameLeft").transform)
                        {
                            ParticleSystem.EmissionModule em = particle.gameObject.GetComponent<ParticleSystem>().emission;
                            em.rate = new ParticleSystem.MinMaxCurve(3f);
                        }
                    }
                }

                // The alchi shuffle sound plays only for dealer 1 with energy saving off. Every
                // other case, including dealer 1 in energy-save mode, plays the hoerni shuffle.
                if (activeDealer == 1 && !ObscuredPrefs.GetBool("energySave"))
                {
                    AudioController.Play("alchiShuffle");
                }
                else
                {
                    AudioController.Play("hoerniShuffle");
                }

                // `firstShuffle` chooses `shuffleStart` once and plain `shuffle` after that.
                if (firstShuffle == true)
                {
                    firstShuffle = false;
                    keeper.PlayAnimation("shuffleStart");
                }
                else
                {
                    keeper.PlayAnimation("shuffle");
                }

                // Dealer 1 adds 2s of waiting before the deck opens.
                if (activeDealer == 1)
                {
                    yield return new WaitForSeconds(2f);
                }

                // The total pause after this point is 1.5s either way. If the banderole opens
                // here, 0.9s is spent on the mask tween and 0.6s is added; otherwise 1.5s is
                // waited directly.
                bool extraWait = false;

                if (banderoleOpen == false)
                {
                    GameObject.Find("deckAnim").GetComponent<tk2dSpriteAnimator>().Play("open");
                    banderoleOpen = true;
                    iTween.MoveTo(GameObject.Find("maskAnim"), iTween.Hash("x", -168, "y", -164, "islocal", true, "easeType", "easeInQuad", "time", 0.9f));
                    yield return new WaitForSeconds(0.9f);
                    // The mask is destroyed only after its 0.9s move has finished.
                    Destroy(GameObject.Find("maskAnim")); 
                    extraWait = true;
                }

                if (extraWait == true)
                {
                    yield return new WaitForSeconds(0.6f);
                }
                else
                {
                    yield return new WaitForSeconds(1.5f);
                }
            }

            ResetSortingLayers();

            // `slots[x]` is indexed by the same `x` as `playCards`, so `playCards` must not hold
            // more than these four entries.
            GameObject[] slots = { slot0, slot1, slot2, slot3 };

            // The pause button stays disabled for the whole deal loop and is re-enabled after it.
            DisablePauseButton();
            for (int x = 0; x < playCards.Length; x++)
            {
                // Only slots holding the `empty` marker are filled, and occupied slots keep their
                // cards. If the deck runs out partway through, the later empty slots stay empty.
                if (playCards[x] == empty)
                {
                    if (deck.Count > 0)
                    {
                        keeper.PlayAnimation("draw");
                        yield return new WaitForSeconds(0.2f);

                        GameObject card = PoolManager.Pools["Pool"].Spawn("card").gameObject;
                        card.transform.parent = tableObj.transform;

                        // Cards start at the deal anchor for dealer 1 and at the deck button for
                        // other dealers. `CoStab` sends returned cards to the same two points.
                        if (activeDealer == 1)
                        {
                            card.transform.position = dealAnchorObj.transform.position;
                        }
                        else
                        {
                            card.transform.position = deckButton.transform.position;
                        }

                        card.transform.localScale = new Vector3(0.3f, 0.3f, 0.3f);
                        // The card starts 70 units below its spawn point at z -1 and at 0.3 scale.
                        card.transform.localPosition = new Vector3(card.transform.localPosition.x, card.transform.localPosition.y - 70, -1f);

                        // Cards are taken from the front of `deck`, and the removal happens before
                        // any later yield, so no other pass can take the same code.
                        string nextCard = deck[0];
                        deck.RemoveAt(0);
                        // `specialParticle` is set when the code has a '/' and its first part is
                        // longer than one character, or when the code has no '/' at all. For
                        // example, "ab/3" sets it, "a/3" does not, and "x" does.
                        string[] cardDetails = nextCard.Split('/');
                        string cardType = string.Empty;

                        if (cardDetails.Length > 1) {
                            cardType = cardDetails[0];
                            if (cardType.Length > 1) {
                                card.GetComponent<cardData>().specialParticle = true;
                            }
                        } else {
                            card.GetComponent<cardData>().specialParticle = true;
                        }

                        // The full code, including any prefix, is stored as `cardType` before
                        // `SetupCard` runs.
                        card.GetComponent<cardData>().cardType = nextCard;
                        card.GetComponent<cardData>().SetupCard(string.Empty);

                        UpdateDeckDisplay();
                        // The card takes the next sort layer and shows its back until
                        // `FlipVisible` turns it over.
                        card.GetComponent<cardData>().MoveCardToLayer(GetNextHighestSortLayer());
                        card.GetComponent<cardData>().DisplayBack();

                        playCards[x] = card;
                        AudioController.Play("cardHoerniPlay");

                        if (activeDealer == 2)
                        {
                            AudioController.Play("undeadBone");
                        }

                        keeper.UpdateCardStack();

                        // Move, scale (0.3 to 1) and tilt all run for 0.3s, which is the same
                        // length as the wait that follows.
                        iTween.MoveTo(card, iTween.Hash("x", slots[x].transform.localPosition.x, "y", slots[x].transform.localPosition.y, "islocal", true, "easeType", "easeOutQuad", "time", 0.3f));
                        iTween.ScaleTo(card, iTween.Hash("x", 1, "y", 1, "z", 1, "islocal", true, "easeType", "easeOutQuad", "time", 0.3f));
                        iTween.RotateTo(card, iTween.Hash("z", Random.Range(3, -3), "islocal", true, "easeType", "easeOutQuad", "time", 0.3f));

                        // A pooled card can come back with its collider disabled, since `CoStab`
                        // disables the magic hand's collider before despawning it. The collider is
                        // therefore re-enabled, or added if it is missing.
                        yield return new WaitForSeconds(0.3f);
                        if (card.GetComponent<BoxCollider>())
                        {
                            card.GetComponent<BoxCollider>().enabled = true;
                        }
                        else
                        {
                            card.AddComponent<BoxCollider>();
                        }

                        card.GetComponent<cardData>().FlipVisible(slots[x]);
                    }
                }
            }
            EnablePauseButton();

            keeper.PlayAnimation("idle");

            // `canSkip` is set only when cards remain in the deck. `CoStab` clears it.
            if (deck.Count >= 1)
            {
                canSkip = true;
            }
            
            UpdateDeckDisplay();
            
            
            // In room 1 the pause button bounces to (475, 8) and its collider is switched on.
            if (room == 1)
            {
                iTween.MoveTo(pauseBtnObj, iTween.Hash("x", 475, "y", 8, "islocal", true, "easeType", "easeOutBounce", "time", 1f));
                pauseBtnObj.GetComponent<BoxCollider>().enabled = true;    
            }
            

            // Only the normal-game path saves state. The tutorial paths below do not.
            SaveGameState();
            
            // This is where taps are re-enabled after both this deal and a preceding `CoStab`.
            canTap = true;
        }
        else
        {
            // At tutorial step 2 no cards are dealt. If `firstDeal` is already false at this step,
            // the call only removes the bubble.
            if (tutorialStep == 2)
            {
                RemoveTutorialBubble();

                if (firstDeal)
                {
                    firstDeal = false;
                    yield return new WaitForSeconds(1.5f);

                    GameObject playerCard = GameObject.Find("playerCard");
                    playerCard.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);

                    AudioController.Play("cardHoerniPlay");
                    iTween.MoveTo(playerCard, iTween.Hash("x", playerButton.transform.localPosition.x, "y", playerButton.transform.localPosition.y, "islocal", true, "easeType", "easeOutCirc", "time", 0.6f));
                    iTween.ScaleTo(playerCard, iTween.Hash("x", 1, "y", 1, "z", 1, "islocal", true, "easeType", "easeOutQuad", "time", 0.5f));
                    iTween.RotateTo(playerCard, iTween.Hash("z", Random.Range(3, -3), "islocal", true, "easeType", "easeOutQuad", "time", 0.9f));
                    yield return new WaitForSeconds(1f);

                    // Shows the next localized tutorial text at (0, -212) and advances the step,
                    // so later calls take the dealing branch.
                    CreateTutorialBubble(ScriptLocalization.Get("tutorial.step3"), 0f, -212f);
                    canAdvancedTutorial = true;
                    tutorialStep = 3;
                }
            }
            else
            {								
                // This tutorial deal differs from the normal one in these ways: cards always start
                // at the deck button with no 70-unit drop, the scale starts at (0.5, 0.5, 0), no
                // undead sound plays and no state is saved.
                ResetSortingLayers();

                GameObject[] slots = { slot0, slot1, slot2, slot3 };

                DisablePauseButton();
                for (int x = 0; x < playCards.Length; x++)
                {
                    if (playCards[x] == empty)
                    {
                        if (deck.Count > 0)
                        {
                            keeper.PlayAnimation("draw");
                            yield return new WaitForSeconds(0.2f);

                            GameObject card = PoolManager.Pools["Pool"].Spawn("card").gameObject;
                            card.transform.parent = tableObj.transform;
                            card.transform.position = deckButton.transform.position;

                            // The zero z scale is restored to 1 by the ScaleTo below.
                            card.transform.localScale = new Vector3(0.5f, 0.5f, 0);
                            card.transform.localPosition = new Vector3(card.transform.localPosition.x, card.transform.localPosition.y, -1f);

                            string nextCard = deck[0];
                            deck.RemoveAt(0);
                            string[] cardDetails = nextCard.Split('/');
                            string cardType = string.Empty;

                            if (cardDetails.Length > 1) {
                                cardType = cardDetails[0];
                            if (cardType.Length > 1) {
                                    card.GetComponent<cardData>().specialParticle = true;
                                }
                            } else {
                                card.GetComponent<cardData>().specialParticle = true;
                            }

                            card.GetComponent<cardData>().cardType = nextCard;
                            card.GetComponent<cardData>().SetupCard(string.Empty);

                            UpdateDeckDisplay();
                            card.GetComponent<cardData>().MoveCardToLayer(GetNextHighestSortLayer());
                            card.GetComponent<cardData>().DisplayBack();

                            playCards[x] = card;

                            AudioController.Play("cardHoerniPlay");
                            keeper.UpdateCardStack();

                            iTween.MoveTo(card, iTween.Hash("x", slots[x].transform.localPosition.x, "y", slots[x].transform.localPosition.y, "islocal", true, "easeType", "easeOutQuad", "time", 0.3f));
                            iTween.ScaleTo(card, iTween.Hash("x", 1, "y", 1, "z", 1, "islocal", true, "easeType", "easeOutQuad", "time", 0.3f));
                            iTween.RotateTo(card, iTween.Hash("z", Random.Range(3, -3), "islocal", true, "easeType", "easeOutQuad", "time", 0.3f));

                            yield return new WaitForSeconds(0.3f);
                            if (card.GetComponent<BoxCollider>())
                            {
                                card.GetComponent<BoxCollider>().enabled = true;
                            }
                            else
                            {
                                card.AddComponent<BoxCollider>();
                            }

                            card.GetComponent<cardData>().FlipVisible(slots[x]);
                    
                        }
                    }
                }
                EnablePauseButton();

                keeper.PlayAnimation("idle");

                if (deck.Count >= 1)
                {
                    canSkip = true;
                }

                UpdateDeckDisplay();


                if (room == 1)
                {
                    iTween.MoveTo(pauseBtnObj, iTween.Hash("x", 475, "y", 8, "islocal", true, "easeType", "easeOutBounce", "time", 1f));
                    pauseBtnObj.GetComponent<BoxCollider>().enabled = true;      
                }

                canTap = true;
            }
        }
    }

    /// <summary>
    /// Plays the knife effect over a card and then destroys the knife. The knife falls from y 1400
    /// to 253 above the card in 0.8s. The tips are swapped so it looks stuck in the table, the card
    /// is punched, and a shine and skull show for about 1s. The knife then lifts and fades. The
    /// waits add up to 0.6+0.2+0.7+1+0.5+0.1+1 = 4.1s before it is destroyed.
    /// </summary>
    IEnumerator CoCreateRedrawKnife(GameObject card)
    {
        // A prefab named `redrawKnife` must be loadable from Resources with children `shine`,
        // `tipKnife`, `tipTable` and `skull`. If any is missing, the `Find` calls below return
        // null and the lookup fails.
        GameObject knife = Instantiate(Resources.Load("redrawKnife")) as GameObject;
        knife.transform.parent = tableObj.transform;
        knife.transform.localScale = new Vector3(1f, 1f, 1f);
        knife.transform.localPosition = new Vector3(card.transform.localPosition.x, 1400f, 0f);

        GameObject shine = knife.transform.Find("shine").gameObject;
        // The shine starts fully transparent and at zero scale, and appears only after impact.
        shine.GetComponent<tk2dSprite>().color = new Color(1f, 1f, 1f, 0f);
        shine.transform.localScale = new Vector3(0, 0, 0);

        iTween.MoveTo(knife, iTween.Hash("y", card.transform.localPosition.y + 253f, "islocal", true, "easeType", iTween.EaseType.easeInExpo, "time", 0.8f));

        // The sound plays at 0.6s and the impact at 0.8s, when the easeInExpo fall ends.
        yield return new WaitForSeconds(0.60f);
        AudioController.Play("redrawKnife2");
        yield return new WaitForSeconds(0.2f);
        StartCoroutine(Shake(8f, 0.4f));

        // Hiding the knife tip and showing the table tip makes the blade look buried in the table.
        knife.transform.Find("tipKnife").gameObject.GetComponent<tk2dSprite>().color = new Color(1f, 1f, 1f, 0f);
        knife.transform.Find("tipTable").gameObject.GetComponent<tk2dSprite>().color = new Color(1f, 1f, 1f, 1f);


        iTween.PunchScale(card, iTween.Hash("x", -0.4f, "y", -0.4f, "z", -0.4f, "time", 1f));

        yield return new WaitForSeconds(0.7f);

        // HOTween changes only the alpha of the shine's color, keeping its red, green and blue.
        tk2dSprite sprite = shine.GetComponent<tk2dSprite>();
        HOTween.To(sprite, 0.3f, new TweenParms().Prop("color", new Color(sprite.color.r, sprite.color.g, sprite.color.b, 1.0f)));


        knife.transform.Find("skull").gameObject.GetComponent<tk2dSprite>().color = new Color(1f, 1f, 1f, 1f);

        iTween.ScaleTo(shine, iTween.Hash("x", 1f, "y", 1f, "z", 1f, "islocal", true, "easeType", iTween.EaseType.easeOutQuad, "time", 1f));
        // iTween's RotateBy counts in full turns, so 0.7 spins the shine 252 degrees over 5s.
        iTween.RotateBy(shine, iTween.Hash("z", 0.7f, "islocal", true, "easeType", iTween.EaseType.easeOutQuad, "time", 5f));

        yield return new WaitForSeconds(1f);

        knife.transform.Find("skull").gameObject.GetComponent<tk2dSprite>().color = new Color(1f, 1f, 1f, 0f);

        HOTween.To(sprite, 0.5f, new TweenParms().Prop("color", new Color(sprite.color.r, sprite.color.g, sprite.color.b, 0)));

        yield return new WaitForSeconds(0.5f);

        knife.transform.Find("tipKnife").gameObject.GetComponent<tk2dSprite>().color = new Color(1f, 1f, 1f, 1f);
        knife.transform.Find("tipTable").gameObject.GetComponent<tk2dSprite>().color = new Color(1f, 1f, 1f, 0f);

        // After the tips swap back, the knife rises 40 units over 1s and its blade and tip fade
        // out over 0.3s.
        iTween.MoveTo(knife, iTween.Hash("y", knife.transform.localPosition.y + 40f, "islocal", true, "time", 1f));

        yield return new WaitForSeconds(0.1f);

        tk2dSprite knifeSprite = knife.GetComponent<tk2dSprite>();
        tk2dSprite knifeTipSprite = knife.transform.Find("tipKnife").GetComponent<tk2dSprite>();

        HOTween.To(knifeSprite, 0.3f, new TweenParms().Prop("color", new Color(knifeSprite.color.r, knifeSprite.color.g, knifeSprite.color.b, 0)));
        HOTween.To(knifeTipSprite, 0.3f, new TweenParms().Prop("color", new Color(knifeTipSprite.color.r, knifeTipSprite.color.g, knifeTipSprite.color.b, 0)));


        yield return new WaitForSeconds(1f);
        Destroy(knife);
    }

    /// <summary>
    /// Moves the active magic hand card to the player and activates it. It then cuts one random
    /// dealt card by the current redraw cost, despawns the hand, and hides and returns every
    /// remaining dealt card to the end of the deck. Finally it starts the room check.
    /// </summary>
    IEnumerator CoStab()
    {
        // Clearing `canSkip` here stops another deal from being triggered while the stab runs.
        canSkip = false;//it's a hack to stop cards dealing before it's time

        // The hand card moves to the top sort layer so it draws above the dealt cards while it
        // slides 100 units below the player button.
        activeMagicHand.GetComponent<cardData>().MoveCardToLayer(GetNextHighestSortLayer());
        AudioController.Play("cardHoerniPlay");

        iTween.MoveTo(activeMagicHand, iTween.Hash("x", playerButton.transform.localPosition.x, "y", playerButton.transform.localPosition.y - 100, "islocal", true, "time", 0.3f));
        
        yield return new WaitForSeconds(0.5f);

        // The floater text is looked up under "cardtype." plus the card's full code.
        CreateFloaterAtCard(activeMagicHand, ScriptLocalization.Get("cardtype." + activeMagicHand.GetComponent<cardData>().cardType));
        
        StartCoroutine(Shake(8f, 0.3f));
        StartCoroutine(ActivateSpecialCard(activeMagicHand));
        
        AudioController.Play("knife_pull");

        yield return new WaitForSeconds(0.5f);

        // The cost is captured before the raise, so this stab uses the old cost. For example, with
        // cost 2 and raise 1, this stab deducts 2 and the next one deducts 3.
        int lifeDeducted = redrawCost;

        // Taps and the pause button stay off for the rest of the coroutine. Neither is turned back
        // on here.
        canTap = false;

        pauseBtnObj.GetComponent<BoxCollider>().enabled = false;
        
        redrawCost = redrawCost + redrawRaise;
        
        
        
        // Only real cards can be targeted. If all slots are empty, the whole damage step is
        // skipped.
        List<GameObject> targets = new List<GameObject>();

        foreach (GameObject card in playCards)
        {
            if (card != empty)
            {
                targets.Add(card);
            }
        }



        if (targets.Count > 0)
        {
            // The integer `Random.Range` excludes its maximum, so this picks a uniform index from
            // 0 to `Count`-1.
            GameObject targetCard = targets[Random.Range(0, targets.Count)];
            cardData targetData = targetCard.GetComponent<cardData>();

            StartCoroutine(CoCreateRedrawKnife(targetCard));
            
            // The damage floater appears 1.5s after the knife starts, after its impact at 0.8s.
            yield return new WaitForSeconds(1.5f);

            CreateFloaterAtCard(targetCard, "-" + lifeDeducted.ToString());

            // A positive amount that the cost reaches or passes is set to 0 and the card is
            // removed; for example, amount 3 with cost 3 is removed, while amount 5 with cost 3
            // becomes 2. A card whose amount is already 0 or less is removed without any
            // subtraction.
            if (targetData.amount > 0)
            {
                if (targetData.amount - lifeDeducted <= 0)
                {
                    targetData.amount = 0;
                    targetData.DisplayValues();
                    // The card leaves `playCards` before the fade, so the loops below no longer
                    // see it.
                    PlayCardsRemove(targetCard);
                    AddCardToRemovedCards(targetCard);

                    yield return new WaitForSeconds(1f);

                    targetData.FadeOut(true);
                    yield return new WaitForSeconds(0.3f);
                    // The card goes back into the pool under the pool's own transform.
                    PoolManager.Pools["Pool"].Despawn(targetCard.transform, PoolManager.Pools["Pool"].transform);
                }
                else
                {
                    targetData.amount -= lifeDeducted;
                    targetData.DisplayValues();
                }
            }
            else
            {
                PlayCardsRemove(targetCard);
                AddCardToRemovedCards(targetCard);
                yield return new WaitForSeconds(1f);
                targetData.FadeOut(true);
                yield return new WaitForSeconds(0.3f);
                PoolManager.Pools["Pool"].Despawn(targetCard.transform, PoolManager.Pools["Pool"].transform);
            }
        }
        
        
        

        // The collider is disabled before the hand returns to the pool. `CoDealCards` re-enables
        // it when the card is spawned again.
        activeMagicHand.GetComponent<BoxCollider>().enabled = false;
        PoolManager.Pools["Pool"].Despawn(activeMagicHand.transform, PoolManager.Pools["Pool"].transform);

        // Only the `leftHand` or `rightHand` reference that held this card is cleared. `equip` is
        // not checked here.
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

        // The remaining cards are hidden one after another, 0.3s apart.
        foreach (GameObject card in playCards)
        {
            if (card != empty)
            {
                card.GetComponent<cardData>().HideCard();
                yield return new WaitForSeconds(0.3f);
            }
        }

        yield return new WaitForSeconds(0.5f);

        foreach (GameObject card in playCards)
        {
            if (card != empty)
            {
                // Whichever branch runs, the card's code from `GetCardCodeForCard` is appended to
                // the end of `deck`, behind the cards still waiting there.
                if (card.GetComponent<cardData>().specialCard == false)
                {
                    deck.Add(GetCardCodeForCard(card));
                }
                else
                {
                    deck.Add(GetCardCodeForCard(card));
                }

                // The card leaves `playCards` before it is animated away, so its slot reads as
                // empty for the next deal.
                PlayCardsRemove(card);
                AudioController.Play("cardHoerniPlay");

                GameObject target = deckButton;
                
                if (activeDealer == 1)
                {
                    target = dealAnchorObj;
                }
                
                // `islocal` is false because the target's world position is used. The card shrinks
                // to 0.5 scale as it flies back over 0.2s.
                iTween.MoveTo(card, iTween.Hash("x", target.transform.position.x, "y", target.transform.position.y, "islocal", false, "easeType", "easeOutQuad", "time", 0.2f));
                iTween.ScaleTo(card, iTween.Hash("x", 0.5f, "y", 0.5f, "z", 0.5f, "islocal", true, "easeType", "easeOutQuad", "time", 0.2f));

                yield return new WaitForSeconds(0.3f);
                // The keeper's stack refreshes after each card returns, and then the card is
                // despawned.
                keeper.UpdateCardStack();
                PoolManager.Pools["Pool"].Despawn(card.transform, PoolManager.Pools["Pool"].transform);
            }
        }


        // The room check runs as a separate coroutine started as the last step, after every
        // returned card has been despawned.
        StartCoroutine(CoCheckIfRoomIsComplete());
    }
}
