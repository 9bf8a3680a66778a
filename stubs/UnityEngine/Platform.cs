// Stands in for Unity's platform services (UnityEngine): Application, Screen, Debug, Handheld,
// PlayerPrefs kept in a file, Resources with the prefab table, and WWW doing real HTTP GETs to the
// server that CARDCRAWL_SERVER names (offline without it). Written for this project.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace UnityEngine
{
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public enum AndroidActivityIndicatorStyle { DontShow = -1, Large = 0, InversedLarge = 1, Small = 2, InversedSmall = 3 }

    public static class Application
    {
        /// <summary>Base URL that stands in for every host the game calls; null means the device is offline.</summary>
        public static string server = Environment.GetEnvironmentVariable("CARDCRAWL_SERVER");
        public static readonly List<string> openedUrls = new List<string>();
        public static int targetFrameRate { get; set; }

        public static NetworkReachability internetReachability
        {
            get { return string.IsNullOrEmpty(server) ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork; }
        }

        public static void OpenURL(string url) { openedUrls.Add(url); }
    }

    public static class Screen
    {
        public static int width { get; set; } = 640;
        public static int height { get; set; } = 1136;
    }

    public static class Debug
    {
        /// <summary>Where log lines go; null silences them.</summary>
        public static TextWriter output = Console.Error;

        public static void Log(object message)
        {
            if (output != null) output.WriteLine(message);
        }

        public static void LogException(Exception exception)
        {
            EngineLoop.errors.Add(exception);
            Console.Error.WriteLine(exception);
        }
    }

    public static class Handheld
    {
        public static bool activityIndicator { get; private set; }
        public static void SetActivityIndicatorStyle(AndroidActivityIndicatorStyle style) { }
        public static void StartActivityIndicator() { activityIndicator = true; }
        public static void StopActivityIndicator() { activityIndicator = false; }
    }

    /// <summary>Prefs in a file of key=value lines (values escaped), at CARDCRAWL_PREFS or cardcrawl.prefs.</summary>
    public static class PlayerPrefs
    {
        public static string path = Environment.GetEnvironmentVariable("CARDCRAWL_PREFS") ?? "cardcrawl.prefs";
        static Dictionary<string, string> values;
        static bool dirty;

        static Dictionary<string, string> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, string>();
                if (File.Exists(path))
                    foreach (string line in File.ReadAllLines(path))
                    {
                        int split = line.IndexOf('=');
                        if (split > 0) values[Uri.UnescapeDataString(line.Substring(0, split))] = Uri.UnescapeDataString(line.Substring(split + 1));
                    }
                return values;
            }
        }

        /// <summary>Drops what is in memory so the next read comes from the file at path.</summary>
        public static void Reload() { values = null; dirty = false; }

        public static string GetString(string key, string defaultValue = "") { return Values.TryGetValue(key, out string v) ? v : defaultValue; }
        public static int GetInt(string key, int defaultValue = 0) { return int.TryParse(GetString(key), out int v) ? v : defaultValue; }
        public static void SetString(string key, string value) { Values[key] = value; dirty = true; }
        public static void SetInt(string key, int value) { SetString(key, value.ToString()); }
        public static void Save() { dirty = true; Flush(); }

        internal static void Flush()
        {
            if (!dirty) return;
            dirty = false;
            File.WriteAllLines(path, Values.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value)));
        }
    }

    /// <summary>Resources.Load hands out prefabs from the table that the player registers; any other path is a blank prefab.</summary>
    public static class Resources
    {
        public static readonly Dictionary<string, Action<GameObject>> prefabBuilders = new Dictionary<string, Action<GameObject>>();
        static readonly Dictionary<string, GameObject> loaded = new Dictionary<string, GameObject>();

        public static Object Load(string path)
        {
            if (loaded.TryGetValue(path, out GameObject prefab)) return prefab;
            prefab = new GameObject(path.Substring(path.LastIndexOf('/') + 1), true) { placeholder = true };
            if (prefabBuilders.TryGetValue(path, out Action<GameObject> build)) build(prefab);
            return loaded[path] = prefab;
        }

        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }

        internal static void Reset() { loaded.Clear(); }
    }

    /// <summary>A GET that completes in its constructor, so a coroutine that yields it resumes on the next frame.</summary>
    public sealed class WWW
    {
        public string url { get; }
        public string error { get; }
        public byte[] bytes { get; } = new byte[0];
        public string text { get { return Encoding.UTF8.GetString(bytes); } }
        public Texture2D texture { get { return Texture2D.FromPng(bytes); } }
        public bool isDone { get { return true; } }

        public WWW(string url)
        {
            this.url = url;
            if (string.IsNullOrEmpty(Application.server))
            {
                error = "Could not resolve host: offline";
                return;
            }
            var uri = new Uri(url);
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(Application.server.TrimEnd('/') + uri.PathAndQuery);
                request.Timeout = 10000;
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var body = new MemoryStream())
                {
                    response.GetResponseStream().CopyTo(body);
                    bytes = body.ToArray();
                }
            }
            catch (WebException e)
            {
                error = e.Message;
            }
        }

        public static string EscapeURL(string s) { return Uri.EscapeDataString(s).Replace("%20", "+"); }
    }
}
