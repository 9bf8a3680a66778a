/*
 * Runs a settings popup that slides into the UI. On wake it disables the colliders of every object
 * tagged "button", labels its own buttons with localized text that matches the stored
 * ObscuredPrefs flags, and wires each button's click by method name, through tk2dUIItem messages,
 * to a handler in this class. The toggle handlers flip a stored bool, save it at once, relabel the
 * button and apply the change: frame rate, sound volume or music fades. Close and Statistic tween
 * the menu off screen, hand btnSettings back to the UI object and destroy this menu, and only
 * Close re-enables the tagged buttons. Editing the username opens a sub-menu and disables the
 * "settingsButton"-tagged colliders until the name is saved.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using TMPro;
using System.Text.RegularExpressions;

public class settingsController : MonoBehaviour
{
	public GameObject btnSound;
	public GameObject btnMusic;
	public GameObject btnTutorial;
	public GameObject btnClose;
	public GameObject btnMoreGames;
	public GameObject btnDeleteSave;
	public GameObject btnStatistic;
	public GameObject btnUsername;
	public GameObject btnEnergy;
	public TMP_Text topText;
	/// <summary>
	/// Set only by CoUsernameMenu, and UpdateInputText and SaveUserName read through it, so those
	/// two handlers work only while the sub-menu exists.
	/// </summary>
	GameObject usernameMenu;
	string usernameInput;
	/// <summary>
	/// Holds the stored username as it was when the sub-menu opened; SaveUserName falls back to it
	/// when the input is empty or nothing is left after filtering.
	/// </summary>
	string oldUsername;
	public Transform contentAnchor;
	public tk2dSlicedSprite bg;
	
	private void Awake()
	{
		// Blocks clicks on the screen underneath while the menu is open; CoClose turns these
		// colliders back on, but CoStatistic does not.
		GameObject[] buttons = GameObject.FindGameObjectsWithTag("button");
		foreach (GameObject b in buttons)
		{
			b.GetComponent<BoxCollider>().enabled = false;
		}
		// Gives the object a fixed name, so a GameObject.Find by that name can reach it.
		this.name = "settingsMenu";
		topText.SetText(I2.Loc.ScriptLocalization.Get("settings.toptext"));
		btnTutorial.transform.Find("text").gameObject.GetComponent<TMP_Text>().text = I2.Loc.ScriptLocalization.Get("settings.tutorial");
		string msgSound = string.Empty;
		string msgMusic = string.Empty;
		// Each label shows the current stored state: true picks the "on" text and false picks the
		// "off" text, the reverse of what the matching toggle writes next.
		if (ObscuredPrefs.GetBool("sound"))
		{
			msgSound = I2.Loc.ScriptLocalization.Get("settings.soundon");
		}
		else
		{
			msgSound = I2.Loc.ScriptLocalization.Get("settings.soundoff");
		}
		if (ObscuredPrefs.GetBool("music"))
		{
			msgMusic = I2.Loc.ScriptLocalization.Get("settings.musicon");
		}
		else
		{
			msgMusic = I2.Loc.ScriptLocalization.Get("settings.musicoff");
		}
		btnSound.transform.Find("text").gameObject.GetComponent<TMP_Text>().text = msgSound;
		btnMusic.transform.Find("text").gameObject.GetComponent<TMP_Text>().text = msgMusic;
		btnDeleteSave.transform.Find("text").gameObject.GetComponent<TMP_Text>().text = I2.Loc.ScriptLocalization.Get("settings.deletesave");
		btnStatistic.transform.Find("text").gameObject.GetComponent<TMP_Text>().text = I2.Loc.ScriptLocalization.Get("settings.statistic");
		if(ObscuredPrefs.GetBool("energySave"))
			btnEnergy.transform.Find("text").gameObject.GetComponent<TMP_Text>().text = I2.Loc.ScriptLocalization.Get("settings.energy.on");
		else
			btnEnergy.transform.Find("text").gameObject.GetComponent<TMP_Text>().text = I2.Loc.ScriptLocalization.Get("settings.energy.off");
		// Each tk2dUIItem sends its named method as a message to this object on click, so the
		// private handlers below are reached only through these strings and must keep the same
		// names.
		btnSound.GetComponent<tk2dUIItem>().sendMessageTarget = gameObject;
		btnSound.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "ToggleSound";
		btnMusic.GetComponent<tk2dUIItem>().sendMessageTarget = gameObject;
		btnMusic.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "ToggleMusic";
		btnClose.GetComponent<tk2dUIItem>().sendMessageTarget = gameObject;
		btnClose.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "Close";
		btnTutorial.GetComponent<tk2dUIItem>().sendMessageTarget = gameObject;
		btnTutorial.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "StartTutorial";
		btnMoreGames.GetComponent<tk2dUIItem>().sendMessageTarget = gameObject;
		btnMoreGames.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "MoreGames";
		btnDeleteSave.GetComponent<tk2dUIItem>().sendMessageTarget = gameObject;
		btnDeleteSave.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "DeleteSave";
		btnStatistic.GetComponent<tk2dUIItem>().sendMessageTarget = gameObject;
		btnStatistic.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "Statistic";
		btnEnergy.GetComponent<tk2dUIItem>().sendMessageTarget = gameObject;
		btnEnergy.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "ToggleEnergy";
		// With no stored username the username button is hidden, and the energy button is moved to
		// x 0, keeping its y and z, so it sits alone on its row.
		if (!string.IsNullOrEmpty(ObscuredPrefs.GetString("username")))
		{
			btnUsername.transform.Find("text").gameObject.GetComponent<TMP_Text>().text = I2.Loc.ScriptLocalization.Get("settings.username");
			btnUsername.GetComponent<tk2dUIItem>().sendMessageTarget = gameObject;
			btnUsername.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "ChangeUsername";
		}
		else
		{
			btnUsername.SetActive(false);
			btnEnergy.transform.localPosition = new Vector3(0f, btnEnergy.transform.localPosition.y, btnEnergy.transform.localPosition.z);
		}
		// On the iPhone X device type the content moves 200 units down, and the background grows
		// 200 units taller to match.
		if (UIUtility.GetIphoneType() == UIUtility.iPhoneType.iphonex)
        {
			contentAnchor.transform.localPosition = new Vector3(contentAnchor.transform.localPosition.x, contentAnchor.transform.localPosition.y-200, contentAnchor.transform.localPosition.z);
			bg.dimensions = new Vector2(bg.dimensions.x, bg.dimensions.y + 200);
		}
		StartCoroutine(CoDisplay());
	}

	/// <summary>
	/// Reads the stored flag and writes its inverse. Turning energy saving on caps the target frame
	/// rate at 30, and turning it off restores 60. Save follows each write so the choice persists.
	/// </summary>
	void ToggleEnergy()
    {
		if (ObscuredPrefs.GetBool("energySave"))
		{
			btnEnergy.transform.Find("text").gameObject.GetComponent<TMP_Text>().text = I2.Loc.ScriptLocalization.Get("settings.energy.off");
			ObscuredPrefs.SetBool("energySave", false);
			ObscuredPrefs.Save();
			Application.targetFrameRate = 60;
		}
		else
		{
			btnEnergy.transform.Find("text").gameObject.GetComponent<TMP_Text>().text = I2.Loc.ScriptLocalization.Get("settings.energy.on");
			ObscuredPrefs.SetBool("energySave", true);
			ObscuredPrefs.Save();
			Application.targetFrameRate = 30;
		}
	}

	/// <summary>
	/// Turning sound off sets the AudioController "Sound" category volume to 0, and turning it on
	/// sets it to 1, so both the label and the volume follow the new stored value.
	/// </summary>
	void ToggleSound()
    {
		if (ObscuredPrefs.GetBool("sound"))
        {
			btnSound.transform.Find("text").gameObject.GetComponent<TMP_Text>().text = I2.Loc.ScriptLocalization.Get("settings.soundoff");
			ObscuredPrefs.SetBool("sound", false);
			ObscuredPrefs.Save();
			AudioController.SetCategoryVolume("Sound", 0);
		}
        else
        {
			btnSound.transform.Find("text").gameObject.GetComponent<TMP_Text>().text = I2.Loc.ScriptLocalization.Get("settings.soundon");
			ObscuredPrefs.SetBool("sound", true);
			ObscuredPrefs.Save();
			AudioController.SetCategoryVolume("Sound", 1);
		}
	}

	/// <summary>
	/// Turning music off fades out the three named music objects, while turning it back on fades in
	/// only TaverneAtmo.
	/// </summary>
	void ToggleMusic()
    {
		if (ObscuredPrefs.GetBool("music"))
		{
			btnMusic.transform.Find("text").gameObject.GetComponent<TMP_Text>().text = I2.Loc.ScriptLocalization.Get("settings.musicoff");
			ObscuredPrefs.SetBool("music", false);
			ObscuredPrefs.Save();
			GameObject.Find("Intro").GetComponent<sharedAudio>().FadeOut();
			GameObject.Find("TaverneAtmo").GetComponent<sharedAudio>().FadeOut();
			GameObject.Find("MusicGame").GetComponent<sharedAudio>().FadeOut();
		}
		else
		{
			btnMusic.transform.Find("text").gameObject.GetComponent<TMP_Text>().text = I2.Loc.ScriptLocalization.Get("settings.musicon");
			ObscuredPrefs.SetBool("music", true);
			ObscuredPrefs.Save();
			GameObject.Find("TaverneAtmo").GetComponent<sharedAudio>().FadeIn();
		}
	}

	public void Close()
	{
		StartCoroutine(CoClose());
	}

	/// <summary>
	/// Slides the menu up to local y 1845 over 0.4 s and waits the same 0.4 s so the tween ends
	/// before Destroy. The tagged buttons are re-enabled at once, and then btnSettings gets its
	/// collider back, returns under UI at (-512, 9) and is set to Idle.
	/// </summary>
	IEnumerator CoClose()
    {
		iTween.MoveTo(this.gameObject, iTween.Hash("y", 1845, "islocal", true, "easeType", "easeOutQuad", "time", 0.4f));
		GameObject[] buttons = GameObject.FindGameObjectsWithTag("button");
		foreach (GameObject b in buttons)
		{
			b.GetComponent<BoxCollider>().enabled = true;
		}
		yield return new WaitForSeconds(0.4f);
		GameObject btnSettings = GameObject.Find("btnSettings");
		btnSettings.GetComponent<BoxCollider>().enabled = true;
		btnSettings.transform.parent = GameObject.Find("UI").transform;
		btnSettings.transform.localPosition = new Vector3(-512, 9, btnSettings.transform.localPosition.z);
		btnSettings.GetComponent<batController>().Idle();
		Destroy(this.gameObject);
	}

	void Statistic()
	{
		StartCoroutine(CoStatistic());
	}

	/// <summary>
	/// Uses the same exit as CoClose but leaves the "button" colliders disabled, so they stay off
	/// while the statistics menu it spawns is shown.
	/// </summary>
	IEnumerator CoStatistic()
	{
		iTween.MoveTo(this.gameObject, iTween.Hash("y", 1845, "islocal", true, "easeType", "easeOutQuad", "time", 0.4f));
		yield return new WaitForSeconds(0.4f);
		GameObject btnSettings = GameObject.Find("btnSettings");
		btnSettings.transform.parent = GameObject.Find("UI").transform;
		btnSettings.transform.localPosition = new Vector3(-512, 9, btnSettings.transform.localPosition.z);
		btnSettings.GetComponent<batController>().Idle();
		// The statistics menu is loaded from Resources, placed under UI at local y 1854 and
		// renamed, so it does not carry the "(Clone)" suffix.
		GameObject statisticsMenu = Instantiate(Resources.Load("statisticMenu")) as GameObject;
		statisticsMenu.transform.parent = GameObject.Find("UI").transform;
		statisticsMenu.transform.localScale = new Vector3(1, 1, 1);
		statisticsMenu.transform.localPosition = new Vector3(0, 1854, 0);
		statisticsMenu.name = "statisticMenu";
		Destroy(this.gameObject);
	}

	void ChangeUsername()
	{
		StartCoroutine(CoUsernameMenu());
	}

	/// <summary>
	/// Disables the settings buttons first so they can't fire while the sub-menu is up. Then it
	/// spawns the menu under Scaler at y 1900, wires text changes and the save button back to this
	/// object, shows the stored name in preText, bounces the menu down to y -960 over 1 s and adds
	/// two smoke puffs.
	/// </summary>
	IEnumerator CoUsernameMenu()
	{
		GameObject[] buttons = GameObject.FindGameObjectsWithTag("settingsButton");
		foreach (GameObject b in buttons)
		{
			b.GetComponent<BoxCollider>().enabled = false;
		}
		usernameMenu = Instantiate(Resources.Load("usernameMenu")) as GameObject;
		usernameMenu.transform.parent = GameObject.Find("Scaler").transform;
		usernameMenu.transform.localScale = new Vector3(1, 1, 1);
		usernameMenu.transform.localPosition =  new Vector3(0,1900,1);
		usernameMenu.transform.Find("text").GetComponent<TMP_Text>().text = I2.Loc.ScriptLocalization.Get("daily.username");
		usernameMenu.transform.Find("TextInput").GetComponent<tk2dUITextInput>().SendMessageTarget = this.gameObject;
		usernameMenu.transform.Find("TextInput").GetComponent<tk2dUITextInput>().SendMessageOnTextChangeMethodName = "UpdateInputText";
		usernameMenu.transform.Find("button").gameObject.GetComponent<tk2dUIItem>().sendMessageTarget = this.gameObject;
		usernameMenu.transform.Find("button").gameObject.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "SaveUserName";
		oldUsername = ObscuredPrefs.GetString("username");
		GameObject.Find("preText").GetComponent<TMP_Text>().text = oldUsername;
		print(GameObject.Find("preText").GetComponent<TMP_Text>().text);
		AudioController.Play("menuAppear");
		iTween.MoveTo(usernameMenu, iTween.Hash("x",0,"y", -960, "isLocal", true, "easeType", iTween.EaseType.easeOutBounce, "time", 1.0f));
		yield return new WaitForSeconds(0.4f);
		// The loop spawns one puff at x -300 and one at x 300, each shifted by the integer
		// Random.Range from -200 to 199; a shift of 50 gives -250 and 350. The puffs are 0.4 s
		// apart.
		for (int i = 0; i < 2; i++)
		{
			GameObject smokePuff = Instantiate(Resources.Load("smokePuffFx")) as GameObject;
			smokePuff.transform.parent = GameObject.Find("UI").transform;
			float x = -300;
			if (i == 1)
			{
				x = 300;
			}
			smokePuff.transform.localPosition = new Vector3(x + Random.Range(-200, 200), -1136, 1);
			smokePuff.transform.localScale = new Vector3(1, 1, 1);
			// Uses a fixed sorting order of 95, while CoDisplay sets its puffs relative to this
			// menu's sprite.
			smokePuff.GetComponent<SortingLayerExposed>().order = 95;
			smokePuff.GetComponent<SortingLayerExposed>().UpdateOrder();
			yield return new WaitForSeconds(0.4f);
		}
		
	}

	void UpdateInputText()
    {
		usernameInput = usernameMenu.transform.Find("TextInput").GetComponent<tk2dUITextInput>().Text;
    }

	/// <summary>
	/// Reads the field again instead of relying on UpdateInputText. It strips whitespace, then
	/// every character that is not an ASCII letter or digit, so "a b_7!" becomes "ab7". An empty
	/// result falls back to oldUsername. If the input and oldUsername are both empty, nothing is
	/// saved and the menu stays open.
	/// </summary>
	void SaveUserName()
	{
		usernameInput = usernameMenu.transform.Find("TextInput").gameObject.GetComponent<tk2dUITextInput>().Text;
		if (string.IsNullOrEmpty(usernameInput))
		{
			usernameInput = oldUsername;
		}
		if (!string.IsNullOrEmpty(usernameInput))
		{
			print(usernameInput);
			string username = Regex.Replace(usernameInput, @"\s+", string.Empty);
			username = Regex.Replace(username, @"[^0-9a-zA-Z]+", string.Empty);
			if (username == string.Empty)
			{
				username = oldUsername;
			}
			print(username);
			ObscuredPrefs.SetString("username", username);
			ObscuredPrefs.Save();
			StartCoroutine(CoRemoveUsernameMenu());
		}
	}

	/// <summary>
	/// Waits 0.8 s, longer than the 0.7 s tween, before destroying the sub-menu and re-enabling the
	/// settings buttons.
	/// </summary>
	IEnumerator CoRemoveUsernameMenu()
	{
		iTween.MoveTo(usernameMenu, iTween.Hash("y", 1900,"x",0, "isLocal", true, "easeType", iTween.EaseType.easeInBack, "time", 0.7f));
		yield return new WaitForSeconds(0.8f);
		Destroy(usernameMenu);
		GameObject[] buttons = GameObject.FindGameObjectsWithTag("settingsButton");
		foreach (GameObject b in buttons)
		{
			b.GetComponent<BoxCollider>().enabled = true;
		}
	}

	/// <summary>
	/// Stores "tutorial" as the game mode, then loads GameScene through CoLoadSceneGame.
	/// </summary>
	void StartTutorial()
	{
		ObscuredPrefs.SetString("gameMode", "tutorial");
		ObscuredPrefs.Save();
		StartCoroutine(CoLoadSceneGame("GameScene"));
	}

	/// <summary>
	/// Opens the external games page in the system browser, leaving the menu as it is.
	/// </summary>
	void MoreGames()
	{
		Application.OpenURL("http://www.gamestudio.example/games/");
	}

	/// <summary>
	/// Clears the three saved-game flags. delveScore drops by one only when it is above 1: 5
	/// becomes 4, and 1 stays 1. Username and settings are not touched.
	/// </summary>
	void DeleteSave()
	{
		ObscuredPrefs.SetBool("gameStateSavednormal", false);
		ObscuredPrefs.SetBool("gameStateSavedconstructed", false);
		ObscuredPrefs.SetBool("gameStateSaveddelve", false);
		if (ObscuredPrefs.GetInt("delveScore") > 1)
		{
			ObscuredPrefs.SetInt("delveScore", ObscuredPrefs.GetInt("delveScore") - 1);
		}
		ObscuredPrefs.Save();
	}

	/// <summary>
	/// Stores the target scene under "levelToLoad" and starts the scene-end coroutine on
	/// SceneTransitionManager's instance, so it runs on that object rather than on this menu.
	/// </summary>
	IEnumerator CoLoadSceneGame(string scene)
	{
		ObscuredPrefs.SetString("levelToLoad", scene);
		ObscuredPrefs.Save();
		SceneTransitionManager.Instance.StartCoroutine(SceneTransitionManager.Instance.CoEndScene());
		yield return null;
	}

	/// <summary>
	/// Plays the appear sound and bounces the menu to local y 0 over 1 s. The puff loop then works
	/// as in CoUsernameMenu, but at y -1800.
	/// </summary>
	IEnumerator CoDisplay()
	{
		AudioController.Play("menuAppear");
		iTween.MoveTo(this.gameObject, iTween.Hash("y", 0, "islocal", true, "easeType", "easeOutBounce", "time", 1.0f));
		yield return new WaitForSeconds(0.4f);
		for (int i = 0; i < 2; i++)
		{
			GameObject smokePuff = Instantiate(Resources.Load("smokePuffFx")) as GameObject;
			smokePuff.transform.parent = GameObject.Find("UI").transform;
			float x = -300;
			if (i == 1)
			{
				x = 300;
			}
			smokePuff.transform.localPosition = new Vector3(x + Random.Range(-200, 200), -1800, 1);
			smokePuff.transform.localScale = new Vector3(1, 1, 1);
			// Puts the puffs 14 sorting steps above this menu's own sliced sprite, so they draw in
			// front of it.
			smokePuff.GetComponent<SortingLayerExposed>().order = this.gameObject.GetComponent<tk2dSlicedSprite>().SortingOrder + 14;
			smokePuff.GetComponent<SortingLayerExposed>().UpdateOrder();
			yield return new WaitForSeconds(0.4f);
		}
		
	}
}
