/*
 * Rocks this object's local z rotation back and forth between 1.5 and -1.5 degrees forever, on a
 * sine ease.
 */
using UnityEngine;
using System.Collections;

public class earsmove : MonoBehaviour {

	// Use this for initialization
	void Start () {
		StartCoroutine(CoMove());
	}

	private IEnumerator CoMove(){
		while(true){
			float time = 2f;
			iTween.RotateTo(gameObject, iTween.Hash("z", 1.5f, "islocal", true, "easeType", iTween.EaseType.easeInOutSine, "time", time));
			// Each wait matches the tween time, so one swing finishes before the next one starts.
			yield return new WaitForSeconds(time);
			iTween.RotateTo(gameObject, iTween.Hash("z", -1.5f, "islocal", true, "easeType", iTween.EaseType.easeInOutSine, "time", time));
			yield return new WaitForSeconds(time);
		}
	}
}
