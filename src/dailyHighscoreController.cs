/*
 * Shows the daily-deck highscore list for the server's current date. StartResult dims the screen
 * with an overlay and starts CoGetSeverTime, which checks connectivity and reads the server time,
 * then either slides the menu in through CoDisplay or raises an error panel through
 * CoStopHighscoreMenu. CoDisplay leads to CoCheckHighscore and CoLoadHighscore, which fetch the
 * day's winning scores and this player's own entry as JSON and fill the list and the user row.
 * Tagged button colliders are disabled while the menu or error panel is up and re-enabled by
 * HideOverlay, CoClose or CoCloseDailyError; closing either way destroys this object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using MiniJSON;
using System;
using System.Text;
using TMPro;
using SWS;
using Holoville.HOTween;
using CodeStage.AntiCheat.ObscuredTypes;

public class dailyHighscoreController : MonoBehaviour {

	public string result;
	public int finalScore;
	public string[] specialCardsUsed;
	public GameObject content, bottomMask, topText, timeText, stateText, errorText, button, userScoreItem, userScore, userName, userRank;
	public GameObject[] cardIcons;
	private GameObject overlay, dailyErrorMenu;
	/// <summary>
	/// Date read from the server in CoGetSeverTime; both requests in CoLoadHighscore build their
	/// year, month and day parameters from it, so they must run after it is set.
	/// </summary>
	DateTime serverTime;
	private gameController GC;

	/// <summary>
	/// Entry point, called once after instantiation. Renames the object, parks it at y 660 (the
	/// same height CoClose slides it back to) and hides the user row until CoLoadHighscore finds a
	/// winning entry for this player.
	/// </summary>
	public void StartResult(){
		
		this.gameObject.name = "dailyHighscoreMenu";
		this.gameObject.transform.localPosition = new Vector3(0,660,-3);
		userScoreItem.SetActive(false);
		LoadOverlay();
		StartCoroutine(CoGetSeverTime());
	}

	/// <summary>
	/// Reachability only reports whether a network is configured, so a real request to a public
	/// page confirms access; any error or exception counts as offline.
	/// </summary>
	IEnumerator CoGetSeverTime(){
		bool InternetConnectivity = false;
		if(Application.internetReachability == NetworkReachability.NotReachable) {
			InternetConnectivity = false;
		}
		else {
			WWW www = new WWW("http://www.google.com/");
			yield return www;
			try {
				if (!string.IsNullOrEmpty (www.error)) {
					InternetConnectivity=false;
				} else {
					InternetConnectivity=true;
				}
			} catch {
				InternetConnectivity=false;
			}
		}

		if (InternetConnectivity) {
			string url="http://scores.example/time";
			WWW servertime = new WWW(url);
			yield return servertime;
			print (servertime.text);
			if (servertime.error == null) {
				bool failed=true;
				// The time reply is accepted only if its first character is a digit, so an empty
				// body or a text error page fails here and leads to the error panel.
				string SingleChar=servertime.text.Length > 0 ? servertime.text[0].ToString() : string.Empty;
				if (SingleChar == "0" || SingleChar == "1" || SingleChar == "2" || SingleChar == "3" || SingleChar == "4" || SingleChar == "5" || SingleChar == "6" || SingleChar == "7" || SingleChar == "8" || SingleChar == "9") {
					failed=false;
				} 	

				if (failed == false && servertime.error == null && servertime.text.Length != 0) {
					string str = Encoding.UTF8.GetString(servertime.bytes);
					// Expects exactly fourteen digits: day, month, four-digit year, hour, minute
					// and second; any other form makes ParseExact throw.
					serverTime=DateTime.ParseExact(str, "ddMMyyyyHHmmss", null); 	
					topText.GetComponent<TMP_Text>().text= ScriptLocalization.Get("result.topText");
					timeText.GetComponent<TMP_Text>().text=serverTime.ToString("dd/MM/yyyy");
					button.GetComponent<tk2dUIItem>().sendMessageTarget=gameObject;
					button.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName="Close";
					// HideOverlay re-enables tagged buttons before its first yield, so the loop
					// just below must run after this call to leave them disabled while the menu is
					// shown.
					StartCoroutine(HideOverlay());
					GameObject[] buttons=GameObject.FindGameObjectsWithTag("button");
					foreach(GameObject GO in buttons){
						GO.GetComponent<BoxCollider>().enabled=false;
					}
					StartCoroutine(CoDisplay());
				}else{
					StartCoroutine(CoStopHighscoreMenu("inetError"));
				}
			}else{
				StartCoroutine(CoStopHighscoreMenu("inetError"));
			}
		} else {
			StartCoroutine(CoStopHighscoreMenu("inetError"));
		}
	}

	/// <summary>
	/// Handles every failure before the list can be shown. Disables tagged buttons, spawns the
	/// error panel above the view and drops it to y -1000 with a bounce; the overlay from
	/// LoadOverlay stays until CoCloseDailyError. Error types other than the two cases keep the
	/// panel's prefab text.
	/// </summary>
	IEnumerator CoStopHighscoreMenu(string errorType){
		GameObject[] buttons=GameObject.FindGameObjectsWithTag("button");
		foreach(GameObject GO in buttons){
			GO.GetComponent<BoxCollider>().enabled=false;
		}

		dailyErrorMenu=Instantiate(Resources.Load("dailyErrorMenu")) as GameObject;
		dailyErrorMenu.transform.parent=GameObject.Find("Scaler").transform;
		dailyErrorMenu.transform.localScale=new Vector3(1,1,1);
		dailyErrorMenu.transform.localPosition=new Vector3(0,1900,1);

		switch(errorType){
		case "inetError":
			dailyErrorMenu.transform.Find("text").GetComponent<TMP_Text>().text=ScriptLocalization.Get("start.ineterror");
			break;
		case "dailyError":
			dailyErrorMenu.transform.Find("text").GetComponent<TMP_Text>().text=ScriptLocalization.Get("start.dailyerror");
			break;
		}
		dailyErrorMenu.transform.Find("button").gameObject.GetComponent<tk2dUIItem>().sendMessageTarget=this.gameObject;
		dailyErrorMenu.transform.Find("button").gameObject.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName="CloseDailyError";
		AudioController.Play("menuAppear");
		iTween.MoveTo(dailyErrorMenu, iTween.Hash("x", 0,"y", -1000, "isLocal", true, "easeType", iTween.EaseType.easeOutBounce, "time", 1.0f));

		yield return new WaitForSeconds(0.4f);
		// Two puffs, one left and one right: Random.Range with int bounds gives -200 to 199, so
		// the left puff lands between x -500 and -101 and the right between 100 and 499. Order 95
		// puts them above the overlay's 89.
		for(int i=0; i<2; i++){
			GameObject smokePuff=Instantiate(Resources.Load("smokePuffFx")) as GameObject;
			smokePuff.transform.parent=GameObject.Find("UI").transform;
			float posX=-300;
			if(i==1){posX=300;}
			smokePuff.transform.localPosition=new Vector3(posX+UnityEngine.Random.Range(-200,200),-1136,1);
			smokePuff.transform.localScale=new Vector3(1,1,1);
			smokePuff.GetComponent<SortingLayerExposed>().order=95;
			smokePuff.GetComponent<SortingLayerExposed>().UpdateOrder();
			yield return new WaitForSeconds(0.4f);
		}
	}

	void CloseDailyError(){
		StartCoroutine(CoCloseDailyError());
	}

	/// <summary>
	/// Waits 0.8 s, just over the 0.7 s slide-out, before destroying the panel, then destroys this
	/// menu too, so the list is never shown after an error.
	/// </summary>
	IEnumerator CoCloseDailyError(){
		StartCoroutine(HideOverlay());
		iTween.MoveTo(dailyErrorMenu, iTween.Hash("y",800,"x", 0, "isLocal",true, "easeType",iTween.EaseType.easeInBack, "time",0.7f));
		yield return new WaitForSeconds(0.8f);
		Destroy(dailyErrorMenu);
		GameObject[] buttons=GameObject.FindGameObjectsWithTag("button");
		foreach(GameObject GO in buttons){
			GO.GetComponent<BoxCollider>().enabled=true;
		}
		Resources.UnloadUnusedAssets();
		Destroy(this.gameObject);
	}

	public void Close(){
		StartCoroutine(CoClose());
	}

	/// <summary>
	/// Clears the list rows first so they do not show during the 0.4 s slide back to y 660; waiting
	/// 0.6 s lets the tween finish before buttons come back and the object is destroyed.
	/// </summary>
	IEnumerator CoClose(){
		foreach (Transform  t in content.transform){
			Destroy(t.gameObject);
		}
		bottomMask.SetActive(false);
		iTween.MoveTo(this.gameObject, iTween.Hash("y", 660, "islocal", true, "easeType", "easeOutQuad", "time", 0.4f));
		yield return new WaitForSeconds(0.6f);
		GameObject[] buttons=GameObject.FindGameObjectsWithTag("button");
		foreach(GameObject GO in buttons){
			GO.GetComponent<BoxCollider>().enabled=true;
		}
		Destroy(this.gameObject);
	}

	IEnumerator CoDisplay(){
		AudioController.Play("menuAppear");
		// Slides the menu from y 660 down to -1320 with a bounce; the puffs get one sorting order
		// above the menu sprite so they draw over it.
		iTween.MoveTo(this.gameObject, iTween.Hash("y", -1320, "islocal", true, "easeType", "easeOutBounce", "time", 1.0f));

		yield return new WaitForSeconds(0.4f);
		for(int i=0; i<2; i++){
			GameObject smokePuff=Instantiate(Resources.Load("smokePuffFx")) as GameObject;
			smokePuff.transform.parent=GameObject.Find("Scaler").transform;
			float posX=-300;
			if(i==1){posX=300;}
			smokePuff.transform.localPosition=new Vector3(posX+UnityEngine.Random.Range(-200,200),-1900,1);
			smokePuff.transform.localScale=new Vector3(1,1,1);
			smokePuff.GetComponent<SortingLayerExposed>().order=this.gameObject.GetComponent<tk2dSprite>().SortingOrder+1;
			smokePuff.GetComponent<SortingLayerExposed>().UpdateOrder();
			yield return new WaitForSeconds(0.4f);
		}

		// The mask is enabled only after the slide-in and puffs, and the score loading only begins
		// then.
		bottomMask.SetActive(true);
		StartCoroutine(CoCheckHighscore());
	}

	/// <summary>
	/// Repeats the connectivity check from CoGetSeverTime; when offline it leaves the list empty
	/// and shows the load-failure text.
	/// </summary>
	IEnumerator CoCheckHighscore(){
		bool InternetConnectivity = false;
		if(Application.internetReachability == NetworkReachability.NotReachable) {
			InternetConnectivity = false;
		}
		else {
			WWW www = new WWW("http://www.google.com/");
			yield return www;
			try {
				if (!string.IsNullOrEmpty (www.error)) {
					InternetConnectivity=false;
				} else {
					InternetConnectivity=true;
				}
			} catch {
				InternetConnectivity=false;
			}
		}

		if (InternetConnectivity) {
			StartCoroutine(CoLoadHighscore());
		} else {
			print("no internet");
			errorText.GetComponent<TMP_Text>().text=ScriptLocalization.Get("trophy.loadfail");
		}
	}

	IEnumerator CoLoadHighscore(){	
		string url = "http://scores.example/CardCrawl/Daily/getDailyDeckHighscore.php?year="+serverTime.Year+"&month="+serverTime.Month+"&day="+serverTime.Day; 
		WWW www = new WWW( url );
		yield return www;
		// Set only when the reply has no highscore entries; it skips the request for the player's
		// own score, so stateText and the user row stay as they are.
		bool highscoresEmpty=false;

		if(www.error == null){
			var dict = Json.Deserialize (www.text) as Dictionary<string,object>;
			var allUsersPlayingApp = new List<object> (); 
			object allData;
			if (dict.TryGetValue ("highscores", out allData)) {
				allUsersPlayingApp= allData as List<object>;
			} 

			if (allUsersPlayingApp.Count > 0) {
				errorText.GetComponent<TMP_Text>().text=string.Empty;
				// Rows stack downward from y 0 in steps of 130 at x 84. Only entries whose result
				// is win get a row, and i is the rank among those wins in server order, so a
				// losing entry uses up no rank.
				int itemPosX=84;
				int itemOffset=0;
				int i=1;
				bool scoreisNotEmpty=false;
				GameObject lastItem=null;
				foreach (object obj in allUsersPlayingApp) {
					var item = obj as Dictionary<string,object>;
					if((string)item["result"]=="win"){
						GameObject highscoreRow=Instantiate(Resources.Load("dailyResultListItem")) as GameObject;
						highscoreRow.transform.parent=content.transform;
						highscoreRow.transform.localScale=new Vector3(1,1,1);
						highscoreRow.transform.localPosition=new Vector3(itemPosX,itemOffset,0);
						highscoreRow.transform.Find("userRank").GetComponent<TMP_Text>().text=i.ToString();
						highscoreRow.transform.Find("userScore").GetComponent<TMP_Text>().text=(string)item["score"];
						highscoreRow.transform.Find("userName").GetComponent<TMP_Text>().text=(string)item["username"];
						lastItem=highscoreRow.transform.Find("divider").gameObject;
						itemOffset-=130;
						i++;
						scoreisNotEmpty=true;
						// i has already been incremented, so the first row (rank 1, i now 2) hides
						// its background, rank 2 keeps it, rank 3 hides it, giving alternating
						// stripes.
						if(i%2==0){
							highscoreRow.transform.Find("rowBg").gameObject.SetActive(false);
						}
					}
				}
				// Removes the divider under the last row only, so no line hangs below the list.
				if(lastItem){
					Destroy(lastItem);
				}
				// i above 1 means at least one row was added, and the scroll area needs its
				// content length recomputed to scroll over them.
				if(i>1){
					GameObject.Find("daily_ScrollableArea_Vertical").GetComponent<tk2dUIScrollableArea>().CalculateContentLength();
				}

				// Entries existed but none was a win, so the list stays empty with the no-score
				// text.
				if(scoreisNotEmpty==false){
					errorText.GetComponent<TMP_Text>().text=ScriptLocalization.Get("trophy.daily.noscore");
				}
			} else {
				highscoresEmpty=true;
			}	

			if(highscoresEmpty==false){
				url=string.Empty;
				// Player ID comes from the protected prefs under key ID and is paired with the
				// same server date as the list request.
				url="http://scores.example/CardCrawl/Daily/getDailyDeckUserScore.php?id="+ObscuredPrefs.GetString("ID")+"&year="+serverTime.Year+"&month="+serverTime.Month+"&day="+serverTime.Day; 
				www = new WWW( url );
				yield return www;
				if(www.error == null){
					dict = Json.Deserialize (www.text) as Dictionary<string,object>;
					allUsersPlayingApp = new List<object> (); 
					if (dict.TryGetValue ("playerScore", out allData)) {
						allUsersPlayingApp= allData as List<object>;
					} 
					if (allUsersPlayingApp.Count > 0) {
						// stateText is cleared for each entry and then set again, so with several
						// entries the last one decides the text; a non-win shows the died text and
						// does not activate the user row.
						foreach (object obj in allUsersPlayingApp) {
							var item = obj as Dictionary<string,object>;
							stateText.GetComponent<TMP_Text>().text=string.Empty;
							if((string)item["result"]!="win"){
								stateText.GetComponent<TMP_Text>().text=ScriptLocalization.Get("trophy.daily.died");
							}else{
								userScoreItem.SetActive(true);
								userRank.GetComponent<TMP_Text>().text=(string)item["rank"];
								userScore.GetComponent<TMP_Text>().text=(string)item["score"];
								userName.GetComponent<TMP_Text>().text=(string)item["username"];
							}
						}
					} else {
						// An empty playerScore list, or a reply without that key, means the player
						// has no entry for this date.
						stateText.GetComponent<TMP_Text>().text=ScriptLocalization.Get("trophy.daily.notplayed");
					}
				}else {
					print("No scores");
					errorText.GetComponent<TMP_Text>().text=ScriptLocalization.Get("trophy.loadfail");
				}
			}
		} else {
			// A failed first request shows the daily error text, while a failed second request
			// above shows the load-failure text.
			print("No scores");
			errorText.GetComponent<TMP_Text>().text=ScriptLocalization.Get("trophy.daily.error");
		}
	}

	/// <summary>
	/// Creates the dimming overlay under the upper-center anchor at sorting order 89 and fades its
	/// alpha from 0 to 0.5 over 0.3 s; HideOverlay reads the overlay field, so this must run first.
	/// </summary>
	private void LoadOverlay(){
		overlay=Instantiate(Resources.Load("Overlay")) as GameObject;
		overlay.transform.parent=GameObject.Find("Anchor (UpperCenter)").transform;
		overlay.transform.localPosition=new Vector3(0,0,-7);
		tk2dSlicedSprite overlaySprite=overlay.GetComponent<tk2dSlicedSprite>();
		overlaySprite.SortingOrder=89;
		overlaySprite.color=new Color32(0,0,0,0);
		HOTween.To(overlaySprite, 0.3f, new TweenParms().Prop("color", new Color(overlaySprite.color.r, overlaySprite.color.g, overlaySprite.color.b, 0.5f)));
	}

	/// <summary>
	/// Re-enables tagged buttons at once, fades the overlay alpha to 0 over 0.3 s and destroys it
	/// after 0.5 s so the fade completes first.
	/// </summary>
	private IEnumerator HideOverlay(){
		GameObject[] buttons=GameObject.FindGameObjectsWithTag("button");
		foreach(GameObject GO in buttons){
			GO.GetComponent<BoxCollider>().enabled=true;
		}
		tk2dSlicedSprite overlaySprite=overlay.GetComponent<tk2dSlicedSprite>();
		HOTween.To(overlaySprite, 0.3f, new TweenParms().Prop("color", new Color(overlaySprite.color.r, overlaySprite.color.g, overlaySprite.color.b, 0)));
		yield return new WaitForSeconds(0.5f);
		Destroy(overlay);
	}
}
