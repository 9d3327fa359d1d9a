/*
 * Base for spawned ability objects. Each instance adds itself to a shared static list on Awake and
 * removes itself on destroy. On Start it swaps the serialized effect prefab for a copy spawned at
 * this object's position and rotation.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class SpawnedAbility : MonoBehaviour
{
    [SerializeField]
    protected GameObject m_pfxToSpawn;
    
    public static List<SpawnedAbility> instances;

    /// <summary>
    /// Subclass overrides call this base method so the object is still registered.
    /// </summary>
    protected virtual void Awake() {
        if (instances == null)
        {
            instances = new List<SpawnedAbility>();
        }

        instances.Add(this);
    }

    protected virtual void Start() {
        if (m_pfxToSpawn != null)
        {
            // From here on m_pfxToSpawn refers to the scene instance, which subclasses such as
            // Slam then resize.
            m_pfxToSpawn = (GameObject)Instantiate(m_pfxToSpawn, transform.position, transform.rotation);
        }
    }

    protected virtual void OnDestroy()
    {
        instances.Remove(this);
    }
}
