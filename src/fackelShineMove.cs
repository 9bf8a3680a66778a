/*
 * Makes the attached sprite flicker endlessly by shrinking it slightly and dimming its alpha, then
 * restoring both, with a random pause between pulses.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween;
 
public class fackelShineMove : MonoBehaviour {
 
	private tk2dSprite fackel;
 
	// Use this for initialization
	void Start () {
        fackel = gameObject.GetComponent<tk2dSprite>();

		StartCoroutine(CoShimmer());
	}
 
	IEnumerator CoShimmer() {
		while (true) {

            float time = 0.2f;

            iTween.ScaleTo(this.gameObject, iTween.Hash("x", 0.99f, "y", 0.99f, "islocal", true, "easeType", iTween.EaseType.linear, "time", time));

            // Keeps the current RGB and tweens only alpha, to 0.9 here and back to 1 below.
            HOTween.To(fackel, time, new TweenParms().Prop("color", new Color(fackel.color.r, fackel.color.g, fackel.color.b, 0.9f)));

            yield return new WaitForSeconds (time);

            HOTween.To(fackel, time, new TweenParms().Prop("color", new Color(fackel.color.r, fackel.color.g, fackel.color.b, 1f)));

            iTween.ScaleTo(this.gameObject, iTween.Hash("x", 1f, "y", 1f, "islocal", true, "easeType", iTween.EaseType.linear, "time", time));

            // This wait is at least as long as the 0.2 s restore tweens, so each pulse finishes
            // before the next shrink starts.
            yield return new WaitForSeconds (Random.Range(0.2f, 0.3f));

		}
 
	}
}
