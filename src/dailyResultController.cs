/*
 * Drives the end screen of a daily dungeon run. Set result, finalScore and specialCardsUsed before
 * calling StartResult. StartResult places the panel, fills its texts and five card icons, and
 * wires the quit and share buttons. It then starts CoCheckHighscore and CoDisplay side by side,
 * and on a win it adds gold and one win to the stored totals. CoCheckHighscore tests the
 * connection, uploads the score and chains into CoLoadHighscore, which builds a scrolling list of
 * winning entries and then fetches the player's own rank. The stored fixedDailyTime string is
 * parsed in several places and must hold a date that Convert.ToDateTime accepts.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using Holoville.HOTween;
using TMPro;

public class dailyResultController : MonoBehaviour {

	public string result;
	public int finalScore;
	public string[] specialCardsUsed;
	public GameObject content;
	public GameObject topText;
	public GameObject stateText;
	public GameObject errorText;
	public GameObject button;
	public GameObject buttonTweet;
	public GameObject userScoreItem;
	public GameObject userScore;
	public GameObject userName;
	public GameObject userRank;
	/// <summary>
	/// StartResult reads the first five entries of both this array and specialCardsUsed, so each
	/// needs at least five elements.
	/// </summary>
	public GameObject[] cardIcons;

	/// <summary>
	/// EnableLoadOverlay creates this only when it is absent, and CoDisableLoadOverlay destroys it
	/// after fading it out.
	/// </summary>
	private GameObject overlay;
	private gameController GC;

	//START RESULT
	public void StartResult(){

		//prep GFX
		gameObject.transform.localPosition = new Vector3(0,660,0);

		GC = GameObject.Find("GameController").GetComponent<gameController>();

		//get menutype
		gameObject.name = "dailyResultMenu";

		//add top text
		DateTime fixedDailyTime = new DateTime();
		// A stored value that does not parse as a date throws here, and the rest of StartResult
		// does not run.
		fixedDailyTime = Convert.ToDateTime(ObscuredPrefs.GetString("fixedDailyTime"));
		topText.GetComponent<TMP_Text>().text = I2.Loc.ScriptLocalization.Get("result.topText") + " - " + fixedDailyTime.ToString("dd/MM/yyyy");

		//add used card icons
		for(int i = 0; i < 5; i++){
			cardIcons[i].GetComponent<tk2dSprite>().SetSprite(specialCardsUsed[i]);
		}

		//add buttons
		button.transform.Find("text").GetComponent<TMP_Text>().text = I2.Loc.ScriptLocalization.Get("pause.quit");
		button.GetComponent<tk2dUIItem>().sendMessageTarget = gameObject;
		button.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "QuitGame";
		buttonTweet.GetComponent<tk2dUIItem>().sendMessageTarget = gameObject;
		buttonTweet.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "Tweet";	
		buttonTweet.transform.Find("text").gameObject.GetComponent<TMP_Text>().text = I2.Loc.ScriptLocalization.Get("result.share");

		// On a loss the share button is hidden and the quit button moves to x 0, keeping its y and
		// z.
		if(result != "win"){
			buttonTweet.SetActive(false);
			button.transform.localPosition = new Vector3(0,button.transform.localPosition.y,button.transform.localPosition.z);
		}

		//add end text
		if(result != "win"){
			// On a loss the state text ends with the current count of GC.deck.
			stateText.GetComponent<TMP_Text>().text = I2.Loc.ScriptLocalization.Get("result.dailyLose") + GC.deck.Count;
		}

		//get highscores for this pack

		StartCoroutine(CoCheckHighscore());
		

		StartCoroutine(CoDisplay());

		//update stats
		if(result == "win"){
			int goldBonus = 0;
			// The bonus is twice each point above 54. A score of 60 gives (60 - 54) * 2 = 12
			// bonus, so totalGold grows by 72. A score of 54 or less adds only the score.
			if(finalScore > 54){
				goldBonus = (finalScore - 54);
				goldBonus = (goldBonus * 2);
			}
			ObscuredPrefs.SetInt("totalGold",(ObscuredPrefs.GetInt("totalGold") + finalScore + goldBonus));
			ObscuredPrefs.SetInt("totalWins",(ObscuredPrefs.GetInt("totalWins") + 1));
			
			ObscuredPrefs.Save();
		}

	}
	
	void Tweet(){
		StartCoroutine(CoTweet());
	}

	/// <summary>
	/// Asks the server for a share image built from the score and the date, then opens the Android
	/// share intent with a fixed text.
	/// </summary>
	IEnumerator CoTweet(){
		//done result tweet
		string imageString = "?score=";
		imageString += finalScore.ToString();
		DateTime fixedDailyTime = new DateTime();
		fixedDailyTime = Convert.ToDateTime(ObscuredPrefs.GetString("fixedDailyTime"));
		imageString += "&date=";
		imageString += fixedDailyTime.ToString("dd.MM.yy");

		string url = "http://www.studio.example/CardCrawlTwitterImageDaily/index.php" + imageString;
		WWW www = new WWW(url);
		yield return www;
		// If the image request fails, nothing is shared.
		if (String.IsNullOrEmpty(www.error)){
			
			int height = www.texture.height;
			int width = www.texture.width;

			string shareText = "I survived todays Daily Dungeon and collected " + finalScore + " gold in @CardCrawl! #CCDaily" + fixedDailyTime.ToString("ddMMyy") + " www.game.example";
			
			// An 8 by 8 texture is treated as having no image, so only the text is shared.
			if(height == 8 && width == 8){
				AndroidSocialGate.StartShareIntent("Card Crawl", shareText, string.Empty);
			} else {
				//share result
				AndroidSocialGate.StartShareIntent("Card Crawl", shareText, www.texture, string.Empty);
			}
		}
		yield return null;
	}

	//window open anim
	void EnableLoadOverlay(){
		// This guard stops repeated calls from stacking a second overlay.
		if(!overlay){
			//get overlay and add it to stage. set parent to prevent stage extension
			overlay = Instantiate(Resources.Load("loadOverlay")) as GameObject;
			overlay.transform.parent = GameObject.Find("tk2dCamera/Anchor (UpperCenter)").transform;
			overlay.transform.localPosition = new Vector3(0,0,-2);
			
			//fade in overlay
			tk2dSlicedSprite sliceSprite = overlay.GetComponent<tk2dSlicedSprite>();
			sliceSprite.SortingOrder = 99;
			sliceSprite.color = new Color32(0, 0, 0, 0);
			// Fades the overlay's alpha from 0 to 0.5 over 0.2 seconds.
			HOTween.To(sliceSprite, 0.2f, new TweenParms().Prop("color",new Color(sliceSprite.color.b,sliceSprite.color.g,sliceSprite.color.b,0.5f)));
		}
	}
	
	//window close
	void DisableLoadOverlay(){
		StartCoroutine(CoDisableLoadOverlay());
	}
	IEnumerator CoDisableLoadOverlay() {
		if(overlay){
			tk2dSlicedSprite overlayComp = overlay.GetComponent<tk2dSlicedSprite>();
			HOTween.To(overlayComp, 0.2f, new TweenParms().Prop("color",new Color(overlayComp.color.b,overlayComp.color.g,overlayComp.color.b,0)));
			// Waits for the 0.2 s fade-out to finish before destroying the overlay.
			yield return new WaitForSeconds(0.2f);
			Destroy(overlay);
		}
	}
	/// <summary>
	/// The quit button calls this through the tk2d message set up in StartResult. It clears
	/// startAnimation, cross-fades the music when music is on, and hands off to the scene
	/// transition.
	/// </summary>
	public void QuitGame(){
		ObscuredPrefs.SetBool("startAnimation",false);
		
		if(ObscuredPrefs.GetBool("music")){
			GameObject.Find("TaverneAtmo").GetComponent<sharedAudio>().FadeIn();
			GameObject.Find("MusicGame").GetComponent<sharedAudio>().FadeTo(0.2f);
		}
		StartCoroutine(CoLoadSceneGame("StartScene"));
	}
	
	//load scene
	IEnumerator CoLoadSceneGame(string scene){

		// The scene name is saved before CoEndScene starts, so it is already stored when the
		// transition begins.
		ObscuredPrefs.SetString("levelToLoad",scene);
		ObscuredPrefs.Save();

		// Started on the transition manager rather than here, so the coroutine does not depend on
		// this object staying alive.
		SceneTransitionManager.Instance.StartCoroutine(SceneTransitionManager.Instance.CoEndScene());

		yield return null;
	}


	//finish
	IEnumerator CoDisplay(){
		
		//finish up
		AudioController.Play("menuAppear");
		// Bounces from the y 660 set in StartResult down to y -1320 over one second.
		iTween.MoveTo(gameObject,iTween.Hash("y",-1320,"islocal",true,"easeType","easeOutBounce","time",1f));
		yield return new WaitForSeconds(0.4f);
		
		//show smokefx
		for(int i = 0; i < 2; i++){
			GameObject smokePuff = Instantiate(Resources.Load("smokePuffFx")) as GameObject;
			smokePuff.transform.parent = GameObject.Find("Scaler").transform;
			float sider = -300;
			if(i == 1){
				sider = 300;
			}
			// The two puffs sit at x -300 and x 300, each shifted by Random.Range(-200,200), at y
			// -1900.
			smokePuff.transform.localPosition = new Vector3(sider + UnityEngine.Random.Range(-200,200),-1900,1);
			smokePuff.transform.localScale = new Vector3(1f,1f,1f);
			
			//get next sorting layer
			smokePuff.GetComponent<SortingLayerExposed>().order = GC.GetNextHighestSortLayer() + 14;
			smokePuff.GetComponent<SortingLayerExposed>().UpdateOrder();
			
			yield return new WaitForSeconds(0.4f);
		}
	}

	IEnumerator CoCheckHighscore(){
		// A real request to a website tests the connection, because reachability alone does not
		// show that requests succeed. Any request error or exception counts as no connection.
		bool InternetConnectivity = false;
		if(Application.internetReachability == NetworkReachability.NotReachable){
			//no internet 
			InternetConnectivity = false;
		}
		else {
			//yes internet
			WWW www = new WWW("http://www.google.com/");
			yield return www;
			try {
				if(!string.IsNullOrEmpty(www.error)){
					InternetConnectivity = false;
				} else {
					InternetConnectivity = true;
				}
			} catch {
				InternetConnectivity = false;
			}
		}
		if(InternetConnectivity){
			//upload highscore
			DateTime fixedDailyTime = new DateTime();
			fixedDailyTime = Convert.ToDateTime(ObscuredPrefs.GetString("fixedDailyTime"));
			string url = string.Empty;
			// The date is sent unpadded as year-month-day. The username is URL-escaped and the ID
			// is sent as stored.
			url = "http://studio.example/CardCrawl/Daily/insertDailyDeckHighscore.php?id=" + ObscuredPrefs.GetString("ID") + "&username=" + WWW.EscapeURL(ObscuredPrefs.GetString("username")) + "&score=" + finalScore + "&date=" + fixedDailyTime.Year + "-" + fixedDailyTime.Month + "-" + fixedDailyTime.Day + "&result=" + result;
			// The score is stored locally as dailyHighscore before the upload, whatever the
			// upload's outcome.
			ObscuredPrefs.SetInt("dailyHighscore",finalScore);
			ObscuredPrefs.Save();
			
			//uploadscore
			WWW www = new WWW(url);
			yield return www;
			
			//load highscore
			StartCoroutine(CoLoadHighscore());
		} else {
			print("no internet");
			//no internet display error
			errorText.GetComponent<TMP_Text>().text = I2.Loc.ScriptLocalization.Get("trophy.loadfail");
		}
	}

	/// <summary>
	/// Fetches the day's board, builds one row for each winning entry, then fetches the player's
	/// own rank if this run was a win.
	/// </summary>
	IEnumerator CoLoadHighscore(){
		DateTime fixedDailyTime = new DateTime();
		fixedDailyTime = Convert.ToDateTime(ObscuredPrefs.GetString("fixedDailyTime"));
		string url = "http://studio.example/CardCrawl/Daily/getDailyDeckHighscore.php?year=" + fixedDailyTime.Year + "&month=" + fixedDailyTime.Month + "&day=" + fixedDailyTime.Day;
		WWW www = new WWW(url);
		yield return www;
		bool highscoresEmpty = false;
		if (www.error == null){
			Dictionary<string, object> dict = ( MiniJSON.Json.Deserialize(www.text) as Dictionary<string, object> );
			List<object> allUsersPlayingApp = new List<object>();
			object allData;
			// A reply without a highscores key leaves the list empty, which leads to the daily
			// error text.
			if (dict.TryGetValue("highscores", out allData)){
				allUsersPlayingApp = (List<object>)allData;
			}
			if(allUsersPlayingApp.Count > 0){
				errorText.GetComponent<TMP_Text>().text = string.Empty;
				// Rows sit at x 84 and step down 130 units each: the first at y 0, the second at
				// -130, the third at -260.
				int spread = 84;
				int contentY = 0;
				int rankCount = 1;
				bool hasMark = false;
				GameObject highscoreRowDivider = null;
				foreach (object objScores in allUsersPlayingApp) {
					Dictionary<string, object> scoreData = (Dictionary<string, object>)objScores;
					// Non-win entries get no row and take no rank number, so the ranks count wins
					// only.
					if((string)scoreData["result"] != "win"){
						continue;
					}
					GameObject highscoreRow = (GameObject)Instantiate(Resources.Load("dailyResultListItem"));
					highscoreRow.transform.parent = content.transform;
					highscoreRow.transform.localScale = new Vector3(1f,1f,1f);
					highscoreRow.transform.localPosition = new Vector3(spread,contentY,0f);
					
					highscoreRow.transform.Find("userRank").GetComponent<TMP_Text>().text = rankCount.ToString();
					highscoreRow.transform.Find("userScore").GetComponent<TMP_Text>().text = (string)scoreData["score"];
					highscoreRow.transform.Find("userName").GetComponent<TMP_Text>().text = (string)scoreData["username"];
					highscoreRowDivider = highscoreRow.transform.Find("divider").gameObject;

					contentY-=(130);
					rankCount++;
					hasMark = true;
					// rankCount has already gone up by one here, so rows 1, 3 and 5 (rankCount 2,
					// 4, 6) hide their background and the other rows keep it.
					if((rankCount % 2) == 0){
						highscoreRow.transform.Find("rowBg").gameObject.SetActive(false);
					}
				}

				// Only the divider of the last row is removed, because this variable holds the
				// most recent row's divider.
				if(highscoreRowDivider != null){
					Destroy(highscoreRowDivider);
				}

				//prevent the scrollable area from behaving weirdly by calling CalculateContentLength after instantiating new objects into the scrollable area
				if(rankCount > 1){
					GameObject.Find("ScrollableArea_Vertical").GetComponent<tk2dUIScrollableArea>().CalculateContentLength();
				}

				// The board had entries, but none of them was a win.
				if(!hasMark){
					errorText.GetComponent<TMP_Text>().text = I2.Loc.ScriptLocalization.Get("trophy.daily.noscore");
				}

			}
			else {
				errorText.GetComponent<TMP_Text>().text = I2.Loc.ScriptLocalization.Get("trophy.daily.error");
				highscoresEmpty = true;
			}

			// The player's own rank is requested only for a won run and a non-empty board.
			if(!highscoresEmpty){
				if(result == "win"){

					url = "http://studio.example/CardCrawl/Daily/getDailyDeckUserScore.php?id=" + ObscuredPrefs.GetString("ID") + "&year=" + fixedDailyTime.Year + "&month=" + fixedDailyTime.Month + "&day=" + fixedDailyTime.Day;
					//load user highscore
					www = new WWW(url);
					yield return www;
					if (www.error == null){

						dict = ( MiniJSON.Json.Deserialize(www.text) as Dictionary<string, object> );
						allUsersPlayingApp = new List<object>();
						if (dict.TryGetValue("playerScore", out allData)){
							allUsersPlayingApp = (List<object>)allData;
						}

						foreach (object objScores in allUsersPlayingApp) {
							Dictionary<string, object> playerScore = (Dictionary<string, object>)objScores;

							// stateText is cleared for every returned entry, including entries
							// skipped as non-wins.
							stateText.GetComponent<TMP_Text>().text = string.Empty;
							if((string)playerScore["result"] != "win"){
								continue;
							}

							userScoreItem.SetActive(true);
							userRank.GetComponent<TMP_Text>().text = (string)playerScore["rank"];
							userScore.GetComponent<TMP_Text>().text = (string)playerScore["score"];
							userName.GetComponent<TMP_Text>().text = (string)playerScore["username"];
						}
					}
				}
			}

		}
		else {
			print ("No scores");
			// A failed board request shows the daily error text.
			errorText.GetComponent<TMP_Text>().text = I2.Loc.ScriptLocalization.Get("trophy.daily.error");
		}
	}
}
