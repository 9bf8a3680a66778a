/*
 * Resolves what happens when the selected card is dropped on the player's left hand, right hand or
 * equip slot, and runs three coroutines in which the card in activeMagicHand acts on the selected
 * play card. Every routine reads and writes the same shared state: selectedPlayCard, leftHand,
 * rightHand, equip, activeMagicHand, health and the canTap, canPlacesCard and canSkip flags. A
 * rejected drop changes no card and sets canTap, and often canPlacesCard, back to true. Most
 * successful paths clear selectedPlayCard and end by starting CoCheckIfRoomIsComplete. Player
 * death starts CoPlayerDeath instead, and sword combat hands control to CoAttackMonsterWithSword.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using I2.Loc;
using System.Collections;
using System.Collections.Generic;
using PathologicalGames;
using System.Linq;
using UnityEngine.Networking;

public partial class gameController : MonoBehaviour {

      /// <summary>
      /// Coroutine run when the selected card is dropped on a hand slot, with pos "left" or
      /// "right". A non-monster card is placed into an empty hand. A monster card attacks an
      /// occupied hand and is resolved against the card held there.
      /// </summary>
      IEnumerator CoCheckPlayerHand(GameObject slotTapedOn, string pos){
       GameObject slot=null;
       GameObject hand=null;
       // Copies the row once so that Contains can tell whether the card came from the table or
       // from another slot. canSkip is cleared only for cards taken from the row.
       var playCardList = playCards.ToList<GameObject>();
       // Any pos other than "left" or "right" leaves slot and hand null.
       switch(pos){

            case "left":
            slot = playerLeftHandButton;
            hand = leftHand;
            break;

            case "right":
            slot = playerRightHandButton;
            hand = rightHand;
            break;
       }
        
        // With nothing selected, the drop only re-enables tapping.
        if(selectedPlayCard!=null){
            if(selectedPlayCard.GetComponent<cardData>()){
                if(selectedPlayCard.GetComponent<cardData>().cardType!="M"){
                    // A non-monster card dropped on an occupied hand is refused. Nothing moves,
                    // and the two input flags are restored.
                    if((pos=="left"&&leftHand!=null)||(pos=="right"&&rightHand!=null)){
                      
                        canTap=true;
                        canPlacesCard=true;
                    } else {
                        // A "C" card is removed from the row, stored as the hand's card and
                        // animated into the slot.
                        if(selectedPlayCard.GetComponent<cardData>().cardType=="C"){
                            if(playCardList.Contains(selectedPlayCard)){
                                canSkip=false;
                            }
                            UpdateDeckDisplay();
                            PlayCardsRemove(selectedPlayCard);
                            switch(pos){

                                case "left":
                                leftHand=selectedPlayCard;
                                break;

                                case "right":
                                rightHand=selectedPlayCard;
                                break;
                            }
                            StartCoroutine(MoveCardToSlot(selectedPlayCard, slot));
                            // When the card came out of the equip slot, clearing equip frees that
                            // slot, so one card is never held in two places.
                            if(selectedPlayCard==equip){
                                equip=null;
                            }
                            selectedPlayCard=null;
                            // The 0.2 s wait lets the slide start before the sound plays and the
                            // room check runs.
                            yield return new WaitForSeconds(0.2f);
                            AudioController.Play("equipShield");
                            StartCoroutine(CoCheckIfRoomIsComplete());
                        } else if(selectedPlayCard.GetComponent<cardData>().cardType=="S"){
                            if(playCardList.Contains(selectedPlayCard)){
                                canSkip=false;
                            }
                            PlayCardsRemove(selectedPlayCard);
                            AudioController.Play("equipSword");
                            UpdateDeckDisplay();
                            // Only the local z changes, to -1. x and y stay put, so MoveCardToSlot
                            // animates from the card's current spot.
                            selectedPlayCard.transform.localPosition = new Vector3(selectedPlayCard.transform.localPosition.x, selectedPlayCard.transform.localPosition.y, -1);
                            switch(pos){

                                case "left":
                                leftHand=selectedPlayCard;
                                break;

                                case "right":
                                rightHand=selectedPlayCard;
                                break;
                            }
                            StartCoroutine(MoveCardToSlot(selectedPlayCard, slot));
                            if(selectedPlayCard==equip){
                                equip=null;
                            }
                            selectedPlayCard=null;
                            yield return new WaitForSeconds(0.2f);
                            StartCoroutine(CoCheckIfRoomIsComplete());
                        } else if(selectedPlayCard.GetComponent<cardData>().cardType=="D"){
                            if(playCardList.Contains(selectedPlayCard)){
                                canSkip=false;
                            }
                            PlayCardsRemove(selectedPlayCard);
                            UpdateDeckDisplay();
                            switch(pos){

                                case "left":
                                leftHand=selectedPlayCard;
                                break;

                                case "right":
                                rightHand=selectedPlayCard;
                                break;
                            }
                            StartCoroutine(MoveCardToSlot(selectedPlayCard, slot));
                            yield return new WaitForSeconds(0.2f);
                            AudioController.Play("equipCoin");
                            selectedPlayCard.GetComponent<cardData>().DeactivateCard();
                            // This guard stops a second payout. CoCheckEquip already cashes a coin
                            // and adds it to playedCardsToRemove, so a coin moved from equip to a
                            // hand plays no floater or particles again.
                            if(!playedCardsToRemove.Contains(selectedPlayCard)){
                                    // The floater text is a rich-text sprite tag followed by the
                                    // coin amount.
                                    CreateFloaterAtCard(selectedPlayCard, "+<sprite=\"CardCrawlIcons\" index=1 tint=1>"+selectedPlayCard.GetComponent<cardData>().amount);
                                    StartCoroutine(CreateCoinParticleAt(selectedPlayCard));
                                    // The hand name is passed as a string key that tells the
                                    // moving floater where to start.
                                    if(pos=="right"){
                                        StartCoroutine(CreateMovingCoinFloater(selectedPlayCard.GetComponent<cardData>().amount, "rightHand"));
                                    } else {
                                        StartCoroutine(CreateMovingCoinFloater(selectedPlayCard.GetComponent<cardData>().amount, "leftHand"));
                                    }
                                    selectedPlayCard.GetComponent<cardData>().amount=0;
                                    selectedPlayCard.GetComponent<cardData>().DisplayValues();
                                    playedCardsToRemove.Add(selectedPlayCard);
                               }
                            if(selectedPlayCard==equip){
                                equip=null;
                            }
                            selectedPlayCard=null;
                            UpdateMainDisplay();
                            StartCoroutine(CoCheckIfRoomIsComplete());
                        } else if(selectedPlayCard.GetComponent<cardData>().cardType=="H"){
                            if(playCardList.Contains(selectedPlayCard)){
                                canSkip=false;
                            }
                            PlayCardsRemove(selectedPlayCard);
                            UpdateDeckDisplay();
                            switch(pos){

                                case "left":
                                leftHand=selectedPlayCard;
                                break;

                                case "right":
                                rightHand=selectedPlayCard;
                                break;
                            }
                            StartCoroutine(MoveCardToSlot(selectedPlayCard, slot));
                            yield return new WaitForSeconds(0.2f);
                            // The floater shows the full potion amount, even when the heal below
                            // is capped.
                            CreateFloaterAtCard(playerCard, "+"+selectedPlayCard.GetComponent<cardData>().amount);

                            StartCoroutine(CreatePotionParticleAt(slot));
                
                            AudioController.Play("equipPotion");
                            selectedPlayCard.GetComponent<cardData>().DeactivateCard();
                            // CheckPlayerHp gets the old health and the uncapped total. For
                            // example, with health 7 and a potion of 5 it receives (7, 12) before
                            // health is clamped.
                            playerCard.GetComponent<playerCardController>().CheckPlayerHp(health, health+selectedPlayCard.GetComponent<cardData>().amount);
                            // Health is capped at maxHealth. With health 7, amount 5 and maxHealth
                            // 10, 12 >= 10, so health becomes 10. With a potion of 2, health
                            // becomes 9.
                            if(health+selectedPlayCard.GetComponent<cardData>().amount>=maxHealth){
                                health=maxHealth;
                            } else {
                                health+=selectedPlayCard.GetComponent<cardData>().amount;
                            }
                            // The amount is zeroed so that the spent potion shows and counts as
                            // empty until it is removed.
                            selectedPlayCard.GetComponent<cardData>().amount=0;
                            selectedPlayCard.GetComponent<cardData>().DisplayValues();
                            playedCardsToRemove.Add(selectedPlayCard);
                          
                            if(selectedPlayCard==equip){
                                equip=null;
                            }
                            selectedPlayCard=null;
                            UpdateMainDisplay();
                            StartCoroutine(CoCheckIfRoomIsComplete());

                        } else {
                            if(playCardList.Contains(selectedPlayCard)){
                                canSkip=false;
                            }
                            PlayCardsRemove(selectedPlayCard);
                            UpdateDeckDisplay();
                            selectedPlayCard.transform.localPosition = new Vector3(selectedPlayCard.transform.localPosition.x, selectedPlayCard.transform.localPosition.y, -1);
                            switch(pos){

                                case "left":
                                leftHand=selectedPlayCard;
                                break;

                                case "right":
                                rightHand=selectedPlayCard;
                                break;
                            }
                            StartCoroutine(MoveCardToSlot(selectedPlayCard, slot));
                            yield return new WaitForSeconds(0.2f);
                            if(selectedPlayCard==equip){
                                equip=null;
                            }
                            selectedPlayCard=null;
                            UpdateMainDisplay();
                            StartCoroutine(CoCheckIfRoomIsComplete());
                        }
                    }
                } else if(selectedPlayCard.GetComponent<cardData>().cardType=="M"){
                        if((pos=="left"&&leftHand==null)||(pos=="right"&&rightHand==null)){
                            canTap=true;
                            canPlacesCard=true;
                        } else {
                            // Only a "C" or "tamed" card in the hand blocks. The monster is
                            // resolved against that card's amount in one of three cases.
                            if(hand.GetComponent<cardData>().cardType=="C"||hand.GetComponent<cardData>().cardType=="tamed"){
                                
                                if(playCardList.Contains(selectedPlayCard)){
                                    canSkip=false;
                                }
                                UpdateDeckDisplay();
                                // The card moves to the next highest sort layer so it draws above
                                // the other cards while it slides.
                                selectedPlayCard.GetComponent<cardData>().MoveCardToLayer(GetNextHighestSortLayer());
                                // The monster slides to 100 units below the slot over 0.2 s, then
                                // fades out and is recorded as removed before the numbers are
                                // compared.
                                iTween.MoveTo(selectedPlayCard, iTween.Hash("x", slot.transform.localPosition.x, "y", slot.transform.localPosition.y-100, "islocal", true, "easeType", "easeOutQuad", "time", 0.2f));
                                yield return new WaitForSeconds(0.2f);
                                selectedPlayCard.GetComponent<cardData>().FadeOut(false);
                                AddCardToRemovedCards(selectedPlayCard);
                                yield return new WaitForSeconds(0.3f);

                                // When the monster is weaker, the blocker absorbs the hit and
                                // stays. A block of 5 against a monster of 3 leaves the block at
                                // 2, and the monster is despawned.
                                if(selectedPlayCard.GetComponent<cardData>().amount<hand.GetComponent<cardData>().amount){

                                    // A "tamed" blocker plays a monster hit sound, and a "C"
                                    // blocker plays a shield hit.
                                    if(hand.GetComponent<cardData>().cardType=="tamed"){
                        
                                        AudioController.Play("monsterHit2");
                                    } else {

                                        AudioController.Play("shieldHit0");
                                    }

                                    
                                    StartCoroutine(Shake(8f, 0.3f));
                                    StartCoroutine(CreateBlockParticleAt(hand));
                                    hand.GetComponent<cardData>().Hit();
                                    yield return new WaitForSeconds(0.3f);
                                    CreateFloaterAtCard(hand, "-"+selectedPlayCard.GetComponent<cardData>().amount);
                                    // The monster's full amount is taken from the blocker, which
                                    // stays positive in this case because the monster is strictly
                                    // smaller.
                                    hand.GetComponent<cardData>().amount-=selectedPlayCard.GetComponent<cardData>().amount;
                                    hand.GetComponent<cardData>().DisplayValues();
                                    PlayCardsRemove(selectedPlayCard);
                                    PoolManager.Pools["Pool"].Despawn(selectedPlayCard.transform);
                            
                                        // Clears whichever slot still refers to the despawned
                                        // monster before selectedPlayCard itself is cleared.
                                        if(selectedPlayCard==equip){
                                            equip=null;
                                        } else if(selectedPlayCard==leftHand){
                                            leftHand=null;
                                        } else if(selectedPlayCard==rightHand){
                                            rightHand=null;
                                        }
                                        selectedPlayCard=null;
                                    StartCoroutine(CoCheckIfRoomIsComplete());
                                    
                                    
                                } else if(selectedPlayCard.GetComponent<cardData>().amount==hand.GetComponent<cardData>().amount){

                                     if(hand.GetComponent<cardData>().cardType=="tamed"){
                        
                                        AudioController.Play("monsterHit2");
                                    } else {

                                        AudioController.Play("shieldBreak");
                                    }

                                    
                                    StartCoroutine(Shake(8f, 0.3f));
                                    StartCoroutine(CreateBlockParticleAt(hand));
                                    hand.GetComponent<cardData>().Hit();
                                    yield return new WaitForSeconds(0.3f);
                                    CreateFloaterAtCard(hand, "-"+selectedPlayCard.GetComponent<cardData>().amount);
                                    // The subtraction always reaches 0 here, because the two
                                    // amounts are equal.
                                    hand.GetComponent<cardData>().amount-=selectedPlayCard.GetComponent<cardData>().amount;
                                    hand.GetComponent<cardData>().DisplayValues();
                                    PlayCardsRemove(selectedPlayCard);
                                    
                                    PoolManager.Pools["Pool"].Despawn(selectedPlayCard.transform);
                                    
                                        if(selectedPlayCard==equip){
                                            equip=null;
                                        } else if(selectedPlayCard==leftHand){
                                            leftHand=null;
                                        } else if(selectedPlayCard==rightHand){
                                            rightHand=null;
                                        }
                                        selectedPlayCard=null;

                                     yield return new WaitForSeconds(0.3f);
                                
                                    // A bashed blocker had its hand button collider turned off, so
                                    // it is turned back on. hand is compared with leftHand before
                                    // the switch below sets that slot to null.
                                    if(hand.GetComponent<cardData>().isBashed){
                                        if(hand==leftHand){
                                            playerLeftHandButton.GetComponent<BoxCollider>().enabled=true;
                                        } else {
                                            playerRightHandButton.GetComponent<BoxCollider>().enabled=true;
                                        }
                                       
                                    }
                                    // The blocker fades and is recorded as removed. The 0.3 s wait
                                    // lets the fade play before the object goes back to the pool.
                                    hand.GetComponent<cardData>().FadeOut(true);
                                    AddCardToRemovedCards(hand);
                                    yield return new WaitForSeconds(0.3f);
                                    PoolManager.Pools["Pool"].Despawn(hand.transform);    
                                   
                                    // The hand slot is cleared only after the despawn, so the slot
                                    // stays empty for the room check that follows.
                                    switch(pos){

                                        case "left":
                                        leftHand=null;
                                        break;

                                        case "right":
                                        rightHand=null;
                                        break;
                                    }
                                    StartCoroutine(CoCheckIfRoomIsComplete());
                                } else if(selectedPlayCard.GetComponent<cardData>().amount>hand.GetComponent<cardData>().amount){
                                     // For example, a monster of 7 against a block of 3 gives
                                     // damageLeft = 4.
                                     int damageLeft = selectedPlayCard.GetComponent<cardData>().amount- hand.GetComponent<cardData>().amount;
                                    
                                     if(hand.GetComponent<cardData>().cardType=="tamed"){
                        
                                        AudioController.Play("monsterHit2");
                                    } else {
                                    AudioController.Play("shieldBreak");
                                    }

                                     StartCoroutine(Shake(8f, 0.3f));
                                     StartCoroutine(CreateBlockParticleAt(hand));
                                     hand.GetComponent<cardData>().Hit();
                                     yield return new WaitForSeconds(0.3f);
                                    // The floater shows the amount actually blocked, which is
                                    // amount - damageLeft. In the example that is 7 - 4 = 3, the
                                    // blocker's old value.
                                    CreateFloaterAtCard(hand, "-"+(selectedPlayCard.GetComponent<cardData>().amount-damageLeft));
                                     hand.GetComponent<cardData>().amount=0;
                                     hand.GetComponent<cardData>().DisplayValues();



                                     
                                    // CheckPlayerHp gets the old and the new health before health
                                    // is floored. With health 10 and 4 damage it receives (10, 6).
                                    playerCard.GetComponent<playerCardController>().CheckPlayerHp(health, health-damageLeft);
                                    health-=damageLeft;
                                     
                                    // Health never goes below 0. Taking 4 damage at 2 health gives
                                    // -2, which is set to 0.
                                    if(health<0){
                                        health=0;
                                    }
                                    // The first damage after resetDamageTaken is set replaces the
                                    // running total, and later damage adds to it. With the flag
                                    // set, 4 damage makes the total 4 and clears the flag. Another
                                    // 2 makes it 6.
                                    if(resetDamageTaken){
                                        damageTakenThisTurn=damageLeft;
                                        resetDamageTaken=false;
                                    } else {
                                        damageTakenThisTurn+=damageLeft;
                                    }
                                     StartCoroutine(Shake(8f, 0.3f));
                                     CreateFloaterAtCard(playerCard, "-"+damageLeft);
                                     StartCoroutine(CreateAttackParticleAt(playerButton));
                                    
                                     // The hit sound key becomes "playerHit" or "androidHit",
                                     // depending on the player card.
                                     string player="player";
                                     if(playerCard.GetComponent<playerCardController>().isAndroid){
                                         player="android";
                                     }
                                        
                                     AudioController.Play(player+"Hit");
                                     AudioController.Play("swordHit");
                                     iTween.PunchScale(playerCard, iTween.Hash("x", -0.4f, "y", -0.4f, "z", -0.4f, "time", 1));
                                        
                                        UpdateMainDisplay();

                         
                                     // The monster leaves the row and goes back to the pool before
                                     // the blocker fades. The blocker is despawned 0.4 s later.
                                     PlayCardsRemove(selectedPlayCard);

                                    PoolManager.Pools["Pool"].Despawn(selectedPlayCard.transform);
                                    yield return new WaitForSeconds(0.1f);
                                    hand.GetComponent<cardData>().FadeOut(true);
                                    AddCardToRemovedCards(hand);
                                    yield return new WaitForSeconds(0.3f);
                                        PoolManager.Pools["Pool"].Despawn(hand.transform);    
                                     
                                    // Clears any slot that still points at the despawned monster,
                                    // as in the other outcomes.
                                    if(selectedPlayCard==equip){
                                            equip=null;
                                     } else if(selectedPlayCard==leftHand){
                                            leftHand=null;
                                     } else if(selectedPlayCard==rightHand){
                                            rightHand=null;
                                    }
                                    selectedPlayCard=null;
                                    
                                    // Reopens the bashed hand button, checked before the switch
                                    // below clears the slot reference.
                                    if(hand.GetComponent<cardData>().isBashed){
                                        if(hand==leftHand){
                                            playerLeftHandButton.GetComponent<BoxCollider>().enabled=true;
                                        } else {
                                            playerRightHandButton.GetComponent<BoxCollider>().enabled=true;
                                        }
                                    }
                                    switch(pos){

                                        case "left":
                                        leftHand=null;
                                        break;

                                        case "right":
                                        rightHand=null;
                                        break;
                                    }
                                   // At 0 health, one revive charge, if any remain, brings the
                                   // player back to 1 health. The revive status icon is removed
                                   // when the last charge is used. With no charges left,
                                   // CoPlayerDeath runs and the room check is skipped.
                                   if(health<=0){
                                    if(reviveActive>0){
                                        CreateFloaterAtCard(playerCard, "Revived");
                                        health=1;
                                        // (1, 1) makes the player card show exactly 1 health after
                                        // the revive.
                                        playerCard.GetComponent<playerCardController>().CheckPlayerHp(1, 1);
                                        reviveActive--;
                                        if(reviveActive==0){
                                            RemoveStatusIcon("revive");
                                        }
                                        UpdateMainDisplay();
                                        yield return new WaitForSeconds(0.3f);
                                        StartCoroutine(CoCheckIfRoomIsComplete());
                                    } else {
                                        StartCoroutine(CoPlayerDeath());
                                    }
                                   } else {
                                    StartCoroutine(CoCheckIfRoomIsComplete());
                                   }

                                }
                            } else if (hand.GetComponent<cardData>().cardType=="S"){
                                if(playCardList.Contains(selectedPlayCard)){
                                    canSkip=false;
                                }
                                //Monster attahced to the hand, Starting Combat
                                switch(pos){

                                    case "left":
                                    activeSwordHand=leftHand;
                                    break;

                                    case "right":
                                    activeSwordHand=rightHand;
                                    break;
                                }
                                StartCoroutine(CoAttackMonsterWithSword());
                            } else {
                                canTap=true;
                            }
                        
                    }
                }
            } else{
                canTap=true;
            }
        } else{
                canTap=true;
        }
    
    
    }

    /// <summary>
    /// Coroutine that stores the selected non-monster card in the equip slot, which holds one card.
    /// It runs only when equip is empty. In every other case it restores canTap and canPlacesCard
    /// and moves nothing.
    /// </summary>
    IEnumerator CoCheckEquip() {



        if(equip==null){
            if(selectedPlayCard!=null){
                if(selectedPlayCard.GetComponent<cardData>()){
                    if(selectedPlayCard.GetComponent<cardData>().cardType!="M"){
                        // Coins keep their depth. Every other card is pulled to local z -1 before
                        // it moves.
                        if(selectedPlayCard.GetComponent<cardData>().cardType!="D"){
                            selectedPlayCard.transform.localPosition = new Vector3(selectedPlayCard.transform.localPosition.x, selectedPlayCard.transform.localPosition.y, -1);
                        }
                        // canSkip is cleared here whatever the card's source, unlike the hand
                        // slots, which clear it only for cards from the row.
                        canSkip=false;
                        PlayCardsRemove(selectedPlayCard);
                        // The card is raised to the top sort layer, then slides over 0.3 s onto
                        // the equip button's local position.
                        selectedPlayCard.GetComponent<cardData>().MoveCardToLayer(GetNextHighestSortLayer());
                        iTween.MoveTo(selectedPlayCard, iTween.Hash("x", playerEquipHandButton.transform.localPosition.x, "y", playerEquipHandButton.transform.localPosition.y, "islocal", true, "easeType", "easeOutQuad", "time", 0.3f));
                        yield return new WaitForSeconds(0.3f);
                        AudioController.Play("backpack");
                        // A coin is cashed in at once. Its amount is shown, sent on a floater
                        // toward "equip" and set to 0, and the card is queued in
                        // playedCardsToRemove. The hand slot code later reads that queue to skip a
                        // second payout.
                        if(selectedPlayCard.GetComponent<cardData>().cardType=="D"){
                               
                               playedCardsToRemove.Add(selectedPlayCard);
                               selectedPlayCard.GetComponent<cardData>().DeactivateCard();
                               CreateFloaterAtCard(selectedPlayCard, "+<sprite=\"CardCrawlIcons\" index=1 tint=1>"+selectedPlayCard.GetComponent<cardData>().amount);
                               AudioController.Play("equipCoin");
                               StartCoroutine(CreateMovingCoinFloater(selectedPlayCard.GetComponent<cardData>().amount, "equip"));          
                               StartCoroutine(CreateCoinParticleAt(selectedPlayCard));
                               selectedPlayCard.GetComponent<cardData>().amount=0;
                               selectedPlayCard.GetComponent<cardData>().DisplayValues();
                        }
                    
                        // The equip slot keeps the card even when it is a spent coin. equip stays
                        // set until a move to a hand clears it.
                        equip=selectedPlayCard;
                        selectedPlayCard=null;
                        UpdateDeckDisplay();
                        StartCoroutine(CoCheckIfRoomIsComplete());
                    } else {
                        
                        canTap=true;
                        canPlacesCard=true;
                    }
                } else {
                    canTap=true;
                    canPlacesCard=true;
                }
            } else {
                canTap=true;
                canPlacesCard=true;
            }
        } else {
            
            canTap=true;
            canPlacesCard=true;
        }
    }
    /// <summary>
    /// Coroutine in which the card in activeMagicHand is thrown onto selectedPlayCard and traps it.
    /// The caller must set both before starting it.
    /// </summary>
    IEnumerator CoTrap(){
        canSkip=false;
              activeMagicHand.GetComponent<cardData>().MoveCardToLayer(GetNextHighestSortLayer());
              AudioController.Play("cardHoerniPlay");
              // The magic card flies to 100 units below the target over 0.3 s, after being raised
              // above the other cards.
              iTween.MoveTo(activeMagicHand, iTween.Hash("x", selectedPlayCard.transform.localPosition.x, "y", selectedPlayCard.transform.localPosition.y-100, "islocal", true, "easeType", "easeOutQuad", "time", 0.3f));
              yield return new WaitForSeconds(0.3f);
              // The floater text is looked up under the key "cardtype." plus the magic card's
              // type, so every magic card type needs that entry.
              string floaterText = ScriptLocalization.Get("cardtype."+activeMagicHand.GetComponent<cardData>().cardType);
              CreateFloaterAtCard(selectedPlayCard, floaterText);
              StartCoroutine(Shake(8f, 0.3f));
              StartCoroutine(ActivateSpecialCard(activeMagicHand));
              selectedPlayCard.GetComponent<cardData>().Hit();
              AudioController.Play("trap");
              // The collider is turned off so the magic card cannot be tapped during the 0.3 s
              // before it is despawned.
              activeMagicHand.GetComponent<BoxCollider>().enabled=false;
              yield return new WaitForSeconds(0.3f);
              PoolManager.Pools["Pool"].Despawn(activeMagicHand.transform);
              AudioController.Play("cardHoerniPlay");
              // Trap is called on the target, and then the target is raised to the top layer so it
              // stays above the returning cards.
              selectedPlayCard.GetComponent<cardData>().Trap();
              selectedPlayCard.GetComponent<cardData>().MoveCardToLayer(GetNextHighestSortLayer());
                // Frees whichever hand held the magic card. If the card was not in either hand, no
                // slot changes.
                if(activeMagicHand==leftHand){
                      
                      leftHand=null;
                         
                  } else if(activeMagicHand==rightHand){
                      
                      rightHand=null;
                         
                  }
                  selectedPlayCard=null;
                  activeMagicHand=null;
                  UpdateDeckDisplay();
                  StartCoroutine(CoCheckIfRoomIsComplete());

    }
    /// <summary>
    /// Coroutine in which the card in activeMagicHand returns selectedPlayCard to the deck. Its
    /// code is added to the deck list, and the card object flies away, shrinks and is despawned.
    /// </summary>
    IEnumerator CoSap(){
       
        canSkip=false;
              activeMagicHand.GetComponent<cardData>().MoveCardToLayer(GetNextHighestSortLayer());
              AudioController.Play("cardHoerniPlay");
              iTween.MoveTo(activeMagicHand, iTween.Hash("x", selectedPlayCard.transform.localPosition.x, "y", selectedPlayCard.transform.localPosition.y-100, "islocal", true, "easeType", "easeOutQuad", "time", 0.3f));
              yield return new WaitForSeconds(0.3f);
              string floaterText = ScriptLocalization.Get("cardtype."+activeMagicHand.GetComponent<cardData>().cardType);
              CreateFloaterAtCard(selectedPlayCard, floaterText);
              StartCoroutine(Shake(8f, 0.3f));
              StartCoroutine(ActivateSpecialCard(activeMagicHand));
              selectedPlayCard.GetComponent<cardData>().Hit();
              AudioController.Play("sap");
              activeMagicHand.GetComponent<BoxCollider>().enabled=false;
              yield return new WaitForSeconds(0.3f);
              PoolManager.Pools["Pool"].Despawn(activeMagicHand.transform);
              AudioController.Play("cardHoerniPlay");
              // GetCardCodeForCard turns the target into a code appended to deck, so the same card
              // can be dealt again.
              if(!selectedPlayCard.GetComponent<cardData>().specialCard){
                   deck.Add(GetCardCodeForCard(selectedPlayCard));
              } else {
                   deck.Add(GetCardCodeForCard(selectedPlayCard));
              }
              selectedPlayCard.GetComponent<cardData>().MoveCardToLayer(GetNextHighestSortLayer());
              // The target is hidden and its collider turned off, so it cannot be tapped while it
              // flies to the deck.
              selectedPlayCard.GetComponent<cardData>().HideCard();
              selectedPlayCard.GetComponent<BoxCollider>().enabled=false;
              yield return new WaitForSeconds(0.5f);
              
              GameObject target = deckButton;
              // activeDealer 1 sends the card to dealAnchorObj. Any other value sends it to
              // deckButton.
              if(activeDealer==1){
                  target = dealAnchorObj;
              }
              // The target is given in world space ("islocal" false), so the card reaches the
              // target even when they have different parents. The scale runs at the same time,
              // down to half size.
              iTween.MoveTo(selectedPlayCard, iTween.Hash("x",  target.transform.position.x, "y", target.transform.position.y, "islocal", false, "easeType", "easeOutQuad", "time", 0.3f));
              iTween.ScaleTo(selectedPlayCard, iTween.Hash("x", 0.5f, "y", 0.5f, "islocal", true, "easeType", "easeOutQuad", "time", 0.3f));
              yield return new WaitForSeconds(0.3f);
              // The card leaves the row only after the flight, then the keeper's stack view is
              // refreshed before the object goes back to the pool.
              PlayCardsRemove(selectedPlayCard);
              keeper.UpdateCardStack();
              PoolManager.Pools["Pool"].Despawn(selectedPlayCard.transform);
                // Frees whichever hand held the spent magic card, then clears both selections.
                if(activeMagicHand==leftHand){
                      
                      leftHand=null;
                         
                  } else if(activeMagicHand==rightHand){
                      
                      rightHand=null;
                         
                  }
                  selectedPlayCard=null;
                  activeMagicHand=null;
                  UpdateDeckDisplay();
                  StartCoroutine(CoCheckIfRoomIsComplete());

    }


/// <summary>
/// Coroutine in which the card in activeMagicHand makes selectedPlayCard absorb its row neighbours.
/// The positive amounts of the cards directly left and right are added to the target.
/// </summary>
IEnumerator CoFeast(){
       
        canSkip=false;
              activeMagicHand.GetComponent<cardData>().MoveCardToLayer(GetNextHighestSortLayer());
              AudioController.Play("cardHoerniPlay");
              iTween.MoveTo(activeMagicHand, iTween.Hash("x", selectedPlayCard.transform.localPosition.x, "y", selectedPlayCard.transform.localPosition.y-100, "islocal", true, "easeType", "easeOutQuad", "time", 0.3f));
              yield return new WaitForSeconds(0.3f);
              string floaterText = ScriptLocalization.Get("cardtype."+activeMagicHand.GetComponent<cardData>().cardType);
              CreateFloaterAtCard(selectedPlayCard, floaterText);
              StartCoroutine(Shake(8f, 0.3f));
              StartCoroutine(ActivateSpecialCard(activeMagicHand));
              selectedPlayCard.GetComponent<cardData>().Hit();
              AudioController.Play("feast");
              activeMagicHand.GetComponent<BoxCollider>().enabled=false;
              yield return new WaitForSeconds(0.3f);
              PoolManager.Pools["Pool"].Despawn(activeMagicHand.transform);
              AudioController.Play("cardHoerniPlay");
              
              
              yield return new WaitForSeconds(0.5f);
            // Neighbours are found by position in playCards. A slot holding the empty placeholder
            // counts as no neighbour.
            GameObject cardLeft=null;
            GameObject cardRight=null;
            int combinedValue = 0;
             // Each index is checked, and the two neighbours are taken at the one index holding
             // the target. The first and last index have only one possible neighbour. If the
             // target is not in the row, both stay null.
             for(int c = 0; c<playCards.Length;c++){
              if(playCards[c]==selectedPlayCard){
                  if(c-1>=0){
                      if(playCards[c-1]!=empty){
                        cardLeft = playCards[c-1];
                      }
                  }
                  if(c+1<playCards.Length){
                      if(playCards[c+1]!=empty){
                        cardRight = playCards[c+1];
                      }
                  }
              }
              
          
          }

          
         
         // With no neighbour on either side, only a "missed" floater is shown at the magic card's
         // position, and the target's values do not change.
         if(cardLeft==null&&cardRight==null){
             CreateFloaterAtCard(activeMagicHand, ScriptLocalization.Get("game.missed"));
         } else {
             GameObject[] targets = {cardLeft, cardRight};
         
             foreach(GameObject target in targets){
                  if(target!=null){  
                    cardData data = target.GetComponent<cardData>();
                    
                    // Only positive amounts add to the total. A neighbour with 0 or less still
                    // gets the hit effect but adds nothing.
                    if(data.amount>0){
                        combinedValue+=data.amount;
                    }
                    data.Hit();
                  }
             }

            yield return new WaitForSeconds(0.5f);
            cardData selectedData = selectedPlayCard.GetComponent<cardData>();
            selectedData.Hit();
            // For example, neighbours of 3 and 0 give a total of 3. A target of 5 shows "+3" and
            // becomes 8.
            CreateFloaterAtCard(selectedPlayCard, "+"+combinedValue.ToString() );
            selectedData.amount+=combinedValue;
            // maxAmount is raised to the new amount, 8 in the example, so the grown value becomes
            // the card's cap.
            selectedData.maxAmount = selectedData.amount;
            selectedData.DisplayValues();
         }
            // Frees the hand that held the magic card, clears both selections, then refreshes the
            // deck display and checks the room.
            if(activeMagicHand==leftHand){
                  
                  leftHand=null;
                      
              } else if(activeMagicHand==rightHand){
                  
                  rightHand=null;
                      
              }
              selectedPlayCard=null;
              activeMagicHand=null;
              UpdateDeckDisplay();
              StartCoroutine(CoCheckIfRoomIsComplete());

    }
}
