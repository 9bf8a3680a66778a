/*
 * Rocks the object endlessly from Start by easing its local z rotation to +rotation and then to
 * -rotation, each swing taking speed seconds, so one full cycle lasts twice speed.
 */
using UnityEngine;
using System.Collections;

public class moveChain : MonoBehaviour {

	public float speed;
	public float rotation;


	void Start()
    {
		StartCoroutine (CoMove ());
    }


	IEnumerator CoMove()
    {
		while (true)
        {
			iTween.RotateTo(this.gameObject, iTween.Hash(
				"z", rotation,
				"islocal", true,
				"easeType", iTween.EaseType.easeInOutSine,
				"time", speed));

			yield return new WaitForSeconds(speed);

			iTween.RotateTo(this.gameObject, iTween.Hash(
				"z", rotation*-1,
				"islocal", true,
				"easeType", iTween.EaseType.easeInOutSine,
				"time", speed));

			yield return new WaitForSeconds(speed);

        }

    }




}
