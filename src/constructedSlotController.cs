/*
 * One slot of the constructed deck. Set shows the icon for specialCardTypes.cardTypes[cardId],
 * Setup also punches it, and a click sends Remove through the tk2dUIItem wired in Awake.
 */
using UnityEngine;

public class constructedSlotController : MonoBehaviour
{
	public bool slotFree = true;
	public int cardId;

	void Awake()
	{
		gameObject.GetComponent<tk2dUIItem>().sendMessageTarget = gameObject;
		gameObject.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "Remove";
	}

	// a card selected before
	public void Set()
	{
		GameObject icon = transform.Find("icon").gameObject;
		icon.GetComponent<tk2dSprite>().SetSprite(specialCardTypes.cardTypes[cardId]);
		icon.SetActive(true);
	}

	// a card just dropped on the slots
	public void Setup()
	{
		Set();
		iTween.PunchScale(transform.Find("icon").gameObject, iTween.Hash("x", 0.4f, "y", 0.4f, "time", 0.5f));
	}

	void Remove()
	{
		// Clicks on a free slot do nothing, so each filled slot reports RemoveCard once.
		if (!slotFree)
		{
			slotFree = true;
			transform.Find("icon").gameObject.SetActive(false);
			GameObject.Find("ConstructedController").GetComponent<constructedController>().RemoveCard(cardId);
		}
	}
}
