/*
 * Keeps its object alive across scene loads by calling DontDestroyOnLoad in Awake.
 */
using UnityEngine;

public class dontDestroyOnLoad : MonoBehaviour {
	
	void Awake () {
		DontDestroyOnLoad(gameObject);
	}
}
