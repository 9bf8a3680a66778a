// Stands in for HOTween (Holoville's tweening plug-in), written for this project: To(target, duration, TweenParms)
// and To(target, duration, property, end value) tween a public property or field named by string (Color, float or
// int) with HOTween's default ease, EaseOutQuad, and end exactly on the end value. As in HOTween the tweens run
// on a "HOTween" object kept across scenes (made again when gone, e.g. after EngineLoop.Reset), stepped each frame
// before the coroutines.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Holoville.HOTween
{
    public enum EaseType { EaseOutQuad }

    public class TweenParms
    {
        internal readonly List<KeyValuePair<string, object>> props = new List<KeyValuePair<string, object>>();

        public TweenParms Prop(string p_propName, object p_endVal)
        {
            props.Add(new KeyValuePair<string, object>(p_propName, p_endVal));
            return this;
        }

        // EaseOutQuad, the only ease the game names, is HOTween's default.
        public TweenParms Ease(EaseType p_easeType) { return this; }
    }

    public class HOTween : MonoBehaviour
    {
        static HOTween runner;
        readonly List<PropertyTween> tweens = new List<PropertyTween>();

        public static void To(object p_target, float p_duration, TweenParms p_parms)
        {
            foreach (KeyValuePair<string, object> prop in p_parms.props) To(p_target, p_duration, prop.Key, prop.Value);
        }

        public static void To(object p_target, float p_duration, string p_propName, object p_endVal)
        {
            if (!runner || !EngineLoop.objects.Contains(runner.gameObject))
            {
                var go = new GameObject("HOTween");
                DontDestroyOnLoad(go);
                runner = go.AddComponent<HOTween>();
            }
            var tween = new PropertyTween(p_target, p_duration, p_propName, p_endVal);
            if (tween.valid) runner.tweens.Add(tween);
            else Debug.Log("HOTween: " + p_target.GetType().Name + " has no public property or field " + p_propName);
        }

        void FixedUpdate()
        {
            foreach (PropertyTween tween in tweens.ToList())
                if (tween.Step()) tweens.Remove(tween);
        }

        class PropertyTween
        {
            readonly object target, end;
            readonly float duration;
            readonly PropertyInfo property;
            readonly FieldInfo field;
            object start;
            float elapsed;
            public bool valid { get { return property != null || field != null; } }

            public PropertyTween(object target, float duration, string name, object end)
            {
                this.target = target;
                this.duration = duration;
                property = target.GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.Public);
                field = property == null ? target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public) : null;
                if (!valid) return;
                Type type = property != null ? property.PropertyType : field.FieldType;
                this.end = end is IConvertible && type.IsPrimitive ? Convert.ChangeType(end, type) : end;
            }

            object Value
            {
                get { return property != null ? property.GetValue(target, null) : field.GetValue(target); }
                set
                {
                    if (property != null) property.SetValue(target, value, null);
                    else field.SetValue(target, value);
                }
            }

            // Returns true when the tween is over.
            public bool Step()
            {
                if (target is UnityEngine.Object o && !o) return true;
                if (start == null) start = Value;
                elapsed += Time.deltaTime;
                if (elapsed >= duration - 1e-4f)
                {
                    Value = end;
                    return true;
                }
                float t = elapsed / duration;
                t = -t * (t - 2);
                if (start is Color a && end is Color b) Value = new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
                else if (start is float f) Value = f + ((float)end - f) * t;
                else if (start is int i) Value = (int)Math.Round(i + ((int)end - i) * t);
                return false;
            }
        }
    }
}
