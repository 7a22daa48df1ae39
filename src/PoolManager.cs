using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps inactive copies of prefabs to hand out, so that objects are not made while playing. It
/// belongs to the scene, so a new scene starts with no pools.
/// </summary>
public class PoolManager : MonoBehaviour
{
    private static PoolManager instance;
    private readonly Dictionary<GameObject, Queue<GameObject>> pools = new Dictionary<GameObject, Queue<GameObject>>();
    private readonly Dictionary<GameObject, GameObject> prefabOfCopy = new Dictionary<GameObject, GameObject>();

    public static PoolManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new GameObject("PoolManager").AddComponent<PoolManager>();
            }

            return instance;
        }
    }

    /// <summary>
    /// Adds count inactive copies of the prefab to its queue.
    /// </summary>
    public static void CreatePool(GameObject prefab, int count)
    {
        for (var i = 0; i < count; i++)
        {
            Instance.ReturnObjectToQueue(Instance.CreateCopy(prefab));
        }
    }

    /// <summary>
    /// Hands out a queued copy, or a new one when none is left, active and told it is reused.
    /// </summary>
    public static GameObject GetObject(GameObject prefab)
    {
        var queue = Instance.GetQueue(prefab);
        var pooledObject = queue.Count > 0 ? queue.Dequeue() : Instance.CreateCopy(prefab);
        pooledObject.SetActive(true);
        foreach (var poolObject in pooledObject.GetComponents<PoolObject>())
        {
            poolObject.Reactivated();
        }

        return pooledObject;
    }

    /// <summary>
    /// Deactivates the object and queues it again for its prefab; an object that no pool made is
    /// only deactivated.
    /// </summary>
    public void ReturnObjectToQueue(GameObject pooledObject)
    {
        pooledObject.SetActive(false);
        if (prefabOfCopy.TryGetValue(pooledObject, out var prefab))
        {
            GetQueue(prefab).Enqueue(pooledObject);
        }
    }

    private GameObject CreateCopy(GameObject prefab)
    {
        var copy = Instantiate(prefab);
        prefabOfCopy[copy] = prefab;
        return copy;
    }

    private Queue<GameObject> GetQueue(GameObject prefab)
    {
        if (!pools.TryGetValue(prefab, out var queue))
        {
            queue = new Queue<GameObject>();
            pools[prefab] = queue;
        }

        return queue;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }
}
