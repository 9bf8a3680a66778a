/*
 * Rocks the object forever: a rotation punch of plus or minus 20 degrees around z, a snap back to
 * -25 degrees, then a random pause.
 */
using UnityEngine;
using System.Collections;

public class shakeKey : MonoBehaviour {

	// Use this for initialization
	void Start () {
        StartCoroutine(CoShake());
	}
	
	IEnumerator CoShake() {
        while(true) {
          float dir = 20f;
            // Random.Range(1, 101) returns 1 to 100, so values 1 to 49 give -20, a 49 percent
            // chance.
            if(Random.Range(1, 101) < 50) {
                dir = -20f;
            }

            iTween.PunchRotation(gameObject, iTween.Hash("z", dir, "time", 0.5f));
            yield return new WaitForSeconds(0.6f);
            gameObject.transform.localRotation = Quaternion.Euler(new Vector3 (0, 0, -25f));
            // The int overload returns 2, 3 or 4 seconds.
            yield return new WaitForSeconds(Random.Range(2, 5));
        }
    }
}
