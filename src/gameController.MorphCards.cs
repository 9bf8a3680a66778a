/*
 * Carries out the magic cards that rewrite a target card or trade values between the target and
 * the player, each as a coroutine. Each coroutine expects activeMagicHand (the card being played)
 * and selectedPlayCard (its target) to be set on entry. It slides the played card under the
 * target, starts particles and sound, changes the target's cardData and sometimes health, then
 * despawns the played card into the "Pool" pool. All of them end alike: the leftHand or rightHand
 * slot holding the played card is cleared, both references are nulled, the deck display refreshes
 * and CoCheckIfRoomIsComplete starts. Emptied targets go into playedCardsToRemove at z 12, while
 * targets returned to use are taken off that list and set to z -1.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using PathologicalGames;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public partial class gameController : MonoBehaviour {

	#region Card Logic Coroutine

	/// <summary>
	/// Swaps values between the player and the target: the target takes the current health as its
	/// amount and maxAmount, and health takes the target's old amount. With health 7 against a
	/// target of 4, the target ends at 7/7 and health at 4; health is not compared with maxHealth
	/// here.
	/// </summary>
	private IEnumerator CoBloodPact() {

		// canSkip is cleared before the first wait, and nothing in this method sets it back.
		canSkip = false;

		// Moves the played card above the current highest sort layer so it draws over the target
		// while moving.
		activeMagicHand.GetComponent<cardData> ().MoveCardToLayer (GetNextHighestSortLayer());

		//Move Card Up To Target Card
		AudioController.Play("cardHoerniPlay");
		// The tween runs 0.3 s to a point 100 local units below the target; the wait after it is
		// longer, so the effects start after the card has landed.
		iTween.MoveTo(activeMagicHand, iTween.Hash(
				"x", selectedPlayCard.transform.localPosition.x,
    			"y", selectedPlayCard.transform.localPosition.y -100,                    
				"islocal", true,
				"time", .3f));

		yield return new WaitForSeconds(0.5f);

		//Start Particles
		StartCoroutine(ActivateSpecialCard(activeMagicHand));
		// The floater at offset 40 shows the health the target is about to receive, and the one at
		// -20 shows the localized text found under "cardtype." plus the played card's type.
		CreateFloaterAtCard(selectedPlayCard,  health.ToString(), 40);
		CreateFloaterAtCard(selectedPlayCard, ScriptLocalization.Get("cardtype." + activeMagicHand.GetComponent<cardData>().cardType), -20);
		//Damage Effect
		CreateFloaterAtCard(playerCard,selectedPlayCard.GetComponent<cardData>().amount.ToString());
		// The target's amount must be read here, before it is overwritten, because it becomes the
		// new health.
		int amount = selectedPlayCard.GetComponent<cardData>().amount;

		// CheckPlayerHp gets the old health first and the new value second, the same order the
		// other coroutines pass.
		playerCard.GetComponent<playerCardController> ().CheckPlayerHp (health, amount);
		selectedPlayCard.GetComponent<cardData>().amount = health;
		selectedPlayCard.GetComponent<cardData>().maxAmount = health;
		selectedPlayCard.GetComponent<cardData>().DisplayValues();
		selectedPlayCard.GetComponent<cardData>().Hit();
		// Health is assigned only after the target has already taken the old health value; doing
		// this earlier would give both sides the same number.
		health = amount;
		playerCard.GetComponent<playerCardController>().Hit();
		UpdateDeckDisplay ();
		UpdateMainDisplay ();
		AudioController.Play("bloodpact");

		// With its collider off, the played card no longer receives raycast hits during its last
		// half second before despawn.
		activeMagicHand.GetComponent<BoxCollider>().enabled = false;
		yield return new WaitForSeconds(0.5f);
		// Returns the played card to the "Pool" pool, passing that pool's own transform as the
		// parent.
		PoolManager.Pools["Pool"].Despawn(activeMagicHand.transform, PoolManager.Pools["Pool"].transform);
		// Only the slot holding this exact object is freed; a played card in neither hand leaves
		// both slots untouched.
		if(activeMagicHand == leftHand) {
			leftHand = null;
		}else if(activeMagicHand == rightHand) {
			rightHand = null;
		}
		selectedPlayCard = null;
		activeMagicHand = null;
		UpdateDeckDisplay();
		// The room check runs as a separate coroutine; this one ends right after starting it.
		StartCoroutine (CoCheckIfRoomIsComplete ());
	}

	/// <summary>
	/// Heals the player by the target's amount without changing the target. With health 10,
	/// maxHealth 13 and a target of 5, CheckPlayerHp sees 10 and 15, but health is clamped to 13.
	/// </summary>
	private IEnumerator CoLeech() {

		activeMagicHand.GetComponent<cardData> ().MoveCardToLayer (GetNextHighestSortLayer());

		//Move Card Up To Target Card
		AudioController.Play("cardHoerniPlay");
		iTween.MoveTo(activeMagicHand, iTween.Hash(
				"x", selectedPlayCard.transform.localPosition.x,
				"y", selectedPlayCard.transform.localPosition.y -100,
				"islocal", true,
				"time", .3f));


		// Waits only the 0.3 s of the tween before shaking and healing.
		yield return new WaitForSeconds(0.3f);
		StartCoroutine (Shake (8, 0.3f));

		//Start Particles
		StartCoroutine(ActivateSpecialCard(activeMagicHand));
		AudioController.Play("leech");
		//Show Amount
		int leechDamage = selectedPlayCard.GetComponent<cardData>().amount;
		CreateFloaterAtCard(playerCard,"+" + leechDamage);
		// The second argument is the unclamped sum, so CheckPlayerHp can receive a value above
		// maxHealth.
		playerCard.GetComponent<playerCardController> ().CheckPlayerHp (health, health + leechDamage);

		// Because the test is >=, landing exactly on maxHealth and overshooting it both end at
		// maxHealth.
		health += leechDamage;
		if(health >= maxHealth) {
			health = maxHealth;
		}
		UpdateMainDisplay ();
		yield return new WaitForSeconds(0.5f);
		PoolManager.Pools["Pool"].Despawn(activeMagicHand.transform, PoolManager.Pools["Pool"].transform);
		if(activeMagicHand == leftHand) {
			leftHand = null;
		}else if(activeMagicHand == rightHand) {
			rightHand = null;
		}
		selectedPlayCard = null;
		activeMagicHand = null;
		UpdateDeckDisplay();
		StartCoroutine (CoCheckIfRoomIsComplete ());
	}

	/// <summary>
	/// Turns the target into a card of type "poisened/" plus its current amount and rebuilds it. A
	/// target held in a hand is also returned to play at z -1 and redrawn as equipped.
	/// </summary>
	private IEnumerator CoPoisen() {

		activeMagicHand.GetComponent<cardData> ().MoveCardToLayer (GetNextHighestSortLayer());


		//Move Card Up To Target Card
		AudioController.Play("cardHoerniPlay");
		iTween.MoveTo(activeMagicHand, iTween.Hash(
				"x", selectedPlayCard.transform.localPosition.x,
				"y", selectedPlayCard.transform.localPosition.y -100,
				"islocal", true,
				"time", .3f));


		yield return new WaitForSeconds(0.3f);

		CreateFloaterAtCard(selectedPlayCard, ScriptLocalization.Get("cardtype." + activeMagicHand.GetComponent<cardData>().cardType));
		StartCoroutine (Shake (8, 0.3f));

		//Start Particles
		StartCoroutine(ActivateSpecialCard(activeMagicHand));
		AudioController.Play("poisen");


		cardData selectedData = selectedPlayCard.GetComponent<cardData>();

		selectedData.Hit();
		// The amount is read before SetupCard runs, so a target with amount 6 gets the type
		// "poisened/6".
		selectedData.cardType = "poisened/" + selectedPlayCard.GetComponent<cardData>().amount;
		// SetupCard is given String.Empty and rebuilds the card from the cardType just written.
		selectedData.SetupCard(String.Empty);

		// Only targets in leftHand or rightHand are moved to z -1, taken off playedCardsToRemove
		// and given the equipped layout; an equip or board target gets only the rebuild.
		if(selectedPlayCard == leftHand || selectedPlayCard == rightHand) {
			
			selectedPlayCard.transform.localPosition = new Vector3(selectedPlayCard.transform.localPosition.x,selectedPlayCard.transform.localPosition.y, -1.0F);

			if(playedCardsToRemove.Contains(selectedPlayCard)) {
				playedCardsToRemove.Remove(selectedPlayCard);
			}

			// The child named "iconTop" is moved to a fixed local offset before DisplayEquip runs.
			selectedPlayCard.transform.Find("iconTop").transform.localPosition = new Vector3(-93,167,0);

			// The side string passed to DisplayEquip matches the slot the target occupies.
			if(selectedPlayCard == leftHand) {
				selectedPlayCard.GetComponent<cardData>().DisplayEquip("left");
			}

			if(selectedPlayCard == rightHand) {
				selectedPlayCard.GetComponent<cardData>().DisplayEquip("right");
			}
		}
		// The played card is despawned straight after the effect, with no closing wait.
		PoolManager.Pools["Pool"].Despawn(activeMagicHand.transform, PoolManager.Pools["Pool"].transform);
		if(activeMagicHand == leftHand) {
			leftHand = null;
		}else if(activeMagicHand == rightHand) {
			rightHand = null;
		}
		selectedPlayCard = null;
		activeMagicHand = null;
		UpdateDeckDisplay();
		StartCoroutine (CoCheckIfRoomIsComplete ());
	}

	/// <summary>
	/// Works like CoPoisen but writes "tamed/" plus the amount. It does not touch hand slots, z
	/// position or playedCardsToRemove.
	/// </summary>
	private IEnumerator CoTame() {

		activeMagicHand.GetComponent<cardData> ().MoveCardToLayer (GetNextHighestSortLayer());


		//Move Card Up To Target Card
		AudioController.Play("cardHoerniPlay");
		iTween.MoveTo(activeMagicHand, iTween.Hash(
				"x", selectedPlayCard.transform.localPosition.x,
				"y", selectedPlayCard.transform.localPosition.y -100,
				"islocal", true,
				"time", .3f));


		yield return new WaitForSeconds(0.3f);
		CreateFloaterAtCard(selectedPlayCard, ScriptLocalization.Get("cardtype." + activeMagicHand.GetComponent<cardData> ().cardType));

		StartCoroutine (Shake (8, 0.3f));

		//Start Particles
		StartCoroutine(ActivateSpecialCard(activeMagicHand));
		AudioController.Play("tame");

		cardData selectedData = selectedPlayCard.GetComponent<cardData>();

		selectedData.Hit();
		// The amount is read before the rebuild, so a target of 3 becomes "tamed/3".
		selectedData.cardType = "tamed/" + selectedPlayCard.GetComponent<cardData>().amount;
		selectedData.SetupCard(String.Empty);

		PoolManager.Pools["Pool"].Despawn(activeMagicHand.transform, PoolManager.Pools["Pool"].transform);
		if(activeMagicHand == leftHand) {
			leftHand = null;
		}else if(activeMagicHand == rightHand) {
			rightHand = null;
		}
		selectedPlayCard = null;
		activeMagicHand = null;
		UpdateDeckDisplay();
		StartCoroutine (CoCheckIfRoomIsComplete ());
	}

	/// <summary>
	/// Replaces the target with a card of type "H/" plus a random number. If the target sits in a
	/// hand or the equip slot, that card is resolved at once.
	/// </summary>
	private IEnumerator CoPotionMorph() {

		activeMagicHand.GetComponent<cardData> ().MoveCardToLayer (GetNextHighestSortLayer());

		//Move Card Up To Target Card
		AudioController.Play("cardHoerniPlay");
		iTween.MoveTo(activeMagicHand, iTween.Hash(
				"x", selectedPlayCard.transform.localPosition.x,
				"y", selectedPlayCard.transform.localPosition.y -100,
				"islocal", true,
				"time", .3f));

		yield return new WaitForSeconds(0.5f);
		//Enable hands if bashed before
		if(selectedPlayCard.GetComponent<cardData>().isBashed) {
			// A target flagged isBashed turns the collider back on for the matching hand button; a
			// bashed target outside both hands changes nothing here.
			if(selectedPlayCard == leftHand) {
				playerLeftHandButton.GetComponent<BoxCollider>().enabled = true;
			}else if(selectedPlayCard == rightHand) {
				playerRightHandButton.GetComponent<BoxCollider>().enabled = true;
			}
		}

		//Start Particles
		StartCoroutine(ActivateSpecialCard(activeMagicHand));
		selectedPlayCard.GetComponent<cardData>().Hit();
		AudioController.Play("potionMorph");

		CreateFloaterAtCard(selectedPlayCard, ScriptLocalization.Get("game.potion"));

		// The integer overload of Random.Range excludes its upper bound, so the number is 1 to 10.
		string cardType = "H/" + UnityEngine.Random.Range (1, 11);
		selectedPlayCard.GetComponent<cardData> ().cardType = cardType;
		selectedPlayCard.GetComponent<cardData> ().SetupCard (String.Empty);

		// The collider is switched off before the last wait, so the played card takes no hits
		// while it is being removed.
		activeMagicHand.GetComponent<BoxCollider> ().enabled = false;
		yield return new WaitForSeconds(0.5f);

		PoolManager.Pools["Pool"].Despawn(activeMagicHand.transform, PoolManager.Pools["Pool"].transform);

		// A hand target is always deactivated and listed in playedCardsToRemove; only a positive
		// amount is added to health and then zeroed.
		if(selectedPlayCard == leftHand || selectedPlayCard == rightHand) {
			selectedPlayCard.GetComponent<cardData>().DeactivateCard();
			if(selectedPlayCard.GetComponent<cardData>().amount > 0) {
				CreateFloaterAtCard(playerCard,"+" + selectedPlayCard.GetComponent<cardData>().amount);
				StartCoroutine(CreatePotionParticleAt(selectedPlayCard));
				selectedPlayCard.transform.localPosition = new Vector3(selectedPlayCard.transform.localPosition.x,selectedPlayCard.transform.localPosition.y, 12f);
				AudioController.Play("equipPotion");

				playerCard.GetComponent<playerCardController> ().CheckPlayerHp (health, health + selectedPlayCard.GetComponent<cardData>().amount);
				// The cap is checked on the sum before adding: with health 9 and maxHealth 13, an
				// amount of 6 gives 13 and an amount of 3 gives 12.
				if(health + selectedPlayCard.GetComponent<cardData>().amount >= maxHealth) {
					health = maxHealth;
				}else {
					health += selectedPlayCard.GetComponent<cardData>().amount;
				}

				selectedPlayCard.GetComponent<cardData>().amount = 0;
				selectedPlayCard.GetComponent<cardData>().DisplayValues();
				UpdateMainDisplay();
			}
			if(!playedCardsToRemove.Contains(selectedPlayCard)) {
				playedCardsToRemove.Add(selectedPlayCard);
			}
		}
		// The equip slot is tested separately from the hand slots. Its outcome depends only on
		// whether the new amount is zero, and it never changes health.
		if(selectedPlayCard == equip) {
			// With an amount of zero, the card is deactivated, pushed to z 12 and listed for
			// removal; otherwise it is reactivated at z -1 and taken off the list.
			if(selectedPlayCard.GetComponent<cardData>().amount == 0) {
				selectedPlayCard.GetComponent<cardData>().DeactivateCard();
				selectedPlayCard.transform.localPosition = new Vector3(selectedPlayCard.transform.localPosition.x,selectedPlayCard.transform.localPosition.y, 12f);
				if(!playedCardsToRemove.Contains(selectedPlayCard)) {
					playedCardsToRemove.Add(selectedPlayCard);
				}
			}else {
				selectedPlayCard.GetComponent<cardData>().ActivateCard();
				selectedPlayCard.transform.localPosition = new Vector3(selectedPlayCard.transform.localPosition.x, selectedPlayCard.transform.localPosition.y, -1.0F);
				if(playedCardsToRemove.Contains(selectedPlayCard)) {
					playedCardsToRemove.Remove(selectedPlayCard);
				}
			}
		}
		if(activeMagicHand == leftHand) {
			leftHand = null;
		}else if(activeMagicHand == rightHand) {
			rightHand = null;
		}
		selectedPlayCard = null;
		activeMagicHand = null;
		UpdateDeckDisplay();
		StartCoroutine (CoCheckIfRoomIsComplete ());
	}

	/// <summary>
	/// Converts the target into type "D/" plus a computed amount. When the target sits in a hand or
	/// the equip slot, that amount is paid out at once and the card is marked for removal.
	/// </summary>
	private IEnumerator CoMidas() {

		activeMagicHand.GetComponent<cardData> ().MoveCardToLayer (GetNextHighestSortLayer());

		//Move Card Up To Target Card
		AudioController.Play("cardHoerniPlay");
		iTween.MoveTo(activeMagicHand, iTween.Hash(
				"x", selectedPlayCard.transform.localPosition.x,
				"y", selectedPlayCard.transform.localPosition.y -100,
				"islocal", true,
				"time", .3f));

		yield return new WaitForSeconds(0.5f);
		//Start Particles
		StartCoroutine(ActivateSpecialCard(activeMagicHand));
		AudioController.Play("midas");

		CreateFloaterAtCard(selectedPlayCard, ScriptLocalization.Get("cardtype." + activeMagicHand.GetComponent<cardData> ().cardType));

		// Only a target whose type is exactly "M" is halved. Mathf.RoundToInt rounds halves to the
		// even integer, so 7 gives 4 but 5 gives 2.
		if(selectedPlayCard.GetComponent<cardData>().cardType == "M") {
			selectedPlayCard.GetComponent<cardData>().amount = Mathf.RoundToInt(selectedPlayCard.GetComponent<cardData>().amount / 2f);
		}

		// A special card is doubled after any halving, so a special "M" of 7 ends at 8.
		if(selectedPlayCard.GetComponent<cardData>().specialCard) {
			selectedPlayCard.GetComponent<cardData>().amount = selectedPlayCard.GetComponent<cardData>().amount * 2;
		}

		// The type string is built from the final amount, after both adjustments.
		string cardType = "D/" + selectedPlayCard.GetComponent<cardData>().amount;

		// Clearing specialCard also sets the emission rate of a child named
		// "specialCardParticle(Clone)" to zero, if one exists; this stops new particles, but the
		// child object stays.
		if(selectedPlayCard.GetComponent<cardData>().specialCard) {
			selectedPlayCard.GetComponent<cardData>().specialCard = false;
			if(selectedPlayCard.transform.Find("specialCardParticle(Clone)")) {
				var emission = selectedPlayCard.transform.Find("specialCardParticle(Clone)").gameObject.GetComponent<ParticleSystem>().emission;
        		emission.rate = new ParticleSystem.MinMaxCurve(0);
			}
		}


		// SetupCard rebuilds the card from the new type, and Hit then plays on the rebuilt card.
		selectedPlayCard.GetComponent<cardData>().cardType = cardType;
		selectedPlayCard.GetComponent<cardData>().SetupCard (String.Empty);
		selectedPlayCard.GetComponent<cardData>().Hit();

		StartCoroutine(CreateCoinParticleAt(selectedPlayCard));

		// The collider is turned off between two half-second waits, so the card takes no hits
		// during the second wait, just before despawn.
		yield return new WaitForSeconds(0.5f);
		activeMagicHand.GetComponent<BoxCollider> ().enabled = false;
		yield return new WaitForSeconds(0.5f);
		PoolManager.Pools["Pool"].Despawn(activeMagicHand.transform, PoolManager.Pools["Pool"].transform);

		// For a target in a hand or the equip slot, the new amount is shown and sent off as a
		// moving coin floater named after its slot. The card is then deactivated, set to z 12,
		// zeroed and listed in playedCardsToRemove.
		if(selectedPlayCard == leftHand || selectedPlayCard == rightHand || selectedPlayCard == equip) {
			selectedPlayCard.GetComponent<cardData>().DeactivateCard();
			selectedPlayCard.transform.localPosition = new Vector3(selectedPlayCard.transform.localPosition.x,selectedPlayCard.transform.localPosition.y, 12f);
			CreateFloaterAtCard(selectedPlayCard, "+<sprite=\"CardCrawlIcons\" index=1 tint=1>" + selectedPlayCard.GetComponent<cardData>().amount);
			
			if(selectedPlayCard == leftHand) {
				StartCoroutine(CreateMovingCoinFloater(selectedPlayCard.GetComponent<cardData>().amount, "leftHand"));
			}else if(selectedPlayCard == rightHand) {
				StartCoroutine(CreateMovingCoinFloater(selectedPlayCard.GetComponent<cardData>().amount, "rightHand"));
			}else if(selectedPlayCard == equip) {
				StartCoroutine(CreateMovingCoinFloater(selectedPlayCard.GetComponent<cardData>().amount, "equip"));
			}

			AudioController.Play("equipCoin");
			StartCoroutine(CreateCoinParticleAt(selectedPlayCard));
			// The amount is zeroed only after the floater and the coin coroutine have received its
			// value as an argument.
			selectedPlayCard.GetComponent<cardData>().amount = 0;
			selectedPlayCard.GetComponent<cardData>().DisplayValues();

			if(!playedCardsToRemove.Contains(selectedPlayCard)) {
				playedCardsToRemove.Add(selectedPlayCard);
			}
		}
		if(activeMagicHand == leftHand) {
			leftHand = null;
		}else if(activeMagicHand == rightHand) {
			rightHand = null;
		}
		selectedPlayCard = null;
		activeMagicHand = null;

		UpdateDeckDisplay();
		StartCoroutine (CoCheckIfRoomIsComplete ());
	}

	/// <summary>
	/// Turns the target into a random type from specialCardTypes.cardTypes, excluding
	/// "abilityMorph", with amount and maxAmount set to zero. The target is returned to play at z
	/// -1 wherever it sits.
	/// </summary>
	private IEnumerator CoAbilityMorph() {

		activeMagicHand.GetComponent<cardData> ().MoveCardToLayer (GetNextHighestSortLayer());

		//Move Card Up To Target Card
		AudioController.Play("cardHoerniPlay");
		iTween.MoveTo(activeMagicHand, iTween.Hash(
				"x", selectedPlayCard.transform.localPosition.x,
				"y", selectedPlayCard.transform.localPosition.y -100,
				"islocal", true,
				"time", .3f));

		yield return new WaitForSeconds(0.5f);
		//Start Particles
		StartCoroutine(ActivateSpecialCard(activeMagicHand));
		AudioController.Play("portal");

		CreateFloaterAtCard(selectedPlayCard, ScriptLocalization.Get("cardtype." + activeMagicHand.GetComponent<cardData>().cardType));

		// The list is rebuilt on every call, and duplicate entries in cardTypes are kept, so a
		// type listed twice is twice as likely to be picked.
		List<string> abilityCardsToPick = new List<string>();
		foreach(string type in specialCardTypes.cardTypes) {
			if(type != "abilityMorph")
				abilityCardsToPick.Add(type);
		}

		string newType = abilityCardsToPick[UnityEngine.Random.Range(0,abilityCardsToPick.Count)];
		// The values are zeroed before SetupCard, so the rebuild sees amount and maxAmount at 0.
		selectedPlayCard.GetComponent<cardData>().amount = 0;
		selectedPlayCard.GetComponent<cardData>().maxAmount = 0;
		selectedPlayCard.GetComponent<cardData>().cardType = newType;
		selectedPlayCard.GetComponent<cardData>().SetupCard (String.Empty);
		selectedPlayCard.GetComponent<cardData>().Hit();

		// This applies to any target, not just cards in the hand or equip slots: each gets z -1,
		// FadeIn and removal from playedCardsToRemove.
		selectedPlayCard.transform.localPosition = new Vector3(selectedPlayCard.transform.localPosition.x,selectedPlayCard.transform.localPosition.y, -1.0F);
		selectedPlayCard.GetComponent<cardData>().FadeIn();
		if(playedCardsToRemove.Contains(selectedPlayCard)) {
			playedCardsToRemove.Remove(selectedPlayCard);
		}
		yield return new WaitForSeconds(0.5f);

		// Here the collider is turned off only after the final wait, right before despawn.
		activeMagicHand.GetComponent<BoxCollider> ().enabled = false;

		PoolManager.Pools["Pool"].Despawn(activeMagicHand.transform, PoolManager.Pools["Pool"].transform);
		if(activeMagicHand == leftHand) {
			leftHand = null;
		}else if(activeMagicHand == rightHand) {
			rightHand = null;
		}
		selectedPlayCard = null;
		activeMagicHand = null;
		UpdateDeckDisplay();
		StartCoroutine (CoCheckIfRoomIsComplete ());
	}

	/// <summary>
	/// Replaces the target with a random type letter and a value from 2 to 10. For a target in a
	/// hand or the equip slot, the result is then handled according to cardType.
	/// </summary>
	private IEnumerator CoMorph() {

		activeMagicHand.GetComponent<cardData> ().MoveCardToLayer (GetNextHighestSortLayer());

		//Move Card Up To Target Card
		AudioController.Play("cardHoerniPlay");
		iTween.MoveTo(activeMagicHand, iTween.Hash(
				"x", selectedPlayCard.transform.localPosition.x,
				"y", selectedPlayCard.transform.localPosition.y -100,
				"islocal", true,
				"time", .3f));

		yield return new WaitForSeconds(0.5f);
		//Enable hands if bashed before
		if(selectedPlayCard.GetComponent<cardData>().isBashed) {
			if(selectedPlayCard == leftHand) {
				playerLeftHandButton.GetComponent<BoxCollider>().enabled = true;
			}else if(selectedPlayCard == rightHand) {
				playerRightHandButton.GetComponent<BoxCollider>().enabled = true;
			}
		}

		//Start Particles
		StartCoroutine(ActivateSpecialCard(activeMagicHand));
		AudioController.Play("morph");
		CreateFloaterAtCard(selectedPlayCard, ScriptLocalization.Get("cardtype." + activeMagicHand.GetComponent<cardData>().cardType));


		// Each of the 5 letters pairs with each of the 9 values, giving 45 equally likely results
		// such as "C/7".
		string[] values = {"2", "3", "4", "5", "6", "7", "8", "9", "10"};
		string[] type = {"S", "C", "D", "H", "M"};

		string newType = type[UnityEngine.Random.Range(0, type.Length)] + "/" + values[UnityEngine.Random.Range(0, values.Length)];
		selectedPlayCard.GetComponent<cardData>().cardType = newType;
		selectedPlayCard.GetComponent<cardData>().SetupCard (String.Empty);
		selectedPlayCard.GetComponent<cardData>().Hit();

		yield return new WaitForSeconds(0.5f);

		activeMagicHand.GetComponent<BoxCollider>().enabled = false;

		PoolManager.Pools["Pool"].Despawn(activeMagicHand.transform, PoolManager.Pools["Pool"].transform);

		// The checks below compare cardType with bare letters such as "M", so each one matches
		// only if cardType holds just that letter once SetupCard has run.
		if(selectedPlayCard == leftHand || selectedPlayCard == rightHand) {
			// "M" or "S" brings a hand card back to z -1 and takes it off playedCardsToRemove.
			if(selectedPlayCard.GetComponent<cardData>().cardType == "M" || selectedPlayCard.GetComponent<cardData>().cardType == "S") {
				selectedPlayCard.transform.localPosition = new Vector3(selectedPlayCard.transform.localPosition.x, selectedPlayCard.transform.localPosition.y, -1.0F);
				if(playedCardsToRemove.Contains(selectedPlayCard)) {
					playedCardsToRemove.Remove(selectedPlayCard);
				}
			}

			// "C" only takes the card off the list; its z position is left as it is.
			if(selectedPlayCard.GetComponent<cardData>().cardType == "C") {
				if(playedCardsToRemove.Contains(selectedPlayCard)) {
					playedCardsToRemove.Remove(selectedPlayCard);
				}
			}

			// "H" with a positive amount heals like CoPotionMorph, capped at maxHealth, and then
			// the card is zeroed and listed; "H" with zero amount changes nothing here.
			if(selectedPlayCard.GetComponent<cardData>().amount > 0 && selectedPlayCard.GetComponent<cardData>().cardType == "H") {
				CreateFloaterAtCard(playerCard,"+" + selectedPlayCard.GetComponent<cardData>().amount);
				StartCoroutine(CreatePotionParticleAt(selectedPlayCard));
				AudioController.Play("equipPotion");
				selectedPlayCard.GetComponent<cardData>().DeactivateCard();
				selectedPlayCard.transform.localPosition = new Vector3(selectedPlayCard.transform.localPosition.x, selectedPlayCard.transform.localPosition.y, 12f);
				playerCard.GetComponent<playerCardController>().CheckPlayerHp(health, health + selectedPlayCard.GetComponent<cardData>().amount);
				if(health + selectedPlayCard.GetComponent<cardData>().amount >= maxHealth) {
					health = maxHealth;
				}else {
					health += selectedPlayCard.GetComponent<cardData>().amount;
				}

				selectedPlayCard.GetComponent<cardData>().amount = 0;
				selectedPlayCard.GetComponent<cardData>().DisplayValues();
				if(!playedCardsToRemove.Contains(selectedPlayCard)) {
					playedCardsToRemove.Add(selectedPlayCard);
				}
				UpdateMainDisplay();
			}

			// "D" pays out its amount like CoMidas, using the hand slot's name for the moving
			// floater.
			if(selectedPlayCard.GetComponent<cardData>().cardType == "D") {
				selectedPlayCard.GetComponent<cardData>().DeactivateCard();
				selectedPlayCard.transform.localPosition = new Vector3(selectedPlayCard.transform.localPosition.x,selectedPlayCard.transform.localPosition.y, 12f);
				CreateFloaterAtCard(selectedPlayCard, "+<sprite=\"CardCrawlIcons\" index=1 tint=1>" + selectedPlayCard.GetComponent<cardData>().amount);
				if(selectedPlayCard == leftHand) {
					StartCoroutine(CreateMovingCoinFloater(selectedPlayCard.GetComponent<cardData>().amount, "leftHand"));
				}else if(selectedPlayCard == rightHand) {
					StartCoroutine(CreateMovingCoinFloater(selectedPlayCard.GetComponent<cardData>().amount, "rightHand"));
				}

				AudioController.Play("equipCoin");
				StartCoroutine(CreateCoinParticleAt(selectedPlayCard));
				selectedPlayCard.GetComponent<cardData>().amount = 0;
				selectedPlayCard.GetComponent<cardData>().DisplayValues();

				if(!playedCardsToRemove.Contains(selectedPlayCard)) {
					playedCardsToRemove.Add(selectedPlayCard);
				}
			}
		}
		// For the equip slot, "D" pays out the same way; any other type is put back at z -1, and
		// its list membership is left unchanged.
		if(selectedPlayCard == equip) {
			if(selectedPlayCard.GetComponent<cardData>().cardType == "D") {
				selectedPlayCard.GetComponent<cardData>().DeactivateCard();
				selectedPlayCard.transform.localPosition = new Vector3(selectedPlayCard.transform.localPosition.x,selectedPlayCard.transform.localPosition.y, 12f);
				CreateFloaterAtCard(selectedPlayCard, "+<sprite=\"CardCrawlIcons\" index=1 tint=1>" + selectedPlayCard.GetComponent<cardData>().amount);
				AudioController.Play("equipCoin");
				StartCoroutine(CreateCoinParticleAt(selectedPlayCard));
				StartCoroutine(CreateMovingCoinFloater(selectedPlayCard.GetComponent<cardData>().amount, "equip"));

				selectedPlayCard.GetComponent<cardData>().amount = 0;
				selectedPlayCard.GetComponent<cardData>().DisplayValues();
				if(!playedCardsToRemove.Contains(selectedPlayCard)) {
					playedCardsToRemove.Add(selectedPlayCard);
				}
			}else {

				selectedPlayCard.transform.localPosition = new Vector3(selectedPlayCard.transform.localPosition.x, selectedPlayCard.transform.localPosition.y, -1.0F);
			}
		}
		// The cleanup matches the other coroutines: the played card's slot is freed, both
		// references are nulled, and the deck refresh and room check follow.
		if(activeMagicHand == leftHand) {
			leftHand = null;
		}else if(activeMagicHand == rightHand) {
			rightHand = null;
		}
		selectedPlayCard = null;
		activeMagicHand = null;
		UpdateDeckDisplay();
		StartCoroutine (CoCheckIfRoomIsComplete ());
	}


	#endregion


}
