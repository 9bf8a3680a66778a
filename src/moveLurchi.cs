/*
 * On Awake, places the object at local y -1043, keeping x and z. With the startTrader pref set it
 * tweens there over 1.5 seconds after a 0.2 second delay; otherwise it snaps there at once.
 */
using UnityEngine;
using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;

public class moveLurchi : MonoBehaviour {
	

    // Use this for initialization
    void Awake () {
        StartCoroutine(CoMove());
	}

    IEnumerator CoMove()
    {
        if (ObscuredPrefs.GetBool("startTrader"))
        {
            yield return new WaitForSeconds(0.2f);

            iTween.MoveTo(this.gameObject, iTween.Hash(
            "y", -1043,
            "islocal", true,
            "easetype", iTween.EaseType.easeInOutSine,
            "time", 1.5f));
        }
        else
        {
            this.transform.localPosition = new Vector3(this.transform.localPosition.x, -1043, this.transform.localPosition.z);
        }
    }

}
