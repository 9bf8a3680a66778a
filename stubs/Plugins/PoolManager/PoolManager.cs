// Stands in for PoolManager (PathologicalGames), written for this project: a pool is made on first use, as the
// scenes' pool objects would be there; Spawn clones the prefab of that name from Resources (the prefab table)
// under the pool, or reuses a despawned one; Despawn deactivates an instance and keeps it for the next Spawn.
using System.Collections.Generic;
using UnityEngine;

namespace PathologicalGames
{
    public static class PoolManager
    {
        public static readonly SpawnPoolsDict Pools = new SpawnPoolsDict();
    }

    public class SpawnPoolsDict
    {
        readonly Dictionary<string, SpawnPool> pools = new Dictionary<string, SpawnPool>();

        /// <summary>The pool of that name; a new pool object (a root of the scene) when there is none in the scene.</summary>
        public SpawnPool this[string key]
        {
            get
            {
                if (!pools.TryGetValue(key, out SpawnPool pool) || !pool || !EngineLoop.objects.Contains(pool.gameObject))
                    pools[key] = pool = new GameObject(key).AddComponent<SpawnPool>();
                return pool;
            }
        }

        /// <summary>Destroys the pool object with the instances under it and forgets the pool.</summary>
        public bool Destroy(string poolName)
        {
            if (!pools.TryGetValue(poolName, out SpawnPool pool)) return false;
            pools.Remove(poolName);
            if (pool) UnityEngine.Object.Destroy(pool.gameObject);
            return true;
        }
    }

    public class SpawnPool : MonoBehaviour
    {
        readonly Dictionary<Transform, string> spawned = new Dictionary<Transform, string>();
        readonly Dictionary<string, List<Transform>> despawned = new Dictionary<string, List<Transform>>();
        readonly Dictionary<string, int> made = new Dictionary<string, int>();

        /// <summary>An instance of the prefab, active, under the pool at the pool's position (named as PoolManager does: "card(Clone)001").</summary>
        public Transform Spawn(string prefabName)
        {
            Transform instance = null;
            if (despawned.TryGetValue(prefabName, out List<Transform> idle))
            {
                idle.RemoveAll(t => !t);
                if (idle.Count > 0)
                {
                    instance = idle[0];
                    idle.RemoveAt(0);
                }
            }
            if (instance == null)
            {
                var prefab = (GameObject)Resources.Load(prefabName);
                instance = Instantiate(prefab).transform;
                made.TryGetValue(prefabName, out int count);
                made[prefabName] = ++count;
                instance.name += count.ToString("#000");
            }
            instance.parent = transform;
            instance.position = transform.position;
            instance.localRotation = Quaternion.Euler(Vector3.zero);
            instance.gameObject.SetActive(true);
            spawned[instance] = prefabName;
            return instance;
        }

        public void Despawn(Transform instance)
        {
            if (!instance || !spawned.TryGetValue(instance, out string prefabName))
            {
                Debug.Log("SpawnPool " + name + ": " + instance + " is not an active instance of this pool");
                return;
            }
            spawned.Remove(instance);
            if (!despawned.ContainsKey(prefabName)) despawned[prefabName] = new List<Transform>();
            despawned[prefabName].Add(instance);
            instance.gameObject.SetActive(false);
        }

        public void Despawn(Transform instance, Transform parent)
        {
            instance.parent = parent;
            Despawn(instance);
        }
    }
}
