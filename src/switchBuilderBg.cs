/*
 * On screens under 1280 pixels tall, swaps this tk2dSprite to "bg" at double scale.
 */
using UnityEngine;

public class switchBuilderBg : MonoBehaviour {

	// Use this for initialization
	void Awake () {
		if(Screen.height < 1280){
			tk2dSprite tkSprite = base.gameObject.GetComponent<tk2dSprite>();
			tkSprite.SetSprite("bg");
			tkSprite.scale = new Vector3(2f,2f,0f);
		}
	}

}
