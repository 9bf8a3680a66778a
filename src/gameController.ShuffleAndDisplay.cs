using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.UI;
using Holoville.HOTween;

using PathologicalGames;

public partial class gameController : MonoBehaviour {

	private void AddStatusIcon(string ability) {
		if(statusIcons.Count > 0) {
			GameObject statusIcon = Instantiate(Resources.Load("statusIcon")) as GameObject;
			statusIcon.transform.parent = playerCard.transform;
			statusIcon.transform.localScale = new Vector3();
			statusIcon.GetComponent<tk2dSprite>().SetSprite("status"+ability);
			statusIcon.transform.localPosition = new Vector3(statusIcons[statusIcons.Count-1].transform.localPosition.x+35.0F,statusIcons[statusIcons.Count-1].transform.localPosition.y,0.0F);
			statusIcon.name = ability;
			statusIcons.Add(statusIcon);
			iTween.ScaleTo(statusIcon,iTween.Hash("x",1,"y",1,"z",1,"islocal",true,"easeType",iTween.EaseType.easeOutBack,"time",0.8F));
		} else {
			GameObject statusIcon = Instantiate(Resources.Load("statusIcon")) as GameObject;
			statusIcon.transform.parent = playerCard.transform;
			statusIcon.transform.localScale = new Vector3();
			statusIcon.transform.localPosition = new Vector3(-105.0F,171.0F,0.0F);
			statusIcon.GetComponent<tk2dSprite>().SetSprite("status"+ability);
			statusIcon.name = ability;
			statusIcons.Add(statusIcon);

			if(GameObject.Find("statusIconParticles") == false) {
				GameObject statusIconParticles = Instantiate(Resources.Load("specialCardParticle")) as GameObject;
				statusIconParticles.transform.parent = playerCard.transform;
				statusIconParticles.transform.localScale = new Vector3(1.0F,1.0F,1.0F);
				statusIconParticles.transform.localPosition = new Vector3(0.0F,0.0F,0.0F);
				statusIconParticles.name = "statusIconParticles";
				statusIconParticles.GetComponent<SortingLayerExposed>().order = 9;
				statusIconParticles.GetComponent<SortingLayerExposed>().UpdateOrder();
			} else {
				var em = GameObject.Find("statusIconParticles").GetComponent<ParticleSystem>().emission;
				em.rate = new ParticleSystem.MinMaxCurve(6.0F);
			}
			iTween.ScaleTo(statusIcon,iTween.Hash("x",1,"y",1,"z",1,"islocal",true,"easeType",iTween.EaseType.easeOutBack,"time",0.8F));


		}
	}
	private void RemoveStatusIcon(string ability) {
		GameObject statusIconToRemove = null;
		foreach(GameObject status in statusIcons) {
			if(status.name == ability) {
				statusIconToRemove = status;
			}
		}
		statusIcons.Remove(statusIconToRemove);
		StartCoroutine(CoRemoveIcon(statusIconToRemove));
	}
	private IEnumerator CoRemoveIcon(GameObject icon) {
		tk2dSprite sprite = icon.GetComponent<tk2dSprite>();
		HOTween.To(sprite,0.15F,new TweenParms().Prop("color",new Color(sprite.color.r,sprite.color.g,sprite.color.b,0.0F)));
		yield return new WaitForSeconds(0.2f);
		Destroy(icon);
		if(statusIcons.Count > 0) {
			for(int i = 0; i < statusIcons.Count; i++) {
				if(i == 0) {
					iTween.MoveTo(statusIcons[i],iTween.Hash("x",-105,"y",171,"islocal",true,"easeType",iTween.EaseType.linear,"time",0.3F));
				} else {
					iTween.MoveTo(statusIcons[i],iTween.Hash("x",-105.0F+35.0F*i,"y",171,"islocal",true,"easeType",iTween.EaseType.linear,"time",0.3F));
				}
			}
		} else if(GameObject.Find("statusIconParticles") == true) {
			var em = GameObject.Find("statusIconParticles").GetComponent<ParticleSystem>().emission;
			em.rate = new ParticleSystem.MinMaxCurve(0.0F);
		}
	}
	private void UpdateDeckDisplay() {
		string message = "-<sprite=\"CardCrawlIcons\" index=0 tint=1>" + redrawCost;
		
		var sprite = knifeIcon.GetComponent<tk2dSprite>();
        var textObj = textDeck.GetComponent<TMP_Text>();
        
        if (canSkip) {
        	if (ObscuredPrefs.GetString("gameMode") == "tutorial") {
        		if (tutorialStep >= 24) {
					HOTween.To(sprite,0.3F,new TweenParms().Prop("color",new Color(sprite.color.r,sprite.color.g,sprite.color.b,1.0F)));
					HOTween.To(textObj,0.3F,new TweenParms().Prop("color",new Color(textObj.color.r,textObj.color.g,textObj.color.b,1.0F)));
        		}
        	} else {
				HOTween.To(sprite,0.3F,new TweenParms().Prop("color",new Color(sprite.color.r,sprite.color.g,sprite.color.b,1.0F)));
				HOTween.To(textObj,0.3F,new TweenParms().Prop("color",new Color(textObj.color.r,textObj.color.g,textObj.color.b,1.0F)));
			}
		} else {
			if (ObscuredPrefs.GetString("gameMode") == "tutorial") {
        		if (tutorialStep >= 24) {
					HOTween.To(sprite,0.3F,new TweenParms().Prop("color",new Color(sprite.color.r,sprite.color.g,sprite.color.b,0.3F)));
					HOTween.To(textObj,0.3F,new TweenParms().Prop("color",new Color(textObj.color.r,textObj.color.g,textObj.color.b,0.3F)));
        		}
        	} else {
				HOTween.To(sprite,0.3F,new TweenParms().Prop("color",new Color(sprite.color.r,sprite.color.g,sprite.color.b,0.3F)));
				HOTween.To(textObj,0.3F,new TweenParms().Prop("color",new Color(textObj.color.r,textObj.color.g,textObj.color.b,0.3F)));
			}
		}
		
		textDeck.GetComponent<TMP_Text>().text = message;


		textMainDisplay.GetComponent<TMP_Text>().text = deck.Count.ToString();  //update to match the amount on the deck
	}
	
	public void UpdateMainDisplay() {
		if(textPlayerHp && textPlayerGold) {
			textPlayerHp.GetComponent<TMP_Text>().text = health + "/" + maxHealth;
			textPlayerGold.GetComponent<TMP_Text>().text = gold.ToString();  
		}
		if(ObscuredPrefs.GetString("gameMode") != "custom" && ObscuredPrefs.GetString("gameMode") != "playtest" && !ObscuredPrefs.GetBool("avatarQuestTopDone3") && health >= 25) {
            ObscuredPrefs.SetBool("avatarQuestTopDone3", true);
            ObscuredPrefs.Save();
            DisplayQuestBox(false, true, 3);
        }
	}

	private void ShuffleDeck() {
		specialCardsSelected.Clear();
		specialCardsList.Clear();
		string st = "";
		List<string> unlockedCards = new List<string>();
		List<string> unlockedCardsLocal = new List<string>();
		if(ObscuredPrefs.GetString("gameMode") == "normal" || ObscuredPrefs.GetString("gameMode") == "delve") {
			//load special cards
			unlockedCards = ObscuredPrefs.GetString("specialCardUnlocked").Split(',').ToList<string>();
			for(int i = 0; i < unlockedCards.Count; i++) {
				if(unlockedCards[i] == "1"){unlockedCardsLocal.Add(specialCardTypes.cardTypes[i]);}
			}
			for(int i = 0; i < 5; i++) {
				int cardIndex = Random.Range(0,unlockedCardsLocal.Count);
				specialCardsSelected.Add(unlockedCardsLocal[cardIndex]);
				specialCardsList.Add(specialCardTypes.cardTypes.IndexOf(unlockedCardsLocal[cardIndex]));
				unlockedCardsLocal.Remove(unlockedCardsLocal[cardIndex]);
			} 
		} else if (ObscuredPrefs.GetString("gameMode") == "constructed") {
			
			st = ObscuredPrefs.GetString("specialCardsSelected");
			unlockedCards = st.Split(',').ToList<string>();
			for(int i = 0; i < 5; i++) {
				specialCardsSelected.Add(specialCardTypes.cardTypes[int.Parse(unlockedCards[i])]);
				specialCardsList.Add(specialCardTypes.cardTypes.IndexOf(specialCardTypes.cardTypes[int.Parse(unlockedCards[i])]));
			}
		}
		specialCardsList.Sort();
		

		deck.Clear();



		deck = new List<string>() {
	        "C/2",
	        "C/3",
	        "C/4",
	        "C/5",
	        "C/6",
	        "C/7",
			
	        "S/2",
	        "S/3",
	        "S/4",
	        "S/5",
	        "S/6",
	        "S/7",
			
	        "D/2",
	        "D/3",
	        "D/4",
	        "D/5",
	        "D/6",
	        "D/7",
	        "D/8",
	        "D/9",
	        "D/10",
			
	        "H/2",
	        "H/3",
	        "H/4",
	        "H/5",
	        "H/6",
	        "H/7",
	        "H/8",
	        "H/9",
	        "H/10",
        };

		List<string> monsters = new List<string>() {
			"M/2",
			"M/3", 
			"M/4",
			"M/5",
			"M/6",
			"M/7",
			"M/8",
			"M/9",
			"M/10",
			"M/10",
			"M/10",
			"M/2",
			"M/3", 
			"M/4",
			"M/5",
			"M/6",
			"M/7",
			"M/8",
			"M/9"
		};
		List<string> randomMonsters = new List<string>();

		for(int i = 0; i < 5; i++) {
			int index = Random.Range(0,monsters.Count);
			randomMonsters.Add(monsters[index]);
			monsters.RemoveAt(index);
		}

		monsters = ShuffleList(monsters);
		randomMonsters = ShuffleList(randomMonsters);
		specialCardsSelected = ShuffleList(specialCardsSelected);
		deck = ShuffleList(deck);
		// merge
		deck = deck.Mix(monsters).ToList<string>();
		foreach(string monster in randomMonsters) {
			deck.Insert(Random.Range(0,deck.Count-5),monster);
		}
		deck = deck.Mix(specialCardsSelected).ToList<string>();
	}
	static IEnumerable<T> MergeShuffle<T>(IEnumerable<T> lista, IEnumerable<T> listb)
    {
        var first = lista.GetEnumerator();
        var second = listb.GetEnumerator();

        var rand = new System.Random();
        bool exhaustedA = false, exhaustedB = false;

        while (!exhaustedA || !exhaustedB)
        {
            bool found = false;
            if (!exhaustedB)
            {
                if (exhaustedA || rand.Next(0, 2) == 0)
                {
                    found = second.MoveNext();
                    exhaustedB = !found;

                    if (found)
                        yield return second.Current;
                }
            }

            if (!found && !exhaustedA)
            {
                found = first.MoveNext();
                exhaustedA = !found;

                if (found)
                    yield return first.Current;
            }
        }
    }
	List<string> ShuffleList(List<string> listToShuffle) {
		System.Random rand = new System.Random();
		int randomIndex = 0;
		for(int i = 0; i < listToShuffle.Count; i++) {
			randomIndex = i + (rand.Next() % (listToShuffle.Count - i));
   		     
			string temp = listToShuffle[i];
			listToShuffle[i] = listToShuffle[randomIndex];
			listToShuffle[randomIndex] = temp;
		}
		return listToShuffle;
	}

	void CreateFloaterAtCard(GameObject card, string text) {
		
        var floater = PoolManager.Pools["Pool"].Spawn("floater").gameObject;
		floater.transform.SetParent(scalerObj.transform);
		floater.transform.localScale = new Vector3(1f,1f,1f);
		if (card == playerCard) {
			floater.transform.position = new Vector3 (card.transform.position.x, card.transform.position.y-60f,-1f);
		} else {
			floater.transform.position = new Vector3 (card.transform.position.x, card.transform.position.y,-1f);
		}
        floater.transform.localPosition = new Vector3 (floater.transform.localPosition.x, floater.transform.localPosition.y,0f);
        floater.GetComponent<removeFloater>().floaterText = text;

        //create layer
        GameObject[] floaterList = GameObject.FindGameObjectsWithTag("floater");
        int maxLayer = 0;
        bool foundLayer = false;
        foreach(GameObject floaters in floaterList) {
        	//find highest layer
        	if(floaters.GetComponent<MeshRenderer>().sortingOrder > maxLayer) {
        		maxLayer = floaters.GetComponent<MeshRenderer>().sortingOrder;
        	}
        }
        
        if(foundLayer == true) {
        	floater.GetComponent<removeFloater>().layer = maxLayer + 12;
        } else {
        	floater.GetComponent<removeFloater>().layer = GetNextHighestSortLayer()+12;
		}

		floater.GetComponent<removeFloater>().pool = pool;
        floater.GetComponent<removeFloater>().CreateFloater();
	}
	void CreateFloaterAtCard(GameObject card, string text, bool isDiscard) {
		
		var  floater = PoolManager.Pools["Pool"].Spawn("floater").gameObject;
        floater.transform.SetParent(scalerObj.transform);
		floater.transform.localScale = new Vector3(1f,1f,1f);
		if (card == playerCard) {
			floater.transform.position = new Vector3 (card.transform.position.x, card.transform.position.y-60f,-1f);
		} else {
			floater.transform.position = new Vector3 (card.transform.position.x, card.transform.position.y+120f,-1f);
		}
        floater.transform.localPosition = new Vector3 (floater.transform.localPosition.x, floater.transform.localPosition.y,0f);
        floater.GetComponent<removeFloater>().floaterText = text;

        //create layer
        GameObject[] floaterList = GameObject.FindGameObjectsWithTag("floater");
        int maxLayer = 0;
        bool foundLayer = false;
        foreach(GameObject floaters in floaterList) {
        	//find highest layer
        	if(floaters.GetComponent<MeshRenderer>().sortingOrder > maxLayer) {
        		maxLayer = floaters.GetComponent<MeshRenderer>().sortingOrder;
        	}
        }
        
        if(foundLayer == true) {
        	floater.GetComponent<removeFloater>().layer = maxLayer + 1;
        } else {
        	floater.GetComponent<removeFloater>().layer = GetNextHighestSortLayer()+12;
		}

		floater.GetComponent<removeFloater>().pool = pool;
        floater.GetComponent<removeFloater>().CreateFloater();
	}
	void CreateFloaterAtCard(GameObject card, string text, int offset) {
		
        var floater = PoolManager.Pools["Pool"].Spawn("floater").gameObject;
		floater.transform.SetParent(scalerObj.transform);
		floater.transform.localScale = new Vector3(1f,1f,1f);
		floater.transform.position = new Vector3 (card.transform.position.x, card.transform.position.y+offset,-1f);
        floater.transform.localPosition = new Vector3 (floater.transform.localPosition.x, floater.transform.localPosition.y,0f);
        floater.GetComponent<removeFloater>().floaterText = text;

        //create layer
        GameObject[] floaterList = GameObject.FindGameObjectsWithTag("floater");
        int maxLayer = 0;
        bool foundLayer = false;
        foreach(GameObject floaters in floaterList) {
        	//find highest layer
        	if(floaters.GetComponent<MeshRenderer>().sortingOrder > maxLayer) {
        		maxLayer = floaters.GetComponent<MeshRenderer>().sortingOrder;
        	}
        }
        
        if(foundLayer == true) {
        	floater.GetComponent<removeFloater>().layer = maxLayer + 1;
        } else {
        	floater.GetComponent<removeFloater>().layer = GetNextHighestSortLayer()+12;
		}

		floater.GetComponent<removeFloater>().pool = pool;
        floater.GetComponent<removeFloater>().CreateFloater();
	}

	void DeselectMagicCard() {
		print("deselect magic");
		iTween.MoveTo(activeMagicHand,iTween.Hash("x",activeMagicHand.transform.localPosition.x,"y",activeMagicHand.transform.localPosition.y-20.0F,"islocal",true,"time",0.3F));
		activeMagicHand = null;
	}
	void PlayCardsRemove(GameObject card) {
		for(int i = 0; i < playCards.Length; i++) {
			if(playCards[i] == card) {
				playCards[i] = empty;
			}
		}

	}
	public int GetNextHighestSortLayer(){
		GameObject[] cards = GameObject.FindGameObjectsWithTag("card");
		int max = 20;
		foreach(GameObject card in cards) {
			if(card.GetComponent<tk2dSprite>()) {
				if(card.GetComponent<tk2dSprite>().SortingOrder + 10 > max){
					max = card.GetComponent<tk2dSprite>().SortingOrder + 10;
				}
			}
		}
		return max;
	}
	private void ResetSortingLayers() {
		GameObject[] cards = GameObject.FindGameObjectsWithTag("card");
		int layerAmount = 10;
		foreach(GameObject card in cards) {
			if(card.GetComponent<tk2dSprite>()) {
				card.GetComponent<tk2dSprite>().SortingOrder = layerAmount;
				layerAmount+=1;
			}
		}
		foreach(GameObject card in cards) {
			if(card.GetComponent<tk2dSprite>()) {
				card.GetComponent<cardData>().MoveCardToLayer(GetNextHighestSortLayer());
			}
		}
	}
	public void ShakeScreen(float mag, float dur) {
		StartCoroutine(Shake(mag,dur));
	}

	IEnumerator Shake (float magnitude, float duration) {
		if(canShake == true) {
			canShake = false;
			GameObject anker = scalerObj;
			float elapsed = 0.0f;

			Vector3 originalCamPos = anker.transform.localPosition;

			while (elapsed < duration) {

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

			anker.transform.localPosition = originalCamPos;
			canShake = true;
		}
	}
	private void CreateHighlightAt(GameObject slot,int layer) {
		string highlightName = "cardHighlight";
		if (slot == discard) {
			highlightName = "shopHighlight";
		}
		
		if(slot == GameObject.Find("deckBg")) {
			highlightName = "banderoleHighlight";
		}

		if(slot == playerLeftHandButton || slot == playerRightHandButton || slot == playerEquipHandButton || slot == slot0 || slot == slot1 || slot == slot2 || slot == slot3) {
			highlightName = "slotHighlight";
		}


		if (slot == scalerObj) {
			highlightName = "deckLeft";
		}

		
        if(slot == scalerObj) {
        	if(highlightName == "cardHighlight") {
        		cardHighlight = PoolManager.Pools["Pool"].Spawn("cardHighlight").gameObject;
        	} else if (highlightName == "slotHighlight") {
        		cardHighlight = PoolManager.Pools["Pool"].Spawn("slotHighlight").gameObject;
        	} else if (highlightName == "shopHighlight") {
        		cardHighlight = PoolManager.Pools["Pool"].Spawn("shopHighlight").gameObject;
		}else if (highlightName == "banderoleHighlight") {
			cardHighlight = PoolManager.Pools["Pool"].Spawn("banderoleHighlight").gameObject;
			} else if(highlightName == "deckLeft") {
        		cardHighlight = PoolManager.Pools["Pool"].Spawn("deckLeft").gameObject;
        	}
        	cardHighlight.transform.parent = slot.transform;
			cardHighlight.transform.localScale = new Vector3(1.0F,1.0F,1.0F);
			cardHighlight.transform.localRotation = Quaternion.Euler(new Vector3(0.0f,0.0f,0.0f));

			cardHighlight.transform.localPosition = new Vector3(0.0F,0.0F,1.0F);
			if(UIUtility.GetScreenRatio() >= 2.0f && highlightName == "deckLeft") {
				cardHighlight.transform.localPosition = new Vector3(0.0F,-UIUtility.GetScreenOffset()/2.0F,1.0F);
			}
			foreach(Transform child in cardHighlight.transform) {
				tk2dSprite sprite = child.GetComponent<tk2dSprite>();
				sprite.SortingOrder = layer;
				sprite.color = new Color(sprite.color.r,sprite.color.g,sprite.color.b,0.0F);
				HOTween.To(sprite,0.1F,new TweenParms().Prop("color",new Color(sprite.color.r,sprite.color.g,sprite.color.b,1.0F)));
				foreach(Transform child2 in child.transform) {
					SortingLayerExposed sorter = child2.gameObject.GetComponent<SortingLayerExposed>();
					sorter.order = layer;
					sorter.UpdateOrder();
					RemoveParticleHighlight remover = child2.gameObject.GetComponent<RemoveParticleHighlight>();
					remover.StartParticle();
				}
				
			}
        } else {
        	if(highlightName == "cardHighlight") {
        		cardHighlight = PoolManager.Pools["Pool"].Spawn("cardHighlight").gameObject;
        	} else if (highlightName == "slotHighlight") {
        		cardHighlight = PoolManager.Pools["Pool"].Spawn("slotHighlight").gameObject;
        	} else if (highlightName == "shopHighlight") {
        		cardHighlight = PoolManager.Pools["Pool"].Spawn("shopHighlight").gameObject;
			}else if (highlightName == "banderoleHighlight") {
				cardHighlight = PoolManager.Pools["Pool"].Spawn("banderoleHighlight").gameObject;
			} else if(highlightName == "deckLeft") {
        		cardHighlight = PoolManager.Pools["Pool"].Spawn("deckLeft").gameObject;
        	}
        	cardHighlight.transform.parent = slot.transform;
			cardHighlight.transform.localScale = new Vector3(1.0F,1.0F,1.0F);
			cardHighlight.transform.localRotation = Quaternion.Euler(new Vector3(0.0f,0.0f,0.0f));
			cardHighlight.transform.localPosition = new Vector3(0.0F,0.0F,1.0F);
			if(UIUtility.GetScreenRatio() >= 2.0f && highlightName == "deckLeft") {
				cardHighlight.transform.localPosition = new Vector3(0.0F,-UIUtility.GetScreenOffset()/2.0F,1.0F);
			}
			if(slot == discard) {
				cardHighlight.transform.localPosition = new Vector3(1.0F,-6.0F,1.0F);
			}
			tk2dSprite sprite = cardHighlight.GetComponent<tk2dSprite>();
			sprite.SortingOrder = layer;
			sprite.color = new Color(sprite.color.r,sprite.color.g,sprite.color.b,0.0F);
			HOTween.To(sprite,0.1F,new TweenParms().Prop("color",new Color(sprite.color.r,sprite.color.g,sprite.color.b,1.0F)));
			foreach(Transform child2 in cardHighlight.transform) {
				SortingLayerExposed sorter = child2.gameObject.GetComponent<SortingLayerExposed>();
				sorter.order = layer;
				sorter.UpdateOrder();
				RemoveParticleHighlight remover = child2.gameObject.GetComponent<RemoveParticleHighlight>();
				remover.StartParticle();
			}
        }
	}
	private void DisplayCardHighlightAt(GameObject slot) {
        cardHighlight = PoolManager.Pools["Pool"].Spawn("cardHighlight").gameObject;
        cardHighlight.transform.parent = cardTapedOn.transform;
		
        
        cardHighlight.transform.localScale = new Vector3(1.0F,1.0F,1.0F);
        cardHighlight.transform.localPosition = new Vector3(1.0F,1.0F,1.0F);
		cardHighlight.transform.localRotation = Quaternion.Euler(new Vector3(0.0f,0.0f,0.0f));
        currentHighlightSlot = slot;
        tk2dSprite sprite = cardHighlight.GetComponent<tk2dSprite>();
        sprite.SortingOrder = GetNextHighestSortLayer();
        sprite.color = new Color(sprite.color.r,sprite.color.g,sprite.color.b,0.0F);
		HOTween.To(sprite,0.1F,new TweenParms().Prop("color",new Color(sprite.color.r,sprite.color.g,sprite.color.b,1.0F)));
		foreach(Transform child in cardHighlight.transform) {
			SortingLayerExposed sorter = child.gameObject.GetComponent<SortingLayerExposed>();
				sorter.order = GetNextHighestSortLayer();
				sorter.UpdateOrder();
				RemoveParticleHighlight remover = child.gameObject.GetComponent<RemoveParticleHighlight>();
				remover.StartParticle();
		}
	}
	private void DisableHighlight() {
		if(cardHighlight) {
			StartCoroutine(CoRemoveHighlight(cardHighlight,currentHighlightSlot));
			cardHighlight = null;
			currentHighlightSlot = null;
		}
	}
	private void RemoveAllCardHighlights(bool all) {
		GameObject[] cardHighlightList = GameObject.FindGameObjectsWithTag("highlight");
		foreach(GameObject highlight in cardHighlightList) {
			StartCoroutine(CoRemoveCardHighlights(highlight));
		}
	}
	private void RemoveAllCardHighlights() {
		if(currentHighlightSlot) {
			currentHighlightSlot = null;
			GameObject[] cardHighlightList = GameObject.FindGameObjectsWithTag("highlight");
			foreach(GameObject highlight in cardHighlightList) {
				StartCoroutine(CoRemoveCardHighlights(highlight));
			}
		}
	}
	private IEnumerator CoRemoveCardHighlights(GameObject Highlight) {
		foreach(Transform child in Highlight.transform) {
			if(child.gameObject.GetComponent<RemoveParticleHighlight>()) {
				child.gameObject.GetComponent<RemoveParticleHighlight>().Remove();
			}
		}
		PoolManager.Pools["Pool"].Despawn(Highlight.transform,PoolManager.Pools["Pool"].transform);
		yield return new WaitForSeconds(0.01f);
	}
}
