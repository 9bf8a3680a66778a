/*
 * Runs the daily-deck check for a Unity menu scene. CheckForDailyDungeon dims the screen with an
 * overlay and starts a coroutine that probes the network, fetches the server time and compares its
 * calendar date with the date stored in ObscuredPrefs under "fixedDailyTime". Based on that
 * comparison and the "hasDoneDailyDeck" flag, the flow shows an error panel, asks for a username
 * first, or downloads the day's deck, decrypts it and hands off to the game scene. The username
 * path runs through SaveUserName and RequestID before it reaches the same deck download. Network
 * and server failures hide the overlay and reset "hasDoneDailyDeck" to false.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using Pathfinding.Serialization.JsonFx;
using System;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;
using Holoville.HOTween;


public class dailyDungeonController : MonoBehaviour
{

    /// <summary>
    /// Date of the last daily deck, parsed back from the "fixedDailyTime" pref. It stays at
    /// default(DateTime) when that pref is empty.
    /// </summary>
    DateTime fixedDailyTime;
    /// <summary>
    /// Server time of the current check. It is also passed to the error panel, which counts down to
    /// the end of that day.
    /// </summary>
    DateTime serverTime;

    GameObject usernameMenu;
    GameObject dailyErrorMenu;
    /// <summary>
    /// Latest text from the username input. UpdateInputText refreshes it on each change, and
    /// SaveUserName reads it again on click.
    /// </summary>
    private string usernameInput;
	/// <summary>
	/// Key and IV strings passed to DecryptRJ256. Each is turned into bytes with ASCII encoding, so
	/// each must give exactly 32 bytes to fit the 256-bit key and block size set there.
	/// </summary>
	const string sKy = "KEY_PLACEHOLDER_0000000000000000";
   	const string sIV = "IV_PLACEHOLDER_00000000000000000";

    /// <summary>
    /// Dimming overlay created by LoadOverlay and destroyed by HideOverlay.
    /// </summary>
    GameObject overlay;
	
	
	/// <summary>
	/// The overlay is created before the coroutine starts because its failure branches call
	/// HideOverlay, and HideOverlay reads the overlay field.
	/// </summary>
	public void CheckForDailyDungeon(){
		LoadOverlay();
        StartCoroutine(CoCheckDailyDeck());
	}
    private IEnumerator CoCheckDailyDeck(){
        bool InternetConnectivity = false;
        //first, do a fast check if internet is even online. if its offline, there is no reason to check the server
        if (Application.internetReachability == NetworkReachability.NotReachable){         //this is the fast check
            InternetConnectivity = false;
            print("no network");
            StartCoroutine(HideOverlay());
            ObscuredPrefs.SetBool("hasDoneDailyDeck",false);
            ObscuredPrefs.Save();
        }
        else{                                                                               //online? then check with a web request
            string www_url = "http://www.google.com";
            WWW www = new WWW(www_url);
            // Yielding the WWW hands control back to Unity until the request finishes, so the
            // coroutine resumes on a later frame.
            yield return www;
            try{
                if (!string.IsNullOrEmpty(www.error)){
                    InternetConnectivity = false;
                }
                else{
                    InternetConnectivity = true;
                }
            }
            catch{
                InternetConnectivity = false;
            }  
        }
        
        if(InternetConnectivity){
            // The time endpoint is called only after the connectivity probe succeeded.
            string url = "http://www.game-server.example/time";
            WWW servertime = new WWW(url); 
            yield return servertime;
     
            if (servertime.error == null){
                // The body is decoded as UTF-8 and is accepted only if its first character is a
                // digit, so an error page that starts with text leaves failed true.
                string serverTimeString = Encoding.UTF8.GetString(servertime.bytes);
                bool failed = true;
                // An empty body maps to a space, which matches no case below and so takes the
                // failed branch.
                char firstSrtingChar = serverTimeString.Length > 0 ? serverTimeString[0] : ' ';
                switch(firstSrtingChar.ToString()){
                    case "0": failed = false; break;
                    case "1": failed = false; break;
                    case "2": failed = false; break;
                    case "3": failed = false; break;
                    case "4": failed = false; break;
                    case "5": failed = false; break;
                    case "6": failed = false; break;
                    case "7": failed = false; break;
                    case "8": failed = false; break;
                    case "9": failed = false; break;
                }
                if(failed == false){
                    if (servertime.error == null && serverTimeString.Length > 0){
                        fixedDailyTime = new DateTime();
                        serverTime = new DateTime();
                        // The format takes two-digit day, month, hour, minute and second plus a
                        // four-digit year, 14 characters in all. A null provider means the current
                        // culture. A body that starts with a digit but does not match throws
                        // FormatException, which stops this coroutine.
                        serverTime = DateTime.ParseExact(serverTimeString, "ddMMyyyyHHmmss", null);
                        if(ObscuredPrefs.GetString("fixedDailyTime") != string.Empty){
                            // Reads back the string written by serverTime.ToString(), and both
                            // calls use the current culture.
                            fixedDailyTime = Convert.ToDateTime(ObscuredPrefs.GetString("fixedDailyTime"));
                        }
                        
                        //has played bevore
                        if(ObscuredPrefs.GetString("fixedDailyTime") != string.Empty){  
                            //its a new day, load new deck
                            if(fixedDailyTime.Date != serverTime.Date){
                                // A different calendar date means a new day. The flag is cleared
                                // and the server time becomes the stored day before the deck is
                                // requested, because LoadDailySet reads its date from this pref.
                                ObscuredPrefs.SetBool("hasDoneDailyDeck",false);
                                ObscuredPrefs.SetString("fixedDailyTime", serverTime.ToString() );    
                                ObscuredPrefs.Save();
                                //host has username?
                                if(string.IsNullOrEmpty(ObscuredPrefs.GetString("username")) && string.IsNullOrEmpty(ObscuredPrefs.GetString("ID"))){
                                    // The username menu appears only when neither a username nor
                                    // an ID is stored. Either one alone is enough to go straight
                                    // to the deck.
                                    StartCoroutine(LoadUsernameMenu());
                                }
                                else{
                                    StartCoroutine(LoadDailySet());
                                }
                            }
                            // same day, load old deck
                            else{
                                //has not done daily deck already
                                if(ObscuredPrefs.GetBool("hasDoneDailyDeck") == false){
                                    //host has username?
                                    if(string.IsNullOrEmpty(ObscuredPrefs.GetString("username")) && string.IsNullOrEmpty(ObscuredPrefs.GetString("ID"))){
                                        StartCoroutine(LoadUsernameMenu());
                                    }
                                    else{
                                        StartCoroutine(LoadDailySet());                             
                                    }
                                }
                                //has allready done daily deck for today
                                else{
                                    // Same day with the flag already set. The overlay goes away
                                    // and the panel shows the time left until 23:59:59 of
                                    // serverTime's day.
                                    print("daily deck done");
                                    StartCoroutine(HideOverlay());
                                    StartCoroutine(CoDisplayDailyErrorMenu("dailyError",serverTime));
                                }
                            }
                        }
                        //first time played, generate daily deck
                        else{
                            Debug.Log("first play");
                            // First run: there is no stored date, so the server time is stored at
                            // once and hasDoneDailyDeck is not read.
                            ObscuredPrefs.SetString("fixedDailyTime", serverTime.ToString() );
                            ObscuredPrefs.Save();
                            //user has no username yet
                            if(string.IsNullOrEmpty(ObscuredPrefs.GetString("username")) && string.IsNullOrEmpty(ObscuredPrefs.GetString("ID"))){
                                StartCoroutine(LoadUsernameMenu());
                            }
                            //user has username
                            else{
                                StartCoroutine(LoadDailySet());      
                            }
                        }
                    }
                    else{
                        Debug.Log("no server time");
                        StartCoroutine(HideOverlay());
                        
						// A default DateTime is passed because the inetError panel hides its time
						// text and never reads the value.
						DateTime dt = new DateTime();
						StartCoroutine(CoDisplayDailyErrorMenu("inetError", dt));
						
                        ObscuredPrefs.SetBool("hasDoneDailyDeck",false);
                        ObscuredPrefs.Save();
                    }
                }
                else{
                    Debug.Log("no server time");
                    StartCoroutine(HideOverlay());
                    DateTime dt = new DateTime();
                    StartCoroutine(CoDisplayDailyErrorMenu("inetError", dt)); 
                    ObscuredPrefs.SetBool("hasDoneDailyDeck",false);
                    ObscuredPrefs.Save();
                }
            }
            else{
				Debug.Log("no server time: "+servertime.error);
                StartCoroutine(HideOverlay());
				DateTime dt = new DateTime();
				StartCoroutine(CoDisplayDailyErrorMenu("inetError", dt));		
                ObscuredPrefs.SetBool("hasDoneDailyDeck",false);
                ObscuredPrefs.Save();
            }
        }
        //no internet connectivity
        else{
            Debug.Log("no internet");
            StartCoroutine(HideOverlay());
			DateTime dt = new DateTime();
		    StartCoroutine(CoDisplayDailyErrorMenu("inetError", dt)); 
            ObscuredPrefs.SetBool("hasDoneDailyDeck",false);
            ObscuredPrefs.Save();
        }
    }

    /// <summary>
    /// Requests the deck for the stored "fixedDailyTime" date, not the fresh server time. Year,
    /// month and day go into the query as plain numbers without zero padding, for example month 3
    /// rather than 03.
    /// </summary>
    private IEnumerator LoadDailySet(){
        // Get the deck for the stored date from the server
        DateTime date = Convert.ToDateTime(ObscuredPrefs.GetString("fixedDailyTime"));
        string url = "http://game-server.example/CardCrawl/Daily/getNewDailyDeck.php?year="+date.Year+"&month="+date.Month+"&day="+date.Day;
        
        WWW deck = new WWW(url);
        yield return deck;
        if (deck.error != null)
        {
            //alle vorzeitigen fehler setzten daily die prefs zurück!
            print("daily deck error - server not responding");
            StartCoroutine(HideOverlay());
            ObscuredPrefs.SetBool("hasDoneDailyDeck",false);
            ObscuredPrefs.Save();
        }
        else{                                 
            bool found = true;
            found = ObscuredPrefs.GetBool("androidIsUnlocked");
            string tempString = deck.text;
            // The response is Base64 ciphertext that DecryptRJ256 turns into the deck string. All
            // whitespace is then removed before the deck is saved under "dailyDeck".
            string tempDeckString = DecryptRJ256(sKy, sIV, tempString);
            tempDeckString = Regex.Replace(tempDeckString, @"\s+", ""); 
            ObscuredPrefs.SetString("dailyDeck", tempDeckString);
            ObscuredPrefs.SetString("gameMode", "daily");
            // The flag is set to true as soon as the deck arrives, before the game scene loads. A
            // later check on the same calendar day therefore goes to the dailyError branch.
            ObscuredPrefs.SetBool("hasDoneDailyDeck",true);
            ObscuredPrefs.Save();	
            StartCoroutine(CoLoadSceneGame("GameScene"));
        }
    }

    /// <summary>
    /// The time argument is read only for "dailyError". Every collider on objects tagged "button"
    /// is disabled, so the panel stays modal until CloseDailyError turns them back on.
    /// </summary>
    private IEnumerator CoDisplayDailyErrorMenu(string errorType, DateTime time){
        GameObject[] buttons = GameObject.FindGameObjectsWithTag("button");
        foreach (GameObject butt in buttons){
            butt.GetComponent<BoxCollider>().enabled = false;
        }

        dailyErrorMenu = Instantiate(Resources.Load("dailyErrorMenu")) as GameObject;                      
        dailyErrorMenu.transform.parent = GameObject.Find("Scaler").transform;   
        dailyErrorMenu.transform.localScale = new Vector3 (1f, 1f, 1f);
        // The panel starts above the screen at y 1900 and is tweened down to -960.
        dailyErrorMenu.transform.localPosition = new Vector3(0, 1900, 1);
        dailyErrorMenu.name = "dailyErrorMenu";    
		
		switch(errorType){
			case "inetError":
				dailyErrorMenu.transform.Find("text").GetComponent<TMPro.TMP_Text>().text = I2.Loc.ScriptLocalization.Get("start.ineterror");
				dailyErrorMenu.transform.Find("timeText").gameObject.SetActive(false);
				// With the time line hidden, the message text is moved to y 0. Its x and z stay as
				// they were.
				dailyErrorMenu.transform.Find("text").transform.localPosition = new Vector3(dailyErrorMenu.transform.Find("text").transform.localPosition.x, 0, dailyErrorMenu.transform.Find("text").transform.localPosition.z);
				break;
			case "dailyError":
				dailyErrorMenu.transform.Find("text").GetComponent<TMPro.TMP_Text>().text = I2.Loc.ScriptLocalization.Get("start.dailyerror");
				TimeSpan dayleftTimeSpan = new TimeSpan();
				// Countdown example: a time of 21:15:30 gives an endTime of 23:59:59 and a span of
				// 2h 44m 29s. The countdown stops one second short of midnight.
				DateTime endTime = new DateTime(time.Year, time.Month, time.Day,23,59,59);
				dayleftTimeSpan = endTime - time;
				dailyErrorMenu.transform.Find("timeText").gameObject.GetComponent<TMPro.TMP_Text>().text = dayleftTimeSpan.Hours+"h "+dayleftTimeSpan.Minutes+"m "+dayleftTimeSpan.Seconds+"s";
				break;
		}
		
		
        // tk2dUIItem sends the click to this GameObject by method name, so renaming
        // CloseDailyError would break the button without a compile error.
        dailyErrorMenu.transform.Find("button").gameObject.GetComponent<tk2dUIItem>().sendMessageTarget = gameObject;   
        dailyErrorMenu.transform.Find("button").gameObject.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "CloseDailyError";   
        
        AudioController.Play("menuAppear");   
        iTween.MoveTo(dailyErrorMenu, iTween.Hash("x", 0, "y", -960, "isLocal", true, "easeType",iTween.EaseType.easeOutExpo, "time", 1f));
        yield return new WaitForSeconds (0.4f);
        // Two puffs appear 0.4 s apart, one near x -300 and one near x 300. Each is shifted by an
        // integer from -200 to 199, because the int overload of Random.Range excludes its upper
        // bound. Order 95 draws them above the overlay's order 89.
        for (int i = 0; i < 2; i++) //smoke puff fx
        {
            GameObject smokePuff = Instantiate(Resources.Load("smokePuffFx")) as GameObject;
            smokePuff.transform.parent = GameObject.Find("UI").transform; 
            float x = -300;
            if (i == 1)
                x = 300;
            smokePuff.transform.localPosition = new Vector3(x + UnityEngine.Random.Range(-200, 200), -1136, 1);
            smokePuff.transform.localScale = new Vector3(1, 1, 1);
            smokePuff.GetComponent<SortingLayerExposed>().order = 95;
            smokePuff.GetComponent<SortingLayerExposed>().UpdateOrder();
            yield return new WaitForSeconds(0.4f);
        }
        yield return null;
    }

    private void ShowHighscore(){
        StartCoroutine(CoShowHighscore());
    }

    /// <summary>
    /// Slides the error panel up and then replaces it with the highscore menu. The 0.6 s wait
    /// outlasts the 0.5 s tween, so the panel is destroyed only after it has moved off.
    /// </summary>
    private IEnumerator CoShowHighscore (){
        iTween.MoveTo(dailyErrorMenu, iTween.Hash("y", 1900, "x", 0, "isLocal", true, "time", 0.5f));
        yield return new WaitForSeconds (0.6f);
        Destroy(dailyErrorMenu);


        StartCoroutine(CoLoadHighscore());
    }

    private IEnumerator CoLoadHighscore(){
        GameObject resultMenu = Instantiate(Resources.Load("dailyHighscoreMenu")) as GameObject;

        // The menu is parented under the object named "Tavern", and StartResult is called right
        // away.
        resultMenu.transform.parent = GameObject.Find("Tavern").transform;   
        resultMenu.transform.localScale = new Vector3 (1f, 1f, 1f);
	    
        resultMenu.GetComponent<dailyHighscoreController>().StartResult ();    
        yield return null;
    }


    public void CloseDailyError(){
        StartCoroutine(CoCloseDailyError());
    }

    /// <summary>
    /// The 0.8 s wait outlasts the 0.7 s slide, so destroying the panel does not cut the animation
    /// short. The button colliders are restored only after the panel is gone.
    /// </summary>
    private IEnumerator CoCloseDailyError(){
        
        iTween.MoveTo(dailyErrorMenu, iTween.Hash("y", 1500, "x", 0, "isLocal", true, "easeType",iTween.EaseType.easeInExpo,  "time", 0.7f));
        yield return new WaitForSeconds (0.8f);

        Destroy(dailyErrorMenu);

        GameObject[] buttons = GameObject.FindGameObjectsWithTag("button");
        foreach (GameObject butt in buttons){
            butt.GetComponent<BoxCollider>().enabled = true;
        }

        // Frees Resources-loaded assets that nothing references any more, such as the destroyed
        // panel's.
        Resources.UnloadUnusedAssets();
    }   

    /// <summary>
    /// Built like the error panel, but text changes go to UpdateInputText and the button goes to
    /// SaveUserName. It leaves button colliders as they are.
    /// </summary>
    private IEnumerator LoadUsernameMenu(){

        usernameMenu = Instantiate(Resources.Load("usernameMenu")) as GameObject;   

        usernameMenu.transform.parent = GameObject.Find("Scaler").transform;   
        usernameMenu.transform.localScale = new Vector3 (1f, 1f, 1f);
        usernameMenu.transform.localPosition = new Vector3(0, 1900, 1);

        usernameMenu.transform.Find("text").GetComponent<TMPro.TMP_Text>().text = I2.Loc.ScriptLocalization.Get("daily.username");

        usernameMenu.transform.Find("TextInput").GetComponent<tk2dUITextInput>().SendMessageTarget = gameObject;   
        usernameMenu.transform.Find("TextInput").GetComponent<tk2dUITextInput>().SendMessageOnTextChangeMethodName = "UpdateInputText"; 
        usernameMenu.transform.Find("button").gameObject.GetComponent<tk2dUIItem>().sendMessageTarget = gameObject;   
        usernameMenu.transform.Find("button").gameObject.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "SaveUserName";   
        
        AudioController.Play("menuAppear");   
        iTween.MoveTo(usernameMenu, iTween.Hash("x", 0, "y", -960, "isLocal", true, "easeType",iTween.EaseType.easeOutExpo, "time", 1f));
        yield return new WaitForSeconds (0.4f);
        for (int i = 0; i < 2; i++) //smoke puff fx
        {
            GameObject smokePuff = Instantiate(Resources.Load("smokePuffFx")) as GameObject;
            smokePuff.transform.parent = GameObject.Find("UI").transform; 
            float x = -300;
            if (i == 1)
                x = 300;
            smokePuff.transform.localPosition = new Vector3(x + UnityEngine.Random.Range(-200, 200), -1136, 1);
            smokePuff.transform.localScale = new Vector3(1, 1, 1);
            smokePuff.GetComponent<SortingLayerExposed>().order = 95;
            smokePuff.GetComponent<SortingLayerExposed>().UpdateOrder();
            yield return new WaitForSeconds(0.4f);
        }
        yield return null;
    }

    private void UpdateInputText(){
        usernameInput = usernameMenu.transform.Find("TextInput").GetComponent<tk2dUITextInput>().Text;  
    }

    /// <summary>
    /// Whitespace is removed first, then every run of non-alphanumeric characters, so "  Ab-42!"
    /// becomes "Ab42". If nothing is left, the method returns without saving and the menu stays
    /// open.
    /// </summary>
    private void SaveUserName(){
        usernameInput = usernameMenu.transform.Find("TextInput").gameObject.GetComponent<tk2dUITextInput>().Text;  

        if(!(string.IsNullOrEmpty(usernameInput))){
            print(usernameInput);
            string trimmedUsername = Regex.Replace(usernameInput, @"\s+", ""); 
            trimmedUsername = Regex.Replace(trimmedUsername, @"[^0-9a-zA-Z]+", "");
            print(trimmedUsername);
            if(trimmedUsername == "")
                return;
            ObscuredPrefs.SetString("username", trimmedUsername ); 
            ObscuredPrefs.Save();
            // The menu slides off screen but is not destroyed, so usernameMenu still refers to it.
            iTween.MoveTo(usernameMenu, iTween.Hash("y", 1900, "x", 0, "isLocal", true, "easeType",iTween.EaseType.easeInExpo,  "time", 0.7f));
            StartCoroutine(RequestID());
        }
    }


    /// <summary>
    /// Asks for an ID only when "hasID" is false. The response has its whitespace removed and is
    /// stored as "ID", and then the deck download follows. On a request error the overlay is hidden
    /// and the daily flag is reset.
    /// </summary>
    private IEnumerator RequestID(){
        //get id if user has no id
        if(!ObscuredPrefs.GetBool("hasID")){
            string url = "http://game-server.example/Matchagon/Daily/getID.php";
            WWW www = new WWW(url);
            yield return www;
            if (www.error == null){
                string idString = www.text;
                string idTrimmedString = Regex.Replace(idString, @"\s+", "");
                ObscuredPrefs.SetString("ID", idTrimmedString);
                ObscuredPrefs.Save();
                print("New ID: " + ObscuredPrefs.GetString("ID"));  

                StartCoroutine(LoadDailySet());

            }
            else{
                StartCoroutine(HideOverlay());
                ObscuredPrefs.SetBool("hasDoneDailyDeck",false);
                ObscuredPrefs.Save();
            }
        }
    }

    private IEnumerator CoOpenDailyAdsMenu(string deckString){
        yield return null;
    }

    /// <summary>
    /// Stores the target scene under "levelToLoad" for the transition manager. Buttons are disabled
    /// and stay that way here, because the scene is about to end.
    /// </summary>
    private IEnumerator CoLoadSceneGame(string scene){
        GameObject[] buttons = GameObject.FindGameObjectsWithTag("button");
        foreach (GameObject butt in buttons)
            butt.GetComponent<BoxCollider>().enabled = false;

        ObscuredPrefs.SetString("levelToLoad", scene);
        ObscuredPrefs.Save();

        //super wichtig, den coroutine aus dem GO holen, da die scene das GO killt!
        SceneTransitionManager.Instance.StartCoroutine(SceneTransitionManager.Instance.CoEndScene());
        yield return null;
    }

    /// <summary>
    /// The overlay fades from fully transparent to half-opaque black over 0.3 s. Sorting order 89
    /// keeps it below the puffs and panels that use 95.
    /// </summary>
    private void LoadOverlay(){
        overlay = Instantiate(Resources.Load("Overlay")) as GameObject;      
  	    overlay.transform.parent = GameObject.Find("tk2dCamera").transform.Find("Anchor (UpperCenter)").transform;       
        overlay.transform.localPosition = new Vector3(0, 0, -2);
        tk2dSlicedSprite overlayComp = overlay.GetComponent<tk2dSlicedSprite>();
  	    overlayComp.SortingOrder = 89;
   	    overlayComp.color = new Color32 (0, 0, 0, 0);
        HOTween.To (overlayComp, 0.3f, new TweenParms()
		.Prop ("color", new Color (overlayComp.color.r, overlayComp.color.g, overlayComp.color.b, 0.5f)));
    }

    /// <summary>
    /// Re-enables the button colliders first, then fades alpha to zero over 0.3 s. The overlay is
    /// destroyed after 0.5 s, once the fade has finished.
    /// </summary>
    public IEnumerator HideOverlay(){
        GameObject[] buttons = GameObject.FindGameObjectsWithTag("button");
        foreach (GameObject butt in buttons){
            butt.GetComponent<BoxCollider>().enabled = true;
        }

        tk2dSlicedSprite overlayComp = overlay.GetComponent<tk2dSlicedSprite>();
        HOTween.To (overlayComp, 0.3f, new TweenParms()
		.Prop ("color", new Color (overlayComp.color.r, overlayComp.color.g, overlayComp.color.b, 0)));
        yield return new WaitForSeconds(0.5f);
        Destroy(overlay);
    }

	/// <summary>
	/// Uses Rijndael in CBC mode with PKCS7 padding and a 256-bit key and block. That block size is
	/// wider than AES allows, so AES classes cannot replace it. Invalid Base64 input makes
	/// FromBase64String throw.
	/// </summary>
	private string DecryptRJ256(string prm_key, string prm_iv, string prm_text_to_decrypt){
		var sEncryptedString = prm_text_to_decrypt;

		var myRijndael = new RijndaelManaged
		{
			Padding = PaddingMode.PKCS7,
			Mode = CipherMode.CBC,
			KeySize = 256,
			BlockSize = 256
		};

		var key = Encoding.ASCII.GetBytes(prm_key);
		var IV = Encoding.ASCII.GetBytes(prm_iv);

		var decryptor = myRijndael.CreateDecryptor(key, IV);

		var sEncrypted = Convert.FromBase64String(sEncryptedString);

		// Under PKCS7 the plaintext is shorter than the ciphertext, so a buffer of ciphertext
		// length is enough. The loop keeps reading until Read returns 0, and length counts the
		// real plaintext bytes.
		var fromEncrypt = new byte[sEncrypted.Length];

		var msDecrypt = new MemoryStream(sEncrypted);
		var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read);

		int length = 0, read;
		using (myRijndael) using (decryptor) using (csDecrypt)
			while ((read = csDecrypt.Read(fromEncrypt, length, fromEncrypt.Length - length)) > 0)
				length += read;

		// ASCII decoding turns any byte above 127 into '?'.
		return Encoding.ASCII.GetString(fromEncrypt, 0, length);
	}   
	
}
