/*
 * Shows a custom dungeon's result. StartResult is declared new, so it runs only through a
 * customResultController reference, and it passes finalScore and specialCardsUsed to ShowResult.
 */
using UnityEngine;

public class customResultController : resultController {

	public int finalScore;
	public int[] specialCardsUsed;

	//START RESULT
	public new void StartResult(){

		//prep GFX
		gameObject.transform.localPosition = new Vector3(0,660,0);
		shownY = -1320;
		hiddenY = 600;

		GC = GameObject.Find("GameController").GetComponent<gameController>();

		gameObject.name = "customResultMenu";

		ShowResult(finalScore, specialCardsUsed);
	}
}
