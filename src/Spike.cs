using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One spike of a SpikeDrop trail, spawned over the network by its owner (see SpikeSkill) with
/// instantiation data { spawner's PlayerId, damage in percent of max health, lifetime in seconds }.
/// Every client keeps it in the SPIKE grid; a player who touches another side's spike takes the
/// damage and removes it (src/Player.cs).
/// </summary>
public class Spike : MonoBehaviour, LevelManager.IGridItem
{
    public static List<Spike> instances;

    public Controller spawner;
    public float damage;

    private LevelManager.GridCoords _gridCoords = new LevelManager.GridCoords();
    public LevelManager.GridCoords gridCoords { get { return _gridCoords; } }
    public Vector3 position { get { return transform.position; } }

    private PhotonView pv;

    void Awake()
    {
        pv = gameObject.GetPhotonView();
        object[] data = pv.instantiationData;
        spawner = Controller.GetControllerFromIndex((int)data[0]);
        damage = (float)data[1];

        if (instances == null)
        {
            instances = new List<Spike>();
        }
        instances.Add(this);

        // Spikes never move, so one grid placement is enough.
        LevelManager.UpdatePos(LevelManager.GridEntities.SPIKE, this);

        if (pv.isMine)
        {
            StartCoroutine(RemoveAfterTime((float)data[2]));
        }
    }

    System.Collections.IEnumerator RemoveAfterTime(float a_lifetime)
    {
        yield return new WaitForSeconds(a_lifetime);
        RemoveSpike();
    }

    /// <summary>
    /// Leaves the list and the grid at once and hides the spike; the owner also destroys it on
    /// every client.
    /// </summary>
    public void RemoveSpike()
    {
        if (!instances.Remove(this))
        {
            return;
        }

        LevelManager.RemoveEntity(LevelManager.GridEntities.SPIKE, this);
        gameObject.SetActive(false);

        if (pv.isMine)
        {
            PhotonNetwork.Destroy(gameObject);
        }
    }

    void OnDestroy()
    {
        if (instances != null && instances.Remove(this))
        {
            LevelManager.RemoveEntity(LevelManager.GridEntities.SPIKE, this);
        }
    }
}
