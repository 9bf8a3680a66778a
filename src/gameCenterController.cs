/*
 * Runs the trophy screen. It shows a horizontally swipeable strip of six cards, each picking one
 * leaderboard view (normal, streak or constructed scores, for friends or globally), and a
 * scrollable list of score rows below it. Awake builds the strip, backgrounds and buttons, then
 * CoStartLoad checks the network and, when Google Play is connected, loads the first view. Swipes
 * in OnDrag change activeItem, and CoMoveList tweens the strip and calls one of the Show methods,
 * which set highscoreType and highscoreReach before CoShowHighscores requests scores.
 * ActionScoreRequestReceived then builds the rows, clears the load overlay, plays the intro once
 * through CoStart and turns dragging back on; dragging stays off while a request is pending.
 */
using UnityEngine;
using System.Collections;
using Holoville.HOTween;
using TMPro;
using CodeStage.AntiCheat.ObscuredTypes;

public class gameCenterController : MonoBehaviour {

	public GameObject closeButton;
	public GameObject gcButton;
	public GameObject dailyButton;
	public GameObject moveList;
	public GameObject dragArea;
	public TMP_Text errorText;
	
	/// <summary>
	/// The one dimming overlay shown while a request runs. EnableLoadOverlay creates it only when
	/// this is null or destroyed, and CoDisableLoadOverlay fades it out and destroys it.
	/// </summary>
	private GameObject overlay;

	public GameObject scrollList;
	
	/// <summary>
	/// Set once CoStart has been started, so the intro drop runs at most once. CoStart destroys
	/// rollAnimation, so a second run would touch a destroyed object.
	/// </summary>
	private bool listOpen = false; 
	
	//list variables
	private int activeItem = 0;
	/// <summary>
	/// Target local x of moveList for each of the six cards. Awake fills it with 0, -540, ... -2700
	/// to match the 540 spacing of the cards.
	/// </summary>
	private int[] moveListXPos = new int[6];
	
	
	//drag variables
	private bool canDrag;
	/// <summary>
	/// Only a drag whose selection is dragArea moves the strip. This stays true until that gesture
	/// ends.
	/// </summary>
	private bool draggedOnArea = false;
	private bool canRelease = true;
	/// <summary>
	/// Set when a drag arrives while dragging is blocked and a CoMoveList tween is running. The
	/// rest of that gesture is then ignored until a gesture ends with no tween running.
	/// </summary>
	private bool needToResetdrag = false;
	private float mouseStartX;
	/// <summary>
	/// One of "empty", "left", "right", "up" or "down". After one axis has been set, the other axis
	/// cannot take over for the rest of the drag.
	/// </summary>
	private string dragDirection = "empty";
	
	
	//highscore type
	private string highscoreType = string.Empty;
	/// <summary>
	/// Set together by the Show methods and read by CoShowHighscores and
	/// ActionScoreRequestReceived. Type is "normalMode", "streakMode" or "constructedMode"; reach
	/// is "global" or "friends".
	/// </summary>
	private string highscoreReach = string.Empty;
	
	/// <summary>
	/// Fixes the swipe direction from the first Updated sample of a drag; cleared on release.
	/// </summary>
	private bool dragDirectionSet = false;
	
	private Vector2 dir;
	private FingerGestures.SwipeDirection swipeDir;
	

	//android
	private string leaderboardIDNormal = "LEADERBOARD_ID_NORMAL";
	/// <summary>
	/// Leaderboard identifiers passed to Google Play; streakMode requests use the Delve board.
	/// </summary>
	private string leaderboardIDConstructed = "LEADERBOARD_ID_CONSTRUCTED";
	private string leaderboardIDDelve = "LEADERBOARD_ID_DELVE";
	
	
	public GameObject rollAnimation;
	

	private float keyOrgX;
	private float keyOrgY;
	
	public Transform layout;
	
	
	GPCollectionType globalAndroid = GPCollectionType.GLOBAL;
	/// <summary>
	/// Collection (global or friends) of the current request. It is kept so the rank lookups and
	/// the list items use the same collection that was loaded.
	/// </summary>
	GPCollectionType selectedTypeAndroid;

	/// <summary>
	/// Leaderboard id of the current request, read back by ActionScoreRequestReceived to fetch the
	/// loaded board.
	/// </summary>
	private string selectedLeaderBoardAndroid = string.Empty;
	GPCollectionType friendsAndroid = GPCollectionType.FRIENDS;
	

	public tk2dUIItem amazonLoginButton;
	
	private string amazonLeaderboardNormal = "scoreNormalMode";
	private string amazonLeaderboardConstructed = "scoreConstructedMode";
	private string amazonLeaderboardDelve = "scoreDelveMode";

	private string selectedLeaderBoardAmazon = string.Empty;
	
	/// <summary>
	/// True while CoMoveList runs; a drag that arrives in that time sets needToResetdrag.
	/// </summary>
	private bool interactionPhaseActive;
	private float lastMousePosX;
	private float lastMousePosY;
	
	public Camera cam;

	/// <summary>
	/// Wires the buttons through tk2d SendMessage, fits the layout to the screen, builds the six
	/// cards, then starts the scene transition, the overlay and the first load. The load runs as a
	/// coroutine, so Awake returns before any network reply.
	/// </summary>
	void Awake()
	{		
		this.closeButton.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "Close";
		this.closeButton.GetComponent<tk2dUIItem>().sendMessageTarget = this.gameObject;
		
		
		this.gcButton.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "GameCenter";
		this.gcButton.GetComponent<tk2dUIItem>().sendMessageTarget = this.gameObject;		
		
		
		// The daily highscore button is wired only when a username is stored; otherwise it is
		// hidden.
		if(!string.IsNullOrEmpty(ObscuredPrefs.GetString("username"))){
			this.dailyButton.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "ShowHighscore";
			this.dailyButton.GetComponent<tk2dUIItem>().sendMessageTarget = this.gameObject;
		}
		else
		{
			dailyButton.SetActive(false);	
		}
		
		
		// Screens with a ratio of 2 or more move the layout down by half the screen offset, and an
		// iPhone X also gets fixed x positions for two buttons.
		if(UIUtility.GetScreenRatio()>=2){
			this.layout.localPosition = new Vector3(this.layout.localPosition.x, this.layout.localPosition.y-(UIUtility.GetScreenOffset()/2), this.layout.localPosition.z);		
			if(UIUtility.GetIphoneType() == UIUtility.iPhoneType.iphonex){
				this.dailyButton.transform.localPosition = new Vector3(552, this.dailyButton.transform.localPosition.y, this.dailyButton.transform.localPosition.z);	
				this.gcButton.transform.localPosition = new Vector3(394, this.gcButton.transform.localPosition.y, this.gcButton.transform.localPosition.z);	
			}
		}
				
		//check if google play is disabled
		if(!ObscuredPrefs.GetBool("isAmazon")){
			// Outside the Amazon build, the achievements button is hidden unless Google Play is
			// already connected.
			if(GooglePlayConnection.State!=GPConnectionState.STATE_CONNECTED)
			{
				this.gcButton.SetActive(false);	
			}
		}
		
		
		
		//calculate the xPositions for the moving list

		
		for(int i = 0; i < 6; i++){
			// Card i sits at x = 540*i inside moveList, so moving the strip to -540*i centres that
			// card; for example, item 3 gives -1620.
			this.moveListXPos[i] = i*-540;
		}
		
		
		int xPos = 0;
				
		// Banner labels in card order. Indices 0-2 are friends views and 3-5 are global views,
		// matching the cases in CoMoveList.
		string[] bannerText = {
				I2.Loc.ScriptLocalization.Get("trophy.normalfriends"),
				I2.Loc.ScriptLocalization.Get("trophy.streakfriends"),
				I2.Loc.ScriptLocalization.Get("trophy.constructedfriends"),
				I2.Loc.ScriptLocalization.Get("trophy.normalglobal"),
				I2.Loc.ScriptLocalization.Get("trophy.streakglobal"),
				I2.Loc.ScriptLocalization.Get("trophy.constructedglobal")
		};
		
		for (int i = 0; i < 6; i++)
		{
			// Loads the prefabs trophyGlass0 to trophyGlass5 by name, and each card's banner/text
			// child gets its localized label.
			GameObject card = Instantiate(Resources.Load("trophyGlass" + i)) as GameObject;
			card.transform.parent = this.moveList.transform;
			card.transform.localScale = new Vector3(1f, 1f, 1f);
			card.transform.localPosition = new Vector3(xPos, 42, -6);
			GameObject banner = card.transform.Find("banner").gameObject.transform.Find ("text").gameObject;
			TMP_Text bannerTextComp = banner.GetComponent<TMP_Text> ();
			bannerTextComp.SetText(bannerText[i]);
			xPos+= 540;
		}
		
		
		// Every banner starts grey, and then only card 0, the first active item, is lit white. The
		// lookup relies on Unity naming instances with the "(Clone)" suffix.
		this.HideAllBanners();
		
		GameObject.Find("trophyGlass0(Clone)").transform.Find("banner").gameObject.transform.Find("text").GetComponent<TMP_Text>().color = new Color32(255,255,255,255);
		GameObject.Find("trophyGlass0(Clone)").transform.Find("banner").gameObject.transform.Find("icon").GetComponent<tk2dSprite>().color = new Color32(255,255,255,255);
		
		
		//music
		if(ObscuredPrefs.GetBool("music")){
			// When music is enabled, fades the intro track out and the tavern ambience in.
			GameObject.Find("Intro").GetComponent<sharedAudio>().FadeOut();
			GameObject.Find("TaverneAtmo").GetComponent<sharedAudio>().FadeIn();
		}
		
		
		//add backgrounds
		if(Screen.height>=1280)
		{
			// Screens at least 1280 pixels high get the Retina background variants. Both branches
			// place the top and bottom halves at z -3 under TOP and BOTTOM.
			GameObject backgroundTop = Instantiate(Resources.Load("TrophyBgTopRetina")) as GameObject;
			backgroundTop.transform.parent = GameObject.Find("TOP").transform;
			backgroundTop.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
			backgroundTop.transform.localPosition = new Vector3(0, 0, -3);
			
			GameObject backgroundBottom = Instantiate(Resources.Load("TrophyBgBottomRetina")) as GameObject;
			backgroundBottom.transform.parent = GameObject.Find("BOTTOM").transform;
			backgroundBottom.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
			backgroundBottom.transform.localPosition = new Vector3(0, 0, -3);
		}
		else
		{
			
			GameObject backgroundTop = Instantiate(Resources.Load("TrophyBgTop")) as GameObject;
			backgroundTop.transform.parent = GameObject.Find("TOP").transform;
			backgroundTop.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
			backgroundTop.transform.localPosition = new Vector3(0, 0, -3);
			
			GameObject backgroundBottom = Instantiate(Resources.Load("TrophyBgBottom")) as GameObject;
			backgroundBottom.transform.parent = GameObject.Find("BOTTOM").transform;
			backgroundBottom.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
			backgroundBottom.transform.localPosition = new Vector3(0, 0, -3);
		}
		
		SceneTransitionManager.Instance.StartCoroutine(SceneTransitionManager.Instance.CoStartScene());
		// The overlay is shown before CoStartLoad begins, so the screen stays dimmed while the
		// network check and sign-in state are worked out.
		EnableLoadOverlay();
		StartCoroutine(CoUnload());
		StartCoroutine(CoStartLoad());
		gameObject.GetComponent<ScreenRaycaster>().Cameras = new Camera[]{cam};
	}
	
	/// <summary>
	/// Decides connectivity first from the OS reachability flag, then by fetching a web page,
	/// treating any WWW error as offline. When online and connected to Google Play, it shows the
	/// normal friends view after 0.6 s. Otherwise it removes the overlay, plays the intro and shows
	/// a login or authentication message.
	/// </summary>
	private IEnumerator CoStartLoad()
	{
		
		bool InternetConnectivity = false;
		
		if (Application.internetReachability == NetworkReachability.NotReachable) {
			Debug.Log ("no network");

		}
		else
		{
			// Yielding on the WWW suspends the coroutine until the request finishes or fails.
			WWW www = new WWW(@"http://www.google.com");
			// wait until the request has completed
			yield return www;
		
			try {
				if (!string.IsNullOrEmpty(www.error))
				{
					InternetConnectivity = false;
				}
				else
				{
					InternetConnectivity = true;
				}
			} catch
			{
				InternetConnectivity = false;
			}


		}
		
		
		if (InternetConnectivity)
		{ 
			
			
			yield return new WaitForSeconds(0.6f);
			
			if(ObscuredPrefs.GetBool("isAmazon")){
			}
			else
			{
				if(GooglePlayConnection.State == GPConnectionState.STATE_CONNECTED){
					this.ShowNormalFriends();
				}
				else
				{
					this.DisableLoadOverlay();
					if(!this.listOpen){
						this.StartCoroutine(this.CoStart());
						this.listOpen = true;	
					}
					this.errorText.SetText(I2.Loc.ScriptLocalization.Get("trophy.login"));
				}
			}
		}
		else
		{
			//when no internet
			this.DisableLoadOverlay();
			if(!this.listOpen){
				this.StartCoroutine(this.CoStart());
				this.listOpen = true;	
			}
			this.errorText.SetText(I2.Loc.ScriptLocalization.Get("trophy.authenticationfailed"));
		}
	}
	
	/// <summary>
	/// One-shot handler that unsubscribes itself first. On success it records playerAuthBefore and
	/// loads the default view, but only while TrophyScene is still current. A resolution in
	/// progress hands the final result to OnSignInComplete, and any other failure shows the
	/// authentication error.
	/// </summary>
	private void ActionConnectionResultReceived(GooglePlayConnectionResult result ) {
		GooglePlayConnection.ActionConnectionResultReceived -= ActionConnectionResultReceived;

		if(result.IsSuccess) {
			
			if(LoadManager.GetCurrentScene() == "TrophyScene"){
				ObscuredPrefs.SetBool("playerAuthBefore", true);
				ObscuredPrefs.Save();
				
				this.ShowNormalFriends();
			}
		} else {
			
			if(result.code == GP_ConnectionResultCode.RESOLUTION_STARTED)
			{
				GooglePlayConnection.ActionConnectionResultReceived += OnSignInComplete;
			}
			else
			{
				//when it failed to connect
				this.DisableLoadOverlay();
				if(!this.listOpen){
					this.StartCoroutine(this.CoStart());
					this.listOpen = true;	
				}
				this.errorText.SetText(I2.Loc.ScriptLocalization.Get("trophy.authenticationfailed"));
			}
		}
	}
	
	/// <summary>
	/// Final step of a resolved sign-in; it also removes itself before acting, and handles SUCCESS
	/// the same way as a direct success.
	/// </summary>
	private void OnSignInComplete( GooglePlayConnectionResult result ) {
		GooglePlayConnection.ActionConnectionResultReceived -= OnSignInComplete;
		
		Debug.Log ("Sign in complete: " + result.code);
		
		if(result.code == GP_ConnectionResultCode.SUCCESS)
		{
			
			if(LoadManager.GetCurrentScene() == "TrophyScene"){
				ObscuredPrefs.SetBool("playerAuthBefore", true);
				ObscuredPrefs.Save();
				
				this.ShowNormalFriends();
			}
		}
		else
		{
			this.DisableLoadOverlay();
			if(!this.listOpen){
				this.StartCoroutine(this.CoStart());
				this.listOpen = true;	
			}
			this.errorText.SetText(I2.Loc.ScriptLocalization.Get("trophy.authenticationfailed"));
		}
	}
	
	void ShowHighscore()
	{
		StartCoroutine(CoLoadHighscore());	
	}
	
	/// <summary>
	/// Turns off the collider of every object tagged "button" so the screen behind does not react,
	/// then creates the daily highscore menu under Scaler and starts it.
	/// </summary>
	private IEnumerator CoLoadHighscore()
	{
		GameObject[] buttons = GameObject.FindGameObjectsWithTag("button");
		
		foreach(GameObject go in buttons)
		{
			go.GetComponent<BoxCollider>().enabled = false;
		}
		
		GameObject resultMenu = Instantiate(Resources.Load("dailyHighscoreMenu")) as GameObject;
		resultMenu.transform.parent = GameObject.Find ("Scaler").transform;
		resultMenu.transform.localScale = new Vector3(1f, 1f, 1f);
		resultMenu.GetComponent<dailyHighscoreController>().StartResult();
		yield return null;
	}
	
	IEnumerator CoUnload()
	{
		// Waits 1.6 s after the scene starts before freeing assets that are no longer referenced.
		yield return new WaitForSeconds(1.6f);
		Resources.UnloadUnusedAssets ();
	}
	
	/// <summary>
	/// Opens the Google Play achievements UI; in the Amazon build the click does nothing.
	/// </summary>
	void GameCenter()
	{

		if(!ObscuredPrefs.GetBool("isAmazon")){
			SA.Common.Pattern.Singleton<GooglePlayManager>.Instance.ShowAchievementsUI();
		}
	}
	
	/// <summary>
	/// Intro timeline: after 0.2 s the roll sprite plays and drops to y -2143 over 1 s. When it
	/// lands, the Scaler shakes, the roll object is destroyed and two smoke puffs appear.
	/// </summary>
	IEnumerator CoStart()
	{
		yield return new WaitForSeconds(0.2f);
		
		this.rollAnimation.transform.Find("roll").gameObject.GetComponent<tk2dSpriteAnimator>().Play();
		iTween.MoveTo(this.rollAnimation, iTween.Hash("y", -2143, "islocal", true, "easeType", iTween.EaseType.easeInQuart, "time", 1f));
		
		AudioController.Play("menuAppear");
		
		yield return new WaitForSeconds(1f);
		
		StartCoroutine(Shake(8, 0.3f));
		Destroy(this.rollAnimation);
		
		
		for(int i = 0; i < 2; i ++){
			GameObject puff = Instantiate(Resources.Load("smokePuffFx")) as GameObject;
			puff.transform.parent = GameObject.Find("Layout").transform;
			float xPos = -300;
			if(i == 1){
				xPos = 300;	
			}
			// Puffs are centred at x -300 and 300, each moved by an integer from -300 to 299, so
			// they can overlap or cross the middle.
			puff.transform.localPosition = new Vector3(xPos+Random.Range(-300, 300), -2143, -3);
			puff.transform.localScale = new Vector3(1f, 1f, 1f);
			// Sorting order 50 draws the puffs above the layout sprites.
			puff.GetComponent<SortingLayerExposed>().order = 50;
			puff.GetComponent<SortingLayerExposed>().UpdateOrder();
		}
	}
	
	/// <summary>
	/// Shakes the Scaler by random offsets within plus or minus magnitude. The damper stays at 1
	/// for the first 75% of the duration and then falls linearly to 0. For example, at 87.5% it is
	/// 1 - (3.5 - 3) = 0.5, so magnitude 8 gives offsets up to 4.
	/// </summary>
	private IEnumerator Shake(float magnitude, float duration) {
		GameObject anker = GameObject.Find("Scaler");
		float elapsed = 0.0f;
		Vector3 originalCamPos = anker.transform.localPosition;
		
		while(elapsed < duration) {
			elapsed += Time.deltaTime;          
			
			float percentComplete = elapsed / duration;         
			float damper = 1.0f - Mathf.Clamp(4.0f * percentComplete - 3.0f, 0.0f, 1.0f);
			
			// map value to [-1, 1]
			float x = Random.value * 2.0f - 1.0f;
			float y = Random.value * 2.0f - 1.0f;
			x *= magnitude * damper;
			y *= magnitude * damper;
			
			anker.transform.localPosition = new Vector3(originalCamPos.x + x, originalCamPos.y + y, originalCamPos.z);
			
			yield return null;
		}
		
		// Restores the exact starting position so no random offset is left over.
		anker.transform.localPosition = originalCamPos;
	}
	
	/// <summary>
	/// A drag is tracked only when it started on dragArea and dragging is not blocked. Horizontal
	/// swipes move the strip live. On release, a move of more than 85 pixels steps activeItem and
	/// snaps to the new card, while a shorter move snaps back. Vertical swipes never move the
	/// strip, and their release just unlocks dragging.
	/// </summary>
	private void OnDrag(DragGesture gesture)
	{

		
		if(this.canDrag && !this.needToResetdrag){
			
			// The selection is checked on every call, but the flag is cleared only at Ended, so
			// the drag stays valid after the finger leaves the area.
			if(gesture.Selection && gesture.Selection == this.dragArea)
			{
				this.draggedOnArea = true;	
			}
			
			if(this.draggedOnArea){
				
				if(gesture.Phase == ContinuousGesturePhase.Started)
				{
					this.mouseStartX = gesture.Position.x;
				
				}
				else if(gesture.Phase == ContinuousGesturePhase.Updated)
				{
					
					// The direction comes from the total movement at the first update and is not
					// recomputed, so a drag that starts diagonally left stays a horizontal drag.
					if(!this.dragDirectionSet){
						this.dir = gesture.TotalMove.normalized;
						this.swipeDir = FingerGestures.GetSwipeDirection(dir);
						this.dragDirectionSet = true;
					}
					
					// The strip follows the finger at 90% of its horizontal movement.
					float snapSpeed = 0.9f;
					
					if(this.dragDirectionSet){
						if(this.swipeDir == FingerGestures.SwipeDirection.Left || 
						   this.swipeDir == FingerGestures.SwipeDirection.LowerLeftDiagonal ||
						   this.swipeDir == FingerGestures.SwipeDirection.UpperLeftDiagonal)
						{
							// A drag already locked to vertical cannot start moving the strip
							// sideways.
							if(this.dragDirection != "up" && this.dragDirection != "down"){
								this.dragDirection = "left";
								this.moveList.transform.localPosition = new Vector3(this.moveList.transform.localPosition.x + (gesture.DeltaMove.x*snapSpeed), this.moveList.transform.localPosition.y, this.moveList.transform.localPosition.z);
							}
						}
						else if(this.swipeDir == FingerGestures.SwipeDirection.Right || 
						        this.swipeDir == FingerGestures.SwipeDirection.LowerRightDiagonal ||
						        this.swipeDir == FingerGestures.SwipeDirection.UpperRightDiagonal)
						{
							if(this.dragDirection != "up" && this.dragDirection != "down"){
								this.dragDirection = "right";
								this.moveList.transform.localPosition = new Vector3(this.moveList.transform.localPosition.x + (gesture.DeltaMove.x*snapSpeed), this.moveList.transform.localPosition.y, this.moveList.transform.localPosition.z);
							}
						}
						else if(this.swipeDir == FingerGestures.SwipeDirection.Up)
						{
							if(this.dragDirection != "left" && this.dragDirection != "right"){
								this.dragDirection = "up";
							}
						}
						else if(this.swipeDir == FingerGestures.SwipeDirection.Down)
						{
							if(this.dragDirection != "left" && this.dragDirection != "right"){
								this.dragDirection = "down";
							}
						}
					}
					
				}
				else if(gesture.Phase == ContinuousGesturePhase.Ended)
				{
					// canRelease and canDrag stay false after this point until CoMoveList, a
					// result handler or the vertical and empty branches below turn them back on.
					this.draggedOnArea = false;
					if(this.canRelease){
						this.canRelease = false;
						this.canDrag = false;
						this.dragDirectionSet = false;

						
						float mouseEndX = gesture.Position.x;

						if(this.dragDirection != "empty"){
							// Threshold example: a start at x 400 and a release at 300 on a left
							// drag gives 300 < 315, so activeItem goes up by one; a release at 330
							// snaps back.
							int minOffsetX = 85;
							
							switch(this.dragDirection)
							{
							case "right":
								if(mouseEndX>this.mouseStartX+minOffsetX){
									//jump
									if(this.activeItem>0){
										this.activeItem--;
										this.StartCoroutine(this.CoMoveList(false));
									}
									else
									{
										this.StartCoroutine(this.CoMoveList(true));
									}
								}
								else
								{
									//reset the list
									this.StartCoroutine(this.CoMoveList(true));
									
								}
								break;
							case "left":
								if(mouseEndX<this.mouseStartX-minOffsetX){
									//jump
									if(this.activeItem<5){
										this.activeItem++;
										this.StartCoroutine(this.CoMoveList(false));
									}
									else
									{
										this.StartCoroutine(this.CoMoveList(true));
									}
								}
								else
								{
									//reset the list
									this.StartCoroutine(this.CoMoveList(true));
									
								}
								break;
							default:
								// A vertical drag moved nothing, so all drag state is just
								// restored.
								this.canDrag = true;
								this.canRelease = true;
								this.dragDirection = "empty";
								this.interactionPhaseActive = false;
								break;
							}
						}
						else
						{
							// A drag with no Updated phase leaves dragDirection "empty" and is
							// treated as a tap.
							this.canDrag = true;
							this.canRelease = true;
							this.dragDirection = "empty";
							this.interactionPhaseActive = false;
						}
					}
				}
			}
		}
		else
		{
			
			// A drag during a tween is marked so that its later phases stay ignored after the
			// tween finishes.
			if(this.interactionPhaseActive){
				this.needToResetdrag = true;
			}
			
			if(gesture.Phase == ContinuousGesturePhase.Ended && !this.interactionPhaseActive){
				this.needToResetdrag = false;
			}
		}
	}
	
	/// <summary>
	/// Tweens moveList to the active card's x over 0.3 s and waits for it to finish. With reset
	/// true it only snaps back and turns dragging on again. With reset false it also punches the
	/// cards, lights the active banner and requests that card's leaderboard, leaving dragging off
	/// until the request's result handler turns it back on.
	/// </summary>
	private IEnumerator CoMoveList(bool reset){
		
		this.interactionPhaseActive = true;
		
		iTween.MoveTo(moveList, iTween.Hash("x", this.moveListXPos[this.activeItem], "islocal", true, "easeType", iTween.EaseType.easeInQuad, "time", 0.3f));
		
		if(!reset){
			AudioController.Play("swoosh");  
		}
		
		yield return new WaitForSeconds(0.3f);
	
		if(!reset){
			GameObject[] cardArr = GameObject.FindGameObjectsWithTag("glass");
			foreach(GameObject go in cardArr){
				int rotValue = 5;
				// Cards punch-rotate by -5 degrees after a right swipe and by 5 after a left
				// swipe.
				if(this.dragDirection == "right"){
					rotValue *= -1;
				}
				
				iTween.PunchRotation(go, iTween.Hash("z", rotValue, "islocal", true, "time", 0.6f));
			}
			
			
			this.HideAllBanners();
			GameObject.Find("trophyGlass"+this.activeItem+"(Clone)").transform.Find("banner").gameObject.transform.Find("text").GetComponent<TMP_Text>().color = new Color32(255,255,255,255);
			GameObject.Find("trophyGlass"+this.activeItem+"(Clone)").transform.Find("banner").gameObject.transform.Find("icon").GetComponent<tk2dSprite>().color = new Color32(255,255,255,255);
			
			
			// Card order 0-5 maps to normal, streak and constructed friends, then normal, streak
			// and constructed global.
			switch(this.activeItem)
			{
			case 0:
				this.EnableLoadOverlay();
				this.ShowNormalFriends();
				break;
			case 1:
				this.EnableLoadOverlay();
				this.ShowStreakFriends();
				break;
			case 2:
				this.EnableLoadOverlay();
				this.ShowConstructedFriends();
				break;
			case 3:
				this.EnableLoadOverlay();
				this.ShowNormalGlobal();
				break;
			case 4:
				this.EnableLoadOverlay();
				this.ShowStreakGlobal();
				break;
			case 5:
				this.EnableLoadOverlay();
				this.ShowConstructedGlobal();
				break;	
			}
		}
		else
		{
			this.canDrag = true;
			this.canRelease = true;
			this.dragDirection = "empty";
		}
		
		this.interactionPhaseActive = false;
	}
	
	/// <summary>
	/// Creates the overlay under the upper-centre anchor at sorting order 99, fades it from
	/// transparent black to half alpha over 0.2 s, and starts the native activity spinner. It does
	/// nothing while an overlay exists.
	/// </summary>
	private void EnableLoadOverlay()
	{
		if(!this.overlay)
		{
			this.overlay = Instantiate(Resources.Load("loadOverlay")) as GameObject;
			this.overlay.transform.parent = GameObject.Find("tk2dCamera").transform.Find("Anchor (UpperCenter)").transform;
			this.overlay.transform.localPosition = new Vector3(0, 0, -6);
			tk2dSlicedSprite overlayComp = this.overlay.GetComponent<tk2dSlicedSprite>();
			overlayComp.SortingOrder = 99;
			overlayComp.color = new Color32(0, 0, 0, 0);
			
			HOTween.To(overlayComp, 0.2f, new TweenParms().Prop("color", new Color(overlayComp.color.b, overlayComp.color.g, overlayComp.color.b, 0.5f)));
			
			Handheld.SetActivityIndicatorStyle(AndroidActivityIndicatorStyle.Small);
			Handheld.StartActivityIndicator();
		}
	}
	
	private void DisableLoadOverlay()
	{
		StartCoroutine(CoDisableLoadOverlay());
	}
	
	/// <summary>
	/// Fades the overlay to zero alpha, stops the spinner, and destroys the overlay after the 0.2 s
	/// fade. It does nothing when there is no overlay.
	/// </summary>
	private IEnumerator CoDisableLoadOverlay()
	{
		if(this.overlay)
		{
			tk2dSlicedSprite overlayComp = this.overlay.GetComponent<tk2dSlicedSprite>();
			HOTween.To(overlayComp, 0.2f, new TweenParms().Prop("color", new Color(overlayComp.color.b, overlayComp.color.g, overlayComp.color.b, 0)));
			
			Handheld.StopActivityIndicator();
			
			yield return new WaitForSeconds(0.2f);
			Destroy(this.overlay);
		}
	}
	
	
	/// <summary>
	/// Each Show method sets one reach/type pair and starts the shared request; the pair decides
	/// which board, collection and row prefab are used.
	/// </summary>
	private void ShowNormalGlobal()
	{
		this.highscoreReach = "global";
		this.highscoreType = "normalMode";
		this.StartCoroutine(this.CoShowHighscores());
	}
	
	private void ShowNormalFriends()
	{
		this.highscoreReach = "friends";
		this.highscoreType = "normalMode";
		this.StartCoroutine(this.CoShowHighscores());
	}
	
	private void ShowConstructedGlobal()
	{
		this.highscoreReach = "global";
		this.highscoreType = "constructedMode";
		this.StartCoroutine(this.CoShowHighscores());
	}
	
	private void ShowConstructedFriends()
	{
		this.highscoreReach = "friends";
		this.highscoreType = "constructedMode";
		this.StartCoroutine(this.CoShowHighscores());
	}

	private void ShowStreakFriends()
	{
		this.highscoreReach = "friends";
		this.highscoreType = "streakMode";
		this.StartCoroutine(this.CoShowHighscores());
	}
	
	private void ShowStreakGlobal()
	{
		this.highscoreReach = "global";
		this.highscoreType = "streakMode";
		this.StartCoroutine(this.CoShowHighscores());
	}
	
	/// <summary>
	/// Greys the text and icon of every banner by tag; the caller then lights only the active card.
	/// </summary>
	private void HideAllBanners()
	{
		GameObject[] bannerTexts = GameObject.FindGameObjectsWithTag("trophyText");
		GameObject[] bannerIcons = GameObject.FindGameObjectsWithTag("trophyIcon");
		
		foreach(GameObject go in bannerTexts){
			go.GetComponent<TMP_Text>().color = new Color32(100,100,100,255);
		}
		
		foreach(GameObject go in bannerIcons){
			go.GetComponent<tk2dSprite>().color = new Color32(100,100,100,255);
		}
	}
	
	/// <summary>
	/// Clears the old rows, scrolls Content back to y 0 and hides the Amazon login button. It then
	/// requests the top 30 all-time scores of the selected board and collection from Google Play;
	/// the result arrives later in ActionScoreRequestReceived.
	/// </summary>
	IEnumerator CoShowHighscores()
	{	
		GameObject[] listItems = GameObject.FindGameObjectsWithTag("listItem");
		foreach(GameObject card in listItems){
			Destroy(card);
		}
		
		GameObject.Find("Content").transform.localPosition = new Vector3(GameObject.Find("Content").transform.localPosition.x, 0, GameObject.Find("Content").transform.localPosition.z);
		
		this.amazonLoginButton.gameObject.SetActive(false);
		
		//android
		if(!ObscuredPrefs.GetBool("isAmazon"))
		{
			// The handler is subscribed before the request is made so the result cannot be missed,
			// and it unsubscribes itself when called.
			GooglePlayManager.ActionScoresListLoaded += ActionScoreRequestReceived;
			if(this.highscoreType == "normalMode"){
				this.selectedLeaderBoardAndroid = leaderboardIDNormal;
				
				if(this.highscoreReach == "global"){
					selectedTypeAndroid = globalAndroid;
					SA.Common.Pattern.Singleton<GooglePlayManager>.Instance.LoadTopScores(leaderboardIDNormal, GPBoardTimeSpan.ALL_TIME, globalAndroid, 30);
				}else{
					selectedTypeAndroid = friendsAndroid;
					SA.Common.Pattern.Singleton<GooglePlayManager>.Instance.LoadTopScores(leaderboardIDNormal, GPBoardTimeSpan.ALL_TIME, friendsAndroid, 30);
				}
				
			}else if(this.highscoreType == "streakMode"){
				this.selectedLeaderBoardAndroid = leaderboardIDDelve;
				
				if(this.highscoreReach == "global"){
					selectedTypeAndroid = globalAndroid;
					SA.Common.Pattern.Singleton<GooglePlayManager>.Instance.LoadTopScores(leaderboardIDDelve, GPBoardTimeSpan.ALL_TIME, globalAndroid, 30);
				}else{
					selectedTypeAndroid = friendsAndroid;
					SA.Common.Pattern.Singleton<GooglePlayManager>.Instance.LoadTopScores(leaderboardIDDelve, GPBoardTimeSpan.ALL_TIME, friendsAndroid, 30);
				}
				
			}else{
				this.selectedLeaderBoardAndroid = leaderboardIDConstructed;
				
				if(this.highscoreReach == "global"){
					selectedTypeAndroid = globalAndroid;
					SA.Common.Pattern.Singleton<GooglePlayManager>.Instance.LoadTopScores(leaderboardIDConstructed, GPBoardTimeSpan.ALL_TIME, globalAndroid, 30);
				}else{
					selectedTypeAndroid = friendsAndroid;
					SA.Common.Pattern.Singleton<GooglePlayManager>.Instance.LoadTopScores(leaderboardIDConstructed, GPBoardTimeSpan.ALL_TIME, friendsAndroid, 30);
				}
			}
		}
		
		yield return null;
	}
	
	/// <summary>
	/// Shows the guest login message and the Amazon login button, wired to AmazonLogIn. It also
	/// ends any loading state the same way the error paths do.
	/// </summary>
	private void ShowLoginUI()
	{
		this.DisableLoadOverlay();
		if(!this.listOpen){
			this.StartCoroutine(this.CoStart());
			this.listOpen = true;	
		}
		this.errorText.SetText(I2.Loc.ScriptLocalization.Get("trophy.login.guest"));
		this.canDrag = true;
		this.canRelease = true;
		this.dragDirection = "empty";
		
		
		amazonLoginButton.gameObject.SetActive(true);
		amazonLoginButton.gameObject.transform.Find ("text").gameObject.GetComponent<tk2dTextMesh> ().text = I2.Loc.ScriptLocalization.Get ("trophy.login.login");
		amazonLoginButton.gameObject.transform.Find("text").gameObject.GetComponent<tk2dTextMesh>().Commit();
		
		amazonLoginButton.sendMessageTarget = this.gameObject;
		amazonLoginButton.SendMessageOnClickMethodName = "AmazonLogIn";
	}
	
	/// <summary>
	/// Shared failure path: removes the overlay, plays the intro once, shows the load-fail message
	/// and turns dragging back on.
	/// </summary>
	private void ShowLoadFailUI()
	{
		print ("result is empty no scores loaded");
		this.DisableLoadOverlay();
		if(!this.listOpen){
			this.StartCoroutine(this.CoStart());
			this.listOpen = true;	
		}
		this.errorText.SetText(I2.Loc.ScriptLocalization.Get("trophy.loadfail"));
		this.canDrag = true;
		this.canRelease = true;
		this.dragDirection = "empty";
	}
	
	/// <summary>
	/// One-shot result handler that acts only while TrophyScene is current. On success it reads
	/// ranks 1-30 from the stored board and collection and adds a row for each score that exists
	/// and passes the checks. Every outcome turns dragging back on and plays the intro once.
	/// </summary>
	private void ActionScoreRequestReceived(GooglePlayResult result) {
		GooglePlayManager.ActionScoresListLoaded -= ActionScoreRequestReceived;
		
		if(LoadManager.GetCurrentScene()=="TrophyScene"){
			
			
			// score request received, check for errors; if there are none, the requested score values can be read
			if(result.isSuccess) {
				GPLeaderBoard leaderBoard = SA.Common.Pattern.Singleton<GooglePlayManager>.Instance.GetLeaderBoard(this.selectedLeaderBoardAndroid);
				
				if(leaderBoard != null) {
					// Rows start at (180, -190) and each shown row moves the next down by 290.
					// Skipped scores leave no gap: the third shown row is at -770.
					int xPos = 180;
					int yPos = -190;
					
					print ("loop");
					// Ranks start at 1 and stop at 30, the same count passed to LoadTopScores.
					for(int i = 1; i<=30; i++){
						GPScore score = leaderBoard.GetScore(i, GPBoardTimeSpan.ALL_TIME, this.selectedTypeAndroid);
						if(score != null) {
							
							if(this.highscoreType == "normalMode" || this.highscoreType == "constructedMode"){
								string scoreString = score.LongScore.ToString();
								// Normal and constructed scores must have at least 19 digits.
								// Digit 0 must be 1 or 2, digits 1-3 are 0-999, and the five
								// 3-digit groups after them must each be 0-39. For example,
								// 1123005010020030039 passes, while a group of 040 rejects the
								// row.
								bool validate = scoreString.Length >= 19;
								
								if(validate){
									int outcome = int.Parse(scoreString[0].ToString());
									int gold = int.Parse(scoreString.Substring(1,3));
									int card1 = int.Parse(scoreString.Substring(4,3));
									int card2 = int.Parse(scoreString.Substring(7,3));
									int card3 = int.Parse(scoreString.Substring(10,3));
									int card4 = int.Parse(scoreString.Substring(13,3));
									int card5 = int.Parse(scoreString.Substring(16,3));
									
									if(outcome>2 || outcome < 1){
										validate = false;
									}
									if(gold>999 || gold < 0){
										validate = false;
									}
									if(card1>39 || card1 < 0){
										validate = false;
									}
									if(card2>39 || card2 < 0){
										validate = false;
									}
									if(card3>39 || card3 < 0){
										validate = false;
									}
									if(card4>39 || card4 < 0){
										validate = false;
									}
									if(card5>39 || card5 < 0){
										validate = false;
									}
								}
							
		
								// Rows that fail any check are skipped without advancing yPos.
								if(validate){
									string prefabString = "TrophyListItem";
									// Friends views use a separate row prefab and also mark the
									// row with isFriend.
									if(this.highscoreReach == "friends"){
										prefabString = "TrophyListItemFriends";
									}
									GameObject card = Instantiate(Resources.Load(prefabString)) as GameObject;
									card.transform.parent = GameObject.Find("Content").transform;
									card.transform.localPosition = new Vector3(xPos, yPos, 1);
									card.transform.localScale = new Vector3(1f, 1f, 1f);
									card.GetComponent<trophyListItemControllerAndroid>().score = score;
									if(this.highscoreReach == "friends"){
										card.GetComponent<trophyListItemControllerAndroid>().isFriend = true;
									}
									card.GetComponent<trophyListItemControllerAndroid>().selectedType = this.selectedTypeAndroid;
									card.GetComponent<trophyListItemControllerAndroid>().selectedLeaderBoard = selectedLeaderBoardAndroid;
									card.GetComponent<trophyListItemControllerAndroid>().Display();
									yPos -= 290;
								}
							}
							else
							{
								// Streak scores are shown without any digit checks and use their
								// own row prefab and controller.
								string prefabString = "TrophyListItemStreak";
								GameObject card = Instantiate(Resources.Load(prefabString)) as GameObject;
								card.transform.parent = GameObject.Find("Content").transform;
								card.transform.localPosition = new Vector3(xPos, yPos, 1);
								card.transform.localScale = new Vector3(1f, 1f, 1f);
								card.GetComponent<trophyListItemStreakControllerAndroid>().score = score;
								if(this.highscoreReach == "friends"){
									card.GetComponent<trophyListItemStreakControllerAndroid>().isFriend = true;
								}
								card.GetComponent<trophyListItemStreakControllerAndroid>().selectedType = this.selectedTypeAndroid;
								card.GetComponent<trophyListItemStreakControllerAndroid>().selectedLeaderBoard = selectedLeaderBoardAndroid;
								card.GetComponent<trophyListItemStreakControllerAndroid>().Display();
								yPos -= 290;
							}
						}
					}
					
					// The scroll length is recalculated after every row exists, so the list
					// scrolls over all of them.
					this.scrollList.GetComponent<tk2dUIScrollableArea>().CalculateContentLength(20f);
					
					
					GameObject.Find("Content").transform.localPosition = new Vector3(0f, 0f, 0f);
					print(GameObject.Find("Content").transform.localPosition);

					
					this.DisableLoadOverlay();
					errorText.SetText(string.Empty);
					// The intro plays here on the first successful load, because CoStartLoad
					// leaves that to this handler when Google Play is connected.
					if(!this.listOpen){
						this.StartCoroutine(this.CoStart());
						this.listOpen = true;	
					}
					this.canDrag = true;
					this.canRelease = true;
					this.dragDirection = "empty";
					
				} else{
					// A missing board is reported as an empty leaderboard rather than as a load
					// failure.
					this.DisableLoadOverlay();
					if(!this.listOpen){
						this.StartCoroutine(this.CoStart());
						this.listOpen = true;	
					}
					this.errorText.SetText(I2.Loc.ScriptLocalization.Get("trophy.leaderboardempty"));
					this.canDrag = true;
					this.canRelease = true;
					this.dragDirection = "empty";
				}
			}
			else{
				// A failed request shows the load-fail message but otherwise ends the same way as
				// a successful one.
				this.DisableLoadOverlay();
				if(!this.listOpen){
					this.StartCoroutine(this.CoStart());
					this.listOpen = true;	
				}
				
				this.errorText.SetText(I2.Loc.ScriptLocalization.Get("trophy.loadfail"));
				this.canDrag = true;
				this.canRelease = true;
				this.dragDirection = "empty";
			}
		}
	}
	
	/// <summary>
	/// Stops the spinner, clears startAnimation, and returns to StartScene through CoLoadLevel.
	/// </summary>
	private void Close()
	{
		Handheld.StopActivityIndicator();
		
		ObscuredPrefs.SetBool("startAnimation", false);
		this.StartCoroutine(this.CoLoadLevel("StartScene"));
	}
	
	/// <summary>
	/// Stores and saves the target scene under levelToLoad before starting the transition's end
	/// coroutine on the SceneTransitionManager instance.
	/// </summary>
	private IEnumerator CoLoadLevel(string level)
	{
		ObscuredPrefs.SetString("levelToLoad", level);
		ObscuredPrefs.Save ();
		
		
		SceneTransitionManager.Instance.StartCoroutine(SceneTransitionManager.Instance.CoEndScene());
		
		yield return null;
	}
}
