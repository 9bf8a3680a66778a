/*
 * Statistics menu. Start writes one line per mode into the child named after that mode, wires the
 * close button and bounces the menu to local y 0. CoClose slides it up to 1845 and re-enables the
 * BoxCollider of each active object tagged "button". After 0.4 s it re-enables btnSettings'
 * collider and destroys the menu.
 */
using System.Collections;
using UnityEngine;
using TMPro;
using I2.Loc;
using CodeStage.AntiCheat.ObscuredTypes;

public class statisticMenuController : MonoBehaviour
{
	public GameObject topText;
	public GameObject btnClose;

	static string[] modes = new string[] { "total", "normal", "delve", "constructed", "daily" };

	void Start()
	{
		topText.GetComponent<TMP_Text>().text = ScriptLocalization.Get("statistic.toptext");

		foreach (string mode in modes)
		{
			// For "delve" this reads delveGamesPlayed, delveGamesWon and delveGamesLost, giving
			// e.g. "Delve: 3 played, 2 won, 1 lost" with localized words.
			transform.Find(mode).GetComponent<TMP_Text>().text = ScriptLocalization.Get("statistic." + mode) + ": "
				+ ObscuredPrefs.GetInt(mode + "GamesPlayed") + " " + ScriptLocalization.Get("statistic.played") + ", "
				+ ObscuredPrefs.GetInt(mode + "GamesWon") + " " + ScriptLocalization.Get("statistic.won") + ", "
				+ ObscuredPrefs.GetInt(mode + "GamesLost") + " " + ScriptLocalization.Get("statistic.lost");
		}

		btnClose.GetComponent<tk2dUIItem>().sendMessageTarget = gameObject;
		btnClose.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "Close";

		AudioController.Play("menuAppear");
		iTween.MoveTo(gameObject, iTween.Hash("y", 0, "islocal", true, "easeType", "easeOutBounce", "time", 1.0f));
	}

	void Close()
	{
		StartCoroutine(CoClose());
	}

	IEnumerator CoClose()
	{
		iTween.MoveTo(gameObject, iTween.Hash("y", 1845, "islocal", true, "easeType", "easeOutQuad", "time", 0.4f));
		GameObject[] buttons = GameObject.FindGameObjectsWithTag("button");
		foreach (GameObject b in buttons)
		{
			b.GetComponent<BoxCollider>().enabled = true;
		}
		yield return new WaitForSeconds(0.4f);
		GameObject.Find("btnSettings").GetComponent<BoxCollider>().enabled = true;
		Destroy(gameObject);
	}
}
