// Stands in for Unity's player loop (UnityEngine): Awake, Start and FixedUpdate messages, coroutines on
// simulated time, deferred Destroy, and scene loading from a table of scene builders. Written for this
// project; the player and the tests drive it with Step and Run.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<GameObject> destroyQueue = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly Dictionary<Type, Dictionary<string, MethodInfo>> messages = new Dictionary<Type, Dictionary<string, MethodInfo>>();

        /// <summary>Exceptions thrown by the game's messages and coroutines, as Unity would log them.</summary>
        public static readonly List<Exception> errors = new List<Exception>();
        public const float frameTime = 1f / 30f;

        /// <summary>All live objects of the scene, in creation order.</summary>
        public static IEnumerable<GameObject> Objects { get { return objects.Where(go => go); } }

        /// <summary>Forgets every object, coroutine and error: a fresh device.</summary>
        public static void Reset()
        {
            objects.Clear();
            destroyQueue.Clear();
            coroutines.Clear();
            errors.Clear();
            Time.time = 0;
            SceneManager.Reset();
            Resources.Reset();
        }

        /// <summary>Runs frames until the given simulated seconds have passed.</summary>
        public static void Run(float seconds)
        {
            for (double end = Time.time + seconds - frameTime / 2; Time.time < end;) Step();
        }

        /// <summary>One frame: a pending scene load, Start, FixedUpdate, coroutines, then destruction.</summary>
        public static void Step()
        {
            SceneManager.LoadPending();
            Time.time += frameTime;
            foreach (MonoBehaviour behaviour in Live<MonoBehaviour>().Where(b => b.awoken && !b.started && b.enabled))
            {
                behaviour.started = true;
                Send(behaviour, "Start");
            }
            // Each frame this stub sends only FixedUpdate, and exactly once. Unity also sends
            // Update and LateUpdate every frame, and calls FixedUpdate on its own fixed timestep,
            // which can run it zero or several times in one frame.
            foreach (MonoBehaviour behaviour in Live<MonoBehaviour>().Where(b => b.started && b.enabled))
                Send(behaviour, "FixedUpdate");
            foreach (Coroutine coroutine in coroutines.ToList())
                if (Ready(coroutine)) Resume(coroutine);
            coroutines.RemoveAll(c => c.done);
            foreach (GameObject go in destroyQueue.ToList()) go.DestroyNow();
            destroyQueue.Clear();
            PlayerPrefs.Flush();
        }

        static IEnumerable<T> Live<T>()
        {
            return objects.ToList().Where(go => go && go.activeInHierarchy).SelectMany(go => go.components.OfType<T>().ToList());
        }

        internal static void Awake(Component component)
        {
            if (!(component is MonoBehaviour behaviour) || behaviour.awoken || SceneManager.loading) return;
            behaviour.awoken = true;
            Send(behaviour, "Awake");
        }

        internal static void AwakeTree(GameObject go)
        {
            if (!go.activeInHierarchy || go.asset) return;
            foreach (Component component in go.components.ToList()) Awake(component);
            foreach (Transform child in go.transform.children.ToList()) AwakeTree(child.gameObject);
        }

        /// <summary>Calls a Unity message (any visibility, no arguments, or the given one) if the component has it.</summary>
        public static void Send(Component component, string message, object argument = null)
        {
            MethodInfo method = Message(component.GetType(), message);
            if (method == null || !component) return;
            try
            {
                object result = method.Invoke(component, method.GetParameters().Length == 0 ? null : new[] { argument });
                if (result is IEnumerator routine) StartCoroutine((MonoBehaviour)component, routine);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        internal static MethodInfo Message(Type type, string name)
        {
            if (!messages.TryGetValue(type, out var table)) messages[type] = table = new Dictionary<string, MethodInfo>();
            if (!table.TryGetValue(name, out MethodInfo method))
            {
                for (Type t = type; t != null && method == null; t = t.BaseType)
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1);
                table[name] = method;
            }
            return method;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine { owner = owner, routine = routine };
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.Log("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                coroutine.done = true;
                return coroutine;
            }
            Resume(coroutine);
            if (!coroutine.done) coroutines.Add(coroutine);
            return coroutine;
        }

        static bool Ready(Coroutine coroutine)
        {
            if (!coroutine.owner || !coroutine.owner.gameObject.activeInHierarchy)
            {
                coroutine.done = true;
                return false;
            }
            switch (coroutine.waitingFor)
            {
                case WaitForSeconds _: return Time.time >= coroutine.resumeAt - 1e-6;
                case Coroutine inner: return inner.done;
                default: return true;
            }
        }

        static void Resume(Coroutine coroutine)
        {
            try
            {
                if (!coroutine.routine.MoveNext())
                {
                    coroutine.done = true;
                    return;
                }
            }
            catch (Exception e)
            {
                coroutine.done = true;
                Debug.LogException(e);
                return;
            }
            coroutine.waitingFor = coroutine.routine.Current;
            if (coroutine.waitingFor is WaitForSeconds wait) coroutine.resumeAt = Time.time + wait.seconds;
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public static class Time
    {
        /// <summary>
        /// Time.deltaTime in this stub is always the fixed 1/30 second of one Step, unlike Unity,
        /// where it is the measured length of the last frame.
        /// </summary>
        public static float deltaTime { get { return EngineLoop.frameTime; } }
        public static float time { get; internal set; }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    /// <summary>Loads scenes from the table of builders that the player registers.</summary>
    public static class SceneManager
    {
        public static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
        static string pending;
        static Scene active;
        internal static bool loading;

        internal static void Reset() { pending = null; active = new Scene(); }

        public static Scene GetActiveScene() { return active; }

        /// <summary>Loads at the start of the next frame, as Unity does.</summary>
        public static void LoadScene(string sceneName)
        {
            // A scene missing from the table throws an ArgumentException here. Unity instead logs
            // an error that the scene could not be loaded.
            if (!sceneBuilders.ContainsKey(sceneName)) throw new ArgumentException("Scene '" + sceneName + "' is not in the scene table");
            pending = sceneName;
        }

        internal static void LoadPending()
        {
            if (pending == null) return;
            string sceneName = pending;
            pending = null;
            foreach (GameObject go in EngineLoop.objects.ToList())
                if (go && go.transform.parent == null && !go.dontDestroyOnLoad) go.DestroyNow();
            active = new Scene { name = sceneName };
            loading = true;
            try { sceneBuilders[sceneName](); }
            finally { loading = false; }
            foreach (GameObject go in EngineLoop.objects.ToList())
                if (go && go.transform.parent == null) EngineLoop.AwakeTree(go);
        }
    }
}
