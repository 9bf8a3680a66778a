/*
 * Drives the dungeon browsing screen. On wake it wires the tk2d buttons to this component's
 * methods by name, localizes the labels, plays the carpet intro and asks the server for the total
 * dungeon count, which then starts the first page load. The new, best and popular tab methods
 * reset the paging state shared through lastDungeonIndex and y, then restart CoOpenSelection,
 * which recolors the tabs, clears old rows and starts CoLoadDungeons. Each loaded page appends
 * rows, plus a load-more row while rows remain on the server. Search swaps to a separate panel
 * that CoSearch fills, and the builder button swaps to the draft panel behind a carpet animation.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using TMPro;
using System;

public class DungeonSelectionController : MonoBehaviour
{

	public GameObject closeBtnSelection;
	public GameObject closeBtnDraft;
	public GameObject builderButton;
	public GameObject builderText;
	public GameObject scrollUI;
	public GameObject newButton;
	public GameObject bestButton;
	public GameObject playedButton;
	public GameObject searchButton;
	public GameObject builderUI;
	public GameObject searchUI;
	public GameObject searchText;
	public GameObject searchInput;
	public GameObject searchSearchButton;
	public GameObject searchBox;
	public GameObject searchErrorText;

	/// <summary>
	/// Last text read from the search input. UpdateInputText refreshes it on every change, and
	/// Search reads it again before using it.
	/// </summary>
	private string searchString;

	public GameObject DraftUI;
	public GameObject BrowseUI;
	public GameObject carpetOverlay;
	public tk2dSpriteAnimator carpetAnimation;

	public Transform UI;

	public GameObject errorText;

	/// <summary>
	/// Key of the active tab. It is sent to the server as the selection parameter, so its values
	/// must match what the server accepts. It starts as "new", so the first click on the new tab
	/// does nothing; the initial list comes from CoGetAmountOfDungeons instead.
	/// </summary>
	private string currentSelection = "new";
	/// <summary>
	/// Number of rows already received for the current tab. It is used as the start offset of the
	/// next page request and reset to 0 on every tab change.
	/// </summary>
	private int lastDungeonIndex;
	/// <summary>
	/// Total count reported by the server. It is compared with lastDungeonIndex to decide whether
	/// the load-more row is shown.
	/// </summary>
	private int amountOfDungeons;

	/// <summary>
	/// The load-more row. It is created on demand and reused across pages, and the Unity null check
	/// recreates it after a tab change destroys it along with the other Content children.
	/// </summary>
	private GameObject selectionLoad;
	/// <summary>
	/// Local y of the next row in Content. It starts at -50 and drops 320 per row, so the third row
	/// sits at -50 - 640 = -690.
	/// </summary>
	private int y = -50;

	void Awake ()
	{
		// tk2dUIItem calls these handlers through SendMessage by name, so renaming any of the
		// target methods silently breaks its button.
		this.closeBtnSelection.GetComponent<tk2dUIItem> ().sendMessageTarget = this.gameObject;
		this.closeBtnSelection.GetComponent<tk2dUIItem> ().SendMessageOnClickMethodName = "Close";

		this.builderButton.GetComponent<tk2dUIItem> ().sendMessageTarget = this.gameObject;
		this.builderButton.GetComponent<tk2dUIItem> ().SendMessageOnClickMethodName = "OpenDraft";

		this.newButton.GetComponent<tk2dUIItem> ().sendMessageTarget = this.gameObject;
		this.newButton.GetComponent<tk2dUIItem> ().SendMessageOnClickMethodName = "OpenNew";
		this.newButton.transform.Find ("text").GetComponent<TMP_Text> ().text = I2.Loc.ScriptLocalization.Get ("selection.new");

		this.bestButton.GetComponent<tk2dUIItem> ().sendMessageTarget = this.gameObject;
		this.bestButton.GetComponent<tk2dUIItem> ().SendMessageOnClickMethodName = "OpenBest";
		this.bestButton.transform.Find ("text").GetComponent<TMP_Text> ().text = I2.Loc.ScriptLocalization.Get ("selection.best");

		this.playedButton.GetComponent<tk2dUIItem> ().sendMessageTarget = this.gameObject;
		this.playedButton.GetComponent<tk2dUIItem> ().SendMessageOnClickMethodName = "OpenPlayed";
		this.playedButton.transform.Find ("text").GetComponent<TMP_Text> ().text = I2.Loc.ScriptLocalization.Get ("selection.popular");

		this.searchButton.GetComponent<tk2dUIItem> ().sendMessageTarget = this.gameObject;
		this.searchButton.GetComponent<tk2dUIItem> ().SendMessageOnClickMethodName = "OpenSearch";
		this.searchButton.transform.Find ("text").GetComponent<TMP_Text> ().text = I2.Loc.ScriptLocalization.Get ("selection.search");

		this.errorText.GetComponent<TMP_Text> ().text = I2.Loc.ScriptLocalization.Get ("selection.load");
		this.builderText.GetComponent<TMP_Text> ().text = I2.Loc.ScriptLocalization.Get ("selection.builder");
		this.builderButton.transform.Find ("text").gameObject.GetComponent<TMP_Text> ().text = I2.Loc.ScriptLocalization.Get ("selection.builder.button");

		// The first page is loaded only after this count arrives, so the load-more decision always
		// has a total to compare against.
		StartCoroutine (this.CoGetAmountOfDungeons ());

		// startTrader marks arrival through the trader intro. Its music is restarted and faded in
		// while the intro track fades out. CoUnload clears the flag later.
		if (ObscuredPrefs.GetBool ("startTrader")) {
			GameObject.Find ("MusicTrader").GetComponent<AudioSource> ().Stop ();
			GameObject.Find ("MusicTrader").GetComponent<AudioSource> ().Play ();
			GameObject.Find ("MusicTrader").GetComponent<sharedAudio> ().FadeIn ();
			GameObject.Find ("Intro").GetComponent<sharedAudio> ().FadeOut ();
		}

		// Started on the transition manager's instance, so that coroutine belongs to that object
		// rather than to this controller.
		SceneTransitionManager.Instance.StartCoroutine (SceneTransitionManager.Instance.CoStartScene ());
		StartCoroutine (this.CoUnload ());

		// On screens with a ratio of 2 or more, the whole UI is lowered by half the offset that
		// UIUtility reports.
		if (UIUtility.GetScreenRatio () >= 2f) {
			this.UI.localPosition = new Vector3 (this.UI.localPosition.x, this.UI.localPosition.y - UIUtility.GetScreenOffset () / 2f, this.UI.localPosition.z);
		}

		bool unlocked = true;
		unlocked = ObscuredPrefs.GetBool ("androidIsUnlocked");
		if (!unlocked) {
			// When the unlock flag is false, the unlock menu opens over the screen at once. The
			// carpet intro below still runs.
			StartCoroutine (this.CoOpenUnlockMenu ("dungeonbuilder"));
		}

		StartCoroutine (this.CoRollOutCarpetStart ());
	}

	/// <summary>
	/// Sets where the carpet starts before rolling it out. After the trader intro it hides the
	/// browse panel, tweens the carpet to y 1042 over 1 second and shows the panel after 1.2
	/// seconds; otherwise it snaps the carpet straight to 1042.
	/// </summary>
	private IEnumerator CoRollOutCarpetStart ()
	{
		if (ObscuredPrefs.GetBool ("startTrader")) {
			this.BrowseUI.SetActive (false);
			yield return new WaitForSeconds (0.2f);
			iTween.MoveTo (this.carpetOverlay, iTween.Hash ("y", 1042, "islocal", true, "time", 1f, "easetype", iTween.EaseType.easeInOutSine));
			yield return new WaitForSeconds (1.2f);
			this.BrowseUI.SetActive (true);
		} else {
			this.carpetOverlay.transform.localPosition = new Vector3 (this.carpetOverlay.transform.localPosition.x, 1042f, this.carpetOverlay.transform.localPosition.z);
		}
		StartCoroutine (this.CoRollOutCarpet ());
	}

	/// <summary>
	/// Tweens the carpet to y 195 with the roll-out animation. After 1 second it shakes the Scaler,
	/// plays a sound and spawns two smoke puffs, then deactivates the overlay so it no longer
	/// covers the panel.
	/// </summary>
	public IEnumerator CoRollOutCarpet ()
	{
		iTween.MoveTo (this.carpetOverlay, iTween.Hash ("y", 195, "islocal", true, "time", 1f, "easetype", iTween.EaseType.easeInQuart));
		this.carpetAnimation.Play ("rollOut");
		yield return new WaitForSeconds (1f);
		StartCoroutine (this.Shake (8f, 0.3f));
		AudioController.Play ("menuAppear");
		for (int i = 0; i < 2; i++) {
			GameObject smokePuff = Instantiate (Resources.Load ("smokePuffFx")) as GameObject;
			smokePuff.transform.parent = GameObject.Find ("UI").transform;
			// The first puff is centered at x -300 and the second at 300, each jittered by a
			// random integer in [-300, 300). The first can therefore land anywhere from -600 to
			// just under 0.
			float posXModifier = -300f;
			if (i == 1) {
				posXModifier = 300f;
			}
			smokePuff.transform.localPosition = new Vector3 (posXModifier + UnityEngine.Random.Range (-300, 300), 100f, -3f);
			smokePuff.transform.localScale = new Vector3 (1f, 1f, 1f);
			// Raises the puff's sorting order so it draws above the menu, and UpdateOrder applies
			// the change.
			smokePuff.GetComponent<SortingLayerExposed> ().order = 50;
			smokePuff.GetComponent<SortingLayerExposed> ().UpdateOrder ();
		}
		this.carpetOverlay.SetActive (false);
	}

	/// <summary>
	/// The overlay is reactivated in the same frame its tween starts, so it is visible while it
	/// moves back to y 1042. The 0.5 second wait matches the tween time before the sound and the
	/// short shake.
	/// </summary>
	public IEnumerator CoRollInCarpet ()
	{
		iTween.MoveTo (this.carpetOverlay, iTween.Hash ("y", 1042, "islocal", true, "time", 0.5f, "easetype", iTween.EaseType.easeInOutQuad));
		this.carpetOverlay.SetActive (true);
		this.carpetAnimation.Play ("rollIn");
		yield return new WaitForSeconds (0.5f);
		AudioController.Play ("menuAppear");
		StartCoroutine (this.Shake (8f, 0.1f));
	}

	/// <summary>
	/// Jitters the Scaler object's local position each frame and then restores the start position
	/// exactly. The start is captured once, so two overlapping shakes can leave the second one's
	/// start as the final position.
	/// </summary>
	private IEnumerator Shake (float magnitude, float duration)
	{
		GameObject anker = GameObject.Find ("Scaler");
		float elapsed = 0.0f;
		Vector3 originalCamPos = anker.transform.localPosition;

		while (elapsed < duration) {

			elapsed += Time.deltaTime;          

			float percentComplete = elapsed / duration;         
			// Full strength for the first 75% of the duration, then a linear fade to zero. At
			// 87.5% the term 4*0.875-3 gives 0.5, so the damper is 0.5 and a magnitude of 8 gives
			// offsets within ±4.
			float damper = 1.0f - Mathf.Clamp (4.0f * percentComplete - 3.0f, 0.0f, 1.0f);

			// map value to [-1, 1]
			float x = UnityEngine.Random.value * 2.0f - 1.0f;
			float y = UnityEngine.Random.value * 2.0f - 1.0f;
			x *= magnitude * damper;
			y *= magnitude * damper; 

			anker.transform.localPosition = new Vector3 (originalCamPos.x + x, originalCamPos.y + y, originalCamPos.z);

			yield return null;
		}

		anker.transform.localPosition = originalCamPos;
	}

	/// <summary>
	/// Disables every collider on objects tagged "button" so nothing behind the menu can be
	/// clicked. After 0.8 seconds it spawns the unlock menu under Scaler at y 1900 and passes it
	/// the type before calling Setup.
	/// </summary>
	private IEnumerator CoOpenUnlockMenu (string type)
	{
		// Every object with this tag must have a BoxCollider, or GetComponent returns null and the
		// loop throws.
		GameObject[] buttons = GameObject.FindGameObjectsWithTag ("button");
		foreach (GameObject button in buttons) {
			button.GetComponent<BoxCollider> ().enabled = false;
		}

		yield return new WaitForSeconds (0.8f);

		GameObject androidUnlockMenu = Instantiate (Resources.Load ("androidUnlockMenu")) as GameObject;
		androidUnlockMenu.transform.parent = GameObject.Find ("Scaler").transform;
		androidUnlockMenu.transform.localScale = new Vector3 (1f, 1f, 1f);
		androidUnlockMenu.transform.localPosition = new Vector3 (0f, 1900f, 1f);
		androidUnlockMenu.GetComponent<androidUnlockMenuController> ().type = type;
		androidUnlockMenu.GetComponent<androidUnlockMenuController> ().Setup ();
		yield return null;
	}

	/// <summary>
	/// Waits 1.6 seconds, longer than the 1.2-second intro wait, before clearing startTrader. Until
	/// then a check of the flag still sees the trader path; afterwards it releases assets left
	/// unused by the previous scene.
	/// </summary>
	private IEnumerator CoUnload ()
	{
		yield return new WaitForSeconds (1.6f);
		ObscuredPrefs.SetBool ("startTrader", false);
		Resources.UnloadUnusedAssets ();
	}

	/// <summary>
	/// Each tab handler ignores clicks on the tab already shown. Otherwise it resets the offset and
	/// the row position before reopening the list, so the new list starts at the top.
	/// </summary>
	private void OpenNew ()
	{
		if (this.currentSelection != "new") {
			this.currentSelection = "new";
			this.lastDungeonIndex = 0;
			this.y = -50;
			StartCoroutine (this.CoOpenSelection ());
		}
	}

	private void OpenBest ()
	{
		if (this.currentSelection != "best") {
			this.currentSelection = "best";
			this.lastDungeonIndex = 0;
			this.y = -50;
			StartCoroutine (this.CoOpenSelection ());
		}
	}

	private void OpenPlayed ()
	{
		if (this.currentSelection != "popular") {
			this.currentSelection = "popular";
			this.lastDungeonIndex = 0;
			this.y = -50;
			StartCoroutine (this.CoOpenSelection ());
		}
	}

	/// <summary>
	/// Unlike the tab handlers, this runs on every click. It hides the scroll list and the builder
	/// panel and shows the search panel. Changing currentSelection here also makes any tab list
	/// response still in flight be dropped by CoLoadDungeons.
	/// </summary>
	private void OpenSearch ()
	{
		this.currentSelection = "search";
		this.scrollUI.SetActive (false);
		this.searchUI.SetActive (true);
		this.builderUI.SetActive (false);

		this.searchInput.GetComponent<tk2dUITextInput> ().SendMessageTarget = this.gameObject;
		this.searchInput.GetComponent<tk2dUITextInput> ().SendMessageOnTextChangeMethodName = "UpdateInputText";

		this.searchSearchButton.GetComponent<tk2dUIItem> ().sendMessageTarget = this.gameObject;
		this.searchSearchButton.GetComponent<tk2dUIItem> ().SendMessageOnClickMethodName = "Search";

		this.searchText.GetComponent<TMP_Text> ().text = I2.Loc.ScriptLocalization.Get ("search.toptext");

		GameObject[] buttons = new GameObject[] { this.newButton, this.playedButton, this.bestButton, this.searchButton };
		Color32 active = new Color32 (255, 255, 255, 255);
		Color32 inactive = new Color32 (125, 50, 50, 0);
		Color32 activeText = new Color32 (45, 32, 25, 255);
		Color32 inactiveText = new Color32 (204, 181, 90, 255);


		foreach (GameObject button in buttons) {
			if (button != this.searchButton) {
				button.GetComponent<tk2dSlicedSprite> ().color = inactive;
				button.transform.Find ("text").gameObject.GetComponent<TMP_Text> ().color = inactiveText;
				// The icon child is optional here and checked before use. CoOpenSelection instead
				// requires an icon on every tab button.
				if (button.transform.Find ("icon")) {
					button.transform.Find ("icon").gameObject.GetComponent<tk2dSprite> ().color = inactiveText;
				}
			} else {
				button.GetComponent<tk2dSlicedSprite> ().color = active;
				button.transform.Find ("text").gameObject.GetComponent<TMP_Text> ().color = activeText;
				if (button.transform.Find ("icon")) {
					button.transform.Find ("icon").gameObject.GetComponent<tk2dSprite> ().color = activeText;
				}
			}
		}
	}

	private void UpdateInputText ()
	{
		this.searchString = this.searchInput.GetComponent<tk2dUITextInput> ().Text;
	}

	private void Search ()
	{
		this.searchString = this.searchInput.GetComponent<tk2dUITextInput> ().Text;

		// An empty input does nothing. Otherwise the search button's collider stays disabled until
		// CoSearch reaches one of its outcome branches, which blocks parallel searches.
		if (!string.IsNullOrEmpty (this.searchString)) {
			print (this.searchString);
			this.searchText.GetComponent<TMP_Text> ().text = string.Empty;
			StartCoroutine (this.CoSearch ());
			this.searchSearchButton.GetComponent<BoxCollider> ().enabled = false;
			this.searchErrorText.GetComponent<TMP_Text> ().text = I2.Loc.ScriptLocalization.Get ("search.search");
		}
	}

	/// <summary>
	/// Clears earlier results, checks connectivity, then queries the search endpoint with the
	/// URL-escaped text. Each result row gets a selectionItem under searchBox, starting at y -90
	/// and stepping down by 320. Every outcome branch re-enables the search button, and the error
	/// line shows either nothing, a no-result message or a failure message.
	/// </summary>
	private IEnumerator CoSearch ()
	{
		foreach (Transform child in this.searchBox.transform) {
			GameObject.Destroy (child.gameObject);
		}

		bool InternetConnectivity = false;

		// No reachable network skips the probe. Otherwise a test request counts as connected only
		// when it finishes without an error string.
		if (Application.internetReachability == NetworkReachability.NotReachable) {
			Debug.Log ("no network");
		} else {
			WWW www = new WWW ("http://www.google.com");
			yield return www;
			try {
				if (!string.IsNullOrEmpty (www.error)) {
					InternetConnectivity = false;
				} else {
					InternetConnectivity = true;
				}
			} catch {
				InternetConnectivity = false;
			}
		}

		if (InternetConnectivity) {
			string url = "http://www.backend.example/CardCrawl/dungeons/search.php?dungeonID=" + WWW.EscapeURL (searchString);
			WWW www = new WWW (url);
			yield return www;
			print (www.text);
			if (www.text != "error" && www.error == null) {
				string jsonString = www.text;
				print (jsonString);
				// Expected shape: an object whose "dungeons" list holds groups, each with a
				// "dungeon" list of rows. Every row field is a string, and the numeric ones go
				// through int.Parse.
				var outer = MiniJSON.Json.Deserialize (jsonString) as Dictionary<string, object>;
				object o;
				List<object> JSONdungeons = new List<object> ();
				if (outer.TryGetValue ("dungeons", out o)) {
					JSONdungeons = (List<object>)o;
				}
				int x = 50;
				int y = -90;
				if (JSONdungeons.Count > 0) {
					this.errorText.GetComponent<TMP_Text> ().text = string.Empty;
					foreach (var dungeon in JSONdungeons) {
						var group = dungeon as Dictionary<string, object>;
						foreach (var item in group["dungeon"] as List<object>) {
							var row = item as Dictionary<string, object>;
							string ID = (string)row ["ID"];
							string name = (string)row ["name"];
							string creator = (string)row ["creator"];
							string cards = (string)row ["cards"];
							int player = int.Parse ((string)row ["player"]);
							int totalcards = int.Parse ((string)row ["totalcards"]);
							int rating = int.Parse ((string)row ["rating"]);
							int plays = int.Parse ((string)row ["plays"]);

							GameObject dungeonPrefab = Instantiate (Resources.Load ("selectionItem")) as GameObject;
							dungeonPrefab.transform.parent = this.searchBox.transform;
							dungeonPrefab.transform.localPosition = new Vector3 (x, y, 0f);
							selectionItemController selectioncontroller = dungeonPrefab.GetComponent<selectionItemController> ();
							selectioncontroller.ID = ID;
							selectioncontroller.dungeonName = name;
							selectioncontroller.creator = creator;
							selectioncontroller.cards = cards;
							selectioncontroller.player = player;
							selectioncontroller.totalcards = totalcards;
							selectioncontroller.rating = rating;
							selectioncontroller.plays = plays;
							selectioncontroller.Setup ();
							y -= 320;
							// This also advances the offset shared with tab paging. Every tab
							// handler resets it to 0 before its next list load.
							this.lastDungeonIndex++;
						}
					}
					this.searchSearchButton.GetComponent<BoxCollider> ().enabled = true;
					this.searchErrorText.GetComponent<TMP_Text> ().text = string.Empty;
				} else {
					this.searchErrorText.GetComponent<TMP_Text> ().text = I2.Loc.ScriptLocalization.Get ("search.error");
					this.searchSearchButton.GetComponent<BoxCollider> ().enabled = true;
				}
			} else {
				this.searchErrorText.GetComponent<TMP_Text> ().text = I2.Loc.ScriptLocalization.Get ("search.fail");
				this.searchSearchButton.GetComponent<BoxCollider> ().enabled = true;
			}
		} else {
			this.searchErrorText.GetComponent<TMP_Text> ().text = I2.Loc.ScriptLocalization.Get ("search.fail");
			this.searchSearchButton.GetComponent<BoxCollider> ().enabled = true;
		}
	}

	/// <summary>
	/// The four tabs are recolored so that only the current one is highlighted, and every button
	/// must have text and icon children. The scroll content is reset to the top and the list load
	/// is started before the old rows are destroyed. The load yields on its request first, so the
	/// destruction happens before any new row is added.
	/// </summary>
	private IEnumerator CoOpenSelection ()
	{
		GameObject[] buttons = new GameObject[] { this.newButton, this.playedButton, this.bestButton, this.searchButton };
		Color32 active = new Color32 (255, 255, 255, 255);
		Color32 inactive = new Color32 (125, 50, 50, 0);
		Color32 activeText = new Color32 (45, 32, 25, 255);
		Color32 inactiveText = new Color32 (204, 181, 90, 255);

		this.errorText.GetComponent<TMP_Text> ().text = I2.Loc.ScriptLocalization.Get ("selection.load");

		this.scrollUI.SetActive (true);
		this.searchUI.SetActive (false);
		this.builderUI.SetActive (true);

		foreach (Transform child in this.searchBox.transform) {
			GameObject.Destroy (child.gameObject);
		}

		this.scrollUI.transform.Find ("Content").transform.localPosition = new Vector3 (0, 0, this.scrollUI.transform.Find ("Content").transform.localPosition.z);

		switch (this.currentSelection) {
		case "new":
			foreach (GameObject button in buttons) {
				if (button != this.newButton) {
					button.GetComponent<tk2dSlicedSprite> ().color = inactive;
					button.transform.Find ("text").gameObject.GetComponent<TMP_Text> ().color = inactiveText;
					button.transform.Find ("icon").gameObject.GetComponent<tk2dSprite> ().color = inactiveText;
				} else {
					button.GetComponent<tk2dSlicedSprite> ().color = active;
					button.transform.Find ("text").gameObject.GetComponent<TMP_Text> ().color = activeText;
					button.transform.Find ("icon").gameObject.GetComponent<tk2dSprite> ().color = activeText;
				}
			}
			StartCoroutine (this.CoLoadDungeons ());
			break;
		case "best":
			foreach (GameObject button in buttons) {
				if (button != this.bestButton) {
					button.GetComponent<tk2dSlicedSprite> ().color = inactive;
					button.transform.Find ("text").gameObject.GetComponent<TMP_Text> ().color = inactiveText;
					button.transform.Find ("icon").gameObject.GetComponent<tk2dSprite> ().color = inactiveText;
				} else {
					button.GetComponent<tk2dSlicedSprite> ().color = active;
					button.transform.Find ("text").gameObject.GetComponent<TMP_Text> ().color = activeText;
					button.transform.Find ("icon").gameObject.GetComponent<tk2dSprite> ().color = activeText;
				}
			}
			StartCoroutine (this.CoLoadDungeons ());
			break;
		case "popular":
			foreach (GameObject button in buttons) {
				if (button != this.playedButton) {
					button.GetComponent<tk2dSlicedSprite> ().color = inactive;
					button.transform.Find ("text").gameObject.GetComponent<TMP_Text> ().color = inactiveText;
					button.transform.Find ("icon").gameObject.GetComponent<tk2dSprite> ().color = inactiveText;
				} else {
					button.GetComponent<tk2dSlicedSprite> ().color = active;
					button.transform.Find ("text").gameObject.GetComponent<TMP_Text> ().color = activeText;
					button.transform.Find ("icon").gameObject.GetComponent<tk2dSprite> ().color = activeText;
				}
			}
			StartCoroutine (this.CoLoadDungeons ());
			break;
		}

		// The load-more row is a Content child too, so it is destroyed here and later recreated by
		// the null check in CoLoadDungeons.
		foreach (Transform child in this.scrollUI.transform.Find ("Content")) {
			GameObject.Destroy (child.gameObject);
		}

		yield return null;
	}

	/// <summary>
	/// Fetches the total row count after the same connectivity probe used by the search. On success
	/// it starts the first page load. A body that is not a number makes int.Parse throw, which ends
	/// this coroutine with no page load and no error text.
	/// </summary>
	private IEnumerator CoGetAmountOfDungeons ()
	{
		bool InternetConnectivity = false;

		if (Application.internetReachability == NetworkReachability.NotReachable) {
			Debug.Log ("no network");
		} else {
			WWW www = new WWW ("http://www.google.com");
			yield return www;
			try {
				if (!string.IsNullOrEmpty (www.error)) {
					InternetConnectivity = false;
				} else {
					InternetConnectivity = true;
				}
			} catch {
				InternetConnectivity = false;
			}
		}

		if (InternetConnectivity) {
			string url = "http://www.backend.example/CardCrawl/dungeons/getAmountOfDungeons.php";
			WWW www = new WWW (url);
			yield return www;
			if (www.text != "error" && www.error == null) {
				this.amountOfDungeons = int.Parse (www.text);
				StartCoroutine (this.CoLoadDungeons ());
			} else {
				this.errorText.GetComponent<TMP_Text> ().text = I2.Loc.ScriptLocalization.Get ("selection.fail");
			}
		} else {
			this.errorText.GetComponent<TMP_Text> ().text = I2.Loc.ScriptLocalization.Get ("selection.fail");
		}
	}

	/// <summary>
	/// Requests one page for the current tab at the current offset. The tab and offset are captured
	/// before the request so the reply can be matched to the state it was made for.
	/// </summary>
	private IEnumerator CoLoadDungeons ()
	{
		string url = "http://www.backend.example/CardCrawl/dungeons/getDungeons.php?selection=" + this.currentSelection + "&start=" + this.lastDungeonIndex;
		string selection = this.currentSelection;
		int start = this.lastDungeonIndex;

		WWW www = new WWW (url);
		yield return www;
		// an answer for another tab, or for a page already shown
		if (selection != this.currentSelection || start != this.lastDungeonIndex) {
			yield break;
		}
		if (www.text != "error" && www.error == null) {
			string jsonString = www.text;
			var outer = MiniJSON.Json.Deserialize (jsonString) as Dictionary<string, object>;
			object o;
			List<object> JSONdungeons = new List<object> ();
			if (outer.TryGetValue ("dungeons", out o)) {
				JSONdungeons = (List<object>)o;
			}
			int x = 50;
			if (JSONdungeons.Count > 0) {
				this.errorText.GetComponent<TMP_Text> ().text = string.Empty;
				foreach (var dungeon in JSONdungeons) {
					var group = dungeon as Dictionary<string, object>;
					foreach (var item in group["dungeon"] as List<object>) {
						var row = item as Dictionary<string, object>;
						string ID = (string)row ["ID"];
						string name = (string)row ["name"];
						string creator = (string)row ["creator"];
						string cards = (string)row ["cards"];
						int player = int.Parse ((string)row ["player"]);
						int totalcards = int.Parse ((string)row ["totalcards"]);
						int rating = int.Parse ((string)row ["rating"]);
						int plays = int.Parse ((string)row ["plays"]);

						GameObject dungeonPrefab = Instantiate (Resources.Load ("selectionItem")) as GameObject;
						dungeonPrefab.transform.parent = this.scrollUI.transform.Find ("Content").transform;
						// Rows are placed at the shared y, so each page continues below the
						// previous one instead of restarting at the top.
						dungeonPrefab.transform.localPosition = new Vector3 (x, this.y, 0f);
						selectionItemController selectioncontroller = dungeonPrefab.GetComponent<selectionItemController> ();
						selectioncontroller.ID = ID;
						selectioncontroller.dungeonName = name;
						selectioncontroller.creator = creator;
						selectioncontroller.cards = cards;
						selectioncontroller.player = player;
						selectioncontroller.totalcards = totalcards;
						selectioncontroller.rating = rating;
						selectioncontroller.plays = plays;
						selectioncontroller.Setup ();
						this.y -= 320;
						this.lastDungeonIndex++;
					}
				}
				// Example: with a total of 25 and a first page of 10 rows, the offset becomes 10
				// and y becomes -50 - 3200 = -3250. The load-more row moves to -3250, right below
				// the last row, and its click calls LoadMore by name.
				if (this.lastDungeonIndex < this.amountOfDungeons) {
					if (this.selectionLoad == null) {
						this.selectionLoad = Instantiate (Resources.Load ("selectionLoad")) as GameObject;
						this.selectionLoad.transform.parent = this.scrollUI.transform.Find ("Content").transform;
						this.selectionLoad.transform.localPosition = new Vector3 (x, this.y, 0f);
						this.selectionLoad.transform.Find ("loadButton").GetComponent<tk2dUIItem> ().sendMessageTarget = this.gameObject;
						this.selectionLoad.transform.Find ("loadButton").GetComponent<tk2dUIItem> ().SendMessageOnClickMethodName = "LoadMore";
					} else {
						this.selectionLoad.transform.localPosition = new Vector3 (x, this.y, 0f);
					}
				} else {
					Destroy (this.selectionLoad);
				}
				// The scrollable length is recalculated after rows are added so the new rows can
				// be scrolled into view.
				this.scrollUI.GetComponent<tk2dUIScrollableArea> ().CalculateContentLength (40);
			} else {
				// An empty page also leaves the load-more row as it was.
				this.errorText.GetComponent<TMP_Text> ().text = I2.Loc.ScriptLocalization.Get ("selection.empty");
			}
		} else {
			this.errorText.GetComponent<TMP_Text> ().text = I2.Loc.ScriptLocalization.Get ("selection.fail");
		}
	}

	/// <summary>
	/// Reads the shared offset and tab when called, so it loads the page that follows the rows
	/// already shown.
	/// </summary>
	private void LoadMore ()
	{
		StartCoroutine (this.CoLoadDungeons ());
	}

	/// <summary>
	/// Fades out the trader music and stores StartScene as the level to load with the intro
	/// animation turned off. The scene end is started on the transition manager, which handles the
	/// switch from there.
	/// </summary>
	private void Close ()
	{
		GameObject.Find ("MusicTrader").GetComponent<sharedAudio> ().FadeOut ();

		ObscuredPrefs.SetBool ("startAnimation", false);
		ObscuredPrefs.SetString ("levelToLoad", "StartScene");

		SceneTransitionManager.Instance.StartCoroutine (SceneTransitionManager.Instance.CoEndScene ());
	}

	private void OpenDraft ()
	{
		bool unlocked = true;
		unlocked = ObscuredPrefs.GetBool ("androidIsUnlocked");
		if (!unlocked) {
			StartCoroutine (this.CoOpenUnlockMenu ("dungeonbuilder"));
		} else {
			StartCoroutine (this.CoOpenDraft ());
		}
	}

	/// <summary>
	/// Waits 0.6 seconds, just past the 0.5-second roll-in, so the panels swap while the carpet
	/// covers them. The close buttons are swapped with the panels before the carpet rolls out
	/// again.
	/// </summary>
	private IEnumerator CoOpenDraft ()
	{
		StartCoroutine (CoRollInCarpet ());
		yield return new WaitForSeconds (0.6f);
		this.BrowseUI.SetActive (false);
		this.DraftUI.SetActive (true);
		this.closeBtnSelection.SetActive (false);
		this.closeBtnDraft.SetActive (true);
		StartCoroutine (CoRollOutCarpet ());
	}

	/// <summary>
	/// Blocks all tagged buttons so no other click can start a second transition. It then stores
	/// and saves the target level before starting the scene end, so the stored value is already
	/// written when the transition runs.
	/// </summary>
	private IEnumerator CoLoadLevel (string level)
	{
		GameObject[] buttons = GameObject.FindGameObjectsWithTag ("button");
		foreach (GameObject button in buttons) {
			button.GetComponent<BoxCollider> ().enabled = false;
		}

		ObscuredPrefs.SetString ("levelToLoad", level);
		ObscuredPrefs.Save ();

		SceneTransitionManager.Instance.StartCoroutine (SceneTransitionManager.Instance.CoEndScene ());

		yield return null;
	}
}
