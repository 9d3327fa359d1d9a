/*
 * Runs a pickup spawn point: it builds its platform and effects, times respawns against
 * PhotonNetwork.time, and lets only the master client create or re-enable pickups. Created pickups
 * register back through AddToDictionaryIfNecessary, keyed by type, and later spawns reuse them.
 * Update drives the platform's progress bar and calls SpawnOrReEnable when the timer passes or,
 * for a flag point, when no flag is out or carried. Late joiners receive each spawner's timer and
 * the flag carrier through SendAllPickupSpawnerStatesToNewJoiner.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PickupSpawner : Photon.MonoBehaviour, IPunObservable
{
    /// <summary>
    /// Registry of live spawners, filled in Awake and emptied in OnDestroy, used to send every
    /// spawner's state to a new player.
    /// </summary>
    public static List<PickupSpawner> instances = new List<PickupSpawner>();
    public byte id
    {
        get;
        private set;
    }

    [SerializeField, Header("Prefabs")]
    private PickupPlatform spawnerPrefab;
    [SerializeField]
    private GameObject onSpawnCompletePFX;
    [SerializeField]
    private ParticleSystem pickupSpawnedIdlePFX;
    private ParticleSystem[] childIdlePFX;

    [Header("Tuning (Set both times to 0 for no/manual respawning)")]
    public Pickup.Types pickupOverride = Pickup.Types.None;

    private PickupPlatform spawnedSpawner;
    /// <summary>
    /// Absolute PhotonNetwork.time of the next spawn; 0 means nothing is pending, either because
    /// respawnDuration is 0 or because the spawn already fired.
    /// </summary>
    private double respawnTime;
    private float respawnDuration;
    private bool respawnTimeWrapsAround;
    /// <summary>
    /// Shared by all spawners: each Awake overwrites it with whether this client is master, and the
    /// late-join RPC sets it true.
    /// </summary>
    private static bool stateSyncedAcrossNetwork;
    /// <summary>
    /// Holds at most one pickup object per type, reused by SpawnOrReEnable.
    /// </summary>
    private Dictionary<Pickup.Types, Pickup> spawnedPickup = new Dictionary<Pickup.Types, Pickup>();
    internal bool hasSpawnedFlag;

    void Awake()
    {
        if (pickupOverride == Pickup.Types.Flag)
            respawnDuration = Variables.GetFloat("FlagSpawnTime");
        else
            respawnDuration = Variables.GetFloat("PickupRespawnTime");

        spawnedSpawner = Instantiate(spawnerPrefab.gameObject).GetComponent<PickupPlatform>();
        Helpers.ParentAndResetTransform(spawnedSpawner.transform, transform);

        if (onSpawnCompletePFX)
        {
            onSpawnCompletePFX = Instantiate(onSpawnCompletePFX, transform.position, transform.rotation, transform);
            onSpawnCompletePFX.SetActive(false);
        }

        if (pickupSpawnedIdlePFX)
        {
            pickupSpawnedIdlePFX = Instantiate(pickupSpawnedIdlePFX.gameObject, transform.position, transform.rotation, transform).GetComponent<ParticleSystem>();
            childIdlePFX = pickupSpawnedIdlePFX.GetComponentsInChildren<ParticleSystem>();
            SetIdlePFXEnabled(false);
        }

        SetNextSpawnTime();
        instances.Add(this);
        stateSyncedAcrossNetwork = PhotonNetwork.isMasterClient;
        // The byte id comes from the first instantiation data item and is passed to every pickup
        // this spawner creates.
        id = (byte)photonView.instantiationData[0];
    }

    public void SetIdlePFXEnabled(bool a_enabled)
    {
        if (childIdlePFX != null)
        {
            foreach (var childPFX in childIdlePFX)
            {
                ParticleSystem.EmissionModule emitterModule = childPFX.emission;
                emitterModule.enabled = a_enabled;
            }
        }
        if (pickupSpawnedIdlePFX != null)
        {
            ParticleSystem.EmissionModule emitterModule = pickupSpawnedIdlePFX.emission;
            emitterModule.enabled = a_enabled;
        }
    }

    private void SetNextSpawnTime()
    {
        if (respawnDuration == 0)
        {
            respawnTime = 0;
            return;
        }
        double currentTime = PhotonNetwork.time;
        // With M as Global.MAX_PHOTON_TIME, a duration of 30 at time M-10 gives respawnTime 20 and
        // sets the wrap flag, as the clock is treated as restarting from 0 after M.
        if (currentTime > Global.MAX_PHOTON_TIME - respawnDuration) // almost max uint, to account for wrap around.
        {
            respawnTime = currentTime - Global.MAX_PHOTON_TIME + respawnDuration;
            respawnTimeWrapsAround = true;
        }
        else
        {
            respawnTime = PhotonNetwork.time + respawnDuration;
            respawnTimeWrapsAround = false;
        }
    }

    private bool IsTimeGreaterThanRespawnTime()
    {
        if (!respawnTimeWrapsAround)
            return PhotonNetwork.time > respawnTime;
        else
            return PhotonNetwork.time > respawnTime && PhotonNetwork.time < respawnTime + 1000; // add 1000 in case time is a smaller value to check again
    }

    private void OnDestroy()
    {
        if (instances.Contains(this))
        {
            instances.Remove(this);
        }
    }

    void Update()
    {
        if (PhotonGameController.instance.isGameEnded) { return; }

        if (pickupOverride == Pickup.Types.Flag && hasSpawnedFlag)
        {
            // A flag point ignores the timer: the bar shows empty while the flag pickup is active
            // and full otherwise.
            if (spawnedPickup.ContainsKey(pickupOverride) && spawnedPickup[pickupOverride].gameObject.activeSelf)
            {
                spawnedSpawner.UpdateBar(0, 1.0f);
            }
            else
            {
                spawnedSpawner.UpdateBar(1, 1.0f);
                if (stateSyncedAcrossNetwork && Flag.playerHoldingFlag == null && !PhotonGameController.instance.isInPreGame)
                {
                    SpawnOrReEnable();
                }
            }
        }
        else if (respawnDuration == 0)
        {
            spawnedSpawner.UpdateBar(1, 1.0f);
        }
        else
        {
            spawnedSpawner.UpdateBar(respawnTime - PhotonNetwork.time, respawnDuration);

            // Zeroing respawnTime afterwards makes this fire once per timer; PickupCollected or
            // OnCountdownEnded starts the next one.
            if (respawnTime != 0 && IsTimeGreaterThanRespawnTime())
            {
                SpawnOrReEnable();
                respawnTime = 0;
            }
        }
    }

    void SpawnOrReEnable()
    {
        if (!PhotonNetwork.isMasterClient) { return; }

        if (PhotonGameController.instance.isInGameStartCountdown || PhotonGameController.instance.isInPreGame || PhotonGameController.instance.isInPreGameAlmostEnded) { return; }

        Pickup.Types type;
        if (pickupOverride != Pickup.Types.None)
            type = pickupOverride;
        else
            type = PickupStats.GetRandomPickupToSpawn();

        // The indexer below throws unless this type has an entry, so it relies on a newly
        // instantiated pickup registering itself through AddToDictionaryIfNecessary before that
        // line runs.
        if (!spawnedPickup.ContainsKey(type))
        {
            PickupStats.PickupInfo info = PickupStats.allPickupStats[type];
            GameObject pickupPrefabGO = PhotonNetwork.InstantiateSceneObject(info.prefabName, transform.position, Quaternion.identity, 0, new object[] { id, true });
            pickupPrefabGO.transform.parent = transform;
            pickupPrefabGO.transform.localPosition = Vector3.zero;
        }

        spawnedPickup[type].SetEnabled();
    }

    public void InitialSpawnPickups()
    {
        if (pickupOverride != Pickup.Types.None)
        {
            PickupStats.PickupInfo info = PickupStats.allPickupStats[pickupOverride];
            GameObject pickupPrefabGO = PhotonNetwork.InstantiateSceneObject(info.prefabName, transform.position, Quaternion.identity, 0, new object[] { id, false });
            pickupPrefabGO.transform.parent = transform;
            pickupPrefabGO.transform.localPosition = Vector3.zero;
        }
        else
        {
            float probabiltyInverse = 0f;
            foreach (KeyValuePair<Pickup.Types, PickupStats.PickupInfo> kvp in PickupStats.allPickupStats)
            {
                // Each value is compared with the previous entry's in enumeration order, so for
                // values 0.3, 0.3, 0.7 the first and third types are created and the second is
                // skipped.
                if (kvp.Value.spawnProbability - probabiltyInverse > 0.01f)
                {
                    GameObject spawnedPickup = PhotonNetwork.InstantiateSceneObject(kvp.Value.prefabName, transform.position, Quaternion.identity, 0, new object[] { id, false });
                    spawnedPickup.transform.parent = transform;
                    spawnedPickup.transform.localPosition = Vector3.zero;
                }
                probabiltyInverse = kvp.Value.spawnProbability;
            }
        }
    }

    public void AddToDictionaryIfNecessary(Pickup a_pickup)
    {
        // The first pickup stored for a type is kept; later ones of the same type are not stored.
        if (!spawnedPickup.ContainsKey(a_pickup.pickupType))
        {
            spawnedPickup.Add(a_pickup.pickupType, a_pickup);
        }
    }

    public void ShowSpawnPFX()
    {
        if (onSpawnCompletePFX)
        {
            // Deactivating first restarts the effect even if it is still active from the last
            // spawn.
            onSpawnCompletePFX.SetActive(false);
            onSpawnCompletePFX.SetActive(true);
        }
        SetIdlePFXEnabled(true);

        AudioController.Play("Pickup_Spawn", transform.position);
    }

    public void OnCountdownEnded()
    {
        List<Pickup> keys = new List<Pickup>(spawnedPickup.Values);
        for (var i = 0; i < keys.Count; i++)
        {
            keys[i].gameObject.SetActive(false);
        }

        // All stored pickups are hidden, then the timer restarts so the first spawn comes one
        // respawnDuration after the countdown.
        SetNextSpawnTime();

        PickupCollected();

        if (pickupOverride == Pickup.Types.Flag)
        {
            StartCoroutine(ShowFlagAlmostSpawnedPopupAfterDelay());
        }
    }

    IEnumerator ShowFlagAlmostSpawnedPopupAfterDelay()
    {
        int timeBeforeFlagToShowPopup = Variables.GetInt("TimeBeforeFlagToShowPopup");
        // For example, a 60 second flag time and a popup time of 10 show the warning 50 seconds
        // after the countdown ends.
        yield return new WaitForSeconds(respawnDuration - timeBeforeFlagToShowPopup);
        HUDManager.instance.teamFeed.ShowFlagAboutToSpawn(timeBeforeFlagToShowPopup);
    }

    public void PickupCollected()
    {
        SetNextSpawnTime();
        if (pickupSpawnedIdlePFX)
        {
            ParticleSystem.EmissionModule emitterModule = pickupSpawnedIdlePFX.emission;
            SetIdlePFXEnabled(false);
        }
    }

    public static void SendAllPickupSpawnerStatesToNewJoiner(PhotonPlayer a_newPlayer)
    {
        for (int i = 0; i < instances.Count; i++)
        {
            // Each spawner sends its absolute respawnTime and the flag carrier's PlayerId, or -1
            // when nobody holds the flag.
            instances[i].photonView.RPC("RpcPickupSpawnerUpdateNewJoiner", a_newPlayer,
                instances[i].respawnTime,
                Flag.playerHoldingFlag != null ? Flag.playerHoldingFlag.controller.PlayerId : -1);
        }
    }

    [PunRPC]
    public void RpcPickupSpawnerUpdateNewJoiner(double a_respawnTime, int a_playerIdHoldingFlag)
    {
        respawnTime = a_respawnTime;
        // Only the wrap branch of SetNextSpawnTime yields a value below respawnDuration, so this
        // recovers the wrap flag; a received 0 also sets it, but Update skips a zero respawnTime.
        respawnTimeWrapsAround = respawnTime < respawnDuration;
        if (a_playerIdHoldingFlag != -1)
        {
            // A known carrier id sets the carrier locally if none is set yet and activates its
            // flag; -1 treats the flag as dropped.
            if (Flag.playerHoldingFlag == null)
                Flag.LateJoinerSetFlagBearer(Controller.GetControllerFromIndex(a_playerIdHoldingFlag).controlledPlayer);
            Flag.playerHoldingFlag.RpcFlagActivate(0);
        }
        else
        {
            Flag.OnDropped();
        }
        stateSyncedAcrossNetwork = true;
    }

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info) { }
}
