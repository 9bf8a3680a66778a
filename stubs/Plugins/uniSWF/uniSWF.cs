// Stands in for uniSWF (Flash animations: pumpkin.*, LibUniSWF), written for this project: a MovieClipBehaviour
// holds a MovieClip that keeps the label or frame it was sent to and its named child clips (made on first ask, as
// the art is not here), and an alpha for HOTween. Draws nothing.
using System.Collections.Generic;
using pumpkin.display;
using UnityEngine;

public class MovieClipBehaviour : MonoBehaviour
{
    public MovieClip movieClip = new MovieClip();

    // A clone gets a clip of its own, as uniSWF loads one for each instance.
    internal override Component Copy()
    {
        var copy = (MovieClipBehaviour)base.Copy();
        copy.movieClip = new MovieClip();
        return copy;
    }
}

namespace pumpkin.display
{
    public class DisplayObject
    {
        public string name;
        public float alpha = 1;
    }

    public class DisplayObjectContainer : DisplayObject
    {
        readonly Dictionary<string, DisplayObject> children = new Dictionary<string, DisplayObject>();

        public T getChildByName<T>(string name) where T : DisplayObject, new()
        {
            if (!children.TryGetValue(name, out DisplayObject child)) children[name] = child = new T { name = name };
            return child as T;
        }
    }

    public class MovieClip : DisplayObjectContainer
    {
        public string currentLabel { get; private set; }
        public int currentFrame { get; private set; } = 1;
        public bool playing { get; private set; } = true;

        public void gotoAndStop(string label) { GoTo(label, currentFrame, false); }
        public void gotoAndPlay(string label) { GoTo(label, currentFrame, true); }
        public void gotoAndPlay(int frame) { GoTo(null, frame, true); }

        void GoTo(string label, int frame, bool play)
        {
            currentLabel = label;
            currentFrame = frame;
            playing = play;
        }
    }
}

namespace pumpkin.swf
{
    public static class MovieClipPlayer
    {
        public static void unloadSwf(string swf) { }
    }
}

// Namespaces the game imports and uses nothing from; a namespace exists in an assembly through a type.
namespace pumpkin.text { class Namespace { } }
namespace pumpkin.events { class Namespace { } }
namespace LibUniSWF { class Namespace { } }
