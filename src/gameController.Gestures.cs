/*
 * Turns touch gestures on the board into game moves: a long press on a special card shows its
 * tooltip, and a drag picks up a table card or hand card, follows the finger, highlights what lies
 * under it and, on release, starts the coroutine that resolves the drop. The drag state
 * (cardTapedOn, offSet and the saved position) is set when the drag starts and read by later
 * phases. While a drop resolves, canTap stays false to block new gestures; every refused drop sets
 * it back to true and returns the card. In tutorial mode only the listed cards may be dragged.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using PathologicalGames;

public partial class gameController : MonoBehaviour {

        /// <summary>
        /// Gap between the card's position and the finger's world point at pick-up, added back on
        /// each update so the card keeps its grip point instead of jumping to centre under the
        /// finger.
        /// </summary>
        Vector3 offSet;
        /// <summary>
        /// Local position at pick-up, used to send the card back when its drop is refused.
        /// </summary>
        float playCardOrgPosX;
        float playCardOrgPosY;

        // specials played on the player
        static readonly List<string> playerSpecialCards = new List<string> { "vanish", "swipe", "bash", "reflect", "revive", "frenzy", "deadlyShot", "shield", "suicide", "headhunt", "resurrect", "doom", "stab", "heist", "chaos", "faith", "champion", "steal", "bleed" };
        // specials that take a hand's card
        static readonly List<string> handSpecialCards = new List<string> { "buff", "midas", "morph", "poisen", "potionMorph", "trade", "abilityMorph" };

        #region Tap Event

        /// <summary>
        /// A long press on a special card shows its tooltip.
        /// </summary>
        /// <param name="gesture"></param>
        private void OnLongPress(LongPressGesture gesture)
		{
			
				// Tutorial step 32 ends on any finished long press, even one on a card without a
				// tooltip, because the step is set before the card is checked.
				if (ObscuredPrefs.GetString("gameMode") == "tutorial" && canAdvancedTutorial && tutorialStep == 32)
				{
					if (gesture.State == GestureRecognitionState.Ended)
					{
						tutorialStep = 33;
						cardHoldOn = gesture.Selection;

						 if (cardHoldOn && cardHoldOn.GetComponent<cardData>() && cardHoldOn.GetComponent<cardData>().specialCard)
						{
							CreateToolTip();
						}
					}
				}
				else if (canTap&&gesture.State == GestureRecognitionState.Ended&&ObscuredPrefs.GetString("gameMode") != "tutorial")
				{
                    // Outside the tutorial a long press only counts when canTap allows input, so
                    // it cannot open a tooltip while a move is resolving.
                    cardHoldOn = gesture.Selection;

                    if (cardHoldOn && cardHoldOn.GetComponent<cardData>() && cardHoldOn.GetComponent<cardData>().specialCard)
					{
						CreateToolTip();
					}
				}
		}

		/// <summary>
		/// Drag input with three phases: Started picks up a card, Updated moves and highlights, and
		/// Ended resolves the drop.
		/// </summary>
		private void OnDrag(DragGesture gesture)
		{
			if (canTap)
			{
				if (gesture.Phase == ContinuousGesturePhase.Started)
				{
					GameObject card = gesture.Selection;
					// In tutorial mode only the single allowed card or a card still in the allowed
					// list may be picked up; other modes allow any card.
					bool allowed = ObscuredPrefs.GetString("gameMode") != "tutorial" || card == cardAllowedToDrag || cardsAllowedToDrag.Contains(card);

					// Only cards on the table (in playCards) or the left, right or equip hand
					// cards can be picked up.
					if (card && card.tag == "card" && allowed && (System.Array.IndexOf(playCards, card) >= 0 || card == leftHand || card == rightHand || card == equip))
					{
						cardTapedOn = card;
						cardTapedOn.GetComponent<cardData>().MoveCardToLayer(GetNextHighestSortLayer());
						cardTapedOn.GetComponent<cardData>().EnableShadow();
						AudioController.Play("cardPickup1");

						offSet = cardTapedOn.transform.position - GameObject.Find("tk2dCamera").GetComponent<Camera>().ScreenToWorldPoint(gesture.Position);
						playCardOrgPosX = cardTapedOn.transform.localPosition.x;
						playCardOrgPosY = cardTapedOn.transform.localPosition.y;

						// A special or poisoned card held in a hand becomes the active magic hand,
						// which sends its drop down the special-card branch on release.
						if ((card == leftHand || card == rightHand) && (card.GetComponent<cardData>().specialCard || card.GetComponent<cardData>().cardType == "poisened"))
						{
							activeMagicHand = card;
						}
					}
				}
				else if (gesture.Phase == ContinuousGesturePhase.Updated && cardTapedOn)
				{
					Vector3 mousePos = GameObject.Find("tk2dCamera").GetComponent<Camera>().ScreenToWorldPoint(gesture.Position) + offSet;
					// Eases toward the finger rather than snapping: at 60 frames per second the
					// factor is about 17 × 0.0167 ≈ 0.28 of the remaining gap each frame; z is
					// kept so the card stays on its layer.
					cardTapedOn.transform.position = Vector3.Lerp(cardTapedOn.transform.position, new Vector3(mousePos.x, mousePos.y, cardTapedOn.transform.position.z), 17 * Time.deltaTime);

					GameObject slot = gesture.Selection;
					// The highlight is rebuilt only when the object under the finger changes, not
					// every frame.
					if (slot != cardTapedOn && slot != currentHighlightSlot)
					{
						if (currentHighlightSlot)
						{
							DisableHighlight();
						}
						if (slot && (slot.tag == "slot" || slot.tag == "card"))
						{
							DisplayCardHighlightAt(slot);
						}
					}
				}
				else if (gesture.Phase == ContinuousGesturePhase.Ended && cardTapedOn)
				{
					if (currentHighlightSlot)
					{
						DisableHighlight();
					}
					AudioController.Play("cardDrop");
					cardTapedOn.GetComponent<cardData>().DisableShadow();

					GameObject card = cardTapedOn;
					cardData data = card.GetComponent<cardData>();
					// Clearing cardTapedOn stops later phases from acting on this card, and canTap
					// false blocks input until a coroutine or a refusal below sets it back.
					cardTapedOn = null;
					canTap = false;

					GameObject dropTarget = gesture.Selection;
					// a hand's slot stands for its card
					if (activeMagicHand && dropTarget && (dropTarget == playerLeftHandButton || dropTarget == playerRightHandButton || dropTarget == playerEquipHandButton))
					{
						// When a magic card is dropped on a hand's button, the drop counts as
						// landing on the card in that hand.
						dropTarget = dropTarget == playerLeftHandButton ? leftHand : dropTarget == playerRightHandButton ? rightHand : equip;
					}
					bool onPlayer = dropTarget && (dropTarget == playerButton || dropTarget == playerCard);
					bool onTable = dropTarget && dropTarget != card && dropTarget.tag == "card" && System.Array.IndexOf(playCards, dropTarget) >= 0;
					bool onHand = dropTarget && dropTarget != card && (dropTarget == leftHand || dropTarget == rightHand || dropTarget == equip);

					if (activeMagicHand)
					{
						// Because ?: binds looser than ||, types in playerSpecialCards must land
						// on the player; all other specials must land on a table card, or on a
						// hand card only if listed in handSpecialCards.
						if (data.specialCard && (playerSpecialCards.Contains(data.cardType) ? onPlayer : onTable || (onHand && handSpecialCards.Contains(data.cardType))))
						{
							// The special's coroutine receives its target through
							// selectedPlayCard, which is null when the target is the player.
							selectedPlayCard = onPlayer ? null : dropTarget;
							abilityCardUsed = true;
							StartCoroutine(CoSpecialCard(data.cardType));
						}
						else
						{
							DeselectMagicCard();
							canTap = true;
						}
					}
					else if (card == leftHand || card == rightHand)
					{
						// A hand card attacks only a table monster ("M"), and only if it is of
						// type "S" or "tamed", or of type "C" while bashed.
						if (onTable && dropTarget.GetComponent<cardData>().cardType == "M" && (data.cardType == "S" || data.cardType == "tamed" || (data.cardType == "C" && data.isBashed)))
						{
							StartCoroutine(MoveSwordOnMonster(dropTarget, card, dropTarget.transform.localPosition.x, dropTarget.transform.localPosition.y));
						}
						else
						{
							canTap = true;
						}
					}
					else
					{
						// The hand, equip, discard and player coroutines read the dropped card
						// from selectedPlayCard, so it must be set before they start.
						selectedPlayCard = card;
						if (dropTarget && (dropTarget == playerLeftHandButton || dropTarget == leftHand))
						{
							StartCoroutine(CoCheckPlayerHand(dropTarget, "left"));
						}
						else if (dropTarget && (dropTarget == playerRightHandButton || dropTarget == rightHand))
						{
							StartCoroutine(CoCheckPlayerHand(dropTarget, "right"));
						}
						else if (dropTarget && (dropTarget == playerEquipHandButton || dropTarget == equip))
						{
							StartCoroutine(CoCheckEquip());
						}
						else if (dropTarget && (dropTarget == discard || dropTarget == shopboxObj) && data.cardType != "M")
						{
							StartCoroutine(CoCheckDiscard());
						}
						else if (onPlayer && data.cardType == "M")
						{
							StartCoroutine(CoCheckPlayer());
						}
						else
						{
							canTap = true;
						}
					}

					// refused: back to its place
					if (canTap)
					{
						StartCoroutine(MoveCardToOrgPosition(card, playCardOrgPosX, playCardOrgPosY));
					}
					// next tutorial step
					else if (ObscuredPrefs.GetString("gameMode") == "tutorial")
					{
						// An accepted tutorial drop uses up that card's permission; the tutorial
						// only moves on once every allowed card has been played.
						cardAllowedToDrag = null;
						cardsAllowedToDrag.Remove(card);
						if (cardsAllowedToDrag.Count == 0)
						{
							RemoveTutorialBubble();
							RemoveAllCardHighlights(true);
							tutorialStep++;
							StartCoroutine(NextTutorialStep());
						}
					}
				}
			}
		}

		private void OnFingerDown(FingerDownEvent e)
		{
			// Sets the drag recognizer's move tolerance to 0.3 when a finger lands on a special
			// card.
			if (e.Selection && e.Selection.gameObject.tag == "card" && e.Selection.gameObject.GetComponent<cardData>().specialCard)
				this.gameObject.GetComponent<DragRecognizer>().MoveTolerance = 0.3f;           
		}

        #endregion

		/// <summary>
		/// Maps a special card's type to its effect coroutine; any type not in the switch returns
		/// null.
		/// </summary>
		IEnumerator CoSpecialCard(string type)
		{
			switch (type)
			{
			case "sap": return CoSap();
			case "vanish": return CoVanish();
			case "leech": return CoLeech();
			case "sacrifice": return CoSacrifice();
			case "potionMorph": return CoPotionMorph();
			case "killingBlow": return CoKillingBlow();
			case "exchange": return CoExchange();
			case "steal": return CoSteal();
			case "swipe": return CoSwipe();
			case "bash": return CoBash();
			case "reflect": return CoReflect();
			case "betrayal": return CoBetrayal();
			case "revive": return CoRevive();
			case "frenzy": return CoFrenzy();
			case "deadlyShot": return CoDeadlyShot();
			case "trade": return CoTrade();
			case "swap": return CoSwap();
			case "morph": return CoMorph();
			case "buff": return CoBuff();
			case "midas": return CoMidas();
			case "abilityMorph": return CoAbilityMorph();
			case "trap": return CoTrap();
			case "shield": return CoShield();
			case "bleed": return CoBleed();
			case "suicide": return CoSuicide();
			case "bloodpact": return CoBloodPact();
			case "headhunt": return CoHeadhunt();
			case "battlecry": return CoBattlecry();
			case "resurrect": return CoResurrect();
			case "duplicate": return CoDuplicate();
			case "poisen": return CoPoisen();
			case "doom": return CoDoom();
			case "bribe": return CoBribe();
			case "stab": return CoStab();
			case "heist": return CoHeist();
			case "tame": return CoTame();
			case "feast": return CoFeast();
			case "chaos": return CoChaos();
			case "faith": return CoFaith();
			case "champion": return CoChampion();
			default: return null;
			}
		}

		// monster on the player
		IEnumerator CoCheckPlayer()
		{
			canSkip = false;
			UpdateDeckDisplay();
			// Damage is read from the monster before the card fades and is despawned.
			int damage = selectedPlayCard.GetComponent<cardData>().amount;
			selectedPlayCard.GetComponent<cardData>().MoveCardToLayer(GetNextHighestSortLayer());
			iTween.MoveTo(selectedPlayCard, iTween.Hash("x", playerButton.transform.localPosition.x, "y", playerButton.transform.localPosition.y - 100, "islocal", true, "easeType", "easeOutQuad", "time", 0.2f));
			yield return new WaitForSeconds(0.2f);
			selectedPlayCard.GetComponent<cardData>().FadeOut(false);
			AddCardToRemovedCards(selectedPlayCard);
			yield return new WaitForSeconds(0.3f);

			// The HP display gets the old and new health before clamping, so the new value can be
			// negative: health 5 and damage 8 pass (5, -3), then health becomes 0.
			playerCard.GetComponent<playerCardController>().CheckPlayerHp(health, health - damage);
			health -= damage;
			if (health < 0)
			{
				health = 0;
			}
			// The first hit after a reset replaces the turn's damage count and later hits add to
			// it: hits of 3 then 4 give 7.
			if (resetDamageTaken)
			{
				damageTakenThisTurn = damage;
				resetDamageTaken = false;
			}
			else
			{
				damageTakenThisTurn += damage;
			}
			StartCoroutine(Shake(8f, 0.3f));
			CreateFloaterAtCard(playerCard, "-" + damage);
			StartCoroutine(CreateAttackParticleAt(playerButton));
			AudioController.Play(playerCard.GetComponent<playerCardController>().isAndroid ? "androidHit" : "playerHit");
			iTween.PunchScale(playerCard, iTween.Hash("x", -0.4f, "y", -0.4f, "z", -0.4f, "time", 1));
			UpdateMainDisplay();

			// The monster leaves the play list and goes back to the pool before the reference is
			// cleared.
			PlayCardsRemove(selectedPlayCard);
			PoolManager.Pools["Pool"].Despawn(selectedPlayCard.transform);
			selectedPlayCard = null;

			// A revive charge turns a lethal hit into 1 HP and uses one charge; its status icon
			// goes once no charges are left.
			if (health <= 0 && reviveActive > 0)
			{
				CreateFloaterAtCard(playerCard, "Revived");
				health = 1;
				playerCard.GetComponent<playerCardController>().CheckPlayerHp(1, 1);
				reviveActive--;
				if (reviveActive == 0)
				{
					RemoveStatusIcon("revive");
				}
				UpdateMainDisplay();
				yield return new WaitForSeconds(0.3f);
			}
			// Health is checked again after any revive, so the player dies only if no charge saved
			// them; otherwise the room's completion is checked.
			if (health <= 0)
			{
				StartCoroutine(CoPlayerDeath());
			}
			else
			{
				StartCoroutine(CoCheckIfRoomIsComplete());
			}
		}
}
