/*
 * Runs a networked chain hook that flies forward from its thrower at throw distance divided by
 * duration per second. It turns back on hitting a wall or passing its throw distance, and on the
 * return leg drags any caught player along until it is within the stop-returning radius. Only the
 * owning client looks for players, then broadcasts RpcHitPlayer with the network time so every
 * client attaches the same target. The caught player's input and network transform sync stay off
 * until OnReturnWithHitPlayer, or the thrower's loss, restores them. Every frame it moves, Update
 * also stretches, turns and retiles the chain between the head and the thrower.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Hook : Photon.MonoBehaviour
{
    /// <summary>
    /// Shared by all hooks: created by the first Awake and pruned in OnDestroy.
    /// </summary>
    public static List<Hook> instances;

    [Header("Heirarchy")] 
    [SerializeField] private MeshRenderer chain;
    [SerializeField] private Transform[] hook;
    [Header("PFX")]
    [SerializeField] private GameObject castPFX;
    [SerializeField] private GameObject destroyPFX;
    /// <summary>
    /// Texture repeats per unit of distance to the thrower: a distance of 6 with a multiplier of
    /// 0.5 gives 3 tiles.
    /// </summary>
    [SerializeField] private float chainTilingMultiplier;
    
    private int level = 1;
    private int ownerID;
    private int teamID;
    
    /// <summary>
    /// Units per second: a throw distance of 10 over a duration of 0.5 gives 20.
    /// </summary>
    private float throwSpeed;
    private float distanceTravelled;
    private bool returning;
    private Player thrower;
    private Controller throwerController;
    private RaycastHit[] playerHits;
    private RaycastHit[] wallHits;
    
    private Player hitPlayer;
    /// <summary>
    /// Network time of the hit that holds hitPlayer; -1 means no hit yet. RpcHitPlayer compares it
    /// with incoming hits to keep the earliest.
    /// </summary>
    private double impactNetworkTime = -1;
    
    /// <summary>
    /// Passed each time the caught player's network transform is switched on or off.
    /// </summary>
    private const float NET_TRANSFORM_DISABLE_TIME = 1f;

    private void Awake()
    {
        if (instances == null)
            instances = new List<Hook>();
        
        instances.Add(this);
        
        // The first instantiation data item is the throwing controller's index.
        ownerID = (int)photonView.instantiationData[0];
        distanceTravelled = 0f;
        returning = false;
        throwerController = Controller.GetControllerFromIndex(ownerID);
        if (throwerController != null)
        {
            thrower = throwerController.controlledPlayer;
            level = throwerController.level;
            throwSpeed = HookAbilityStats.GetThrowDistance(level) / HookAbilityStats.GetDuration(level);
        }
        else
        {
            StartCoroutine(DelayedSetController(ownerID));
        }
    }

    /// <summary>
    /// Repeats the controller lookup once per frame, then fills in thrower, level and throwSpeed as
    /// Awake would have.
    /// </summary>
    IEnumerator DelayedSetController(int a_playerId)
    {
        while (throwerController == null)
        {
            yield return null;
            throwerController = Controller.GetControllerFromIndex(ownerID);
        }
        thrower = throwerController.controlledPlayer;
        level = throwerController.level;
        throwSpeed = HookAbilityStats.GetThrowDistance(level) / HookAbilityStats.GetDuration(level);
    }

    void Start ()
    {
	    if (castPFX != null)
		    Instantiate(castPFX, transform.position, transform.rotation);

	    // A late controller leaves thrower null here, so no throw sound is played.
	    if (thrower == null)
		    return;
	    if (thrower.isMine && !throwerController.isBot)
	    {
            AudioController.Play("Pickup_Chain_Throw", transform.position);
        }
        else
        {
            AudioController.Play("Pickup_Chain_Throw_NPC", thrower.transform.position);
        }
    }

    private void OnDestroy()
    {
	    if (destroyPFX != null)
		    Instantiate(destroyPFX, transform.position, transform.rotation);

		instances.Remove(this);
    }

    void Update ()
	{
	    // With the thrower gone or dead, any caught player gets input, HUD buttons and transform
	    // sync back so they are not left locked. The hook is then hidden and, on the owner,
	    // destroyed on the network after 5 seconds.
	    if (thrower == null || thrower.isDead)
	    {
		    gameObject.SetActive(false);
		    if (hitPlayer)
		    {
			    hitPlayer.inputAllowed = true;
			    if (hitPlayer.isMine && !hitPlayer.controller.isBot)
				    HUDManager.instance.SetButtonsEnabled(true);
			    hitPlayer.SetNetTransformEnabled(true, NET_TRANSFORM_DISABLE_TIME);
            }
            
            if (photonView.isMine) 
                DelayedDestroyManager.instance.NetworkDestroyAfterDelay(gameObject, 5f);
            
            return;
        }
        
	    // Move forwards.
	    float moveDist = throwSpeed * Time.deltaTime;

	    Vector3 moveDir;
	    // Measured before this frame's move; the chain scale below uses this distance.
	    Vector3 vecToThrower = thrower.transform.position - transform.position;
	    float distToThrower = vecToThrower.magnitude;
        if (!returning)
        {
	        moveDir = transform.forward * moveDist;

	        // The wall layers are the wall query; triggers ignored. Any wall hit this frame turns the
	        // hook back.
	        wallHits = Physics.SphereCastAll(transform.position, HookAbilityStats.GetCatchRadius(level), moveDir, moveDist, Global.WALL_LAYER | Global.ONE_SIDED_WALL, QueryTriggerInteraction.Ignore);
	        // A wall turns the hook back, but this frame's player check still runs, skipping
	        // players behind that wall.
	        if (wallHits.Length > 0)
	        {
		        returning = true;
		        if (thrower.isMine && !throwerController.isBot)
		        {
			        AudioController.Play("Pickup_Chain_Pullback", transform.position);
		        }
		        else
		        {
			        AudioController.Play("Pickup_Chain_Pullback_NPC", thrower.transform.position);
		        }
	        }

	        if (photonView.isMine)
	        {
		        // Only the owner searches for players; the result reaches the other clients
		        // through RpcHitPlayer.
		        playerHits = Physics.SphereCastAll(transform.position, HookAbilityStats.GetCatchRadius(level), moveDir,
			        moveDist, Global.CHARACTER_LAYER, QueryTriggerInteraction.Collide);
		        for (int i = 0; i < playerHits.Length; ++i)
		        {
			        bool hitsWall = false;
			        // A player is skipped if any wall hit this frame is nearer along the cast: a
			        // wall at 0.4 and a player at 0.7 means no catch.
			        for (int j = 0; j < wallHits.Length; ++j)
			        {
				        if (wallHits[j].distance < playerHits[i].distance)
				        {
					        hitsWall = true;
					        break;
				        }
			        }
			        if (hitsWall)
				        continue;
                    
			        Player player = playerHits[i].collider.GetComponent<Player>();
			        if (player == null || player == thrower)
				        continue;

			        if (!throwerController.isBot) MedalsManager.instance.OnHook(player);

			        // Sends the target's flattened position and PhotonNetwork.time so receivers
			        // snap it to the owner's view and can order competing hits; the break below
			        // limits each frame to one catch.
			        photonView.RPC("RpcHitPlayer", PhotonTargets.All,player.controller.PlayerId, Helpers.Vec3To2(player.transform.position), PhotonNetwork.time);
			        if (!throwerController.isBot && !GameModeManager.instance.inTutorial) AchievementManager.OnPlayerHitWithAbility(Warrior.Ability.EAbilityType.Hook);
			        break;
		        }
	        }

	        distanceTravelled += moveDist;
	        // Example: a throw distance of 8 with 8.1 travelled gives a ratio of about 1.01, which
	        // starts the return.
	        float distRatio = distanceTravelled / HookAbilityStats.GetThrowDistance(level);
	        if (distRatio > 1f)
	        {
		        returning = true;
		        if (thrower.isMine && !throwerController.isBot)
		        {
			        AudioController.Play("Pickup_Chain_Pullback", transform.position);
		        }
		        else
		        {
			        AudioController.Play("Pickup_Chain_Pullback_NPC", thrower.transform.position);
		        }
	        }
        }
        else if (distToThrower < HookAbilityStats.GetStopReturningRadius(level))
        {
	        if (hitPlayer)
	        {
		        OnReturnWithHitPlayer();
	        }
	        gameObject.SetActive(false);
	        moveDir = Helpers.Vec3Zero;
	        if (photonView.isMine) 
                DelayedDestroyManager.instance.NetworkDestroyAfterDelay(gameObject, 5f);
        }
        else
        {
	        // Normalised, so the return runs at the same speed as the throw, and the caught player
	        // is placed at the hook's next position.
	        vecToThrower /= distToThrower;
	        moveDir = vecToThrower * moveDist;
	        if (hitPlayer)
	        {
		        hitPlayer.transform.position = transform.position + moveDir;
	        }
        }

        // Update chain position and whatut
        if (moveDir != Helpers.Vec3Zero)
        {
	        transform.position = transform.position + moveDir;
	        
	        // The chain keeps its own height, sits at the midpoint between the hook and the
	        // thrower, and is scaled along x to the distance between them.
	        float newChainStartY = chain.transform.position.y;
	        Vector3 vecToHead = thrower.transform.position - transform.position;
	        
	        Vector3 newChainPos = vecToHead * 0.5f + transform.position;
	        chain.transform.position = new Vector3(newChainPos.x, newChainStartY, newChainPos.z);
	        chain.transform.localScale = new Vector3(distToThrower, chain.transform.localScale.y,
		        chain.transform.localScale.z);
	        
	        Vector3 forwardComponentVec = Vector3.Project(vecToHead, transform.forward);
	        
	        //z rotation, get angle between vecToHead and transform.forward
	        float angle = Mathf.Atan2(forwardComponentVec.z, forwardComponentVec.x) - Mathf.Atan2(vecToThrower.z, vecToThrower.x);
	        // The degree value sets the chain's local z rotation, and its negation sets each hook
	        // part's local y rotation.
	        angle = 90f - angle * Mathf.Rad2Deg;
	        
	        Vector3 oldEulerAngles = chain.transform.localRotation.eulerAngles;
	        chain.transform.localEulerAngles = new Vector3(chain.transform.localEulerAngles.x, 0, angle);
	        for (int i = 0; i < hook.Length; ++i)
	        {
		        hook[i].localEulerAngles = new Vector3(hook[i].localEulerAngles.x, -angle, hook[i].localEulerAngles.z);
	        }

	        chain.material.mainTextureScale = new Vector2(distToThrower * chainTilingMultiplier, 1);
        }
	}

    /// <summary>
    /// Slows the caught player unless teams are on and they share the thrower's team. Slow time is
    /// scaled by the meta modifier: 2 with a modifier of 10 gives 2.2. Input comes back only when
    /// no stun effect is playing.
    /// </summary>
    private void OnReturnWithHitPlayer()
    {
        if (hitPlayer.controller.team != throwerController.team || !GameModeManager.instance.teamsEnabled)
        {
            float slowTime = HookAbilityStats.GetOnReturnSlowDuration(level) * (1f + 0.01f * throwerController.GetAbilityMetaLevelModifier(Warrior.Ability.EAbilityType.Hook));
            hitPlayer.controller.SetImpactedByAbilitySpeedMult(HookAbilityStats.GetOnReturnSlowAmount(level), slowTime);
        }

        if (!hitPlayer.stunPFXPlaying)
            hitPlayer.inputAllowed = true;
        if (hitPlayer.isMine)
        {
            // The caught player's own client broadcasts its position so every client snaps it
            // there before sync resumes.
            photonView.RPC("ReenableNetTransform", PhotonTargets.All, Helpers.Vec3To2(hitPlayer.position));
            if (!hitPlayer.controller.isBot && !hitPlayer.stunPFXPlaying) HUDManager.instance.SetButtonsEnabled(true);
        }
    }

    [PunRPC]
    private void ReenableNetTransform(Vector2 a_position)
    {
        // Runs on every client; hitPlayer can be null if the hit's controller had no player here.
        if (hitPlayer)
        {
            hitPlayer.transform.position = Helpers.Vec2To3(a_position);
            hitPlayer.SetNetTransformEnabled(true, NET_TRANSFORM_DISABLE_TIME);
        }
    }

    [PunRPC]
    void RpcHitPlayer(int a_playerId, Vector2 a_hitPlayerPosition, double a_impactNetworkTime)
    {
	    // A hit later than the one held is ignored, and an earlier one replaces it. Example:
	    // holding 12.30, an incoming 12.28 releases the old target and wins, while an incoming
	    // 12.35 is dropped.
	    if (impactNetworkTime < a_impactNetworkTime && impactNetworkTime > 0)
		    return;

	    if (impactNetworkTime > 0)
	    {
		    hitPlayer.inputAllowed = true;
		    if (hitPlayer.isMine && !hitPlayer.controller.isBot)
		    {
			    HUDManager.instance.SetButtonsEnabled(true);
		    }
            hitPlayer.SetNetTransformEnabled(true, NET_TRANSFORM_DISABLE_TIME);
	    }

	    impactNetworkTime = a_impactNetworkTime;
        // The target is snapped to the owner's hit position, and returning is forced so the hook
        // carries it back.
        hitPlayer = Controller.GetControllerFromIndex(a_playerId).controlledPlayer;
        if (hitPlayer)
        {
            hitPlayer.SetNetTransformEnabled(false, NET_TRANSFORM_DISABLE_TIME);
            hitPlayer.transform.position = Helpers.Vec2To3(a_hitPlayerPosition);
            returning = true;
            hitPlayer.inputAllowed = false;
            hitPlayer.RpcOnDisableEffectBegin();
            // Damage and HUD lockout apply only on the caught player's own client, so the hit
            // counts once.
            if (hitPlayer.isMine)
            {
                hitPlayer.TakeDamage(HookAbilityStats.GetOnHitDamage(level), throwerController, Player.DamageTypes.Hook);
                if (!hitPlayer.controller.isBot) HUDManager.instance.SetButtonsEnabled(false);
            }

            if (hitPlayer.isMine && !hitPlayer.controller.isBot)
            {
                AudioController.Play("Pickup_Chain_Hit", transform.position);
            }
            else
            {
                AudioController.Play("Pickup_Chain_Hit_NPC", transform.position);
            }

            // If the hook already returned and hid here before this RPC arrived, the release
            // happens at once.
            if (!gameObject.activeSelf)
            {
	            OnReturnWithHitPlayer();
            }
        }
    }

    private void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        
    }

    /// <summary>
    /// Sent only to the joining player so their copy matches this one's active state.
    /// </summary>
    public void UpdateNewlyConnectedPlayer(PhotonPlayer a_newPlayer)
    {
        photonView.RPC("RpcSendStateToNewPlayer", a_newPlayer, gameObject.activeSelf);
    }

    [PunRPC]
    private void RpcSendStateToNewPlayer(bool a_enabled)
    {
        gameObject.SetActive(a_enabled);
    }
}
