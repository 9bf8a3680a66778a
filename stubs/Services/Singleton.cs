// Stands in for Stan's Assets' SA.Common.Pattern.Singleton<T> (Android Native / Google Play plug-ins),
// written for this project: the service's one instance, made on first use.
using UnityEngine;

namespace SA.Common.Pattern
{
    public abstract class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        static T instance;

        /// <summary>Made on first use on an object of its own that survives scene loads. The object is inactive,
        /// so Find, tags and the screen do not see it and it gets no messages; a fresh device (EngineLoop.Reset)
        /// drops it, so the next use makes a fresh service.</summary>
        public static T Instance
        {
            get
            {
                if (!HasInstance)
                {
                    var go = new GameObject(typeof(T).Name);
                    go.SetActive(false);
                    DontDestroyOnLoad(go);
                    instance = go.AddComponent<T>();
                }
                return instance;
            }
        }

        public static bool HasInstance
        {
            get { return instance != null && EngineLoop.objects.Contains(instance.gameObject); }
        }
    }
}
