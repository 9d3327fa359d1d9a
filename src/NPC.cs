/*
 * Pickup blob that keeps a static list of live instances, keeps its colour index in step over
 * Photon RPCs, and can be thrown along an arc away from a player. Awake registers the NPC and
 * reads its reward values from Variables. Start builds the art container, whose callback applies
 * the colour and places the NPC on the level grid. Colour changes go through RpcSetColorIdx on
 * every client, and a new joiner is sent each NPC's colour by SendAllNPCStatesToNewJoiner. Kills
 * are routed to the master client, which calls RPCOwningPlayerOnDeath to destroy the networked
 * object.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using UnityEngine.AI;

public class NPC : Blob
{
    // Since NPCs are able to move independently, I have a list of all the ones I spawn.
    // This was the easiest way to do so without having to wrry about FindObjectsOfType.

    public static List<NPC> instances = null;

    [Header("NPC Launch from player settings")]
    [SerializeField]
    private GameObject onHitGroundPFX;


    [SerializeField]
    private float minAnimIdleSpeed;
    [SerializeField]
    private float maxAnimIdleSpeed;
    internal int xpGain;
    internal float healthGain;

    public int colorIdx { get; private set; }
    public override float scaledRadius { get { return 0.0f; } }

    public Transform transform;
    private byte scoreGain;
    internal bool canBeAbsorbed = true;
    /// <summary>
    /// Countdown in seconds; it starts at -1, and Update only counts it down while it is positive.
    /// </summary>
    private float survivalTime = -1.0f;

    protected override void Awake()
    {
        base.Awake();

        transform = gameObject.transform;
        if (instances == null)
        {
            instances = new List<NPC>();
        }
        instances.Add(this);
        // Kinematic, so physics never moves it; the position is set directly, as in
        // LaunchFromPlayerCoroutine.
        Rigidbody rigidbody = gameObject.AddComponent<Rigidbody>();
        rigidbody.isKinematic = true;

        // A non-zero value set before Awake is kept; only zero falls back to the PipXP variable.
        if (xpGain == 0)
        {
            xpGain = Variables.GetInt("PipXP");
        }

        // Cast to byte, so values above 255 wrap.
        scoreGain = (byte)Variables.GetInt("PipScore");
        healthGain = Variables.GetFloat("PipHealthGain");
    }

    private void Start()
    {
        InitialiseArtContainer();
        // Each NPC gets its own idle animation speed between the two serialized bounds.
        artContainer.npcAnimator.speed = UnityEngine.Random.Range(minAnimIdleSpeed, maxAnimIdleSpeed);
    }

    protected override void ArtContainerInitialised()
    {
        base.ArtContainerInitialised();
        UpdateBlobColor();
        LevelManager.UpdatePos(LevelManager.GridEntities.NPC, this);
    }

    private void UpdateBlobColor()
    {
        // An out-of-range index leaves the material unchanged, whereas SpawnDeathParticles and
        // RpcSpawnOnHitGroundPFX index colours without this check.
        if (colorIdx < Global.settings.colours.Length)
        {
            UnlockableColour colourSet = Global.settings.colours[colorIdx];
            // Random.value picks a point between the set's min and max, so two NPCs with the same
            // index can differ slightly.
            Color colour = Color.Lerp(colourSet.pfxColourMin, colourSet.pfxColourMax, Random.value);
            artContainer.SwapMaterialNPC(colour);
        }
    }

    protected void Update()
    {
        float dt = Time.deltaTime;

        // Only the master runs the survival timer, so the death call is made once rather than once
        // per client.
        if (PhotonNetwork.isMasterClient)
        {
            if (!isDead)
            {
                if (survivalTime > 0.0f)
                {
                    survivalTime -= dt;
                    if (survivalTime < 0.0f)
                    {
                        RPCOwningPlayerOnDeath(-1, 0, 0);
                    }
                }
            }
        }
    }

    public void SetRandomColor()
    {
        // The integer overload excludes the upper bound, so highestRandomNPCColour itself is never
        // picked.
        int colorIdx = UnityEngine.Random.Range(0, Global.settings.highestRandomNPCColour);
        // Targets All, so the sender also applies the index through the RPC.
        pv.RPC("RpcSetColorIdx", PhotonTargets.All, colorIdx);
    }

    public void SetColorIdx(int a_colorIdx)
    {
        pv.RPC("RpcSetColorIdx", PhotonTargets.All, a_colorIdx);
    }

    [PunRPC]
    void RpcSetColorIdx(int a_colorIdx)
    {
        colorIdx = a_colorIdx;

        if (artContainer != null)
        {
            UpdateBlobColor();
        }
    }

    public void KillOnMasterClient(int a_killerId)
    {
        // A non-master caller plays the death effects locally at once and then asks the master to
        // kill; the master skips the local call.
        if (!PhotonNetwork.isMasterClient)
        {
            RpcOnDeath(a_killerId, 0, 0);
        }
        pv.RPC("RpcKillOnMasterClient", PhotonTargets.MasterClient, a_killerId, (byte)0, (byte)0);
    }

    [PunRPC]
    void RpcKillOnMasterClient(int a_killerId, byte a_damageType, byte a_killerLevel)
    {
        RPCOwningPlayerOnDeath(a_killerId, a_damageType, a_killerLevel);
    }

    public void SpawnDeathParticles()
    {
        UnlockableColour colourSet = Global.settings.colours[colorIdx];
        artContainer.SpawnDeathParticles(colourSet);
    }

    public void LaunchFromPlayer(Player a_player, float a_radius, bool a_onlySpawnBehind)
    {
        canBeAbsorbed = false;
        Vector3 endPoint;

        if (a_onlySpawnBehind)
        {
            Vector2 randCircle = UnityEngine.Random.insideUnitCircle;
            Vector3 offset = new Vector3(randCircle.x, 0.0f, randCircle.y) * a_radius;

            // An offset pointing along the player's facing is flipped: with forward (0,0,1) and
            // offset (0.3,0,0.5), the dot is 0.5, so the endpoint is the position minus the offset
            // and its z drops by 0.5.
            if (Vector3.Dot(offset, a_player.transform.forward) > 0.0f)
            {
                endPoint = this.transform.position - offset;
            }
            else
            {
                endPoint = this.transform.position + offset;
            }
        }
        else
        {
            Vector2 randCircle = UnityEngine.Random.insideUnitCircle;
            endPoint = this.transform.position + new Vector3(randCircle.x, 0.0f, randCircle.y) * a_radius;
        }


        // The endpoint is chosen once on the caller and sent as three floats, so every client
        // animates towards the same spot.
        pv.RPC("RpcLaunchFromPlayerCoroutine", PhotonTargets.All, endPoint.x, endPoint.y, endPoint.z);
    }

    [PunRPC]
    void RpcLaunchFromPlayerCoroutine(float a_endPointX, float a_endPointY, float a_endPointZ)
    {
        StartCoroutine(LaunchFromPlayerCoroutine(new Vector3(a_endPointX, a_endPointY, a_endPointZ)));
    }

    IEnumerator LaunchFromPlayerCoroutine(Vector3 a_endPoint)
    {
        // From here on, the NPC's rewards use the dead-player pip values.
        xpGain = Variables.GetInt("DeadPlayerPipXP");
        healthGain = Variables.GetFloat("DeadPlayerPipHealth");
        float duration = Variables.GetFloat("NPCLaunchFromPlayerDuration");
        float launchHeight = Variables.GetFloat("NPCLaunchFromPlayerHeight");

        Vector3 startPos = transform.position;
        // Captured on the first frame past the midpoint, so the descent starts from the height the
        // ascent actually reached.
        float? endHeight = null;

        for (float t = 0; t < duration; t += Time.deltaTime)
        {
            Vector3 originalPosition = Vector3.Lerp(startPos, a_endPoint, t / duration);

            float height;
            if (t < duration / 2.0f)
            {
                // Mathf.Lerp clamps its factor to 1: with duration 2, the factor t*2 reaches 1 at
                // t = 0.5, so the peak is held from then until the midpoint at t = 1.
                height = Mathf.Lerp(startPos.y, launchHeight, t * 2.0f);
            }
            else
            {
                if (!endHeight.HasValue)
                {
                    endHeight = transform.position.y;
                }
                // Maps the second half to 0..1; at t = 0.75·duration the factor is 0.5, halfway
                // from endHeight to y = 0.
                height = Mathf.Lerp(endHeight.Value, 0.0f, (t / duration - 0.5f) * 2.0f);
            }

            transform.position = new Vector3(originalPosition.x, height, originalPosition.z);

            yield return null;
        }

        // Snaps to the exact endpoint, including its y, because the loop stops before t reaches
        // duration.
        transform.position = a_endPoint;

        NavMeshHit hit;
        // Only the owner checks this; with no NavMesh point within 0.2 units, the NPC is destroyed
        // over the network instead of landing.
        if (isMine && !NavMesh.SamplePosition(transform.position, out hit, 0.2f, NavMesh.AllAreas))
        {
            PhotonNetwork.Destroy(gameObject);
            yield break;
        }
        // Called directly rather than sent as an RPC, so each client runs it when its own copy of
        // the coroutine ends.
        RpcSpawnOnHitGroundPFX();
        canBeAbsorbed = true;
    }

    [PunRPC]
    void RpcSpawnOnHitGroundPFX()
    {
        LevelManager.UpdatePos(LevelManager.GridEntities.NPC, this);

        if (onHitGroundPFX && artContainer)
        {
            artContainer.SpawnColouredParticle(onHitGroundPFX, Global.settings.colours[colorIdx]);
        }
    }

    public void OnDestroy()
    {
        if (instances.Contains(this))
        {
            instances.Remove(this);
        }
        // Also removes the NPC from the level grid, matching the UpdatePos calls made when it was
        // placed or landed.
        LevelManager.RemoveEntity(LevelManager.GridEntities.NPC, this);
    }

    #region Rpcs
    public static void SendAllNPCStatesToNewJoiner(PhotonPlayer a_newPlayer)
    {
        if (instances == null)
        {
            return;
        }

        for (int i = 0; i < instances.Count; ++i)
        {
            // Sent only to the joining player, with colorIdx narrowed to a byte.
            instances[i].pv.RPC("RpcSendStateToNewJoiner", a_newPlayer, (byte)instances[i].colorIdx);
        }
    }

    [PunRPC]
    void RpcSendStateToNewJoiner(byte a_colorIdx)
    {
        RpcSetColorIdx(a_colorIdx);
    }

    [PunRPC]
    public override void RPCOwningPlayerOnDeath(int a_killerId, byte a_damageType, byte a_killerLevel)
    {
        base.RPCOwningPlayerOnDeath(a_killerId, a_damageType, a_killerLevel);

        instances.Remove(this);
        PhotonNetwork.Destroy(photonView);
    }

    [PunRPC]
    protected override void RpcOnDeath(int a_killerId, byte a_damageType, byte a_killerLevel)
    {
        base.RpcOnDeath(a_killerId, a_damageType, a_killerLevel);

        // canBeAbsorbed is false during a launch, so a kill mid-flight grants no score, sound or
        // particles.
        if (canBeAbsorbed)
        {
            if (artContainer != null)
            {
                SpawnDeathParticles();
            }
            Controller controller = Controller.GetControllerFromIndex(a_killerId);
            if (controller != null)
            {
                controller.AddScore(scoreGain);
                controller.PlayAudio("Pickup", "Pickup_NPC", "Pickup_NPC", transform);
            }
            else
            {
                // Runs on CoroutineManager so that it can outlive this object; it retries once per
                // second until the killer's controller exists and then adds the score once.
                CoroutineManager.instance.StartCoroutine(OnDeathToPlayerDelayed(a_killerId));
            }
        }
    }

    IEnumerator OnDeathToPlayerDelayed(int a_killerId)
    {
        var wait = new WaitForSeconds(1.0f);
        while (true)
        {
            yield return wait;

            Controller controller = Controller.GetControllerFromIndex(a_killerId);
            if (controller != null)
            {
                controller.AddScore(scoreGain);
                break;
            }
        }
    }


    #endregion
}
