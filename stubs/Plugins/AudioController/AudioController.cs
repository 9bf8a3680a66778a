// Stands in for ClockStone's Audio Toolkit (AudioController), written for this project: plays nothing; keeps the
// audio IDs played and the category volumes for the player and the tests to read.
using System.Collections.Generic;
using System.Linq;

public static class AudioController
{
    /// <summary>Every audio ID played, in order (a test may Clear it).</summary>
    public static readonly List<string> played = new List<string>();
    /// <summary>Volume of each category the game set (e.g. "Sound": 0 when sound is off).</summary>
    public static readonly Dictionary<string, float> categoryVolumes = new Dictionary<string, float>();

    public static string lastPlayed { get { return played.LastOrDefault(); } }

    public static void Play(string audioID) { played.Add(audioID); }
    public static void SetCategoryVolume(string name, float volume) { categoryVolumes[name] = volume; }
}
