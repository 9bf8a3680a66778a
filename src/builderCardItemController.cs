/*
 * Fills one card row in the builder from its type and value, and routes its remove button back to
 * builderController.
 */
using UnityEngine;
using TMPro;

public class builderCardItemController : MonoBehaviour
{
	public GameObject valueText;
	public GameObject icon;
	public GameObject removeButton;
	public int value;
	public string type;

	public void Setup()
	{
		string iconSpr = string.Empty;
		// An unknown type keeps this black color and an empty sprite name.
		Color32 color = new Color32(0, 0, 0, 255);
		Color32 cardColor = new Color32(255, 255, 255, 255);
		// Potion and coin rows use this red tint; monster, sword and shield rows use white.
		Color32 consColor = new Color32(184, 71, 67, 255);

		switch (type)
		{
			case "monster":
				iconSpr = "M";
				color = cardColor;
				break;
			case "sword":
				iconSpr = "S";
				color = cardColor;
				break;
			case "shield":
				iconSpr = "C";
				color = cardColor;
				break;
			case "potion":
				iconSpr = "H";
				color = consColor;
				break;
			case "coin":
				iconSpr = "D";
				color = consColor;
				break;
		}

		valueText.GetComponent<TMP_Text>().text = value.ToString();
		valueText.GetComponent<TMP_Text>().color = color;
		// The type picks a one-letter sprite name, and the icon uses the same tint as the value
		// text.
		icon.GetComponent<tk2dSprite>().SetSprite(iconSpr);
		icon.GetComponent<tk2dSprite>().color = color;

		// A click sends the message Remove, by name, to this object.
		removeButton.GetComponent<tk2dUIItem>().sendMessageTarget = gameObject;
        removeButton.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "Remove";
	}

	void Remove()
	{
		// Passes this row's object and its type to builderController.RemoveCard.
		GameObject.Find("BuilderController").GetComponent<builderController>().RemoveCard(gameObject, type);
	}
}
