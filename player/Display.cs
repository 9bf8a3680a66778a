// The display and the touch screen's hit test: finds objects by the paths it shows, and prints each
// active object's path with its text, sprite, card, movie clip label and button.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;

namespace CardCrawl.Player
{
    public static class Display
    {
        public static string PathOf(GameObject go)
        {
            return go.transform.parent == null ? Label(go) : PathOf(go.transform.parent.gameObject) + "/" + Label(go);
        }

        /// <summary>The name as shown: the second sibling of a name is "name[2]", and so on.</summary>
        static string Label(GameObject go)
        {
            IEnumerable<GameObject> siblings = go.transform.parent == null ? EngineLoop.Objects.Where(o => o.transform.parent == null)
                : go.transform.parent.Cast<Transform>().Select(t => t.gameObject);
            int index = siblings.Where(o => o.name == go.name).ToList().IndexOf(go);
            return index > 0 ? go.name + "[" + (index + 1) + "]" : go.name;
        }

        /// <summary>An active object by its path as shown, or else by the end of it ("selectionItem(Clone)[2]/playButton"), or else by its name.</summary>
        public static GameObject Find(string name)
        {
            List<GameObject> active = EngineLoop.Objects.Where(go => go.activeInHierarchy).ToList();
            GameObject found = active.FirstOrDefault(go => PathOf(go) == name) ?? active.FirstOrDefault(go => ("/" + PathOf(go)).EndsWith("/" + name, StringComparison.Ordinal))
                ?? active.FirstOrDefault(go => go.name == name);
            if (found == null) throw new ArgumentException("nothing called '" + name + "' on the screen");
            return found;
        }

        /// <summary>An object the finger can touch: a disabled collider does not take touches.</summary>
        public static GameObject Touch(string name)
        {
            GameObject found = Find(name);
            BoxCollider[] colliders = found.GetComponents<BoxCollider>();
            if (colliders.Length > 0 && colliders.All(c => !c.enabled)) throw new ArgumentException("'" + name + "' does not respond to touch now");
            return found;
        }

        public static string Show()
        {
            var screen = new StringBuilder();
            foreach (GameObject go in EngineLoop.Objects.Where(go => go.activeInHierarchy).OrderBy(SortKey, StringComparer.Ordinal))
            {
                string line = Describe(go);
                if (line.Length > 0) screen.AppendLine(PathOf(go) + line);
            }
            return screen.ToString().TrimEnd();
        }

        // [2] before [10]
        static string SortKey(GameObject go)
        {
            return Regex.Replace(PathOf(go), @"\[(\d+)\]", m => "[" + m.Groups[1].Value.PadLeft(4, '0') + "]");
        }

        // the table's places that carry no tag "slot"
        static readonly string[] roomPlaces = { "slot0", "slot1", "slot2", "slot3", "discard" };

        /// <summary>" on X" for the table's place (a room slot, a hand, the backpack) the card lies on.</summary>
        static string Place(GameObject card)
        {
            GameObject place = EngineLoop.Objects.Where(go => go.tag == "slot" || roomPlaces.Contains(go.name))
                .FirstOrDefault(slot => (slot.transform.position - card.transform.position).magnitude < 50);
            return place == null ? "" : " on " + place.name;
        }

        // greyed or faded, as the trophy boards' banners behind the one in front
        static bool Dim(Color color)
        {
            return color.a < 1 || Math.Max(color.r, Math.Max(color.g, color.b)) < 1;
        }

        static string Describe(GameObject go)
        {
            var parts = new StringBuilder();
            foreach (Component component in go.GetComponents<Component>())
            {
                switch (component)
                {
                    case TMP_Text text when !string.IsNullOrEmpty(text.text):
                        parts.Append("  \"" + text.text + "\"" + (Dim(text.color) ? " (dim)" : ""));
                        break;
                    case tk2dTextMesh mesh when !string.IsNullOrEmpty(mesh.text):
                        parts.Append("  \"" + mesh.text + "\"");
                        break;
                    case tk2dBaseSprite sprite when !string.IsNullOrEmpty(sprite.spriteName):
                        parts.Append("  [" + sprite.spriteName + "]");
                        break;
                    case cardData card when !string.IsNullOrEmpty(card.cardType):
                        parts.Append("  {card " + card.cardType + (card.specialCard ? "" : " " + card.amount) + Place(go) + "}");
                        break;
                    case MovieClipBehaviour clip when !string.IsNullOrEmpty(clip.movieClip.currentLabel):
                        parts.Append("  (clip " + clip.movieClip.currentLabel + ")");
                        break;
                    case tk2dUIItem item when !string.IsNullOrEmpty(item.SendMessageOnClickMethodName):
                        parts.Append("  <tap: " + item.SendMessageOnClickMethodName + ">");
                        break;
                }
            }
            return parts.ToString();
        }
    }
}
