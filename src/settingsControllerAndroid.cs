/*
 * Runs a settings panel that slides in from above and labels its buttons with localized text
 * chosen from flags stored in ObscuredPrefs. While it is open, colliders on every object tagged
 * "button" are turned off so nothing behind the panel reacts to clicks. Awake points each
 * tk2dUIItem at this object by method name, so the toggle and menu methods are reached only
 * through those SendMessage strings. Each toggle reads a stored flag, flips it, saves it, and
 * updates both the label and the frame rate or audio it governs. Close and Statistic slide the
 * panel away, put btnSettings back under "UI" and destroy the panel. The username submenu shares
 * usernameMenu and oldUsername across CoUsernameMenu, UpdateInputText, SaveUserName and
 * CoRemoveUsernameMenu.
 */
using UnityEngine;
using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;
using TMPro;
using Holoville.HOTween;
using I2.Loc;
using System.Text.RegularExpressions;

public class settingsControllerAndroid : MonoBehaviour {
    public GameObject btnSound;
    public GameObject btnMusic;
    public GameObject btnTutorial;
    public GameObject btnClose;
    public GameObject btnDeleteSave;
    public GameObject btnStatistic;
    public GameObject btnUsername;
    public GameObject btnEnergy;
    public TMP_Text topText;

    /// <summary>
    /// Set by CoUsernameMenu. UpdateInputText, SaveUserName and CoRemoveUsernameMenu dereference
    /// it, so they assume the submenu has been opened first.
    /// </summary>
    GameObject usernameMenu;
    string usernameInput;
    /// <summary>
    /// Username stored when the submenu opened. SaveUserName falls back to it when the input is
    /// empty or cleans down to nothing.
    /// </summary>
    string oldUsername;

    // Use this for initialization
    void Awake() {
        

        // Blocks clicks on the screen behind the panel. CoClose turns these colliders back on.
        GameObject[] buttons = GameObject.FindGameObjectsWithTag("button");
        foreach (GameObject button in buttons) {
            button.GetComponent<BoxCollider>().enabled = false;
        }

        // Replaces the "(Clone)" suffix Unity adds to instantiated objects with a fixed name.
        gameObject.name = "settingsMenu"; 
        topText.text = ScriptLocalization.Get("settings.toptext");
        btnTutorial.transform.Find("text").gameObject.GetComponent<TMP_Text>().text = ScriptLocalization.Get("settings.tutorial");

        string sound = string.Empty;
        string music = string.Empty;  

        if (ObscuredPrefs.GetBool("sound")) {
            sound = ScriptLocalization.Get("settings.soundon");
        } else {
            sound = ScriptLocalization.Get("settings.soundoff");
        }

        if (ObscuredPrefs.GetBool("music")) {
            music = ScriptLocalization.Get("settings.musicon");
        } else {
            music = ScriptLocalization.Get("settings.musicoff");
        }

        btnSound.transform.Find("text").gameObject.GetComponent<TMP_Text>().text = sound;
        btnMusic.transform.Find("text").gameObject.GetComponent<TMP_Text>().text = music;        
        btnDeleteSave.transform.Find("text").gameObject.GetComponent<TMP_Text>().text = ScriptLocalization.Get("settings.deletesave");
        btnStatistic.transform.Find("text").gameObject.GetComponent<TMP_Text>().text = ScriptLocalization.Get("settings.statistic");


        if(ObscuredPrefs.GetBool("energySave")) {
            btnEnergy.transform.Find("text").gameObject.GetComponent<TMP_Text>().text = ScriptLocalization.Get("settings.energy.on");
        } else {
            btnEnergy.transform.Find("text").gameObject.GetComponent<TMP_Text>().text = ScriptLocalization.Get("settings.energy.off");
        }

        // Clicks are dispatched by method name string, so renaming any target method without
        // updating its string leaves that button doing nothing.
        btnSound.GetComponent<tk2dUIItem>().sendMessageTarget = gameObject;
        btnSound.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "ToggleSound";

        btnMusic.GetComponent<tk2dUIItem>().sendMessageTarget = gameObject;
        btnMusic.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "ToggleMusic";

        btnClose.GetComponent<tk2dUIItem>().sendMessageTarget = gameObject;
        btnClose.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "Close";

        btnTutorial.GetComponent<tk2dUIItem>().sendMessageTarget = gameObject;
        btnTutorial.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "StartTutorial";

        btnDeleteSave.GetComponent<tk2dUIItem>().sendMessageTarget = gameObject;
        btnDeleteSave.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "DeleteSave";

        btnStatistic.GetComponent<tk2dUIItem>().sendMessageTarget = gameObject;
        btnStatistic.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "Statistic";

        btnEnergy.GetComponent<tk2dUIItem>().sendMessageTarget = gameObject;
        btnEnergy.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "ToggleEnergy";

        // The username button is shown only once a username is stored. Otherwise it is hidden and
        // the energy button moves to local x 0, keeping its y and z.
        if(!string.IsNullOrEmpty(ObscuredPrefs.GetString("username"))) {
            btnUsername.transform.Find("text").gameObject.GetComponent<TMP_Text>().text = ScriptLocalization.Get("settings.username");
            btnUsername.GetComponent<tk2dUIItem>().sendMessageTarget = gameObject;
            btnUsername.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "ChangeUsername";
        } else {
            btnUsername.SetActive(false);
            btnEnergy.transform.localPosition = new Vector3 (0f, btnEnergy.transform.localPosition.y, btnEnergy.transform.localPosition.z);
        }


        // Starts the slide-in and the smoke puffs without blocking Awake.
        StartCoroutine (CoDisplay ());
    }

    /// <summary>
    /// Flips "energySave" and applies it at once: on sets the target frame rate to 30, off sets it
    /// to 60. Awake only sets the label, not the frame rate.
    /// </summary>
    void ToggleEnergy () {
        if (ObscuredPrefs.GetBool("energySave") == true) {
            btnEnergy.transform.Find("text").gameObject.GetComponent<TMP_Text>().text = ScriptLocalization.Get("settings.energy.off");
            ObscuredPrefs.SetBool("energySave", false);
            ObscuredPrefs.Save();
            Application.targetFrameRate = 60;
        } else {
            btnEnergy.transform.Find("text").gameObject.GetComponent<TMP_Text>().text = ScriptLocalization.Get("settings.energy.on");
            ObscuredPrefs.SetBool("energySave", true);
            ObscuredPrefs.Save();
            Application.targetFrameRate = 30;
        }
    }

    /// <summary>
    /// Flips "sound" and sets the AudioController "Sound" category volume to 0 or 1 to match.
    /// </summary>
    void ToggleSound () {
        
        if (ObscuredPrefs.GetBool("sound") == true) {

            btnSound.transform.Find("text").gameObject.GetComponent<TMP_Text>().text = ScriptLocalization.Get("settings.soundoff");
            ObscuredPrefs.SetBool("sound", false);
            ObscuredPrefs.Save();
            AudioController.SetCategoryVolume("Sound", 0f);
       
        } else {

            btnSound.transform.Find("text").gameObject.GetComponent<TMP_Text>().text = ScriptLocalization.Get("settings.soundon");
            ObscuredPrefs.SetBool("sound", true);
            ObscuredPrefs.Save();
            AudioController.SetCategoryVolume("Sound", 1f);
           
        }
         
    }

    /// <summary>
    /// Turning music off fades out the objects named Intro, TaverneAtmo and MusicGame, all found by
    /// name. Turning it on fades in only TaverneAtmo.
    /// </summary>
    void ToggleMusic() {
        
        if (ObscuredPrefs.GetBool("music") == true) {
        
            btnMusic.transform.Find("text").gameObject.GetComponent<TMP_Text>().text = ScriptLocalization.Get("settings.musicoff");
            ObscuredPrefs.SetBool("music", false);
            ObscuredPrefs.Save();

            GameObject.Find("Intro").GetComponent<sharedAudio>().FadeOut();            
            GameObject.Find("TaverneAtmo").GetComponent<sharedAudio>().FadeOut();
            GameObject.Find("MusicGame").GetComponent<sharedAudio>().FadeOut();

        } else {

            btnMusic.transform.Find("text").gameObject.GetComponent<TMP_Text>().text = ScriptLocalization.Get("settings.musicon");
            // The flag must be saved as true before FadeIn runs, because sharedAudio.FadeIn does
            // nothing while "music" is false.
            ObscuredPrefs.SetBool("music", true);
            ObscuredPrefs.Save();

            GameObject.Find("TaverneAtmo").GetComponent<sharedAudio>().FadeIn();
        }
    }

    public void Close() {
        StartCoroutine(CoClose());
    }

    IEnumerator CoClose() {
        
        // Slides the panel up to local y 1845 over 0.4 seconds. The wait below matches this
        // duration, so the panel is destroyed only after the motion ends.
        iTween.MoveTo(gameObject, iTween.Hash("y", 1845, "islocal", true, "easeType", "easeOutQuad", "time", 0.4f));

        GameObject[] buttons = GameObject.FindGameObjectsWithTag("button");
        foreach (GameObject button in buttons) {
            button.GetComponent<BoxCollider>().enabled = true;
        }

        yield return new WaitForSeconds(0.4f);

        // Restores btnSettings: enables its collider, moves it under "UI" at local (-512, 9)
        // keeping its z, and returns its batController to idle.
        GameObject btnSettings = GameObject.Find("btnSettings");
        btnSettings.GetComponent<BoxCollider>().enabled = true;
        btnSettings.transform.parent = GameObject.Find("UI").transform;
        btnSettings.transform.localPosition = new Vector3(-512, 9, btnSettings.transform.localPosition.z);
        btnSettings.GetComponent<batController>().Idle();

        Destroy(gameObject);
    }

    void Statistic() {
        StartCoroutine(CoStatistic());
    }

    /// <summary>
    /// Plays the same slide-out as CoClose, then swaps this panel for a statisticMenu prefab loaded
    /// from Resources.
    /// </summary>
    IEnumerator CoStatistic() {

        iTween.MoveTo(gameObject, iTween.Hash("y", 1845, "islocal", true, "easeType", "easeOutQuad", "time", 0.4f));

        yield return new WaitForSeconds(0.4f);

        GameObject btnSettings = GameObject.Find("btnSettings");
        btnSettings.transform.parent = GameObject.Find("UI").transform;
        btnSettings.transform.localPosition = new Vector3(-512, 9, btnSettings.transform.localPosition.z);
        btnSettings.GetComponent<batController>().Idle();

        GameObject statisticsMenu = Instantiate(Resources.Load("statisticMenu")) as GameObject;
        statisticsMenu.transform.parent = GameObject.Find("UI").transform;
        // Setting transform.parent keeps the world transform, so the scale is reset to 1 here to
        // match the local layout under "UI".
        statisticsMenu.transform.localScale = new Vector3(1, 1, 1);
        // The statistics menu spawns at local y 1854, which sits above the view.
        statisticsMenu.transform.localPosition = new Vector3(0, 1854, 0);
        statisticsMenu.name = "statisticMenu";

        Destroy(gameObject);
    }

    void ChangeUsername() {
        StartCoroutine(CoUsernameMenu());
    }

    /// <summary>
    /// Opens the username submenu on top of the panel. It first disables colliders tagged
    /// "settingsButton" so the panel's own buttons ignore clicks until CoRemoveUsernameMenu turns
    /// them back on.
    /// </summary>
    IEnumerator CoUsernameMenu() {
        GameObject[] buttons = GameObject.FindGameObjectsWithTag("settingsButton");
        foreach (GameObject button in buttons) {
            button.GetComponent<BoxCollider>().enabled = false;
        }

        usernameMenu = Instantiate(Resources.Load("usernameMenu")) as GameObject;
        usernameMenu.transform.parent = GameObject.Find("Scaler").transform;
        usernameMenu.transform.localScale = new Vector3(1f, 1f, 1f);
        // Spawns at local y 1900, then the tween below bounces it down to y -960 over one second.
        usernameMenu.transform.localPosition = new Vector3(0, 1900, 1);

        usernameMenu.transform.Find("text").GetComponent<TMP_Text>().text = ScriptLocalization.Get("daily.username");
        usernameMenu.transform.Find("TextInput").GetComponent<tk2dUITextInput>().SendMessageTarget = gameObject;
        usernameMenu.transform.Find("TextInput").GetComponent<tk2dUITextInput>().SendMessageOnTextChangeMethodName = "UpdateInputText";        
        usernameMenu.transform.Find("button").gameObject.GetComponent<tk2dUIItem>().sendMessageTarget = gameObject;
        usernameMenu.transform.Find("button").gameObject.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "SaveUserName";

        oldUsername = ObscuredPrefs.GetString("username");
        // Shows the current name as the preText content so the player can see what they are
        // replacing.
        GameObject.Find("preText").GetComponent<TMP_Text>().text = oldUsername;
        print(GameObject.Find("preText").GetComponent<TMP_Text>().text);

        AudioController.Play("menuAppear");
        iTween.MoveTo(usernameMenu, iTween.Hash("x", 0, "y", -960, "isLocal", true, "easeType", iTween.EaseType.easeOutBounce, "time", 1f));

        yield return new WaitForSeconds(0.4f);

        // Adds two smoke puffs 0.4 seconds apart, around x -300 and then x 300. The int overload
        // of Random.Range excludes its upper bound, so the offset is -200 to 199; for example, i =
        // 1 with an offset of 57 places the puff at x 357.
        for (int i = 0; i < 2; i++) {
            GameObject smokePuff = Instantiate(Resources.Load("smokePuffFx")) as GameObject;
            smokePuff.transform.parent = GameObject.Find("UI").transform;

            float x = -300f;

            if(i == 1) {
                x = 300f; 
            }

            smokePuff.transform.localPosition = new Vector3(x + Random.Range(-200, 200), -1136, 1f);
            smokePuff.transform.localScale = new Vector3(1f, 1f, 1f);
            // A fixed sorting order of 95 keeps the puffs in a set layer relative to the submenu.
            smokePuff.GetComponent<SortingLayerExposed>().order = 95;
            smokePuff.GetComponent<SortingLayerExposed>().UpdateOrder();

            yield return new WaitForSeconds(0.4f);
        }
    }

    void UpdateInputText() {
        // Mirrors the input field on every text change. SaveUserName reads the field again, so
        // this value is not relied on.
        usernameInput = usernameMenu.transform.Find("TextInput").GetComponent<tk2dUITextInput>().Text;    
    }

    /// <summary>
    /// Cleans and stores the username, then closes the submenu. An empty input keeps the old name.
    /// Whitespace and any character outside ASCII letters and digits are removed, so "Jo hn!"
    /// becomes "John", and input that cleans down to nothing also keeps the old name.
    /// </summary>
    void SaveUserName() {
                
        usernameInput = usernameMenu.transform.Find("TextInput").gameObject.GetComponent<tk2dUITextInput>().Text;

        if(string.IsNullOrEmpty(usernameInput)) {
            usernameInput = oldUsername;
        }

        // When both the input and the old name are empty, nothing is saved and the submenu stays
        // open.
        if(!string.IsNullOrEmpty(usernameInput)) {
            string username = Regex.Replace(usernameInput, @"\s+", "");
            username = Regex.Replace(username, @"[^0-9a-zA-Z]+", string.Empty);
            if(username == string.Empty) {
                username = oldUsername;
            }
            print(username);
            ObscuredPrefs.SetString("username", username);
            ObscuredPrefs.Save();
            StartCoroutine(CoRemoveUsernameMenu());
        }
    }

    IEnumerator CoRemoveUsernameMenu() {
        iTween.MoveTo(usernameMenu, iTween.Hash("y", 1900, "x", 0, "isLocal", true, "easeType", iTween.EaseType.easeInBack, "time", 0.7f));
        // Waits 0.8 seconds, slightly longer than the 0.7-second tween, so the submenu is
        // destroyed only after it has left the view.
        yield return new WaitForSeconds(0.8f);
        Destroy(usernameMenu);

        GameObject[] buttons = GameObject.FindGameObjectsWithTag("settingsButton");
        foreach (GameObject button in buttons) {
            button.GetComponent<BoxCollider>().enabled = true;
        }
    }

    void StartTutorial() {
        // Stores the "tutorial" game mode before the scene change, so the next scene starts in
        // that mode.
        ObscuredPrefs.SetString("gameMode", "tutorial");
        ObscuredPrefs.Save();

        StartCoroutine(CoLoadSceneGame("GameScene"));
    }

    void MoreGames() {
        // Opens a fixed web address in the platform browser.
        Application.OpenURL("http://www.gamestudio.example/games/");
    }

    /// <summary>
    /// Clears the three saved-game flags without touching other progress. The panel stays open and
    /// no label changes.
    /// </summary>
    void DeleteSave() {
        ObscuredPrefs.SetBool("gameStateSavednormal", false);
        ObscuredPrefs.SetBool("gameStateSavedconstructed", false);
        ObscuredPrefs.SetBool("gameStateSaveddelve", false);
        // Lowers "delveScore" by one but never below 1 this way: 5 becomes 4, while 1 stays 1.
        if(ObscuredPrefs.GetInt("delveScore") > 1) {
            ObscuredPrefs.SetInt("delveScore", ObscuredPrefs.GetInt("delveScore") - 1);
        }
        ObscuredPrefs.Save();
    }

    IEnumerator CoLoadSceneGame(string scene) {

        ObscuredPrefs.SetString("levelToLoad", scene);
        ObscuredPrefs.Save();
        // Runs the transition coroutine on the SceneTransitionManager instance, so it keeps
        // running even if this panel is destroyed.
        SceneTransitionManager.Instance.StartCoroutine(SceneTransitionManager.Instance.CoEndScene());

        yield return null;
    }

    /// <summary>
    /// Bounces the panel from its spawn position down to local y 0 over one second, then adds two
    /// smoke puffs with the same x layout as the username submenu, lower at y -1800.
    /// </summary>
    IEnumerator CoDisplay() {
        
        iTween.MoveTo(gameObject, iTween.Hash("y", 0, "islocal", true, "easeType", "easeOutBounce", "time", 1f));
        yield return new WaitForSeconds(0.4f);

        for (int i = 0; i < 2; i++) {
            GameObject smokePuff = Instantiate(Resources.Load("smokePuffFx")) as GameObject;
            smokePuff.transform.parent = GameObject.Find("UI").transform;

            float x = -300f;

            if(i == 1) {
                x = 300f; 
            }

            smokePuff.transform.localPosition = new Vector3(x + Random.Range(-200, 200), -1800, 1f);
            smokePuff.transform.localScale = new Vector3(1f, 1f, 1f);
            // Sorts the puffs 14 above the panel's sliced sprite, so they stay in front of it
            // whatever its order is.
            smokePuff.GetComponent<SortingLayerExposed>().order = gameObject.GetComponent<tk2dSlicedSprite>().SortingOrder + 14;
            smokePuff.GetComponent<SortingLayerExposed>().UpdateOrder();
            yield return new WaitForSeconds(0.4f);
        }

    }
}
