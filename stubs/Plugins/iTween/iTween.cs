// Stands in for iTween (tweening plug-in), written for this project: MoveTo, ScaleTo, RotateTo, RotateBy,
// PunchPosition/Rotation/Scale, ShakePosition and Stop with the Hash keys the game passes (x, y, z, time,
// delay, islocal, easetype; any case). As in iTween each tween is an iTween component on its target; it is
// stepped each frame before the coroutines (Unity's Update comes before them too), so a coroutine that waits
// the tween's time finds it finished, exactly on its target.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class iTween : MonoBehaviour
{
    public enum EaseType
    {
        /// <summary>
        /// Only these ease names exist here; iTween also has others such as easeInCubic and spring,
        /// which in this stub fail Enum.TryParse in Launch and leave the default easeOutExpo.
        /// </summary>
        easeInQuad, easeOutQuad, easeInOutQuad, easeInQuart, easeOutSine, easeInOutSine, easeInExpo, easeOutExpo,
        easeOutCirc, easeInBack, easeOutBack, easeOutBounce, easeOutElastic, linear
    }

    const float tolerance = 1e-4f;
    /// <summary>
    /// Shake offsets come from this seeded generator, so they repeat from run to run; iTween draws
    /// them from Unity's Random.
    /// </summary>
    static readonly System.Random shakeRandom = new System.Random(1);

    readonly Dictionary<string, object> args = new Dictionary<string, object>();
    string type, method;
    float time = 1, delay, elapsed;
    bool isLocal, running;
    EaseType ease = EaseType.easeOutExpo;
    Vector3 start, end, applied;

    public static Hashtable Hash(params object[] args)
    {
        if (args.Length % 2 != 0) throw new ArgumentException("iTween.Hash needs key/value pairs");
        var table = new Hashtable();
        for (int i = 0; i < args.Length; i += 2) table[args[i]] = args[i + 1];
        return table;
    }

    public static void MoveTo(GameObject target, Hashtable args) { Launch(target, args, "move", "to"); }
    public static void ScaleTo(GameObject target, Hashtable args) { Launch(target, args, "scale", "to"); }
    public static void RotateTo(GameObject target, Hashtable args) { Launch(target, args, "rotate", "to"); }
    public static void RotateBy(GameObject target, Hashtable args) { Launch(target, args, "rotate", "by"); }
    public static void PunchPosition(GameObject target, Hashtable args) { Launch(target, args, "punch", "position"); }
    public static void PunchRotation(GameObject target, Hashtable args) { Launch(target, args, "punch", "rotation"); }
    public static void PunchScale(GameObject target, Hashtable args) { Launch(target, args, "punch", "scale"); }
    public static void ShakePosition(GameObject target, Hashtable args) { Launch(target, args, "shake", "position"); }

    /// <summary>Stops the target's tweens whose kind starts with the given name, e.g. "MoveTo" or "move".</summary>
    public static void Stop(GameObject target, string type)
    {
        foreach (iTween tween in target.components.OfType<iTween>().ToList())
            if ((tween.type + tween.method).StartsWith(type, StringComparison.OrdinalIgnoreCase)) Destroy(tween);
    }

    static void Launch(GameObject target, Hashtable hash, string type, string method)
    {
        var tween = target.AddComponent<iTween>();
        tween.type = type;
        tween.method = method;
        // Every key is stored lowercased, but only x, y, z, time, delay, islocal and easetype are
        // read. Keys that iTween acts on, such as oncomplete, looptype, speed or a position or
        // scale vector, are ignored here.
        foreach (DictionaryEntry entry in hash) tween.args[entry.Key.ToString().ToLowerInvariant()] = entry.Value;
        tween.time = tween.Number("time", 1);
        tween.delay = tween.Number("delay", 0);
        tween.isLocal = tween.args.TryGetValue("islocal", out object local) && (bool)local;
        if (tween.args.TryGetValue("easetype", out object ease))
        {
            if (ease is EaseType e) tween.ease = e;
            else if (Enum.TryParse(ease.ToString(), true, out e)) tween.ease = e;
        }
    }

    float Number(string key, float otherwise)
    {
        return args.TryGetValue(key, out object value) ? Convert.ToSingle(value) : otherwise;
    }

    Vector3 Given(Vector3 otherwise)
    {
        return new Vector3(Number("x", otherwise.x), Number("y", otherwise.y), Number("z", otherwise.z));
    }

    void FixedUpdate()
    {
        if (!running && ((delay -= Time.deltaTime) > tolerance || !Begin())) return;
        elapsed += Time.deltaTime;
        bool done = elapsed >= time - tolerance;
        Apply(done ? 1 : elapsed / time, done);
        if (done) Destroy(this);
    }

    // As iTween: a running tween of the same kind gives way to the new one, unless both have the same arguments.
    bool Begin()
    {
        running = true;
        foreach (iTween other in gameObject.components.OfType<iTween>().ToList())
        {
            if (other == this || !other.running || other.type != type || other.method != method) continue;
            if (other.args.Count == args.Count && args.All(a => other.args.TryGetValue(a.Key, out object v) && Equals(v, a.Value)))
            {
                Destroy(this);
                return false;
            }
            Destroy(other);
        }
        switch (type + method)
        {
            case "moveto":
                start = isLocal ? transform.localPosition : transform.position;
                end = Given(start);
                break;
            case "scaleto":
            case "punchscale":
                start = transform.localScale;
                end = type == "punch" ? Given(Vector3.zero) : Given(start);
                break;
            case "rotateto":
                // RotateTo works on localRotation whatever islocal says, while iTween rotates in
                // world space unless islocal is true.
                start = transform.localRotation.eulerAngles;
                end = Given(start);
                end = new Vector3(start.x + Shortest(end.x - start.x), start.y + Shortest(end.y - start.y), start.z + Shortest(end.z - start.z));
                break;
            case "rotateby":
                start = transform.localRotation.eulerAngles;
                end = start + Given(Vector3.zero) * 360;
                break;
            case "shakeposition":
                start = isLocal ? transform.localPosition : transform.position;
                end = Given(Vector3.zero);
                break;
            default:
                end = Given(Vector3.zero);
                break;
        }
        return true;
    }

    void Apply(float t, bool done)
    {
        switch (type)
        {
            case "move":
                Vector3 position = done ? end : Lerp(start, end, Ease(ease, t));
                if (isLocal) transform.localPosition = position;
                else transform.position = position;
                break;
            case "scale":
                transform.localScale = done ? end : Lerp(start, end, Ease(ease, t));
                break;
            case "rotate":
                transform.localRotation = Quaternion.Euler(done ? end : Lerp(start, end, Ease(ease, t)));
                break;
            case "shake":
                float left = done ? 0 : 1 - t;
                Vector3 shaken = start + new Vector3(Shake(end.x * left), Shake(end.y * left), Shake(end.z * left));
                if (isLocal) transform.localPosition = shaken;
                else transform.position = shaken;
                break;
            default:
                Vector3 offset = new Vector3(Punch(end.x, t), Punch(end.y, t), Punch(end.z, t));
                if (method == "scale") transform.localScale = start + offset;
                else if (method == "position") transform.position += offset - applied;
                else transform.localRotation = Quaternion.Euler(transform.localRotation.eulerAngles + offset - applied);
                applied = offset;
                break;
        }
    }

    static Vector3 Lerp(Vector3 a, Vector3 b, float f) { return a + (b - a) * f; }
    static float Shortest(float degrees) { return ((degrees % 360 + 540) % 360) - 180; }
    static float Shake(float amount) { return (float)(shakeRandom.NextDouble() * 2 - 1) * amount; }

    static float Punch(float amplitude, float t)
    {
        if (t <= 0 || t >= 1) return 0;
        return amplitude * (float)(Math.Pow(2, -10 * t) * Math.Sin(t * 2 * Math.PI / 0.3));
    }

    // iTween's easing curves as the fraction of the way from start to end.
    static float Ease(EaseType ease, float t)
    {
        const double s = 1.70158;
        switch (ease)
        {
            case EaseType.easeInQuad: return t * t;
            case EaseType.easeOutQuad: return -t * (t - 2);
            case EaseType.easeInOutQuad: return t < 0.5f ? 2 * t * t : -2 * t * t + 4 * t - 1;
            case EaseType.easeInQuart: return t * t * t * t;
            case EaseType.easeOutSine: return (float)Math.Sin(t * Math.PI / 2);
            case EaseType.easeInOutSine: return (float)(-(Math.Cos(Math.PI * t) - 1) / 2);
            case EaseType.easeInExpo: return (float)Math.Pow(2, 10 * (t - 1));
            case EaseType.easeOutExpo: return (float)(1 - Math.Pow(2, -10 * t));
            case EaseType.easeOutCirc: return (float)Math.Sqrt(1 - (t - 1) * (t - 1));
            case EaseType.easeInBack: return (float)(t * t * ((s + 1) * t - s));
            case EaseType.easeOutBack: return (float)((t - 1) * (t - 1) * ((s + 1) * (t - 1) + s) + 1);
            case EaseType.easeOutBounce:
                if (t < 1 / 2.75f) return 7.5625f * t * t;
                if (t < 2 / 2.75f) return 7.5625f * (t -= 1.5f / 2.75f) * t + 0.75f;
                if (t < 2.5f / 2.75f) return 7.5625f * (t -= 2.25f / 2.75f) * t + 0.9375f;
                return 7.5625f * (t -= 2.625f / 2.75f) * t + 0.984375f;
            case EaseType.easeOutElastic:
                if (t <= 0) return 0;
                return (float)(Math.Pow(2, -10 * t) * Math.Sin((t - 0.075) * 2 * Math.PI / 0.3) + 1);
            default: return t;
        }
    }
}
