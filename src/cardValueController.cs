/*
 * A builder-screen counter for one card value, kept between 1 and 10. Awake wires the plusButton
 * and minusButton children to Raise and Lower, and each change redraws valueText. Only the
 * builder's player card also calls builderController.UpdatePlayer.
 */
using UnityEngine;
using TMPro;

public class cardValueController : MonoBehaviour
{
	public int cardValue = 1;
	int minValue = 1;
	int maxValue = 10;

	builderController builder;

	void Awake()
	{
		builder = GameObject.Find("BuilderController").GetComponent<builderController>();

		transform.Find("plusButton").GetComponent<tk2dUIItem>().sendMessageTarget = gameObject;
		transform.Find("plusButton").GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "Raise";
		transform.Find("minusButton").GetComponent<tk2dUIItem>().sendMessageTarget = gameObject;
		transform.Find("minusButton").GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "Lower";

		DisplayValue();
	}

	void Raise()
	{
		if (cardValue < maxValue)
		{
			cardValue++;
			UpdateValue();
		}
	}

	void Lower()
	{
		if (cardValue > minValue)
		{
			cardValue--;
			UpdateValue();
		}
	}

	void UpdateValue()
	{
		DisplayValue();
		if (gameObject == builder.playerCard)
		{
			builder.UpdatePlayer();
		}
	}

	// value set from outside
	public void UpdateValueLoad()
	{
		DisplayValue();
		// A value loaded from outside always notifies the builder, whichever card this is.
		builder.UpdatePlayerLoad();
	}

	void DisplayValue()
	{
		transform.Find("valueText").GetComponent<TMP_Text>().text = cardValue.ToString();
	}
}
