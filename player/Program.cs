// The start of the game: plays Unity's part. Loads StartScene from the scene table, runs frames on
// simulated time, takes typed gestures from stdin and prints what the screen and the phone show.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace CardCrawl.Player
{
    /// <summary>
    /// Drives the game from standard input. Main sets up the game and reads lines, and Execute
    /// turns each line into one gesture followed by engine time.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Printed at start and thrown for any line Execute does not accept, including a known
        /// command with the wrong number of words.
        /// </summary>
        const string usage = "commands: tap NAME | drag NAME TARGET | swipe NAME DX DY | hold NAME | type NAME TEXT | wait SECONDS | show | quit";

        public static int Main(string[] args)
        {
            string platform = "android";
            // Only a --platform that has a following value counts; if it appears more than once,
            // the last one wins.
            for (int i = 0; i < args.Length - 1; i++)
                if (args[i] == "--platform") platform = args[i + 1];
            Debug.output = null;
            SceneTable.Register(platform);
            SceneManager.LoadScene("StartScene");
            // One simulated second, so the start scene has run its first frames before its name is
            // printed.
            EngineLoop.Run(1);
            Console.WriteLine("Card Crawl on " + platform + ", in " + SceneManager.GetActiveScene().name + ". " + usage);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // Splits on whitespace but keeps a double-quoted run as one word without its
                // quotes: type field "big hall" gives three words, the last being big hall.
                List<string> words = Regex.Matches(line, "\"([^\"]*)\"|(\\S+)").Cast<Match>()
                    .Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).ToList();
                // Blank lines and lines whose first word starts with # are skipped, so a command
                // script can carry notes.
                if (words.Count == 0 || words[0].StartsWith("#")) continue;
                if (words[0] == "quit") break;
                // Counted before the command, so only errors the game raised while running it are
                // printed below.
                int errors = EngineLoop.errors.Count;
                // An ArgumentException (unknown name, object not touchable, bad usage) is printed
                // and the loop goes on; any other exception ends the program.
                try { Console.WriteLine(Execute(words)); }
                catch (ArgumentException e) { Console.WriteLine(e.Message); }
                // Phone news is printed even when the command failed.
                foreach (string shown in Phone.News()) Console.WriteLine(shown);
                foreach (Exception e in EngineLoop.errors.Skip(errors)) Console.WriteLine("error in the game: " + e.GetType().Name + ": " + e.Message);
            }
            // Reached on quit or at the end of input.
            PlayerPrefs.Save();
            return 0;
        }

        /// <summary>Runs one typed command and says what happened.</summary>
        public static string Execute(IList<string> words)
        {
            string scene = SceneManager.GetActiveScene().name;
            // Each when clause checks the word count and any numbers; a mismatch falls to default
            // and throws the usage text.
            switch (words[0])
            {
                case "tap" when words.Count == 2:
                    GameObject tapped = Display.Touch(words[1]);
                    var item = tapped.GetComponent<tk2dUIItem>();
                    // A button with a click method is clicked through its UI item; anything else
                    // gets a plain tap.
                    if (item != null && !string.IsNullOrEmpty(item.SendMessageOnClickMethodName)) item.SimulateClick();
                    else TouchDevice.Tap(tapped);
                    // One engine step lets the game react before the scene is compared below.
                    EngineLoop.Step();
                    break;
                case "drag" when words.Count == 3:
                    // The dragged object must take touches, but the target only has to be active.
                    TouchDevice.Drag(Display.Touch(words[1]), Display.Find(words[2]));
                    EngineLoop.Step();
                    break;
                case "swipe" when words.Count == 4 && float.TryParse(words[2], out float dx) && float.TryParse(words[3], out float dy):
                    TouchDevice.Swipe(Display.Touch(words[1]), new Vector2(dx, dy));
                    EngineLoop.Step();
                    break;
                case "hold" when words.Count == 2:
                    // Unlike the other gestures, no step follows, so the game reacts only when a
                    // later command runs frames.
                    TouchDevice.LongPress(Display.Touch(words[1]));
                    break;
                case "type" when words.Count == 3:
                    var input = Display.Find(words[1]).GetComponent<tk2dUITextInput>();
                    if (input == null) throw new ArgumentException("'" + words[1] + "' takes no text");
                    input.Text = words[2];
                    EngineLoop.Step();
                    break;
                case "wait" when words.Count == 2 && float.TryParse(words[1], out float seconds):
                    EngineLoop.Run(seconds);
                    break;
                case "show" when words.Count == 1:
                    // Returns the screen listing without the scene-change report.
                    return Display.Show();
                default:
                    throw new ArgumentException(usage);
            }
            string now = SceneManager.GetActiveScene().name;
            return now == scene ? "ok" : "ok, now in " + now;
        }
    }
}
