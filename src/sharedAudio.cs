/*
 * Controls the volume of this object's AudioSource, setting it instantly or tweening it with
 * HOTween. The volume starts at 0, so a source is heard only after Play or one of the fades.
 * Objects not named "alchiJoyLoop" are kept across scene loads. FadeIn and FadeInIntro act only
 * while the stored "music" flag is true.
 */
using UnityEngine;
using Holoville.HOTween;
using CodeStage.AntiCheat.ObscuredTypes;


public class sharedAudio : MonoBehaviour {

    public bool mute;

    void Awake () {

        if(gameObject.name != "alchiJoyLoop") {
            DontDestroyOnLoad(gameObject);
        }
        
        gameObject.GetComponent<AudioSource>().volume = 0f;

    }

    public void Play () {
        gameObject.GetComponent<AudioSource>().volume = 1f;
    }

    public void FadeOut() {
        HOTween.To(this.gameObject.GetComponent<AudioSource>(), 2f, "volume", 0f);
    }

    public void FadeTo(float volume) {
        HOTween.To(this.gameObject.GetComponent<AudioSource>(), 2f, "volume", volume);
    }

    /// <summary>
    /// Tweens the volume to 1 over two seconds and clears mute, but only when music is enabled;
    /// otherwise the call does nothing.
    /// </summary>
    public void FadeIn () {
        if(ObscuredPrefs.GetBool("music")) {
            HOTween.To(this.gameObject.GetComponent<AudioSource>(), 2f, "volume", 1f);
            mute = false;
        }   
    }

    //for intro, playing from beginning
    public void FadeInIntro() {
        if(ObscuredPrefs.GetBool("music")) {
            // A 12-second fade, six times the two seconds FadeIn uses.
            HOTween.To(this.gameObject.GetComponent<AudioSource>(), 12f, "volume", 1f);
            mute = false;
        } 
    }
    
}
