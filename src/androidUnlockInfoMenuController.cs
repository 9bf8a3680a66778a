/*
 * Shows an animated unlock-offer panel whose unlock button calls the persistent
 * androidStoreManager. Setup starts CoDisplay, which fills localized texts and wires both
 * tk2dUIItem buttons by message name to Unlock and Close on this object. It then drops the panel
 * in with a bounce and spawns two smoke puffs. Close runs CoClose, which slides the panel away,
 * re-enables tagged buttons and destroys it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using I2.Loc;
using CodeStage.AntiCheat.ObscuredTypes;

public class androidUnlockInfoMenuController : MonoBehaviour
{
	public GameObject closeButton;
	public GameObject unlockButton;
	public GameObject headerText;
	public GameObject descText;

	void Awake()
	{
		// androidUnlockMenuController uses the same name, so a lookup of androidUnlockMenu can
		// return either panel.
		name = "androidUnlockMenu";
	}

	public void Setup()
	{
		StartCoroutine(CoDisplay());
	}

	private IEnumerator CoDisplay()
	{
		headerText.GetComponent<TMP_Text>().text = ScriptLocalization.Get("androidUnlockInfo.header");
		descText.GetComponent<TMP_Text>().text = ScriptLocalization.Get("androidUnlockInfo.desc");

		unlockButton.GetComponent<tk2dUIItem>().sendMessageTarget = gameObject;
        unlockButton.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "Unlock";
		// The text is empty when no AndroidStoreManager object exists or its price lookup has not
		// succeeded, and an empty text selects the no-price label.
		string buttonText = GameObject.Find("AndroidStoreManager") ? GameObject.Find("AndroidStoreManager").GetComponent<androidStoreManager>().localizedPrice : "";
		if (!string.IsNullOrEmpty(buttonText))
		{
			unlockButton.transform.Find("text").GetComponent<TMP_Text>().text = buttonText;
		}
		else
		{
			unlockButton.transform.Find("text").GetComponent<TMP_Text>().text = ScriptLocalization.Get("androidUnlock.noprice");
		}

		closeButton.GetComponent<tk2dUIItem>().sendMessageTarget = gameObject;
        closeButton.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "Close";

		AudioController.Play("menuAppear");
		// A 1080x1920 screen gives 1.78, which keeps 2272 and a target y of -1136. A 768x1024
		// screen gives 1.33, so the target y becomes -960.
		float ratio = (float)Screen.height / (float)Screen.width;

		float maxHeight = 2272f;
		if (ratio <= 1.5f)
			maxHeight = 1920f;

		float yPos = -(maxHeight / 2f);
		iTween.MoveTo(gameObject, iTween.Hash("x", 0, "y", yPos, "isLocal", true, "easeType", iTween.EaseType.easeOutBounce, "time", 1.0f));

        yield return new WaitForSeconds(0.4f);

		for (int i = 0; i < 2; i++)
		{
			GameObject smokePuff = Instantiate(Resources.Load("smokePuffFx")) as GameObject;
			smokePuff.transform.parent = GameObject.Find("UI").transform;

			float x = -300;
			if (i == 1)
				x = 300;

			// Random.Range with ints excludes its maximum, so the puffs land at x -500..-101 and
			// 100..499, at the panel's target height.
			smokePuff.transform.localPosition = new Vector3(x + Random.Range(-200, 200), yPos, 1);
			smokePuff.transform.localScale = new Vector3(1, 1, 1);
			// Sorting order 95 is applied through UpdateOrder so the puffs draw in a fixed layer
			// position.
			smokePuff.GetComponent<SortingLayerExposed>().order = 95;
			smokePuff.GetComponent<SortingLayerExposed>().UpdateOrder();
			yield return new WaitForSeconds(0.4f);
		}

		yield return null;
	}

	void Unlock()
	{
		// On Amazon the button does nothing. Otherwise an object named AndroidStoreManager must
		// exist.
		if (ObscuredPrefs.GetBool("isAmazon"))
        {
            
        }
        else
        {
            GameObject.Find("AndroidStoreManager").GetComponent<androidStoreManager>().Buy();
        }
	}

	public void Close()
	{
		StartCoroutine(CoClose());
	}

	private IEnumerator CoClose()
	{
		iTween.MoveTo(gameObject, iTween.Hash("y", 1900, "x", 0, "isLocal", true, "easeType", iTween.EaseType.easeInBack, "time", 0.7f));
		// Waits slightly longer than the 0.7 second tween, so the panel is off screen before
		// cleanup.
		yield return new WaitForSeconds(0.75f);

		GameObject[] buttons = GameObject.FindGameObjectsWithTag("button");
		foreach (GameObject button in buttons)
		{
			button.GetComponent<BoxCollider>().enabled = true;
		}

		if (LoadManager.GetCurrentScene() == "ShopScene")
		{
			// In the shop scene the shop controller is told KeyAndPack(true) after the panel
			// leaves.
			GameObject.Find("ShopController").GetComponent<shopController>().KeyAndPack(true);
		}

		Destroy(gameObject);
	}
}
