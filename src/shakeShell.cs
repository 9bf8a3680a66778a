/*
 * Every 10 to 20 seconds, shakes the object's position on x and y by shakeAmount for time seconds,
 * looping as long as the coroutine runs.
 */
using UnityEngine;
using System.Collections;

public class shakeShell : MonoBehaviour {

    public float shakeAmount;
    public float time;
        
	void Start () {
        StartCoroutine(CoShakeShell());
	}
	
	IEnumerator CoShakeShell () {
        while(true) {
            
            yield return new WaitForSeconds(Random.Range(10f, 20f));
            iTween.ShakePosition(gameObject, iTween.Hash("x", shakeAmount, "y", shakeAmount,  "easetype", iTween.EaseType.easeOutCirc, "time", time));
        }
	}

}
