/*
 * Fills one leaderboard row from a GameCenter score: rank text, a crown kept only for rank 1, a
 * localized depth line built around the score, and the user icon removed on rows of other players.
 * Assign score before calling Display, which looks the player up and starts a coroutine that waits
 * frame by frame for player to be non-null before showing the photo and name.
 */
using UnityEngine;
using System.Collections;
using System.Text.RegularExpressions;

using I2.Loc;

public class trophyListItemStreakController : MonoBehaviour {

	[HideInInspector]
	public GK_Player player;
	public GK_Score score;
	public GK_CollectionType selectedType;
	public string selectedLeaderBoard;
	public bool isFriend;

	public void Display()
	{
		player = GameCenterManager.GetPlayerById(score.PlayerId);
		Debug.Log (player);

		string currentScore = score.LongScore.ToString();
		string correctedScore = currentScore.Replace(",",string.Empty);

		Debug.Log (correctedScore);

		TMPro.TMP_Text userRank = this.gameObject.transform.Find ("userRank").gameObject.GetComponent<TMPro.TMP_Text> ();
		userRank.SetText(score.Rank.ToString());

		GameObject userCrown = this.gameObject.transform.Find ("userCrown").gameObject;

		// The crown is only hidden here, never shown, so rank 1 relies on it starting active.
		if (score.Rank != 1) {
			userCrown.SetActive (false);
		}

		TMPro.TMP_Text userGold = this.gameObject.transform.Find ("userGold").gameObject.GetComponent<TMPro.TMP_Text> ();
		userGold.SetText (ScriptLocalization.Get ("result.depth") + " " + correctedScore + " " + ScriptLocalization.Get ("result.complete"));


		if (score.PlayerId != GameCenterManager.Player.Id) {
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

		if (player.SmallPhoto != null)
		{
			this.transform.Find ("userImg").gameObject.GetComponent<userImageController>().ShowImage(player);
		}

		TMPro.TMP_Text userName = this.transform.Find ("userName").gameObject.GetComponent<TMPro.TMP_Text>();
		string playerName = player.Alias;
		// Strips every character outside ASCII letters, digits and whitespace: "ab_c!9" becomes
		// "abc9".
		string newUsername = Regex.Replace (playerName, @"[^0-9a-zA-Z\s]+", ""); // valid regex

		userName.SetText (newUsername);

	}
}
