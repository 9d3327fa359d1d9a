/*
 * A short-lived networked trigger sphere spawned for a slam. It reads the owner's player ID from
 * the Photon instantiation data and finds that owner's controller, checking again each frame if it
 * is not there yet. It sizes the collider and effect from the owner's level and stuns the players
 * it touches. The owning client destroys it over the network after 0.1 seconds and, for non-bot
 * owners, reports the hit count to medals.
 */
using UnityEngine;

[RequireComponent(typeof(SphereCollider))]
public class Slam : SpawnedAbility
{
    const float m_lifeTime = 0.1f;

    private int m_ownerID;
    private PhotonView m_photonView;
    private Controller m_attachedController;

    private int playerHits;
    /// <summary>
    /// Stays at 1 until the owning controller is found, so stats read before then use the level 1
    /// row.
    /// </summary>
    private int level = 1;

    protected override void Awake()
    {
        base.Awake();

        PhotonView pv = gameObject.GetPhotonView();
        // Element 0 of the instantiation data is the owner's player ID, as SlamAbility passes it
        // when spawning.
        m_ownerID = (int)pv.instantiationData[0];

        m_photonView = GetComponent<PhotonView>();
        m_attachedController = Controller.GetControllerFromIndex(m_ownerID);

        if (m_attachedController)
        {
            level = m_attachedController.level;
        }
        else
        {
            StartCoroutine(DelayedSetController(m_ownerID));
        }
    }

    System.Collections.IEnumerator DelayedSetController(int a_playerId)
    {
        while (m_attachedController == null)
        {
            yield return null;
            m_attachedController = Controller.GetControllerFromIndex(a_playerId);
        }

        level = m_attachedController.level;
        // Start has already sized the collider for level 1 by the time this late lookup finishes,
        // so the radius is set again for the real level.
        GetComponent<SphereCollider>().radius = SlamAbilityStats.GetRadius(level);
    }

    protected override void Start()
    {
        base.Start();

        float radius = SlamAbilityStats.GetRadius(level);
        // The effect's scale is the radius times the art multiplier. For example, radius 3 with
        // multiplier 1.5 gives a scale of 4.5 on each axis.
        float pfxRadius = radius * SlamAbilityStats.GetArtRadiusMultiplier(level);
        // base.Start has already replaced m_pfxToSpawn with the spawned instance, so this scales
        // the copy and not the prefab.
        m_pfxToSpawn.transform.localScale = new Vector3(pfxRadius, pfxRadius, pfxRadius);
        GetComponent<SphereCollider>().radius = radius;
        
        CameraShake.instance.StartCameraShakeAtPosition("Slam", transform.position);

        // Only the Photon owner schedules the network destroy.
        if (m_photonView.isMine)
        {
            StartCoroutine(DestroyAfterTime(m_lifeTime));
        }

        // The NPC slam sound plays for everyone except the local human owner. It plays at the
        // owner's position, or here when the owner is unknown.
        if (m_attachedController == null || !m_attachedController.isMine || m_attachedController.isBot)
        {
             AudioController.Play("NPC_Slam", m_attachedController != null ? m_attachedController.transform.position : transform.position);
        }
    }

    System.Collections.IEnumerator DestroyAfterTime(float a_time)
    {
        yield return new WaitForSeconds(a_time);

        if (!m_attachedController.isBot)
            MedalsManager.instance.OnSlam(playerHits);

        PhotonNetwork.Destroy(gameObject);
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.layer == Global.CHARACTER_LAYER_INDEX && m_attachedController != null)
        {
            Player hitPlayer = other.GetComponent<Player>();
            if (hitPlayer != null)
            {
                // Each client resolves stuns only for players it owns, so a hit is applied once
                // rather than once per peer; the slam's owner still counts every hit.
                if (!hitPlayer.pv.isMine && !m_photonView.isMine)
                    return;

                if (hitPlayer.controller.PlayerId == m_ownerID)
                    return;

                // Teammates are spared only when teams are enabled.
                if (hitPlayer.controller.team == m_attachedController.team && GameModeManager.instance.teamsEnabled)
                    return;

                float baseStun = SlamAbilityStats.GetStunTime(level);
                // The meta level modifier is a percentage bonus: a 2 s base with modifier 25 gives
                // 2 + 2 × 0.01 × 25 = 2.5 s.
                float modifiedStun = baseStun + baseStun * 0.01f * m_attachedController.GetAbilityMetaLevelModifier(Warrior.Ability.EAbilityType.Slam);

                // Only the client that owns the hit player applies the stun.
                if (hitPlayer.pv.isMine)
                    hitPlayer.Stun(m_attachedController.controlledPlayer, modifiedStun);

                if (hitPlayer.pv.isMine && m_attachedController.isMine && !m_attachedController.isBot && !GameModeManager.instance.inTutorial)
                    AchievementManager.OnPlayerHitWithAbility(Warrior.Ability.EAbilityType.Slam);

                // Counted on every client that gets past the checks, but only the owner's count
                // reaches MedalsManager, from DestroyAfterTime.
                playerHits++;
            }
        }
    }
}
