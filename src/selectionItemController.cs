/*
 * One row of the custom dungeon list. Setup fills the texts from the public fields and wires the
 * play button to PlayDungeon. PlayDungeon stores mode "custom", the dungeon's cards and player
 * value, then leaves for ConstructedScene through CoLoadLevel.
 */
using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;
using TMPro;
using UnityEngine;

public class selectionItemController : MonoBehaviour
{
	public string ID;
	public string dungeonName;
	public string creator;
	public string cards;
	public int player;
	public int totalcards;
	public int rating;
	public int plays;

	public void Setup()
	{
		// Every underscore shows as a space, so "Old_Crypt" reads "Old Crypt"; the ID is shown as
		// stored.
		transform.Find("dungeonNameText").GetComponent<TMP_Text>().text = dungeonName.Replace("_", " ");
		transform.Find("creatorText").GetComponent<TMP_Text>().text = creator.Replace("_", " ");
		transform.Find("idText").GetComponent<TMP_Text>().text = ID;
		transform.Find("cardText").GetComponent<TMP_Text>().text = totalcards.ToString();
		transform.Find("playerText").GetComponent<TMP_Text>().text = player.ToString();
		transform.Find("ratingText").GetComponent<TMP_Text>().text = rating.ToString();
		transform.Find("playsText").GetComponent<TMP_Text>().text = plays.ToString();

		transform.Find("playButton").transform.Find("text").GetComponent<TMP_Text>().text = I2.Loc.ScriptLocalization.Get("startscene.button.play");
		transform.Find("playButton").GetComponent<tk2dUIItem>().sendMessageTarget = gameObject;
		transform.Find("playButton").GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "PlayDungeon";
	}

	void PlayDungeon()
	{
		ObscuredPrefs.SetString("gameMode", "custom");
		ObscuredPrefs.SetString("dungeonCards", cards);
		ObscuredPrefs.SetString("dungeonPlayer", player.ToString());
		// Save writes the three values before the transition starts.
		ObscuredPrefs.Save();

		GameObject.Find("MusicTrader").GetComponent<sharedAudio>().FadeOut();
		StartCoroutine(CoLoadLevel("ConstructedScene"));
	}

	IEnumerator CoLoadLevel(string level)
	{
		ObscuredPrefs.SetString("levelToLoad", level);
		ObscuredPrefs.Save();
		// Started on the SceneTransitionManager instance, so the fade keeps running even if this
		// row is destroyed or disabled.
		SceneTransitionManager.Instance.StartCoroutine(SceneTransitionManager.Instance.CoEndScene());

		yield return null;
	}
}
