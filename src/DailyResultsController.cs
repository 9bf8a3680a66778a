/*
 * Shows a results panel for a past daily run. Create parents the panel under the Scaler object,
 * fills the header, ranking and stats texts, points the close button at Close and starts
 * CoDisplay. CoDisplay disables the BoxCollider of every object tagged button, bounces the panel
 * down into view and spawns two smoke puffs. CoClose slides the panel back up, turns those
 * colliders back on and destroys the panel. The close button only reaches Close after Create has
 * set its message target, so Create must run first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using Holoville.HOTween;
using TMPro;

public class DailyResultsController : MonoBehaviour {

	public TMP_Text headerText;
	public TMP_Text resultText;
	public TMP_Text statsText;
	public tk2dUIItem closeButton;

	public void Create(int players, int won, int lost, List<string> rankList, string date){

		//add to scene
		gameObject.transform.parent = GameObject.Find("Scaler").transform;
		gameObject.transform.localScale = new Vector3(1f,1f,1f);
		// The panel starts above the screen at y 1900. CoDisplay moves it down from here, and
		// CoClose returns it to this height.
		gameObject.transform.localPosition = new Vector3(0,1900,1f);
		
		closeButton.sendMessageTarget = gameObject;
		closeButton.SendMessageOnClickMethodName = "Close";

		//add text to components
		headerText.text = I2.Loc.ScriptLocalization.Get("start.dailyheader") + "\n" + date;

		string ranks = string.Empty;

		// Each entry has the form "rank,score,name", so "1,120,name" becomes "1. $120 name". An
		// entry with fewer than three comma parts throws. After the third entry (i == 2) a "..."
		// line is added, which splits the first three entries from the rest.
		for(int i = 0; i < rankList.Count; i++){
			string[] values = rankList[i].Split(',');
			ranks += values[0] + ". $" + values[1] + " " + values[2] + '\n';
			if(i == 2){
				ranks += "...\n";
			}
		}

		resultText.text = ranks;
		statsText.text = players + " " + I2.Loc.ScriptLocalization.Get("start.players") + "\n" + won + " " + I2.Loc.ScriptLocalization.Get("start.won") + "\n" + lost + " " + I2.Loc.ScriptLocalization.Get("start.lost");

		//animate in
		StartCoroutine(CoDisplay());

	}

	//finish
	IEnumerator CoDisplay(){

		GameObject[] buttons = GameObject.FindGameObjectsWithTag("button");
		
		foreach(GameObject button in buttons){
			button.GetComponent<BoxCollider>().enabled = false;
		}

		AudioController.Play("menuAppear");

		// Screens with a height/width ratio above 1.5 use 2272 as the layout height, and others
		// use 1920. The panel's target y is minus half of that: 1920 gives -960.
		float ratio = (float)Screen.height / (float)Screen.width;
		float maxHeight = 2272;
		if(ratio <= (1.50f)){
			maxHeight = 1920f;
		}
		float yPos = -(maxHeight/2);

		iTween.MoveTo(gameObject,iTween.Hash("x",0,"y",yPos,"isLocal",true,"easeType",iTween.EaseType.easeOutBounce,"time",1f));
		yield return new WaitForSeconds(0.4f);
		
		//show smokefx
		for(int i = 0; i < 2; i++){
			GameObject smokePuff = Instantiate(Resources.Load("smokePuffFx")) as GameObject;
			smokePuff.transform.parent = GameObject.Find("UI").transform;
			float sider = -300;
			if(i == 1){
				sider = 300;
			}
			smokePuff.transform.localPosition = new Vector3(sider + UnityEngine.Random.Range(-200,200),yPos,1);
			smokePuff.transform.localScale = new Vector3(1f,1f,1f);
			
			//get next sorting layer
			smokePuff.GetComponent<SortingLayerExposed>().order = 95;
			smokePuff.GetComponent<SortingLayerExposed>().UpdateOrder();
			
			yield return new WaitForSeconds(0.4f);
		}
	}

	public void Close(){
		StartCoroutine(CoClose());
	}

	IEnumerator CoClose(){
		iTween.MoveTo(gameObject,iTween.Hash("y",1900,"x",0,"isLocal",true,"easeType",iTween.EaseType.easeInBack,"time",0.7f));
		
		yield return new WaitForSeconds(0.75f);

		// The colliders switch back on only after the 0.75 s wait, so the 0.7 s slide-out finishes
		// before any button responds again.
		GameObject[] buttons = GameObject.FindGameObjectsWithTag("button");
		
		foreach(GameObject button in buttons){
			button.GetComponent<BoxCollider>().enabled = true;
		}
	
		Destroy(gameObject);
	}
}
