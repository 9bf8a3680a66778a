/*
 * One leaderboard row on Android. Display decodes the score's digits into gold and five card ids,
 * sets rank, crown, gold and card icons, and removes userIcon from rows of other players.
 * CoDisplayPlayerInfo then waits each frame until player is set and shows the image and the name.
 */
using UnityEngine;
using System.Collections;
using System.Text.RegularExpressions;

using I2.Loc;

public class trophyListItemControllerAndroid : MonoBehaviour {

	[HideInInspector]
	public GooglePlayerTemplate player;
	public GPScore score;
	public GPCollectionType selectedType;
	public string selectedLeaderBoard;
	public bool isFriend;

	public void Display()
	{
		player = SA.Common.Pattern.Singleton<GooglePlayManager>.Instance.GetPlayerById(score.PlayerId);
		Debug.Log (player);

		// [1 loose / 2 win][gold 000][5 special cards 000]
		string currentScore = score.LongScore.ToString();
		// Digits as laid out above: 2123005012003004007 gives gold 123 and cards 5, 12, 3, 4 and
		// 7; a number shorter than 19 digits makes Substring throw.
		int gold = int.Parse(currentScore.Substring(1,3));

		Debug.Log (currentScore);

		TMPro.TMP_Text userRank = this.gameObject.transform.Find ("userRank").gameObject.GetComponent<TMPro.TMP_Text> ();
		userRank.SetText(score.Rank.ToString());

		GameObject userCrown = this.gameObject.transform.Find ("userCrown").gameObject;

		if (score.Rank != 1) {
			userCrown.SetActive (false);
		}

		TMPro.TMP_Text userGold = this.gameObject.transform.Find ("userGold").gameObject.GetComponent<TMPro.TMP_Text> ();
		userGold.SetText (gold + " " + ScriptLocalization.Get ("game.gold"));

		for (int i = 0; i < 5; i++) {
			int cardId = int.Parse(currentScore.Substring(4 + i * 3, 3));
			this.gameObject.transform.Find ("cardIcon" + i).gameObject.GetComponent<tk2dSprite> ().SetSprite(specialCardTypes.cardTypes[cardId]);
		}

		if (score.PlayerId != SA.Common.Pattern.Singleton<GooglePlayManager>.Instance.player.playerId) {
			GameObject userGear = this.gameObject.transform.Find ("userIcon").gameObject;
			Destroy(userGear);
		}

		StartCoroutine(CoDisplayPlayerInfo());
	}

	IEnumerator CoDisplayPlayerInfo()
	{
		// Polls every frame; if player stays null the loop runs as long as the object lives.
		while (player == null)
		{
			yield return null;
		}

		if (player.icon != null)
		{
			this.transform.Find ("userImg").gameObject.GetComponent<userImageControllerAndroid>().ShowImage(player);
		}

		TMPro.TMP_Text userName = this.transform.Find ("userName").gameObject.GetComponent<TMPro.TMP_Text>();
		string playerName = player.name;
		// Removes each character that is not an ASCII letter, digit or whitespace, so "Zoë_99!"
		// becomes "Zo99".
		string newUsername = Regex.Replace (playerName, @"[^0-9a-zA-Z\s]+", ""); // valid regex

		userName.SetText (newUsername);

	}
}
