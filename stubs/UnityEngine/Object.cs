// Stands in for Unity's object model (UnityEngine): Object with Unity's null, GameObject, Component,
// Transform, Behaviour and MonoBehaviour, written for this project. Only what the game calls, plus what
// the player and the other stand-ins need to build scenes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        string objectName = "";
        internal bool destroyed;

        public virtual string name { get { return objectName; } set { objectName = value; } }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = IsNull(x), yNull = IsNull(y);
            return xNull || yNull ? xNull && yNull : ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) { return !(x == y); }
        public static implicit operator bool(Object exists) { return !IsNull(exists); }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && destroyed; }
        public override int GetHashCode() { return base.GetHashCode(); }
        /// <summary>
        /// Returns the bare name, whereas Unity's ToString adds the type in brackets, as in "Cube
        /// (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() { return name; }

        public static Object Instantiate(Object original)
        {
            // Anything that is neither a GameObject nor a Component fails this cast with an
            // InvalidCastException, while Unity can also clone other objects such as materials.
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<object, object>();
            GameObject clone = GameObject.CloneTree(source, null, map);
            foreach (object copy in map.Values)
                if (copy is Component component && !(copy is Transform)) RemapFields(component, map);
            clone.name = source.name + "(Clone)";
            clone.transform.localPosition = source.transform.position;
            EngineLoop.AwakeTree(clone);
            return (Object)map[original];
        }

        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }

        // References inside the cloned tree point at the clones, as Unity's serializer does.
        static void RemapFields(Component component, Dictionary<object, object> map)
        {
            for (Type type = component.GetType(); type != typeof(Component); type = type.BaseType)
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Arrays whose elements are not Objects keep the reference that
                    // MemberwiseClone copied, so the original and the clone share them, whereas
                    // Unity's Instantiate gives the clone its own copies of serialized arrays.
                    object value = field.GetValue(component);
                    if (value is Object && map.TryGetValue(value, out object mapped))
                        field.SetValue(component, mapped);
                    else if (value is Array array && typeof(Object).IsAssignableFrom(array.GetType().GetElementType()))
                    {
                        var copy = (Array)array.Clone();
                        for (int i = 0; i < copy.Length; i++)
                            if (copy.GetValue(i) != null && map.TryGetValue(copy.GetValue(i), out mapped)) copy.SetValue(mapped, i);
                        field.SetValue(component, copy);
                    }
                    else if (value is IList list && value.GetType().IsGenericType)
                    {
                        var copy = (IList)Activator.CreateInstance(value.GetType());
                        foreach (object item in list) copy.Add(item != null && map.TryGetValue(item, out mapped) ? mapped : item);
                        field.SetValue(component, copy);
                    }
                }
        }

        public static void Destroy(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject go) EngineLoop.destroyQueue.Add(go);
            else if (obj is Component component && !(obj is Transform))
            {
                // A component leaves its GameObject at once here, while Unity defers destruction
                // to the end of the frame; destroying a Transform is ignored without a message,
                // whereas Unity logs an error.
                component.gameObject.components.Remove(component);
                component.destroyed = true;
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? ((Component)target).gameObject;
            // Flags the root of whatever object is given, whereas Unity only honours root objects
            // and warns for the others.
            go.transform.root.gameObject.dontDestroyOnLoad = true;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelf = true;
        internal bool asset;
        internal bool dontDestroyOnLoad;
        /// <summary>Stands for scene or prefab content the repo does not hold: Find and GetComponent fill it with blanks.</summary>
        public bool placeholder;
        /// <summary>
        /// Accepts any string, whereas Unity throws for a tag that is not defined.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public Transform transform { get; }
        public GameObject gameObject { get { return this; } }

        public GameObject(string name) : this(name, false) { }

        internal GameObject(string name, bool asset)
        {
            this.name = name;
            this.asset = asset;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            if (!asset) EngineLoop.objects.Add(this);
        }

        /// <summary>A blank object standing for content the repo does not hold (scene table, prefabs).</summary>
        public static GameObject Placeholder(string name, Transform parent = null)
        {
            var go = new GameObject(name, parent != null && parent.gameObject.asset) { placeholder = true };
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }

        public bool activeInHierarchy
        {
            get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            activeSelf = value;
            if (value) EngineLoop.AwakeTree(this);
        }

        public T GetComponent<T>()
        {
            foreach (Component component in components)
                if (component is T found) return found;
            // A placeholder gains any missing concrete component, with Renderer becoming
            // MeshRenderer, where Unity returns null.
            if (placeholder && typeof(Component).IsAssignableFrom(typeof(T)) && !typeof(T).IsAbstract)
                return (T)(object)AddComponent(typeof(T) == typeof(Renderer) ? typeof(MeshRenderer) : typeof(T));
            return default(T);
        }

        public T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            if (!asset && activeInHierarchy) EngineLoop.Awake(component);
            return component;
        }

        public static GameObject Find(string name)
        {
            foreach (GameObject go in EngineLoop.objects.ToList())
                if (go && go.activeInHierarchy && (name.Contains("/") ? go.transform.Path() == name.TrimStart('/') : go.name == name))
                    return go;
            return null;
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return EngineLoop.objects.Where(go => go && go.activeInHierarchy && go.tag == tag).ToArray();
        }

        internal static GameObject CloneTree(GameObject source, Transform parent, Dictionary<object, object> map)
        {
            var go = new GameObject(source.name) { tag = source.tag, activeSelf = source.activeSelf, placeholder = source.placeholder };
            map[source] = go;
            map[source.transform] = go.transform;
            if (parent != null) go.transform.SetParent(parent, false);
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localScale = source.transform.localScale;
            go.transform.localRotation = source.transform.localRotation;
            foreach (Component component in source.components.Where(c => !(c is Transform)))
            {
                Component copy = component.Copy();
                copy.gameObject = go;
                go.components.Add(copy);
                map[component] = copy;
            }
            foreach (Transform child in source.transform.children.ToList())
                CloneTree(child.gameObject, go.transform, map);
            return go;
        }

        internal void DestroyNow()
        {
            if (destroyed) return;
            foreach (Transform child in transform.children.ToList()) child.gameObject.DestroyNow();
            destroyed = true;
            foreach (Component component in components) component.destroyed = true;
            if (transform.parent != null) transform.parent.children.Remove(transform);
            EngineLoop.objects.Remove(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }

        internal virtual Component Copy()
        {
            var copy = (Component)MemberwiseClone();
            copy.destroyed = false;
            return copy;
        }
    }

    public class Transform : Component, IEnumerable
    {
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = new Vector3(1, 1, 1);
        public Quaternion localRotation { get; set; } = Quaternion.Euler(new Vector3(0, 0, 0));

        public Transform parent { get { return parentTransform; } set { SetParent(value); } }
        public Transform root { get { return parentTransform == null ? this : parentTransform.root; } }
        public Vector3 lossyScale { get { return parentTransform == null ? localScale : Scale(parentTransform.lossyScale, localScale); } }

        public Vector3 position
        {
            // Parent rotation plays no part here or in lossyScale, so a rotated parent places its
            // children as if it were unrotated, unlike Unity.
            get { return parentTransform == null ? localPosition : parentTransform.position + Scale(parentTransform.lossyScale, localPosition); }
            set { localPosition = parentTransform == null ? value : Unscale(value - parentTransform.position, parentTransform.lossyScale); }
        }

        public void SetParent(Transform p) { SetParent(p, true); }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 world = position, scale = lossyScale;
            if (parentTransform != null) parentTransform.children.Remove(this);
            parentTransform = p;
            if (p != null) p.children.Add(this);
            if (!worldPositionStays) return;
            position = world;
            localScale = p == null ? scale : Unscale(scale, p.lossyScale);
        }

        public Transform Find(string n)
        {
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = current.children.FirstOrDefault(c => c.name == part);
                // A placeholder gains a missing child instead of giving null as Unity does.
                if (next == null && current.gameObject.placeholder) next = GameObject.Placeholder(part, current).transform;
                if (next == null) return null;
                current = next;
            }
            return current;
        }

        public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }

        internal string Path() { return parentTransform == null ? name : parentTransform.Path() + "/" + name; }

        static Vector3 Scale(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }
        static Vector3 Unscale(Vector3 a, Vector3 b)
        {
            return new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);
        }
    }

    public class RectTransform : Transform
    {
        /// <summary>
        /// Settable here, while Unity's rect is read-only and derived from anchors and size.
        /// </summary>
        public Rect rect { get; set; }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// Setting this only stores the flag; Unity would also call OnEnable or OnDisable.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object waitingFor;
        internal double resumeAt;
        public bool done { get; internal set; }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine) { return EngineLoop.StartCoroutine(this, routine); }

        public Coroutine StartCoroutine(string methodName) { return StartCoroutine((IEnumerator)EngineLoop.Message(GetType(), methodName).Invoke(this, null)); }

        public static void print(object message) { Debug.Log(message); }

        internal override Component Copy()
        {
            var copy = (MonoBehaviour)base.Copy();
            copy.awoken = copy.started = false;
            return copy;
        }
    }
}
