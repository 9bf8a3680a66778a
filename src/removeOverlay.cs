/*
 * Destroys its object half a second after RemoveOverlay is called.
 */
using UnityEngine;
using System.Collections;

public class removeOverlay : MonoBehaviour {
	public void RemoveOverlay ()
	{
		StartCoroutine(CoRemove());
	}
	
	IEnumerator CoRemove () {
		yield return new WaitForSeconds(0.5f);
		
		GameObject.Destroy(this.gameObject);
	}
}
