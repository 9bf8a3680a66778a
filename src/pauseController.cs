/*
 * Drives the in-game pause panel. Awake finds the gameController, blocks tapping, fills the
 * localized labels, and routes each button's click to a method here by name. It then lifts
 * everything above the current top sorting order and starts CoDisplay to drop the panel in. Close
 * slides the panel out and hands the pause button back. Restart and Quit first clear the current
 * mode's saved-game flag, step a delve score back and record the statistic, then either restart in
 * place or leave through SceneTransitionManager.
 */
using UnityEngine;
using I2.Loc;
using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;

public class pauseController : MonoBehaviour {

    public GameObject btnSound;
    public GameObject btnMusic;
    public GameObject btnQuit;
    public GameObject btnRestart;
    public GameObject btnClose;
    public GameObject topText;
    public GameObject divider1;
    public GameObject divider2;
    public GameObject skull;

    /// <summary>
    /// Shared by every handler and found once in Awake, so an object named GameController must
    /// exist when the panel is created.
    /// </summary>
    private gameController GC;

	// Use this for initialization
	void Awake () {
        GC = GameObject.Find("GameController").GetComponent<gameController>();
        // Taps stay blocked while the panel is open; only CoClose turns them back on.
        GC.canTap = false;

        this.gameObject.name = "pauseMenu";
        topText.GetComponent<TMPro.TMP_Text>().text = ScriptLocalization.Get("pause.topText");
        btnQuit.transform.Find("text").gameObject.GetComponent<TMPro.TMP_Text>().text = ScriptLocalization.Get("pause.quit");
        btnRestart.transform.Find("text").gameObject.GetComponent<TMPro.TMP_Text>().text = ScriptLocalization.Get("pause.restart");

        string soundTxt = string.Empty;
        string musicText = string.Empty;
        if (ObscuredPrefs.GetBool("sound"))
        {
            soundTxt = ScriptLocalization.Get("settings.soundon");
        }
        else
        {
            soundTxt = ScriptLocalization.Get("settings.soundoff");
        }

        if (ObscuredPrefs.GetBool("music"))
        {
            musicText = ScriptLocalization.Get("settings.musicon");
        }
        else
        {
            musicText = ScriptLocalization.Get("settings.musicoff");
        }

        btnSound.transform.Find("text").gameObject.GetComponent<TMPro.TMP_Text>().text = soundTxt;
        btnMusic.transform.Find("text").gameObject.GetComponent<TMPro.TMP_Text>().text = musicText;


        // tk2dUIItem calls the named method on the target by message, so these strings must match
        // the method names below, and renaming a method silently breaks its button.
        btnSound.GetComponent<tk2dUIItem>().sendMessageTarget = this.gameObject;
        btnSound.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "ToggleSound";

        btnMusic.GetComponent<tk2dUIItem>().sendMessageTarget = this.gameObject;
        btnMusic.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "ToggleMusic";

        btnClose.GetComponent<tk2dUIItem>().sendMessageTarget = this.gameObject;
        btnClose.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "Close";

        btnQuit.GetComponent<tk2dUIItem>().sendMessageTarget = this.gameObject;
        btnQuit.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "Quit";


        // In tutorial and daily modes, Restart gets no handler and its label is dimmed to 30%
        // alpha, so the button shows but does nothing.
        if (ObscuredPrefs.GetString("gameMode") == "tutorial" || ObscuredPrefs.GetString("gameMode") == "daily")
        {
            
            var text = btnRestart.transform.Find("text").gameObject.GetComponent<TMPro.TMP_Text>();
            text.color = new Color(text.color.r, text.color.g, text.color.b, 0.3f);
        }
        else
        {
            btnRestart.GetComponent<tk2dUIItem>().sendMessageTarget = this.gameObject;
            btnRestart.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "Restart";
        }

        // The sorting floor is 60. Example: if GetNextHighestSortLayer returns 45, the panel gets
        // 70, buttons and sprites 72, and button labels 73; if it returns 80, they get 90, 92 and
        // 93.
        int highestSort = GC.GetNextHighestSortLayer();
        if (highestSort < 60)
        {
            highestSort = 60;
        }
        this.gameObject.GetComponent<tk2dSlicedSprite>().SortingOrder = highestSort + 10;

        btnClose.GetComponent<tk2dSprite>().SortingOrder = highestSort + 12;

        btnSound.GetComponent<tk2dSlicedSprite>().SortingOrder = highestSort + 12;
        btnSound.transform.Find("text").GetComponent<MeshRenderer>().sortingOrder = highestSort + 13;


        btnMusic.GetComponent<tk2dSlicedSprite>().SortingOrder = highestSort + 12;
        btnMusic.transform.Find("text").GetComponent<MeshRenderer>().sortingOrder = highestSort + 13;

        btnQuit.GetComponent<tk2dSlicedSprite>().SortingOrder = highestSort + 12;
        btnQuit.transform.Find("text").GetComponent<MeshRenderer>().sortingOrder = highestSort + 13;

        btnRestart.GetComponent<tk2dSlicedSprite>().SortingOrder = highestSort + 12;
        btnRestart.transform.Find("text").GetComponent<MeshRenderer>().sortingOrder = highestSort + 13;

        topText.GetComponent<MeshRenderer>().sortingOrder = highestSort + 12;
        divider1.GetComponent<tk2dSprite>().SortingOrder = highestSort + 12;
        divider2.GetComponent<tk2dSprite>().SortingOrder = highestSort + 12;
        skull.GetComponent<tk2dSprite>().SortingOrder = highestSort + 12;


        StartCoroutine(CoDisplay());
    }

    /// <summary>
    /// Flips the sound pref, saves it, and matches the label and the Sound category volume to it.
    /// It then also notifies SoundManagerController, which is looked up by object name on every
    /// click.
    /// </summary>
    void ToggleSound()
    {
        if (ObscuredPrefs.GetBool("sound"))
        {
            btnSound.transform.Find("text").gameObject.GetComponent<TMPro.TMP_Text>().text = ScriptLocalization.Get("settings.soundoff");
            ObscuredPrefs.SetBool("sound", false);
            ObscuredPrefs.Save();

            AudioController.SetCategoryVolume("Sound", 0f);
        }
        else
        {
            btnSound.transform.Find("text").gameObject.GetComponent<TMPro.TMP_Text>().text = ScriptLocalization.Get("settings.soundon");
            ObscuredPrefs.SetBool("sound", true);
            ObscuredPrefs.Save();

            AudioController.SetCategoryVolume("Sound", 1f);
        }

        GameObject.Find("SoundManager").GetComponent<SoundManagerController>().ToggleSound();
    }

    /// <summary>
    /// Reads the music pref before flipping it: on means fade the MusicGame source out, off means
    /// fade it in.
    /// </summary>
    void ToggleMusic()
    {
        if (ObscuredPrefs.GetBool("music"))
        {
            btnMusic.transform.Find("text").gameObject.GetComponent<TMPro.TMP_Text>().text = ScriptLocalization.Get("settings.musicoff");
            ObscuredPrefs.SetBool("music", false);
            ObscuredPrefs.Save();

            GameObject.Find("MusicGame").GetComponent<sharedAudio>().FadeOut();
        }
        else
        {
            btnMusic.transform.Find("text").gameObject.GetComponent<TMPro.TMP_Text>().text = ScriptLocalization.Get("settings.musicon");
            ObscuredPrefs.SetBool("music", true);
            ObscuredPrefs.Save();


            GameObject.Find("MusicGame").GetComponent<sharedAudio>().FadeIn();

        }

    }

    /// <summary>
    /// Clears and saves the saved-game flag before CoRestart, which clears it again and applies the
    /// delve and statistic changes.
    /// </summary>
    void Restart()
    {
        ObscuredPrefs.SetBool("gameStateSaved" + ObscuredPrefs.GetString("gameMode"), false);
        ObscuredPrefs.Save();
        StartCoroutine(CoRestart());


    }

    IEnumerator CoRestart()
    {
        GC.canTap = false;

        ObscuredPrefs.SetBool("gameStateSaved" + ObscuredPrefs.GetString("gameMode"), false);


        //Test if delve mode, if it is, then restore level
        if (ObscuredPrefs.GetString("gameMode") == "delve")
        {
            // A delve restart keeps the current score in tempDelveScore and steps delveScore back
            // by one, never below 1, so 5 becomes 4 and 1 stays 1.
            ObscuredPrefs.SetInt("tempDelveScore", ObscuredPrefs.GetInt("delveScore"));
            if (ObscuredPrefs.GetInt("delveScore") > 1)
            {
                ObscuredPrefs.SetInt("delveScore", ObscuredPrefs.GetInt("delveScore") - 1);
            } 

            ObscuredPrefs.Save();

            GC.UpdateDelveUI();
        }


        statisticTracker.UpdateStatistic(ObscuredPrefs.GetString("gameMode"), false); 

        // Slides the panel up to y 1845 over 0.4 seconds; the matching wait makes the button
        // handoff start when the slide ends.
        iTween.MoveTo(this.gameObject, iTween.Hash(
            "y", 1845,
            "islocal", true,
            "easeType", "easeOutQuad",
            "time", 0.4f));

        yield return new WaitForSeconds(0.4f);


        // Same handoff as CoClose, except that afterwards the collider is disabled again and the
        // button is tweened up to y 310 instead of staying at y 9.
        GameObject btnPause = GameObject.Find("btnPause");
        btnPause.GetComponent<BoxCollider>().enabled = true;
        btnPause.transform.parent = GameObject.Find("Scaler").transform;
        btnPause.transform.localPosition = new Vector3(475, 9, btnPause.transform.localPosition.z);
        btnPause.GetComponent<batController>().Idle();
        btnPause.GetComponent<BoxCollider>().enabled = false;

        iTween.MoveTo(btnPause, iTween.Hash(
            "x", 475,
            "y", 310,
            "islocal", true,
            "easeType", iTween.EaseType.easeInBack,
            "time", 0.5f));



        // Called before Destroy; taps remain blocked here, unlike in CoClose.
        GC.RestartGame();
        Destroy(this.gameObject);
    }

    public void Close()
    {
        StartCoroutine(CoClose());
    }

    IEnumerator CoClose()
    {
        iTween.MoveTo(this.gameObject, iTween.Hash(
            "y", 1845,
            "islocal", true,
            "easeType", "easeOutQuad",
            "time", 0.4f));

        yield return new WaitForSeconds(0.4f);

        // Taps are re-enabled only after the slide, so input cannot reach the game while the panel
        // is still moving.
        GC.canTap = true;

        GameObject btnPause = GameObject.Find("btnPause");
        btnPause.GetComponent<BoxCollider>().enabled = true;
        btnPause.transform.parent = GameObject.Find("Scaler").transform;
        btnPause.transform.localPosition = new Vector3(475, 9, btnPause.transform.localPosition.z);
        btnPause.GetComponent<batController>().Idle();

        Destroy(this.gameObject);
    }

    /// <summary>
    /// Applies the same save-flag, delve and statistic steps as CoRestart but without updating the
    /// delve UI. It then marks the tutorial done in tutorial mode, clears startAnimation, adjusts
    /// music and loads the next scene.
    /// </summary>
    void Quit()
    {
        GC.canTap = false;

        // This flag change is saved only by the delve and tutorial branches' Save calls or by the
        // Save in CoLoadSceneGame.
        ObscuredPrefs.SetBool("gameStateSaved" + ObscuredPrefs.GetString("gameMode"), false);
        //Test if delve mode, if it is, then restore level

        if (ObscuredPrefs.GetString("gameMode") == "delve")
        {
            ObscuredPrefs.SetInt("tempDelveScore", ObscuredPrefs.GetInt("delveScore"));
            if (ObscuredPrefs.GetInt("delveScore") > 1)
            {
                ObscuredPrefs.SetInt("delveScore", ObscuredPrefs.GetInt("delveScore") - 1);
            }

            ObscuredPrefs.Save();
        }

        statisticTracker.UpdateStatistic(ObscuredPrefs.GetString("gameMode"), false);                


        if (ObscuredPrefs.GetString("gameMode") == "tutorial")
        {
            ObscuredPrefs.SetBool("tutrialDone", true);
            ObscuredPrefs.Save();
        }

        ObscuredPrefs.SetBool("startAnimation", false);

        // With music on, the TaverneAtmo source fades in and MusicGame fades to 0.2 before
        // leaving.
        if (ObscuredPrefs.GetBool("music"))
        {
            GameObject.Find("TaverneAtmo").GetComponent<sharedAudio>().FadeIn();
            GameObject.Find("MusicGame").GetComponent<sharedAudio>().FadeTo(0.2f);
        }

        // playtest mode returns to BuilderBuilderScene; every other mode goes to StartScene.
        if (ObscuredPrefs.GetString("gameMode") == "playtest")
        {
            StartCoroutine(CoLoadSceneGame("BuilderBuilderScene"));
        } else
        {
            StartCoroutine(CoLoadSceneGame("StartScene"));
        }       


    }

    /// <summary>
    /// Stores the target scene in levelToLoad and saves all pending prefs. It then starts
    /// CoEndScene on the SceneTransitionManager instance, so that coroutine runs on the manager
    /// rather than on this panel.
    /// </summary>
    IEnumerator CoLoadSceneGame(string scene)
    {


        ObscuredPrefs.SetString("levelToLoad", scene);
        ObscuredPrefs.Save();

        SceneTransitionManager.Instance.StartCoroutine(SceneTransitionManager.Instance.CoEndScene());


        yield return null;

    }


    /// <summary>
    /// Plays menuAppear and bounces the panel to y 0 over 1 second, then spawns two smoke puffs 0.4
    /// seconds apart while the bounce is still running.
    /// </summary>
    IEnumerator CoDisplay()
    {
        AudioController.Play("menuAppear");
        iTween.MoveTo(this.gameObject, iTween.Hash(
            "y", 0,
            "islocal", true,
            "easeType", "easeOutBounce",
            "time", 1.0f));

        yield return new WaitForSeconds(0.4f);

        for (int i = 0; i < 2; i++)
        {
            GameObject smokePuff = (GameObject)Instantiate(Resources.Load("smokePuffFx"));
            smokePuff.transform.parent = GameObject.Find("Scaler").transform;
            float x = -300;
            if (i == 1)
            {
                x = 300;
            }
            // x is -300 for the first puff and 300 for the second, each shifted by an integer in
            // -200..199, at y -1900 under Scaler.
            smokePuff.transform.localPosition = new Vector3(x + Random.Range(-200, 200), -1900, 1); ;
            smokePuff.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
            // Puffs are ordered 14 above the value GetNextHighestSortLayer returns now, queried
            // again per puff, not from the floored value used in Awake.
            smokePuff.GetComponent<SortingLayerExposed>().order = GC.GetNextHighestSortLayer() + 14;
            smokePuff.GetComponent<SortingLayerExposed>().UpdateOrder();

            yield return new WaitForSeconds(0.4f);
        }

    }
}
