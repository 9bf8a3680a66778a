/*
 * Switches a MovieClip bat between idle and active frames and stores a baseline local y in _orgY.
 */
using UnityEngine;
using pumpkin.display;

public class batController : MonoBehaviour
{
    private MovieClip batAnimation;

    public float _orgY;

    void Start()
    {
        // Zero counts as unset, so a nonzero _orgY set before Start is kept.
        if (_orgY == 0)
        {
            _orgY = gameObject.transform.localPosition.y;
        }                
       
        batAnimation = GetComponent<MovieClipBehaviour>().movieClip;

		if (LoadManager.GetCurrentScene() == "GameScene")
		{
			// In GameScene the nested icon clip is held on its pause frame, both here and in
			// Active.
			MovieClip batIdleMc = batAnimation.getChildByName<MovieClip>("batIdle");
			MovieClip icon = batIdleMc.getChildByName<MovieClip>("icon");
			icon.gotoAndStop("pause");
		}
    }

    public void Active()
    {
        batAnimation.gotoAndStop("active");

        MovieClip batActiveMc = batAnimation.getChildByName<MovieClip>("batActive");
        // Each call restarts the active animation from frame 1.
        batActiveMc.gotoAndPlay(1);

		if (LoadManager.GetCurrentScene() == "GameScene")
		{
			MovieClip icon = batActiveMc.getChildByName<MovieClip>("icon");
			icon.gotoAndStop("pause");
		}
    }

    public void Idle()
    {
        batAnimation.gotoAndStop("idle");
    }

    /// <summary>
    /// Records the current local y as the new baseline.
    /// </summary>
    public void SetOrgY()
    {
        _orgY = gameObject.transform.localPosition.y;
    }
}
