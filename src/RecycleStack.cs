using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Object pool: recycled objects are deactivated and kept, and RetrieveOrCreate hands one back
/// before instantiating anything new. Entries destroyed meanwhile (e.g. with their scene) are
/// skipped.
/// </summary>
public class RecycleStack
{
    private Stack<GameObject> pool = new Stack<GameObject>();

    public GameObject RetrieveOrCreate(GameObject a_prefab)
    {
        return RetrieveOrCreate(a_prefab, true);
    }

    /// <param name="a_active">False hands the object back inactive, so the caller can set it up
    /// before it wakes.</param>
    public GameObject RetrieveOrCreate(GameObject a_prefab, bool a_active)
    {
        while (pool.Count > 0)
        {
            GameObject recycled = pool.Pop();
            if (recycled != null)
            {
                recycled.SetActive(a_active);
                return recycled;
            }
        }

        GameObject created = (GameObject)Object.Instantiate(a_prefab);
        created.SetActive(a_active);
        return created;
    }

    public void Recycle(GameObject a_object)
    {
        a_object.SetActive(false);
        if (!pool.Contains(a_object))
        {
            pool.Push(a_object);
        }
    }

    /// <summary>
    /// Destroys the pooled (unused) objects and empties the pool.
    /// </summary>
    public void Clear()
    {
        while (pool.Count > 0)
        {
            GameObject pooled = pool.Pop();
            if (pooled != null)
            {
                Object.Destroy(pooled);
            }
        }
    }
}
