// Stands in for 2D Toolkit's sprites (tk2d), written for this project: sprites keep their color, scale and sprite
// name (what the player shows); SortingOrder is the sortingOrder of the object's renderer, as in tk2d, so it agrees
// with what the game sets through the Renderer. Animators keep the clip they play; text meshes keep their text.
using System.Linq;
using UnityEngine;

public abstract class tk2dBaseSprite : MonoBehaviour
{
    public enum Anchor { LowerLeft, LowerCenter, LowerRight, MiddleLeft, MiddleCenter, MiddleRight, UpperLeft, UpperCenter, UpperRight }

    public Color color { get; set; } = new Color(1, 1, 1, 1);
    public Vector3 scale { get; set; } = new Vector3(1, 1, 1);
    /// <summary>The name last given to SetSprite; null while the sprite shows what its prefab or scene set.</summary>
    public string spriteName { get; private set; }

    public int SortingOrder
    {
        get { return CachedRenderer.sortingOrder; }
        set { CachedRenderer.sortingOrder = value; }
    }

    Renderer CachedRenderer
    {
        get { return gameObject.components.OfType<Renderer>().FirstOrDefault() ?? gameObject.AddComponent<MeshRenderer>(); }
    }

    public void SetSprite(string name) { spriteName = name; }

    /// <summary>A new object with a sprite of type T showing the texture (its name is the sprite name).</summary>
    public static GameObject CreateFromTexture<T>(Texture texture, tk2dSpriteCollectionSize size, Rect region, Vector2 anchor) where T : tk2dBaseSprite
    {
        var go = new GameObject("New Game Object");
        go.AddComponent<T>().spriteName = texture.name;
        return go;
    }
}

public class tk2dSprite : tk2dBaseSprite { }

public class tk2dSlicedSprite : tk2dBaseSprite
{
    public Vector2 dimensions { get; set; } = new Vector2(50, 50);
    public Anchor anchor { get; set; } = Anchor.MiddleCenter;

    // Borders only shape how the sprite is drawn.
    public void SetBorder(float left, float bottom, float right, float top) { }
}

public class tk2dSpriteCollectionSize
{
    public static tk2dSpriteCollectionSize ForTk2dCamera() { return new tk2dSpriteCollectionSize(); }
}

public class tk2dSpriteAnimator : MonoBehaviour
{
    /// <summary>The clip last named to Play; null for the default clip.</summary>
    public string clipName { get; private set; }
    public int frame { get; private set; }
    public bool Playing { get; private set; }

    public void Play() { PlayFromFrame(0); }

    public void Play(string name)
    {
        clipName = name;
        PlayFromFrame(0);
    }

    public void PlayFromFrame(int frame)
    {
        this.frame = frame;
        Playing = true;
    }
}

public class tk2dTextMesh : MonoBehaviour
{
    public string text { get; set; } = "";

    // Nothing to rebuild: the text is shown as it is.
    public void Commit() { }
}
