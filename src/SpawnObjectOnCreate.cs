/*
 * Instantiates one prefab under a parent when the object wakes, either at once or after a delay,
 * and remembers it. Spawn refuses a second copy and returns null in that case.
 * GetSpawnedObjectOrSpawnIfNotYetSpawned can spawn early, and a delayed Spawn that runs afterwards
 * then returns null.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SpawnObjectOnCreate : MonoBehaviour 
{
    public GameObject prefab;
    public Transform parent;
    public float delay = -1.0f;
    internal GameObject spawnedObject;
    public bool useParentLayer;

    void Awake()
    {
        if (this.delay <= 0.0f)
        {
            Spawn();
        }
        else
        {
            StartCoroutine(DelayedSpawn());
        }
    }

    IEnumerator DelayedSpawn()
    {
        yield return new WaitForSeconds(this.delay);

        Spawn();
    }

    public GameObject GetSpawnedObjectOrSpawnIfNotYetSpawned()
    {
        if(spawnedObject)
        {
            return spawnedObject;
        }
        else
        {
            return Spawn();
        }
    }

	public GameObject Spawn() 
    {
        if (this.spawnedObject != null)
        {
            return null;
        }

        this.spawnedObject = Instantiate(prefab, parent);
        // With useParentLayer set, the copy takes the parent's layer, so parent must be assigned.
        if( useParentLayer && (this.spawnedObject != null) )
        {
            Helpers.SetLayerRecursively(this.spawnedObject,
                this.parent.gameObject.layer);
        }

        return this.spawnedObject;
	}
}
