using UnityEngine;

/// <summary>
/// Marks a prefab, or an instance made from it, as managed by ObjectPoolController. On an
/// instance it remembers the prefab it was made from, so the instance can go back to that pool.
/// </summary>
public class PoolableObject : MonoBehaviour
{
    /// <summary>
    /// The prefab this instance was made from; null on the prefab itself.
    /// </summary>
    public GameObject SourcePrefab { get; set; }

    /// <summary>
    /// True while the instance sits unused in its pool.
    /// </summary>
    public bool IsPooled { get; set; }
}
