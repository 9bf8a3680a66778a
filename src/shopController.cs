/*
 * Runs a vertically scrolling shop of special cards, where the player drags a key onto the current
 * card to unlock it with gold or, for indices 5 to 7, with a win count. Awake builds one list item
 * per entry in specialCardTypes, sets layout offsets and background art, and then calls
 * CreateShopList to show the saved active item's state. OnDrag and OnFingerUp route gestures
 * either to scrolling the list (CoMoveList) or to dropping or tapping the key (CoUnlock,
 * CoResetKey). Unlock state is kept in ObscuredPrefs as a comma-separated string of "0"/"1" flags
 * indexed by card position, next to totalGold, totalWins and activeItem. The flags canDrag,
 * canRelease, interactionPhaseActive, dragKey and dragDirection block input while animations run,
 * and CoMoveList, CoUnlock and CoResetKey set them back when they finish.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using Holoville.HOTween;
using TMPro;

/// <summary>
/// Receives OnDrag and OnFingerUp as gesture messages, and uses the ScreenRaycaster on the same
/// object to decide which collider a gesture selected.
/// </summary>
public class shopController : MonoBehaviour
{
	public GameObject content;
	public GameObject totalGoldText;
	public GameObject closeButton;
	public GameObject topText;
	public GameObject key;
	/// <summary>
	/// Cached in Awake. It is disabled whenever the shown card can't yet be afforded or earned, so
	/// the key can't be picked up.
	/// </summary>
	private BoxCollider keyCollider;
	public GameObject cardName;
	public GameObject winRequirement;
	public GameObject unlocked;
	public GameObject coinRequrement;
	public GameObject complete;
	public GameObject cardDescription;
	public GameObject listMover;

	public TMP_Text headerText;
	public TMP_Text goldText;
	public TMP_Text cardNameText;
	public TMP_Text winReqText;
	public TMP_Text unlockedText;
	public TMP_Text coinReqText;
	public TMP_Text completeText;
	public TMP_Text cardDescText;

	public Transform unlockArea;

	public GameObject gameCamera;
	public Camera cam;

	/// <summary>
	/// The world-space gap between the key and the touch point at drag start, so the key keeps its
	/// grip point instead of jumping under the finger.
	/// </summary>
	private Vector3 offSet;

	private bool isDragging;

	/// <summary>
	/// canDrag and canRelease are cleared as soon as a drag ends, and are only set again by the
	/// coroutines or by KeyAndPack(true). While canDrag is false, OnDrag ignores every phase except
	/// the reset handling in its else branch.
	/// </summary>
	private bool canDrag = true;
	private bool canRelease = true;
	/// <summary>
	/// Set when a gesture arrives while an interaction phase is running. It is cleared only by an
	/// Ended phase received after that phase is over, so a touch begun during an animation is
	/// ignored until the finger lifts.
	/// </summary>
	private bool needToResetdrag;
	private bool dragDirectionSet;
	/// <summary>
	/// True while CoMoveList, CoUnlock or CoResetKey is animating.
	/// </summary>
	private bool interactionPhaseActive;

	/// <summary>
	/// Whether the current drag started on the key rather than on the list. It decides which branch
	/// the Updated and Ended phases take.
	/// </summary>
	private bool dragKey;

	/// <summary>
	/// Index shared by specialCards, shopItems, moveListPositions, specialCardsCost and the unlock
	/// flag string. CoMoveList persists it as "activeItem".
	/// </summary>
	private int activeItem;

	private float lastMousePosX;
	private float lastMousePosY;

	/// <summary>
	/// One of "empty", "left", "right", "up" or "down". Once a horizontal value is set, the
	/// vertical branches no longer move the list, and the reverse also holds, until the value is
	/// reset to "empty".
	/// </summary>
	private string dragDirection = "empty";

	/// <summary>
	/// Screen y where a list drag began. On release it is compared with the end y against an 85
	/// pixel threshold.
	/// </summary>
	private float mouseStartY;
	/// <summary>
	/// The key's local position when it was picked up. CoResetKey tweens the key back to this
	/// point.
	/// </summary>
	private float keyOrgX;
	private float keyOrgY;

	private Vector2 dir;
	private FingerGestures.SwipeDirection swipeDir;


	/// <summary>
	/// Cost per card index. The array is replaced in Awake by specialCardTypes.specialCardCost.
	/// </summary>
	public int[] specialCardsCost;
	/// <summary>
	/// Replaced in Awake by the cardTypes array, whose length sets how many list items
	/// CreateShopList creates.
	/// </summary>
	private string[] specialCards = new string[28];

	/// <summary>
	/// One instantiated item per card type. The array index equals the cardId given to that item.
	/// </summary>
	private GameObject[] shopItems;

	/// <summary>
	/// The local y that listMover needs in order to center each item. It is filled in Awake.
	/// </summary>
	private float[] moveListPositions;

	void Awake()
	{

		// The TextMeshPro sprite tag puts an icon in front of the gold amount. CoUnlock rebuilds
		// the same string after spending gold.
		goldText.SetText("<sprite=\"CardCrawlIcons\" index=1 color=#B84743FF>" + ObscuredPrefs.GetInt("totalGold"));


		// Clicking the close button sends the "Close" message to this object.
		closeButton.GetComponent<tk2dUIItem>().sendMessageTarget = gameObject;
		closeButton.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "Close";


		specialCards = specialCardTypes.cardTypes.ToArray();

		headerText.SetText(I2.Loc.ScriptLocalization.Get("startscene.button.shop"));

		if (UIUtility.GetIphoneType() == UIUtility.iPhoneType.iphonex)
		{
			headerText.gameObject.SetActive(false);
		}
		specialCardsCost = specialCardTypes.specialCardCost;

		// Both arrays are sized from cardTypes.Count, which equals specialCards.Length because
		// specialCards was just copied from that list.
		shopItems = new GameObject[specialCardTypes.cardTypes.Count];
		moveListPositions = new float[specialCardTypes.cardTypes.Count];

		// On screens with a ratio of 2 or more, the list and the unlock area are shifted by the
		// same screen offset so they stay aligned.
		float offset = 0;
		if(UIUtility.GetScreenRatio() >= 2f)
		{
			offset = UIUtility.GetScreenOffset();
		}

		for(var j = 0; j < moveListPositions.Length; j++)
		{
			// Item i sits at y = -970 - 640*i under listMover, so raising listMover by 640*i
			// brings it to -970. With an offset of 0, index 3 gives 1920; with an offset of 40,
			// index 0 gives -40.
			moveListPositions[j] = (j * 640) - offset;
		}

		unlockArea.transform.localPosition = new Vector3(unlockArea.transform.localPosition.x, unlockArea.transform.localPosition.y - offset, unlockArea.transform.localPosition.z);

		keyCollider = key.GetComponent<BoxCollider>();
		// Must run after moveListPositions, specialCards, specialCardsCost and keyCollider are
		// set, because CreateShopList reads all of them.
		CreateShopList();

		if(ObscuredPrefs.GetBool("music"))
		{
			GameObject.Find("Intro").GetComponent<sharedAudio>().FadeOut();
			GameObject.Find("TaverneAtmo").GetComponent<sharedAudio>().FadeIn();
		}
			
		// Screens at least 1280 pixels tall load the higher-resolution backgrounds. Only this
		// branch moves the bottom piece down by the offset, plus 80 more on the iphonex type.
		if (Screen.height >= 1280)
		{
			GameObject bgTop = Instantiate(Resources.Load("ShopBgTopRetina")) as GameObject;
			bgTop.transform.parent = GameObject.Find("TOP").transform;
			bgTop.transform.localScale = new Vector3(1f, 1f, 1f);
			bgTop.transform.localPosition = new Vector3(0f, -1136f, 0);

			GameObject bgBottom = Instantiate(Resources.Load("ShopBgBottomRetina")) as GameObject;
			bgBottom.transform.parent = GameObject.Find("BOTTOM").transform;
			bgBottom.transform.localScale = new Vector3(1f, 1f, 1f);

			if(UIUtility.GetIphoneType() == UIUtility.iPhoneType.iphonex)
			{
				offset += 80f;
			}
			bgBottom.transform.localPosition = new Vector3(0f, -2272f - offset, 0);
		}
		else
		{
			GameObject bgTop = Instantiate(Resources.Load("ShopBgTop")) as GameObject;
			bgTop.transform.parent = GameObject.Find("TOP").transform;
			bgTop.transform.localScale = new Vector3(1f, 1f, 1f);
			bgTop.transform.localPosition = new Vector3(0f, -1136f, 0);

			GameObject bgBottom = Instantiate(Resources.Load("ShopBgBottom")) as GameObject;
			bgBottom.transform.parent = GameObject.Find("BOTTOM").transform;
			bgBottom.transform.localScale = new Vector3(1f, 1f, 1f);
			bgBottom.transform.localPosition = new Vector3(0f, -2272f, 0);
		}

		// Releases unused assets 1.6 seconds after the scene opens.
		StartCoroutine(CoUnload());

		// Restricts gesture raycasts to the shop camera.
		GetComponent<ScreenRaycaster>().Cameras = new Camera[]{cam};

		// finished stays true only if no flag equals "0". In that case the achievement is
		// submitted when the player is authenticated and its progress is not yet 100; otherwise
		// Synch15AbilityCards is set unless Synch15AbilityCardsDone is already true.
		string[] specialCardUnlocks = ObscuredPrefs.GetString("specialCardUnlocked").Split(","[0]);
		bool finished = true;
		foreach (string id in specialCardUnlocks)
		{
			if(id == "0")
			{
				finished = false;
			}
		}

		if(finished)
		{
			if(GameCenterManager.IsPlayerAuthenticated)
			{
				if(GameCenterManager.GetAchievementProgress("com.cardcrawl.15AbilityCards") != 100f)
				{
					GameCenterManager.SubmitAchievement(100.0f, "com.cardcrawl.15AbilityCards", true);
					ObscuredPrefs.SetBool("Synch15AbilityCards", false);
					ObscuredPrefs.SetBool("Synch15AbilityCardsDone", true);
					ObscuredPrefs.Save();
				}
			}
			else
			{
				if(!ObscuredPrefs.GetBool("Synch15AbilityCardsDone"))
				{
					ObscuredPrefs.SetBool("Synch15AbilityCards", true);
					ObscuredPrefs.Save();
				}
			}
		}
	}

	void Start()
	{
		// The transition coroutine runs on the manager instance, so it belongs to that object
		// rather than to this component.
		SceneTransitionManager.Instance.StartCoroutine(SceneTransitionManager.Instance.CoStartScene());
	}

	IEnumerator CoUnload()
	{
		yield return new WaitForSeconds(1.6f);
		Resources.UnloadUnusedAssets();
	}

	void Close()
	{
		// Cleared before the start scene is requested.
		ObscuredPrefs.SetBool("startAnimation", false);

		StartCoroutine(CoLoadLevel("StartScene"));
	}

	IEnumerator CoLoadLevel(string level)
	{
		// Stores the target scene name and saves it before the manager's end-of-scene transition
		// starts.
		ObscuredPrefs.SetString("levelToLoad", level);
		ObscuredPrefs.Save();

		SceneTransitionManager.Instance.StartCoroutine(SceneTransitionManager.Instance.CoEndScene());
		yield return null;
	}

	/// <summary>
	/// Builds the list items, places listMover directly (without a tween) at the saved active item,
	/// and sets the key, requirement and completion widgets for that item. CoMoveList repeats the
	/// widget logic each time the item changes.
	/// </summary>
	void CreateShopList()
	{
		string[] specialCardUnlocks = ObscuredPrefs.GetString("specialCardUnlocked").Split(","[0]);

		int yPos = -970;
		for(int i = 0; i < specialCards.Length; i++)
		{
			GameObject go = Instantiate(Resources.Load("collectionItem")) as GameObject;
			// Items are parented to the object found by the name "listMover", and each is placed
			// 640 units below the previous one.
			go.transform.parent = GameObject.Find("listMover").transform;
			go.transform.localPosition = new Vector3(0f, yPos, 0f);
			go.transform.localScale = new Vector3(1f, 1f, 1f);
			shopItems[i] = go;
			go.GetComponent<collectionItemController>().cardType = specialCards[i];
			go.GetComponent<collectionItemController>().cardId = i;
			// cardType and cardId must be assigned before Setup runs.
			go.GetComponent<collectionItemController>().Setup();
			yPos -= 640;
		}

		activeItem = ObscuredPrefs.GetInt("activeItem");

		listMover.transform.localPosition = new Vector3(listMover.transform.localPosition.x,moveListPositions[activeItem] ,listMover.transform.localPosition.z);
		string activeSpecialCardName = I2.Loc.ScriptLocalization.Get("cardtype." + specialCardTypes.cardTypes[activeItem]);
		// Replaces line breaks in the localized name with spaces so it fits on one line.
		activeSpecialCardName = activeSpecialCardName.Replace(System.Environment.NewLine, " ");
		cardNameText.SetText(activeSpecialCardName);
		cardDescText.SetText(I2.Loc.ScriptLocalization.Get("specialcarddescription." + specialCards[activeItem]));
		// A flag of "0" means the card at this index is still locked and the key is shown.
		if (int.Parse(specialCardUnlocks[activeItem]) == 0)
		{
			key.SetActive(true);
			complete.SetActive(false);
			// Indices 5, 6 and 7 are gated by total wins; every other index is gated by its gold
			// cost.
			if(activeItem != 5 && activeItem != 6 && activeItem != 7)
			{
				winRequirement.SetActive(false);
				winRequirement.SetActive(false);
				unlocked.SetActive(false);
				coinRequrement.SetActive(true);
				coinReqText.SetText((specialCardsCost[activeItem]).ToString());
				// For example, with a cost of 300 and 250 gold, the key is tinted, switched to its
				// outline sprite and its collider is turned off. With 300 gold or more, the key
				// and this item's collider are enabled so the key can be dropped on it.
				if(ObscuredPrefs.GetInt("totalGold") < specialCardsCost[activeItem])
				{
					keyCollider.enabled = false;
					key.GetComponent<tk2dSprite>().color = new Color32(189, 182, 156, 255);
					key.GetComponent<tk2dSprite>().SetSprite("collectionKeyShape");
				} 
				else 
				{
					keyCollider.enabled = true;
					shopItems[activeItem].GetComponent<BoxCollider>().enabled = true;
					key.GetComponent<tk2dSprite>().color = new Color32(255, 255, 255, 255);
					key.GetComponent<tk2dSprite>().SetSprite("collectionKey");
				}
			}
			else
			{
				int requirement = 0;
				bool keyUnlocked = false;

				// The required number of wins is index minus 4: 5 needs 1, 6 needs 2 and 7 needs
				// 3. For example, with 2 wins on index 7 the text reads "2/3" and the key stays
				// disabled.
				switch(activeItem)
				{
					case 5:
						requirement = 1;
						if(ObscuredPrefs.GetInt("totalWins") >= requirement)
						{
							keyUnlocked = true;
						}
						break;
					case 6:
						requirement = 2;
						if(ObscuredPrefs.GetInt("totalWins") >= requirement)
						{
							keyUnlocked = true;
						}
						break;
					case 7:
						requirement = 3;
						if(ObscuredPrefs.GetInt("totalWins") >= requirement)
						{
							keyUnlocked = true;
						}
						break;
				}

				unlocked.SetActive(false);
				coinRequrement.SetActive(false);
				winRequirement.SetActive(true);
				winReqText.SetText(ObscuredPrefs.GetInt("totalWins") + "/" + requirement);
				if(keyUnlocked)
				{
					keyCollider.enabled = true;
					shopItems[activeItem].GetComponent<BoxCollider>().enabled = true;
					key.GetComponent<tk2dSprite>().color = new Color32(255, 255, 255, 255);
					key.GetComponent<tk2dSprite>().SetSprite("collectionKey");
				}
				else 
				{
					keyCollider.enabled = false;
					key.GetComponent<tk2dSprite>().color = new Color32(189, 182, 156, 255);
					key.GetComponent<tk2dSprite>().SetSprite("collectionKeyShape");
				}
			}
		}
		else 
		{
			key.SetActive(false);
			winRequirement.SetActive(false);
			coinRequrement.SetActive(false);
			unlocked.SetActive(false);
			complete.SetActive(true);

			// Shows the item's position out of the total; index 4 in a list of 20 reads "5/20".
			completeText.SetText((activeItem + 1) + "/" + shopItems.Length);
		}
	}

	void OnDrag(DragGesture gesture) 
	{
		if(canDrag && !needToResetdrag)
		{
			// A drag that starts on the key moves the key; any other drag scrolls the list.
			if(gesture.Phase == ContinuousGesturePhase.Started)  
			{
				isDragging = true;

				if(gesture.Selection == key)
				{
					dragKey = true;
					offSet = key.transform.position - gameCamera.GetComponent<Camera>().ScreenToWorldPoint(gesture.Position);
					keyOrgX = key.transform.localPosition.x;
					keyOrgY = key.transform.localPosition.y;

					tk2dSprite shadow = key.transform.Find("shadow").gameObject.GetComponent<tk2dSprite>();

					// The shadow fades to 0.7 alpha and drops 80 units while the key is held.
					// CoResetKey reverses this to alpha 0 at (0, -5).
					HOTween.To(shadow, 0.5f, new TweenParms().Prop("color", new Color(shadow.color.r, shadow.color.g, shadow.color.b, 0.7f)).Ease(EaseType.EaseOutQuad));
					iTween.MoveTo(key.transform.Find("shadow").gameObject, iTween.Hash("y", key.transform.Find("shadow").gameObject.transform.localPosition.y - 80f, "islocal", true, "easeType", iTween.EaseType.easeOutQuad, "time", 0.5f));
					AudioController.Play("cardPickup1");
				}
				else 
				{
					mouseStartY = gesture.Position.y;
				}
			}
			else if(gesture.Phase == ContinuousGesturePhase.Updated) 
			{
				if(!dragKey)
				{
					// Determine first time what direction player is going.
					if(!dragDirectionSet)
					{
						// The swipe direction is sampled once, from the first Updated event. It
						// stays fixed until the drag is released.
						dir = gesture.TotalMove.normalized;
						swipeDir = FingerGestures.GetSwipeDirection(dir);
						dragDirectionSet = true;
					}

					float multiplier = 0.9f;

					if(dragDirectionSet)
					{
						if(swipeDir == FingerGestures.SwipeDirection.Left && dragDirection != "up" && dragDirection != "down" && dragDirection != "right")
						{
							dragDirection = "left";
						} 
						else if(swipeDir == FingerGestures.SwipeDirection.Right && dragDirection != "up" && dragDirection != "down" && dragDirection != "left")
						{
							dragDirection = "right";
						} 
						// Both vertical branches apply the same movement: the list follows 90
						// percent of the finger's vertical delta, and the sign of the delta gives
						// the actual direction.
						if(swipeDir == FingerGestures.SwipeDirection.Up || swipeDir == FingerGestures.SwipeDirection.UpperLeftDiagonal || swipeDir == FingerGestures.SwipeDirection.UpperRightDiagonal)
						{
							if(dragDirection != "left" && dragDirection != "right")
							{
								dragDirection = "up";
								listMover.transform.localPosition = new Vector2(listMover.transform.localPosition.x, listMover.transform.localPosition.y + gesture.DeltaMove.y * multiplier);
							}
						} 
						else if(swipeDir == FingerGestures.SwipeDirection.Down || swipeDir == FingerGestures.SwipeDirection.LowerLeftDiagonal || swipeDir == FingerGestures.SwipeDirection.LowerRightDiagonal)
						{
							if(dragDirection != "left" && dragDirection != "right")
							{
								dragDirection = "down";
								listMover.transform.localPosition = new Vector2(listMover.transform.localPosition.x, listMover.transform.localPosition.y + gesture.DeltaMove.y * multiplier);
							}
						} 
					}
				}
				else
				{
					//Drag the key to move to another card
					Vector3 screenToWorldPos =  gameCamera.GetComponent<Camera>().ScreenToWorldPoint(gesture.Position);
					// Lerping by 17 times deltaTime makes the key trail the finger smoothly
					// instead of snapping to it.
					screenToWorldPos += offSet;
					key.transform.position = Vector3.Lerp(key.transform.position, new Vector3(screenToWorldPos.x, screenToWorldPos.y, key.transform.position.z), 17f * Time.deltaTime);

					// Uses the velocity component on the key. A slow key grows to 1.1 and
					// straightens; a fast key grows to 1.15 and tilts 15 degrees toward the side
					// it is moving.
					if(key.GetComponent<velocity>().speed < 5f)
					{
						Vector3 _scale = new Vector3(1.1f, 1.1f, key.transform.localScale.z);
						key.transform.localScale = Vector3.Lerp(key.transform.localScale, _scale, 10f * Time.deltaTime);
						Vector3 _rotation = new Vector3(0, 0, 0);
						key.transform.localRotation = Quaternion.Lerp(key.transform.localRotation, Quaternion.Euler(_rotation), 10f * Time.deltaTime);
					}
					else 
					{
						Vector3 _scale = new Vector3(1.15f, 1.15f, key.transform.localScale.z);
						key.transform.localScale = Vector3.Lerp(key.transform.localScale, _scale, 10f * Time.deltaTime);

						if(key.GetComponent<velocity>().speedLeft < -50f)
						{
							Vector3 _rotation = new Vector3(0, 0, 15);
							key.transform.localRotation = Quaternion.Lerp(key.transform.localRotation, Quaternion.Euler(_rotation), 10f * Time.deltaTime);
						}
						else if(key.GetComponent<velocity>().speedRight > 50f)
						{
							Vector3 _rotation = new Vector3(0, 0, -15);
							key.transform.localRotation = Quaternion.Lerp(key.transform.localRotation, Quaternion.Euler(_rotation), 10f * Time.deltaTime);
						}
					}
				}
			}
			else if(gesture.Phase == ContinuousGesturePhase.Ended) 
			{
				isDragging = false;

				if(!dragKey)
				{
					// reset can release/drag when done
					if(canRelease)
					{
						
						canRelease = false;
						canDrag = false;

						dragDirectionSet = false;

						// A swipe must travel more than 85 screen pixels to change items. For
						// example, starting at y 400, "up" needs an end y above 485 and "down"
						// needs one below 315. At either end of the list, or for a shorter swipe,
						// the list snaps back through CoMoveList(true).
						float mouseCurrentY = gesture.Position.y;
						if(dragDirection != "empty")
						{
							int offset = 85;
							switch(dragDirection)
							{
								case "up":
									if(mouseCurrentY > (mouseStartY + offset))
									{
										if(activeItem < specialCardTypes.cardTypes.Count - 1)
										{
											activeItem++;
											StartCoroutine(CoMoveList(false, "up"));

										} 
										else 
										{
											StartCoroutine(CoMoveList(true, "up"));
										}
									}
									else 
									{
										StartCoroutine(CoMoveList(true, "up"));
									}

									break;
								case "down":

									if(mouseCurrentY < (mouseStartY - offset))
									{
										if(activeItem > 0)
										{
											activeItem--;
											StartCoroutine(CoMoveList(false, "down"));
										} 
										else 
										{
											StartCoroutine(CoMoveList(true, "down"));
										}
									}
									else 
									{
										StartCoroutine(CoMoveList(true, "down"));
									}
									break;
								// A horizontal drag only clears the flags; it never moves the
								// list.
								default:

									canDrag = true;
									canRelease = true;

									dragDirection = "empty";

									interactionPhaseActive = false;
									break;
							}
						} 
						else 
						{
							canDrag = true;
							canRelease = true;

							dragDirection = "empty";

							interactionPhaseActive = false;
						}
					}
				} 
				else 
				{
					if(canRelease)
					{
						canRelease = false;
						canDrag = false;

						dragDirectionSet = false;

						// Selection at release is whatever collider lies under the finger. The key
						// counts as dropped only if that collider belongs to one of the shop
						// items.
						if (gesture.Selection)
						{
							bool cardFound = false;
							GameObject finalCard = null;
							for(int i = 0; i < shopItems.Length; i++)
							{
								if(gesture.Selection == shopItems[i])
								{
									cardFound = true;
									finalCard = shopItems[i];
								}
							}

							if(cardFound)			
							{
								bool startGame = false;

								// When isTheLabel is set, the key is sent back and no unlock
								// happens.
								if(ObscuredPrefs.GetBool("isTheLabel"))
								{
									StartCoroutine(CoResetKey(keyOrgX, keyOrgY));
								} 
								else 
								{
									startGame = true;
								}

								if(startGame)
								{
									bool androidIsUnlocked = true;

									androidIsUnlocked = ObscuredPrefs.GetBool("androidIsUnlocked");


									// Indices below 10 unlock directly. Index 10 and above also
									// need androidIsUnlocked; otherwise the key returns, the
									// unlock menu opens, and the item, key and close button
									// colliders are disabled while canDrag stays false.
									if(activeItem < 10)
									{
										StartCoroutine(CoUnlock(finalCard));
									} 
									else 
									{
										if(androidIsUnlocked)
										{
											StartCoroutine(CoUnlock(finalCard));
										} 
										else 
										{
											StartCoroutine(CoResetKey(keyOrgX, keyOrgY));

											GameObject unlockMenu = Instantiate(Resources.Load("androidUnlockMenu")) as GameObject;
											unlockMenu.transform.parent = GameObject.Find("Scaler").transform;
											unlockMenu.transform.localScale = new Vector3(1f, 1f, 1f);
											unlockMenu.transform.localPosition = new Vector3(0f, 1900f, 1f);

											unlockMenu.GetComponent<androidUnlockMenuController>().type = "cards";
											unlockMenu.GetComponent<androidUnlockMenuController>().Setup();

											canDrag = false;

											KeyAndPack(false);
										}
									}
								}
							} 
							else 
							{
								StartCoroutine(CoResetKey(keyOrgX, keyOrgY));
							}
						}
						else 
						{
							StartCoroutine(CoResetKey(keyOrgX, keyOrgY));
						}

					}
				}
			}
		} 
		else 
		{
			// A drag that arrives during an animation marks itself as stale, and it only clears on
			// an Ended phase once the animation is over.
			if(interactionPhaseActive)
			{
				needToResetdrag = true;
			}

			if(gesture.Phase == ContinuousGesturePhase.Ended && !interactionPhaseActive)
			{
				needToResetdrag = false;
			}
		}
	}

	void OnFingerUp(FingerUpEvent e)
	{
		// A tap on the key without a drag runs the same unlock path as a drop, with the active
		// item as the target. With isTheLabel set, it just gives input back through
		// KeyAndPack(true).
		if(e.Selection == key && ! isDragging)
		{
			canRelease = false;
			canDrag = false;
			dragDirectionSet = false;

			bool startGame = false;

			if(ObscuredPrefs.GetBool("isTheLabel"))
			{
				KeyAndPack(true);
			} 
			else 
			{
				startGame = true;
			}

			if(startGame)
			{
				bool androidIsUnlocked = true;

				androidIsUnlocked = ObscuredPrefs.GetBool("androidIsUnlocked");


				if(activeItem < 10)
				{
					StartCoroutine(CoUnlock(shopItems[activeItem]));
				}
				else 
				{
					if(androidIsUnlocked)
					{
						StartCoroutine(CoUnlock(shopItems[activeItem]));
					} 
					else 
					{
						GameObject unlockMenu = Instantiate(Resources.Load("androidUnlockMenu")) as GameObject;
						unlockMenu.transform.parent = GameObject.Find("Scaler").transform;
						unlockMenu.transform.localScale = new Vector3(1f, 1f, 1f);
						unlockMenu.transform.localPosition = new Vector3(0f, 1900f, 1f);

						unlockMenu.GetComponent<androidUnlockMenuController>().type = "cards";
						unlockMenu.GetComponent<androidUnlockMenuController>().Setup();

						canDrag = false;

						KeyAndPack(false);
					}
				}
			}
		}
	}

	/// <summary>
	/// Enables or disables the active item's collider, the key found by name under unlockArea, and
	/// the close button. Only enabling also resets the drag flags, so callers that disable must
	/// clear canDrag themselves.
	/// </summary>
	public void KeyAndPack(bool enabled)
	{
		shopItems[activeItem].GetComponent<BoxCollider>().enabled = enabled;
		GameObject.Find("unlockArea").transform.Find("key").gameObject.GetComponent<BoxCollider>().enabled = enabled;
		GameObject.Find("closeButton").GetComponent<BoxCollider>().enabled = enabled;

		if(enabled)
		{
			canDrag = true;
			canRelease = true;
			dragDirection = "empty";
			interactionPhaseActive = false;
			dragKey = false;
		}
	}

	/// <summary>
	/// Counts the unlock, hides the key and hands its transform to the item's Unlock. It then puts
	/// the key back at its home position and deactivates it, writes the flag, and keeps input
	/// blocked for 8 seconds.
	/// </summary>
	IEnumerator CoUnlock(GameObject unlockItem)
	{
		// The counter is increased before the gold or win check below.
		ObscuredPrefs.SetInt("amountOfSpecialCardsUnlocked", ObscuredPrefs.GetInt("amountOfSpecialCardsUnlocked") + 1);
		ObscuredPrefs.Save();

		interactionPhaseActive = true;
		winRequirement.SetActive(false);
		coinRequrement.SetActive(false);
		unlocked.SetActive(false);
		key.GetComponent<tk2dSprite>().color = new Color(1f, 1f, 1f, 0f);
		key.transform.Find("shadow").gameObject.GetComponent<tk2dSprite>().color = new Color(1f, 1f, 1f, 0f);

		unlockItem.GetComponent<collectionItemController>().Unlock(key.transform);
		key.transform.localPosition = new Vector3(383f, -199f, key.transform.localPosition.z);
		key.transform.localScale = new Vector3(1f, 1f, 1f);
		key.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
		key.transform.Find("shadow").gameObject.transform.localPosition = new Vector3(0f, -5f, 0);
		key.SetActive(false);
		complete.SetActive(true);

		completeText.SetText((activeItem + 1) + "/" + shopItems.Length);

		int cardId = unlockItem.GetComponent<collectionItemController>().cardId;
		// Win-gated cards (5 to 7) use the same 1/2/3 win requirement as CreateShopList. The flag
		// is written only if totalWins still meets it.
		if(cardId == 5 || cardId == 6 || cardId == 7)
		{
			int requirement = 0;

			if (cardId == 5) 
			{
				requirement = 1;
			}
			else if (cardId == 6) 
			{
				requirement = 2;
			}
			else if (cardId == 7) 
			{
				requirement = 3;
			}

			if(ObscuredPrefs.GetInt("totalWins") >= requirement)
			{
				// Splits the flags, sets this card's entry and joins them again with commas; for
				// example "0,1,0" with cardId 2 becomes "0,1,1".
				string[] specialCardUnlocks = ObscuredPrefs.GetString("specialCardUnlocked").Split(","[0]);
				specialCardUnlocks[cardId] = "1";

				string sendString = string.Empty;

				for(int i = 0; i < specialCardUnlocks.Length; i++)
				{
					if(i < specialCardUnlocks.Length - 1)
					{
						sendString += specialCardUnlocks[i] + ",";
					}
					else 
					{
						sendString += specialCardUnlocks[i];
					}
				}

				ObscuredPrefs.SetString("specialCardUnlocked", sendString);
				ObscuredPrefs.Save();
			}
		}
		else 
		{
			// Gold is deducted and the flag set only if the balance still covers the cost. For
			// example, 500 gold and a cost of 300 leave 200, which is saved and shown at once.
			if(ObscuredPrefs.GetInt("totalGold") >= specialCardsCost[cardId])
			{
				ObscuredPrefs.SetInt("totalGold", ObscuredPrefs.GetInt("totalGold") - specialCardsCost[cardId]);
				ObscuredPrefs.Save();

				goldText.SetText("<sprite=\"CardCrawlIcons\" index=1 color=#B84743FF>" + ObscuredPrefs.GetInt("totalGold"));

				string[] specialCardUnlocks = ObscuredPrefs.GetString("specialCardUnlocked").Split(","[0]);
				specialCardUnlocks[cardId] = "1";

				string sendString = string.Empty;

				for(int i = 0; i < specialCardUnlocks.Length; i++)
				{
					if(i < specialCardUnlocks.Length - 1)
					{
						sendString += specialCardUnlocks[i] + ",";
					}
					else 
					{
						sendString += specialCardUnlocks[i];
					}

				}

				ObscuredPrefs.SetString("specialCardUnlocked", sendString);
				ObscuredPrefs.Save();
			}
		}
			

		yield return new WaitForSeconds(8f);
		canDrag = true;
		canRelease = true;
		dragDirection = "empty";
		interactionPhaseActive = false;
		dragKey = false;
	}

	/// <summary>
	/// Refreshes the active description and re-runs Setup on every list item.
	/// </summary>
	public void UpdateAllItems()
	{
		cardDescText.SetText(I2.Loc.ScriptLocalization.Get("specialcarddescription." + specialCards[activeItem]));
		foreach(GameObject go in shopItems)
		{
			go.GetComponent<collectionItemController>().Setup();
		}
	}

	/// <summary>
	/// Tweens the key back to (x, y) with no tilt and scale 1 over 0.3 seconds, and fades and
	/// returns its shadow.
	/// </summary>
	IEnumerator CoResetKey(float x, float y)
	{
		interactionPhaseActive = true;

		tk2dSprite keyShadow = key.transform.Find("shadow").gameObject.GetComponent<tk2dSprite>();
		HOTween.To(keyShadow, 0.5f, new TweenParms().Prop("color", new Color(keyShadow.color.r, keyShadow.color.g, keyShadow.color.b, 0f)).Ease(EaseType.EaseOutQuad));
		// Stops any running shadow move before starting a new one, so the pickup's drop tween does
		// not compete with the return tween.
		iTween.Stop(key.transform.Find("shadow").gameObject, "MoveTo");
		iTween.MoveTo(key.transform.Find("shadow").gameObject, iTween.Hash("x", 0, "y", -5, "islocal", true, "easeType", iTween.EaseType.easeOutQuad, "time", 0.5f));
		iTween.RotateTo(key, iTween.Hash("x", 0, "y", 0, "z", 0, "islocal", true, "easeType", iTween.EaseType.easeInOutQuad, "time", 0.3f));
		iTween.MoveTo(key, iTween.Hash("x", x, "y", y, "islocal", true, "easeType", iTween.EaseType.easeInOutQuad, "time", 0.3f));
		iTween.ScaleTo(key, iTween.Hash("x", 1, "y", 1, "islocal", true, "easeType", iTween.EaseType.easeInOutQuad, "time", 0.3f));

		yield return new WaitForSeconds(0.3f);
		AudioController.Play("shieldHit1");

		// the unlock menu gives dragging back when it closes
		if(!GameObject.Find("androidUnlockMenu"))
		{
			canDrag = true;
			canRelease = true;
		}
		// These are cleared even while the unlock menu keeps canDrag and canRelease off.
		dragDirection = "empty";
		interactionPhaseActive = false;
		dragKey = false;
	}

	/// <summary>
	/// Tweens listMover to the active item. When reset is true it only snaps back; otherwise it
	/// fades in the new name and description and updates the key state with a punch and a particle
	/// burst when the key becomes usable.
	/// </summary>
	IEnumerator CoMoveList(bool reset, string dir)
	{
		// Saved first so that reopening the shop lands on the same item.
		ObscuredPrefs.SetInt("activeItem", activeItem);
		ObscuredPrefs.Save();

		interactionPhaseActive = true;

		iTween.MoveTo(listMover, iTween.Hash("y", moveListPositions[activeItem], "islocal", true, "easeType", iTween.EaseType.easeOutBack , "time", 0.2f));
		if(reset)
		{
			yield return new WaitForSeconds(0.1f);
		} 
		else 
		{
			AudioController.Play("cardDrop");
			for(int i = 0; i < shopItems.Length; i++)
			{
				// Every item collider is turned off; the logic below turns on only the active one,
				// and only when its key is usable.
				shopItems[i].GetComponent<BoxCollider>().enabled = false;
			}

			string activeSpecialCardName = I2.Loc.ScriptLocalization.Get("cardtype." + specialCardTypes.cardTypes[activeItem]);
			activeSpecialCardName = activeSpecialCardName.Replace(System.Environment.NewLine, " ");

			HOTween.To(cardNameText,0.1f, new TweenParms().Prop("color", new Color(cardNameText.color.r, cardNameText.color.g, cardNameText.color.b, 0f)));
			HOTween.To(cardDescText,0.1f, new TweenParms().Prop("color", new Color(cardDescText.color.r, cardDescText.color.g, cardDescText.color.b, 0f)));

			// Waits just past the 0.1 second fade-out so the text changes while it is invisible.
			yield return new WaitForSeconds(0.11f);

			cardNameText.SetText(activeSpecialCardName);
			HOTween.To(cardNameText,0.1f, new TweenParms().Prop("color", new Color(cardNameText.color.r, cardNameText.color.g, cardNameText.color.b, 1f)));
			cardDescText.SetText(I2.Loc.ScriptLocalization.Get("specialcarddescription." + specialCards[activeItem]));
			HOTween.To(cardDescText,0.1f, new TweenParms().Prop("color", new Color(cardDescText.color.r, cardDescText.color.g, cardDescText.color.b, 1f)));

			string[] specialCardsUnlocked = ObscuredPrefs.GetString("specialCardUnlocked").Split(","[0]);

			if (int.Parse(specialCardsUnlocked[activeItem]) == 0)
			{
				key.SetActive(true);
				complete.SetActive(false);
				if(activeItem != 5 && activeItem != 6 && activeItem != 7)
				{
					winRequirement.SetActive(false);
					unlocked.SetActive(false);
					coinRequrement.SetActive(true);
					coinReqText.SetText((specialCardsCost[activeItem]).ToString());
					if(ObscuredPrefs.GetInt("totalGold") < specialCardsCost[activeItem])
					{
						keyCollider.enabled = false;
						key.GetComponent<tk2dSprite>().color = new Color32(189, 182, 156, 255);
						key.GetComponent<tk2dSprite>().SetSprite("collectionKeyShape");
					} 
					else 
					{
						keyCollider.enabled = true;
						shopItems[activeItem].GetComponent<BoxCollider>().enabled = true;

						float punchAmount = 15f;

						if(dir == "down")
						{
							punchAmount = -15f;
						}
						// The key bounces 15 units in the swipe direction: positive for "up" and
						// negative for "down".
						iTween.PunchPosition(key, iTween.Hash("y", punchAmount, "time" ,0.5f));

						string particleEffectPath = "keyParticleRetina";

						GameObject particleEffect = Instantiate(Resources.Load(particleEffectPath)) as GameObject;
						particleEffect.transform.parent = GameObject.Find("Scaler").transform;
						particleEffect.transform.localScale = new Vector3(1f, 1f, 1f);
						particleEffect.transform.position = key.transform.position;

						key.GetComponent<tk2dSprite>().color = new Color32(255, 255, 255, 255);
						key.GetComponent<tk2dSprite>().SetSprite("collectionKey");
					}
				}
				else 
				{
					int requirement = 0;
					bool keyUnlocked = false;

					switch(activeItem)
					{
						case 5:
							requirement = 1;
							if(ObscuredPrefs.GetInt("totalWins") >= requirement)
							{
								keyUnlocked = true;
							}
							break;
						case 6:
							requirement = 2;
							if(ObscuredPrefs.GetInt("totalWins") >= requirement)
							{
								keyUnlocked = true;
							}
							break;
						case 7:
							requirement = 3;
							if(ObscuredPrefs.GetInt("totalWins") >= requirement)
							{
								keyUnlocked = true;
							}
							break;
					}

					winRequirement.SetActive(true);
					coinRequrement.SetActive(false);
					unlocked.SetActive(false);
					winReqText.SetText(ObscuredPrefs.GetInt("totalWins") + "/" + requirement);
					if(keyUnlocked)
					{
						keyCollider.enabled = true;
						shopItems[activeItem].GetComponent<BoxCollider>().enabled = true;

						float punchAmount = 15f;

						if(dir == "down")
						{
							punchAmount = -15f;
						}
						iTween.PunchPosition(key, iTween.Hash("y", punchAmount, "time" ,0.5f));

						string particleEffectPath = "keyParticleRetina";

						GameObject particleEffect = Instantiate(Resources.Load(particleEffectPath)) as GameObject;
						particleEffect.transform.parent = GameObject.Find("Scaler").transform;
						particleEffect.transform.localScale = new Vector3(1f, 1f, 1f);
						particleEffect.transform.position = key.transform.position;

						key.GetComponent<tk2dSprite>().color = new Color32(255, 255, 255, 255);
						key.GetComponent<tk2dSprite>().SetSprite("collectionKey");
					}
					else 
					{
						keyCollider.enabled = false;
						key.GetComponent<tk2dSprite>().color = new Color32(189, 182, 156, 255);
						key.GetComponent<tk2dSprite>().SetSprite("collectionKeyShape");
					}
				}
			}
			else 
			{
				key.SetActive(false);
				winRequirement.SetActive(false);
				coinRequrement.SetActive(false);
				unlocked.SetActive(false);
				complete.SetActive(true);

				completeText.SetText((activeItem + 1) + "/" + shopItems.Length);
			}
		}

		// Waits another 0.1 seconds, so with the 0.11 second text pause input returns only after
		// the 0.2 second list tween has finished.
		yield return new WaitForSeconds(0.1f);
		canDrag = true;
		canRelease = true;

		dragDirection = "empty";

		interactionPhaseActive = false;
	}
}
