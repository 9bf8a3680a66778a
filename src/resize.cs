/*
 * Defines a behaviour whose Awake performs no work.
 */
using UnityEngine;

public class resize : MonoBehaviour
{
	void Awake () {
		
	}
}
