using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using PathologicalGames;
using Translate = I2.Loc.ScriptLocalization;



public partial class gameController : MonoBehaviour

{

	/// <summary>
	/// Sells the selected card using the active magic card. The selected card may be a board card
	/// or one of the player's hand or equip slots.
	/// </summary>
	IEnumerator CoTrade ()
	
	{	
		List<GameObject> playCardList = playCards.ToList();

		// Skipping is blocked only when the traded card comes from the board. Selling a leftHand,
		// rightHand or equip card leaves canSkip as it was.
		if (playCardList.Contains(selectedPlayCard))
		{
			canSkip = false;
		}


	    activeMagicHand.GetComponent<cardData>().MoveCardToLayer(GetNextHighestSortLayer());
		AudioController.Play("cardHoerniPlay");
		// Moves the magic card to 100 units below the target in local space. The 0.3 s wait
		// matches the tween time, so the effect starts after the card arrives.
		iTween.MoveTo(activeMagicHand, iTween.Hash("x", selectedPlayCard.transform.localPosition.x, "y",  selectedPlayCard.transform.localPosition.y - 100, "islocal", true, "time", 0.3f));
		yield return new WaitForSeconds(0.3f);

		CreateFloaterAtCard(selectedPlayCard, Translate.Get("game.trade"));
		StartCoroutine(Shake(8, 0.3f));
		StartCoroutine(ActivateSpecialCard(activeMagicHand));
		AudioController.Play("trade");


yield return new WaitForSeconds(0.3f);

AudioController.Play("cardHoerniPlay");
			selectedPlayCard.GetComponent<cardData>().MoveCardToLayer(GetNextHighestSortLayer());

			iTween.MoveTo(selectedPlayCard, iTween.Hash("x", discard.transform.position.x, "y", discard.transform.position.y, "easeType", "easeOutQuad", "time", 0.5f));

			yield return new WaitForSeconds(0.6f);

	selectedPlayCard.GetComponent<cardData>().HideCard();

			yield return new WaitForSeconds(0.5f);

			selectedPlayCard.GetComponent<cardData>().FadeOut(true);
			AddCardToRemovedCards(selectedPlayCard);
			PlayCardsRemove(selectedPlayCard);

			AddCardToSoldCards(selectedPlayCard);

			// A sold hand or equip card must also leave playedCardsToRemove, so a later cleanup
			// does not act on a card that has already been despawned.
			if (selectedPlayCard == leftHand || selectedPlayCard == rightHand || selectedPlayCard == equip)
			{
				if (playedCardsToRemove.Contains(selectedPlayCard))
				{
					playedCardsToRemove.Remove(selectedPlayCard);
				}
			}

			// Sale value is twice the card's amount. For example, amount 5 gives 10 coins. With an
			// amount of 0 or less, the coin floater and particles are skipped, but the card is
			// still sold.
			int sellCoins = selectedPlayCard.GetComponent<cardData>().amount * 2;
			
			if (sellCoins > 0)
			{

				CreateFloaterAtCard(selectedPlayCard, "" + sellCoins, true);
				StartCoroutine(CreateMovingCoinFloater(sellCoins, "shop", null));

				StartCoroutine(CreateCoinParticleAt(selectedPlayCard));
			}
			shopbox.PlayAnimation("eat");
			AudioController.Play("shopBox");

			yield return new WaitForSeconds(0.3f);

			// Slot references are cleared before despawning. A pooled object is reused, so a slot
			// still pointing at it would later refer to an unrelated card.
			if (selectedPlayCard == equip)
			{
				equip = null;
			}

			if (selectedPlayCard == leftHand)
			{
				leftHand = null;
			}

			if (selectedPlayCard == rightHand)
			{
				rightHand = null;
			}

			// Checked after the selected card's slots are cleared. A nulled slot can no longer
			// equal the non-null magic card, so only the magic card's own slot is freed here.
			if (activeMagicHand == leftHand)
			{
				leftHand = null;
			}
			else if (activeMagicHand == rightHand)
			{
				rightHand = null;
			}

			PoolManager.Pools["Pool"].Despawn(selectedPlayCard.transform, PoolManager.Pools["Pool"].transform);

			PoolManager.Pools["Pool"].Despawn(activeMagicHand.transform, PoolManager.Pools["Pool"].transform);

			selectedPlayCard = null;
			activeMagicHand = null;

			UpdateDeckDisplay();

			StartCoroutine(CoCheckIfRoomIsComplete());
	}

	/// <summary>
	/// Stacks a revive charge. The counter counts charges, and the status icon is added only on the
	/// first one, so a second revive does not add a duplicate icon.
	/// </summary>
	IEnumerator CoRevive()
	{
		activeMagicHand.GetComponent<cardData>().MoveCardToLayer(GetNextHighestSortLayer());
		AudioController.Play("cardHoerniPlay");
		iTween.MoveTo(activeMagicHand, iTween.Hash("x", playerButton.transform.localPosition.x, "y",  playerButton.transform.localPosition.y - 100, "islocal", true, "time", 0.3f));

		yield return new WaitForSeconds(0.3f);

		CreateFloaterAtCard(activeMagicHand, Translate.Get("cardtype." + activeMagicHand.GetComponent<cardData>().cardType));
		StartCoroutine(Shake(8, 0.3f));
		StartCoroutine(ActivateSpecialCard(activeMagicHand));


		reviveActive++;

		if (reviveActive == 1)
		{
			AddStatusIcon("revive");
		}
		yield return new WaitForSeconds(0.5f);

		PoolManager.Pools["Pool"].Despawn(activeMagicHand.transform, PoolManager.Pools["Pool"].transform);

		yield return new WaitForSeconds(0.3f);

		// Slot comparisons still work after Despawn, because the reference is kept until it is set
		// to null just below.
		if (activeMagicHand == leftHand)
		{
			leftHand = null;
		}
		else if ( activeMagicHand == rightHand)
		{
			rightHand = null;
		}

		selectedPlayCard = null;
		activeMagicHand = null;
		UpdateDeckDisplay();

		StartCoroutine(CoCheckIfRoomIsComplete());
	}

	/// <summary>
	/// Hits 1 to 3 random board cards of type "M" with the magic card's amount.
	/// </summary>
	IEnumerator CoSwipe()
	{
		activeMagicHand.GetComponent<cardData>().MoveCardToLayer(GetNextHighestSortLayer());
		AudioController.Play("cardHoerniPlay");
		iTween.MoveTo(activeMagicHand, iTween.Hash("x", playerButton.transform.localPosition.x, "y",  playerButton.transform.localPosition.y - 100, "islocal", true, "time", 0.3f));

		yield return new WaitForSeconds(0.5f);

		CreateFloaterAtCard(activeMagicHand, Translate.Get("cardtype." + activeMagicHand.GetComponent<cardData>().cardType));

		StartCoroutine(ActivateSpecialCard(activeMagicHand));
		yield return new WaitForSeconds(0.5f);

		List<GameObject> playCardsAvailabe = new List<GameObject>();
		List<GameObject> cardsToAttackSelected = new List<GameObject>();

		foreach (GameObject card in playCards)
		{
			if (card != empty && card.GetComponent<cardData>().cardType == "M")
			{
				playCardsAvailabe.Add(card);
			}
		}

		// The integer overload of Random.Range excludes the upper bound, so cardAmount is 1, 2 or
		// 3.
		int cardAmount = UnityEngine.Random.Range(1,4);

		switch (cardAmount)
		{
			case 1:

			if (playCardsAvailabe.Count > 0)
			{

				cardsToAttackSelected.Add(playCardsAvailabe[UnityEngine.Random.Range(0, playCardsAvailabe.Count)]);
			}
			break;

			case 2:

			for (int i = 0; i < 2; i++)
			{
				if (playCardsAvailabe.Count > 0)
				{
					int randomCard = UnityEngine.Random.Range(0, playCardsAvailabe.Count);
				
					cardsToAttackSelected.Add(playCardsAvailabe[randomCard]);
					// Each pick is removed from the pool, so the same card is never hit twice. If
					// fewer candidates exist than cardAmount, every candidate is hit once and the
					// rest of the loop does nothing.
					playCardsAvailabe.Remove(playCardsAvailabe[randomCard]);
				}
			}
			break;

			case 3:

			for (int i = 0; i < 3; i++)
			{
				if (playCardsAvailabe.Count > 0)
				{
					int randomCard = UnityEngine.Random.Range(0, playCardsAvailabe.Count);
				
					cardsToAttackSelected.Add(playCardsAvailabe[randomCard]);
					playCardsAvailabe.Remove(playCardsAvailabe[randomCard]);
				}
			}
			break;
		}

		foreach(GameObject card in cardsToAttackSelected)
		{
			if (card != empty)
			{
				CreateFloaterAtCard(card, "-" + activeMagicHand.GetComponent<cardData>().amount);
				AudioController.Play("swipe");

				StartCoroutine(Shake(8,0.3f));
				card.GetComponent<cardData>().Hit();

				StartCoroutine(CreateAttackParticleAt(card));

				if (card.GetComponent<cardData>().specialCard == false)
				{
					// A non-special card dies when the swipe amount is at least its amount.
					// Otherwise it keeps the difference: swipe 4 against a card of 6 leaves 2.
					if (activeMagicHand.GetComponent<cardData>().amount >= card.GetComponent<cardData>().amount)
					{

						canSkip = false;

						card.GetComponent<cardData>().amount = 0;
						card.GetComponent<cardData>().DisplayValues();
						// The yields inside the loop make the hits play one after another rather
						// than all at once.
						yield return new WaitForSeconds(0.5f);

						card.GetComponent<cardData>().FadeOut(true);
						AddCardToRemovedCards(card);

						card.GetComponent<BoxCollider>().enabled = false;
						PlayCardsRemove(card);

						yield return new WaitForSeconds(0.5f);

						activeMagicHand.GetComponent<BoxCollider>().enabled = false;

						PoolManager.Pools["Pool"].Despawn(card.transform, PoolManager.Pools["Pool"].transform);

					}
					else
					{
						card.GetComponent<cardData>().amount -= activeMagicHand.GetComponent<cardData>().amount;
						card.GetComponent<cardData>().DisplayValues();

						yield return new WaitForSeconds(0.5f);
					}
				}

				else
				{

					canSkip = false;

					yield return new WaitForSeconds(0.5f);
					card.GetComponent<cardData>().FadeOut(true);
					AddCardToRemovedCards(card);

					card.GetComponent<BoxCollider>().enabled = false;
					PlayCardsRemove(card);

					yield return new WaitForSeconds(0.5f);

					PoolManager.Pools["Pool"].Despawn(card.transform, PoolManager.Pools["Pool"].transform);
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
		else if ( activeMagicHand == rightHand)
		{
			rightHand = null;
		}

		selectedPlayCard = null;
		activeMagicHand = null;
		UpdateDeckDisplay();
		StartCoroutine(CoCheckIfRoomIsComplete());

	}

	/// <summary>
	/// Stacks a reflect charge. The status icon is shown only for the first charge. Tapping is
	/// turned off here for the whole sequence.
	/// </summary>
	IEnumerator CoReflect()
	{
		canTap = false;
		reflectActive++;
		activeMagicHand.GetComponent<cardData>().MoveCardToLayer(GetNextHighestSortLayer());
		AudioController.Play("cardHoerniPlay");
		iTween.MoveTo(activeMagicHand, iTween.Hash("x", playerButton.transform.localPosition.x, "y",  playerButton.transform.localPosition.y - 100, "islocal", true, "time", 0.3f));

		yield return new WaitForSeconds(0.5f);
	
		CreateFloaterAtCard(activeMagicHand, Translate.Get("cardtype." + activeMagicHand.GetComponent<cardData>().cardType));
		StartCoroutine(ActivateSpecialCard(activeMagicHand));

		if (reflectActive == 1)
		{
			AddStatusIcon("reflect");
		}

		yield return new WaitForSeconds(0.5f);

		activeMagicHand.GetComponent<BoxCollider>().enabled = false;

		yield return new WaitForSeconds(0.5f);

		PoolManager.Pools["Pool"].Despawn(activeMagicHand.transform, PoolManager.Pools["Pool"].transform);

		if (activeMagicHand == leftHand)
		{
			leftHand = null;
		}
		else if ( activeMagicHand == rightHand)
		{
			rightHand = null;
		}

		selectedPlayCard = null;
		activeMagicHand = null;
		UpdateDeckDisplay();
		StartCoroutine(CoCheckIfRoomIsComplete());
	}

	/// <summary>
	/// Frenzy needs a weapon in hand. That is a card of type "S", or a type "C" card that has been
	/// bashed.
	/// </summary>
	IEnumerator CoFrenzy()
	{
		activeMagicHand.GetComponent<cardData>().MoveCardToLayer(GetNextHighestSortLayer());

		AudioController.Play("cardHoerniPlay");
		iTween.MoveTo(activeMagicHand, iTween.Hash("x", playerButton.transform.localPosition.x, "y",  playerButton.transform.localPosition.y - 100, "islocal", true, "time", 0.3f));

		yield return new WaitForSeconds(0.5f);

		StartCoroutine(ActivateSpecialCard(activeMagicHand));

		bool weaponEquiped = false;

		if (leftHand)
		{
			if (leftHand.GetComponent<cardData>().cardType == "S" || (leftHand.GetComponent<cardData>().cardType == "C" &&  leftHand.GetComponent<cardData>().isBashed) )
			{

				weaponEquiped = true;
				CreateFloaterAtCard(leftHand, Translate.Get("cardtype." + activeMagicHand.GetComponent<cardData>().cardType));
				AudioController.Play("frenzy");
				
			}
		}

		if (rightHand)
		{
			if (rightHand.GetComponent<cardData>().cardType == "S" || (rightHand.GetComponent<cardData>().cardType == "C" &&  rightHand.GetComponent<cardData>().isBashed) )
			{

				weaponEquiped = true;
				CreateFloaterAtCard(rightHand, Translate.Get("cardtype." + activeMagicHand.GetComponent<cardData>().cardType));

				AudioController.Play("frenzy");
			}
		}

		// frenzyActive goes up once per play, even when both hands hold a weapon. Each qualifying
		// hand still gets its own floater and sound.
		if (weaponEquiped)
		{
			
			frenzyActive++;

			if (frenzyActive == 1)
			{
				AddStatusIcon("frenzy");
			}

			if (rightHand && rightHand.GetComponent<cardData>().cardType == "C" && rightHand.GetComponent<cardData>().isBashed)
			{

			}

			if (leftHand && leftHand.GetComponent<cardData>().cardType == "C" && leftHand.GetComponent<cardData>().isBashed)
			{

			}
		}

		else
		{
			CreateFloaterAtCard(activeMagicHand, Translate.Get("game.noweapon"));
		}

		yield return new WaitForSeconds(0.5f);

		activeMagicHand.GetComponent<BoxCollider>().enabled = false;

		yield return new WaitForSeconds(0.5f);

		PoolManager.Pools["Pool"].Despawn(activeMagicHand.transform, PoolManager.Pools["Pool"].transform);

		if (activeMagicHand == leftHand)
		{
			leftHand = null;
		}
		else if ( activeMagicHand == rightHand)
		{
			rightHand = null;
		}

		selectedPlayCard = null;
		activeMagicHand = null;
		UpdateDeckDisplay();
		StartCoroutine(CoCheckIfRoomIsComplete());
	}

	/// <summary>
	/// Bashing turns every type "C" card in a hand into a weapon for frenzy, through isBashed.
	/// </summary>
	IEnumerator CoBash()
	{
		activeMagicHand.GetComponent<cardData>().MoveCardToLayer(GetNextHighestSortLayer());

		AudioController.Play("cardHoerniPlay");
		iTween.MoveTo(activeMagicHand, iTween.Hash("x", playerButton.transform.localPosition.x, "y",  playerButton.transform.localPosition.y - 100, "islocal", true, "time", 0.3f));

		yield return new WaitForSeconds(0.3f);

		StartCoroutine(ActivateSpecialCard(activeMagicHand));

		bool weaponEquiped = false;

		if (leftHand && leftHand.GetComponent<cardData>().cardType == "C")
		{
			weaponEquiped = true;
			CreateFloaterAtCard(leftHand, Translate.Get("cardtype." + activeMagicHand.GetComponent<cardData>().cardType));
			AudioController.Play("bash");

			// z = -1 and the icon at y 165 mark the card as bashed. Turning off the hand button's
			// collider stops that slot from being tapped as a normal hand card.
			leftHand.transform.localPosition = new Vector3(leftHand.transform.localPosition.x, leftHand.transform.localPosition.y, -1f);
			leftHand.GetComponent<cardData>().isBashed = true;

			tk2dSprite currentIcon = leftHand.GetComponent<cardData>().iconTop.GetComponent<tk2dSprite>();
			currentIcon.SetSprite("statusbash");
			currentIcon.transform.localPosition = new Vector3(currentIcon.transform.localPosition.x, 165, 0);

			playerLeftHandButton.GetComponent<BoxCollider>().enabled = false;
		}

		if (rightHand && rightHand.GetComponent<cardData>().cardType == "C")
		{
			weaponEquiped = true;
			CreateFloaterAtCard(rightHand, Translate.Get("cardtype." + activeMagicHand.GetComponent<cardData>().cardType));
			AudioController.Play("bash");

			rightHand.transform.localPosition = new Vector3(rightHand.transform.localPosition.x, rightHand.transform.localPosition.y, -1f);
			rightHand.GetComponent<cardData>().isBashed = true;

			playerRightHandButton.GetComponent<BoxCollider>().enabled = false;

			tk2dSprite currentIcon = rightHand.GetComponent<cardData>().iconTop.GetComponent<tk2dSprite>();
			currentIcon.SetSprite("statusbash");
			currentIcon.transform.localPosition = new Vector3(currentIcon.transform.localPosition.x, 165, 0);
		}

		if (!weaponEquiped)
		{
			CreateFloaterAtCard(activeMagicHand, Translate.Get("game.noshield"));
		}

		activeMagicHand.GetComponent<BoxCollider>().enabled = false;

		yield return new WaitForSeconds(0.3f);

		PoolManager.Pools["Pool"].Despawn(activeMagicHand.transform, PoolManager.Pools["Pool"].transform);

		if (activeMagicHand == leftHand)
		{
			leftHand = null;
		}
		else if ( activeMagicHand == rightHand)
		{
			rightHand = null;
		}

		selectedPlayCard = null;
		activeMagicHand = null;
		UpdateDeckDisplay();
		StartCoroutine(CoCheckIfRoomIsComplete());
	}

	/// <summary>
	/// Targets any non-empty board card, whatever its type.
	/// </summary>
	IEnumerator CoDeadlyShot()
	{
		canSkip = false;

		activeMagicHand.GetComponent<cardData>().MoveCardToLayer(GetNextHighestSortLayer());
		
		AudioController.Play("cardHoerniPlay");
		iTween.MoveTo(activeMagicHand, iTween.Hash("x", playerButton.transform.localPosition.x, "y",  playerButton.transform.localPosition.y - 100, "islocal", true, "time", 0.3f));


		yield return new WaitForSeconds(0.5f);

		StartCoroutine(ActivateSpecialCard(activeMagicHand));

		CreateFloaterAtCard(activeMagicHand, Translate.Get("game.aiming") + "...");

		yield return new WaitForSeconds(0.3f);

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
			if (targets.Count > 1)
			{
				// The first target is taken out of the list before the second pick, so the two
				// targets are always different cards.
				GameObject target1 = targets[UnityEngine.Random.Range(0, targets.Count)];
				targets.Remove(target1);

				GameObject target2 = targets[UnityEngine.Random.Range(0, targets.Count)];

				var selectedTargets = new List<GameObject> {target1, target2};

				// hitChance is 1 to 100. Values 1 to 49 (a 49 in 100 chance) drop one random
				// target, so only one card is removed. Otherwise both are removed.
				int hitChance = UnityEngine.Random.Range(1,101);

				if (hitChance < 50)
				{
					selectedTargets.RemoveAt(UnityEngine.Random.Range(0, selectedTargets.Count));
				}

				AudioController.Play("deadlyShot");
				yield return new WaitForSeconds(1);

				foreach (GameObject target in selectedTargets)
				{
					CreateFloaterAtCard(target, Translate.Get("game.remove"));
					StartCoroutine(CreateAttackParticleAt(target));

					target.GetComponent<cardData>().Hit();
				}

				StartCoroutine(Shake(8,0.3f));

				yield return new WaitForSeconds(0.3f);

				foreach (GameObject target in selectedTargets)
				{
					
					target.GetComponent<BoxCollider>().enabled = false;
					target.GetComponent<cardData>().FadeOut(true);
					AddCardToRemovedCards(target);
					PlayCardsRemove(target);
				}

				yield return new WaitForSeconds(0.3f);

				foreach (GameObject target in selectedTargets)
				{
					PoolManager.Pools["Pool"].Despawn(target.transform, PoolManager.Pools["Pool"].transform);
				}
			}

			else
			{
				GameObject target = targets[UnityEngine.Random.Range(0, targets.Count)];	

				AudioController.Play("deadlyShot");
				yield return new WaitForSeconds(1);

				CreateFloaterAtCard(target, Translate.Get("game.remove"));
				StartCoroutine(CreateAttackParticleAt(target));

				StartCoroutine(Shake(8, 0.3f));
				target.GetComponent<cardData>().Hit();

				yield return new WaitForSeconds(0.5f);
			
				target.GetComponent<BoxCollider>().enabled = false;
				target.GetComponent<cardData>().FadeOut(true);
				AddCardToRemovedCards(target);
				PlayCardsRemove(target);

				yield return new WaitForSeconds(0.5f);

				PoolManager.Pools["Pool"].Despawn(target.transform, PoolManager.Pools["Pool"].transform);
			}
		}

		else
		{
			// This text is shown as written, not taken from the localization table.
			CreateFloaterAtCard(activeMagicHand, "No Target...");
			yield return new WaitForSeconds(0.5f);
		}

		activeMagicHand.GetComponent<BoxCollider>().enabled = false;

		yield return new WaitForSeconds(0.5f);

		PoolManager.Pools["Pool"].Despawn(activeMagicHand.transform, PoolManager.Pools["Pool"].transform);

		if (activeMagicHand == leftHand)
		{
			leftHand = null;
		}
		else if ( activeMagicHand == rightHand)
		{
			rightHand = null;
		}

		selectedPlayCard = null;
		activeMagicHand = null;
		UpdateDeckDisplay();
		StartCoroutine(CoCheckIfRoomIsComplete());
	
	}

	/// <summary>
	/// Deals damage equal to the player's missing health. It is read once, before any wait, so
	/// health changes during the animation do not affect it. For example, maxHealth 13 and health 5
	/// give 8.
	/// </summary>
	IEnumerator CoSacrifice()
	{
		int sacrificeDamage = maxHealth - health;

		activeMagicHand.GetComponent<cardData>().MoveCardToLayer(GetNextHighestSortLayer());
		
		AudioController.Play("cardHoerniPlay");
		iTween.MoveTo(activeMagicHand, iTween.Hash("x", selectedPlayCard.transform.localPosition.x, "y",  selectedPlayCard.transform.localPosition.y - 100, "islocal", true, "time", 0.3f));


		yield return new WaitForSeconds(0.5f);

		StartCoroutine(ActivateSpecialCard(activeMagicHand));

		// The card dies when the damage reaches its amount. Skipping is blocked only in this case.
		if (sacrificeDamage >=  selectedPlayCard.GetComponent<cardData>().amount)
		{
			canSkip = false;

			CreateFloaterAtCard(selectedPlayCard, "-" + sacrificeDamage);
			AudioController.Play("swordHit");
			StartCoroutine(Shake(8,0.3f));
			selectedPlayCard.GetComponent<cardData>().Hit();

			AudioController.Play("sacrifice");
			StartCoroutine(CreateAttackParticleAt(selectedPlayCard));

			selectedPlayCard.GetComponent<cardData>().amount = 0;
			selectedPlayCard.GetComponent<cardData>().DisplayValues();

			yield return new WaitForSeconds(0.5f);

			selectedPlayCard.GetComponent<BoxCollider>().enabled = false;
			selectedPlayCard.GetComponent<cardData>().FadeOut(true);

			AddCardToRemovedCards(selectedPlayCard);
			PlayCardsRemove(selectedPlayCard);

			yield return new WaitForSeconds(0.3f);

			PoolManager.Pools["Pool"].Despawn(selectedPlayCard.transform, PoolManager.Pools["Pool"].transform);
			selectedPlayCard = null;
		}

		else
		{
			// At full health the damage is 0. The card shows "missed", and subtracting 0 below
			// leaves its amount unchanged.
			if (sacrificeDamage > 0)
			{
				CreateFloaterAtCard(selectedPlayCard, "-" + sacrificeDamage);
				AudioController.Play("swordHit");
			StartCoroutine(Shake(8,0.3f));

				selectedPlayCard.GetComponent<cardData>().Hit();

				AudioController.Play("sacrifice");
				StartCoroutine(CreateAttackParticleAt(selectedPlayCard));
			}

			else
			{
				CreateFloaterAtCard(selectedPlayCard, Translate.Get("game.missed"));
			}

			selectedPlayCard.GetComponent<cardData>().amount -= sacrificeDamage;
			selectedPlayCard.GetComponent<cardData>().DisplayValues();

			yield return new WaitForSeconds(0.5f);
		}

		yield return new WaitForSeconds(0.5f);

		PoolManager.Pools["Pool"].Despawn(activeMagicHand.transform, PoolManager.Pools["Pool"].transform);

		if (activeMagicHand == leftHand)
		{
			leftHand = null;
		}
		else if ( activeMagicHand == rightHand)
		{
			rightHand = null;
		}
		selectedPlayCard = null;
		activeMagicHand = null;
		UpdateDeckDisplay();
		StartCoroutine(CoCheckIfRoomIsComplete());

	}

	/// <summary>
	/// Removes the selected card only when it is already damaged (amount below maxAmount). A card
	/// at 3 of 5 is killed; a card at 5 of 5 is missed and left untouched.
	/// </summary>
	IEnumerator CoKillingBlow()
	{
		canSkip = false;

		activeMagicHand.GetComponent<cardData>().MoveCardToLayer(GetNextHighestSortLayer());
		
		AudioController.Play("cardHoerniPlay");
		iTween.MoveTo(activeMagicHand, iTween.Hash("x", selectedPlayCard.transform.localPosition.x, "y",  selectedPlayCard.transform.localPosition.y - 100, "islocal", true, "time", 0.3f));

		yield return new WaitForSeconds(0.5f);

		StartCoroutine(ActivateSpecialCard(activeMagicHand));

		if (selectedPlayCard.GetComponent<cardData>().amount < selectedPlayCard.GetComponent<cardData>().maxAmount)
		{

			CreateFloaterAtCard(selectedPlayCard, "-" + selectedPlayCard.GetComponent<cardData>().amount);
			AudioController.Play("killingBlow");
			StartCoroutine(Shake(8, 0.3f));
			selectedPlayCard.GetComponent<cardData>().Hit();

			StartCoroutine(CreateAttackParticleAt(selectedPlayCard));

			selectedPlayCard.GetComponent<cardData>().amount = 0;
			selectedPlayCard.GetComponent<cardData>().DisplayValues();

			yield return new WaitForSeconds(0.5f);


			selectedPlayCard.GetComponent<BoxCollider>().enabled = false;
			selectedPlayCard.GetComponent<cardData>().FadeOut(true);


			AddCardToRemovedCards(selectedPlayCard);
			PlayCardsRemove(selectedPlayCard);


			yield return new WaitForSeconds(0.5f);

			PoolManager.Pools["Pool"].Despawn(selectedPlayCard.transform, PoolManager.Pools["Pool"].transform);

			selectedPlayCard = null;
		}

		else
		{
			CreateFloaterAtCard(selectedPlayCard, Translate.Get("game.missed"));
			
		}

		activeMagicHand.GetComponent<BoxCollider>().enabled = false;

		yield return new WaitForSeconds(0.5f);

		PoolManager.Pools["Pool"].Despawn(activeMagicHand.transform, PoolManager.Pools["Pool"].transform);

		if (activeMagicHand == leftHand)
		{
			leftHand = null;
		}
		else if ( activeMagicHand == rightHand)
		{
			rightHand = null;
		}
		// Every card coroutine ends the same way: clear both references, refresh the deck display,
		// then check the room. The room check starts only after the references are cleared.
		selectedPlayCard = null;
		activeMagicHand = null;
		
		UpdateDeckDisplay();
		StartCoroutine(CoCheckIfRoomIsComplete());

	}

}
