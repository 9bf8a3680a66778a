using System;
using System.IO;
using CardCrawl.Player;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CardCrawl.Tests
{
    /// <summary>A fresh device for each test: no objects, empty prefs in a file of its own, offline, quiet log.</summary>
    public abstract class Device : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own temp prefs file, so no pref written by one test is seen
        /// by another; Dispose deletes it.
        /// </summary>
        readonly string prefsFile = Path.GetTempFileName();

        /// <summary>
        /// The engine loop, the prefs path and the server are static, which is why the assembly
        /// runs its tests one at a time.
        /// </summary>
        protected Device()
        {
            EngineLoop.Reset();
            Debug.output = null;
            // Offline unless a test starts a server itself and sets this, as ScreenTests.Serve
            // does.
            Application.server = null;
            PlayerPrefs.path = prefsFile;
            PlayerPrefs.Reload();
        }

        /// <summary>Starts as the player starts: the scene table, then StartScene.</summary>
        protected static void Open(string platform = "android")
        {
            SceneTable.Register(platform);
            SceneManager.LoadScene("StartScene");
            EngineLoop.Run(1);
        }

        /// <summary>Runs player commands ("tap btnShop", "wait 5") and gives the scene they end in.</summary>
        protected static string Do(params string[] commands)
        {
            // A command is split on single spaces, so none of its arguments can hold a space.
            foreach (string command in commands) Program.Execute(command.Split(' '));
            return SceneManager.GetActiveScene().name;
        }

        protected static string Text(string name) { return Display.Find(name).GetComponent<TMP_Text>().text; }

        /// <summary>The deck code a card shows: "M/7", or the bare name of a special card.</summary>
        protected static string Code(cardData card) { return card.specialCard ? card.cardType : card.cardType + "/" + card.amount; }

        public virtual void Dispose()
        {
            // Any error the engine logged during the test fails it, even when every assert passed.
            Assert.Empty(EngineLoop.errors);
            File.Delete(prefsFile);
        }
    }
}
