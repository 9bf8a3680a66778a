/*
 * Switches a MovieClip on this object between named states. PlayAnimation jumps to the frame
 * label, finds the matching child clip and restarts it from frame 1. The "eat" case also schedules
 * a return to "idle".
 */
using UnityEngine;
using System.Collections;
using pumpkin.events;
using pumpkin.display;

public class shopBoxAnimationController : MonoBehaviour {


    MovieClip shopBox;
    public bool resetSchaum;

    // Use this for initialization
    void Start () {
        // Cached in Start, so PlayAnimation needs Start to have run before it is called.
        shopBox = gameObject.GetComponent<MovieClipBehaviour>().movieClip;
    }

    public void PlayAnimation(string anim) {

        shopBox.gotoAndStop(anim);
        MovieClip box = null;

        switch(anim) {
            case "idle":
                box = shopBox.getChildByName<MovieClip>("BOX_IDLE");
                break;

            case "eat":
                box = shopBox.getChildByName<MovieClip>("BOX_EAT");
                StartCoroutine(CoEat());
                break;
        }

        box.gotoAndPlay(1);
       
    }

    IEnumerator CoEat() {

        // After a random 0.5 to 2 seconds, switches back to the idle clip.
        yield return new WaitForSeconds(Random.Range(0.5f, 2f));
        PlayAnimation("idle");
    }
}
