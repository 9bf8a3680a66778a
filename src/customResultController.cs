using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using TMPro;

// result of a custom dungeon from the dungeon browser (prefab customResultMenu)
public class customResultController : MonoBehaviour {

	public string result;
	public int finalScore;
	public int[] specialCardsUsed;

	private gameController GC;

	//START RESULT
	public void StartResult(){

		//prep GFX
		gameObject.transform.localPosition = new Vector3(0,660,0);

		GC = GameObject.Find("GameController").GetComponent<gameController>();

		gameObject.name = "customResultMenu";

		//add top text
		transform.Find("topText").GetComponent<TMP_Text>().text = I2.Loc.ScriptLocalization.Get("result.topText");
		transform.Find("resultText").GetComponent<TMP_Text>().text = finalScore + " " + I2.Loc.ScriptLocalization.Get("game.gold");

		//add used card icons
		for(int i = 0; i < 5; i++){
			transform.Find("cardIcon" + i).GetComponent<tk2dSprite>().SetSprite(specialCardTypes.cardTypes[specialCardsUsed[i]]);
		}

		//add end text
		if(result != "win"){
			transform.Find("stateText").GetComponent<TMP_Text>().text = I2.Loc.ScriptLocalization.Get("result.dailyLose") + GC.deck.Count;
		}

		//add buttons
		GameObject button = transform.Find("button").gameObject;
		button.transform.Find("text").GetComponent<TMP_Text>().text = I2.Loc.ScriptLocalization.Get("pause.quit");
		button.GetComponent<tk2dUIItem>().sendMessageTarget = gameObject;
		button.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "QuitGame";
		GameObject buttonRetry = transform.Find("buttonRetry").gameObject;
		buttonRetry.transform.Find("text").GetComponent<TMP_Text>().text = I2.Loc.ScriptLocalization.Get("pause.restart");
		buttonRetry.GetComponent<tk2dUIItem>().sendMessageTarget = gameObject;
		buttonRetry.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "Retry";

		StartCoroutine(CoDisplay());
	}

	public void QuitGame(){
		ObscuredPrefs.SetBool("startAnimation",false);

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

		GC.canTap = false;

		// RAISING DEAD
		if (result == "win" && GC.activeDealer == 2){
			GC.keeper.RaiseUndead();
			AudioController.Play("undeadRaise");
		}

		iTween.MoveTo(gameObject, iTween.Hash("y", 600, "islocal", true, "easeType", iTween.EaseType.easeOutQuad, "time", 0.5f));

		yield return new WaitForSeconds(0.55f);
		GC.RestartGame();
		Destroy(gameObject);
	}

	//load scene
	IEnumerator CoLoadSceneGame(string scene){

		ObscuredPrefs.SetString("levelToLoad",scene);
		ObscuredPrefs.Save();

		SceneTransitionManager.Instance.StartCoroutine(SceneTransitionManager.Instance.CoEndScene());

		yield return null;
	}

	//finish
	IEnumerator CoDisplay(){

		//finish up
		AudioController.Play("menuAppear");
		iTween.MoveTo(gameObject,iTween.Hash("y",-1320,"islocal",true,"easeType","easeOutBounce","time",1f));
		yield return new WaitForSeconds(0.4f);

		//show smokefx
		for(int i = 0; i < 2; i++){
			GameObject smokePuff = Instantiate(Resources.Load("smokePuffFx")) as GameObject;
			smokePuff.transform.parent = GameObject.Find("Scaler").transform;
			float sider = -300;
			if(i == 1){
				sider = 300;
			}
			smokePuff.transform.localPosition = new Vector3(sider + UnityEngine.Random.Range(-200,200),-1900,1);
			smokePuff.transform.localScale = new Vector3(1f,1f,1f);

			//get next sorting layer
			smokePuff.GetComponent<SortingLayerExposed>().order = GC.GetNextHighestSortLayer() + 14;
			smokePuff.GetComponent<SortingLayerExposed>().UpdateOrder();

			yield return new WaitForSeconds(0.4f);
		}
	}
}
