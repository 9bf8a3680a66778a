/*
 * Runs the screen where the player picks five special cards from a horizontally scrolling list of
 * unlocked cards and drops them into five slots. The chosen card indices are kept as a
 * comma-separated string under the "specialCardsSelected" pref, and every add or remove rewrites
 * it through CreateSelectedCardsString, which also lights or dims the play button text. Awake
 * wires the close and play buttons, adjusts the layout and may open the unlock menu; Start then
 * builds the list and refills the slots from the saved string. Dragging a card far enough down
 * stops the scroller and lifts the card; dropping it on a "slot" object runs CoCheckCardList,
 * otherwise the card tweens back. canTap blocks new drags while these animations run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using Holoville.HOTween;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class constructedController : MonoBehaviour
{
    /// <summary>
    /// Set only when a drag starts on an object tagged "card"; it gates the Updated and Ended
    /// phases of OnDrag.
    /// </summary>
    private bool canDrag;

    /// <summary>
    /// Local Y positions of the five list rows, 150 units apart, used by CoUpdateListItemDisplay
    /// when shifting entries down.
    /// </summary>
    private readonly float[] cardListYPos = {0, -150, -300, -450, -600};
    public GameObject closeButton;

    public GameObject content;

    /// <summary>
    /// Five row entries, where the shared `empty` object marks a free row.
    /// </summary>
    private GameObject[] cardListCards;

    public GameObject cardSlot0;

    public GameObject cardSlot1;

    public GameObject cardSlot2;

    public GameObject cardSlot3;

    public GameObject cardSlot4;

    /// <summary>
    /// Built in Awake in the order cardSlot0 to cardSlot4, so entry i of the saved selection fills
    /// slot i in CreateCardList.
    /// </summary>
    private GameObject[] cardSlots;

    /// <summary>
    /// Makes the shadow and pickup sound happen once per drag; cleared again on drop.
    /// </summary>
    private bool cardShadowActive;

    /// <summary>
    /// Card currently being dragged, shared by OnDrag, CoCheckCardList and MoveCardToOrgPosition,
    /// which move this field rather than only their parameter.
    /// </summary>
    private GameObject cardTapedOn;
    public TMP_Text cardText;

    /// <summary>
    /// Set once a card description is shown, so the next finger-up restores the default hint text
    /// once.
    /// </summary>
    private bool canResetCardText;
    /// <summary>
    /// Keeps two Shake coroutines from running together and fighting over the Scaler position.
    /// </summary>
    private bool canShake = true;

    /// <summary>
    /// False while a card is returning or being placed, which makes OnDrag ignore every gesture
    /// phase.
    /// </summary>
    private bool canTap = true;
    public TMP_Text buttonText;

    public Transform bg;

    public GameObject empty;

    public Camera gameCamera;

    public Transform layout;

    /// <summary>
    /// Indexed by card type index, not by screen position; entries for locked cards stay null.
    /// </summary>
    private GameObject[] listItems;

    /// <summary>
    /// World-space gap between card and finger at drag start, so the card keeps the point where it
    /// was grabbed.
    /// </summary>
    private Vector3 offSet;
    /// <summary>
    /// Card's local position inside Content at drag start, restored when the card goes back.
    /// </summary>
    private float playCardOrgPosX;
    private float playCardOrgPosY;
    public GameObject playButton;

    /// <summary>
    /// Once a drag crosses below the lift threshold this stays true for the rest of the drag, so
    /// the card keeps following even if moved back up.
    /// </summary>
    private bool scrollStoped;
    private tk2dUIScrollableArea scroller;
    /// <summary>
    /// Copy of specialCardTypes.cardTypes; an index into it is the card id stored in the prefs.
    /// </summary>
    private string[] specialCards;
    public TMP_Text textInfo;


    private void Awake()
    {
        // tk2dUIItem calls the named method on its target when clicked, so Close and PlayGame are
        // reached only through these strings.
        closeButton.GetComponent<tk2dUIItem>().sendMessageTarget = gameObject;
        closeButton.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "Close";
        playButton.GetComponent<tk2dUIItem>().sendMessageTarget = gameObject;
        playButton.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "PlayGame";

        // listItems is sized to the number of card types so it can be indexed directly by card id.
        specialCards = new string[specialCardTypes.cardTypes.Count];
        listItems = new GameObject[specialCardTypes.cardTypes.Count];

        specialCards = specialCardTypes.cardTypes.ToArray();

        // Splitting an empty string yields one element, so only a string with five ids, such as
        // "0,3,4,7,9", gives full alpha; anything else dims the text to 0.3.
        var cardsSelected = ObscuredPrefs.GetString("specialCardsSelected").Split(',').ToList();
        if (cardsSelected.Count == 5)
        {
            buttonText.color = new Color(buttonText.color.r, buttonText.color.g, buttonText.color.b, 1.0f);
        }
        else
        {
            buttonText.color = new Color(buttonText.color.r, buttonText.color.g, buttonText.color.b, 0.3f);
        }

        // OnDrag toggles this scroller's canScroll while a card is lifted.
        scroller = GameObject.Find("ScrollableArea_Horizontal").GetComponent<tk2dUIScrollableArea>();

        cardText.SetText(ScriptLocalization.Get("constructed.cardInfo"));
        textInfo.SetText(ScriptLocalization.Get("constructed.choose"));
        buttonText.SetText(ScriptLocalization.Get("startscene.button.play"));

        cardSlots = new GameObject[] {cardSlot0, cardSlot1, cardSlot2, cardSlot3, cardSlot4};

        if (ObscuredPrefs.GetBool("music"))
        {
            GameObject.Find("Intro").GetComponent<sharedAudio>().FadeOut();
            GameObject.Find("TaverneAtmo").GetComponent<sharedAudio>().FadeIn();
        }

        // The scene-start coroutine is started on the transition manager instance, not on this
        // object.
        SceneTransitionManager.Instance.StartCoroutine(SceneTransitionManager.Instance.CoStartScene());

        // Waits 1.6 seconds before unloading unused assets.
        StartCoroutine(CoUnload());

        gameObject.GetComponent<ScreenRaycaster>().Cameras = new[] {gameCamera};

        var special = true;
        special = ObscuredPrefs.GetBool("androidIsUnlocked");
        // When the unlock pref is false, the unlock menu opens on entry; PlayGame repeats this
        // check.
        if (!special)
        {
            StartCoroutine(CoOpenUnlockMenu("constructed"));
        }

        // On screens with ratio at least 2, layout and background move down by half the screen
        // offset, e.g. an offset of 200 moves both by 100; otherwise padding stays 0.
        var padding = 0f;
        if (UIUtility.GetScreenRatio() >= 2)
        {
            padding = UIUtility.GetScreenOffset() / 2;
        }

        layout.transform.localPosition = new Vector3(layout.transform.localPosition.x,
            layout.transform.localPosition.y - padding, layout.transform.localPosition.z);
        bg.transform.localPosition = new Vector3(bg.transform.localPosition.x,
            bg.transform.localPosition.y - padding, bg.transform.localPosition.z);

        // iPhone X gets a larger background sprite moved a further 300 units down.
        if (UIUtility.GetIphoneType() == UIUtility.iPhoneType.iphonex)
        {
            bg.GetComponent<tk2dSprite>().scale = new Vector3(2f, 2.4f, 1.0f);
            bg.transform.localPosition = new Vector3(bg.transform.localPosition.x, bg.transform.localPosition.y - 300f, bg.transform.localPosition.z);
        }
    }


    /// <summary>
    /// Disables the collider of every object tagged "button" so taps can't reach them, then spawns
    /// the unlock menu of the given type and calls its Setup.
    /// </summary>
    private IEnumerator CoOpenUnlockMenu(string type)
    {
        var buttons = GameObject.FindGameObjectsWithTag("button");

        foreach (var button in buttons)
        {
            button.GetComponent<BoxCollider>().enabled = false;
        }

        // The menu appears 0.8 seconds after the buttons are disabled.
        yield return new WaitForSeconds(0.8f);
        var androidUnlockMenu =
            Instantiate(Resources.Load("androidUnlockMenu")) as GameObject;
        // Parent is set first so the scale and position that follow are relative to Scaler.
        androidUnlockMenu.transform.parent = GameObject.Find("Scaler").transform;
        androidUnlockMenu.transform.localScale = new Vector3(1, 1, 1);
        androidUnlockMenu.transform.localPosition = new Vector3(0, 1900, 1);
        androidUnlockMenu.GetComponent<androidUnlockMenuController>().type = type;
        androidUnlockMenu.GetComponent<androidUnlockMenuController>().Setup();
        yield return null;
    }

    private IEnumerator CoUnload()
    {
        yield return new WaitForSeconds(1.6f);
        Resources.UnloadUnusedAssets();
    }

    // Use this for initialization
    private void Start()
    {
        CreateCardSelection();
        CreateCardList();
    }


    /// <summary>
    /// Target scene depends on gameMode: playtest goes to the builder scene, custom to the builder
    /// selection with trader music, anything else to the start scene without its start animation.
    /// </summary>
    private void Close()
    {
        if (ObscuredPrefs.GetString("gameMode") == "playtest")
        {
            StartCoroutine(CoLoadLevel("BuilderBuilderScene"));
        }
        else if (ObscuredPrefs.GetString("gameMode") == "custom")
        {
            GameObject.Find("MusicTrader").GetComponent<sharedAudio>().FadeIn();
            StartCoroutine(CoLoadLevel("BuilderSelectionScene"));
        }
        else
        {
            ObscuredPrefs.SetBool("startAnimation", false);
            StartCoroutine(CoLoadLevel("StartScene"));
        }
    }

    /// <summary>
    /// Loads nothing itself; it saves the target name under "levelToLoad" before starting the
    /// transition manager's end-of-scene coroutine.
    /// </summary>
    private IEnumerator CoLoadLevel(string level)
    {
        ObscuredPrefs.SetString("levelToLoad", level);
        ObscuredPrefs.Save();
        SceneTransitionManager.Instance.StartCoroutine(SceneTransitionManager.Instance.CoEndScene());
        yield return null;
    }

    /// <summary>
    /// With fewer than five cards selected nothing happens; with five, gameMode becomes
    /// "constructed" unless it is playtest or custom, which keep their mode.
    /// </summary>
    private void PlayGame()
    {
        var special = true;
        special = ObscuredPrefs.GetBool("androidIsUnlocked");

        if (!special)
        {
            StartCoroutine(CoOpenUnlockMenu("constructed"));
        }
        else
        {
            var cardsSelected = ObscuredPrefs.GetString("specialCardsSelected").Split(',').ToList();
            if (cardsSelected.Count == 5)
            {
                if (ObscuredPrefs.GetString("gameMode") != "playtest" && ObscuredPrefs.GetString("gameMode") != "custom")
                {
                    ObscuredPrefs.SetString("gameMode", "constructed");
                    ObscuredPrefs.Save();
                }
                StartCoroutine(CoLoadLevel("GameScene"));
            }
        }
    }

    /// <summary>
    /// Acts only when the long press ends on an object whose cardData is marked as a special card.
    /// </summary>
    private void OnLongPress(LongPressGesture gesture)
    {
        
        if (gesture.State == GestureRecognitionState.Ended)
        {
            var card = gesture.Selection;

            if (card && card.GetComponent<cardData>() && card.GetComponent<cardData>().specialCard)
            {
                StartCoroutine(CoShowCardText(card.GetComponent<cardData>().cardType));
            }
        }
    }

    /// <summary>
    /// Fades the hint text out over 0.2 seconds, swaps in the localized description keyed by
    /// "specialcarddescription." plus the card type, then fades it back in.
    /// </summary>
    private IEnumerator CoShowCardText(string cardType)
    {
        HOTween.To(cardText, 0.2f,
            new TweenParms().Prop("color", new Color(cardText.color.r, cardText.color.g, cardText.color.b, 0.0f)));
        yield return new WaitForSeconds(0.2f);

        cardText.SetText(ScriptLocalization.Get("specialcarddescription." + cardType));
        HOTween.To(cardText, 0.2f,
            new TweenParms().Prop("color", new Color(cardText.color.r, cardText.color.g, cardText.color.b, 1.0f)));
        // Set last, so a finger-up during the fade-out leaves the text alone.
        canResetCardText = true;
    }

    /// <summary>
    /// Does nothing unless a description is showing; clearing the flag first keeps repeated
    /// finger-ups from restarting the fade.
    /// </summary>
    private IEnumerator CoHideCardText()
    {
        if (canResetCardText)
        {
            canResetCardText = false;

            HOTween.To(cardText, 0.2f,
                new TweenParms().Prop("color", new Color(cardText.color.r, cardText.color.g, cardText.color.b, 0.0f)));
            yield return new WaitForSeconds(0.2f);

            cardText.SetText(ScriptLocalization.Get("constructed.cardInfo"));
            HOTween.To(cardText, 0.2f,
                new TweenParms().Prop("color", new Color(cardText.color.r, cardText.color.g, cardText.color.b, 1.0f)));   
        }
    }

    /// <summary>
    /// Runs on every finger-up; CoHideCardText decides whether anything changes.
    /// </summary>
    private void OnFingerUp(FingerUpEvent e)
    {
        StartCoroutine((CoHideCardText()));
    }


    /// <summary>
    /// Refills the slots from the saved selection; the empty check avoids parsing the single ""
    /// element that Split would return.
    /// </summary>
    private void CreateCardList()
    {
        var cardsSelected = new List<string>();
        if (ObscuredPrefs.GetString("specialCardsSelected") != string.Empty)
        {
            cardsSelected = ObscuredPrefs.GetString("specialCardsSelected").Split(',').ToList();
        }

        cardListCards = new GameObject[] {empty, empty, empty, empty, empty};

        if (cardsSelected.Count > 0)
        {
            // Walks from last to first; with "2,5" slot 1 gets card 5, then slot 0 gets card 2,
            // and the other slots are untouched.
            for (var i = cardsSelected.Count - 1; i >= 0; i--)
            {
                var slot = cardSlots[i].GetComponent<constructedSlotController>();
                slot.slotFree = false;
                slot.cardId = int.Parse(cardsSelected[i]);
                slot.Set();
            }
        }
    }


    /// <summary>
    /// Places one card and one background per unlocked type inside the scroll content, and greys
    /// out cards already selected.
    /// </summary>
    private void CreateCardSelection()
    {
        // Needs at least one entry per card type, with "0" meaning locked; a shorter string throws
        // in the loop.
        var cardsUnlockeds = ObscuredPrefs.GetString("specialCardUnlocked").Split(',');
        var cardsSelected = ObscuredPrefs.GetString("specialCardsSelected").Split(',').ToList();

        var posY = -280;
        var posX = 183;
        var counter = 0;

        for (var i = 0; i < specialCards.Length; i++)
        {
            // x only advances for unlocked cards, so locked ones leave no gap: the third unlocked
            // card sits at 183 + 2 × 336 = 855.
            if (cardsUnlockeds[i] != "0")
            {
                var card =
                    Instantiate(Resources.Load("constructedCard")) as GameObject;
                card.transform.parent = content.transform;
                // The card sits at z -1 and its background at z 0, so the card draws in front.
                card.transform.localPosition = new Vector3(posX, posY, -1);
                card.transform.localScale = new Vector3(1, 1, 1);
                listItems[i] = card;

                var cardBg =
                    Instantiate(Resources.Load("constructedCardBg")) as GameObject;
                cardBg.transform.parent = content.transform;
                cardBg.transform.localPosition = new Vector3(posX, posY, 0);
                cardBg.transform.localScale = new Vector3(1, 1, 1);

                card.GetComponent<cardData>().cardType = specialCards[i];
                card.GetComponent<cardData>().SetupCard(string.Empty);
                // A card whose index is in the saved selection is made transparent and loses its
                // collider so it can't be dragged again; RemoveCard adds a new collider.
                foreach (string t in cardsSelected)
                {
                    if (t == i.ToString())
                    {
                        card.GetComponent<cardData>().MakeCardTransparent();
                        Destroy(card.GetComponent<BoxCollider>());
                    }
                }

                counter++;
                posX += 336;
            }
        }

        // The scroll area is shifted 128 units right, given a visible length of 1280 and its
        // content length recalculated after all cards are placed.
        var m_scroller = GameObject.Find("ScrollableArea_Horizontal");

        float extent = 128;
        m_scroller.GetComponent<tk2dUIScrollableArea>().VisibleAreaLength = 1280f;
        m_scroller.transform.localPosition = new Vector3(m_scroller.transform.localPosition.x + extent, m_scroller.transform.localPosition.y,
            m_scroller.transform.localPosition.z);
        m_scroller.GetComponent<tk2dUIScrollableArea>().CalculateContentLength(40);
    }


    /// <summary>
    /// Returns 6 above the highest sprite SortingOrder among tagged cards, never below 20; orders
    /// 10, 10, 18 give 24, while all at 10 give 20.
    /// </summary>
    public int GetNextHighestSortLayer()
    {
        var cards = GameObject.FindGameObjectsWithTag("card");

        var counter = 20;
        foreach (var card in cards)
        {
            if (card.GetComponent<tk2dSprite>() && card.GetComponent<tk2dSprite>().SortingOrder + 6 > counter)
            {
                counter = card.GetComponent<tk2dSprite>().SortingOrder + 6;
            }
        }
        return counter;
    }

    /// <summary>
    /// Started picks up a card, Updated lifts and moves it once below the threshold, and Ended
    /// drops it on a slot or sends it back.
    /// </summary>
    private void OnDrag(DragGesture gesture)
    {
        if (canTap)
        {
            if (gesture.Phase == ContinuousGesturePhase.Started)
            {
                // Selections not tagged "card" leave canDrag false, so the later phases ignore
                // this drag.
                cardTapedOn = gesture.Selection;

                if (cardTapedOn && cardTapedOn.tag == "card")
                {
                    cardTapedOn.GetComponent<cardData>().MoveCardToLayer(GetNextHighestSortLayer());

                    offSet = cardTapedOn.transform.position -
                             gameCamera.GetComponent<Camera>().ScreenToWorldPoint(gesture.Position);
                    playCardOrgPosX = cardTapedOn.transform.localPosition.x;
                    playCardOrgPosY = cardTapedOn.transform.localPosition.y;
                    canDrag = true;
                }
            }
            else if (gesture.Phase == ContinuousGesturePhase.Updated)
            {
                var screenPos = gameCamera.GetComponent<Camera>().ScreenToWorldPoint(gesture.Position);

                // maxY is 2272 for tall screens and 1920 when height/width is at most 1.5; a 16:9
                // portrait screen (ratio 1.78) with world y 400 gives itemY 400 − 1136 = −736.
                var ratio = (float) Screen.height / (float) Screen.width;

                var maxY = 2272f;
                if (ratio <= 1.5f)
                {
                    maxY = 1920f;
                }

                var itemY = screenPos.y - maxY / 2;

                var minY = -715f;

                if (canDrag)
                {
                    // Above minY the drag only scrolls the list; below −715, or once scrolling has
                    // stopped, the card is lifted and follows the finger.
                    if (itemY < minY || scrollStoped)
                    {
                        scroller.canScroll = false;
                        scrollStoped = true;

                        var mousePos = gameCamera.GetComponent<Camera>().ScreenToWorldPoint(gesture.Position);
                        mousePos = mousePos + offSet;

                        if (!cardShadowActive)
                        {
                            cardTapedOn.GetComponent<cardData>().EnableShadow();
                            cardShadowActive = true;
                            AudioController.Play("cardPickup1");
                        }

                        // Reparenting to Layout takes the card out of the scrolling content so
                        // list movement no longer carries it.
                        cardTapedOn.transform.parent = GameObject.Find("Layout").transform;

                        // Lerp factor 17 × deltaTime eases the card toward the finger, about 0.28
                        // of the gap per frame at 60 frames per second.
                        cardTapedOn.transform.position = Vector3.Lerp(cardTapedOn.transform.position,
                            new Vector3(mousePos.x, mousePos.y, cardTapedOn.transform.position.z),
                            17 * Time.deltaTime);

                        // A faster-moving card grows to 1.15 instead of 1.1.
                        if (cardTapedOn.GetComponent<velocity>().speed < 5)
                        {
                            var newScale = new Vector3(1.1f, 1.1f, cardTapedOn.transform.localScale.z);
                            cardTapedOn.transform.localScale = Vector3.Lerp(cardTapedOn.transform.localScale,
                                newScale, 10 * Time.deltaTime);
                        }
                        else
                        {
                            var newScale = new Vector3(1.15f, 1.15f, cardTapedOn.transform.localScale.z);
                            cardTapedOn.transform.localScale = Vector3.Lerp(cardTapedOn.transform.localScale,
                                newScale, 10 * Time.deltaTime);
                        }
                    }
                }
            }
            else if (gesture.Phase == ContinuousGesturePhase.Ended && canDrag)
            {
                // Ended runs even if the card never lifted, in which case only the scroller reset
                // and return below apply.
                if (cardShadowActive)
                {
                    AudioController.Play("cardDrop");
                    cardTapedOn.GetComponent<cardData>().DisableShadow();
                    cardShadowActive = false;
                }

                canDrag = false;

                // Re-applies the current scroll value without an event and zeroes the swipe
                // velocity if scrolling was stopped, so the list doesn't fling on release.
                scroller.SetScrollPercentWithoutEvent(scroller.Value);
                scroller.canScroll = true;
                if (scrollStoped)
                {
                    scrollStoped = false;
                    scroller.swipeCurrVelocity = 0;
                }

                // Only a drop on an object tagged "slot" tries to add the card; any other target,
                // or none, sends it back.
                var dropTarget = gesture.Selection;
                if (dropTarget)
                {
                    if (dropTarget.tag == "slot")
                    {
                        StartCoroutine(CoCheckCardList(cardTapedOn));
                    }
                    else
                    {
                        StartCoroutine(MoveCardToOrgPosition(cardTapedOn, playCardOrgPosX, playCardOrgPosY));
                    }
                }
                else
                {
                    StartCoroutine(MoveCardToOrgPosition(cardTapedOn, playCardOrgPosX, playCardOrgPosY));
                }
            }
        }
    }


    /// <summary>
    /// Tweens the card back to its saved local position and scale 1 over 0.2 seconds, blocking taps
    /// until it arrives.
    /// </summary>
    private IEnumerator MoveCardToOrgPosition(GameObject card, float x, float y)
    {
        // Parent goes back to Content first so the saved local coordinates mean the same place
        // again.
        cardTapedOn.transform.parent = GameObject.Find("Content").transform;
        canTap = false;
        iTween.MoveTo(card,
            iTween.Hash("x", x, "y", y, "islocal", true, "easeType", "easeOutQuad",
                "time", 0.2f));
        iTween.ScaleTo(card,
            iTween.Hash("x", 1f, "y", 1f, "islocal", true, "easeType", "easeOutQuad",
                "time", 0.2f));

        // Waits slightly longer than the 0.2 second tween before allowing taps and clearing
        // cardTapedOn.
        yield return new WaitForSeconds(0.25f);

        cardTapedOn = null;
        canTap = true;
    }


    /// <summary>
    /// Adds the dropped card to the selection if there is room, fills the first free slot and
    /// returns the faded card to the list.
    /// </summary>
    private IEnumerator CoCheckCardList(GameObject card)
    {
        canTap = false;

        var cardId = 0;

        // Card id is the index of the card's type in cardTypes; with no match it stays 0.
        for (var i = 0; i < specialCardTypes.cardTypes.Count; i++)
        {
            if (specialCardTypes.cardTypes[i] == card.GetComponent<cardData>().cardType)
            {
                cardId = i;
            }
        }


        var specialCardsSelected = new List<string>();
        if (ObscuredPrefs.GetString("specialCardsSelected") != string.Empty)
        {
            specialCardsSelected = ObscuredPrefs.GetString("specialCardsSelected").Split(',').ToList();
        }

        // With five already selected the card simply returns; otherwise it flies in world
        // coordinates to the object named "slot" over 0.3 seconds.
        if (specialCardsSelected.Count < 5)
        {
            cardTapedOn.transform.parent = GameObject.Find("Layout").transform;
            iTween.MoveTo(cardTapedOn, iTween.Hash("x", GameObject.Find("slot").transform.position.x, "y",
                GameObject.Find("slot").transform.position.y, "easeType", "easeInQuad", "time", 0.3f));

            yield return new WaitForSeconds(0.5f);

            // A card id already in the selection is not added twice.
            if (!specialCardsSelected.Contains(cardId.ToString()))
            {
                AudioController.Play("magic");
                specialCardsSelected.Add(cardId.ToString());

                CreateSelectedCardsString(specialCardsSelected);

                var slotselected = false;
                GameObject slot = null;
                // slotselected keeps later free slots from replacing the first one found.
                for (var i = 0; i < 5; i++)
                {
                    if (cardSlots[i].GetComponent<constructedSlotController>().slotFree && slotselected == false)
                    {
                        slotselected = true;
                        slot = cardSlots[i];
                    }
                }

                var slotData = slot.GetComponent<constructedSlotController>();
                slotData.slotFree = false;
                slotData.cardId = cardId;
                slotData.Setup();

                // Fading the card and removing its collider matches the greyed state
                // CreateCardSelection gives selected cards.
                card.GetComponent<cardData>().FadeOut(false);
                Destroy(card.GetComponent<BoxCollider>());

                StartCoroutine(Shake(8f, 0.2f));

                // The particle is placed at the card's position, then reparented to Layout, which
                // keeps its world position so it stays put when the card moves back.
                var part = Instantiate(Resources.Load("specialParticle")) as GameObject;
                part.transform.parent = cardTapedOn.transform;
                part.transform.localScale = new Vector3(1, 1, 1);
                part.transform.localPosition = new Vector3(0, 0, 0);
                part.transform.parent = GameObject.Find("Layout").transform;
                part.GetComponent<SortingLayerExposed>().order = GetNextHighestSortLayer() + 10;
                part.GetComponent<SortingLayerExposed>().UpdateOrder();

                yield return new WaitForSeconds(0.35f);

                // The card snaps back to its list position instantly while faded; the particle is
                // removed 1.5 seconds later.
                cardTapedOn.transform.parent = GameObject.Find("Content").transform;
                
                cardTapedOn.transform.localPosition = new Vector3(playCardOrgPosX, playCardOrgPosY,
                    cardTapedOn.transform.localPosition.z);
                
                canTap = true;

                ResetSortingLayers();

                yield return new WaitForSeconds(1.5f);
                Destroy(part);
            }
        }
        else
        {
            StartCoroutine(MoveCardToOrgPosition(cardTapedOn, playCardOrgPosX, playCardOrgPosY));
        }

        yield return null;
    }


    /// <summary>
    /// Removes the first matching id from the saved selection, then fades the list card back in and
    /// gives it a new collider so it can be dragged again; listItems[cardId] must exist, so the
    /// card must be unlocked.
    /// </summary>
    public void RemoveCard(int cardId)
    {
        AudioController.Play("button");

        var cardsSelected = new List<string>();
        if (ObscuredPrefs.GetString("specialCardsSelected") != string.Empty)
        {
            cardsSelected = ObscuredPrefs.GetString("specialCardsSelected").Split(',').ToList();
        }

        cardsSelected.Remove(cardId.ToString());

        CreateSelectedCardsString(cardsSelected);

        listItems[cardId].GetComponent<cardData>().FadeIn();
        listItems[cardId].AddComponent<BoxCollider>();
        
        StartCoroutine(CoParticle(listItems[cardId]));
        
        ResetSortingLayers();
        
        StartCoroutine(Shake(8f, 0.2f));
    }

    /// <summary>
    /// Spawns a particle at the card's world position above every card's sorting order and removes
    /// it after 2 seconds.
    /// </summary>
    private IEnumerator CoParticle(GameObject card)
    {
        var part = Instantiate(Resources.Load("specialParticle")) as GameObject;
        part.transform.parent = GameObject.Find("Layout").transform;
        part.transform.localScale = new Vector3(1, 1, 1);
        part.transform.position = card.transform.position;
        part.GetComponent<SortingLayerExposed>().order = GetNextHighestSortLayer() + 10;
        part.GetComponent<SortingLayerExposed>().UpdateOrder();
        yield return  new WaitForSeconds(2f);
        Destroy(part);
    }

    /// <summary>
    /// Shifts each occupied row one step down into a free row below it, tweening it to that row's Y
    /// with a bounce.
    /// </summary>
    private IEnumerator CoUpdateListItemDisplay()
    {
        for (var i = 4; i >= 0; i--)
        {
            if (i - 1 >= 0)
            {
                // Walking from the bottom lets a chain shift in one call: [A, B, empty, empty,
                // empty] becomes [empty, A, B, empty, empty], each entry moving one row.
                if (cardListCards[i] == empty && cardListCards[i - 1] != empty)
                {
                    iTween.MoveTo(cardListCards[i - 1], iTween.Hash("x", cardListCards[i].transform.localPosition.x, "y",
                        cardListYPos[i], "islocal", true, "easeType", "easeOutBounce",
                        "time", 0.2f));
                    cardListCards[i] = cardListCards[i - 1];
                    cardListCards[i - 1] = empty;
                }
            }
        }
        yield return null;
    }

    /// <summary>
    /// counter never changes, so every card sprite gets SortingOrder 10 and is then moved to layer
    /// 10 through cardData.
    /// </summary>
    private void ResetSortingLayers()
    {
        var cards = GameObject.FindGameObjectsWithTag("card");

        var counter = 10;
        foreach (var card in cards)
        {
            if (card.GetComponent<tk2dSprite>())
            {
                card.GetComponent<tk2dSprite>().SortingOrder = counter;
            }
        }

        foreach (var card in cards)
        {
            if (card.GetComponent<tk2dSprite>())
            {
                card.GetComponent<cardData>().MoveCardToLayer(10);
            }
        }
    }

    /// <summary>
    /// Joins ids with commas, e.g. ["1","4"] becomes "1,4"; an empty list saves "" so later reads
    /// get an empty list rather than one blank id.
    /// </summary>
    private void CreateSelectedCardsString(List<string> cardsSelected)
    {
        var selectedCardString = "";

        if (cardsSelected.Count == 1)
        {
            selectedCardString += cardsSelected[0];
        }
        else if (cardsSelected.Count > 1)
        {
            for (var i = 0; i < cardsSelected.Count; i++)
            {
                if (i < cardsSelected.Count - 1)
                {
                    selectedCardString += cardsSelected[i] + ",";
                }
                else
                {
                    selectedCardString += cardsSelected[i];
                }
            }
        }
        ObscuredPrefs.SetString("specialCardsSelected", selectedCardString);
        ObscuredPrefs.Save();

        // Reads the saved string back and applies the same five-card rule as Awake to the play
        // button text alpha.
        var cards = ObscuredPrefs.GetString("specialCardsSelected").Split(',').ToList();
        if (cards.Count == 5)
        {
            buttonText.color = new Color(buttonText.color.r, buttonText.color.g, buttonText.color.b, 1.0f);
        }
        else
        {
            buttonText.color = new Color(buttonText.color.r, buttonText.color.g, buttonText.color.b, 0.3f);
        }        
    }
    
     /// <summary>
     /// Jitters the Scaler object around its start position, then restores it; a call made while a
     /// shake is running returns at once.
     /// </summary>
     private IEnumerator Shake (float magnitude, float duration)
    {
        if (canShake)
        {
            canShake = false;
            
            var anker = GameObject.Find("Scaler");
      
         
            var elapsed = 0.0f;
         
            var originalCamPos = anker.transform.localPosition;
         
            while (elapsed < duration) {
             
                elapsed += Time.deltaTime;          
                 
                var percentComplete = elapsed / duration;         
                // damper stays 1 for the first 75% of the duration, then falls linearly to 0; at
                // 87.5% it is 1 − (3.5 − 3) = 0.5.
                var damper = 1.0f - Mathf.Clamp(4.0f * percentComplete - 3.0f, 0.0f, 1.0f);
         
                // map value to [-1, 1]
                var x = UnityEngine.Random.value * 2.0f - 1.0f;
                var y = UnityEngine.Random.value * 2.0f - 1.0f;
                x *= magnitude * damper;
                y *= magnitude * damper;
         
                anker.transform.localPosition = new Vector3(originalCamPos.x + x, originalCamPos.y + y, originalCamPos.z);
         
                yield return null;
            }
         
            // Restoring the saved position removes the last random offset.
            anker.transform.localPosition = originalCamPos;
            
            canShake = true;
        }
    } 
}
