/*
 * Runs a quest screen with two horizontal carousels, one of dealers and one of avatars, whose
 * unlock state comes from comma-separated "0"/"1" strings in ObscuredPrefs. Awake wires the
 * buttons and builds the background, then CreateDealerList builds the dealers and calls
 * CreateAvatarList, which restores the saved indices. OnDrag turns a finished horizontal swipe
 * into an index change, and CoMoveList tweens the list to that slot, saves the index and refreshes
 * the quest texts. The flags canDrag, canRelease, needToResetdrag and interactionPhaseActive block
 * new input until the 0.3 s snap ends. The unlock buttons rewrite one entry of the string to "1"
 * and then play an animation coroutine that re-enables dragging when it ends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using CodeStage.AntiCheat.ObscuredTypes;

using Holoville.HOTween;

using I2.Loc;

using TMPro;

/// <summary>
/// tk2dUIItem buttons call Close, MoveLeft, MoveRight, ToggleAndroid, UnlockDealer and UnlockAvatar
/// by their string names, so renaming any of those methods breaks its button without a compile
/// error.
/// </summary>
public class questController : MonoBehaviour
{

	#region public fields

	/// <summary>
	/// dealerList and avatarList are the parents that slide horizontally; dealerTouchArea and
	/// avatarTouchArea are compared with gesture.Selection to decide which list a drag moves.
	/// </summary>
	public GameObject
		closeButton,
		dealerList,
		questBoxDealerTop,
		questTextDealerTop,
		questBoxDealerBottom,
		questTextDealerBottom,
		dealerName,
		dealerTouchArea,
		questBoxDealerButton,
		avatarList,
		questBoxAvatarTop,
		questTextAvatarTop,
		questBoxAvatarBottom,
		questTextAvatarBottom,
		avatarName,
		avatarTouchArea,
		questBoxAvatarButton,
		handR,
		handL
		;

	public TMP_Text
		dealerNameText,
		avatarNameText,
		avatarQuestTopText, avatarQuestBottomText,
		dealerQuestTopText, dealerQuestBottomText,
		dealerQuestButtonText, avatarQuestButtonText
		;

	/// <summary>
	/// When the screen ratio is 2 or more, Awake moves these five transforms down by half the
	/// screen offset.
	/// </summary>
	public Transform backgroundT, dealerT, avatarT, handRT, handLT;
	public Camera cam;

	#endregion

	#region private fields

	/// <summary>
	/// Index into the position lists, the item lists and the unlock strings alike; each change is
	/// saved under "activeDealer" or "activeAvatar".
	/// </summary>
	int
		activeDealer
		, activeAvatar
		;
	/// <summary>
	/// Front and back slots of the stacked card pair at avatar index 0, recorded in
	/// CreateAvatarList; ToggleAndroid and UpdateAvatarQuestUI swap the two cards between these
	/// slots.
	/// </summary>
	float frontX, frontY, backX, backY;
	/// <summary>
	/// Tell CoMoveList which list to animate; it checks dealer first, so the dealer list wins when
	/// both are true.
	/// </summary>
	bool avatar, dealer;
	/// <summary>
	/// canDrag gates new drags and the hand buttons; canRelease lets only one drag end be handled
	/// per snap; needToResetdrag ignores the rest of a gesture that began during a snap;
	/// dragDirectionSet locks the swipe direction after its first sample; interactionPhaseActive is
	/// true while CoMoveList runs.
	/// </summary>
	bool
		canDrag = true
		, canRelease = true
		, needToResetdrag = false
		, dragDirectionSet
		, interactionPhaseActive
		;

	/// <summary>
	/// mouseStartX holds the screen x at the Started phase; OnDrag compares it with the end x
	/// against an 85-unit threshold.
	/// </summary>
	float
		lastMousePosX
		, lastMousePosY
		, mouseStartX
		, keyOrgX
		, keyOrgY
		;

	/// <summary>
	/// Slot i sits at x = i * -1215, the negative of item i's x (1215 * i), so that item lands at
	/// local x 0; index 2 gives -2430 against an item at +2430.
	/// </summary>
	List<GameObject> dealerItems = new List<GameObject>();
	List<int> dealerListPositions = new List<int>();

	/// <summary>
	/// Slot i is i * -400 and item i sits at -415 + 400 * i, so the active card always lands at x
	/// -415; index 1 gives -400 + -15 = -415.
	/// </summary>
	List<GameObject> avatarItems = new List<GameObject>();
	List<int> avatarListPositions = new List<int>();

	bool
		draggedOnDealer
		, draggedOnAvatar
		;

	/// <summary>
	/// Direction of the first Updated frame of a drag; later frames reuse it until the drag ends.
	/// </summary>
	Vector2 dir;
	FingerGestures.SwipeDirection swipeDir;

	/// <summary>
	/// One of "empty", "left", "right", "up" or "down"; a horizontal value blocks the vertical ones
	/// for the rest of the drag and the reverse, and every release puts it back to "empty".
	/// </summary>
	string dragDirection = "empty";

	GameObject moveList;
	bool activeItem;

	/// <summary>
	/// [0] is the card for avatar 0 and [1] is the extra "android" card stacked behind it; only
	/// index 0 has this pair.
	/// </summary>
	GameObject[] toggleCards = new GameObject[2];

	/// <summary>
	/// Only one Shake runs at a time, because each one restores the Scaler position it recorded
	/// when it started.
	/// </summary>
	bool canShake = true;

	#endregion

	/// <summary>
	/// Order matters: the button targets are wired first, the backgrounds are spawned, both lists
	/// are built with their saved indices, the scene start transition runs, and the layout is
	/// shifted last.
	/// </summary>
	void Awake()
	{

		closeButton.GetComponent<tk2dUIItem>().sendMessageTarget = this.gameObject;
		closeButton.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "Close";

		handL.GetComponent<tk2dUIItem>().sendMessageTarget = this.gameObject;
		handL.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "MoveLeft";

		handR.GetComponent<tk2dUIItem>().sendMessageTarget = this.gameObject;
		handR.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "MoveRight";

		// bg
		if (ObscuredPrefs.GetBool("music"))
		{
			GameObject.Find("Intro").GetComponent<sharedAudio>().FadeOut();
			GameObject.Find("TaverneAtmo").GetComponent<sharedAudio>().FadeIn();
		}

		// A screen height of 1280 or more picks the "Retina" background prefabs; in both branches
		// the bottom piece sits 1136 units below the top piece's origin.
		if(Screen.height >= 1280)
		{
			// ipad retina or iphone retina ca
			GameObject bgTop = Instantiate(Resources.Load("QuestBgTopRetina")) as GameObject;
			bgTop.transform.parent = GameObject.Find ("TOP").transform;
			bgTop.transform.localScale = new Vector3(1,1,1);
			bgTop.transform.localPosition = new Vector3(0,0,-3);
			
			GameObject bgBottom = Instantiate(Resources.Load("QuestBgBottomRetina")) as GameObject;
			bgBottom.transform.parent = GameObject.Find ("BOTTOM").transform;
			bgBottom.transform.localScale = new Vector3(1,1,1);
			bgBottom.transform.localPosition = new Vector3(0,-1136,-3);
		}
		else
		{
			// normal
			GameObject bgTop = Instantiate(Resources.Load("QuestBgTop")) as GameObject;
			bgTop.transform.parent = GameObject.Find ("TOP").transform;
			bgTop.transform.localScale = new Vector3(1,1,1);
			bgTop.transform.localPosition = new Vector3(0,0,-3);
			
			GameObject bgBottom = Instantiate(Resources.Load("QuestBgBottom")) as GameObject;
			bgBottom.transform.parent = GameObject.Find ("BOTTOM").transform;
			bgBottom.transform.localScale = new Vector3(1,1,1);
			bgBottom.transform.localPosition = new Vector3(0,-1136,-3);
		}
		// Waits 1.6 s and then releases assets that are no longer referenced, after the scene
		// setup above has finished.
		StartCoroutine(this.CoUnload());



		// Limits gesture raycasts to cam, so gesture.Selection only resolves to objects that cam
		// renders.
		GetComponent<ScreenRaycaster>().Cameras = new Camera[]{cam};

		// Also builds the avatar list, so dealerItems, avatarItems and toggleCards are all filled
		// once this returns.
		CreateDealerList();

		// unlockpopup
		SceneTransitionManager.Instance.StartCoroutine(SceneTransitionManager.Instance.CoStartScene());

		// The initial true is overwritten; the saved flag alone decides whether the unlock menu
		// opens.
		bool unlocked = true;
		unlocked = ObscuredPrefs.GetBool("androidIsUnlocked");
		if(!unlocked)
		{
			StartCoroutine(CoOpenUnlockMenu("quests"));
		}

		// coordinate ipad fix
		if(UIUtility.GetScreenRatio() >= 2)
		{
			backgroundT.transform.localPosition = new Vector3(backgroundT.transform.localPosition.x, backgroundT.transform.localPosition.y -  (UIUtility.GetScreenOffset() / 2), backgroundT.transform.localPosition.z);
			dealerT.transform.localPosition = new Vector3(dealerT.transform.localPosition.x, dealerT.transform.localPosition.y -  (UIUtility.GetScreenOffset() / 2), dealerT.transform.localPosition.z);
			avatarT.transform.localPosition = new Vector3(avatarT.transform.localPosition.x, avatarT.transform.localPosition.y -  (UIUtility.GetScreenOffset() / 2), avatarT.transform.localPosition.z);
			handRT.transform.localPosition = new Vector3(handRT.transform.localPosition.x, handRT.transform.localPosition.y -  (UIUtility.GetScreenOffset() / 2), handRT.transform.localPosition.z);
			handLT.transform.localPosition = new Vector3(handLT.transform.localPosition.x, handLT.transform.localPosition.y -  (UIUtility.GetScreenOffset() / 2), handLT.transform.localPosition.z);
		}

	}

	/// <summary>
	/// Disables the BoxCollider on every "button"-tagged object before the 0.8 s wait, so nothing
	/// behind the menu can be tapped; each tagged object must carry a BoxCollider. This method does
	/// not re-enable the colliders.
	/// </summary>
	IEnumerator CoOpenUnlockMenu(string type)
	{
		GameObject[] buttons = GameObject.FindGameObjectsWithTag("button");
		foreach(GameObject button in buttons)
		{
			button.GetComponent<BoxCollider>().enabled = false;
		}
		yield return new WaitForSeconds(0.8f);

		GameObject androidUnlockMenu = Instantiate(Resources.Load("androidUnlockMenu")) as GameObject;
		androidUnlockMenu.transform.parent = GameObject.Find ("Scaler").transform;
		androidUnlockMenu.transform.localScale = new Vector3(1,1,1);
		// The menu is parented under "Scaler" at y 1900; type is assigned before Setup so that
		// Setup can read it.
		androidUnlockMenu.transform.localPosition = new Vector3(0,1900,1);
		androidUnlockMenu.GetComponent<androidUnlockMenuController>().type = type;
		androidUnlockMenu.GetComponent<androidUnlockMenuController>().Setup();
		yield return null;
	}

	/// <summary>
	/// Hand button handler for the dealer list only; it uses the same guards as a drag and changes
	/// the index before CoMoveList reads it.
	/// </summary>
	void MoveLeft()
	{
		if(canDrag && (!interactionPhaseActive) && activeDealer > 0)
		{
			activeDealer--;
			dealer = true;
			StartCoroutine(this.CoMoveList(false));
		}
	}

	void MoveRight()
	{
		// The upper bound is the number of dealer slots, so a tap on the last dealer does nothing.
		if(canDrag && (!interactionPhaseActive) && activeDealer < dealerListPositions.Count-1)
		{
			activeDealer++;
			dealer = true;
			StartCoroutine(this.CoMoveList(false));
		}
	}

	IEnumerator CoUnload()
	{
		// The 1.6 s delay lets the backgrounds built in Awake settle before unused assets are
		// released.
		yield return new WaitForSeconds(1.6f);
		Resources.UnloadUnusedAssets();
	}

	void Close()
	{
		StartCoroutine(CoLoadLevel("StartScene"));
		ObscuredPrefs.SetBool("startAnimation", false);
	}

	/// <summary>
	/// Does not load the scene itself; the target name is stored under "levelToLoad" and saved
	/// before the transition manager's end-scene coroutine starts.
	/// </summary>
	IEnumerator CoLoadLevel(string level)
	{
		ObscuredPrefs.SetString ("levelToLoad", level);
		// DON'T FORGET TO SAVE!!!!!
		ObscuredPrefs.Save(); 

		SceneTransitionManager.Instance.StartCoroutine(SceneTransitionManager.Instance.CoEndScene());
		yield return null;
	}

	/// <summary>
	/// Reads "unlockedDealers" as comma-separated entries, one per dealer; the number of entries
	/// sets the number of slots, and Resources needs a "dealerItem" + i prefab for each index.
	/// </summary>
	void CreateDealerList()
	{
		string unlockedDealers = ObscuredPrefs.GetString ("unlockedDealers");
		List<string> unlockedDealersList = unlockedDealers.Split(',').ToList();
		for(int i = 0; i < unlockedDealersList.Count; i++)
		{
			dealerListPositions.Add(i * -1215);
		}

		// make items
		int positionItem = 0;
		for(int i = 0; i < unlockedDealersList.Count; i++)
		{
			GameObject dealerItem = Instantiate(Resources.Load("dealerItem" + i)) as GameObject;
			dealerItem.transform.parent = dealerList.transform;
			dealerItem.transform.localScale = new Vector3(1, 1, 1);
			dealerItem.transform.localPosition = new Vector3(positionItem, -590, 0);
			dealerItems.Add(dealerItem);
			// Only an entry of exactly "0" is drawn black; any other value keeps the prefab's own
			// color.
			if(unlockedDealersList[i] == "0")
			{
				dealerItem.GetComponent<tk2dSprite>().color = new Color(0,0,0,1);
			}
			positionItem+=1215;

		}



		// The saved index must be a valid slot for the list built above, or the lookup into
		// dealerListPositions throws.
		activeDealer = ObscuredPrefs.GetInt("activeDealer");
		dealerList.transform.localPosition = new Vector3(dealerListPositions[activeDealer], 0, 0);

		// Both calls read activeDealer and dealerItems, so they must run after the items and the
		// index are set.
		UpdateHands();
		UpdateDealerQuestUI();

		CreateAvatarList();
	}

	/// <summary>
	/// Reads "unlockedAvatars" the same way; every card uses the one "avatarItem" prefab and gets
	/// its picture from the sprite "avatar" + i.
	/// </summary>
	void CreateAvatarList()
	{
		string unlockedAvatars = ObscuredPrefs.GetString ("unlockedAvatars");

		List<string> unlockedAvatarsList = unlockedAvatars.Split(',').ToList();
		for(int i = 0; i < unlockedAvatarsList.Count; i++)
		{
			avatarListPositions.Add(i * -400);
		}


		// make items
		int positionItem = -415;
		for(int i = 0; i < unlockedAvatarsList.Count; i++)
		{
			GameObject avatarItem = Instantiate(Resources.Load("avatarItem")) as GameObject;
			avatarItem.transform.parent = avatarList.transform;
			avatarItem.transform.localScale = new Vector3(1, 1, 1);
			avatarItem.transform.localPosition = new Vector3(positionItem, -1400, 0);
			avatarItem.transform.Find("card").gameObject.transform.Find("image").gameObject.GetComponent<tk2dSprite>().SetSprite("avatar" + i);
			avatarItems.Add(avatarItem);

			// An entry of "1" hides the pack overlay; any other value leaves the card covered by
			// its pack.
			if(unlockedAvatarsList[i] == "1")
			{
				avatarItem.transform.Find("pack").gameObject.SetActive(false);
			}

			// Only index 0 gets a second "android" card, placed 40 left and 40 up from the first
			// card; both cards get a 286x432 collider and ToggleAndroid as their tap target.
			if(i == 0)
			{
				GameObject android = Instantiate(Resources.Load("avatarItem")) as GameObject;
				android.transform.parent = avatarList.transform;
				android.transform.localScale = new Vector3(1, 1, 1);
				android.transform.localPosition = new Vector3(avatarItem.transform.localPosition.x - 40, avatarItem.transform.localPosition.y + 40, avatarItem.transform.localPosition.z);
				android.transform.Find("card").gameObject.transform.Find("image").gameObject.GetComponent<tk2dSprite>().SetSprite("android");
				android.transform.Find("pack").gameObject.SetActive(false);

				// Recorded before either card's z is set to -1, so the slots keep the prefab z and
				// ToggleAndroid always writes z -1 explicitly.
				frontX = avatarItem.transform.localPosition.x;
				frontY = avatarItem.transform.localPosition.y;
				backX = android.transform.localPosition.x;
				backY = android.transform.localPosition.y;

				android.AddComponent<BoxCollider>();
				android.GetComponent<BoxCollider>().size = new Vector3 (286, 432, 1);
				android.AddComponent<tk2dUIItem>();
				android.transform.localPosition = new Vector3(android.transform.localPosition.x, android.transform.localPosition.y, -1);
				android.GetComponent<tk2dUIItem>().sendMessageTarget = this.gameObject;
				android.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "ToggleAndroid";

				avatarItem.AddComponent<BoxCollider>();
				avatarItem.GetComponent<BoxCollider>().size = new Vector3 (286, 432, 1);
				avatarItem.AddComponent<tk2dUIItem>();
				avatarItem.transform.localPosition = new Vector3(avatarItem.transform.localPosition.x, avatarItem.transform.localPosition.y, -1);
				avatarItem.GetComponent<tk2dUIItem>().sendMessageTarget = this.gameObject;
				avatarItem.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "ToggleAndroid";

				toggleCards[0] = avatarItem;
				toggleCards[1] = android;
			}
			positionItem+=400;
		}

		// Same rule as for dealers: the saved index must be below the number of avatar entries.
		activeAvatar = ObscuredPrefs.GetInt("activeAvatar");
		avatarList.transform.localPosition = new Vector3(avatarListPositions[activeAvatar], 0, 0);

		UpdateAvatarQuestUI();

		canDrag = true;

	}

	/// <summary>
	/// Works only when "androidIsUnlocked" is set; otherwise it opens the unlock menu. It flips and
	/// saves "androidActive", then reads the flag again to choose which card of the pair goes in
	/// front.
	/// </summary>
	void ToggleAndroid()
	{
		if(ObscuredPrefs.GetBool("androidIsUnlocked")){
			print("toggle");		
			if(ObscuredPrefs.GetBool("androidActive"))
			{
				ObscuredPrefs.SetBool("androidActive", false);
			} else {
				ObscuredPrefs.SetBool("androidActive", true);
			}
			ObscuredPrefs.Save(); 



			// Sorting orders are 8/9/10 for the front card when avatar 0 is the active one and
			// 4/5/6 when another avatar is active; the back card always gets 1/2/3. With
			// androidActive true and activeAvatar 0, the android card moves to the front slot at
			// 8/9/10. The saved "activeAvatar" matches the field because CoMoveList saves each
			// change.
			if(ObscuredPrefs.GetBool("androidActive"))
			{
				if(ObscuredPrefs.GetInt("activeAvatar") == 0)
				{
					SetLayerForCard(toggleCards[1], 8, 9, 10);
					SetLayerForCard(toggleCards[0], 1, 2, 3);
					toggleCards[1].transform.localPosition = new Vector3(frontX, frontY, -1);
					toggleCards[0].transform.localPosition = new Vector3(backX, backY, -1);
				} else 
				{
					SetLayerForCard(toggleCards[1], 4, 5, 6);
					SetLayerForCard(toggleCards[0], 1, 2, 3);
					toggleCards[1].transform.localPosition = new Vector3(frontX, frontY, -1);
					toggleCards[0].transform.localPosition = new Vector3(backX, backY, -1);
				}
			} else
			{
				if(ObscuredPrefs.GetInt("activeAvatar") == 0)
				{
					SetLayerForCard(toggleCards[0], 8, 9, 10);
					SetLayerForCard(toggleCards[1], 1, 2, 3);
					toggleCards[0].transform.localPosition = new Vector3(frontX, frontY, -1);
					toggleCards[1].transform.localPosition = new Vector3(backX, backY, -1);
				} else
				{
					SetLayerForCard(toggleCards[0], 4, 5, 6);
					SetLayerForCard(toggleCards[1], 1, 2, 3);
					toggleCards[0].transform.localPosition = new Vector3(frontX, frontY, -1);
					toggleCards[1].transform.localPosition = new Vector3(backX, backY, -1);
				}
			}

		} else {
			StartCoroutine(CoOpenUnlockMenu("quests"));
		}
	}

	/// <summary>
	/// Sets the tk2d SortingOrder of the card's base, background and image children; callers pass
	/// ascending triples so the image draws over the background and the background over the base.
	/// The object must have card/base, card/background and card/image children.
	/// </summary>
	void SetLayerForCard(GameObject card, int baseLayer, int backgroundLayer, int imageLayer)
	{
		card.transform.Find("card").gameObject.transform.Find("base").gameObject.GetComponent<tk2dSprite>().SortingOrder = baseLayer;
		card.transform.Find("card").gameObject.transform.Find("background").gameObject.GetComponent<tk2dSprite>().SortingOrder = backgroundLayer;
		card.transform.Find("card").gameObject.transform.Find("image").gameObject.GetComponent<tk2dSprite>().SortingOrder = imageLayer;
	}

	/// <summary>
	/// Hides the left hand on the first dealer and the right hand on the last. With a single dealer
	/// the first branch wins, so the right hand stays visible and MoveRight's bound check stops the
	/// tap.
	/// </summary>
	void UpdateHands()
	{
		string unlockedDealers = ObscuredPrefs.GetString ("unlockedDealers");
		List<string> unlockedDealersList = unlockedDealers.Split(',').ToList();
		if(activeDealer == 0)
		{
			handR.SetActive(true);
			handL.SetActive(false);
		} else if(activeDealer == unlockedDealersList.Count - 1)
		{
			handR.SetActive(false);
			handL.SetActive(true);
		} else {
			handR.SetActive(true);
			handL.SetActive(true);
		}
	}

	/// <summary>
	/// FingerGestures drag handler. While input is allowed it tracks one drag over a touch area and
	/// resolves it on Ended; during a snap it only manages needToResetdrag.
	/// </summary>
	void OnDrag(DragGesture gesture)
	{
		if(canDrag && !needToResetdrag)
		{
			// The list is chosen from whichever touch area the gesture selects, and the flags stay
			// set until the Ended phase clears them.
			if(gesture.Selection)
			{
				if(gesture.Selection == dealerTouchArea)
				{
					draggedOnDealer = true;
					moveList = dealerList;
				} else if(gesture.Selection == avatarTouchArea)
				{
					draggedOnAvatar = true;
					moveList = avatarList;
				}
			}
			if(draggedOnDealer || draggedOnAvatar)
			{
				if(gesture.Phase == ContinuousGesturePhase.Started)
				{
					mouseStartX = gesture.Position.x;
				} else if(gesture.Phase == ContinuousGesturePhase.Updated)
				{
					// The direction comes once from the normalized total move, so a drag that
					// starts sideways keeps its classification even if it later bends.
					if(!dragDirectionSet)
					{ 						
						dir = gesture.TotalMove.normalized;
						swipeDir = FingerGestures.GetSwipeDirection(dir);
						dragDirectionSet = true;
					}
					// The list follows the finger's horizontal delta scaled by 0.9; a 100-unit
					// finger move shifts the list 90 units.
					float dragSpeed = 0.90f;
					if(dragDirectionSet)
					{
						if(swipeDir == FingerGestures.SwipeDirection.Left || swipeDir == FingerGestures.SwipeDirection.LowerLeftDiagonal || swipeDir == FingerGestures.SwipeDirection.UpperLeftDiagonal)
						{ 
							// Horizontal moves apply only when the drag is not already vertical.
							// Up and down only record the direction, never move the list, and end
							// in the default case below.
							if(dragDirection != "up" && dragDirection != "down"){
								dragDirection = "left";
								moveList.transform.localPosition = new Vector3(moveList.transform.localPosition.x + gesture.DeltaMove.x * dragSpeed, moveList.transform.localPosition.y, moveList.transform.localPosition.z);
							}
						} else if(swipeDir == FingerGestures.SwipeDirection.Right || swipeDir == FingerGestures.SwipeDirection.LowerRightDiagonal || swipeDir == FingerGestures.SwipeDirection.UpperRightDiagonal)
						{
							if(dragDirection != "up" && dragDirection != "down"){
								dragDirection = "right";
								moveList.transform.localPosition = new Vector3(moveList.transform.localPosition.x + gesture.DeltaMove.x * dragSpeed, moveList.transform.localPosition.y, moveList.transform.localPosition.z);
							}
						} else if(swipeDir == FingerGestures.SwipeDirection.Up)
						{
							if(dragDirection != "left" && dragDirection != "right"){
								dragDirection = "up";
							}
						} else if(swipeDir == FingerGestures.SwipeDirection.Down)
						{
							if(dragDirection != "left" && dragDirection != "right"){
								dragDirection = "down";
							}
						}
					}

				} else if(gesture.Phase == ContinuousGesturePhase.Ended)
				{
					// Turns the drag flags into the avatar and dealer selectors that CoMoveList
					// reads, then clears the flags for the next drag.
					avatar = false;
					dealer = false;
					if(draggedOnDealer)
					{
						dealer = true;
					} else if(draggedOnAvatar)
					{
						avatar = true;
					}
					draggedOnAvatar = false;
					draggedOnDealer = false;

					// canRelease and canDrag stay false until CoMoveList's 0.3 s wait ends, or
					// until the default branches below reset them at once.
					if(canRelease)
					{
						canRelease = false;
						canDrag = false;
						dragDirectionSet = false;

						float mouseDragEndX = gesture.Position.x;
						{
							if(dragDirection != "empty")
							{
								// The finger must travel more than 85 units along the drag
								// direction. Starting at x 300, a right drag ending at 400 passes
								// (400 > 385) and steps to the previous index; ending at 370 only
								// snaps back. At either end of a list a passing drag also snaps
								// back.
								int amountOfMoveToMove = 85;
							switch(dragDirection)
							{
								case "right":
									if(dealer)
									{
										if(mouseDragEndX > mouseStartX + amountOfMoveToMove)
										{
											if(activeDealer > 0)
											{
												activeDealer--;
												StartCoroutine(this.CoMoveList(false));
											} else {
												StartCoroutine(this.CoMoveList(true));
											}
										} else {
											StartCoroutine(this.CoMoveList(true));
										} 
									} else if(avatar) 
									{
										if(mouseDragEndX > mouseStartX + amountOfMoveToMove)
										{
											
											if(activeAvatar > 0)
											{
												activeAvatar--;
												StartCoroutine(this.CoMoveList(false));
											} else {
												StartCoroutine(this.CoMoveList(true));
											}
										} else {
											StartCoroutine(this.CoMoveList(true));
										}
									}
								break;

								case "left":
									if(dealer)
									{
										if(mouseDragEndX < mouseStartX - amountOfMoveToMove)
										{
											if(activeDealer < dealerListPositions.Count-1)
											{
												activeDealer++;
												StartCoroutine(this.CoMoveList(false));
											} else {
												StartCoroutine(this.CoMoveList(true));
											}
										} else {
											StartCoroutine(this.CoMoveList(true));
										}
									} else if(avatar) 
									{
										if(mouseDragEndX < mouseStartX - amountOfMoveToMove)
										{
											if(activeAvatar < avatarListPositions.Count-1)
											{
												activeAvatar++;
												StartCoroutine(this.CoMoveList(false));
											} else {
												StartCoroutine(this.CoMoveList(true));
											}
										} else {
											StartCoroutine(this.CoMoveList(true));
										}
									}
								break;

								// Vertical drags never moved the list, so this path only
								// re-enables input without a tween.
								default:
									canDrag = true;
									canRelease = true;
									dragDirection = "empty";
									interactionPhaseActive = false; 
								break;
							}

							} else {
								canDrag = true;
								canRelease = true;
								dragDirection = "empty";
								interactionPhaseActive = false;
							}
						} 
					}

				}

			}


		} else {
			// A drag that arrives during a snap sets needToResetdrag; the flag clears only on an
			// Ended phase after the snap, so a finger still held down stays ignored until it
			// lifts.
			if(interactionPhaseActive)
			{
				needToResetdrag = true;
			}
			if(gesture.Phase == ContinuousGesturePhase.Ended && (!interactionPhaseActive))
			{
				needToResetdrag = false;
			}
		}
	}
		
	/// <summary>
	/// Tweens the selected list to the slot of its current index over 0.3 s. With reset true the
	/// index is unchanged, so the list snaps back with no sound or save. Otherwise the index is
	/// saved and the UI refreshed at once, while the tween is still running.
	/// </summary>
	IEnumerator CoMoveList(bool reset)
	{
		interactionPhaseActive = true;
		if(dealer)
		{
			iTween.MoveTo(dealerList, iTween.Hash ("x", dealerListPositions[activeDealer], "islocal", true, "easeType", iTween.EaseType.easeOutBack, "time", 0.3f));
		} else if(avatar)
		{
			iTween.MoveTo(avatarList, iTween.Hash ("x", avatarListPositions[activeAvatar], "islocal", true, "easeType", iTween.EaseType.easeOutBack, "time", 0.3f));
		}
		
		if(!reset)AudioController.Play ("swoosh");

		if(!reset)
		{
			if(dealer)
			{
				ObscuredPrefs.SetInt("activeDealer", activeDealer);
				ObscuredPrefs.Save(); 
				UpdateHands();
				UpdateDealerQuestUI();
				
			} else if(avatar)
			{
				ObscuredPrefs.SetInt("activeAvatar", activeAvatar);
				ObscuredPrefs.Save(); 
				UpdateAvatarQuestUI();
				
			}
			// Input is re-enabled only after the tween's 0.3 s, and interactionPhaseActive clears
			// last, which releases any needToResetdrag at the next Ended phase.
			yield return new WaitForSeconds(0.3f);
			canDrag = true;
			canRelease = true;
			dragDirection = "empty";
		} else 
		{
			yield return new WaitForSeconds(0.3f);
			canDrag = true;
			canRelease = true;
			dragDirection = "empty";
		}

		interactionPhaseActive = false;
	}

	/// <summary>
	/// Sets the dealer name from "quest.dealer." + index, then picks one of three states from the
	/// unlock entry and the two per-dealer flags "dealerQuestTopDone" + i and
	/// "dealerQuestBottomDone" + i: unlocked, ready to unlock, or in progress.
	/// </summary>
	void UpdateDealerQuestUI()
	{
		// name
		dealerNameText.SetText(ScriptLocalization.Get("quest.dealer." + activeDealer));

		string unlockedDealers = ObscuredPrefs.GetString ("unlockedDealers");
		List<string> unlockedDealersList = unlockedDealers.Split(',').ToList();
		// Hidden first, so the unlock button appears only in the both-done branch.
		questBoxDealerButton.SetActive(false);

		if(unlockedDealersList[activeDealer] == "1")
		{// all unlocked
			StartCoroutine(CoHideDealerBoxes());
		} else {

			// grey it out
			dealerItems[activeDealer].GetComponent<tk2dSprite>().color = new Color(0,0,0,1);
			
			// has to unlock still
			if(ObscuredPrefs.GetBool("dealerQuestTopDone"+activeDealer) && ObscuredPrefs.GetBool("dealerQuestBottomDone"+activeDealer))
			{// both done
				StartCoroutine(CoHideDealerBoxes());																							
				questBoxDealerButton.SetActive(true);
				questBoxDealerButton.GetComponent<tk2dUIItem>().sendMessageTarget = this.gameObject;
				questBoxDealerButton.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "UnlockDealer";	
				dealerQuestButtonText.SetText(ScriptLocalization.Get("quest.unlock"));
			}else{ 
				// one of the quests still left to finish and not all unlocked
				StartCoroutine(CoShowDealerBoxes());

				// Only dealers 1 and 2 have quest texts; other indices keep whatever the boxes
				// showed before. With gamesWonOver100 at 4, dealer 1's bottom line reads the
				// "shop.win" text, then "4/10", then the "quest.dealer1.1" text.
				switch (activeDealer)
				{
				case 1:
					dealerQuestTopText.SetText(ScriptLocalization.Get("quest.dealer1.0"));
					dealerQuestBottomText.SetText(ScriptLocalization.Get("shop.win") + " " + ObscuredPrefs.GetInt("gamesWonOver100") + "/10 " + ScriptLocalization.Get("quest.dealer1.1"));
					break;
					
				case 2:
					dealerQuestTopText.SetText(ScriptLocalization.Get("quest.dealer2.0"));
					dealerQuestBottomText.SetText(ScriptLocalization.Get("shop.win") + " " + ObscuredPrefs.GetInt("gamesWonOver120") + "/10 " +  ScriptLocalization.Get("quest.dealer2.1"));
					break;
				}

				// overule if quest has been completed
				if(!ObscuredPrefs.GetBool("dealerQuestTopDone"+activeDealer) && ObscuredPrefs.GetBool("dealerQuestBottomDone"+activeDealer))
				{
					dealerQuestBottomText.SetText(ScriptLocalization.Get("quest.complete"));
				} else if(ObscuredPrefs.GetBool("dealerQuestTopDone"+activeDealer) && !ObscuredPrefs.GetBool("dealerQuestBottomDone"+activeDealer))
				{
					dealerQuestTopText.SetText(ScriptLocalization.Get("quest.complete"));
				}

				
				
			}
		}


	}
	
	/// <summary>
	/// Slides the top box and then, 0.1 s later, the bottom box to local x 1275 over 0.8 s;
	/// CoShowDealerBoxes brings them back to x 207.
	/// </summary>
	IEnumerator CoHideDealerBoxes()
	{
		iTween.MoveTo(questBoxDealerTop, iTween.Hash (
			"x", 1275,
			"islocal", true,
			"easeType", iTween.EaseType.easeOutBack,
			"time", 0.8f));
		
		yield return new WaitForSeconds(0.1f);
		
		iTween.MoveTo(questBoxDealerBottom, iTween.Hash (
			"x", 1275,
			"islocal", true,
			"easeType", iTween.EaseType.easeOutBack,
			"time", 0.8f));
	}
	
	IEnumerator CoShowDealerBoxes()
	{
		iTween.MoveTo(questBoxDealerTop, iTween.Hash (
			"x", 207,
			"islocal", true,
			"easeType", iTween.EaseType.easeOutBounce,
			"time", 0.8f));
		
		yield return new WaitForSeconds(0.1f);
		
		iTween.MoveTo(questBoxDealerBottom, iTween.Hash (
			"x", 207,
			"islocal", true,
			"easeType", iTween.EaseType.easeOutBounce,
			"time", 0.8f));
	}

	/// <summary>
	/// Sets sorting orders for every avatar card, then applies the same three-state quest logic as
	/// the dealers, using the "avatarQuestTopDone"/"avatarQuestBottomDone" flags and avatar text
	/// keys.
	/// </summary>
	void UpdateAvatarQuestUI()
	{
		// name
		avatarNameText.SetText(ScriptLocalization.Get("quest.avatar." + activeAvatar));

		string unlockedAvatars = ObscuredPrefs.GetString ("unlockedAvatars");
		List<string> unlockedAvatarsList = unlockedAvatars.Split(',').ToList();

		// Inside this loop, avatar is the card GameObject and hides the bool field of the same
		// name.
		foreach(GameObject avatar in avatarItems)
		{
			// change layers
			if(avatar == avatarItems[activeAvatar])
			{
				// change layers appropriately
				if(avatar == avatarItems[0])
				{ 					
					// current front
					if(ObscuredPrefs.GetBool("androidActive"))
					{ 						
						SetLayerForCard(toggleCards[1], 8, 9, 10);
						SetLayerForCard(toggleCards[0], 1, 2, 3);				
						toggleCards[1].transform.localPosition = new Vector3(frontX, frontY, -1);
						toggleCards[0].transform.localPosition = new Vector3(backX, backY, -1);
					} else {					
						SetLayerForCard(toggleCards[0], 8, 9, 10);
						SetLayerForCard(toggleCards[1], 1, 2, 3);						
						toggleCards[0].transform.localPosition = new Vector3(frontX, frontY, -1);
						toggleCards[1].transform.localPosition = new Vector3(backX, backY, -1);
						
					}
				} else {

					// current back
					avatar.transform.Find("card").gameObject.transform.Find("base").gameObject.GetComponent<tk2dSprite>().SortingOrder = 8;
					avatar.transform.Find("card").gameObject.transform.Find("background").gameObject.GetComponent<tk2dSprite>().SortingOrder = 9;
					avatar.transform.Find("card").gameObject.transform.Find("image").gameObject.GetComponent<tk2dSprite>().SortingOrder = 10;
					if(avatar.transform.Find("pack").gameObject != null)
					{
						avatar.transform.Find("pack").gameObject.GetComponent<tk2dSprite>().SortingOrder = 11;
					}
					
				}
			} else 
			{
				if(avatar == avatarItems[0]){
					if(ObscuredPrefs.GetBool("androidActive"))
					{
						SetLayerForCard(toggleCards[1], 4, 5, 6);
						SetLayerForCard(toggleCards[0], 1, 2, 3);						
						toggleCards[1].transform.localPosition = new Vector3(frontX, frontY, -1);
						toggleCards[0].transform.localPosition = new Vector3(backX, backY, -1);

					} else {
						SetLayerForCard(toggleCards[0], 4, 5, 6);
						SetLayerForCard(toggleCards[1], 1, 2, 3);						
						toggleCards[0].transform.localPosition = new Vector3(frontX, frontY, -1);
						toggleCards[1].transform.localPosition = new Vector3(backX, backY, -1);

					}
				} else {
					// all others
					avatar.transform.Find("card").gameObject.transform.Find("base").gameObject.GetComponent<tk2dSprite>().SortingOrder = 1;
					avatar.transform.Find("card").gameObject.transform.Find("background").gameObject.GetComponent<tk2dSprite>().SortingOrder = 2;
					avatar.transform.Find("card").gameObject.transform.Find("image").gameObject.GetComponent<tk2dSprite>().SortingOrder = 3;
					if(avatar.transform.Find("pack").gameObject != null)
					{
						avatar.transform.Find("pack").gameObject.GetComponent<tk2dSprite>().SortingOrder = 4;
					}
					
				}

			}
		}

		questBoxAvatarButton.SetActive(false);

		// Unlike the dealer path, a locked avatar is not recolored; its pack overlay marks it
		// instead.
		if(unlockedAvatarsList[activeAvatar] == "1")
		{ // all unlocked
			StartCoroutine(CoHideAvatarBoxes());
		} else if(ObscuredPrefs.GetBool("avatarQuestTopDone"+activeAvatar) && ObscuredPrefs.GetBool("avatarQuestBottomDone"+activeAvatar))
		{// both done
			StartCoroutine(CoHideAvatarBoxes());																							
			questBoxAvatarButton.SetActive(true);
			questBoxAvatarButton.GetComponent<tk2dUIItem>().sendMessageTarget = this.gameObject;
			questBoxAvatarButton.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "UnlockAvatar";	
			avatarQuestButtonText.SetText(ScriptLocalization.Get("quest.unlock"));
		}else{ 
			// one of the quests still left to finish and not all unlocked
			StartCoroutine(CoShowAvatarBoxes());
			
			// Avatar 2 has no progress counter; avatars 1 and 3 show a count out of 10 from their
			// own win counters.
			switch(activeAvatar)
			{
			case 1:
				avatarQuestTopText.SetText(ScriptLocalization.Get("quest.avatar1.0"));
				avatarQuestBottomText.SetText(ScriptLocalization.Get("shop.win") + " " + ObscuredPrefs.GetInt("gamesWonWithoutAbility") + "/10 " + ScriptLocalization.Get("quest.avatar1.1"));
				break;

			case 2:
				avatarQuestTopText.SetText(ScriptLocalization.Get("quest.avatar2.0"));
				avatarQuestBottomText.SetText(ScriptLocalization.Get("quest.avatar2.1"));
				break;

			case 3:
				avatarQuestTopText.SetText(ScriptLocalization.Get("quest.avatar3.0"));
				avatarQuestBottomText.SetText(ScriptLocalization.Get("shop.win") + " " + ObscuredPrefs.GetInt("gamesWonWithMoreThan20Life") + "/10 " + ScriptLocalization.Get("quest.avatar3.1"));
				break;

			}

			// overule if quest has been completed
			if(ObscuredPrefs.GetBool("avatarQuestTopDone"+activeAvatar) && !ObscuredPrefs.GetBool("avatarQuestBottomDone"+activeAvatar))
			{
				avatarQuestTopText.SetText(ScriptLocalization.Get("quest.complete"));
			} else if(!ObscuredPrefs.GetBool("avatarQuestTopDone"+activeAvatar) && ObscuredPrefs.GetBool("avatarQuestBottomDone"+activeAvatar))
			{
				avatarQuestBottomText.SetText(ScriptLocalization.Get("quest.complete"));
			}
			
			
		}
	}
	
	IEnumerator CoHideAvatarBoxes()
	{
		iTween.MoveTo(questBoxAvatarTop, iTween.Hash (
			"x", 1275,
			"islocal", true,
			"easeType", iTween.EaseType.easeOutBack,
			"time", 0.8f));
		
		yield return new WaitForSeconds(0.1f);

		iTween.MoveTo(questBoxAvatarBottom, iTween.Hash (
			"x", 1275,
			"islocal", true,
			"easeType", iTween.EaseType.easeOutBack,
			"time", 0.8f));
	}
	
	IEnumerator CoShowAvatarBoxes()
	{
		iTween.MoveTo(questBoxAvatarTop, iTween.Hash (
			"x", 207,
			"islocal", true,
			"easeType", iTween.EaseType.easeOutBounce,
			"time", 0.8f));
		
		yield return new WaitForSeconds(0.1f);
		
		iTween.MoveTo(questBoxAvatarBottom, iTween.Hash (
			"x", 207,
			"islocal", true,
			"easeType", iTween.EaseType.easeOutBounce,
			"time", 0.8f));
	}

	/// <summary>
	/// Requires "androidIsUnlocked"; otherwise it opens the unlock menu. Dragging stays off until
	/// CoUnlockDealer turns it back on.
	/// </summary>
	void UnlockDealer()
	{ 
		bool unlocked = true;
		unlocked = ObscuredPrefs.GetBool("androidIsUnlocked");
		if(!unlocked)
		{
			StartCoroutine(CoOpenUnlockMenu("quests"));
		} else {

			canDrag = false;
			questBoxDealerButton.SetActive(false);
			
			switch (activeDealer)
			{
			case 1:
				break;
				
			case 2:
				break;
			}
			
			
			string unlockedDealers = ObscuredPrefs.GetString ("unlockedDealers");
			List<string> unlockedDealersList = unlockedDealers.Split(',').ToList();
			
			string result = string.Empty;
			
			// Rebuilds the string with only the active entry set to "1" and the others copied;
			// "1,0,0" with activeDealer 1 becomes "1,1,0".
			for(int i = 0; i < unlockedDealersList.Count; i++) 
			{
				
				{
					if(i == activeDealer)
					{
						result += "1";
					} else 
					{
						result += unlockedDealersList[i];
					}
				}
				
				// A comma goes only between entries, so the entry count and every other index stay
				// the same.
				if(i < unlockedDealersList.Count-1){ result+=","; }
				
			}
			
			ObscuredPrefs.SetString ("unlockedDealers", result);
			// DON'T FORGET TO SAVE!!!!!
			ObscuredPrefs.Save(); 

			AudioController.Play ("cardUnlockQuest");
			StartCoroutine(CoUnlockDealer());
		}
	}

	/// <summary>
	/// Timeline: a 2 s shake and a particle under "Dealer" that falls from y -200 to -800 in 1 s
	/// start at once. At 0.5 s the sprite fades from black to white over 2 s, emission stops at 1.0
	/// s, dragging returns at 2.5 s, and the particle is destroyed at 5.5 s.
	/// </summary>
	IEnumerator CoUnlockDealer()
	{
		StartCoroutine(Shake(8, 2));
		string particleType = "dealerParticleRetina";
		
		GameObject dealerParticle = Instantiate(Resources.Load(particleType)) as GameObject;
		dealerParticle.transform.parent = GameObject.Find ("Dealer").transform;
		dealerParticle.transform.localScale = new Vector3(1,1,1);
		dealerParticle.transform.localPosition = new Vector3(0,-200,-3);
		iTween.MoveTo(dealerParticle, iTween.Hash("y", -800, "time", 1f, "islocal", true, "easeType", iTween.EaseType.linear));
		
		yield return new WaitForSeconds(0.5f);

		tk2dSprite dealer = dealerItems[activeDealer].GetComponent<tk2dSprite>();
		HOTween.To(dealer, 2, new TweenParms().Prop ("color", new Color(1,1,1,1)).Ease(EaseType.EaseOutQuad));

		yield return new WaitForSeconds(0.5f);
		// Setting the emission rate to zero stops new particles, while the ones already spawned
		// live on until the Destroy three seconds later.
		var emisson = dealerParticle.GetComponent<ParticleSystem>().emission;
		emisson.rate = new ParticleSystem.MinMaxCurve(0.0f);

		// unlock
		yield return new WaitForSeconds(1.5f);
		canDrag = true;
		
		yield return new WaitForSeconds(3f);
		Destroy(dealerParticle);
	}

	/// <summary>
	/// Same gate and string rewrite as UnlockDealer, applied to "unlockedAvatars" and activeAvatar.
	/// </summary>
	void UnlockAvatar()
	{
		bool unlocked = true;
		unlocked = ObscuredPrefs.GetBool("androidIsUnlocked");
		if(!unlocked)
		{
			StartCoroutine(CoOpenUnlockMenu("quests"));
		} else {
			canDrag = false;
			questBoxAvatarButton.SetActive(false);
			
			switch (activeAvatar)
			{
			case 1:
				break;
				
			case 2:
				break;
				
			case 3:
				break;
			}
			
			
			string unlockedAvatars = ObscuredPrefs.GetString ("unlockedAvatars");
			List<string> unlockedAvatarsList = unlockedAvatars.Split(',').ToList();
			
			string result = string.Empty;
			
			for(int i = 0; i < unlockedAvatarsList.Count; i++) 
			{
				
				{
					if(i == activeAvatar)
					{
						result += "1";
					} else 
					{
						result += unlockedAvatarsList[i];
					}
				}
				
				if(i < unlockedAvatarsList.Count-1){ result+=","; }
				
			}
			
			ObscuredPrefs.SetString ("unlockedAvatars", result);
			// DON'T FORGET TO SAVE!!!!!
			ObscuredPrefs.Save(); 
			AudioController.Play ("cardUnlockQuest");
			StartCoroutine(CoUnlockAvatar());
		}
	}

	/// <summary>
	/// Timeline: the pack and card grow to 1.2 and rise 50 units over 1 s. At 1.5 s a short shake,
	/// sparks at the pack, a punch on the card and hiding the pack follow. At 3.0 s the card
	/// returns to scale 1 and drops 50 units, and dragging resumes at 3.3 s.
	/// </summary>
	IEnumerator CoUnlockAvatar()
	{

		// efx
		GameObject pack = avatarItems[activeAvatar].transform.Find("pack").gameObject;
		GameObject card = avatarItems[activeAvatar].transform.Find("card").gameObject;
		
		
		// scale up
		iTween.ScaleTo(pack, iTween.Hash("x", 1.2f, "y", 1.2f, "time", 1f, "islocal", true, "easeType", iTween.EaseType.easeOutElastic));
		iTween.ScaleTo(card, iTween.Hash("x", 1.2f, "y", 1.2f, "time", 1f, "islocal", true, "easeType", iTween.EaseType.easeOutElastic));
		
		// move up
		iTween.MoveTo(card, iTween.Hash("y", card.transform.localPosition.y + 50, "time", 1f, "islocal", true, "easeType", iTween.EaseType.easeOutQuad));
		iTween.MoveTo(pack, iTween.Hash("y", pack.transform.localPosition.y + 50, "time", 1f, "islocal", true, "easeType", iTween.EaseType.easeOutQuad));
		
		yield return new WaitForSeconds(1.5f);
		
		StartCoroutine(Shake(8, 0.5f));
		string particleType = "sparkParticleRetina";
		
		GameObject sparkParticle = Instantiate(Resources.Load(particleType)) as GameObject;
		sparkParticle.transform.parent = GameObject.Find ("Scaler").transform;
		sparkParticle.transform.localScale = new Vector3(1,1,1);
		// The world position is set after parenting, so the sparks line up with the pack whatever
		// Scaler's transform is.
		sparkParticle.transform.position = pack.transform.position;
		
		
		// pop
		iTween.PunchScale(card, iTween.Hash("x", 0.4f, "y", 0.4f, "time", 1.5f));
		
		pack.SetActive(false);
		
		// wait for emissions to stop
		yield return new WaitForSeconds(1.5f);	
		
		// scale down
		
		iTween.ScaleTo(card, iTween.Hash("x", 1f, "y", 1f, "time", 0.3f, "islocal", true, "easeType", iTween.EaseType.easeOutBounce));
		// The target comes from the card's y after its 50-unit rise, so the card ends back at its
		// starting height.
		iTween.MoveTo(card, iTween.Hash("y", card.transform.localPosition.y - 50, "time", 0.3f, "islocal", true, "easeType", iTween.EaseType.easeOutBounce));
		
		// The 0.5 s shake started at 1.5 s ended long before, so canShake is true and this shake
		// runs.
		StartCoroutine(Shake(8, 0.3f));
		
		yield return new WaitForSeconds(0.3f);
		
		//unlock
		canDrag = true;
	}

	/// <summary>
	/// Jitters Scaler's local position each frame by up to ±magnitude on x and y, then restores it.
	/// A call made while another shake runs returns at once and is not queued.
	/// </summary>
	IEnumerator Shake(float magnitude, float duration)
	{
		if(canShake)
		{ 		
			canShake = false;
			GameObject anker = GameObject.Find("Scaler");
			
			float elapsed = 0.0f;
			Vector3 originalCamPos = anker.transform.localPosition;
			while(elapsed < duration) 
			{		
				elapsed += Time.deltaTime;			
				float percentComplete = elapsed / duration;			
				// The damper stays 1 for the first 75% of the duration and then falls to 0 in a
				// straight line; with a 2 s duration it is 1 at 1.5 s and 0.5 at 1.75 s (4 × 0.875
				// − 3 = 0.5).
				float damper = 1.0f - Mathf.Clamp(4.0f * percentComplete - 3.0f, 0.0f, 1.0f);			
				// map value to [-1, 1]
				float x = UnityEngine.Random.value * 2.0f - 1.0f;
				float y = UnityEngine.Random.value * 2.0f - 1.0f;
				x *= magnitude * damper;
				y *= magnitude * damper;
				anker.transform.localPosition = new Vector3(originalCamPos.x + x, originalCamPos.y + y, originalCamPos.z);
				yield return null;
			}
			
			anker.transform.localPosition = originalCamPos;
			canShake = true;
		}
	}
}
