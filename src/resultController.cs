/*
 * Shows the end-of-run panel and records the run. StartResult fetches the gameController from the
 * "GameController" object into GC, which every later method depends on, so it must run first, with
 * result already set. It then fills the panel through ShowResult, which starts the slide-in and
 * points the two buttons at QuitGame and Retry. It also adds win stats to ObscuredPrefs, advances
 * the delve depth, builds a leaderboard score and submits it to Google Play. Retry slides the
 * panel away, restarts through GC and destroys the panel; QuitGame stores the scene to load and
 * ends the current scene.
 */
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using I2.Loc;
using UnityEngine;
using TMPro;

public class resultController : MonoBehaviour {

	public string result;

	protected gameController GC;
	protected float shownY = -190;
	protected float hiddenY = 1030;

	private string leaderboardIDNormal = "LEADERBOARD_ID_NORMAL";
	private string leaderboardIDConstructed = "LEADERBOARD_ID_CONSTRUCTED";
	private string leaderboardIDDelve = "LEADERBOARD_ID_DELVE";

	//START RESULT
	public void StartResult(){

		GC = GameObject.Find("GameController").GetComponent<gameController>();
		string gameMode = ObscuredPrefs.GetString("gameMode");
		int finalScore = GC.gold;

		ShowResult(finalScore, GC.specialCardsList.ToArray());

		//update stats
		if(result == "win"){
			// Gold beyond 54 counts triple: a final score of 60 gives a bonus of (60-54)*2 = 12,
			// so totalGold grows by 72; at 54 or less there is no bonus.
			int goldBonus = 0;
			if(finalScore > 54){
				goldBonus = (finalScore - 54);
				goldBonus = (goldBonus * 2);
			}
			ObscuredPrefs.SetInt("totalGold",(ObscuredPrefs.GetInt("totalGold") + finalScore + goldBonus));
			ObscuredPrefs.SetInt("totalWins",(ObscuredPrefs.GetInt("totalWins") + 1));
			ObscuredPrefs.Save();
		}

		//delve level
		long leaderboardScore = 0;
		if(gameMode == "delve"){
			TMP_Text depthText = transform.Find("depthText").GetComponent<TMP_Text>();
			if(result == "win"){
				// The depth shown and submitted is the one before the increment below, so the
				// first delve win reports the stored value and then advances it by one.
				leaderboardScore = ObscuredPrefs.GetInt("delveScore");
				depthText.text = ScriptLocalization.Get("result.depth") + " " + leaderboardScore + " " + ScriptLocalization.Get("result.complete");
				ObscuredPrefs.SetInt("delveScore", ObscuredPrefs.GetInt("delveScore") + 1);
				ObscuredPrefs.Save();
				GC.UpdateDelveUI();
			} else {
				// On a loss leaderboardScore stays 0, and it is never submitted, because delve
				// submits only on a win.
				depthText.text = ScriptLocalization.Get("result.depth") + " " + ObscuredPrefs.GetInt("tempDelveScore");
			}
		} else {
			//[1 loose / 2 win][gold 000][5 special cards 000]
			string scoreString = (result == "win" ? "2" : "1") + finalScore.ToString("000");
			for(int i = 0; i < 5; i++){
				scoreString += GC.specialCardsList[i].ToString("000");
			}
			leaderboardScore = long.Parse(scoreString);
		}

		//submit highscore
		if (!ObscuredPrefs.GetBool("isAmazon") && !ObscuredPrefs.GetBool("hasLoggedOut") && GooglePlayConnection.State == GPConnectionState.STATE_CONNECTED)
		{
			// Any mode other than delve, constructed or normal submits nothing.
			if(gameMode == "delve"){
				if(result == "win"){
					GooglePlayManager.Instance.SubmitScoreById(leaderboardIDDelve, leaderboardScore);
				}
			} else if(gameMode == "constructed"){
				GooglePlayManager.Instance.SubmitScoreById(leaderboardIDConstructed, leaderboardScore);
			} else if(gameMode == "normal"){
				GooglePlayManager.Instance.SubmitScoreById(leaderboardIDNormal, leaderboardScore);
			}
		}
	}

	//prep GFX
	protected void ShowResult(int finalScore, int[] specialCardsUsed){

		//add top text
		transform.Find("topText").GetComponent<TMP_Text>().text = ScriptLocalization.Get("result.topText");
		transform.Find("resultText").GetComponent<TMP_Text>().text = finalScore + " " + ScriptLocalization.Get("game.gold");

		//add used card icons
		for(int i = 0; i < 5; i++){
			// Each used special card number indexes the card type table, so specialCardsUsed must
			// hold at least five valid indexes.
			transform.Find("cardIcon" + i).GetComponent<tk2dSprite>().SetSprite(specialCardTypes.cardTypes[specialCardsUsed[i]]);
		}

		//add end text
		if(result != "win"){
			// Only a loss fills the state text; the number of cards left in the deck is appended
			// directly after the localized text.
			transform.Find("stateText").GetComponent<TMP_Text>().text = ScriptLocalization.Get("result.dailyLose") + GC.deck.Count;
		}

		//add buttons
		GameObject button = transform.Find("button").gameObject;
		button.transform.Find("text").GetComponent<TMP_Text>().text = ScriptLocalization.Get("pause.quit");
		button.GetComponent<tk2dUIItem>().sendMessageTarget = gameObject;
		// The click is routed by method name to this object, so these strings must match QuitGame
		// and Retry below.
		button.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "QuitGame";
		GameObject buttonRetry = transform.Find("buttonRetry").gameObject;
		buttonRetry.transform.Find("text").GetComponent<TMP_Text>().text = ScriptLocalization.Get("pause.restart");
		buttonRetry.GetComponent<tk2dUIItem>().sendMessageTarget = gameObject;
		buttonRetry.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "Retry";

		StartCoroutine(CoDisplay());
	}

	public void QuitGame(){
		ObscuredPrefs.SetBool("startAnimation",false);

		// The music fades only when the music preference is on; the scene change happens either
		// way.
		if(ObscuredPrefs.GetBool("music")){
			GameObject.Find("TaverneAtmo").GetComponent<sharedAudio>().FadeIn();
			GameObject.Find("MusicGame").GetComponent<sharedAudio>().FadeTo(0.2f);
		}
		StartCoroutine(CoLoadSceneGame("StartScene"));
	}

	void Retry(){
		StartCoroutine(CoRetry());
	}

	IEnumerator CoRetry(){

		// Blocks taps on the board while the panel leaves and the game restarts.
		GC.canTap = false;

		// RAISING DEAD
		if (result == "win" && GC.activeDealer == 2){
			GC.keeper.RaiseUndead();
			AudioController.Play("undeadRaise");
		}

		iTween.MoveTo(gameObject, iTween.Hash("y", hiddenY, "islocal", true, "easeType", iTween.EaseType.easeOutQuad, "time", 0.5f));

		// The wait is slightly longer than the 0.5 second slide, so the panel is out of view
		// before RestartGame runs and this object is destroyed.
		yield return new WaitForSeconds(0.55f);
		GC.RestartGame();
		Destroy(gameObject);
	}

	//load scene
	IEnumerator CoLoadSceneGame(string scene){

		// The target scene is saved before the transition starts, so whatever finishes the
		// transition can read levelToLoad.
		ObscuredPrefs.SetString("levelToLoad",scene);
		ObscuredPrefs.Save();

		// The transition coroutine runs on the manager rather than on this panel.
		SceneTransitionManager.Instance.StartCoroutine(SceneTransitionManager.Instance.CoEndScene());

		yield return null;
	}

	//finish
	IEnumerator CoDisplay(){

		//finish up
		AudioController.Play("menuAppear");
		iTween.MoveTo(gameObject,iTween.Hash("y",shownY,"islocal",true,"easeType","easeOutBounce","time",1f));
		// The smoke starts 0.4 seconds into the one-second bounce.
		yield return new WaitForSeconds(0.4f);

		//show smokefx
		for(int i = 0; i < 2; i++){
			GameObject smokePuff = Instantiate(Resources.Load("smokePuffFx")) as GameObject;
			smokePuff.transform.parent = GameObject.Find("Scaler").transform;
			float sider = -300;
			if(i == 1){
				sider = 300;
			}
			// Random.Range with ints excludes its maximum, so the first puff lands at x from -500
			// to -101 and the second from 100 to 499.
			smokePuff.transform.localPosition = new Vector3(sider + UnityEngine.Random.Range(-200,200),-1900,1);
			smokePuff.transform.localScale = new Vector3(1f,1f,1f);

			//get next sorting layer
			smokePuff.GetComponent<SortingLayerExposed>().order = GC.GetNextHighestSortLayer() + 14;
			smokePuff.GetComponent<SortingLayerExposed>().UpdateOrder();

			yield return new WaitForSeconds(0.4f);
		}
	}
}
