/*
 * Plays the dealer's MovieClip animations: PlayAnimation jumps to the frame labelled anim and
 * restarts the child clip of that name. For dealer 1, shuffle animations rebuild the floating card
 * stack, and UpdateCardStack sizes that stack to the deck count.
 */
using UnityEngine;
using System.Collections;
using pumpkin.display;

public class keeperController : MonoBehaviour {

	MovieClip keeper;
	public bool resetSchaum;
	gameController GC;
	bool shuffling;

	void Awake () {
		keeper = gameObject.GetComponent<MovieClipBehaviour>().movieClip;
		GC = GameObject.Find("GameController").GetComponent<gameController>();
	}

	public void PlayAnimation(string anim) {
		keeper.gotoAndStop(anim);
		MovieClip clip = keeper.getChildByName<MovieClip>(anim);
		clip.gotoAndPlay(1);

		if (GC.activeDealer == 1 && (anim == "shuffleStart" || anim == "shuffle")) {
			StartCoroutine(CoShuffleCards());
		}
	}

	// the deck's cards wait for the shuffle
	IEnumerator CoShuffleCards() {
		floatingCardController floatingCards = GameObject.Find("floatingCards").GetComponent<floatingCardController>();
		// While this is true, UpdateCardStack skips its updates, and the call after the wait
		// catches up on the deck count.
		shuffling = true;
		floatingCards.RemoveCards();
		yield return floatingCards.StartCoroutine("CoCreateCardsDelayed");
		shuffling = false;
		UpdateCardStack();
	}

	public void UpdateCardStack() {
		if (GC.activeDealer == 1 && !shuffling) {
			GameObject.Find("floatingCards").GetComponent<floatingCardController>().UpdateCards(GC.deck.Count);
		}
	}

	public void RaiseUndead() {
		PlayAnimation("raiseUndead");
	}
}
