/*
 * Makes a MovieClip dance now and then and return to idle. Start caches the clip and starts the
 * scheduler: the first dance comes at 13.6 s, then a 7 s pause, then a dance every 8 to 14 s
 * forever.
 */
using System.Collections;
using pumpkin.display;
using UnityEngine;

public class gnomAnimationController : MonoBehaviour
{
    private MovieClip gnom;

    private void Start()
    {
        gnom = gameObject.GetComponent<MovieClipBehaviour>().movieClip;
        StartCoroutine(CoCheckIfDance());
    }

    private IEnumerator CoCheckIfDance()
    {
        yield return new WaitForSeconds(13.6f);
        StartCoroutine(CoDance());
        yield return new WaitForSeconds(7f);
        while (true)
        {
            yield return new WaitForSeconds(Random.Range(8, 15));
            StartCoroutine(CoDance());
        }
    }

    private IEnumerator CoDance()
    {
        gnom.gotoAndStop("gnom_dance");
        MovieClip mcScreen = gnom.getChildByName<MovieClip>("gnom_dance");
        mcScreen.gotoAndPlay(1);
        // The dance lasts 1.6 s times 1, 2 or 3, since the int upper bound 4 is excluded.
        yield return new WaitForSeconds(1.6f * Random.Range(1, 4));
        gnom.gotoAndStop("gnom_idle");
        mcScreen = gnom.getChildByName<MovieClip>("gnom_idle");
        mcScreen.gotoAndPlay(1);
    }
}
