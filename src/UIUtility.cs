/*
 * Static screen and input helpers for a Unity scene: screen-ratio and reference-height lookups
 * tied to a 1280-wide layout, exact-resolution iPhone detection, bulk toggling of BoxColliders on
 * tagged objects, and a shake coroutine. Every member reads Screen directly, so results follow the
 * current resolution and orientation. The shared canShake flag lets only one CoShake shake at a
 * time, and callers start it through StartCoroutine.
 */
using UnityEngine;
using System.Collections;

using Holoville.HOTween;
using System.Collections.Generic;


public class UIUtility : MonoBehaviour 
{
    // iPhone type
    public enum iPhoneType
    {
        iphone4,
        iphone5,
        iphone678,
        iphone678plus,
        iphonex
    };

    /// <summary>
    /// Cleared while a shake runs and set again when it ends; a CoShake started meanwhile skips its
    /// body and finishes at once.
    /// </summary>
    public static bool canShake = true;

    public static int GetScreenHeight()
    {
            float screenRatio = (float)Screen.height / (float)Screen.width;
            // Rounds height/width to one decimal: 960/640 gives 1.5 and returns 1920, while
            // 1920/1080 is 1.78, rounds to 1.8 and keeps 2272.
            screenRatio = Mathf.Round(screenRatio * 10f) / 10f;
            int screenHeight = 2272;
            if (screenRatio <= 1.5f)
            {
                screenHeight = 1920;
            }
       return screenHeight;
    }


    public static void ToggleButtons(bool active, string tag = "button")
    {
        GameObject[] buttonTags = GameObject.FindGameObjectsWithTag(tag);
        foreach (GameObject button in buttonTags)
        {
            // Each object with the tag is expected to carry a BoxCollider, the only component this
            // touches.
            button.GetComponent<BoxCollider>().enabled = active;
        }
    }

	public static float GetScreenRatio()
	{
		float screenRatio = (float)Screen.height / (float)Screen.width;
		return screenRatio;
    }


	public static float GetScreenOffset()
	{
		// Gap between the real height and 2272 scaled to the current width: at 1080 wide the
		// scaled height is 1917, so a 1920-high screen gives 3.
		float screenOffset = Mathf.Abs(Screen.height - 2272 * (Screen.width / 1280.0f));
		return screenOffset;
	}

    //---------------------------------------------------------------------------------------------
    //---------------------------------------------------------------------------------------------
    //---------------------------------------------------------------------------------------------

    // Get: iPhone type
    public static iPhoneType GetIphoneType()
    {
        // default to iPhone 4
        iPhoneType type = iPhoneType.iphone4;

        // iPhone 4
        if (Screen.height == 960 && Screen.width == 640)
        {
            type = iPhoneType.iphone4;
        }

        // iPhone 5
        if (Screen.height == 1136 && Screen.width == 640)
        {
            type = iPhoneType.iphone5;
        }

        // iPhone 6 / 7 / 8
        if (Screen.height == 1334 && Screen.width == 750)
        {
            type = iPhoneType.iphone678;
        }

        // iPhone 6 / 7 / 8 plus
        if (Screen.height == 2208 && Screen.width == 1242)
        {
            type = iPhoneType.iphone678plus;
        }

        // iPhone X
        if (Screen.height == 2436 && Screen.width == 1125)
        {
            type = iPhoneType.iphonex;
        }

        // Only the exact pixel sizes above match; any other resolution, landscape included, falls
        // back to iphone4.
        return type;
    }

    //---------------------------------------------------------------------------------------------
    //---------------------------------------------------------------------------------------------
    //---------------------------------------------------------------------------------------------


    /// <summary>
    /// Shake effect a gameObject, using a couroutine.
    /// Usage: StartCoroutine(UIUtility.CoShake(0.05f, 1.0f, moveController.instance.camObject));
    /// </summary>
    public static IEnumerator CoShake(float magnitude, float duration, GameObject anker)
	{
		if (canShake) 
		{
			canShake = false;

			float elapsed = 0f;

			Vector3 originalCamPos = anker.transform.localPosition;

			while (elapsed < duration)
			{
				elapsed += Time.deltaTime;          
				float percentComplete = elapsed / duration;         
				// Damper stays 1 for the first 75% of duration, then falls linearly to 0; at 87.5%
				// it is 0.5.
				float damper = 1f - Mathf.Clamp(4f * percentComplete - 3f, 0f, 1f);

				// map value to [-1, 1]
				float x = Random.value * 2.0f - 1.0f;
				float y = Random.value * 2.0f - 1.0f;            
				x *= magnitude * damper;
				y *= magnitude * damper;

				anker.transform.localPosition = new Vector3(originalCamPos.x+x, originalCamPos.y+y, originalCamPos.z);

				yield return null;
			}

			// Puts back the saved local position so the last random offset does not remain.
			anker.transform.localPosition = originalCamPos;
			canShake = true;
		}
	}

}
