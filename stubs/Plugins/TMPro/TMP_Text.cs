// Stands in for TextMesh Pro (TMPro), written for this project: TMP_Text holds its text and color (what the
// player shows), measures text with a fixed character size, and TMP_SubMesh hands out its renderer. Draws nothing.
using System.Linq;
using UnityEngine;

namespace TMPro
{
    public class TMP_Text : MonoBehaviour
    {
        const float charWidth = 18, lineHeight = 43;

        public string text { get; set; } = "";
        public Color color { get; set; } = new Color(1, 1, 1, 1);
        public Bounds bounds { get { return new Bounds(); } }

        /// <summary>A box around the text as laid out now, centred on the object.</summary>
        public RectTransform rectTransform
        {
            get
            {
                Vector2 size = GetPreferredValues(text);
                return new RectTransform { gameObject = gameObject, rect = new Rect(-size.x / 2, -size.y / 2, size.x, size.y) };
            }
        }

        public void SetText(string text) { this.text = text; }

        public Vector2 GetPreferredValues(string text)
        {
            string[] lines = (text ?? "").Split('\n');
            return new Vector2(lines.Max(l => l.Length) * charWidth, lines.Length * lineHeight);
        }
    }

    public class TMP_SubMesh : MonoBehaviour
    {
        public Renderer renderer
        {
            get { return gameObject.components.OfType<Renderer>().FirstOrDefault() ?? gameObject.AddComponent<MeshRenderer>(); }
        }
    }
}
