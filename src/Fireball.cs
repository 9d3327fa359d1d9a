/*
 * Drives a networked fireball projectile. Awake registers it in a static list and resolves the
 * owner's controller from the first instantiation data item, polling each frame if that controller
 * is not there yet; the owner's level then selects the stat row. Update moves it forward each
 * frame, sphere-casting for characters and raycasting for walls over that step. On a valid hit it
 * deactivates, applies damage on the hit player's own client and has the owning client schedule
 * the network destroy; otherwise DestroyAfterTime removes it once its lifetime runs out.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Fireball : Photon.MonoBehaviour
{
    /// <summary>
    /// Shared by all fireballs: created by the first Awake and pruned in OnDestroy.
    /// </summary>
    public static List<Fireball> instances;

    [SerializeField] private GameObject m_castPFX;
    [SerializeField] private GameObject m_destroyPFX;
    
    private int level = 1;
    private bool m_isDead;
    
    private int m_ownerID;
    private Controller m_controller;

    private void Awake()
    {
        if (instances == null)
            instances = new List<Fireball>();
        
        instances.Add(this);
        
        // The first instantiation data item is the owning controller's index.
        m_ownerID = (int) photonView.instantiationData[0];
        m_controller = Controller.GetControllerFromIndex(m_ownerID);
        if (m_controller)
        {
            level = m_controller.level;
        }
        else
        {
            StartCoroutine(DelayedSetController(m_ownerID));
        }
    }

    /// <summary>
    /// Polls the controller lookup once per frame with the stored owner ID; level stays 1 and
    /// Update does nothing until it resolves.
    /// </summary>
    IEnumerator DelayedSetController(int a_playerId)
    {
        while (m_controller == null)
        {
            yield return null;
            m_controller = Controller.GetControllerFromIndex(m_ownerID);
        }
        level = m_controller.level;
    }

    private void OnDestroy()
    {
        instances.Remove(this);
    }
    
    // Use this for initialization
    void Start ()
    {
	    // The controller may not have resolved yet, so Start falls back to the NPC sound and the current level.
	    if (m_controller != null && m_controller.isMine && !m_controller.isBot)
        {
            AudioController.Play("Player_Ability_Fireball_Fire");
        }
        else
        {
            AudioController.Play("NPC_Ability_Fireball_Fire", transform.position);
        }
        
        m_isDead = false;
        
        // Lifetime is in seconds, since it is passed to WaitForSeconds.
        StartCoroutine("DestroyAfterTime", FireballAbilityStats.GetLifeTime(level));
    }

    /// <summary>
    /// Hit, wall and destroy paths all pass through here, so the destroy effect and camera shake
    /// play where the fireball ended.
    /// </summary>
    void OnDisable()
    {
        SpawnDestroyPFX();
        CameraShake.instance.StartCameraShakeAtPosition("Fireball", transform.position);
    }

    IEnumerator DestroyAfterTime(float a_time)
    {
        yield return new WaitForSeconds(a_time);
        // Only the owning client issues the network destroy; the other copies go when that destroy
        // reaches them.
        if (photonView.isMine) PhotonNetwork.Destroy(gameObject);
    }
	
	// Update is called once per frame
	void Update ()
	{
	    // The fireball waits for the owner's controller, which its hits need.
	    if (m_isDead || m_controller == null)
	        return;
        
	    // Move forwards.
	    float dist = FireballAbilityStats.GetSpeed(level) * Time.deltaTime;

	    // The character layer is the player query; triggers included so player trigger colliders count.
	    RaycastHit[] hits = Physics.SphereCastAll(transform.position, FireballAbilityStats.GetRadius(level), transform.forward, dist, Global.CHARACTER_LAYER, QueryTriggerInteraction.Collide);
	    // The first player in the array that passes the checks is the one struck, and
	    // SphereCastAll does not sort hits by distance.
	    for (int i = 0; i < hits.Length; ++i)
	    {
		    Player player = hits[i].collider.GetComponent<Player>();
		    if (player != null)
		    {
				// The owner is never hit, and teammates are skipped only when the game mode has
				// teams on.
				if (player.controller.PlayerId == m_ownerID)
					continue;
				if (GameModeManager.instance.teamsEnabled && player.controller.team == m_controller.team)
					continue;

				// Marked dead first so no later frame on this client can score a second hit.
				m_isDead = true;

				if (m_controller.isMine && !m_controller.isBot)
				{
					AudioController.Play("Player_Ability_Fireball_Impact", transform.position);
				}
				else
				{
					AudioController.Play("NPC_Ability_Fireball_Impact", transform.position);
				}
                
			    // Damage is applied only on the client that owns the hit player, so each hit
			    // counts once. Example: base damage 20 with a meta modifier of 15 gives 20 × 1.15
			    // = 23.
			    if (player.isMine)
			    {
				    float damage = FireballAbilityStats.GetDamage(level) * (1f + 0.01f * m_controller.GetAbilityMetaLevelModifier(Warrior.Ability.EAbilityType.Fireball));
				    player.TakeDamage(damage, m_controller, Player.DamageTypes.Fireball);
			    }
			    // Deactivating hides it on this client right away; the owner still keeps the
			    // networked object for 5 seconds before destroying it.
			    gameObject.SetActive(false);
			    if (photonView.isMine)
			    {
				    if (!m_controller.isBot && !GameModeManager.instance.inTutorial) AchievementManager.OnPlayerHitWithAbility(Warrior.Ability.EAbilityType.Fireball);
				    DelayedDestroyManager.instance.NetworkDestroyAfterDelay(gameObject, 5f);
			    }
			    return;
		    }
	    }
	    
	    // Walls are tested only after characters, with a thin ray rather than the sphere, so a
	    // player and a wall in the same step count as a player hit.
	    if (Physics.Raycast(transform.position, transform.forward, dist, Global.WALL_LAYER | Global.ONE_SIDED_WALL, QueryTriggerInteraction.Ignore))
	    {
		    gameObject.SetActive(false);
		    if (photonView.isMine) DelayedDestroyManager.instance.NetworkDestroyAfterDelay(gameObject, 5f);
	    }

	    // Speed is per second, scaled by Time.deltaTime above; after a wall hit the object is
	    // already inactive, so Update will not run again.
	    transform.position = transform.position + transform.forward * dist;
	}

    private void SpawnDestroyPFX()
    {
        if (m_destroyPFX == null)
            return;

        Instantiate(m_destroyPFX, transform.position, transform.rotation);
    }
    
    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
    }
}
