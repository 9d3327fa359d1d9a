/*
 * Base for networked, grid-placed entities that holds the spawned art, exposes position and grid
 * coordinates, and runs a two-step death flow over Photon. Any client calls
 * OwningPlayerCallOnDeath, which routes the report to the owner, or to the master client for scene
 * objects. The owner, guarded by isDead, then broadcasts RpcOnDeath to everyone.
 */
using UnityEngine;

public abstract class Blob : Photon.MonoBehaviour, LevelManager.IGridItem
{
    [SerializeField, Header("Prefab To Spawn")]
    private GameObject artPrefab;

    [Header("Size")]
    public float preScaleRadius = 1.1f;

    public ArtContainer artContainer { get; private set; }

    private LevelManager.GridCoords _gridCoords = new LevelManager.GridCoords();

    public PhotonView pv
    {
        get { return photonView; }
    }
    /// <summary>
    /// True on the owning client, and for every instance when not connected, so offline play treats
    /// all blobs as local.
    /// </summary>
    public bool isMine
    {
        get { return pv.isMine || !PhotonNetwork.connected; }
    }

    public bool isDead { get; protected set; }
    public abstract float scaledRadius { get; }

    public LevelManager.GridCoords gridCoords
    {
        get
        {
            return _gridCoords;
        }
    }

    public Vector3 position
    {
        get
        {
            return transform.position;
        }
    }

    protected virtual void Awake()
    {
        if (isMine)
        {
            isDead = false;
        }
    }

    /// <summary>
    /// The art is parented with worldPositionStays false, so it sits at the blob's local origin;
    /// subclasses do further setup in ArtContainerInitialised once artContainer is assigned.
    /// </summary>
    public void InitialiseArtContainer()
    {
        GameObject artGameObject = (GameObject)GameObject.Instantiate(artPrefab, transform, false);
        artContainer = artGameObject.GetComponent<ArtContainer>();

        ArtContainerInitialised();
    }

    protected virtual void ArtContainerInitialised()
    {

    }

    public void OwningPlayerCallOnDeath(int a_killerId, byte a_damageType, byte a_killerLevel)
    {
        PhotonPlayer owner = pv.owner;
        if (owner == null) // it's a scene object so see if owner has left. RPC doesn't allow a null PhotonPlayer
        {
            owner = PhotonNetwork.masterClient;
        }

        pv.RPC("RPCOwningPlayerOnDeath", owner, a_killerId, a_damageType, a_killerLevel);
        isDead = true;
    }

    [PunRPC]
    public virtual void RPCOwningPlayerOnDeath(int a_killerId, byte a_damageType, byte a_killerLevel)
    {
        if (!isDead)
        {
            isDead = true;
            pv.RPC("RpcOnDeath", PhotonTargets.All, a_killerId, a_damageType, a_killerLevel);
        }
    }

    [PunRPC]
    protected virtual void RpcOnDeath(int a_killerId, byte a_damageType, byte a_killerLevel)
    {
        isDead = true;
    }

    public virtual void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
    }
}
