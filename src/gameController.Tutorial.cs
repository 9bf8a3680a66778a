/*
 * Runs the first-play tutorial and the special-card tooltip. Tooltip and tutorial bubble objects
 * are loaded from Resources, parented under tableObj, drawn above other sprites via
 * GetNextHighestSortLayer, and bounced and faded in over 0.5 s; their removal coroutines fade them
 * out over 0.5 s and then destroy them. NextTutorialStep is keyed on tutorialStep: it swaps the
 * bubble and places highlights, then either sets canAdvancedTutorial so a tap can continue, or
 * sets canTap plus cardAllowedToDrag (or cardsAllowedToDrag) so a drag is expected. OnFingerUp is
 * the tap handler: it runs step-specific actions and restarts NextTutorialStep. EndTutorial stores
 * normal game mode and restarts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using PathologicalGames;
using UnityEngine.SceneManagement;
using CodeStage.AntiCheat.ObscuredTypes;
using I2.Loc;
using Cloud;
using Holoville.HOTween;
using LibUniSWF;

public partial class gameController : MonoBehaviour {

	/// <summary>
	/// Calls Remove on every child's RemoveParticleHighlight, then despawns the highlight into the
	/// "Pool" pool, reparenting it under the pool's transform. The 0.01 s wait comes after the
	/// despawn, so it only delays when the coroutine finishes.
	/// </summary>
	IEnumerator CoRemoveHighlight(GameObject Highlight,GameObject slot)
	{
		foreach (Transform child in Highlight.transform) {
			// Every direct child must carry a RemoveParticleHighlight component, because
			// GetComponent returns null otherwise and the Remove call would throw.
			child.gameObject.GetComponent<RemoveParticleHighlight>().Remove ();
		}
		PoolManager.Pools ["Pool"].Despawn (Highlight.transform, PoolManager.Pools ["Pool"].transform);
		yield return new WaitForSeconds (0.01f);
	}

	/// <summary>
	/// Performs the same child Remove calls and pool despawn as CoRemoveHighlight, but takes only
	/// the highlight object.
	/// </summary>
	IEnumerator CoDestroyHighlight(GameObject Highlight)
	{
		foreach (Transform child in Highlight.transform) {
			child.gameObject.GetComponent<RemoveParticleHighlight>().Remove ();
		}
		PoolManager.Pools ["Pool"].Despawn (Highlight.transform, PoolManager.Pools ["Pool"].transform);
		yield return new WaitForSeconds (0.01f);
	}
		
	/// <summary>
	/// Builds a tooltip for the card in cardHoldOn, so cardHoldOn must be set before this is
	/// called. The text is sized first and the background is fitted to it. The tooltip is placed
	/// above the card and kept inside the row: it is left-aligned at slot0, right-aligned at slot3,
	/// and centred otherwise.
	/// </summary>
	void CreateToolTip()
	{
		// A move tolerance of 1 is used while a tooltip is shown. OnFingerUp and CoRemoveToolTip
		// set it back to 0.15.
		gameObject.GetComponent<DragRecognizer> ().MoveTolerance = 1;
		tooltip = Instantiate (Resources.Load("tooltip")) as GameObject;
		tooltip.transform.parent = tableObj.transform;
		tooltip.transform.localScale = new Vector3 (1, 1, 1);
		tooltip.name = "tooltip";

		TMPro.TMP_Text toolTipText = tooltip.transform.Find ("text").GetComponent<TMPro.TMP_Text> ();
		tk2dSlicedSprite toolTipSprite = tooltip.GetComponent<tk2dSlicedSprite> ();

		tooltip.GetComponent<tk2dSlicedSprite> ().SortingOrder = GetNextHighestSortLayer();
		toolTipText.GetComponent<MeshRenderer> ().sortingOrder = tooltip.GetComponent<tk2dSlicedSprite> ().SortingOrder+1;
		// The localization key is built from the card's type, as "specialcarddescription."
		// followed by cardType.
		toolTipText.text = ScriptLocalization.Get ("specialcarddescription." + cardHoldOn.GetComponent<cardData>().cardType);
		Bounds tooltipBounds = toolTipText.bounds;
		// The background is the text rect plus 110 on each axis, which leaves 55 units of padding
		// on every side.
		toolTipSprite.dimensions = new Vector2 (toolTipText.rectTransform.rect.width+110, toolTipText.rectTransform.rect.height+110);
		float xValue = 0;
		// Puts the tooltip's centre half its height plus 236 above the card. For example, with the
		// card at y 0 and a background height of 300, yValue is 0 + 150 + 216 + 20 = 386.
		float yValue = cardHoldOn.transform.localPosition.y+(toolTipSprite.dimensions.y/2)+216+20;

		// Uses an exact float comparison, so the card must sit exactly at slot0's x. The tooltip's
		// left edge is then placed 143 left of the card. For a card at x -300 with a width of 400,
		// xValue is -443 + 200 = -243.
		if (cardHoldOn.transform.localPosition.x == slot0.transform.localPosition.x) {
			xValue = (cardHoldOn.transform.localPosition.x-143)+(toolTipSprite.dimensions.x/2);
			tooltip.transform.localPosition = new Vector3 (xValue,yValue, 0);
		} else if (cardHoldOn.transform.localPosition.x == slot3.transform.localPosition.x) {
			// This mirrors the slot0 case: the right edge is placed 143 right of a card sitting
			// exactly at slot3's x.
			xValue = (cardHoldOn.transform.localPosition.x+143)-(toolTipSprite.dimensions.x/2);
			tooltip.transform.localPosition = new Vector3 (xValue,yValue, 0);
		} else {
			tooltip.transform.localPosition = new Vector3 (cardHoldOn.transform.localPosition.x,yValue, 0);
		}

		// Both parts start fully transparent so the HOTween fades below can bring them in.
		toolTipSprite.color = new Color (toolTipSprite.color.r, toolTipSprite.color.g, toolTipSprite.color.b, 0);
		toolTipText.color = new Color (toolTipText.color.r, toolTipText.color.g, toolTipText.color.b, 0);
		// Lifts the tooltip by 40 so that iTween can drop it back to its computed y with a bounce.
		// The drop takes 0.5 s, the same as the fade-in.
		tooltip.transform.localPosition = new Vector3(tooltip.transform.localPosition.x, tooltip.transform.localPosition.y+40, tooltip.transform.localPosition.z);
		iTween.MoveTo(tooltip, iTween.Hash("y", tooltip.transform.localPosition.y-40, "islocal", true, "easeType", "easeOutBounce", "time",0.5f));

		HOTween.To(toolTipSprite, 0.5f, new TweenParms().Prop("color", new Color(toolTipSprite.color.r, toolTipSprite.color.g, toolTipSprite.color.b, 1)));
		HOTween.To(toolTipText, 0.5f, new TweenParms().Prop("color", new Color(toolTipText.color.r, toolTipText.color.g, toolTipText.color.b, 1)));

	}

	/// <summary>
	/// Starts the fade-out without blocking the caller; the tooltip field still refers to the
	/// object until the coroutine destroys it.
	/// </summary>
	void RemoveToolTip()
	{
	
		StartCoroutine (CoRemoveToolTip());

	}

	/// <summary>
	/// Restores the normal drag tolerance and fades both parts to alpha 0 over 0.5 s. It then waits
	/// for the fade to finish before destroying the object. After that, Unity's overloaded bool
	/// makes the tooltip field test false in OnFingerUp.
	/// </summary>
	IEnumerator CoRemoveToolTip()
	{
		gameObject.GetComponent<DragRecognizer> ().MoveTolerance = 0.15f;
		tk2dSlicedSprite toolTipSprite = tooltip.GetComponent<tk2dSlicedSprite> ();
		TMPro.TMP_Text tooltipText = tooltip.transform.Find ("text").GetComponent<TMPro.TMP_Text> ();
		HOTween.To(toolTipSprite, 0.5f, new TweenParms().Prop("color", new Color(toolTipSprite.color.r, toolTipSprite.color.g, toolTipSprite.color.b, 0)));
		HOTween.To(tooltipText, 0.5f, new TweenParms().Prop("color", new Color(tooltipText.color.r, tooltipText.color.g, tooltipText.color.b, 0)));
		yield return new WaitForSeconds (0.5f);
		Destroy (tooltip);
	}

	/// <summary>
	/// Creates the tutorial bubble at the position the caller passes in, with the same sort-order,
	/// fade and bounce steps as the tooltip. Unlike the tooltip, the background is not resized to
	/// the text. Each call overwrites the tutorialBubble field.
	/// </summary>
	void CreateTutorialBubble(string text,float xPos,float yPos)
	{

		tutorialBubble = Instantiate (Resources.Load("tutorialBubble")) as GameObject;
		tutorialBubble.transform.parent = tableObj.transform;
		tutorialBubble.transform.localScale = new Vector3 (1, 1, 1);
		tutorialBubble.name = "tutorialBubble";

		TMPro.TMP_Text tutorialBubbleText = tutorialBubble.transform.Find ("text").GetComponent<TMPro.TMP_Text> ();
		tk2dSlicedSprite tutorialBubbleSprite = tutorialBubble.GetComponent<tk2dSlicedSprite> ();

		tutorialBubbleSprite.SortingOrder = GetNextHighestSortLayer();
		tutorialBubbleText.GetComponent<MeshRenderer> ().sortingOrder = tutorialBubbleSprite.SortingOrder+1;
		tutorialBubbleText.text = text;

		tutorialBubble.transform.localPosition = new Vector3 (xPos, yPos, 0); 

		tutorialBubbleSprite.color = new Color (tutorialBubbleSprite.color.r, tutorialBubbleSprite.color.g, tutorialBubbleSprite.color.b, 0);
		tutorialBubbleText.color = new Color (tutorialBubbleText.color.r, tutorialBubbleText.color.g, tutorialBubbleText.color.b, 0);
		tutorialBubble.transform.localPosition = new Vector3(tutorialBubble.transform.localPosition.x, tutorialBubble.transform.localPosition.y+40, tutorialBubble.transform.localPosition.z);
		iTween.MoveTo(tutorialBubble, iTween.Hash("y", tutorialBubble.transform.localPosition.y-40, "islocal", true, "easeType", "easeOutBounce", "time",0.5f));

		HOTween.To(tutorialBubbleSprite, 0.5f, new TweenParms().Prop("color", new Color(tutorialBubbleSprite.color.r, tutorialBubbleSprite.color.g, tutorialBubbleSprite.color.b, 1)));
		HOTween.To(tutorialBubbleText, 0.5f, new TweenParms().Prop("color", new Color(tutorialBubbleText.color.r, tutorialBubbleText.color.g, tutorialBubbleText.color.b, 1)));
	}

	void RemoveTutorialBubble()
	{

		StartCoroutine (CoRemoveTutorialBubble());

	}

	/// <summary>
	/// The components are read from tutorialBubble at the start, but Destroy reads the field again
	/// 0.5 s later. For this reason the steps that remove a bubble wait 0.6 s before creating the
	/// next one; otherwise the new bubble would be the one destroyed.
	/// </summary>
	IEnumerator CoRemoveTutorialBubble()
	{
		tk2dSlicedSprite tutorialBubbleSprite = tutorialBubble.GetComponent<tk2dSlicedSprite> ();
		TMPro.TMP_Text tutorialBubbleText = tutorialBubble.transform.Find ("text").GetComponent<TMPro.TMP_Text> ();
		HOTween.To(tutorialBubbleSprite, 0.5f, new TweenParms().Prop("color", new Color(tutorialBubbleSprite.color.r, tutorialBubbleSprite.color.g, tutorialBubbleSprite.color.b, 0)));
		HOTween.To(tutorialBubbleText, 0.5f, new TweenParms().Prop("color", new Color(tutorialBubbleText.color.r, tutorialBubbleText.color.g, tutorialBubbleText.color.b, 0)));
		yield return new WaitForSeconds (0.5f);
		Destroy (tutorialBubble);
	}

	/// <summary>
	/// Tweens the card to the slot's local position over 0.2 s and waits the same time. It then
	/// calls DisplayEquip with "left" for the left-hand button and "right" for any other slot
	/// except the equip-hand button, which gets no call.
	/// </summary>
	IEnumerator MoveCardToSlot(GameObject card, GameObject slot)
	{
		iTween.MoveTo(card, iTween.Hash("x", slot.transform.localPosition.x, "y", slot.transform.localPosition.y, "easeType", "easeOutQuad", "islocal", true, "time",0.2f));
		yield return new WaitForSeconds (0.2f);
		if (slot != playerEquipHandButton) {
			if (slot == playerLeftHandButton) {
				card.GetComponent<cardData> ().DisplayEquip ("left");
			} else {
				card.GetComponent<cardData> ().DisplayEquip ("right");
			}
		}

	}



	/// <summary>
	/// Blocks taps, then runs the step for the current tutorialStep. Tap steps end by setting
	/// canAdvancedTutorial and usually move tutorialStep forward. Drag steps (9–11, 15, 17–19, 28,
	/// 33, 34) leave tutorialStep unchanged and only enable canTap with the allowed card. A value
	/// with no case, such as 2 or 38, only clears canTap.
	/// </summary>
	IEnumerator NextTutorialStep()
	{
		canTap = false;
		switch (tutorialStep) {
		case 1:
		
			RemoveTutorialBubble ();
			yield return new WaitForSeconds (0.6f);
			// Case 1 moves to step 2. A tap at 2 sets 99, which shows the step99 bubble, and a tap
			// at 99 sets 2 again and deals the cards.
			CreateTutorialBubble (ScriptLocalization.Get("tutorial.step2"), 0,-430);
			tutorialStep = 2;
			yield return new WaitForSeconds (0.6f);
			firstShuffle = false;

			keeper.PlayAnimation ("shuffleStart");
			// Plays "alchiShuffle" only for dealer 1 when energySave is off; every other case
			// plays "hoerniShuffle".
			if (activeDealer == 1 && !ObscuredPrefs.GetBool ("energySave")) {
				AudioController.Play ("alchiShuffle");
			} else {
				AudioController.Play ("hoerniShuffle");
			}
			yield return new WaitForSeconds (1.5f);
			keeper.PlayAnimation ("idle");
			canAdvancedTutorial = true;
			break;
		case 99:
			RemoveTutorialBubble ();
			RemoveAllCardHighlights (true);
			yield return new WaitForSeconds (0.6f);
			CreateTutorialBubble (ScriptLocalization.Get("tutorial.step99"), 0,-430);
			yield return new WaitForSeconds (0.6f);
			CreateHighlightAt (scalerObj, GetNextHighestSortLayer ());
			canAdvancedTutorial = true;
			break;
		case 3:
			RemoveTutorialBubble ();
			RemoveAllCardHighlights (true);
			yield return new WaitForSeconds (0.6f);
			CreateHighlightAt (playerLeftHandButton, GetNextHighestSortLayer ());
			CreateHighlightAt (playerRightHandButton, GetNextHighestSortLayer ());
			CreateTutorialBubble (ScriptLocalization.Get("tutorial.step4"), 0, -212);
			canAdvancedTutorial = true;	
			tutorialStep = 4;
			break;
		case 4:
			RemoveTutorialBubble ();
			RemoveAllCardHighlights (true);
			yield return new WaitForSeconds (0.6f);
			CreateHighlightAt (playerEquipHandButton, GetNextHighestSortLayer ());
			CreateTutorialBubble (ScriptLocalization.Get("tutorial.step5"), 0, -212);
			canAdvancedTutorial = true;	
			tutorialStep = 5;
			break;
		case 5:
			RemoveTutorialBubble ();
			RemoveAllCardHighlights (true);
			yield return new WaitForSeconds (0.6f);
			// The four slot highlights use a fixed sort order of 15 and appear one after another,
			// with gaps of 0.15, 0.10 and 0.05 s.
			CreateHighlightAt (slot0, 15);
			yield return new WaitForSeconds (0.15f);
			CreateHighlightAt (slot1, 15);
			yield return new WaitForSeconds (0.10f);
			CreateHighlightAt (slot2, 15);
			yield return new WaitForSeconds (0.05f);
			CreateHighlightAt (slot3, 15);
			CreateTutorialBubble (ScriptLocalization.Get("tutorial.step6"), 0, 90);
			canAdvancedTutorial = true;	
			tutorialStep = 6;
			break;
		case 6:
			RemoveTutorialBubble ();
			RemoveAllCardHighlights (true);
			yield return new WaitForSeconds (0.6f);
			CreateTutorialBubble (ScriptLocalization.Get("tutorial.step7"), 0, 170);
			canAdvancedTutorial = true;	
			tutorialStep = 7;
			break;
		case 7:
			RemoveTutorialBubble ();
			yield return new WaitForSeconds (0.6f);
			// Dealing runs as its own coroutine, and this step waits 2 s for it before showing the
			// next bubble.
			StartCoroutine (CoDealCards ());
			yield return new WaitForSeconds (2f);
			// canTap is cleared again after the wait, while dealing runs alongside; only a tap
			// through canAdvancedTutorial continues from here.
			canTap = false;
			CreateTutorialBubble (ScriptLocalization.Get("tutorial.step8"), 0,205);
			canAdvancedTutorial = true;	
			tutorialStep = 8;
			break;
		case 8:
			RemoveTutorialBubble ();
			yield return new WaitForSeconds (0.6f);
			CreateTutorialBubble (ScriptLocalization.Get("tutorial.step9"), 0, -212);
			CreateHighlightAt (playerLeftHandButton, GetNextHighestSortLayer ());
			CreateHighlightAt (playerRightHandButton, GetNextHighestSortLayer ());
			canAdvancedTutorial = true;	
			tutorialStep = 9;
			break;
		case 9:
			currentHighlightSlot = playerEquipHandButton;
			RemoveAllCardHighlights ();
			RemoveTutorialBubble ();
			yield return new WaitForSeconds (0.6f);
			CreateTutorialBubble (ScriptLocalization.Get("tutorial.step10"), 0,190);
			// The card's highlight uses the top sort layer plus 5 and the target slot's uses the
			// top minus 1, so the card's glow draws above the slot's.
			CreateHighlightAt (playCards[0], GetNextHighestSortLayer()+5);
			CreateHighlightAt (playerLeftHandButton, GetNextHighestSortLayer()-1);
			// Only this card may be dragged. Because canAdvancedTutorial stays false, a plain tap
			// does not advance this step.
			cardAllowedToDrag = playCards [0];
			canTap = true;
			break;
		case 10:
			RemoveTutorialBubble ();
			yield return new WaitForSeconds (0.6f);
			CreateTutorialBubble (ScriptLocalization.Get("tutorial.step11"), 0,190);
			CreateHighlightAt (playCards[1], GetNextHighestSortLayer()+5);
			CreateHighlightAt (playerRightHandButton, GetNextHighestSortLayer()-1);
			cardAllowedToDrag = playCards [1];
			canTap = true;
			break;
		case 11:
			RemoveTutorialBubble ();
			yield return new WaitForSeconds (0.6f);
			CreateTutorialBubble (ScriptLocalization.Get("tutorial.step12"), 0,190);
			CreateHighlightAt (playCards[3], GetNextHighestSortLayer()+5);
			CreateHighlightAt (playerEquipHandButton, GetNextHighestSortLayer()-1);
			cardAllowedToDrag = playCards [3];
			canTap = true;
			break;
		case 12:
			yield return new WaitForSeconds (0.6f);
			CreateTutorialBubble (ScriptLocalization.Get("tutorial.step13"), 0,215);
			CreateHighlightAt (leftHand, GetNextHighestSortLayer()+5);
			CreateHighlightAt (rightHand, GetNextHighestSortLayer()+5);
			canAdvancedTutorial = true;	
			tutorialStep = 13;
			break;
		case 13:
			RemoveTutorialBubble ();
			currentHighlightSlot = leftHand;
			RemoveAllCardHighlights ();
			yield return new WaitForSeconds (0.6f);
			CreateTutorialBubble (ScriptLocalization.Get("tutorial.step14"), 0,190);
			canAdvancedTutorial = true;	
			tutorialStep = 14;
			break;
		case 14:
			// Step 14 follows a tap that also started CoCheckIfRoomIsComplete in OnFingerUp. The 3
			// s wait gives that time to run before the next bubble appears.
			yield return new WaitForSeconds (3f);
			CreateTutorialBubble (ScriptLocalization.Get("tutorial.step15"), 0,190);
			CreateHighlightAt (playCards[0], GetNextHighestSortLayer()+5);
			CreateHighlightAt (playCards[1], GetNextHighestSortLayer()+5);
			canAdvancedTutorial = true;	
			tutorialStep = 15;
			break;
		case 15:
			RemoveTutorialBubble ();
			currentHighlightSlot = leftHand;
			RemoveAllCardHighlights ();
			yield return new WaitForSeconds (0.6f);
			CreateTutorialBubble (ScriptLocalization.Get("tutorial.step16"), 0,190);
			CreateHighlightAt (leftHand, GetNextHighestSortLayer()+5);
			CreateHighlightAt (playCards[0], GetNextHighestSortLayer()-1);
			cardAllowedToDrag = leftHand;
			canTap = true;
			break;
		case 16:
			yield return new WaitForSeconds (2.5f);
			CreateTutorialBubble (ScriptLocalization.Get("tutorial.step17"), 0,190);
			CreateHighlightAt (playerCard, GetNextHighestSortLayer()+5);
			CreateHighlightAt (rightHand, GetNextHighestSortLayer()+5);
			canAdvancedTutorial = true;	
			tutorialStep = 17;
			break;
		case 17:
			RemoveTutorialBubble ();
			currentHighlightSlot = rightHand;
			RemoveAllCardHighlights ();
			yield return new WaitForSeconds (0.6f);
			CreateTutorialBubble (ScriptLocalization.Get("tutorial.step18"), 0,190);
			CreateHighlightAt (playCards[1], GetNextHighestSortLayer()+5);
			CreateHighlightAt (playerRightHandButton, GetNextHighestSortLayer()-1);
			cardAllowedToDrag = playCards [1];
			canTap = true;
			break;
		case 18:
			yield return new WaitForSeconds (2.5f);
			CreateTutorialBubble (ScriptLocalization.Get("tutorial.step19"), 0,190);
			CreateHighlightAt (equip, GetNextHighestSortLayer()+5);
			CreateHighlightAt (playerRightHandButton, GetNextHighestSortLayer()-1);
			cardAllowedToDrag = equip;
			canTap = true;
			break;
		case 19:
			yield return new WaitForSeconds (2f);
			CreateTutorialBubble (ScriptLocalization.Get("tutorial.step20"), 0,190);
			CreateHighlightAt (playCards[2], GetNextHighestSortLayer()+5);
			CreateHighlightAt (playerLeftHandButton, GetNextHighestSortLayer()-1);
			CreateHighlightAt (playerEquipHandButton, GetNextHighestSortLayer()-1);
			cardAllowedToDrag = playCards [2];
			canTap = true;
			break;
		case 20:
			RemoveTutorialBubble ();
			yield return new WaitForSeconds (0.6f);
			CreateTutorialBubble (ScriptLocalization.Get("tutorial.step21"), 0,-215);
			canAdvancedTutorial = true;	
			tutorialStep = 21;
			break;
		case 21:
			RemoveTutorialBubble ();
			yield return new WaitForSeconds (0.6f);
			CreateTutorialBubble (ScriptLocalization.Get("tutorial.step22"), 0,-215);
			canAdvancedTutorial = true;	
			tutorialStep = 22;
			break;
		case 22:
			yield return new WaitForSeconds (2.5f);
			CreateTutorialBubble (ScriptLocalization.Get("tutorial.step23"), 0,150);
			canAdvancedTutorial = true;	
			tutorialStep = 23;
			break;
		case 23:
			RemoveTutorialBubble ();
			yield return new WaitForSeconds (0.6f);
			CreateTutorialBubble (ScriptLocalization.Get("tutorial.step24"), 0,-710);
			tutorialStep = 24;
			// Reveals the deck UI that stays hidden until this step.
			textDeck.SetActive (true);
			knifeIcon.SetActive (true);
			deckBg.SetActive (true);
			maskAnim.SetActive (true);
			// banderoleOpen makes the banner open only once. The first time, it plays "open",
			// slides maskAnim to (-168, -164) over 0.9 s, waits out the slide and destroys
			// maskAnim, so later passes skip the lookup.
			if (!banderoleOpen) {
				GameObject.Find ("deckAnim").GetComponent<tk2dSpriteAnimator> ().Play ("open");
				banderoleOpen = true;
				iTween.MoveTo(GameObject.Find ("maskAnim"), iTween.Hash("x", -168, "y", -164, "islocal", true, "easeType", "easeInQuad", "time",0.9f));
				yield return new WaitForSeconds (0.9f);
				Destroy (GameObject.Find ("maskAnim"));
			}

			yield return new WaitForSeconds (0.1f);
			UpdateDeckDisplay ();
			canAdvancedTutorial = true;	
			break;
		case 24:
			RemoveTutorialBubble ();
			yield return new WaitForSeconds (0.6f);
			CreateTutorialBubble (ScriptLocalization.Get("tutorial.step25"), 0,-710);
			canAdvancedTutorial = true;	
			tutorialStep = 25;
			break;
		case 25:
			RemoveTutorialBubble ();
			yield return new WaitForSeconds (0.6f);
			CreateTutorialBubble (ScriptLocalization.Get("tutorial.step26"), 0,-710);
			canAdvancedTutorial = true;	
			tutorialStep = 26;
			// deckBg is found by name here, so it must be active; case 23 activated it.
			CreateHighlightAt (GameObject.Find ("deckBg"), GetNextHighestSortLayer());
			break;
		case 26:
			RemoveTutorialBubble ();
			// The 4 s wait follows the CoSkipRoom that OnFingerUp starts when step 26 is tapped.
			yield return new WaitForSeconds (4f);
			CreateTutorialBubble (ScriptLocalization.Get("tutorial.step27"), 0,-710);
			canAdvancedTutorial = true;	
			tutorialStep = 27;
			// Slides shopboxObj to local (460, -855) over 1 s.
			iTween.MoveTo(shopboxObj,iTween.Hash("x",460, "y", -855,"islocal",true,"easeType","easeOutQuad","time",1.0f));
			break;
		case 27:
			RemoveTutorialBubble ();
			yield return new WaitForSeconds (0.6f);
			CreateTutorialBubble (ScriptLocalization.Get("tutorial.step28"), 0,-710);
			canAdvancedTutorial = true;	
			tutorialStep = 28;
			break;
		case 28:
			RemoveTutorialBubble ();
			yield return new WaitForSeconds (0.6f);
			CreateTutorialBubble (ScriptLocalization.Get("tutorial.step29"), 0,-710);
			// The discard pile gets a fixed sort order of 5, while the three cards that may go
			// there use the top layer plus 5 and are added to the cardsAllowedToDrag list.
			CreateHighlightAt (discard, 5);
			CreateHighlightAt (playCards[3], GetNextHighestSortLayer()+5);
			CreateHighlightAt (playCards[1], GetNextHighestSortLayer()+5);
			CreateHighlightAt (playCards[0], GetNextHighestSortLayer()+5);
			cardsAllowedToDrag.Add (playCards [0]);
			cardsAllowedToDrag.Add (playCards [1]);
			cardsAllowedToDrag.Add (playCards [3]);
			canTap = true;
			break;
		case 29:
			RemoveTutorialBubble ();
			yield return new WaitForSeconds (0.6f);
			CreateTutorialBubble (ScriptLocalization.Get("tutorial.step30"), 0,-710);
			canAdvancedTutorial = true;	
			tutorialStep = 30;
			break;
		case 30:
			RemoveTutorialBubble ();
			yield return new WaitForSeconds (0.6f);
			CreateTutorialBubble (ScriptLocalization.Get("tutorial.step31"), 0,-710);
			canAdvancedTutorial = true;	
			tutorialStep = 31;
			break;
		case 31:
			RemoveTutorialBubble ();
			yield return new WaitForSeconds (0.6f);
			CreateTutorialBubble (ScriptLocalization.Get("tutorial.step32"), 0,-710);
			canAdvancedTutorial = true;	
			canTap = false;


			// highlightCreated stops a second highlight from being added to playCards[2] if this
			// case runs again.
			if (!highlightCreated) {
				CreateHighlightAt (playCards [2], GetNextHighestSortLayer () + 5);
				highlightCreated = true;
			}
			// Step 32 is special: OnFingerUp does not start NextTutorialStep for it, so a tap
			// leaves the tutorial waiting at 32.
			tutorialStep = 32;
			break;
		case 33:
			RemoveTutorialBubble ();
			yield return new WaitForSeconds (0.6f);
			CreateTutorialBubble (ScriptLocalization.Get("tutorial.step33"), 158,140);
			CreateHighlightAt (playerLeftHandButton, GetNextHighestSortLayer()-1);
			cardAllowedToDrag = playCards [2];
			canTap = true;
			break;
		case 34:
			yield return new WaitForSeconds (0.6f);
			CreateTutorialBubble (ScriptLocalization.Get("tutorial.step34"), 0,140);
			CreateHighlightAt (playCards [0], GetNextHighestSortLayer ());
			CreateHighlightAt (leftHand, GetNextHighestSortLayer() + 5);
			cardAllowedToDrag = leftHand;
			canTap = true;
			break;
		case 35:
			yield return new WaitForSeconds (3f);
			CreateTutorialBubble (ScriptLocalization.Get("tutorial.step35"), 0,-710);
			canAdvancedTutorial = true;	
			// From 35 onward each case stores the next number, so a tap runs the following case.
			// Steps 36 and 37 lead to 38, and OnFingerUp turns 38 into EndTutorial.
			tutorialStep = 36;
			break;
		case 36:
			RemoveTutorialBubble ();
			yield return new WaitForSeconds (0.6f);
			CreateTutorialBubble (ScriptLocalization.Get("tutorial.step36"), 0,-710);
			canAdvancedTutorial = true;	
			tutorialStep = 37;
			break;
		case 37:
			RemoveTutorialBubble ();
			yield return new WaitForSeconds (0.6f);
			CreateTutorialBubble (ScriptLocalization.Get("tutorial.step37"), 0,-710);
			canAdvancedTutorial = true;	
			tutorialStep = 38;
			break;
		}
	}



	/// <summary>
	/// Runs on every finger release. It resets the tooltip's drag tolerance, handles the deck skip
	/// outside tutorial mode, fades out any open tooltip and, when canAdvancedTutorial is set,
	/// advances the tutorial.
	/// </summary>
	void OnFingerUp(FingerUpEvent e)
	{
		if (gameObject.GetComponent<DragRecognizer> ().MoveTolerance == 1) {
			gameObject.GetComponent<DragRecognizer> ().MoveTolerance = 0.15f;
		}
		if (canTap) {
			var source = e.Selection;

			// Skipping needs canTap and canSkip, a tap on deckButton, and a gameMode other than
			// "tutorial". canSkip is cleared first so a second tap cannot start another
			// CoSkipRoom.
			if (canSkip && source == deckButton && ObscuredPrefs.GetString ("gameMode") != "tutorial") {
				canSkip = false;
				AudioController.Play ("button");
				UpdateDeckDisplay ();

				StartCoroutine (CoSkipRoom ());

			}

		}

		// Unity's overloaded bool is false once the tooltip is destroyed. During the 0.5 s fade it
		// is still true.
		if (tooltip) {
			RemoveToolTip ();
		}

		if (canAdvancedTutorial) {
			// Only these steps need extra work before the next step runs. Steps 99 and 2 swap
			// values, so NextTutorialStep then runs the other one of the two.
			switch (tutorialStep) {
			case 99:
				RemoveTutorialBubble ();
				RemoveAllCardHighlights (true);
				tutorialStep = 2;
				StartCoroutine (CoDealCards ());
				break;
			case 2:
				RemoveTutorialBubble ();
				RemoveAllCardHighlights (true);
				tutorialStep = 99;
				break;
			case 14:
				RemoveTutorialBubble ();
				canGoToNextRoom = true;
				StartCoroutine (CoCheckIfRoomIsComplete ());
				break;
			case 22:
				RemoveTutorialBubble ();
				canGoToNextRoom = true;
				StartCoroutine (CoCheckIfRoomIsComplete ());
				break;
			case 26:
				RemoveTutorialBubble ();
				RemoveAllCardHighlights (true);
				StartCoroutine (CoSkipRoom ());
				break;
			case 38:
				RemoveTutorialBubble ();
				StartCoroutine (EndTutorial ());
				break;
			}
			// Every step except 32 clears canAdvancedTutorial and runs NextTutorialStep with the
			// value that may have just been changed above. At 32 the flag stays set, so each later
			// tap only repeats the tooltip and skip checks.
			if (tutorialStep != 32) {
				canAdvancedTutorial = false;
				StartCoroutine (NextTutorialStep ());
			}

		}
	}

	/// <summary>
	/// Stores the normal game mode and saves ObscuredPrefs before RestartGame is called, so the
	/// change is written before the restart runs.
	/// </summary>
	IEnumerator EndTutorial()
	{
		ObscuredPrefs.SetString ("gameMode", "normal");
		ObscuredPrefs.Save ();
		RestartGame ();
		yield return new WaitForSeconds (0.01f);
	}
}
