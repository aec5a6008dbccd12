using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Reuses instances of often spawned prefabs (effects, trails) instead of creating and destroying
/// them. Destroy puts a pooled instance back, inactive, under PoolParent; Instantiate hands out a
/// pooled instance of the same prefab before it makes a new one. Objects that did not come from
/// the pool are destroyed normally.
/// </summary>
public static class ObjectPoolController
{
    /// <summary>
    /// Where unused instances are kept. Set once the UI root exists; until then they keep their
    /// parent.
    /// </summary>
    public static Transform PoolParent;

    private static readonly Dictionary<GameObject, Stack<GameObject>> Pools = new Dictionary<GameObject, Stack<GameObject>>();

    public static GameObject Instantiate(GameObject prefab)
    {
        Stack<GameObject> pool;
        if (Pools.TryGetValue(prefab, out pool))
        {
            while (pool.Count > 0)
            {
                GameObject pooled = pool.Pop();
                // An instance destroyed together with its parent while it was pooled is skipped.
                if (pooled == null)
                {
                    continue;
                }

                pooled.GetComponent<PoolableObject>().IsPooled = false;
                pooled.transform.parent = null;
                pooled.SetActive(true);
                return pooled;
            }
        }

        GameObject created = Object.Instantiate(prefab);
        PoolableObject poolable = created.GetComponent<PoolableObject>();
        if (poolable == null)
        {
            poolable = created.AddComponent<PoolableObject>();
        }
        poolable.SourcePrefab = prefab;
        poolable.IsPooled = false;
        return created;
    }

    public static void Destroy(GameObject obj)
    {
        if (obj == null)
        {
            return;
        }

        PoolableObject poolable = obj.GetComponent<PoolableObject>();
        if (poolable == null || poolable.SourcePrefab == null)
        {
            Object.Destroy(obj);
            return;
        }

        // A second Destroy of the same instance must not put it in the pool twice.
        if (poolable.IsPooled)
        {
            return;
        }

        obj.SetActive(false);
        if (PoolParent != null)
        {
            obj.transform.parent = PoolParent;
        }
        poolable.IsPooled = true;

        Stack<GameObject> pool;
        if (!Pools.TryGetValue(poolable.SourcePrefab, out pool))
        {
            pool = new Stack<GameObject>();
            Pools.Add(poolable.SourcePrefab, pool);
        }
        pool.Push(obj);
    }

    /// <summary>
    /// Makes one instance ahead of time and pools it, unless one is already waiting.
    /// </summary>
    public static void Preload(GameObject prefab)
    {
        Stack<GameObject> pool;
        if (Pools.TryGetValue(prefab, out pool) && pool.Count > 0)
        {
            return;
        }

        Destroy(Instantiate(prefab));
    }
}
