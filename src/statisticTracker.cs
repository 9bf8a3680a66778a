/*
 * Counts one finished game in ObscuredPrefs: the overall played total always rises, then either
 * the won or the lost totals, both overall and under keys prefixed by type, and the prefs are
 * saved.
 */
using Holoville.HOTween;
using CodeStage.AntiCheat.ObscuredTypes;

public class statisticTracker
{
	public statisticTracker ()
	{
	}

	public static void UpdateStatistic(string type, bool isWin)
	{
		ObscuredPrefs.SetInt ("totalGamesPlayed", ObscuredPrefs.GetInt ("totalGamesPlayed") + 1);
		if (isWin) {
			ObscuredPrefs.SetInt ("totalGamesWon", ObscuredPrefs.GetInt ("totalGamesWon") + 1);
			// Per-type keys join type and suffix, so type "classic" updates "classicGamesPlayed".
			ObscuredPrefs.SetInt (type + "GamesPlayed", ObscuredPrefs.GetInt (type + "GamesPlayed") + 1);
			ObscuredPrefs.SetInt (type + "GamesWon", ObscuredPrefs.GetInt (type + "GamesWon") + 1);
		} else {
			ObscuredPrefs.SetInt ("totalGamesLost", ObscuredPrefs.GetInt ("totalGamesLost") + 1);
			ObscuredPrefs.SetInt (type + "GamesPlayed", ObscuredPrefs.GetInt (type + "GamesPlayed") + 1);
			ObscuredPrefs.SetInt (type + "GamesLost", ObscuredPrefs.GetInt (type + "GamesLost") + 1);
		}

		ObscuredPrefs.Save ();
	}

}
