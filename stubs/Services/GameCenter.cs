// Stands in for Stan's Assets' iOS Game Center API (GameCenterManager, GK_*), written for this project.
// The device is an Android phone: no player is signed in to Game Center. Submitted achievement
// progress is kept.
using System.Collections.Generic;
using UnityEngine;

public enum GK_CollectionType { GLOBAL, FRIENDS }

public static class GameCenterManager
{
    static readonly Dictionary<string, float> progress = new Dictionary<string, float>();

    public static bool IsPlayerAuthenticated { get { return false; } }

    /// <summary>Null: nobody is signed in.</summary>
    public static GK_Player Player { get { return null; } }

    public static GK_Player GetPlayerById(string playerId) { return null; }

    public static float GetAchievementProgress(string id) { return progress.TryGetValue(id, out float p) ? p : 0; }

    public static void SubmitAchievement(float percent, string achievementId, bool isCompleteNotification)
    {
        progress[achievementId] = percent;
    }
}

public class GK_Player
{
    public string Id { get; internal set; }
    public string Alias { get; internal set; }
    public Texture2D SmallPhoto { get; internal set; }
}

public class GK_Score
{
    public string PlayerId { get; internal set; }
    public long LongScore { get; internal set; }
    public int Rank { get; internal set; }
}
