/*
 * Runs the dungeon-deck builder screen: the player adds and removes cards of five types (monster,
 * sword, shield, potion, coin), sets a player health value, and either playtests the deck or
 * uploads it. The five per-type GameObject lists hold the cards. Every edit recomputes counts,
 * value sums and the three stats from those lists, rewrites the draft JSON into ObscuredPrefs
 * under the current draftID, and then sets the main button. Setup rebuilds the lists from that
 * JSON when a draft exists. Share runs a chain of coroutines: name menu, connectivity check,
 * encrypted upload, and an ID panel with a share intent. Menus are routed through tk2d SendMessage
 * method names, so renaming a handler breaks its button.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using MiniJSON;
using Holoville.HOTween;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Button wiring depends on these method names, since tk2dUIItem and tk2dUITextInput call them by
/// string through SendMessage.
/// </summary>
public class builderController : MonoBehaviour
{
	public GameObject closeBtn;
	public GameObject builderButton;

	public GameObject cardsText;
	/// <summary>
	/// Sum of all five list counts, set only in UpdateStats; the playtest range check and the
	/// button labels read it.
	/// </summary>
	int totalCards;

	public GameObject playerText;
	public GameObject playerValueText;
	public GameObject playerMinusBtn;
	public GameObject playerPlusBtn;
	public GameObject playerCard;
	/// <summary>
	/// Copied from playerCard's cardValue by UpdatePlayer and UpdatePlayerLoad, then saved in the
	/// draft and sent with playtests and uploads.
	/// </summary>
	int health;

	public GameObject goldText;
	public GameObject damageText;
	public GameObject itemText;
	/// <summary>
	/// Derived totals: gold is the coin value sum, damage the monster value sum, and items the
	/// sword, shield and potion sums added together.
	/// </summary>
	int goldStat;
	int damageStat;
	int itemStat;

	public GameObject addMonsterButton;
	public GameObject monsterCard;
	public GameObject monsterScrollUI;
	public GameObject monsterCardsText;
	public GameObject monsterValueText;
	/// <summary>
	/// The card lists are the source of truth; the matching count and value fields below are caches
	/// refreshed by the Update*Info methods.
	/// </summary>
	List<GameObject> monsterCardList = new List<GameObject>();
	int monsterCards;
	/// <summary>
	/// Sum of the builderCardItemController.value of every card in the list, recomputed from
	/// scratch on each refresh.
	/// </summary>
	int monsterValue;

	public GameObject addSwordButton;
	public GameObject swordCard;
	public GameObject swordScrollUI;
	public GameObject swordCardsText;
	public GameObject swordValueText;
	List<GameObject> swordCardList = new List<GameObject>();
	int swordCards;
	int swordValue;

	public GameObject addShieldButton;
	public GameObject shieldCard;
	public GameObject shieldScrollUI;
	public GameObject shieldCardsText;
	public GameObject shieldValueText;
	List<GameObject> shieldCardList = new List<GameObject>();
	int shieldCards;
	int shieldValue;

	public GameObject addPotionButton;
	public GameObject potionCard;
	public GameObject potionScrollUI;
	public GameObject potionCardsText;
	public GameObject potionValueText;
	List<GameObject> potionCardList = new List<GameObject>();
	int potionCards;
	int potionValue;

	public GameObject addCoinButton;
	public GameObject coinCard;
	public GameObject coinScrollUI;
	public GameObject coinCardsText;
	public GameObject coinValueText;
	List<GameObject> coinCardList = new List<GameObject>();
	int coinCards;
	int coinValue;

	GameObject overlay;
	/// <summary>
	/// Slot number appended to the prefs keys hasDraft, draftJson and isComplete, so each saved
	/// draft has its own set of keys.
	/// </summary>
	int draftID;

	/// <summary>
	/// The *Input fields hold raw typed text; dungeonName and creatorName hold the sanitised forms
	/// that get uploaded.
	/// </summary>
	string dungeonNameInput;
	string creatorNameInput;
	string dungeonName;
	string creatorName;
	string dungeonID;
	GameObject dungeonNameMenu;
	GameObject uploadMenu;
	GameObject uploadCompleteMenu;
	/// <summary>
	/// Set only after a successful upload; CoCloseUploadMenu checks it to decide whether to show
	/// the dungeon ID panel.
	/// </summary>
	bool uploadComplete = false;

	bool canAdvanceTutorial = false;
	bool isTutorialRunning = false;
	/// <summary>
	/// Localisation keys run from builderTutorial.step1 through step10; OnFingerUp ends the
	/// tutorial once this reaches 11.
	/// </summary>
	int tutorialStep = 1;
	GameObject tutorialBubble;

	public Transform UI;

	private void Awake()
	{
		// The close button sends "Close" to this object, which returns to BuilderSelectionScene.
		closeBtn.GetComponent<tk2dUIItem>().sendMessageTarget = gameObject;
		closeBtn.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "Close";

		// draftID has to be read here, before Start calls Setup, because every draft key that
		// Setup uses depends on it.
		draftID = ObscuredPrefs.GetInt("draftID");
		GameObject.Find("MusicTrader").GetComponent<sharedAudio>().FadeIn();

		// On screens with a ratio of 2 or more, the whole UI root moves down by half of
		// UIUtility's screen offset.
		if(UIUtility.GetScreenRatio() >= 2)
		{
			UI.localPosition = new Vector3(UI.localPosition.x, UI.localPosition.y - (UIUtility.GetScreenOffset() / 2), UI.localPosition.z);
		}

		StartCoroutine(CoUnload());
	}

	IEnumerator CoUnload()
	{
		// Waits 1.6 s, then releases assets no longer referenced, without blocking the screen
		// while it loads.
		yield return new WaitForSeconds(1.6f);
		Resources.UnloadUnusedAssets();
	}

	void Start ()
	{
		// Start comes after every Awake, so the draftID and the inspector references are ready by
		// then.
		Setup();
	}

	void StartBuilderTutorial()
	{
		isTutorialRunning = true;
		// The done flag is saved as soon as the tutorial starts, so leaving partway through does
		// not replay it next time.
		ObscuredPrefs.SetBool("hasDoneBuilderTutorial", true);
		ObscuredPrefs.Save();

		// Every collider tagged "button" is switched off so that finger-up taps only advance the
		// tutorial; step 11 of OnFingerUp switches them back on.
		GameObject[] buttons = GameObject.FindGameObjectsWithTag("button");
		foreach(GameObject button in buttons)
		{
			button.GetComponent<BoxCollider>().enabled = false;
		}

		StartCoroutine(CoNextTutorialStep());
	}

	IEnumerator CoNextTutorialStep()
	{
		yield return new WaitForSeconds(1.0f);
		// The bubble's y matches shieldCardsUI and its x is 0; after a 1 s delay the step number
		// picks the localised text.
		CreateTutorialBubble(I2.Loc.ScriptLocalization.Get("builderTutorial.step" + tutorialStep), 0, GameObject.Find("shieldCardsUI").transform.localPosition.y);
		// Advancing is enabled only after the bubble exists, so taps during the 1 s delay are
		// ignored.
		canAdvanceTutorial = true;
	}

	void OnFingerUp(FingerUpEvent e)
	{
		// Each tap hides the current bubble and queues the next one. Example: with step 10 on
		// screen, a tap raises tutorialStep to 11, which fails the < 11 test, so the tutorial ends
		// and the buttons are enabled again.
		if(isTutorialRunning && canAdvanceTutorial)
		{
			canAdvanceTutorial = false;
			tutorialStep ++;
			if (tutorialStep < 11)
			{
				StartCoroutine(CoRemoveTutorialBubble());
				StartCoroutine(CoNextTutorialStep());
			}
			else
			{
				StartCoroutine(CoRemoveTutorialBubble());
				isTutorialRunning = false;

				GameObject[] buttons = GameObject.FindGameObjectsWithTag("button");
				foreach(GameObject button in buttons)
				{
					button.GetComponent<BoxCollider>().enabled = true;
				}
			}
		}
	}

	void CreateTutorialBubble(string text, float xPos, float yPos)
	{
		// Only one bubble is referenced at a time through the tutorialBubble field, and
		// CoRemoveTutorialBubble destroys whatever the field holds.
		tutorialBubble = Instantiate(Resources.Load("builderTutorialBubble")) as GameObject;
		tutorialBubble.transform.parent = GameObject.Find("UI").transform;
		tutorialBubble.GetComponent<tutorialBubbleController>().CreateTutorialBubble(text, xPos, yPos);
	}

	IEnumerator CoRemoveTutorialBubble()
	{
		// The components are captured before any await so the fade acts on the bubble being
		// dismissed.
		tk2dSlicedSprite tutorialBubbleSprite = tutorialBubble.GetComponent<tk2dSlicedSprite>();
		TMPro.TMP_Text tutorialBubbleText = tutorialBubble.transform.Find("text").GetComponent<TMPro.TMP_Text>();
		tk2dSlicedSprite tutorialShadowSprite = tutorialBubble.transform.Find("shadow").GetComponent<tk2dSlicedSprite>();

		HOTween.To(tutorialBubbleSprite, 0.5f, new TweenParms().Prop("color", new Color(tutorialBubbleSprite.color.r, tutorialBubbleSprite.color.g, tutorialBubbleSprite.color.b, 0)));
		HOTween.To(tutorialShadowSprite, 0.5f, new TweenParms().Prop("color", new Color(tutorialShadowSprite.color.r, tutorialShadowSprite.color.g, tutorialShadowSprite.color.b, 0)));
		HOTween.To(tutorialBubbleText, 0.5f, new TweenParms().Prop("color", new Color(tutorialBubbleText.color.r, tutorialBubbleText.color.g, tutorialBubbleText.color.b, 0)));

		// The 0.5 s fade has to stay shorter than the 1 s delay in CoNextTutorialStep; otherwise
		// Destroy would hit the next bubble, which by then would be stored in the same field.
		yield return new WaitForSeconds(0.5f);
		Destroy(tutorialBubble);
	}

	void Setup()
	{
		// Each add button sends its own parameterless method name, and each of those methods
		// forwards a type string to AddCard.
		addMonsterButton.GetComponent<tk2dUIItem>().sendMessageTarget = gameObject;
		addMonsterButton.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "AddMonster";

		addSwordButton.GetComponent<tk2dUIItem>().sendMessageTarget = gameObject;
		addSwordButton.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "AddSword";

		addShieldButton.GetComponent<tk2dUIItem>().sendMessageTarget = gameObject;
		addShieldButton.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "AddShield";

		addPotionButton.GetComponent<tk2dUIItem>().sendMessageTarget = gameObject;
		addPotionButton.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "AddPotion";

		addCoinButton.GetComponent<tk2dUIItem>().sendMessageTarget = gameObject;
		addCoinButton.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "AddCoin";
							
		// With a saved draft the lists are rebuilt from JSON, and LoadDraft also sets the button.
		// With no draft the button starts disabled and the player card only refreshes its display.
		if (ObscuredPrefs.GetBool("hasDraft" + draftID))
		{
			LoadDraft();
		}
		else
		{
			SetButton("Disabled");
			playerCard.GetComponent<cardValueController>().UpdateValueLoad();
		}

		// The tutorial check runs after the draft load, so the cards are already in place under
		// the first bubble.
		if (!ObscuredPrefs.GetBool("hasDoneBuilderTutorial"))
		{
			StartBuilderTutorial();
		}
	}

	void AddMonster()
	{
		AddCard("monster");
	}

	void AddSword()
	{
		AddCard("sword");
	}

	void AddShield()
	{
		AddCard("shield");
	}

	void AddPotion()
	{
		AddCard("potion");
	}
	
	void AddCoin()
	{
		AddCard("coin");
	}

	/// <summary>
	/// Adds one card of the given type using the current value of that type's template card. It
	/// then re-lays out the row, refreshes the counts and stats, saves the draft and updates the
	/// button.
	/// </summary>
	void AddCard(string type)
	{
		// Any edit clears the completed flag. The next load therefore offers Playtest again rather
		// than Share.
		if (ObscuredPrefs.GetBool("isComplete" + draftID))
		{
			ObscuredPrefs.SetBool("isComplete" + draftID, false);
		}

		GameObject scrollContent = null;
		GameObject cardRef = null;
		// Only the five known type strings are handled; another string leaves scrollContent and
		// cardRef null.
		switch (type)
		{
			case "monster":
	        	scrollContent = monsterScrollUI.transform.Find("Content").gameObject;
	        	cardRef = monsterCard;
	        	break;

	        case "sword":
	        	scrollContent = swordScrollUI.transform.Find("Content").gameObject;
	        	cardRef = swordCard;
	        	break;

	        case "shield":
	        	scrollContent = shieldScrollUI.transform.Find("Content").gameObject;
	        	cardRef = shieldCard;
	        	break;

	        case "potion":
	        	scrollContent = potionScrollUI.transform.Find("Content").gameObject;
	        	cardRef = potionCard;
	        	break;

	        case "coin":
	        	scrollContent = coinScrollUI.transform.Find("Content").gameObject;
	        	cardRef = coinCard;
	        	break;
		}

        // Create a card
        GameObject cardItem = Instantiate(Resources.Load("builderCardItem")) as GameObject;
        // The new item is parented to the scroll area's Content child so it scrolls with the row;
        // its temporary position is replaced by the layout loop below.
        cardItem.transform.parent = scrollContent.transform;
        cardItem.transform.localPosition = new Vector3(1, 1, 10);

        // Create/Set card props
        builderCardItemController cardItemController = cardItem.GetComponent<builderCardItemController>();
        cardItemController.type = type;
        // The value is copied when the card is added, so changing the template card later does not
        // change cards already in the row.
        cardItemController.value = cardRef.GetComponent<cardValueController>().cardValue;
        cardItemController.Setup();

        // Shift cards
        int cardX = 100;

        // Based on card type
        switch (type)
		{
			// Each case appends to its list and then lays out the whole row again, in the same way
			// for all five types.
			case "monster":
				monsterCardList.Add(cardItem);

		        // Shift cards
		        for (int i = 0; i < monsterCardList.Count; i++)
		        {
		        	// Cards sit at x = 100 + 180 × index and y = -137. Example: the third card
		        	// (index 2) lands at x = 460.
		        	monsterCardList[i].transform.localPosition = new Vector3(cardX, -137f, 0);
		        	cardX += 180;
		        }

		        // Update scrollUI
		        monsterScrollUI.GetComponent<tk2dUIScrollableArea>().CalculateContentLength(20f);

		        // Update Card text
		    	UpdateMonsterInfo();
		        break;

	        case "sword":
	        	swordCardList.Add(cardItem);

		        // Shift cards
		        for (int i = 0; i < swordCardList.Count; i++)
		        {
		        	swordCardList[i].transform.localPosition = new Vector3(cardX, -137f, 0);
		        	cardX += 180;
		        }

		        // Update scrollUI
		        swordScrollUI.GetComponent<tk2dUIScrollableArea>().CalculateContentLength(20f);

		        // Update Card text
		    	UpdateSwordInfo();
		        break;

	        case "shield":
	        	shieldCardList.Add(cardItem);

		        // Shift cards
		        for (int i = 0; i < shieldCardList.Count; i++)
		        {
		        	shieldCardList[i].transform.localPosition = new Vector3(cardX, -137f, 0);
		        	cardX += 180;
		        }

		        // Update scrollUI
		        shieldScrollUI.GetComponent<tk2dUIScrollableArea>().CalculateContentLength(20f);

		        // Update Card text
		    	UpdateShieldInfo();
		        break;

	        case "potion":
	        	potionCardList.Add(cardItem);

		        // Shift cards
		        for (int i = 0; i < potionCardList.Count; i++)
		        {
		        	potionCardList[i].transform.localPosition = new Vector3(cardX, -137f, 0);
		        	cardX += 180;
		        }

		        // Update scrollUI
		        potionScrollUI.GetComponent<tk2dUIScrollableArea>().CalculateContentLength(20f);

		        // Update Card text
		    	UpdatePotionInfo();
		        break;

	        case "coin":
	        	coinCardList.Add(cardItem);

		        // Shift cards
		        for (int i = 0; i < coinCardList.Count; i++)
		        {
		        	coinCardList[i].transform.localPosition = new Vector3(cardX, -137f, 0);
		        	cardX += 180;
		        }

		        // Update scrollUI
		        coinScrollUI.GetComponent<tk2dUIScrollableArea>().CalculateContentLength(20f);

		        // Update Card text
		    	UpdateCoinInfo();
		        break;
		}
				
		// Update Total and Stats
    	UpdateStats();
    	// UpdateStats runs before SaveDraft because SaveDraft writes totalCards and the stats
    	// fields as they stand.
    	SaveDraft();
    	
    	// A deck needs 25 to 100 cards, both ends included, to be playtested. Example: 24 or 101
    	// cards give a disabled button.
    	if (totalCards >= 25 && totalCards <= 100)
		{
			SetButton("Playtest");
		}
		else
		{
			SetButton("Disabled");
		}
	}

	/// <summary>
	/// Public entry point that takes the card GameObject and its type string. The work runs as a
	/// coroutine because the remaining cards slide into place before the totals update.
	/// </summary>
	public void RemoveCard(GameObject card, string type)
    {
        StartCoroutine(CoRemoveCard(card, type));
    }

    IEnumerator CoRemoveCard(GameObject card, string type)
    {
    	if (ObscuredPrefs.GetBool("isComplete" + draftID))
		{
			ObscuredPrefs.SetBool("isComplete" + draftID, false);
		}

    	GameObject scrollUI = null;
    	// tempList is set to the field list itself, not a copy, so the Remove below changes the
    	// real list for that type.
    	List<GameObject> tempList = new List<GameObject>();

        switch (type)
		{
	        case "monster":
	        	scrollUI = monsterScrollUI;
	        	tempList = monsterCardList;
	        	break;

	        case "sword":
	        	scrollUI = swordScrollUI;
	        	tempList = swordCardList;
	        	break;

	        case "shield":
	        	scrollUI = shieldScrollUI;
	        	tempList = shieldCardList;
	        	break;

	        case "potion":
	        	scrollUI = potionScrollUI;
	        	tempList = potionCardList;
	        	break;

	        case "coin":
	        	scrollUI = coinScrollUI;
	        	tempList = coinCardList;
	        	break;
		}

		// The card leaves the list before the layout loop, so the remaining cards close the gap.
		tempList.Remove(card);
		Destroy(card);

        // Scrolling is locked and both velocities are zeroed so swipe momentum or snap-back does
        // not move the content while the cards tween.
        scrollUI.GetComponent<tk2dUIScrollableArea>().canScroll = false;
        scrollUI.GetComponent<tk2dUIScrollableArea>().swipeCurrVelocity = 0f;
        scrollUI.GetComponent<tk2dUIScrollableArea>().snapBackVelocity = 0f;

        int x = 100;
        for (int i = 0; i < tempList.Count; i++)
        {
			// Remaining cards tween to the same 100 + 180 × index slots that AddCard uses, over
			// 0.2 s with easeOutCirc.
			iTween.MoveTo(tempList[i], iTween.Hash("x", x, "y", -137, "z", 0, "islocal", true, "easetype", iTween.EaseType.easeOutCirc, "time", 0.2f));
			x += 180;
        }

        // The 0.21 s wait runs just past the 0.2 s tween so the content length is measured at the
        // final positions.
        yield return new WaitForSeconds(0.21f);

        // The content length is recalculated only when at least one card remains in the row.
        if (tempList.Count > 0)
        {
        	scrollUI.GetComponent<tk2dUIScrollableArea>().CalculateContentLength(20f);
        }

        // When fewer than 5 cards remain, Content is tweened back to x 0 and a second 0.21 s wait
        // lets that tween finish before scrolling is allowed again.
        if (tempList.Count < 5)
        {
        	iTween.MoveTo(scrollUI.transform.Find("Content").gameObject, iTween.Hash("x", 0, "islocal", true, "easetype", iTween.EaseType.easeOutCirc, "time", 0.2f));
        	yield return new WaitForSeconds(0.21f);
        }
        
		scrollUI.GetComponent<tk2dUIScrollableArea>().canScroll = true;

		// All five types are refreshed even though only one changed. Each call also runs
		// UpdateStats.
		UpdateMonsterInfo();
    	UpdateSwordInfo();
    	UpdateShieldInfo();
    	UpdatePotionInfo();
    	UpdateCoinInfo();
    	UpdateStats();
    	SaveDraft();
    	
    	// This uses the same 25–100 rule as AddCard, applied to the total after removal.
    	if (totalCards >= 25 && totalCards <= 100)
		{
			SetButton("Playtest");
		}
		else
		{
			SetButton("Disabled");
		}
    }

    void UpdateMonsterInfo()
    {
    	// The count and the sum come from the list at call time; UpdateStats later reads
    	// monsterValue from this cache.
    	monsterCards = monsterCardList.Count;
    	monsterValue = 0;
    	foreach (GameObject card in monsterCardList)
		{
			monsterValue += card.GetComponent<builderCardItemController>().value;
		}
		monsterCardsText.GetComponent<TMPro.TMP_Text>().text = monsterCards.ToString();
		monsterValueText.GetComponent<TMPro.TMP_Text>().text = monsterValue.ToString();
		// Each per-type refresh ends with UpdateStats so the totals shown never lag behind the
		// counts.
		UpdateStats();
    }

    void UpdateSwordInfo()
    {
    	swordCards = swordCardList.Count;
    	swordValue = 0;
    	foreach (GameObject card in swordCardList)
		{
			swordValue += card.GetComponent<builderCardItemController>().value;
		}
		swordCardsText.GetComponent<TMPro.TMP_Text>().text = swordCards.ToString();
		swordValueText.GetComponent<TMPro.TMP_Text>().text = swordValue.ToString();
		UpdateStats();
    }

    void UpdateShieldInfo()
    {
    	shieldCards = shieldCardList.Count;
    	shieldValue = 0;
    	foreach (GameObject card in shieldCardList)
		{
			shieldValue += card.GetComponent<builderCardItemController>().value;
		}
		shieldCardsText.GetComponent<TMPro.TMP_Text>().text = shieldCards.ToString();
		shieldValueText.GetComponent<TMPro.TMP_Text>().text = shieldValue.ToString();
		UpdateStats();
    }

    void UpdatePotionInfo()
    {
    	potionCards = potionCardList.Count;
    	potionValue = 0;
    	foreach (GameObject card in potionCardList)
		{
			potionValue += card.GetComponent<builderCardItemController>().value;
		}
		potionCardsText.GetComponent<TMPro.TMP_Text>().text = potionCards.ToString();
		potionValueText.GetComponent<TMPro.TMP_Text>().text = potionValue.ToString();
		UpdateStats();
    }

    void UpdateCoinInfo()
    {
    	coinCards = coinCardList.Count;
    	coinValue = 0;
    	foreach (GameObject card in coinCardList)
		{
			coinValue += card.GetComponent<builderCardItemController>().value;
		}
		coinCardsText.GetComponent<TMPro.TMP_Text>().text = coinCards.ToString();
		coinValueText.GetComponent<TMPro.TMP_Text>().text = coinValue.ToString();
		UpdateStats();
    }

    void UpdateStats()
	{
		// The total comes from the list counts, not the cached *Cards fields, so it is correct
		// even before any Update*Info call.
		totalCards = monsterCardList.Count + swordCardList.Count + shieldCardList.Count + potionCardList.Count + coinCardList.Count;
		cardsText.GetComponent<TMPro.TMP_Text>().text = I2.Loc.ScriptLocalization.Get("builder.cards") + ": " + totalCards.ToString();

		// The stats read the cached *Value fields, so the changed type's Update*Info must run
		// first. Example: swords 3 and 4, shield 2, potion 5 give items = 14.
		goldStat = coinValue;
		damageStat = monsterValue; 
		itemStat = swordValue + shieldValue + potionValue;

		goldText.GetComponent<TMPro.TMP_Text>().text = I2.Loc.ScriptLocalization.Get("builder.gold") + ": " + goldStat.ToString();
		damageText.GetComponent<TMPro.TMP_Text>().text = I2.Loc.ScriptLocalization.Get("builder.damage") + ": " + damageStat.ToString();
		itemText.GetComponent<TMPro.TMP_Text>().text = I2.Loc.ScriptLocalization.Get("builder.items") + ": " + itemStat.ToString();
	}
	
	/// <summary>
	/// Public hook for player health changes. It clears the completed flag, re-checks the card
	/// range, and saves.
	/// </summary>
	public void UpdatePlayer()
	{
		if (ObscuredPrefs.GetBool("isComplete" + draftID))
		{
			ObscuredPrefs.SetBool("isComplete" + draftID, false);
		}

		health = playerCard.GetComponent<cardValueController>().cardValue;
		
		UpdateStats();
		
		if (totalCards >= 25 && totalCards <= 100)
		{
			SetButton("Playtest");
		}
		else
		{
			SetButton("Disabled");
		}

		SaveDraft();
	}

	/// <summary>
	/// Same as UpdatePlayer except that it leaves the completed flag and the button state
	/// unchanged.
	/// </summary>
	public void UpdatePlayerLoad()
	{
		health = playerCard.GetComponent<cardValueController>().cardValue;

		UpdateStats();
		SaveDraft();
	}

	/// <summary>
	/// Builds the draft JSON by hand and stores it in the draftID slot. Every number is written as
	/// a quoted string because LoadDraft casts each field to string before int.Parse.
	/// </summary>
	public void SaveDraft()
	{
		string cards;
		string draftJson = "{\"draft\":[{";

		draftJson += "\"totalCards\":\"" + totalCards + "\"";
		draftJson += ",";
		// Each type is a one-element array holding amount, value and the cards string from
		// GetCardsFromList. Example:
		// "monsterCards":[{"amount":"2","value":"8","cards":"M/5,M/3"}].
		draftJson += "\"monsterCards\":[{";
		draftJson += "\"amount\":\"" + monsterCardList.Count + "\",";
        draftJson += "\"value\":\"" + monsterValue + "\",";
        cards = GetCardsFromList(monsterCardList);
        draftJson += "\"cards\":\"" + cards + "\"" ;
        draftJson += "}],";
		draftJson += "\"swordCards\":[{";
		draftJson += "\"amount\":\"" + swordCardList.Count + "\",";
        draftJson += "\"value\":\"" + swordValue + "\",";
        cards = GetCardsFromList(swordCardList);
        draftJson += "\"cards\":\"" + cards + "\"" ;
        draftJson += "}],";
        draftJson += "\"shieldCards\":[{";
        draftJson += "\"amount\":\"" + shieldCardList.Count + "\",";
        draftJson += "\"value\":\"" + shieldValue + "\",";
        cards = GetCardsFromList(shieldCardList);
        draftJson += "\"cards\":\"" + cards + "\"" ;
        draftJson += "}],";
        draftJson += "\"potionCards\":[{";
        draftJson += "\"amount\":\"" + potionCardList.Count + "\",";
        draftJson += "\"value\":\"" + potionValue + "\",";
        cards = GetCardsFromList(potionCardList);
        draftJson += "\"cards\":\"" + cards + "\"" ;
        draftJson += "}],";
        draftJson += "\"coinCards\":[{";
        draftJson += "\"amount\":\"" + coinCardList.Count + "\",";
        draftJson += "\"value\":\"" + coinValue + "\",";
        cards = GetCardsFromList(coinCardList);
        draftJson += "\"cards\":\"" + cards + "\"" ;
        draftJson += "}],";
        // stats and the per-type value fields are written for completeness, but LoadDraft
        // recomputes them from the cards instead of reading them.
        draftJson += "\"stats\":[{";
        draftJson += "\"gold\":\"" + goldStat + "\",";
        draftJson += "\"damage\":\"" + damageStat + "\",";
        draftJson += "\"items\":\"" + itemStat + "\"";
        draftJson += "}],";
        draftJson += "\"player\":[{";
        draftJson += "\"health\":\"" + health + "\"";
        draftJson += "}]";

		draftJson += "}]}";

		// hasDraft is set on every save, so Setup takes the LoadDraft path next time.
		ObscuredPrefs.SetBool("hasDraft" + draftID, true);	
		ObscuredPrefs.SetString("draftJson" + draftID, draftJson);
		
		ObscuredPrefs.Save();
	}

	/// <summary>
	/// Rebuilds the five card rows and the player health from the saved JSON, then recomputes every
	/// cache and stat from the rebuilt lists.
	/// </summary>
	void LoadDraft()
	{
		// A completed draft opens with the Share button; otherwise the saved totalCards picks
		// Playtest or Disabled further down.
		if (ObscuredPrefs.GetBool("isComplete" + draftID))
		{
			SetButton("Share");
		}

		string draftJson = ObscuredPrefs.GetString("draftJson" + draftID);
		// MiniJSON gives nested Dictionary<string, object> and List<object> values, which is why
		// each level below is cast explicitly.
		var dict = Json.Deserialize(draftJson) as Dictionary<string, object>;

		object draftsObject;  
		List<object> draftsList = new List<object>();

		if (dict.TryGetValue("draft", out draftsObject))
        {
            draftsList = (List<object>)(draftsObject);
        }

		if (draftsList.Count > 0)
		{
			foreach(object draftObject in draftsList)
			{
				Dictionary<string, object> drafts = (Dictionary<string, object>)(draftObject);

				if (!ObscuredPrefs.GetBool("isComplete" + draftID))
				{
					// This uses the saved totalCards string, because the lists are still empty at
					// this point.
					if (int.Parse((string)drafts["totalCards"]) >= 25 && int.Parse((string)drafts["totalCards"]) <= 100)
					{
						SetButton("Playtest");
					}
					else
					{
						SetButton("Disabled");
					}
				}

				// The index picks the list, scroll area, type string and JSON key, in the same
				// monster, sword, shield, potion, coin order that SaveDraft writes.
				for (int i = 0; i < 5; i++)
				{
					List<GameObject> cardList = new List<GameObject>();
					GameObject scrollUI = null;
	        		string type = string.Empty;
	        		string drafttype = string.Empty;
	        		int typeCards = 0;
					switch (i)
					{
						case 0:
				        	cardList = monsterCardList;
				        	scrollUI = monsterScrollUI;
				        	type = "monster";
				        	drafttype = "monsterCards";
				        	typeCards = monsterCards;
				        	break;

				        case 1:
				        	cardList = swordCardList;
				        	scrollUI = swordScrollUI;
				        	type = "sword";
				        	drafttype = "swordCards";
				        	typeCards = swordCards;
				        	break;

				        case 2:
				        	cardList = shieldCardList;
				        	scrollUI = shieldScrollUI;
				        	type = "shield";
				        	drafttype = "shieldCards";
				        	typeCards = shieldCards;
				        	break;

				        case 3:
				        	cardList = potionCardList;
				        	scrollUI = potionScrollUI;
				        	type = "potion";
				        	drafttype = "potionCards";
				        	typeCards = potionCards;
				        	break;

				        case 4:
				        	cardList = coinCardList;
				        	scrollUI = coinScrollUI;
				        	type = "coin";
				        	drafttype = "coinCards";
				        	typeCards = coinCards;
				        	break;
					}
						      
					foreach(object typeObject in (List<object>)drafts[drafttype])
					{
						Dictionary<string, object> cardTypes = (Dictionary<string, object>)(typeObject);

						// An amount of 0 skips the type entirely, so the "empty" marker stored for
						// empty lists is never split.
						typeCards = int.Parse((string)cardTypes["amount"]);
						if (typeCards > 0)
						{
							string cardsTemp = (string)cardTypes["cards"];
							// The cards string is comma-separated entries of the form
							// letter/value. Example: "M/5,M/3" gives two entries.
							string[] cardsArray = cardsTemp.Split(',');

							// Create I amount of cards
				        	for (int j = 0; j < cardsArray.Length; j++)
				        	{
				        		// Create a card
						        GameObject cardItem = Instantiate(Resources.Load("builderCardItem")) as GameObject;
						        cardItem.transform.parent = scrollUI.transform.Find("Content").transform;
						        cardItem.transform.localPosition = new Vector3(1, 1, 10);

						        // Create/Set card props
						        builderCardItemController cardItemController = cardItem.GetComponent<builderCardItemController>();
						        cardItemController.type = type;

						        // Only the number after the slash is used; the type comes from the
						        // JSON key, not from the letter. Example: "M/5" gives value 5.
						        string[] tempArray = cardsArray[j].Split('/');
						        cardItemController.value = int.Parse(tempArray[1]);
						        
						        cardItemController.Setup();
						        // Loaded cards are appended to the existing list, and the whole
						        // row is then laid out with the same 100 + 180 × index spacing.
						        cardList.Add(cardItem);
				        	}

				        	// Reposition Cards
					        int cardX = 100;
					        for (int j = 0; j < cardList.Count; j++)
					        {
					        	cardList[j].transform.localPosition = new Vector3(cardX, -137f, 0);
					        	cardX += 180;
					        }

					        // Update scrollUI
					        scrollUI.GetComponent<tk2dUIScrollableArea>().CalculateContentLength(20f);
						}
					}					
				}

				// Health is written to the player card first, and UpdateValueLoad then redraws it.
				foreach(object typeObject in (List<object>)drafts["player"])
				{
					Dictionary<string, object> cardTypes = (Dictionary<string, object>)(typeObject);
					playerCard.GetComponent<cardValueController>().cardValue = int.Parse((string)cardTypes["health"]);
					// Setting cardValue directly does not refresh the value display
					playerCard.GetComponent<cardValueController>().UpdateValueLoad();
				}
			}

			// These calls rebuild counts, value sums and stats from the lists, so the saved value
			// and stats fields are never needed.
			UpdateMonsterInfo();
            UpdateSwordInfo();
            UpdateShieldInfo();
            UpdatePotionInfo();
            UpdateCoinInfo();
    		UpdateStats();
		}
	}

	/// <summary>
	/// Serialises a card list as comma-joined letter/value pairs, or the literal "empty" for an
	/// empty list. Example: two monster cards of 5 and 3 give "M/5,M/3".
	/// </summary>
	string GetCardsFromList(List<GameObject> cardList)
	{
		string cards = string.Empty;
		if (cardList.Count == 0)
		{
			return "empty";
		}

		for (int i = 0; i < cardList.Count; i++)
		{
			builderCardItemController temp = cardList[i].GetComponent<builderCardItemController>();
			string type = string.Empty;

			// Type letters: monster M, sword S, shield C, potion H, coin D. An unknown type gives
			// an empty prefix, as in "/4".
			switch (temp.type)
			{
		        case "monster":
		        	type = "M";
		        	break;

		        case "sword":
		        	type = "S";
		        	break;

		        case "shield":
		        	type = "C";
		        	break;

		        case "potion":
		        	type = "H";
		        	break;

		        case "coin":
		        	type = "D";
		        	break;
			}

			cards += type + "/" + temp.value;
			// A comma is added only between entries, so the string has no trailing separator.
			if (i < cardList.Count - 1)
			{
				cards += ",";
			}
		}

		return cards;
	}

	/// <summary>
	/// Sets the main button for one of three states. A disabled state turns off the collider; Share
	/// and Playtest turn it on and route the click to a method of the same name.
	/// </summary>
	void SetButton(string state)
	{
		switch (state)
		{
			case "Disabled":
				builderButton.GetComponent<BoxCollider>().enabled = false;
				// The label depends on the totalCards field as of the last UpdateStats. With a
				// total between 25 and 100 the label is left as it is.
				if (totalCards < 25)
				{
					builderButton.transform.Find("text").gameObject.GetComponent<TMPro.TMP_Text>().text = I2.Loc.ScriptLocalization.Get("builder.disabled");
				}
				else if (totalCards > 100)
				{
					builderButton.transform.Find("text").gameObject.GetComponent<TMPro.TMP_Text>().text = I2.Loc.ScriptLocalization.Get("builder.max");
				}
				break;

			case "Share":
				builderButton.GetComponent<BoxCollider>().enabled = true;
				builderButton.GetComponent<tk2dUIItem>().sendMessageTarget = gameObject;
				builderButton.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "Share";
				builderButton.transform.Find("text").gameObject.GetComponent<TMPro.TMP_Text>().text = I2.Loc.ScriptLocalization.Get("builder.share");
				break;

			case "Playtest":
				builderButton.GetComponent<BoxCollider>().enabled = true;
				builderButton.GetComponent<tk2dUIItem>().sendMessageTarget = gameObject;
				builderButton.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "Playtest";
				builderButton.transform.Find("text").gameObject.GetComponent<TMPro.TMP_Text>().text = I2.Loc.ScriptLocalization.Get("builder.playtest");
				break;
		}
	}

	/// <summary>
	/// Hands the deck to the play scene through prefs: gameMode "playtest", the card strings and
	/// health. Then it starts the scene change.
	/// </summary>
	void Playtest()
	{
		GameObject.Find("MusicTrader").GetComponent<sharedAudio>().FadeOut();

		ObscuredPrefs.SetString("gameMode", "playtest");
		// The five type strings are joined with "-" in monster, sword, shield, potion, coin order.
		// Example: "M/5,M/3-S/2-empty-H/4-D/1".
		ObscuredPrefs.SetString("dungeonCards", GetCardsFromList(monsterCardList) + "-" + GetCardsFromList(swordCardList) + "-" + GetCardsFromList(shieldCardList) + "-" + GetCardsFromList(potionCardList) + "-" + GetCardsFromList(coinCardList));
		ObscuredPrefs.SetString("dungeonPlayer", health.ToString());
		ObscuredPrefs.Save();
		StartCoroutine(CoLoadLevel("ConstructedScene"));
	}

	void Share()
	{
		OpenDungeonNameMenu();
	}

	void OpenDungeonNameMenu()
	{
		StartCoroutine(CoOpenDungeonNameMenu());
	}

	IEnumerator CoOpenDungeonNameMenu()
	{
		// Every tagged button is disabled while the menu is open; HideOverlay turns them back on.
		GameObject[] buttons = GameObject.FindGameObjectsWithTag("button");
		foreach(GameObject button in buttons)
		{
			button.GetComponent<BoxCollider>().enabled = false;
		}

		LoadOverlay();
		// The 0.5 s wait lets the overlay fade in before the menu appears.
		yield return new WaitForSeconds(0.5f);

		dungeonNameMenu = Instantiate(Resources.Load("dungeonNameMenu")) as GameObject;
		dungeonNameMenu.transform.parent = GameObject.Find("Scaler").transform;
		dungeonNameMenu.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
		// The menu is created above the screen at y 1900 and then drops to y -960 with a bounce.
		dungeonNameMenu.transform.localPosition = new Vector3(0, 1900, 1);

		dungeonNameMenu.transform.Find("dungeonText").GetComponent<TMPro.TMP_Text>().text = I2.Loc.ScriptLocalization.Get("builder.dungeon");
		dungeonNameMenu.transform.Find("creatorText").GetComponent<TMPro.TMP_Text>().text = I2.Loc.ScriptLocalization.Get("builder.creator");

		// Both text inputs send each change back here so the typed text is kept in the *Input
		// fields.
		dungeonNameMenu.transform.Find("dungeonNameInput").GetComponent<tk2dUITextInput>().SendMessageTarget = this.gameObject;
		dungeonNameMenu.transform.Find("dungeonNameInput").GetComponent<tk2dUITextInput>().SendMessageOnTextChangeMethodName = "UpdateDungeonNameInputText";

		dungeonNameMenu.transform.Find("creatorNameInput").GetComponent<tk2dUITextInput>().SendMessageTarget = this.gameObject;
		dungeonNameMenu.transform.Find("creatorNameInput").GetComponent<tk2dUITextInput>().SendMessageOnTextChangeMethodName = "UpdateCreatorNameInputText";

		dungeonNameMenu.transform.Find("button").gameObject.GetComponent<tk2dUIItem>().sendMessageTarget = this.gameObject;
		dungeonNameMenu.transform.Find("button").gameObject.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "SaveDungeonName";

		dungeonNameMenu.transform.Find("closeButton").gameObject.GetComponent<tk2dUIItem>().sendMessageTarget = this.gameObject;
		dungeonNameMenu.transform.Find("closeButton").gameObject.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "CloseDungeonMenu";

		AudioController.Play("menuAppear");
		iTween.MoveTo(dungeonNameMenu, iTween.Hash("x", 0, "y", -960, "isLocal", true, "easeType", iTween.EaseType.easeOutBounce, "time", 1.0f));
		yield return new WaitForSeconds(0.4f);
		
		// Two smoke puffs appear 0.4 s apart, at x -300 and x 300, each shifted by an integer from
		// -200 to 199 and placed at sort order 95.
		for (int i = 0; i < 2; i++)
		{
			GameObject smokePuff = Instantiate(Resources.Load("smokePuffFx")) as GameObject;
			smokePuff.transform.parent = GameObject.Find("UI").transform;

			float xOffset = -300f;
			if (i == 1)
			{
				xOffset = 300f;
			}
			
			smokePuff.transform.localPosition = new Vector3(xOffset + Random.Range(-200, 200), -1136f, 1);
			smokePuff.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
	        smokePuff.GetComponent<SortingLayerExposed>().order = 95;
	        smokePuff.GetComponent<SortingLayerExposed>().UpdateOrder();
	        yield return new WaitForSeconds(0.4f);
		}	
		
		yield return null;
	}

	void CloseDungeonMenu()
	{
		StartCoroutine(CoCloseDungeonMenu());
	}

	/// <summary>
	/// Hides the overlay and slides the name menu back to y 1900. The 0.71 s wait outlasts the 0.7
	/// s tween before the menu is destroyed.
	/// </summary>
	IEnumerator CoCloseDungeonMenu()
	{
		StartCoroutine(HideOverlay());

		iTween.MoveTo(dungeonNameMenu, iTween.Hash("y", 1900, "x", 0, "isLocal", true, "easeType", iTween.EaseType.easeInBack, "time", 0.7f));
        yield return new WaitForSeconds(0.71f);

        Destroy(dungeonNameMenu);
        Resources.UnloadUnusedAssets();
	}

	void UpdateDungeonNameInputText()
	{
		dungeonNameInput = dungeonNameMenu.transform.Find("dungeonNameInput").GetComponent<tk2dUITextInput>().Text;
	}

	void UpdateCreatorNameInputText()
	{
		creatorNameInput = dungeonNameMenu.transform.Find("creatorNameInput").GetComponent<tk2dUITextInput>().Text;
	}

	void SaveDungeonName()
	{
		// Both fields are read directly from the inputs again, so the latest text is used even if
		// no change message arrived.
		dungeonNameInput = dungeonNameMenu.transform.Find("dungeonNameInput").gameObject.GetComponent<tk2dUITextInput>().Text;
		creatorNameInput = dungeonNameMenu.transform.Find("creatorNameInput").gameObject.GetComponent<tk2dUITextInput>().Text;
		// Both names must be non-empty, or nothing happens and the menu stays open.
		if (!string.IsNullOrEmpty(dungeonNameInput) && !string.IsNullOrEmpty(creatorNameInput))
		{
			// Everything except ASCII letters, digits and whitespace is removed, then each run of
			// whitespace becomes one underscore. Example: "My  Cave!" becomes "My_Cave".
			dungeonName = Regex.Replace(dungeonNameInput, @"[^0-9a-zA-Z\s]+", string.Empty);
			creatorName = Regex.Replace(creatorNameInput, @"[^0-9a-zA-Z\s]+", string.Empty);
			dungeonName = Regex.Replace(dungeonName, @"\s+", "_");
			creatorName = Regex.Replace(creatorName, @"\s+", "_");

			// The name menu only slides away here. CoCloseUploadMenu destroys it later, and the
			// overlay stays up during the upload.
			iTween.MoveTo(dungeonNameMenu, iTween.Hash("y", 1900, "x", 0, "isLocal", true, "easeType", iTween.EaseType.easeInBack, "time", 0.7f));
			StartCoroutine(CoUploadDungeon());
		}
	}

	/// <summary>
	/// Shows a status panel, checks that the network is reachable, then uploads the encrypted deck
	/// description and stores the returned dungeon ID.
	/// </summary>
	IEnumerator CoUploadDungeon()
	{
		uploadMenu = Instantiate(Resources.Load("uploadMenu")) as GameObject;
		uploadMenu.transform.parent = GameObject.Find("Scaler").transform;
		uploadMenu.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
		uploadMenu.transform.localPosition = new Vector3(0, 1900, 1);

		uploadMenu.transform.Find("statusText").GetComponent<TMPro.TMP_Text>().text = I2.Loc.ScriptLocalization.Get("upload.upload");

		uploadMenu.transform.Find("button").gameObject.GetComponent<tk2dUIItem>().sendMessageTarget = this.gameObject;
		uploadMenu.transform.Find("button").gameObject.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "CloseUploadMenu";
		// The panel's button stays hidden until the upload fails; it then lets the player close
		// the panel.
		uploadMenu.transform.Find("button").gameObject.SetActive(false);

		AudioController.Play("menuAppear");
		iTween.MoveTo(uploadMenu, iTween.Hash("x", 0, "y", -960, "isLocal", true, "easeType", iTween.EaseType.easeOutBounce, "time", 1.0f));
		yield return new WaitForSeconds(0.4f);
		
		for (int i = 0; i < 2; i++)
		{
			GameObject smokePuff = Instantiate(Resources.Load("smokePuffFx")) as GameObject;
			smokePuff.transform.parent = GameObject.Find("UI").transform;

			float xOffset = -300f;
			if (i == 1)
			{
				xOffset = 300f;
			}
			
			smokePuff.transform.localPosition = new Vector3(xOffset + Random.Range(-200, 200), -1136f, 1);
			smokePuff.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
	        smokePuff.GetComponent<SortingLayerExposed>().order = 95;
	        smokePuff.GetComponent<SortingLayerExposed>().UpdateOrder();
	        yield return new WaitForSeconds(0.4f);
		}	

		bool InternetConnectivity = false;
		// Connectivity needs both a reachable network and an error-free request to a fixed
		// external page; anything else counts as offline.
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			Debug.Log("no network");
		}
		else
		{
			var www2 = new WWW("http://www.google.com");
			yield return www2;
			
			try
			{
				if (!string.IsNullOrEmpty(www2.error))
					InternetConnectivity = false;
				else
					InternetConnectivity = true;
			}
			catch
			{
				InternetConnectivity = false;
			}
		}
		
		if (InternetConnectivity)
		{
			string dungeonCards = string.Empty;

			// Get all the cards amounts and values
			dungeonCards += GetCardsFromList(monsterCardList);
			dungeonCards += "-";
			dungeonCards += GetCardsFromList(swordCardList);
			dungeonCards += "-";
			dungeonCards += GetCardsFromList(shieldCardList);
			dungeonCards += "-";
			dungeonCards += GetCardsFromList(potionCardList);
			dungeonCards += "-";
			dungeonCards += GetCardsFromList(coinCardList);

			// Fields are joined with "#": name, creator, cards, health, total. Example:
			// "My_Cave#Maker#M/5-S/2-empty-empty-D/1#10#3".
			string infoString = dungeonName + "#"
			+ creatorName + "#"
			+ dungeonCards + "#"
			+ health + "#"
			+ totalCards;

            // The joined string is encrypted by crypt.EncryptRJ256 and sent as the info query
            // parameter.
            string cryptString = crypt.EncryptRJ256(infoString);

			string url = "http://www.deckshare.example/CardCrawl/dungeons/uploadDungeon.php?info=" + cryptString;
			WWW www = new WWW(url);
			yield return www;

			// Success needs no transport error and a body other than the literal "error"; the body
			// is then taken as the dungeon ID.
			if (www.text != "error" && www.error == null)
			{
				dungeonID = www.text;
				uploadComplete = true;

				// Clearing hasDraft and isComplete frees this draft slot once the deck is online.
				ObscuredPrefs.SetBool("hasDraft" + draftID, false);
				ObscuredPrefs.SetBool("isComplete" + draftID, false);
				ObscuredPrefs.Save();
				
				CloseUploadMenu();
			}
			else
			{
				// A server error and no connection both show the same localised message.
				uploadMenu.transform.Find("statusText").GetComponent<TMPro.TMP_Text>().text = I2.Loc.ScriptLocalization.Get("upload.inet");
				uploadMenu.transform.Find("button").gameObject.SetActive(true);
			}
		}
		else
		{
			uploadMenu.transform.Find("statusText").GetComponent<TMPro.TMP_Text>().text = I2.Loc.ScriptLocalization.Get("upload.inet");
			uploadMenu.transform.Find("button").gameObject.SetActive(true);
		}

		
		yield return null;
	}

	void CloseUploadMenu()
	{
		StartCoroutine(CoCloseUploadMenu());
	}

	/// <summary>
	/// Hides the overlay, which re-enables the buttons, then destroys both the name menu and the
	/// upload panel. The ID panel appears only after a successful upload.
	/// </summary>
	IEnumerator CoCloseUploadMenu()
	{
		StartCoroutine(HideOverlay());

		iTween.MoveTo(uploadMenu, iTween.Hash("y", 1900, "x", 0, "isLocal", true, "easeType", iTween.EaseType.easeInBack, "time", 0.7f));
        yield return new WaitForSeconds(0.71f);

        Destroy(dungeonNameMenu);
        Destroy(uploadMenu);
        Resources.UnloadUnusedAssets();
		
		if (uploadComplete)
		{
			uploadCompleteMenu = Instantiate(Resources.Load("uploadCompleteMenu")) as GameObject;
			uploadCompleteMenu.transform.parent = GameObject.Find("Scaler").transform;
			uploadCompleteMenu.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
			uploadCompleteMenu.transform.localPosition = new Vector3(0, 1900, 1);

			uploadCompleteMenu.transform.Find("statusText").GetComponent<TMPro.TMP_Text>().text = I2.Loc.ScriptLocalization.Get("uploadcomplete.status");
			uploadCompleteMenu.transform.Find("dungeonText").GetComponent<TMPro.TMP_Text>().text = I2.Loc.ScriptLocalization.Get("uploadcomplete.dungeon");
			// The dungeon ID returned by the server is shown as plain text.
			uploadCompleteMenu.transform.Find("idText").GetComponent<TMPro.TMP_Text>().text = dungeonID;

			uploadCompleteMenu.transform.Find("closeButton").gameObject.GetComponent<tk2dUIItem>().sendMessageTarget = this.gameObject;
			uploadCompleteMenu.transform.Find("closeButton").gameObject.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "CloseUploadCompleteMenu";

			uploadCompleteMenu.transform.Find("tweetButton").gameObject.GetComponent<tk2dUIItem>().sendMessageTarget = this.gameObject;
			uploadCompleteMenu.transform.Find("tweetButton").gameObject.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "Tweet";
			uploadCompleteMenu.transform.Find("tweetButton/text").gameObject.GetComponent<TMPro.TMP_Text>().text = I2.Loc.ScriptLocalization.Get("result.share");

			AudioController.Play("menuAppear");
			iTween.MoveTo(uploadCompleteMenu, iTween.Hash("x", 0, "y", -960, "isLocal", true, "easeType", iTween.EaseType.easeOutBounce, "time", 1.0f));
			yield return new WaitForSeconds(0.4f);
			
			for (int i = 0; i < 2; i++)
			{
				GameObject smokePuff = Instantiate(Resources.Load("smokePuffFx")) as GameObject;
				smokePuff.transform.parent = GameObject.Find("UI").transform;

				float xOffset = -300f;
				if (i == 1)
				{
					xOffset = 300f;
				}
				
				smokePuff.transform.localPosition = new Vector3(xOffset + Random.Range(-200, 200), -1136f, 1);
				smokePuff.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
		        smokePuff.GetComponent<SortingLayerExposed>().order = 95;
		        smokePuff.GetComponent<SortingLayerExposed>().UpdateOrder();
		        yield return new WaitForSeconds(0.4f);
			}		
		}
	}

	void Tweet()
	{
		StartCoroutine(CoTweet());
	}

	/// <summary>
	/// Asks the server for a share image for this dungeon, then opens the share intent with a fixed
	/// status text.
	/// </summary>
	IEnumerator CoTweet()
	{
		// Underscores turn back into encoded spaces so the name in the query reads as typed.
		// Example: "My_Cave" becomes "My%20Cave".
		string name = dungeonName.Replace("_", "%20");
		string url = "http://www.deckshare.example/CardCrawlTwitterImageDeck/index.php?dungeonID=" + dungeonID + "&name=" + name;
		WWW www = new WWW(url);
		yield return www;
		if (string.IsNullOrEmpty(www.error))
		{
			int textureHeight = www.texture.height;
			int textureWidth = www.texture.width;
			string status = "Check out my new Dungeon Deck for @CardCrawl with this ID: " + dungeonID;

			// An 8 by 8 texture is treated as no image, and the share goes out with text only.
			if (textureHeight == 8 && textureWidth == 8)
			{
				AndroidSocialGate.StartShareIntent("Card Crawl", status, "");
			}
			else
			{
				AndroidSocialGate.StartShareIntent("Card Crawl", status, www.texture, "");
			}
		}
		
		yield return null;
	}

	void CloseUploadCompleteMenu()
	{
		StartCoroutine(CoLoadLevel("BuilderSelectionScene"));
	}

	void LoadOverlay()
	{
		// There is a single overlay instance held in a field; HideOverlay fades and destroys
		// whichever one was created last.
		overlay = Instantiate(Resources.Load("Overlay")) as GameObject;
        overlay.transform.parent = GameObject.Find("tk2dCamera").transform.Find("Anchor (UpperCenter)").transform;
        overlay.transform.localPosition = new Vector3(0, 0, -2);
        
        tk2dSlicedSprite overlayComp = overlay.GetComponent<tk2dSlicedSprite>();
        // Sorting order 89 keeps the overlay below the smoke puffs at 95. It starts fully
        // transparent and fades to half alpha over 0.3 s.
        overlayComp.SortingOrder = 89;
		overlayComp.color = new Color32(0, 0, 0, 0);

		HOTween.To(overlayComp, 0.3f, new TweenParms().Prop("color", new Color(overlayComp.color.r, overlayComp.color.g, overlayComp.color.b, 0.5f)));
	}

	IEnumerator HideOverlay()
	{
		GameObject[] buttons = GameObject.FindGameObjectsWithTag("button");
		foreach(GameObject button in buttons)
		{
			button.GetComponent<BoxCollider>().enabled = true;
		}

		// Fades the overlay out over 0.3 s and waits 0.5 s before destroying it, after first
		// re-enabling every tagged button.
		tk2dSlicedSprite overlayComp = overlay.GetComponent<tk2dSlicedSprite>();
		HOTween.To(overlayComp, 0.3f, new TweenParms().Prop("color", new Color(overlayComp.color.r, overlayComp.color.g, overlayComp.color.b, 0.0f)));
		yield return new WaitForSeconds(0.5f);
		Destroy(overlay);
	}

	void Close()
	{
		StartCoroutine(CoLoadLevel("BuilderSelectionScene"));
	}

	IEnumerator CoLoadLevel(string level)
	{
		// The target scene name is stored under levelToLoad before the transition starts.
		ObscuredPrefs.SetString("levelToLoad", level);
		ObscuredPrefs.Save();
		// CoEndScene runs on the transition manager's own StartCoroutine, so it belongs to the
		// manager rather than to this controller.
		SceneTransitionManager.Instance.StartCoroutine(SceneTransitionManager.Instance.CoEndScene());
		yield return null;
	}
}
