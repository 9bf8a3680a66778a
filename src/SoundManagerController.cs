/*
 * Sets the volume of the SoundManager on this object from the stored sound flag, muting at start
 * and setting it to full or zero on ToggleSound.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public class SoundManagerController : MonoBehaviour {

    void Awake(){
        // When sound is on, masterVolume keeps whatever value it already had.
        if(!ObscuredPrefs.GetBool("sound")){
            gameObject.GetComponent<SoundManager>().masterVolume = 0;
        }
    }

    /// <summary>
    /// Reflects the flag as stored at call time, so it must run after the flag is written.
    /// </summary>
    public void ToggleSound(){
        if(ObscuredPrefs.GetBool("sound")){
            gameObject.GetComponent<SoundManager>().masterVolume = 1;
        }else{
            gameObject.GetComponent<SoundManager>().masterVolume = 0;
        }
    }
    
}
