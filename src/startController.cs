/*
 * Runs the start menu. Awake writes first-launch prefs and wires each button's click to the method
 * of this object named by its string, with a localized label. It then starts the scene fade-in and
 * intro music, checks daily results, and connects to Google Play unless isAmazon or hasLoggedOut
 * is set. Most handlers set gameMode or startTrader and go through CoLoadLevel, which stores the
 * scene in levelToLoad and starts SceneTransitionManager's CoEndScene; Daily and Settings stay in
 * this scene.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using I2.Loc;

public class startController : MonoBehaviour {

	public GameObject btnPlay;
	public GameObject btnDelve;
	public GameObject btnConstructed;
	public GameObject btnDaily;
	public GameObject btnBuilder;
	public GameObject btnQuests;
	public GameObject btnShop;
	public GameObject btnTrophies;
	public GameObject btnSettings;

	void Awake () {
		SetupFirstStart();
		SetupButton(btnPlay, "Play", "startscene.button.play");
		SetupButton(btnDelve, "Delve", "startscene.button.delve");
		SetupButton(btnConstructed, "Constructed", "startscene.button.constructed");
		SetupButton(btnDaily, "Daily", "startscene.button.daily");
		SetupButton(btnBuilder, "Builder", "startscene.button.builder");
		SetupButton(btnQuests, "Quests", "startscene.button.quests");
		SetupButton(btnShop, "Shop", "startscene.button.shop");
		SetupButton(btnTrophies, "Trophies", "startscene.button.trophies");
		btnSettings.GetComponent<tk2dUIItem>().sendMessageTarget = this.gameObject;
		btnSettings.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "Settings";
		SceneTransitionManager.Instance.StartCoroutine(SceneTransitionManager.Instance.CoStartScene());
		GameObject.Find("Intro").GetComponent<sharedAudio>().FadeInIntro();
		GetComponent<DailyResults>().CheckResults();
		//sign in
		if (!ObscuredPrefs.GetBool("isAmazon") && !ObscuredPrefs.GetBool("hasLoggedOut")) {
			GooglePlayConnection.Instance.Connect();
		}
	}

	//first start prefs
	void SetupFirstStart () {
		// Defaults are written only while this pref reads empty; later starts leave all prefs as
		// they are.
		if (ObscuredPrefs.GetString("specialCardUnlocked") == string.Empty) {
			// One flag per card type, "1" for the first five: with 7 types this gives
			// "1,1,1,1,1,0,0", matching the selected cards 0 to 4.
			ObscuredPrefs.SetString("specialCardUnlocked", string.Join(",", Enumerable.Range(0, specialCardTypes.cardTypes.Count).Select(i => i < 5 ? "1" : "0").ToArray()));
			ObscuredPrefs.SetString("specialCardsSelected", "0,1,2,3,4");
			ObscuredPrefs.SetString("unlockedDealers", "1,0,0");
			ObscuredPrefs.SetString("unlockedAvatars", "1,0,0,0");
			ObscuredPrefs.SetBool("sound", true);
			ObscuredPrefs.SetBool("music", true);
			ObscuredPrefs.Save();
		}
	}

	/// <summary>
	/// method must name a method of this object, since tk2dUIItem sends it as a message to this
	/// GameObject on click; term is a localization key.
	/// </summary>
	void SetupButton (GameObject button, string method, string term) {
		button.GetComponent<tk2dUIItem>().sendMessageTarget = this.gameObject;
		button.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = method;
		button.transform.Find("text").GetComponent<TMPro.TMP_Text>().text = ScriptLocalization.Get(term);
	}

	void Play () {
		StartGame("normal");
	}

	void Delve () {
		StartGame("delve");
	}

	void StartGame (string mode) {
		// Not saved here; the Save in CoLoadLevel writes it together with levelToLoad.
		ObscuredPrefs.SetString("gameMode", mode);
		StartCoroutine(CoLoadLevel("GameScene"));
	}

	void Constructed () {
		ObscuredPrefs.SetString("gameMode", "constructed");
		StartCoroutine(CoLoadLevel("ConstructedScene"));
	}

	void Daily () {
		GetComponent<dailyDungeonController>().CheckForDailyDungeon();
	}

	void Builder () {
		ObscuredPrefs.SetBool("startTrader", true);
		StartCoroutine(CoLoadLevel("BuilderSelectionScene"));
	}

	void Quests () {
		StartCoroutine(CoLoadLevel("QuestScene"));
	}

	void Shop () {
		StartCoroutine(CoLoadLevel("ShopScene"));
	}

	void Trophies () {
		StartCoroutine(CoLoadLevel("TrophyScene"));
	}

	void Settings () {
		AudioController.Play("button");
		// With the collider switched off, further clicks on the button do nothing.
		btnSettings.GetComponent<BoxCollider>().enabled = false;
		btnSettings.GetComponent<batController>().Active();
		GameObject menuObj = Instantiate(Resources.Load("settingsMenu")) as GameObject;
		menuObj.transform.parent = GameObject.Find("UI").transform;
		menuObj.transform.localScale = new Vector3(1, 1, 1);
		menuObj.transform.localPosition = new Vector3(0, 1845, 0);
		// The button becomes a child of the menu, so it moves and is destroyed with it.
		btnSettings.transform.parent = menuObj.transform;
	}

	IEnumerator CoLoadLevel (string level) {
		ObscuredPrefs.SetString("levelToLoad", level);
		ObscuredPrefs.Save();
		SceneTransitionManager.Instance.StartCoroutine(SceneTransitionManager.Instance.CoEndScene());
		yield return null;
	}
}
