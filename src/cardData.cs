/*
 * Drives one card's face on the table: its type and value, sprites, shown number, color, touch and
 * fade. Awake needs children named iconTop, numberTop and shadow, and hides the shadow; SetupCard
 * then decodes cardType and draws the front. The other methods change the look or the
 * BoxCollider's enabled flag, which is the touch state that Display's hit test checks.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Holoville.HOTween;

public class cardData : MonoBehaviour {

	public string cardType;
	public int amount;
	public int maxAmount;

	public bool specialCard;
	public bool specialParticle;
	public bool isBashed;
	public bool isTrapped;

	public GameObject iconTop;

	GameObject numberTop;
	GameObject shadow;
	GameObject particle;

	// values of the specials
	static Dictionary<string, int> specialValues = new Dictionary<string, int>{
		{"buff", 3}, {"swipe", 3}, {"shield", 5}, {"faith", 2}, {"heist", 2}, {"headhunt", 5}
	};

	void Awake(){
		iconTop = transform.Find("iconTop").gameObject;
		numberTop = transform.Find("numberTop").gameObject;
		shadow = transform.Find("shadow").gameObject;
		shadow.SetActive(false);
	}

	// code in cardType
	public void SetupCard(string s){
		// cardType must hold "type" or "type/amount" before the call and is rewritten to the bare
		// type; "monster/7" gives type monster, with amount and maxAmount 7.
		string[] code = cardType.Split('/');
		specialParticle = code.Length == 1 || code[0].Length > 1;
		cardType = code[0];
		specialCard = specialCardTypes.cardTypes.Contains(cardType);

		if (code.Length > 1){
			amount = int.Parse(code[1]);
		} else if (specialCard){
			// A special without an amount takes its value from specialValues, e.g. buff 3, or 0 if
			// it has no entry; any other card without one keeps its current amount.
			amount = specialValues.ContainsKey(cardType) ? specialValues[cardType] : 0;
		}
		maxAmount = amount;

		isBashed = false;
		isTrapped = false;
		SetColor(new Color(1f, 1f, 1f, 1f));
		SetTouchable(true);
		ShowFront();

		// The particle is made once and stays a child; later setups only switch its emission rate
		// between 6 and 0.
		if (specialParticle && !particle){
			particle = Instantiate(Resources.Load("specialCardParticle")) as GameObject;
			particle.transform.parent = transform;
			particle.transform.localScale = new Vector3(1, 1, 1);
			particle.transform.localPosition = new Vector3(0, 0, 0);
		}
		if (particle){
			var emission = particle.GetComponent<ParticleSystem>().emission;
			emission.rate = new ParticleSystem.MinMaxCurve(specialParticle ? 6f : 0f);
		}
	}

	/// <summary>
	/// The shadow sorts one below the card, and the icon and number sort two above it.
	/// </summary>
	public void MoveCardToLayer(int layer){
		gameObject.GetComponent<tk2dSprite>().SortingOrder = layer;
		shadow.GetComponent<tk2dSprite>().SortingOrder = layer - 1;
		iconTop.GetComponent<tk2dSprite>().SortingOrder = layer + 2;
		numberTop.GetComponent<MeshRenderer>().sortingOrder = layer + 2;
	}

	public void DisplayValues(){
		string value = amount.ToString();
		// Headhunt shows amount times the gameController's headhuntAmount, e.g. 5 × 3 = "15", or
		// the amount alone when there is no GameController; a special at 0 shows no number.
		if (cardType == "headhunt"){
			// gold for big kills
			GameObject gc = GameObject.Find("GameController");
			value = (amount * (gc ? gc.GetComponent<gameController>().headhuntAmount : 1)).ToString();
		} else if (specialCard && amount == 0){
			value = string.Empty;
		}
		numberTop.GetComponent<TMP_Text>().text = value;
	}

	public void UpdateHeadHuntAmount(){
		DisplayValues();
	}

	public void DisplayBack(){
		gameObject.GetComponent<tk2dSprite>().SetSprite("cardBack");
		iconTop.SetActive(false);
		numberTop.SetActive(false);
	}

	// face up
	public void FlipVisible(GameObject slot){
		transform.localPosition = new Vector3(slot.transform.localPosition.x, slot.transform.localPosition.y, transform.localPosition.z);
		ShowFront();
	}

	// face down
	public void HideCard(){
		DisplayBack();
	}

	// value on the outer side
	public void DisplayEquip(string side){
		// Only "left" puts the number at x −93; any other side puts it at 93, keeping its y.
		float x = side == "left" ? -93 : 93;
		numberTop.transform.localPosition = new Vector3(x, numberTop.transform.localPosition.y, 0);
	}

	public void Hit(){
		iTween.PunchScale(gameObject, iTween.Hash("x", -0.4f, "y", -0.4f, "z", -0.4f, "time", 1.0f));
	}

	// true: gone; false: see-through
	public void FadeOut(bool complete){
		// Touch goes off at once while the alpha tween runs; a full fade ends at 0, a partial one
		// at 0.3.
		SetTouchable(false);
		FadeTo(complete ? 0f : 0.3f);
	}

	public void FadeIn(){
		SetTouchable(true);
		FadeTo(1f);
	}

	public void MakeCardTransparent(){
		SetColor(new Color(1f, 1f, 1f, 0.3f));
	}

	// spent card
	public void DeactivateCard(){
		SetColor(new Color(0.5f, 0.5f, 0.5f, 1f));
		SetTouchable(false);
	}

	public void ActivateCard(){
		SetColor(new Color(1f, 1f, 1f, 1f));
		SetTouchable(true);
	}

	public void EnableShadow(){
		shadow.SetActive(true);
	}

	public void DisableShadow(){
		shadow.SetActive(false);
	}

	// out of play
	public void Trap(){
		isTrapped = true;
		SetTouchable(false);
		SetColor(new Color(0.5f, 0.5f, 0.5f, 1f));
		// The trap icon stays until ShowFront sets the icon back to the card type.
		iconTop.GetComponent<tk2dSprite>().SetSprite("statustrap");
	}

	void ShowFront(){
		gameObject.GetComponent<tk2dSprite>().SetSprite(cardType);
		iconTop.GetComponent<tk2dSprite>().SetSprite(cardType);
		iconTop.SetActive(true);
		numberTop.SetActive(true);
		DisplayValues();
	}

	void SetTouchable(bool touchable){
		// A card without a BoxCollider is left as it is.
		if (gameObject.GetComponent<BoxCollider>()){
			gameObject.GetComponent<BoxCollider>().enabled = touchable;
		}
	}

	void SetColor(Color color){
		gameObject.GetComponent<tk2dSprite>().color = color;
		iconTop.GetComponent<tk2dSprite>().color = color;
		numberTop.GetComponent<TMP_Text>().color = color;
	}

	void FadeTo(float alpha){
		// Tweens only the alpha, over 0.3 s, keeping each part's own rgb, on the card sprite, the
		// icon and the number.
		tk2dSprite[] sprites = new tk2dSprite[]{
			gameObject.GetComponent<tk2dSprite>(),
			iconTop.GetComponent<tk2dSprite>()
		};
		foreach (tk2dSprite spr in sprites){
			HOTween.To(spr, 0.3f, new TweenParms().Prop("color", new Color(spr.color.r, spr.color.g, spr.color.b, alpha)));
		}
		TMP_Text text = numberTop.GetComponent<TMP_Text>();
		HOTween.To(text, 0.3f, new TweenParms().Prop("color", new Color(text.color.r, text.color.g, text.color.b, alpha)));
	}
}
