/*
 * From Start, bobs the object forever, down 30 units and then up 30, with sine easing.
 */
using UnityEngine;
using System.Collections;

public class moveTrophyHead : MonoBehaviour {
	void Start () {
        StartCoroutine(CoMove());
	}
	
	 IEnumerator CoMove()
    {
        while (true)
        {
            // A new duration in 2.8..3.8 seconds is drawn each cycle and used for both legs, so
            // several copies of this object drift out of step.
            float time = Random.Range(2.8f, 3.8f);
            iTween.MoveTo(this.gameObject, iTween.Hash(
                "y", this.gameObject.transform.localPosition.y - 30,
                "islocal", true,
                "easeType", iTween.EaseType.easeInOutSine,
                "time", time));

            yield return new WaitForSeconds(time);


            iTween.MoveTo(this.gameObject, iTween.Hash(
                "y", this.gameObject.transform.localPosition.y + 30,
                "islocal", true,
                "easeType", iTween.EaseType.easeInOutSine,
                "time", time));


            yield return new WaitForSeconds(time);
        }
    }
}
