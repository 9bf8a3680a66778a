/*
 * Scales its object linearly to twice its size on x and y over one second when it starts.
 */
using UnityEngine;

public class deathSkullScaler : MonoBehaviour {

	void Start () {
		iTween.ScaleTo(gameObject,iTween.Hash("x",2f,"y",2f,"islocal",true,"easeType",iTween.EaseType.linear,"time",1f));
	}
}
