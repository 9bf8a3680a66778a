// Stands in for Stan's Assets' Android Native pop-ups and sharing (AndroidMessage, AndroidSocialGate),
// written for this project: nothing is shown; what the game asked for is kept for the player and tests.
using System.Collections.Generic;
using UnityEngine;

public class AndroidMessage
{
    /// <summary>The last message box the game opened.</summary>
    public static string lastTitle, lastMessage;
    /// <summary>Every message box the game opened, oldest first.</summary>
    public static readonly List<AndroidMessage> shown = new List<AndroidMessage>();

    public string title { get; private set; }
    public string message { get; private set; }

    public static AndroidMessage Create(string title, string message)
    {
        lastTitle = title;
        lastMessage = message;
        shown.Add(new AndroidMessage { title = title, message = message });
        return shown[shown.Count - 1];
    }
}

public static class AndroidSocialGate
{
    public class Share
    {
        public string caption, message;
        public Texture2D texture;
    }

    /// <summary>Every share sheet the game opened, oldest first.</summary>
    public static readonly List<Share> shares = new List<Share>();

    public static void StartShareIntent(string caption, string message, string filters = "")
    {
        StartShareIntent(caption, message, null, filters);
    }

    public static void StartShareIntent(string caption, string message, Texture2D texture, string filters = "")
    {
        shares.Add(new Share { caption = caption, message = message, texture = texture });
    }
}
