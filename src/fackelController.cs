/*
 * Hides the scene object named fackelSpark once, when this component starts.
 */
using UnityEngine;
using Holoville;
using Holoville.HOTween;

public class fackelController : MonoBehaviour 
{
    void Start()
    {
		GameObject.Find("fackelSpark").SetActive(false);
    }
}
