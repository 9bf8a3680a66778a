using UnityEngine;
using System.Collections;
using pumpkin.display;

// the dealer behind the table (gameController.keeper): plays its animations and shows the deck it holds
public class keeperController : MonoBehaviour {

	MovieClip keeper;
	public bool resetSchaum;
	gameController GC;

	void Awake () {
		keeper = gameObject.GetComponent<MovieClipBehaviour>().movieClip;
		GC = GameObject.Find("GameController").GetComponent<gameController>();
	}

	public void PlayAnimation(string anim) {
		keeper.gotoAndStop(anim);
		MovieClip clip = keeper.getChildByName<MovieClip>(anim);
		clip.gotoAndPlay(1);

		// the alchemist shuffles his floating cards
		if (GC.activeDealer == 1 && (anim == "shuffleStart" || anim == "shuffle")) {
			floatingCardController floatingCards = GameObject.Find("floatingCards").GetComponent<floatingCardController>();
			floatingCards.RemoveCards();
			floatingCards.CreateCardsDelayed();
		}
	}

	// the cards left in the deck
	public void UpdateCardStack() {
		if (GC.activeDealer == 1) {
			GameObject.Find("floatingCards").GetComponent<floatingCardController>().UpdateCards(GC.deck.Count);
		}
	}

	public void RaiseUndead() {
		PlayAnimation("raiseUndead");
	}
}
