// Stands in for Stan's Assets' Google Play Games services (GooglePlayConnection, GooglePlayManager and
// their GP* templates), written for this project. The device is signed out until Connect is called
// (by the start screen); Connect signs in at once. While signed in,
// scores submitted for the local player are kept per leaderboard (the best per player, highest first,
// the same list for GLOBAL and FRIENDS) and the game's achievements (its Play Console list, the ids
// gameController checks) keep their states; the openings of the achievements screen are counted.
// Results come back synchronously, through the static events, inside the call that asked; signed out,
// loads answer failure and unlocks are ignored.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public enum GPConnectionState { STATE_DISCONNECTED, STATE_CONNECTED }

public enum GP_ConnectionResultCode { SUCCESS, RESOLUTION_STARTED }

public enum GPAchievementState { STATE_UNLOCKED, STATE_REVEALED }

public enum GPBoardTimeSpan { ALL_TIME }

public enum GPCollectionType { GLOBAL, FRIENDS }

public class GooglePlayConnection : SA.Common.Pattern.Singleton<GooglePlayConnection>
{
    public static event Action<GooglePlayConnectionResult> ActionConnectionResultReceived = delegate { };

    bool connected;

    public static GPConnectionState State
    {
        get { return HasInstance && Instance.connected ? GPConnectionState.STATE_CONNECTED : GPConnectionState.STATE_DISCONNECTED; }
    }

    /// <summary>Signs in and reports SUCCESS.</summary>
    public void Connect()
    {
        connected = true;
        ActionConnectionResultReceived(new GooglePlayConnectionResult { code = GP_ConnectionResultCode.SUCCESS });
    }
}

public class GooglePlayConnectionResult
{
    public GP_ConnectionResultCode code;
    public bool IsSuccess { get { return code == GP_ConnectionResultCode.SUCCESS; } }
}

public class GooglePlayResult
{
    internal GooglePlayResult(bool isSuccess) { this.isSuccess = isSuccess; }
    public bool isSuccess { get; }
}

public class GooglePlayManager : SA.Common.Pattern.Singleton<GooglePlayManager>
{
    /// <summary>The achievements the game has on the Play Console (gameController.GameOver.cs checks these ids).</summary>
    public static readonly string[] consoleAchievements =
        { "ACHIEVEMENT_ID_1", "ACHIEVEMENT_ID_2", "ACHIEVEMENT_ID_3", "ACHIEVEMENT_ID_4", "ACHIEVEMENT_ID_5", "ACHIEVEMENT_ID_6" };

    public static event Action<GooglePlayResult> ActionAchievementsLoaded = delegate { };
    public static event Action<GooglePlayResult> ActionScoresListLoaded = delegate { };

    readonly GooglePlayerTemplate localPlayer = new GooglePlayerTemplate { playerId = "player", name = "Player" };
    readonly Dictionary<string, GPLeaderBoard> boards = new Dictionary<string, GPLeaderBoard>();

    public List<GPAchievement> Achievements { get; } =
        consoleAchievements.Select(id => new GPAchievement { id = id, state = GPAchievementState.STATE_REVEALED }).ToList();

    static bool SignedIn { get { return GooglePlayConnection.State == GPConnectionState.STATE_CONNECTED; } }

    /// <summary>The signed-in player; null while signed out.</summary>
    public GooglePlayerTemplate player { get { return SignedIn ? localPlayer : null; } }

    public GooglePlayerTemplate GetPlayerById(string playerId) { return player != null && player.playerId == playerId ? player : null; }

    /// <summary>Keeps the local player's best score on the board.</summary>
    public void SubmitScoreById(string leaderboardId, long score)
    {
        if (SignedIn) Board(leaderboardId).Submit(localPlayer.playerId, score);
    }

    public void LoadTopScores(string leaderboardId, GPBoardTimeSpan span, GPCollectionType collection, int maxResults)
    {
        if (SignedIn) Board(leaderboardId);
        ActionScoresListLoaded(new GooglePlayResult(SignedIn));
    }

    /// <summary>The board once scores were submitted to it or loaded from it; null before.</summary>
    public GPLeaderBoard GetLeaderBoard(string leaderboardId)
    {
        return boards.TryGetValue(leaderboardId, out GPLeaderBoard board) ? board : null;
    }

    GPLeaderBoard Board(string leaderboardId)
    {
        if (!boards.ContainsKey(leaderboardId)) boards[leaderboardId] = new GPLeaderBoard();
        return boards[leaderboardId];
    }

    public void LoadAchievements() { ActionAchievementsLoaded(new GooglePlayResult(SignedIn)); }

    public GPAchievement GetAchievement(string achievementId) { return Achievements.FirstOrDefault(a => a.id == achievementId); }

    /// <summary>Unlocks one of the game's achievements (unknown ids are ignored, as Google Play refuses them).</summary>
    public void UnlockAchievementById(string achievementId)
    {
        GPAchievement achievement = GetAchievement(achievementId);
        if (SignedIn && achievement != null) achievement.state = GPAchievementState.STATE_UNLOCKED;
    }

    /// <summary>Times the game opened the achievements screen.</summary>
    public int achievementsUIShown { get; private set; }

    public void ShowAchievementsUI() { achievementsUIShown++; }
}

public class GooglePlayerTemplate
{
    public string playerId { get; internal set; }
    public string name { get; internal set; }
    /// <summary>No photo on this device.</summary>
    public Texture2D icon { get { return null; } }
}

public class GPAchievement
{
    public string id { get; internal set; }
    public string Id { get { return id; } }
    public GPAchievementState state { get; internal set; }
}

public class GPLeaderBoard
{
    readonly Dictionary<string, long> best = new Dictionary<string, long>();

    internal void Submit(string playerId, long score)
    {
        if (!best.TryGetValue(playerId, out long old) || score > old) best[playerId] = score;
    }

    /// <summary>The score at the rank (1 is the highest), or null past the last.</summary>
    public GPScore GetScore(int rank, GPBoardTimeSpan scope, GPCollectionType collection)
    {
        var ranked = best.OrderByDescending(p => p.Value).ThenBy(p => p.Key, StringComparer.Ordinal).ToList();
        if (rank < 1 || rank > ranked.Count) return null;
        return new GPScore { PlayerId = ranked[rank - 1].Key, LongScore = ranked[rank - 1].Value, Rank = rank };
    }
}

public class GPScore
{
    public string PlayerId { get; internal set; }
    public long LongScore { get; internal set; }
    public int Rank { get; internal set; }
}
