/*
 * Fills one leaderboard row from a Google Play score, looking the player up through the
 * GooglePlayManager singleton: rank text, a crown kept only for rank 1, a localized depth line
 * with the score, and the user icon removed unless the score belongs to the signed-in player.
 * Display needs score set first; its coroutine waits each frame until player is non-null, then
 * shows the icon and the name.
 */
using UnityEngine;
using System.Collections;
using System.Text.RegularExpressions;

using I2.Loc;

public class trophyListItemStreakControllerAndroid : MonoBehaviour {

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

		string currentScore = score.LongScore.ToString();
		string correctedScore = currentScore;

		Debug.Log (correctedScore);

		TMPro.TMP_Text userRank = this.gameObject.transform.Find ("userRank").gameObject.GetComponent<TMPro.TMP_Text> ();
		userRank.SetText(score.Rank.ToString());

		GameObject userCrown = this.gameObject.transform.Find ("userCrown").gameObject;

		// The crown is only hidden, never enabled, so it must start active for rank 1.
		if (score.Rank != 1) {
			userCrown.SetActive (false);
		}

		TMPro.TMP_Text userGold = this.gameObject.transform.Find ("userGold").gameObject.GetComponent<TMPro.TMP_Text> ();
		userGold.SetText (ScriptLocalization.Get ("result.depth") + " " + correctedScore + " " + ScriptLocalization.Get ("result.complete"));


		if (score.PlayerId != SA.Common.Pattern.Singleton<GooglePlayManager>.Instance.player.playerId) {
			GameObject userGear = this.gameObject.transform.Find ("userIcon").gameObject;
			Destroy(userGear);
		}

		StartCoroutine(CoDisplayPlayerInfo());
	}

	IEnumerator CoDisplayPlayerInfo()
	{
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
		// Drops every character that is not an ASCII letter, digit or whitespace, so "ab_c!9"
		// becomes "abc9".
		string newUsername = Regex.Replace (playerName, @"[^0-9a-zA-Z\s]+", ""); // valid regex

		userName.SetText (newUsername);

	}
}
