/*
 * Shows the result panel after a playtest game and handles its buttons. The caller sets result,
 * finalScore and specialCardsUsed, then calls StartResult. That method fills in the card icons and
 * texts and drops the panel in with CoDisplay. A win with an empty deck saves the draft as
 * complete and offers only Done. A loss, or a win with cards left, goes through SetFailUI, which
 * offers Retry and Edit. Edit and Done both call Done, which stores BuilderBuilderScene as the
 * level to load. Retry slides the panel away and restarts the game through the scene's
 * gameController.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.SceneManagement;
using pumpkin.display;

using I2.Loc;
using CodeStage.AntiCheat.ObscuredTypes;


using pumpkin.text;


public class playtestMenuController : MonoBehaviour {

	public GameObject btnDone;
	public GameObject btnEdit;
	public GameObject btnRetry;
	public GameObject topText;
	public GameObject resultText;
	public GameObject stateText;


	/// <summary>
	/// StartResult reads the first five entries of both arrays, so each needs at least five.
	/// specialCardsUsed holds indexes into specialCardTypes.cardTypes.
	/// </summary>
	public GameObject[] cardIcons;

	public int[] specialCardsUsed;

	public string result;
	public int finalScore;

	GameObject overlay;
	gameController GC;


	public void StartResult(){

		// The panel starts at y 660, and CoDisplay slides it down from there.
		gameObject.transform.localPosition = new Vector3(0, 660, 0);
		GC = GameObject.Find("GameController").GetComponent<gameController>();

		gameObject.name = "playtestMenu";


		for (int i = 0; i < 5; i++) {
			cardIcons[i].GetComponent<tk2dSprite>().SetSprite(specialCardTypes.cardTypes[specialCardsUsed[i]]);
		}

		if (result == "win"){
			if (GC.deck.Count == 0){

				// SET QUEST
				ObscuredPrefs.SetBool("isComplete" + ObscuredPrefs.GetInt("draftID"), true);
				ObscuredPrefs.Save();

				btnDone.SetActive(true);
				btnDone.GetComponent<tk2dUIItem>().sendMessageTarget = gameObject;
				btnDone.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "Done";
				btnDone.transform.Find("text").GetComponent<TMPro.TMP_Text>().text = ScriptLocalization.Get("playtest.done");
				btnEdit.SetActive(false);
				btnRetry.SetActive(false);

				topText.GetComponent<TMPro.TMP_Text>().text = ScriptLocalization.Get("playtest.win");
				stateText.GetComponent<TMPro.TMP_Text>().text = ScriptLocalization.Get("playtest.state.win");

			} else {
				SetFailUI();
			}
		}else{
			SetFailUI();
		}

		resultText.GetComponent<TMPro.TMP_Text>().text = ScriptLocalization.Get("playtest.gold") + " " + finalScore;

		StartCoroutine(CoDisplay());
		
	}

	void SetFailUI() {
		btnRetry.GetComponent<tk2dUIItem>().sendMessageTarget = gameObject;
		btnRetry.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "Retry";

		// Both outcomes that reach here get the Retry and Edit buttons. A win here means cards
		// were left in the deck, so the title still says win but the state text explains the deck.
		if (result == "win"){
			// LEFTOVER CARDS
			topText.GetComponent<TMPro.TMP_Text>().text = ScriptLocalization.Get("playtest.win");
			stateText.GetComponent<TMPro.TMP_Text>().text = ScriptLocalization.Get("playtest.state.deck");
		}else{
			// LOSE
			topText.GetComponent<TMPro.TMP_Text>().text = ScriptLocalization.Get("playtest.lose");
			stateText.GetComponent<TMPro.TMP_Text>().text = ScriptLocalization.Get("playtest.state.lose");
		}

		btnRetry.transform.Find("text").GetComponent<TMPro.TMP_Text>().text = ScriptLocalization.Get("playtest.retry");
		btnEdit.GetComponent<tk2dUIItem>().sendMessageTarget = gameObject;
		// Edit uses the same Done handler, so it also returns to the builder scene.
		btnEdit.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "Done";

		btnEdit.transform.Find("text").GetComponent<TMPro.TMP_Text>().text = ScriptLocalization.Get("playtest.edit");
		btnDone.SetActive(false);

	}


	void EnableLoadOverlay(){
		// The overlay is created only when none exists. It starts as transparent black at sorting
		// order 99 and fades to half opacity over 0.2 seconds.
		if (!overlay){
			overlay = Instantiate(Resources.Load("loadOverlay")) as GameObject;
			overlay.transform.parent = GameObject.Find("tk2dCamera/Anchor (UpperCenter)").transform;
			overlay.transform.localPosition = new Vector3(0, 0, -2);

			tk2dSlicedSprite overlayComp = overlay.GetComponent<tk2dSlicedSprite>();
			overlayComp.SortingOrder = 99;
			overlayComp.color = new Color32(0, 0, 0, 0);

			Holoville.HOTween.HOTween.To(overlayComp, 0.2f, new Holoville.HOTween.TweenParms().Prop("color", new Color(overlayComp.color.b, overlayComp.color.g, overlayComp.color.b, 0.5f)));
		}
	}

	void DisableLoadOverlay(){
		StartCoroutine(CoDisableLoadOverlay());
	}

	/// <summary>
	/// The overlay fades for 0.2 seconds and is destroyed after the same wait. It is not destroyed
	/// before the fade ends.
	/// </summary>
	IEnumerator CoDisableLoadOverlay(){
		if (overlay){
			tk2dSlicedSprite overlayComp = overlay.GetComponent<tk2dSlicedSprite>();
			Holoville.HOTween.HOTween.To(overlayComp, 0.2f, new Holoville.HOTween.TweenParms().Prop("color", new Color(overlayComp.color.b, overlayComp.color.g, overlayComp.color.b, 0f)));

			yield return new WaitForSeconds(0.2f);
			Destroy(overlay);
		}
	}

	public void Done(){
		// Mute
		if (ObscuredPrefs.GetBool("music")){
			GameObject.Find("MusicGame").GetComponent<sharedAudio>().FadeTo(0);
		}
		StartCoroutine(CoLoadSceneGame("BuilderBuilderScene"));
	}

	void Retry(){
		StartCoroutine(CoRetry());
	}

	IEnumerator CoRetry(){

		// Taps stay off while the panel leaves. This way the board cannot be played before
		// RestartGame runs.
		GC.canTap = false;

		// RAISING DEAD
		if (result == "win" && GC.activeDealer == 2){
			GC.keeper.RaiseUndead();
			AudioController.Play("undeadRaise");
		}

		iTween.MoveTo(gameObject, iTween.Hash("y", 600, "islocal", true, "easeType", iTween.EaseType.easeOutQuad, "time", 0.5f));

		// The 0.55-second wait outlasts the 0.5-second slide, so the panel is off screen before
		// the game restarts and the panel is destroyed.
		yield return new WaitForSeconds(0.55f);
		GC.RestartGame();
		Destroy(gameObject);
	}

	IEnumerator CoLoadSceneGame(string scene){
		ObscuredPrefs.SetString("levelToLoad", scene);
		ObscuredPrefs.Save();

		// The coroutine runs on the transition manager rather than on this panel, so it keeps
		// going if the panel is removed.
		SceneTransitionManager.Instance.StartCoroutine(SceneTransitionManager.Instance.CoEndScene());

		yield return null;
	}

	
	IEnumerator CoDisplay(){
		AudioController.Play("menuAppear");

		iTween.MoveTo(gameObject, iTween.Hash("y", -1420, "islocal", true, "easeType", "easeOutBounce", "time", 1.0f));

		yield return new WaitForSeconds(0.4f);

		// Two puffs are placed, one per loop, 0.4 seconds apart. Random.Range with ints excludes
		// the maximum, so the jitter is -200 to 199. For example, the second puff with -50 lands
		// at x 250.
		for (int i=0; i < 2; i++){
			GameObject smokePuff = Instantiate(Resources.Load("smokePuffFx")) as GameObject;
			smokePuff.transform.parent = GameObject.Find("Scaler").transform;

			float randX = -300;
			if (i == 1){
				randX = 300;
			}
			smokePuff.transform.localPosition = new Vector3(randX + Random.Range(-200, 200), -1900, 1);
			smokePuff.transform.localScale = new Vector3(1, 1, 1);
			// The puff's order is 14 above the next free sort layer reported by the game
			// controller, so it draws over the board.
			smokePuff.GetComponent<SortingLayerExposed>().order = GC.GetNextHighestSortLayer() + 14;
			smokePuff.GetComponent<SortingLayerExposed>().UpdateOrder();

			yield return new WaitForSeconds(0.4f);
		}

	}
}
