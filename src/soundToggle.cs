/*
 * Turns this object into a sound on/off button: clicks reach Toggle, which flips the stored sound
 * flag, saves it, and shows off as a faded sprite.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public class soundToggle : MonoBehaviour {

	void Awake(){
		// Sends this UI item's click message to this object, so a click invokes Toggle.
		gameObject.GetComponent<tk2dUIItem> ().sendMessageTarget = gameObject;
		gameObject.GetComponent<tk2dUIItem> ().SendMessageOnClickMethodName = "Toggle";

		if(ObscuredPrefs.GetBool("sound")){
			gameObject.GetComponent<tk2dSprite> ().color = new Color (0, 0, 0, 1);
		}else{
			gameObject.GetComponent<tk2dSprite> ().color = new Color (0, 0, 0, .3f);
		}
	}

	void Toggle(){
		if(ObscuredPrefs.GetBool("sound")){
			ObscuredPrefs.SetBool("sound", false);
			gameObject.GetComponent<tk2dSprite> ().color = new Color (0, 0, 0, .3f);
		}else{
			ObscuredPrefs.SetBool("sound", true);
			gameObject.GetComponent<tk2dSprite> ().color = new Color (0, 0, 0, 1);
		}

		// Saves at once so the changed flag is kept.
		ObscuredPrefs.Save ();
	}
}
