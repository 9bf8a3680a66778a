/*
 * Restarts this object's particle system from a cleared state at random intervals of four to ten
 * seconds, looping forever.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using CodeStage.AntiCheat.ObscuredTypes;


public class playSparkle : MonoBehaviour {

	void Start () {
		StartCoroutine(CoPlay());
	}

	IEnumerator CoPlay(){

		for (;;){
			yield return new WaitForSeconds(Random.Range(4f, 10f));
			gameObject.GetComponent<ParticleSystem>().Clear();
			gameObject.GetComponent<ParticleSystem>().Play();
		}
	}

}
