/*
 * Resolves the special hand cards: bribe, exchange, steal, shield, suicide, bleed and faith, each
 * as a timed coroutine. Each one reads activeMagicHand, and bribe and exchange also read
 * selectedPlayCard, without null checks, so the caller must set them before starting it. Each
 * animates with iTween and waits, then changes gold, health, the deck list or the playCards slots.
 * It despawns the hand card into the "Pool" pool, clears leftHand or rightHand and both selection
 * fields, and usually finishes by starting CoCheckIfRoomIsComplete. Deck entries are strings split
 * on '/', and their first field is the type code.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using I2.Loc;
using PathologicalGames;
using UnityEngine;
using Random=UnityEngine.Random;

public partial class gameController : MonoBehaviour
{
	/// <summary>
	/// Pays gold to get rid of the targeted table card. The card's amount is the price, and gold is
	/// clamped at zero: with gold 5 and amount 8, gold becomes -3 and then 0. The bribed card goes
	/// to the removed cards list, not back into the deck.
	/// </summary>
	IEnumerator CoBribe()
	{
		canSkip = false;
		// Raises the hand card to the top sort layer so it draws over the target while it moves
		// onto it.
		activeMagicHand.GetComponent<cardData>().MoveCardToLayer(GetNextHighestSortLayer());

		AudioController.Play("cardHoerniPlay");
		// Moves the hand to 100 units below the target's local position; the 0.3 second wait below
		// matches this tween's time.
		iTween.MoveTo(activeMagicHand, iTween.Hash("x", selectedPlayCard.transform.localPosition.x, "y", selectedPlayCard.transform.localPosition.y - 100, "islocal", true, "easeType", "easeOutQuad", "time", 0.3f));

		yield return new WaitForSeconds(0.3f);

		var floaterText = ScriptLocalization.Get("cardtype." + activeMagicHand.GetComponent<cardData>().cardType);
		CreateFloaterAtCard(selectedPlayCard, floaterText);
		StartCoroutine(Shake(8f, 0.3f));
		// ActivateSpecialCard runs as its own coroutine and is not awaited, so its effect overlaps
		// the steps that follow.
		StartCoroutine(ActivateSpecialCard(activeMagicHand));

		selectedPlayCard.GetComponent<cardData>().Hit();
		AudioController.Play("bribe");

		// Turns off the hand's collider so it cannot be tapped again during the remaining wait
		// before it is despawned.
		activeMagicHand.GetComponent<BoxCollider>().enabled = false;

		yield return new WaitForSeconds(0.3f);

		// The hand object goes back to the pool here, but the activeMagicHand reference is still
		// compared against leftHand and rightHand further down.
		PoolManager.Pools["Pool"].Despawn(activeMagicHand.transform, PoolManager.Pools["Pool"].transform);

		AudioController.Play("cardHoerniPlay");
		AudioController.Play("monsterHit2");

		selectedPlayCard.GetComponent<cardData>().MoveCardToLayer(GetNextHighestSortLayer());
		selectedPlayCard.GetComponent<cardData>().FadeOut(true);
		selectedPlayCard.GetComponent<BoxCollider>().enabled = false;

		yield return new WaitForSeconds(0.5f);

		// card cost
		var cost = selectedPlayCard.GetComponent<cardData>().amount;
		// The floater shows the amount read just above, before the subtraction and the clamp.
		CreateFloaterAtCard(playerCard, "-<sprite=\"CardCrawlIcons\" index=1 tint=1>" + cost);
		StartCoroutine(CreateCoinParticleAt(playerCard));
		gold -= cost;
		if (gold < 0) gold = 0;
		UpdateMainDisplay();

		// remove card from play
		PlayCardsRemove(selectedPlayCard);
		// Records the bribed card as removed; CoExchange instead sends the card back into the
		// deck.
		AddCardToRemovedCards(selectedPlayCard);

		// The card stack is refreshed after PlayCardsRemove so that it reflects the emptied slot.
		keeper.UpdateCardStack();
		PoolManager.Pools["Pool"].Despawn(selectedPlayCard.transform, PoolManager.Pools["Pool"].transform);
		
		// Frees whichever hand slot held the used card; if it matches neither slot, both stay as
		// they are.
		if (activeMagicHand == leftHand)
		{
			leftHand = null;
		} else if (activeMagicHand == rightHand)
		{
			rightHand = null;
		}
		
		selectedPlayCard = null;
		activeMagicHand = null;

		UpdateDeckDisplay();

		// Selection and hand state are cleared before this check starts, so the check sees no
		// pending card.
		StartCoroutine(CoCheckIfRoomIsComplete());
	}
	
	/// <summary>
	/// Sends the targeted table card back to the end of the deck and deals a random special card
	/// from the deck into the same slot. If the deck holds no special card, it shows a "no special
	/// card" floater and the slot stays empty.
	/// </summary>
	IEnumerator CoExchange()
	{
		canSkip = false;
		activeMagicHand.GetComponent<cardData>().MoveCardToLayer(GetNextHighestSortLayer());

		AudioController.Play("cardHoerniPlay");
		iTween.MoveTo(activeMagicHand, iTween.Hash("x", selectedPlayCard.transform.localPosition.x, "y", selectedPlayCard.transform.localPosition.y - 100, "islocal", true, "easeType", "easeOutQuad", "time", 0.3f));
		yield return new WaitForSeconds(0.5f);

		// set off the exchange
		CreateFloaterAtCard(selectedPlayCard, ScriptLocalization.Get("cardtype." + activeMagicHand.GetComponent<cardData>().cardType));
		StartCoroutine(Shake(8f, 0.3f));
		StartCoroutine(ActivateSpecialCard(activeMagicHand));

		AudioController.Play("exchange");
		yield return new WaitForSeconds(0.5f);
		
		// The card code is appended to the end of the deck before the special card search runs, so
		// a special card that was exchanged can be dealt straight back.
		deck.Add(GetCardCodeForCard(selectedPlayCard));
		
		selectedPlayCard.GetComponent<cardData>().MoveCardToLayer(GetNextHighestSortLayer());
		selectedPlayCard.GetComponent<cardData>().HideCard();
		selectedPlayCard.GetComponent<BoxCollider>().enabled = false;

		yield return new WaitForSeconds(0.5f);

		var target = deckButton;
		// With activeDealer 1 the card flies to dealAnchorObj instead of deckButton; world
		// positions are used here ("islocal" false).
		if (activeDealer == 1) target = dealAnchorObj;
		iTween.MoveTo(selectedPlayCard, iTween.Hash("x", target.transform.position.x, "y", target.transform.position.y, "islocal", false, "easeType", "easeOutQuad", "time", 0.3f));
		iTween.ScaleTo(selectedPlayCard, iTween.Hash("x", 0.5f, "y", 0.5f, "islocal", true, "easeType", "easeOutQuad", "time", 0.3f));

		// remove card from play
		var slotIndex = 0;
		// The slot index starts at 0, so if the selected card is not found in playCards the
		// replacement goes to slot 0. If it is found more than once, the last match wins.
		for (var i = 0; i < playCards.Length; i++)
		{
			if (playCards[i] == selectedPlayCard)
			{
				slotIndex = i;
			}
		}
		
		yield return new WaitForSeconds(0.5f);

		// The slot index was taken before this removal, so the replacement can go back into the
		// same slot.
		PlayCardsRemove(selectedPlayCard);
		keeper.UpdateCardStack();
		PoolManager.Pools["Pool"].Despawn(selectedPlayCard.transform, PoolManager.Pools["Pool"].transform);

		// find special cards
		List<string> itemsToPick = new List<string>();
		// An entry counts as special when its first '/' field is longer than one character. For
		// example, a type field of two letters qualifies, and "M/5" does not. An entry without '/'
		// is judged on its whole string.
		foreach (var item in deck)
		{
			string[] cardDetails = item.Split('/');
			var cardType = cardDetails[0];
			if (cardType.Length > 1)
			{
				itemsToPick.Add(item);
			}
		}
		
		GameObject card = null;
		// This order matches the playCards indices, so slots[slotIndex] is the table position for
		// playCards[slotIndex].
		GameObject[] slots = new GameObject[]{ slot0, slot1, slot2, slot3};
		if (itemsToPick.Count > 0)
		{
			card = PoolManager.Pools["Pool"].Spawn("card").gameObject;
			card.transform.parent = tableObj.transform;
			card.transform.localPosition = deckButton.transform.localPosition;
			// The card starts at the deck button with z 4 and scale zero, so it grows in while it
			// moves to the slot.
			card.transform.localPosition = new Vector3(card.transform.localPosition.x, card.transform.localPosition.y, 4f);
			card.transform.localScale = new Vector3(0, 0, 0);

			var rand = UnityEngine.Random.Range(0, itemsToPick.Count);
			var nextCard = itemsToPick[rand];
			// List.Remove drops the first equal string, so when codes are duplicated only one copy
			// leaves the deck.
			deck.Remove(nextCard);

			string[] cardDetails = nextCard.Split('/');
			string cardType = string.Empty;
			// A card gets the special particle if its type field is longer than one character, or
			// if the entry has no '/' at all.
			if (cardDetails.Length > 1)
			{
				cardType = cardDetails[0];
				if (cardType.Length > 1)
				{
					// special card
					card.GetComponent<cardData>().specialParticle = true;
				}
			} else
			{
				card.GetComponent<cardData>().specialParticle = true;
			}
			// cardType must be set before SetupCard so that the card builds from the drawn entry.
			card.GetComponent<cardData>().cardType = nextCard;
			card.GetComponent<cardData>().SetupCard("");
			UpdateDeckDisplay();
			card.GetComponent<cardData>().MoveCardToLayer(GetNextHighestSortLayer());
			card.GetComponent<cardData>().DisplayBack();
			// The slot is filled before the animation starts, while the card still shows its back.
			playCards[slotIndex] = card;

			AudioController.Play("cardHoerniPlay");
			keeper.UpdateCardStack();
			iTween.MoveTo(card, iTween.Hash("x", slots[slotIndex].transform.localPosition.x, "y", slots[slotIndex].transform.localPosition.y, "islocal", true, "time", 0.3f));
			iTween.ScaleTo(card, iTween.Hash("x", 1, "y", 1, "z", 1, "islocal", true, "time", 0.3f));
			// Applies a small random z tilt so that the dealt cards do not sit perfectly straight.
			iTween.RotateTo(card, iTween.Hash("z", UnityEngine.Random.Range(3, -3), "islocal", true, "time", 0.3f));
			
			UpdateDeckDisplay();
			yield return new WaitForSeconds(0.3f);

			// The card flips face up only after the 0.3 second move and scale have finished.
			card.GetComponent<cardData>().FlipVisible(slots[slotIndex]);
		
			// A pooled card may come back without a BoxCollider; one is added so that the new card
			// can be tapped.
			if (card.GetComponent<BoxCollider> ())
			{
				card.GetComponent<BoxCollider>().enabled = true;
			} else
			{
				card.AddComponent<BoxCollider>();
			}
		} else
		{
			// could not find special card
			CreateFloaterAtCard(playerCard, ScriptLocalization.Get("game.nospecialcard"));
		}

		// The hand is despawned only after the deal, because the code above still read its
		// cardType for the floater.
		activeMagicHand.GetComponent<BoxCollider>().enabled = false;
		PoolManager.Pools["Pool"].Despawn(activeMagicHand.transform, PoolManager.Pools["Pool"].transform);
		
		if (activeMagicHand == leftHand)
		{
			leftHand = null;
		} else if (activeMagicHand == rightHand)
		{
			rightHand = null;
		}
		
		selectedPlayCard = null;
		activeMagicHand = null;
		
		UpdateDeckDisplay();

		StartCoroutine(CoCheckIfRoomIsComplete());
	}

	/// <summary>
	/// Draws the top deck card into the player's equip slot. This needs an empty equip slot and a
	/// non-empty deck. A drawn coin card of type "D" pays out its amount at once and is queued for
	/// removal. This coroutine leaves canSkip unchanged.
	/// </summary>
	IEnumerator CoSteal()
	{
		activeMagicHand.GetComponent<cardData>().MoveCardToLayer(GetNextHighestSortLayer());
		AudioController.Play("cardHoerniPlay");
		iTween.MoveTo(activeMagicHand, iTween.Hash("x", playerButton.transform.localPosition.x, "y", playerButton.transform.localPosition.y - 100, "islocal", true, "time", 0.3f));

		yield return new WaitForSeconds(0.5f);

		CreateFloaterAtCard(playerCard, ScriptLocalization.Get("cardtype.steal"));
		StartCoroutine(Shake(8f, 0.3f));
		StartCoroutine(ActivateSpecialCard(activeMagicHand));

		AudioController.Play("steal");
		yield return new WaitForSeconds(0.5f);
		
		// When the draw is refused, the else branch reports each failed condition, so both
		// floaters can appear.
		if (equip == null && deck.Count > 0)
		{
			
			// show next card
			var card = PoolManager.Pools["Pool"].Spawn("card").gameObject;
			card.transform.parent = tableObj.transform;
			card.transform.localPosition = deckButton.transform.localPosition;
			card.transform.localPosition = new Vector3(deckButton.transform.localPosition.x, deckButton.transform.localPosition.y, 4f);
			card.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
			
			// Steal always takes deck[0], the top of the deck; exchange and suicide pick at random
			// instead.
			var nextCard = deck[0];
			deck.RemoveAt(0);
			
			// is special card?
			string[] cardDetails = nextCard.Split('/');
			string cardType = string.Empty;
			if (cardDetails.Length > 1)
			{
				cardType = cardDetails[0];
				if (cardType.Length > 1)
				{
					// special card
					card.GetComponent<cardData>().specialParticle = true;
				}
			} else
			{
				card.GetComponent<cardData>().specialParticle = true;
			}
			
			card.GetComponent<cardData>().cardType = nextCard;
			card.GetComponent<cardData>().SetupCard("");
			UpdateDeckDisplay();
			card.GetComponent<cardData>().MoveCardToLayer(GetNextHighestSortLayer());
			card.GetComponent<cardData>().DisplayBack();
			
			AudioController.Play("cardHoerniPlay"); 
		
			keeper.UpdateCardStack();
			
			iTween.MoveTo(card, iTween.Hash("x", playerEquipHandButton.transform.localPosition.x, "y", playerEquipHandButton.transform.localPosition.y, "islocal", true, "time", 0.5f));
			iTween.ScaleTo(card, iTween.Hash("x", 1, "y", 1, "z", 1, "islocal", true, "time", 0.5f));
			iTween.RotateTo(card, iTween.Hash("z", UnityEngine.Random.Range(3, -3), "islocal", true, "time", 0.5f));
			
			UpdateDeckDisplay();
			// equip is set before the waits, so everything that follows works through this field.
			equip = card;

			// The two z values set the equip card's depth differently for type "D" and for all
			// other types.
			if (equip.GetComponent<cardData>().cardType != "D")
			{
				equip.transform.localPosition = new Vector3(equip.transform.localPosition.x, equip.transform.localPosition.y, -1);
			} else
			{
				equip.transform.localPosition = new Vector3(equip.transform.localPosition.x, equip.transform.localPosition.y, 12);
			}

			yield return new WaitForSeconds(0.5f);
			equip.GetComponent<cardData>().FlipVisible(playerEquipHandButton);

			if (equip.GetComponent<BoxCollider> ())
			{
				equip.GetComponent<BoxCollider>().enabled = true;
			} else
			{
				equip.AddComponent<BoxCollider>();
			}

			// if coins then give player coins
			if (equip.GetComponent<cardData>().cardType == "D")
			{
				yield return new WaitForSeconds(0.5f);
				// The floater shows the amount before it is zeroed a few lines below.
				CreateFloaterAtCard(equip, "+<sprite=\"CardCrawlIcons\" index=1 tint=1>" + equip.GetComponent<cardData>().amount);
				AudioController.Play("equipCoin");

				StartCoroutine(CreateMovingCoinFloater(equip.GetComponent<cardData>().amount, "equip"));
				StartCoroutine(CreateCoinParticleAt(equip));

				// The coin card is deactivated, and its amount is zeroed so the payout shown
				// cannot be counted again. It is then added to playedCardsToRemove for removal
				// later.
				equip.GetComponent<cardData>().DeactivateCard();
				equip.GetComponent<cardData>().amount = 0;
				equip.GetComponent<cardData>().DisplayValues();

				playedCardsToRemove.Add(equip);
			}
		} else
		{
			// equip card slot full?
			if (equip != null)
			{
				CreateFloaterAtCard(playerEquipHandButton, ScriptLocalization.Get("game.inventoryfull"));
			}

			if (deck.Count == 0)
			{
				CreateFloaterAtCard(playerEquipHandButton, ScriptLocalization.Get("game.deckempty"));
			}
			
			// This short wait lets the refusal floaters show before the hand is despawned.
			yield return new WaitForSeconds(0.3f);
		}

		activeMagicHand.GetComponent<BoxCollider>().enabled = false;
		PoolManager.Pools["Pool"].Despawn(activeMagicHand.transform, PoolManager.Pools["Pool"].transform);

		if (activeMagicHand == leftHand)
		{
			leftHand = null;
		} else if (activeMagicHand == rightHand)
		{
			rightHand = null;
		}
		
		selectedPlayCard = null;
		activeMagicHand = null;

		UpdateDeckDisplay();

		StartCoroutine(CoCheckIfRoomIsComplete());
	}

	/// <summary>
	/// Adds the hand card's amount to health, raising maxHealth when health goes past it. For
	/// example, health 8, maxHealth 10 and amount 5 give 13 and 13. canSkip is cleared only when
	/// the hand card is itself one of the table's playCards.
	/// </summary>
	IEnumerator CoShield()
	{
		var playCardList = playCards.ToList();
		if (playCardList.Contains(activeMagicHand)) canSkip = false;
		
		activeMagicHand.GetComponent<cardData>().MoveCardToLayer(GetNextHighestSortLayer());

		AudioController.Play("cardHoerniPlay");
		iTween.MoveTo(activeMagicHand, iTween.Hash("x", playerButton.transform.localPosition.x, "y", playerButton.transform.localPosition.y - 100, "islocal", true, "time", 0.3f));

		yield return new WaitForSeconds(0.5f);

		CreateFloaterAtCard(activeMagicHand, ScriptLocalization.Get("cardtype." + activeMagicHand.GetComponent<cardData>().cardType));
		StartCoroutine(Shake(8f, 0.3f));
		StartCoroutine(ActivateSpecialCard(activeMagicHand));

		AudioController.Play("shield");
		yield return new WaitForSeconds(0.5f);

		playerCard.GetComponent<playerCardController>().Hit();

		// player shield
		health += activeMagicHand.GetComponent<cardData>().amount;
		if (health > maxHealth)
		{
			maxHealth = health;
		}

		UpdateDeckDisplay();
		UpdateMainDisplay();
		
		activeMagicHand.GetComponent<BoxCollider>().enabled = false;
		PoolManager.Pools["Pool"].Despawn(activeMagicHand.transform, PoolManager.Pools["Pool"].transform);

		if (activeMagicHand == leftHand)
		{
			leftHand = null;
		} else if (activeMagicHand == rightHand)
		{
			rightHand = null;
		}
		
		selectedPlayCard = null;
		activeMagicHand = null;
		
		UpdateDeckDisplay();

		StartCoroutine(CoCheckIfRoomIsComplete());
	}

	/// <summary>
	/// Hides every table card and returns it to the end of the deck, then fills slots 0 to 3 with
	/// randomly chosen "M" cards from the deck. Each drawn monster shows a coin floater of its
	/// amount. If at least one monster was drawn, the room is advanced directly instead of running
	/// the completion check.
	/// </summary>
	IEnumerator CoSuicide()
	{
		canSkip = false;
		activeMagicHand.GetComponent<cardData>().MoveCardToLayer(GetNextHighestSortLayer());
		AudioController.Play("cardHoerniPlay");
		
		iTween.MoveTo(activeMagicHand, iTween.Hash("x", playerButton.transform.localPosition.x, "y", playerButton.transform.localPosition.y - 100, "islocal", true, "time", 0.3f));
		
		yield return new WaitForSeconds(0.5f);

		CreateFloaterAtCard(activeMagicHand, ScriptLocalization.Get("cardtype." + activeMagicHand.GetComponent<cardData>().cardType));
		StartCoroutine(Shake(8f, 0.3f));
		StartCoroutine(ActivateSpecialCard(activeMagicHand));

		AudioController.Play("suicide");
		
		yield return new WaitForSeconds(0.5f);
		
		foreach (GameObject card in playCards)
		{
			// empty marks an unused slot in playCards; those slots are skipped in both passes.
			if (card != empty)
			{
				card.GetComponent<cardData>().HideCard();
				// Hiding the cards one at a time, 0.3 seconds apart, staggers the animation.
				yield return new WaitForSeconds(0.3f);
				card.GetComponent<BoxCollider>().enabled = false;
			}
		}

		// move back to deck button
		foreach (GameObject card in playCards)
		{
			if (card != empty)
			{
				AudioController.Play("cardHoerniPlay");
				var target = deckButton;
				if (activeDealer == 1) target = dealAnchorObj;
				iTween.MoveTo(card, iTween.Hash("x", target.transform.position.x, "y", target.transform.position.y, "islocal", false, "easeType", "easeOutQuad", "time", 0.3f));
				iTween.ScaleTo(card, iTween.Hash("x", 0.5, "y", 0.5, "islocal", true, "easeType", "easeOutQuad", "time", 0.3f));
				yield return new WaitForSeconds(0.3f);

				// The card code is taken before despawning, while the card's data is still
				// present.
				deck.Add(GetCardCodeForCard(card));
				PlayCardsRemove(card);
				keeper.UpdateCardStack();
				PoolManager.Pools["Pool"].Despawn(card.transform, PoolManager.Pools["Pool"].transform);
			}
		}

		GameObject[] slots = new GameObject[]{ slot0, slot1, slot2, slot3};
		
		bool hasDrawnMonster = false;
		
		// Pausing is blocked while monsters are drawn and turned back on after the loop.
		DisablePauseButton();

		for (var i = 0; i < 4; i++)
		{
			// get a monster
			List<string> monsterCard = new List<string>();
			List<int> monsterCardPos = new List<int>();
			// The monster list and positions are rebuilt on every iteration, because the previous
			// draw's RemoveAt shifted the indices. monsterCardPos is only valid for the deck as it
			// stands now.
			for (var n = 0; n < deck.Count; n++)
			{
				string[] cardDetails = deck[n].Split('/');
				var cardType = cardDetails[0];
				// Only an exact "M" type field counts as a monster here; longer type codes are
				// left in the deck.
				if (cardType == "M")
				{
					monsterCard.Add(deck[n]);
					monsterCardPos.Add(n);
				}
			}

			// If the deck has no monsters left, slot i stays as the earlier removal left it.
			if (monsterCard.Count > 0)
			{
				keeper.PlayAnimation("draw");
				hasDrawnMonster = true;
				yield return new WaitForSeconds(0.2f);

				var card = PoolManager.Pools["Pool"].Spawn("card").gameObject;
				card.transform.parent = tableObj.transform;
				
				var target = deckButton;
				if (activeDealer == 1) target = dealAnchorObj;
				card.transform.position = target.transform.position;
			
				card.transform.localScale = new Vector3(0.3f, 0.3f, 0.3f);
				// The card starts 70 units below the anchor at z -1 and a scale of 0.3, then grows
				// into its slot.
				card.transform.localPosition = new Vector3(card.transform.localPosition.x, card.transform.localPosition.y - 70, -1);
			
				var rand = UnityEngine.Random.Range(0, monsterCard.Count);
				var nextCard = monsterCard[rand];
				// Removal uses the position recorded for the same random index, so the entry
				// chosen and the entry removed match.
				deck.RemoveAt(monsterCardPos[rand]);
			
				// is special card?
				string[] cardDetails = nextCard.Split('/');
				string cardType = string.Empty;
				if (cardDetails.Length > 1)
				{
					cardType = cardDetails[0];
					if (cardType.Length > 1)
					{
						// special card
						card.GetComponent<cardData>().specialParticle = true;
					}
				} else
				{
					card.GetComponent<cardData>().specialParticle = true;
				}
			
				card.GetComponent<cardData>().cardType = nextCard;
				card.GetComponent<cardData>().SetupCard("");
				UpdateDeckDisplay();
				card.GetComponent<cardData>().MoveCardToLayer(GetNextHighestSortLayer());
				card.GetComponent<cardData>().DisplayBack();
				playCards[i] = card;

				AudioController.Play("cardHoerniPlay"); 
			
				keeper.UpdateCardStack();
			
				iTween.MoveTo(card, iTween.Hash("x", slots[i].transform.localPosition.x, "y", slots[i].transform.localPosition.y , "islocal", true, "easeType", "easeOutQuad", "time", 0.3f));
				iTween.ScaleTo(card, iTween.Hash("x", 1, "y", 1, "z", 1, "islocal", true, "easeType", "easeOutQuad", "time", 0.3f));
				iTween.RotateTo(card, iTween.Hash("z", UnityEngine.Random.Range(3, -3), "islocal", true, "easeType", "easeOutQuad", "time", 0.3f));
			
				yield return new WaitForSeconds(0.3f);
				
				if (card.GetComponent<BoxCollider>())
				{
					card.GetComponent<BoxCollider>().enabled = true;
				} else
				{
					card.AddComponent<BoxCollider>();
				}
				
				card.GetComponent<cardData>().FlipVisible(slots[i]);
				yield return new WaitForSeconds(0.3f);
				
				var value = card.GetComponent<cardData>().amount;
				StartCoroutine(CreateCoinParticleAt(card));
				CreateFloaterAtCard(card, "+<sprite=\"CardCrawlIcons\" index=1 tint=1>" + value);
				
				// The monster's amount is shown as a coin gain moving from this card.
				StartCoroutine(CreateMovingCoinFloater(value, "card", card));
				AudioController.Play("equipCoin");

				yield return new WaitForSeconds(0.3f);
			}
		}
		
		EnablePauseButton();

		activeMagicHand.GetComponent<BoxCollider>().enabled = false;
		PoolManager.Pools["Pool"].Despawn(activeMagicHand.transform, PoolManager.Pools["Pool"].transform);

		if (activeMagicHand == leftHand)
		{
			leftHand = null;
		} else if (activeMagicHand == rightHand)
		{
			rightHand = null;
		}

		selectedPlayCard = null;
		activeMagicHand = null;

		UpdateDeckDisplay();

		// Without a drawn monster the usual room check runs. Otherwise the flags are set and room
		// is incremented directly.
		if (hasDrawnMonster == false)
		{
			StartCoroutine(CoCheckIfRoomIsComplete());
		} else
		{
			// mark it to reset the damage taken after the first four monsters had been attack
			resetDamageTaken = true;
			canTap = true;
			room++;
		}
	}

	/// <summary>
	/// Shows damageTakenThisTurn as a gain from the player card and may complete a one-time dealer
	/// quest.
	/// </summary>
	IEnumerator CoBleed()
	{
		canSkip = false;
		activeMagicHand.GetComponent<cardData>().MoveCardToLayer(GetNextHighestSortLayer());
		AudioController.Play("cardHoerniPlay");
		
		iTween.MoveTo(activeMagicHand, iTween.Hash("x", playerButton.transform.localPosition.x, "y", playerButton.transform.localPosition.y - 100, "islocal", true, "time", 0.3f));

		yield return new WaitForSeconds(0.5f);

		CreateFloaterAtCard(playerCard, ScriptLocalization.Get("cardtype." + activeMagicHand.GetComponent<cardData>().cardType));
		StartCoroutine(Shake(8f, 0.3f));
		StartCoroutine(ActivateSpecialCard(activeMagicHand));

		yield return new WaitForSeconds(1f);
		
		AudioController.Play("bleed"); 
		
		// The quest is only awarded outside the "custom" and "playtest" game modes, while its flag
		// is still false, and with at least 15 damage this turn. Setting the flag keeps it from
		// firing again.
		if (ObscuredPrefs.GetString("gameMode") != "custom" && ObscuredPrefs.GetString("gameMode") != "playtest" && ObscuredPrefs.GetBool("dealerQuestTopDone1") == false && damageTakenThisTurn >= 15)
		{
			ObscuredPrefs.SetBool("dealerQuestTopDone1", true);
			// Saving right away stores the quest flag even if the game stops before the next save.
			ObscuredPrefs.Save();
			DisplayQuestBox(true, true, 1);
		}
		
		// The floater and the moving coin floater both use the same damageTakenThisTurn value.
		CreateFloaterAtCard(playerCard, "+" + damageTakenThisTurn, 20);
		StartCoroutine(CreateMovingCoinFloater(damageTakenThisTurn, "playerCard"));
		UpdateMainDisplay();

		activeMagicHand.GetComponent<BoxCollider>().enabled = false;
		PoolManager.Pools["Pool"].Despawn(activeMagicHand.transform, PoolManager.Pools["Pool"].transform);

		if (activeMagicHand == leftHand)
		{
			leftHand = null;
		} else if (activeMagicHand == rightHand)
		{
			rightHand = null;
		}
		
		selectedPlayCard = null;
		activeMagicHand = null;
		
		UpdateDeckDisplay();

		StartCoroutine(CoCheckIfRoomIsComplete());
	}

	/// <summary>
	/// Draws up to amount cards from the top of the deck one at a time. Each card with a positive
	/// amount is doubled, for example 3 becomes 6 and maxAmount becomes 6. Then all the drawn cards
	/// are put back on top of the deck in their original order.
	/// </summary>
	IEnumerator CoFaith()
	{
		canSkip = false;
		DisablePauseButton();
		activeMagicHand.GetComponent<cardData>().MoveCardToLayer(GetNextHighestSortLayer());

		AudioController.Play("cardHoerniPlay");
		iTween.MoveTo(activeMagicHand, iTween.Hash("x", playerButton.transform.localPosition.x, "y", playerButton.transform.localPosition.y - 100, "islocal", true, "time", 0.3f));

		yield return new WaitForSeconds(0.5f);
		CreateFloaterAtCard(activeMagicHand, ScriptLocalization.Get("cardtype." + activeMagicHand.GetComponent<cardData>().cardType));
		StartCoroutine(Shake(8f, 0.3f));
		StartCoroutine(ActivateSpecialCard(activeMagicHand));

		AudioController.Play("faith"); 
		
		yield return new WaitForSeconds(0.5f);
		
		DisablePauseButton();
		canTap = false;

		List<string> doubledCards = new List<string>();
		
		// The deck count is checked on every pass, so fewer cards are drawn when the deck runs
		// out.
		for (var n = 0; n < activeMagicHand.GetComponent<cardData>().amount; n++)
		{
			if (deck.Count > 0)
			{
				keeper.PlayAnimation("draw");
				yield return new WaitForSeconds(0.2f);
				
				var card = PoolManager.Pools["Pool"].Spawn("card").gameObject;
				card.transform.parent = tableObj.transform;
				if (activeDealer == 1)
				{
					card.transform.position = dealAnchorObj.transform.position;
				} else
				{
					card.transform.position = deckButton.transform.position;
				}
				
				card.transform.localScale = new Vector3(0.3f, 0.3f, 0.3f);
				// The card starts small at the deck or dealer anchor, 70 units lower at z -1, then
				// moves up to the centre.
				card.transform.localPosition = new Vector3(card.transform.localPosition.x, card.transform.localPosition.y - 70, -1f);

				card.GetComponent<cardData>().EnableShadow();
				
				var nextCard = deck[0];
				deck.RemoveAt(0);
				
				// is special card?
				string[] cardDetails = nextCard.Split('/');
				string cardType = string.Empty;
				var cardsData = card.GetComponent<cardData>();
				if (cardDetails.Length > 1)
				{
					cardType = cardDetails[0];
					if (cardType.Length > 1)
					{
						// special card
						cardsData.specialParticle = true;
					}
				} else
				{
					cardsData.specialParticle = true;
				}
			
				cardsData.cardType = nextCard;
				cardsData.SetupCard("");
				UpdateDeckDisplay();
				cardsData.MoveCardToLayer(GetNextHighestSortLayer());
				cardsData.DisplayBack();

				AudioController.Play("cardHoerniPlay");

				if (activeDealer == 2)
				{
					AudioController.Play("undeadBone");
				}
				
				keeper.UpdateCardStack();
				
				iTween.RotateTo(card, iTween.Hash("z", UnityEngine.Random.Range(3, -3), "islocal", true, "easeType", "easeOutQuad", "time", 0.3f));
				// The card rises to x 0 and a random local y of 35 to 49, since the integer
				// Random.Range excludes its maximum.
				iTween.MoveTo(card, iTween.Hash("x", 0, "y", UnityEngine.Random.Range(35,50), "islocal", true, "easeType", "easeOutCirc", "time", 0.5f));

				yield return new WaitForSeconds(0.5f);

				cardsData.FlipVisible(card);

				yield return new WaitForSeconds(0.6f);
			
				// Cards with a zero or negative amount are not doubled, but they are still
				// returned to the deck.
				if (cardsData.amount > 0)
				{
					cardsData.amount *= 2;
					cardsData.maxAmount = cardsData.amount;
					CreateFloaterAtCard(card, cardsData.amount.ToString());
					cardsData.Hit();
					cardsData.DisplayValues();
					StartCoroutine(CoSpawnSpecialCardParticleAtCard(cardsData.gameObject));
					yield return new WaitForSeconds(0.5f);
				}
				
				// The code is read after doubling, so the stored entry follows the card's state at
				// that point.
				doubledCards.Add(GetCardCodeForCard(card));
				cardsData.DisableShadow();
			
				AudioController.Play("cardHoerniPlay");
				cardsData.FadeOut(true);
				
				yield return new WaitForSeconds(0.3f);
				PoolManager.Pools["Pool"].Despawn(card.transform, PoolManager.Pools["Pool"].transform);
			}
		}

		// Inserting at index 0 from the last entry back restores the draw order. With doubled
		// cards A, B and C, inserting C, then B, then A leaves the deck starting A, B, C.
		for (int i = doubledCards.Count - 1; i >= 0; i--)
		{
			deck.Insert(0, doubledCards[i]);
		}

	
		activeMagicHand.GetComponent<BoxCollider>().enabled = false;
		PoolManager.Pools["Pool"].Despawn(activeMagicHand.transform, PoolManager.Pools["Pool"].transform);
		
		if (activeMagicHand == leftHand)
		{
			leftHand = null;
		} else if (activeMagicHand == rightHand)
		{
			rightHand = null;
		}
		
		selectedPlayCard = null;
		activeMagicHand = null;
		
		UpdateDeckDisplay();

		// The pause button comes back only after all drawn cards are back in the deck and the hand
		// is cleared.
		EnablePauseButton();
		
		StartCoroutine(CoCheckIfRoomIsComplete());
	}
}
