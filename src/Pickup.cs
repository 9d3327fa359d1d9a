/*
 * Base for networked collectable items. On creation a pickup joins a static list and looks up its
 * name, sprite and prefab from the stats table by its type. It then finds the spawner whose id
 * came in the instantiation data and registers in the level grid. State changes travel as RPCs to
 * all clients: enabling reactivates the pickup, and collecting hides it and notifies the spawner.
 * Timestamps let the earliest collection win when clients race. Whether the GameObject is active
 * serves as the alive/dead state, and this is replayed to late joiners.
 */
using System.Collections.Generic;
using UnityEngine;

public class Pickup : Photon.MonoBehaviour, LevelManager.IGridItem
{
    #region Inspector Variables
    [SerializeField, HeaderAttribute("Prefab To Spawn")]
    private GameObject                  artPrefab;
    [SerializeField]
    private GameObject                  onCollectedPFX;
    #endregion

    #region IGridItem Implementation
    private LevelManager.GridCoords _gridCoords = new LevelManager.GridCoords();

    public LevelManager.GridCoords gridCoords { get { return _gridCoords; } }
	public Vector3 position { get { return transform.position; } }
    #endregion

    #region Instances List
    /// <summary>
    /// Added in Awake and removed in OnDestroy; walked by SendAllPickupsStatesToNewJoiner.
    /// </summary>
    public static List<Pickup>              instances = new List<Pickup>();
    #endregion

    #region Enums
    public enum Types
    {
        None = -1,

        HealthSmall = 0,
        HealthMedium,
        HealthLarge,

        Bomb,
        Flag,
        Charge,

        Total
    }
    #endregion

    #region Properties
    public virtual Types pickupType { get { return Types.None; } }
    /// <summary>
    /// An inactive GameObject counts as collected or not yet enabled.
    /// </summary>
    public bool isDead { get { return !gameObject.activeSelf; } }
    public string pickupName { get; private set; }
    public Sprite sprite { get; private set; }
    public string prefabName { get; private set; }	// this is what gets passed to PhotonNetwork.Instantiate so have to fully specify path Assets/Resources/etc
    public PhotonView pv { get { return photonView; } }
    #endregion
    
    private PickupSpawner               spawner;
    private Controller                  lastCollectingPlayer;
    /// <summary>
    /// -1 means uncollected. Holds the network time of the winning collection until
    /// RpcPickupSetEnabled resets it.
    /// </summary>
    internal double                     collectedTime                   = -1;
       
    #region Awake
    protected virtual void Awake()
    {
        instances.Add(this);
		
        // save basic pickup info associated with this class (obtained from static static prefab)
        PickupStats.PickupInfo info = PickupStats.allPickupStats[pickupType];
        pickupName = info.name;
        sprite = Resources.Load<Sprite>(info.spriteName);
        prefabName = info.prefabName;

        // id for findidng spawner
        byte spawnerId = (byte)photonView.instantiationData[0];

        // find the spawner that created me
        for (int i = 0; i < PickupSpawner.instances.Count; ++i)
        {
            if (PickupSpawner.instances[i].id == spawnerId)
            {
                spawner = PickupSpawner.instances[i];
            }
        }

        if (spawner == null)
        {
            throw new UnityException("Pickup '" + gameObject.name + "' could not find PickupSpawner id '" + spawnerId + "'");
        }

        // register in list
        spawner.AddToDictionaryIfNecessary(this);
    }
    #endregion

    #region Start
    protected virtual void Start()
    {
        InitialiseArtContainer();
		
		// add to in level manager...
		LevelManager.UpdatePos(LevelManager.GridEntities.PICKUP, this);

        // If not enabled, disable by default
        if (!(bool)photonView.instantiationData[1])
        {
            gameObject.SetActive(false);
        }
    }
    #endregion
       
    #region OnDestroy
    void OnDestroy()
    {
        if (instances.Contains(this))
        {
            instances.Remove(this);
        }

		LevelManager.RemoveEntity(LevelManager.GridEntities.PICKUP, this);
    }
    #endregion

    #region SetEnabled
    public void SetEnabled()
    {
        // Goes to all clients including this one, so the local copy is activated by the same RPC
        // path.
        pv.RPC("RpcPickupSetEnabled", PhotonTargets.All);
    }
    #endregion

    #region RpcPickupSetEnabled
    [PunRPC]
    protected virtual void RpcPickupSetEnabled()
    {
        gameObject.SetActive(true);
        collectedTime = -1;

        spawner.ShowSpawnPFX();
        // The flag-spawned feed message is shown once per spawner, guarded by hasSpawnedFlag.
        if (!spawner.hasSpawnedFlag && spawner.pickupOverride == Types.Flag)
        {
            spawner.hasSpawnedFlag = true;
            HUDManager.instance.teamFeed.ShowFlagSpawned();
        }
    }
    #endregion

    #region InitialiseArtContainer
    protected void InitialiseArtContainer()
    {
        // The art is parented to this pickup with its local transform kept (worldPositionStays
        // false), then the subclass hook runs.
        GameObject artGO = Instantiate(artPrefab, transform, false);

        ArtContainerInitialised();
    }
    #endregion

    #region ArtContainerInitialised
    //! Called when the ArtContainer belonging to this object has been initialised
    protected virtual void ArtContainerInitialised() {}
    #endregion

    #region SendAllPickupsStatesToNewJoiner
    public static void SendAllPickupsStatesToNewJoiner(PhotonPlayer a_newPlayer)
    {
        for (int i = 0; i < instances.Count; ++i)
        {
            // Targets only the new player, sending each pickup's current active state.
            instances[i].pv.RPC("RpcPickupSendStateToNewJoiner", a_newPlayer, instances[i].isDead);
        }
    }
    #endregion

    #region RpcPickupSendStateToNewJoiner
    [PunRPC]
    protected virtual void RpcPickupSendStateToNewJoiner(bool a_isDead)
    {
        gameObject.SetActive(!a_isDead);
    }
    #endregion

    #region Collect
    public void Collect(Controller a_collectingPlayer)
    {
        // Does nothing when already inactive locally. Otherwise every client receives the
        // collector id and the network time of the claim.
        if (!isDead)
        {
            pv.RPC("RpcOnCollected", PhotonTargets.All, a_collectingPlayer.PlayerId, PhotonNetwork.time);
        }
    }
    #endregion

    #region RpcOnCollected
    [PunRPC]
    protected virtual void RpcOnCollected(int a_collectingPlayerId, double a_collectedTime)
    {
        // A later claim is rejected once one is recorded. For example, with 100.2 stored, 100.5 is
        // ignored, while 100.1 replaces it and clears the pickup from the earlier collector.
        if (collectedTime < a_collectedTime && collectedTime > 0)
        {
            return;
        }

        // if we've already collected...
        if (collectedTime > 0)
        {
            // ... remove our collection from the last player
            lastCollectingPlayer.ClearPickup();
        }

        // ... update time
        collectedTime = a_collectedTime;
        lastCollectingPlayer = Controller.GetControllerFromIndex(a_collectingPlayerId);

        gameObject.SetActive(false);

        // The spawner is told after hiding, so it sees this pickup as dead.
        if (spawner != null)
        {
            spawner.PickupCollected();
        }

        SpawnDeathParticles();
    }
    #endregion

    #region SpawnDeathParticles
    public void SpawnDeathParticles()
    {
        if (onCollectedPFX)
        {
            GameObject go = Instantiate(onCollectedPFX, transform.position, Quaternion.identity);
            // The particle instance is destroyed after five seconds.
            Destroy(go, 5.0f);
        }
    }
    #endregion

    #region OnPhotonSerializeView
    public virtual void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info) {}
    #endregion
}
