// Stands in for the SoundManager component on the "SoundManager" object (a sound plug-in the repo does not hold),
// written for this project: it holds only the masterVolume, which SoundManagerController sets to 0 or 1.
using UnityEngine;

public class SoundManager : MonoBehaviour
{
    public float masterVolume = 1;
}
