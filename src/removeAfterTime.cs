/*
 * Destroys its own game object timeToRemove seconds after Awake, using a coroutine started as the
 * object is created.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class removeAfterTime : MonoBehaviour
{
	public float timeToRemove;
	
	void Awake ()
	{
		StartCoroutine(CoRemove());
	}
	
	IEnumerator CoRemove(){
		yield return new WaitForSeconds(timeToRemove);
		
		GameObject.Destroy(this.gameObject);
	}
}
