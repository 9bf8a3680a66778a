/*
 * Coroutines that resolve a magic card the player is holding. Every one of them starts from
 * activeMagicHand, so that field must be set before the coroutine starts. Each raises the card to
 * the top sort layer, flies it to just below the player button, shows its localized name and
 * shakes the screen. Each then applies its effect to the shared table state: deck, cardsSold,
 * cardsRemoved, playCards, the hand and equip slots, and health. Most then despawn the magic card,
 * clear its slot and start CoCheckIfRoomIsComplete. CoChampion instead ends the run with
 * GameOver("win"), and CoChaos can lead into CoPlayerDeath.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using System;
using PathologicalGames;
using CodeStage.AntiCheat.ObscuredTypes;
using I2.Loc;
using UnityEngine.UI;

public partial class gameController : MonoBehaviour
{
	/// <summary>
	/// Puts up to amount cards back into the deck, taking them from the end of cardsSold. Each one
	/// is shown face down, flipped face up, and then flown to the deck target.
	/// </summary>
	IEnumerator CoHeist () {
		canSkip = false;
		DisablePauseButton();

		// Moving the card to the next highest sort layer keeps it drawn above every other card
		// while it flies.
		activeMagicHand.GetComponent<cardData> ().MoveCardToLayer (GetNextHighestSortLayer());

		AudioController.Play ("cardHoerniPlay");

		// The target is 100 local units below the player button. Both coordinates are read from
		// localPosition because islocal is true.
		iTween.MoveTo (activeMagicHand, iTween.Hash ("x", playerButton.transform.localPosition.x, "y", playerButton.transform.localPosition.y - 100, "islocal", true, "time", 0.3f));

		// Waits 0.5 s so the 0.3 s move has finished before the effect is shown.
		yield return new WaitForSeconds (0.5f);

		CreateFloaterAtCard (activeMagicHand, ScriptLocalization.Get("cardtype." + activeMagicHand.GetComponent<cardData> ().cardType));
		StartCoroutine (Shake (8, 0.3f));
		// Shake and ActivateSpecialCard run as separate coroutines alongside this one. Nothing
		// here waits for them.
		StartCoroutine (ActivateSpecialCard(activeMagicHand));

		AudioController.Play ("heist");

		yield return new WaitForSeconds (0.5f);
		DisablePauseButton();
		// Turning off canTap stops the player from acting while the returned cards are in flight.
		canTap = false;
		// The loop runs amount times, but an iteration does nothing once cardsSold is empty. For
		// example, amount 3 with 2 sold cards returns 2 cards.
		for (int i = 0; i < activeMagicHand.GetComponent<cardData> ().amount; i++) {
			if (cardsSold.Count > 0) {
				GameObject card = PoolManager.Pools ["Pool"].Spawn ("card").gameObject;
				card.transform.parent = tableObj.transform;
				card.transform.localPosition = new Vector3 (460f, 260f, -1);
				card.transform.localScale = new Vector3 (0.3f, 0.3f, 0.3f);

				// Takes the last element, so the most recently appended sold card comes back
				// first.
				string nextCard = cardsSold [cardsSold.Count - 1];
				cardsSold.RemoveAt (cardsSold.Count - 1);

				// Unity's integer Random.Range excludes its max, so the index is 0..Count-1 and a
				// non-empty deck never gets the card appended at its end. On an empty deck,
				// Range(0,0) gives 0 and the insert still works.
				deck.Insert (UnityEngine.Random.Range (0, deck.Count), nextCard);

				// The card code is split on '/'. The particle flag is set when there is no '/' at
				// all, or when the part before it is longer than one character. For example, "X/5"
				// gets no particle, while "XY/5" and "XY" both get one. The local cardType is used
				// only for this test.
				string[] cardDetails = nextCard.Split ('/');
				string cardType = string.Empty;
				cardData cardsData = card.GetComponent<cardData>();
				if (cardDetails.Length > 1) {
					// Has parameter
					cardType = cardDetails [0];
					if (cardType.Length > 1) {
						cardsData.specialParticle = true;
					}
				} else {
					cardsData.specialParticle = true;
				}

				// The full code, parameter included, is stored before SetupCard builds the card
				// from it.
				cardsData.cardType = nextCard;
				cardsData.SetupCard (string.Empty);
				UpdateDeckDisplay();

				cardsData.MoveCardToLayer (GetNextHighestSortLayer());
				// The card starts face down and is turned face up by FlipVisible after the move is
				// started.
				cardsData.DisplayBack ();

				AudioController.Play ("cardHoerniPlay");

				keeper.UpdateCardStack ();

				iTween.RotateTo (card, iTween.Hash ("z", UnityEngine.Random.Range (3, -3), "islocal", true, "easeType", "easeOutQuad", "time", 0.3f));
				// The card moves to x 0 and a random y from 35 to 49 in table space.
				iTween.MoveTo (card, iTween.Hash ("x", 0, "y", UnityEngine.Random.Range (35, 50), "islocal", true, "easeType", "easeOutCirc", "time", 0.5f));

				card.GetComponent<cardData> ().FlipVisible (card);

				yield return new WaitForSeconds (1.3f);

				card.GetComponent<cardData> ().DisableShadow ();

				AudioController.Play ("cardHoerniPlay");

				iTween.ScaleTo (card, iTween.Hash ("x", 0.3f, "y", 0.3f, "z", 0.3f, "islocal", true, "easeType", "easeOutQuad", "time", 0.3f));
				// The card flies to the deck button, or to the deal anchor when activeDealer is 1.
				// This move uses world positions (islocal false), unlike the local moves above.
				GameObject target = deckButton;
				if (activeDealer == 1) {
					target = dealAnchorObj;
				}
				iTween.MoveTo (card, iTween.Hash ("x", target.transform.position.x, "y", target.transform.position.y, "islocal", false, "easeType", "easeOutQuad", "time", 0.3f));

				yield return new WaitForSeconds (0.3f);
				// The despawn waits for the 0.3 s move to end. The card's code is already in deck,
				// so only the visual object goes back to the pool.
				PoolManager.Pools ["Pool"].Despawn (card.transform, PoolManager.Pools ["Pool"].transform);

				keeper.UpdateCardStack ();
				UpdateDeckDisplay();
			}
		}
		// Turning off the collider before the despawn keeps the magic card from being tapped
		// again.
		activeMagicHand.GetComponent<BoxCollider> ().enabled = false;

		PoolManager.Pools ["Pool"].Despawn (activeMagicHand.transform, PoolManager.Pools ["Pool"].transform);

		// Clears whichever hand slot held the magic card; the test compares references.
		if (activeMagicHand == leftHand) {
			leftHand = null;
		} else if (activeMagicHand == rightHand) {
			rightHand = null;
		}
		// These references are cleared only now because every step above still reads
		// activeMagicHand.
		selectedPlayCard = null;
		activeMagicHand = null;

		UpdateDeckDisplay();

		EnablePauseButton();

		StartCoroutine (CoCheckIfRoomIsComplete ());
	}

	/// <summary>
	/// Puts up to three cards from cardsRemoved back into the deck. Each is chosen at random, grown
	/// from the table centre, flipped face up and then flown to the deck target. The loop always
	/// runs three times and skips iterations once cardsRemoved is empty.
	/// </summary>
	IEnumerator CoResurrect () {
		canSkip = false;
		DisablePauseButton();

		activeMagicHand.GetComponent<cardData> ().MoveCardToLayer (GetNextHighestSortLayer());

		AudioController.Play ("cardHoerniPlay");

		iTween.MoveTo (activeMagicHand, iTween.Hash ("x", playerButton.transform.localPosition.x, "y", playerButton.transform.localPosition.y - 100, "islocal", true, "time", 0.3f));

		yield return new WaitForSeconds (0.5f);

		CreateFloaterAtCard (activeMagicHand, ScriptLocalization.Get("cardtype." + activeMagicHand.GetComponent<cardData> ().cardType));
		StartCoroutine (Shake (8, 0.3f));
		StartCoroutine (ActivateSpecialCard(activeMagicHand));

		AudioController.Play ("resurrect");

		yield return new WaitForSeconds (0.5f);

		for (int i = 0; i < 3; i++) {
			if (cardsRemoved.Count > 0) {
				GameObject card = PoolManager.Pools ["Pool"].Spawn ("card").gameObject;
				card.transform.parent = tableObj.transform;
				card.transform.localPosition = new Vector3 (0, 0, -1);
				card.transform.localScale = new Vector3 (0.3f, 0.3f, 0.3f);

				int rand = UnityEngine.Random.Range(0, cardsRemoved.Count);
				string nextCard = cardsRemoved [rand];
				// Remove deletes the first equal string, which may not be the one at index rand.
				// The strings are equal, so the list's contents end up the same.
				cardsRemoved.Remove(nextCard);

				deck.Insert (UnityEngine.Random.Range (0, deck.Count), nextCard);

				string[] cardDetails = nextCard.Split ('/');
				string cardType = string.Empty;
				if (cardDetails.Length > 1) {
					// Has parameter
					cardType = cardDetails [0];
					if (cardType.Length > 1) {
						card.GetComponent<cardData>().specialParticle = true;
					}
				} else {
					card.GetComponent<cardData>().specialParticle = true;
				}

				card.GetComponent<cardData> ().cardType = nextCard;
				card.GetComponent<cardData> ().SetupCard (string.Empty);
				UpdateDeckDisplay();

				card.GetComponent<cardData> ().MoveCardToLayer (GetNextHighestSortLayer());
				card.GetComponent<cardData> ().EnableShadow ();
				card.GetComponent<cardData> ().DisplayBack ();

				// The first card plays no shovel sounds; later cards play one when they rise and
				// one when they flip.
				if (i != 0) {
					AudioController.Play ("shovel0");
				}
				// The card bounces from 0.3 up to full scale while it rises 35 to 49 units over 1
				// s. The two 1 s waits below let the rise and the face-up card show before it
				// leaves.
				iTween.ScaleTo (card, iTween.Hash ("x", 1, "y", 1, "z", 1, "islocal", true, "easeType", "easeOutBounce", "time", 0.5f));
				iTween.RotateTo (card, iTween.Hash ("z", UnityEngine.Random.Range (3, -3), "islocal", true, "easeType", "easeOutQuad", "time", 0.3f));
				iTween.MoveTo (card, iTween.Hash ("x", card.transform.localPosition.x, "y", card.transform.localPosition.y + UnityEngine.Random.Range (35, 50), "islocal", true, "easeType", "easeOutCirc", "time", 1.0f));


				yield return new WaitForSeconds (1f);

				card.GetComponent<cardData> ().FlipVisible (card);
				if (i != 0) {
					AudioController.Play ("shovel1");
				}

				yield return new WaitForSeconds (1f);

				card.GetComponent<cardData> ().DisableShadow ();

				AudioController.Play ("cardHoerniPlay");

				iTween.ScaleTo (card, iTween.Hash ("x", 0.3f, "y", 0.3f, "z", 0.3f, "islocal", true, "easeType", "easeOutQuad", "time", 0.3f));
				GameObject target = deckButton;
				if (activeDealer == 1) {
					target = dealAnchorObj;
				}
				iTween.MoveTo (card, iTween.Hash ("x", target.transform.position.x, "y", target.transform.position.y, "islocal", false, "easeType", "easeOutQuad", "time", 0.3f));

				yield return new WaitForSeconds (0.3f);
				PoolManager.Pools ["Pool"].Despawn (card.transform, PoolManager.Pools ["Pool"].transform);
				keeper.UpdateCardStack ();
				UpdateDeckDisplay();
			}
		}
		activeMagicHand.GetComponent<BoxCollider> ().enabled = false;

		PoolManager.Pools ["Pool"].Despawn (activeMagicHand.transform, PoolManager.Pools ["Pool"].transform);

		if (activeMagicHand == leftHand) {
			leftHand = null;
		} else if (activeMagicHand == rightHand) {
			rightHand = null;
		}
		selectedPlayCard = null;
		activeMagicHand = null;

		UpdateDeckDisplay();

		EnablePauseButton();

		StartCoroutine (CoCheckIfRoomIsComplete ());
	}

	/// <summary>
	/// Pays amount × headhuntAmount coins to the player card through a moving coin floater. No
	/// cards move in this effect. Unlike heist and resurrect, it leaves the pause button alone.
	/// </summary>
	IEnumerator CoHeadhunt () {
		canSkip = false;

		activeMagicHand.GetComponent<cardData> ().MoveCardToLayer (GetNextHighestSortLayer());

		AudioController.Play ("cardHoerniPlay");

		iTween.MoveTo (activeMagicHand, iTween.Hash ("x", playerButton.transform.localPosition.x, "y", playerButton.transform.localPosition.y - 100, "islocal", true, "time", 0.3f));

		yield return new WaitForSeconds (0.5f);

		CreateFloaterAtCard (activeMagicHand, ScriptLocalization.Get("cardtype." + activeMagicHand.GetComponent<cardData> ().cardType));
		StartCoroutine (Shake (8, 0.3f));
		StartCoroutine (ActivateSpecialCard(activeMagicHand));

		AudioController.Play ("headhunt");

		yield return new WaitForSeconds (0.5f);

		StartCoroutine(CreateMovingCoinFloater(activeMagicHand.GetComponent<cardData>().amount * headhuntAmount, "playerCard", null));
		CreateFloaterAtCard (playerCard, "+" + activeMagicHand.GetComponent<cardData>().amount * headhuntAmount, 20);

		// The quest flag is set only once, never in the custom or playtest modes, and only when
		// the payout is at least 25. For example, amount 5 with headhuntAmount 5 gives 25, which
		// qualifies. Save writes the flag to storage right away.
		if(ObscuredPrefs.GetString ("gameMode") != "custom" && ObscuredPrefs.GetString ("gameMode") != "playtest" && !ObscuredPrefs.GetBool ("dealerQuestTopDone2") && activeMagicHand.GetComponent<cardData>().amount * headhuntAmount >= 25) {
			ObscuredPrefs.SetBool ("dealerQuestTopDone2", true);
			ObscuredPrefs.Save ();
			DisplayQuestBox (true, true, 2);
		}

		activeMagicHand.GetComponent<BoxCollider> ().enabled = false;

		PoolManager.Pools ["Pool"].Despawn (activeMagicHand.transform, PoolManager.Pools ["Pool"].transform);

		if (activeMagicHand == leftHand) {
			leftHand = null;
		} else if (activeMagicHand == rightHand) {
			rightHand = null;
		}
		selectedPlayCard = null;
		activeMagicHand = null;

		UpdateDeckDisplay();

		StartCoroutine (CoCheckIfRoomIsComplete ());
	}

	/// <summary>
	/// Sweeps every occupied play slot back into the deck in two passes. The first pass hides each
	/// card 0.3 s apart and turns off its collider. The second pass flies each card to the deck
	/// target, adds its code to the deck, removes it from playCards and despawns it.
	/// </summary>
	IEnumerator CoVanish () {
		canSkip = false;

		activeMagicHand.GetComponent<cardData> ().MoveCardToLayer (GetNextHighestSortLayer());

		AudioController.Play ("cardHoerniPlay");

		iTween.MoveTo (activeMagicHand, iTween.Hash ("x", playerButton.transform.localPosition.x, "y", playerButton.transform.localPosition.y - 100, "islocal", true, "time", 0.3f));

		yield return new WaitForSeconds (0.5f);

		CreateFloaterAtCard (activeMagicHand, ScriptLocalization.Get("cardtype." + activeMagicHand.GetComponent<cardData> ().cardType));
		StartCoroutine (Shake (8, 0.3f));
		StartCoroutine (ActivateSpecialCard(activeMagicHand));

		AudioController.Play ("vanish");

		yield return new WaitForSeconds (0.5f);

		foreach (GameObject card in playCards) {
			// Slots holding the empty object are unfilled and are skipped in both passes.
			if (card != empty) {
				card.GetComponent<cardData> ().HideCard ();
				yield return new WaitForSeconds (0.3f);
				card.GetComponent<BoxCollider> ().enabled = false;
			}
		}

		foreach (GameObject card in playCards) {
			if (card != empty) {
				AudioController.Play ("cardHoerniPlay");

				GameObject target = deckButton;
				if (activeDealer == 1) {
					target = dealAnchorObj;
				}
				iTween.MoveTo (card, iTween.Hash ("x", target.transform.position.x, "y", target.transform.position.y, "islocal", false, "easeType", "easeOutQuad", "time", 0.3f));
				iTween.ScaleTo (card, iTween.Hash ("x", 0.5, "y", 0.5, "islocal", true, "easeType", "easeOutQuad", "time", 0.3f));

				yield return new WaitForSeconds (0.3f);

				if (card.GetComponent<cardData> ().specialCard) {
					// Add appends the code to the end of the deck, while heist and resurrect
					// insert at random positions.
					deck.Add (GetCardCodeForCard (card));
				} else {
					deck.Add (GetCardCodeForCard (card));
				}

				PlayCardsRemove(card);

				keeper.UpdateCardStack ();

				PoolManager.Pools ["Pool"].Despawn (card.transform, PoolManager.Pools ["Pool"].transform);
			}
		}

		activeMagicHand.GetComponent<BoxCollider> ().enabled = false;

		PoolManager.Pools ["Pool"].Despawn (activeMagicHand.transform, PoolManager.Pools ["Pool"].transform);

		if (activeMagicHand == leftHand) {
			leftHand = null;
		} else if (activeMagicHand == rightHand) {
			rightHand = null;
		}
		selectedPlayCard = null;
		activeMagicHand = null;

		UpdateDeckDisplay();

		StartCoroutine (CoCheckIfRoomIsComplete ());
	}

	/// <summary>
	/// Cashes out the equip slot if it holds one of the listed card types. It then fades and clears
	/// the whole table and ends the run as a win, with no room check.
	/// </summary>
	IEnumerator CoChampion () {
		canSkip = false;

		activeMagicHand.GetComponent<cardData> ().MoveCardToLayer (GetNextHighestSortLayer());

		AudioController.Play ("cardHoerniPlay");

		iTween.MoveTo (activeMagicHand, iTween.Hash ("x", playerButton.transform.localPosition.x, "y", playerButton.transform.localPosition.y - 100, "islocal", true, "time", 0.3f));

		yield return new WaitForSeconds (0.5f);

		CreateFloaterAtCard (activeMagicHand, ScriptLocalization.Get("cardtype." + activeMagicHand.GetComponent<cardData> ().cardType));
		StartCoroutine (Shake (8, 0.3f));
		StartCoroutine (ActivateSpecialCard(activeMagicHand));

		AudioController.Play ("champion");

		UpdateDeckDisplay();

		yield return new WaitForSeconds (0.5f);
		if (equip != null) {
			// For these types, the card's amount is paid out as coins and then set to 0, and
			// DisplayValues redraws the emptied card.
			if (equip.GetComponent<cardData> ().cardType == "S" || equip.GetComponent<cardData> ().cardType == "C" ||
				                                                 equip.GetComponent<cardData> ().cardType == "H" ||
				                                                 equip.GetComponent<cardData> ().cardType == "tamed" ||
				                                                 equip.GetComponent<cardData> ().cardType == "poisened") {
				equip.GetComponent<cardData> ().DeactivateCard ();
				CreateFloaterAtCard (equip, "+<sprite=\"CardCrawlIcons\" index=1 tint=1>" + equip.GetComponent<cardData> ().amount);
				AudioController.Play ("equipCoin");
				StartCoroutine(CreateMovingCoinFloater(equip.GetComponent<cardData> ().amount, "equip", null));
				StartCoroutine (CreateCoinParticleAt(equip));
				equip.GetComponent<cardData> ().amount = 0;
				equip.GetComponent<cardData> ().DisplayValues ();
			}
		}

		yield return new WaitForSeconds (0.5f);

		activeMagicHand.GetComponent<BoxCollider> ().enabled = false;

		PoolManager.Pools ["Pool"].Despawn (activeMagicHand.transform, PoolManager.Pools ["Pool"].transform);

		// Table cards fade out 0.2 s apart. The extra 0.3 s wait lets the last fade finish before
		// anything is despawned.
		foreach (GameObject card in playCards) {
			if (card != empty) {
				card.GetComponent<cardData> ().FadeOut (true);
				yield return new WaitForSeconds (0.2f);
			}
		}

		yield return new WaitForSeconds (0.3f);

		foreach (GameObject c in playCards) {
			if (c != empty) {
				PoolManager.Pools ["Pool"].Despawn (c.transform, PoolManager.Pools ["Pool"].transform);
			}
		}
		// Every slot is reset to empty so no slot still points at a despawned object.
		for (int c = 0; c < playCards.Length; c++) {
			playCards [c] = empty;
		}

		canTap = false;

		GameOver ("win");
	}

	/// <summary>
	/// Shuffles the player's health together with the values of table cards and deals them back
	/// out. Special cards take part only when their amount is above 0. After that it cashes in one
	/// hand card and the equip slot, and a dealt value of 0 or less for the player leads to revive
	/// or death.
	/// </summary>
	IEnumerator CoChaos () {
		canSkip = false;
		activeMagicHand.GetComponent<cardData> ().MoveCardToLayer (GetNextHighestSortLayer());

		AudioController.Play ("cardHoerniPlay");

		iTween.MoveTo (activeMagicHand, iTween.Hash ("x", playerButton.transform.localPosition.x, "y", playerButton.transform.localPosition.y - 100, "islocal", true, "time", 0.3f));

		yield return new WaitForSeconds (0.5f);

		CreateFloaterAtCard (activeMagicHand, ScriptLocalization.Get("cardtype." + activeMagicHand.GetComponent<cardData> ().cardType));
		StartCoroutine (Shake (8, 0.3f));
		StartCoroutine (ActivateSpecialCard(activeMagicHand));

		AudioController.Play ("chaos");

		yield return new WaitForSeconds (0.5f);
		GameObject[] allCards = GameObject.FindGameObjectsWithTag ("card");

		// Health is always the first value collected, so the list has one value per taking part
		// card plus one.
		List<int> values = new List<int> ();
		values.Add (health);
		foreach (GameObject card in allCards) {
			cardData cardsData = card.GetComponent<cardData> ();
			if (cardsData.specialCard) {
				if (cardsData.amount > 0) {
					values.Add (cardsData.amount);
				}
			} else {
				values.Add (cardsData.amount);
			}
		}

		// A count of 1 means only health was collected, so nothing is shuffled.
		if (values.Count > 1) {
			List<int> tempValues = new List<int> ();
			for (int v = 0; v < values.Count; v++) {
				// Each value goes in at a random index from 0 to Count, where Count+1 is the
				// exclusive max, so appending is allowed. For example, with [10,4,7]: 10 goes into
				// an empty list, then 4 goes before or after it, then 7 into one of three places.
				// Any order can come out.
				tempValues.Insert (UnityEngine.Random.Range (0, tempValues.Count + 1), values [v]);
			}

			values = new List<int> (tempValues);

			// CheckPlayerHp gets the old and the new health before health is assigned. maxHealth
			// is raised when the new value is bigger, so health never goes above it.
			playerCard.GetComponent<playerCardController>().CheckPlayerHp(health, values [0]);
			if (values [0] > maxHealth) {
				maxHealth = values [0];
			}
			health = values [0];

			playerCard.GetComponent<playerCardController>().Hit();
			StartCoroutine (CoSpawnSpecialCardParticleAtCard (playerCard));

			UpdateMainDisplay ();

			CreateFloaterAtCard (playerCard, values [0].ToString ());
			// After the player's value is removed, one value is left for each card that gave one.
			// The second loop applies the same filter, so it uses up exactly these values.
			values.RemoveAt (0);

			yield return new WaitForSeconds (0.3f);
			
			foreach (GameObject card in allCards) {
				cardData cardsData = card.GetComponent<cardData> ();

				if (cardsData.specialCard) {
					if (cardsData.amount > 0) {
						// The value is picked at random and then removed, so each value goes to
						// exactly one card. Both maxAmount and amount take it.
						int val = UnityEngine.Random.Range (0, values.Count);

						cardsData.maxAmount = values [val];
						cardsData.amount = values [val];
						cardsData.Hit ();
						StartCoroutine (CoSpawnSpecialCardParticleAtCard (card));

						cardsData.DisplayValues ();

						CreateFloaterAtCard (card, values [val].ToString ());
						values.RemoveAt (val);
					}
				} else {
					int val = UnityEngine.Random.Range (0, values.Count);

					cardsData.maxAmount = values [val];
					cardsData.amount = values [val];
					cardsData.Hit ();
					StartCoroutine (CoSpawnSpecialCardParticleAtCard (card));

					cardsData.DisplayValues ();
					CreateFloaterAtCard (card, values [val].ToString ());
					values.RemoveAt (val);
				}

				yield return new WaitForSeconds (0.3f);
			}
		}

		// Only one hand card is cashed in. The left hand comes first unless it is the magic card
		// itself, in which case the right hand is used.
		if (leftHand != null || rightHand != null) {
			GameObject handCard = null;
			if (leftHand != null && leftHand != activeMagicHand) {
				handCard = leftHand;
			} else if (rightHand != null && rightHand != activeMagicHand) {
				handCard = rightHand;
			}
			if (handCard != null) {
				if (handCard.GetComponent<cardData> ().cardType == "H") {
					print ("potion");
					if (handCard.GetComponent<cardData> ().amount == 0) {
						handCard.GetComponent<cardData> ().DeactivateCard ();
					} else {
						StartCoroutine(CreatePotionParticleAt(handCard));
						CreateFloaterAtCard (playerCard, "+" + handCard.GetComponent<cardData> ().amount);
						AudioController.Play ("equipPotion");
						handCard.GetComponent<cardData> ().DeactivateCard ();
						playerCard.GetComponent<playerCardController>().CheckPlayerHp(health, health + handCard.GetComponent<cardData> ().amount);
						// Healing is capped at maxHealth. For example, health 8, maxHealth 10 and
						// a potion worth 5 give 10, not 13.
						if (health + handCard.GetComponent<cardData> ().amount >= maxHealth) {
							health = maxHealth;
						} else {
							health += handCard.GetComponent<cardData> ().amount;
						}
						handCard.GetComponent<cardData> ().amount = 0;
						handCard.GetComponent<cardData> ().DisplayValues ();
						UpdateMainDisplay ();
					}
				}

				// A coin card is emptied either way. When it holds coins, they fly from the slot
				// the card sits in, matched by reference.
				if (handCard.GetComponent<cardData> ().cardType == "D") {
					print ("coin");
					if (handCard.GetComponent<cardData> ().amount == 0) {
						handCard.GetComponent<cardData> ().DeactivateCard ();
					} else {
						handCard.GetComponent<cardData> ().DeactivateCard ();
						CreateFloaterAtCard (handCard, "+<sprite=\"CardCrawlIcons\" index=1 tint=1>" + handCard.GetComponent<cardData> ().amount);
						AudioController.Play ("equipCoin");
						StartCoroutine(CreateCoinParticleAt(handCard));
						if (handCard == leftHand) {
							StartCoroutine (CreateMovingCoinFloater(handCard.GetComponent<cardData> ().amount, "leftHand", null));
						} else if (handCard == rightHand) {
							StartCoroutine (CreateMovingCoinFloater(handCard.GetComponent<cardData> ().amount, "rightHand", null));
						} else if (handCard == equip) {
							StartCoroutine (CreateMovingCoinFloater(handCard.GetComponent<cardData> ().amount, "equip", null));
						}
						handCard.GetComponent<cardData> ().amount = 0;
						handCard.GetComponent<cardData> ().DisplayValues ();
					}

				}
			}
		}

		// The equip slot is checked on its own, so a coin card there pays out even when a hand
		// card was cashed in too.
		if (equip != null) {
			GameObject handCard = equip;
			if (handCard.GetComponent<cardData> ().cardType == "D") {
				if (handCard.GetComponent<cardData> ().amount == 0) {
					handCard.GetComponent<cardData> ().DeactivateCard ();
				} else {
					handCard.GetComponent<cardData> ().DeactivateCard ();
					CreateFloaterAtCard (handCard, "+<sprite=\"CardCrawlIcons\" index=1 tint=1>" + handCard.GetComponent<cardData> ().amount);
					AudioController.Play ("equipCoin");
					StartCoroutine(CreateCoinParticleAt(handCard));
					if (handCard == leftHand) {
						StartCoroutine (CreateMovingCoinFloater(handCard.GetComponent<cardData> ().amount, "leftHand", null));
					} else if (handCard == rightHand) {
						StartCoroutine (CreateMovingCoinFloater(handCard.GetComponent<cardData> ().amount, "rightHand", null));
					} else if (handCard == equip) {
						StartCoroutine (CreateMovingCoinFloater(handCard.GetComponent<cardData> ().amount, "equip", null));
					}
					handCard.GetComponent<cardData> ().amount = 0;
					handCard.GetComponent<cardData> ().DisplayValues ();
				}
			}
		}

		activeMagicHand.GetComponent<BoxCollider> ().enabled = false;

		PoolManager.Pools ["Pool"].Despawn (activeMagicHand.transform, PoolManager.Pools ["Pool"].transform);

		if (activeMagicHand == leftHand) {
			leftHand = null;
		} else if (activeMagicHand == rightHand) {
			rightHand = null;
		}
		selectedPlayCard = null;
		activeMagicHand = null;

		UpdateDeckDisplay();

		// Health can be 0 or less here when a low value was dealt to the player. If a revive is
		// active, health goes back to 1 and one revive charge is spent, and the revive icon is
		// removed when the count reaches 0. Otherwise the death coroutine runs in place of the
		// room check.
		if (health <= 0) {
			if (reviveActive > 0) {
				CreateFloaterAtCard (playerCard, "Revived");

				health = 1;
				playerCard.GetComponent<playerCardController>().CheckPlayerHp(1, 1);

				reviveActive--;
				if (reviveActive == 0) {
					RemoveStatusIcon ("revive");
				}
				UpdateMainDisplay ();

				yield return new WaitForSeconds (0.3f);

				StartCoroutine (CoCheckIfRoomIsComplete ());
			} else {
				StartCoroutine (CoPlayerDeath ());
			}
		} else {
			StartCoroutine (CoCheckIfRoomIsComplete ());
		}
	}

	/// <summary>
	/// Sets health to 1 and clears every object tagged "card" except the magic card. Each is faded
	/// out 0.2 s apart, taken out of the play slots, added to the removed cards and despawned.
	/// After that, all hand and equip slots are emptied.
	/// </summary>
	IEnumerator CoDoom () {
		canSkip = false;

		activeMagicHand.GetComponent<cardData> ().MoveCardToLayer (GetNextHighestSortLayer());

		AudioController.Play ("cardHoerniPlay");

		iTween.MoveTo (activeMagicHand, iTween.Hash ("x", playerButton.transform.localPosition.x, "y", playerButton.transform.localPosition.y - 100, "islocal", true, "time", 0.3f));

		yield return new WaitForSeconds (0.5f);

		CreateFloaterAtCard (activeMagicHand, ScriptLocalization.Get("cardtype." + activeMagicHand.GetComponent<cardData> ().cardType));
		StartCoroutine (Shake (8, 0.3f));
		StartCoroutine (ActivateSpecialCard(activeMagicHand));

		AudioController.Play ("doom");

		health = 1;
		UpdateMainDisplay ();

		yield return new WaitForSeconds (0.5f);

		// FindGameObjectsWithTag returns only active objects, so cards that are already inactive
		// are not touched.
		GameObject[] allCards = GameObject.FindGameObjectsWithTag ("card");

		foreach (GameObject card in allCards) {
			if (card != activeMagicHand) {
				card.GetComponent<BoxCollider> ().enabled = false;
				card.GetComponent<cardData> ().FadeOut (true);
				AudioController.Play ("cardHoerniPlay");
				yield return new WaitForSeconds (0.2f);

				// A bashed card in a hand slot had that slot's button collider turned off. The
				// collider is turned back on here and the flag is cleared before the card goes.
				if (card.GetComponent<cardData> ().isBashed) {
					if (leftHand == card) {
						playerLeftHandButton.GetComponent<BoxCollider> ().enabled = true;
					} else if (rightHand == card) {
						playerRightHandButton.GetComponent<BoxCollider> ().enabled = true;
					}
					card.GetComponent<cardData> ().isBashed = false;
				}

				PlayCardsRemove (card);
				AddCardToRemovedCards (card);
				// Cards listed in playedCardsToRemove are skipped here and not despawned.
				if (!playedCardsToRemove.Contains (card)) {
					PoolManager.Pools ["Pool"].Despawn (card.transform, PoolManager.Pools ["Pool"].transform);
				}
			}
		}

		activeMagicHand.GetComponent<BoxCollider> ().enabled = false;

		PoolManager.Pools ["Pool"].Despawn (activeMagicHand.transform, PoolManager.Pools ["Pool"].transform);

		if (activeMagicHand == leftHand) {
			leftHand = null;
		} else if (activeMagicHand == rightHand) {
			rightHand = null;
		}
		// All three slot references are cleared because the objects they pointed to were faded or
		// despawned by the sweep above.
		leftHand = null;
		rightHand = null;
		equip = null;
		selectedPlayCard = null;
		activeMagicHand = null;

		UpdateDeckDisplay();

		StartCoroutine (CoCheckIfRoomIsComplete ());
	}
}
