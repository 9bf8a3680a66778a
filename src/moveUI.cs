/*
 * On Awake, and only when height/width is at most 1.5, snaps the object to local (0, -1940, 0).
 */
using UnityEngine;

public class moveUI : MonoBehaviour {

    // Use this for initialization
    void Awake () {

        float ratio = (float)Screen.height / (float)Screen.width;
        if (ratio <= 1.5f)
        {
            this.transform.localPosition = new Vector3(0, -1940, 0);
        }
	}
	
}
