/*
 * On Awake, brings the object to its resting local y and clears the fadeIn overlay. The target
 * comes from screen shape: 280 when height/width is at most 1.5, otherwise 120, or 0 when
 * UIUtility.GetScreenRatio() is at least 2. With the startTrader pref set, both happen as 2 second
 * tweens after 0.2 seconds; without it they are applied at once.
 */
using UnityEngine;
using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;

public class moveTavern : MonoBehaviour {

    public tk2dSlicedSprite fadeIn;

    // Use this for initialization
    void Awake () {
        StartCoroutine(CoMove());
	}

    
    IEnumerator CoMove()
    {

        // Example: a 1536x2048 screen gives 1.33 and the first branch, while 1080x1920 gives 1.78
        // and the second.
        float ratio = (float)Screen.height / (float)Screen.width;
        if (ratio <= 1.5f)
        {
            if (ObscuredPrefs.GetBool("startTrader"))
            {
                yield return new WaitForSeconds(0.2f);

                // HOTween fades only the alpha to 0 and keeps the overlay's current RGB.
                Holoville.HOTween.HOTween.To(fadeIn, 2.0f, new Holoville.HOTween.TweenParms().Prop("color", new Color(fadeIn.color.r, fadeIn.color.g, fadeIn.color.b, 0f)));

                iTween.MoveTo(this.gameObject, iTween.Hash(
                    "y", 280,
                    "islocal", true,
                    "easetype", iTween.EaseType.easeInOutSine,
                    "time", 2.0f));
            }
            else
            {
				// The snap path sets black with zero alpha and also resets x and z to 0.
				fadeIn.color = new Color32 (0, 0, 0, 0);
                this.transform.localPosition = new Vector3(0, 280, 0);
            }
        }
        else
        {
            float tavernStartPos = 120;

            if (UIUtility.GetScreenRatio() >= 2f)
            {
                tavernStartPos = 0;
            }

            if (ObscuredPrefs.GetBool("startTrader"))
            {
                yield return new WaitForSeconds(0.2f);

                Holoville.HOTween.HOTween.To(fadeIn, 2.0f, new Holoville.HOTween.TweenParms().Prop("color", new Color(fadeIn.color.r, fadeIn.color.g, fadeIn.color.b, 0f)));

                iTween.MoveTo(this.gameObject, iTween.Hash(
                    "y", tavernStartPos,
                    "islocal", true,
                    "easetype", iTween.EaseType.easeInOutSine,
                    "time", 2.0f));

            }
            else
            {
				fadeIn.color = new Color32 (0, 0, 0, 0);
                this.transform.localPosition = new Vector3(0, tavernStartPos, 0);
            }
        }
                
    }


}
