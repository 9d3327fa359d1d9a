/*
 * Drives a computer-controlled player over Photon, with the master client doing all of the
 * deciding. The master client rolls the bot's level, abilities, name, equipment and a unique
 * negative id, then sends them to every client by buffered RPCs. Per frame, Update handles melee
 * attacks, agent speed, getting stuck and off-mesh links. Every half second, a coroutine calls
 * UpdateTargets, which picks attack, flee and pickup targets, fires abilities and sets the
 * NavMeshAgent destination. Most other members are RPC overrides that forward to Controller, plus
 * spawn, death and respawn hooks.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class BotController : Controller
{
	/// <summary>
	/// Difficulty stats for this bot, fetched in Awake before anything else reads them.
	/// </summary>
	public BotControllerStats.SingleDifficultyBotControllerStats stats;
	private const float TARGET_UPDATE_TIME     = 0.5f;
	private const int MAX_TARGET_UPDATES_WITHIN_UPDATE_FREQUENCY = 2;
	/// <summary>
	/// Delay before the first target update, 0.1 seconds per controller that exists at Awake, so
	/// bots created together tick at different times.
	/// </summary>
	private float targetExtraInitialWait;

	[Header("Emotes")]
	[SerializeField] byte[] onKillEmotes;
	[SerializeField] byte[] onDeathEmotes;

	/// <summary>
	/// A value of -1 keeps the random pick made in Start, and any value of 0 or more replaces it.
	/// </summary>
	internal int forcedColour  = -1;
	internal int forcedWeapon  = -1;
	internal int forcedHat     = -1;
	internal int forcedFace    = -1;
	internal int forcedTail    = -1;

	internal NavMeshAgent agent;
	/// <summary>
	/// Typed as Blob so it can hold either an opposing Player or an NPC found by the fallback
	/// search in UpdateTargets.
	/// </summary>
	Blob attackTarget           = null;
	Player fleeTarget           = null;
	Pickup pickupTarget         = null;

	int botId                         = 0;
	override public int PlayerId
	{
		get
		{
			return botId;
		}
	}

	Coroutine infrequentUpdate        = null;
	/// <summary>
	/// Per-bot threshold rolled once in Awake: an opponent whose noisy health exceeds ours by at
	/// least this much is fled from instead of attacked.
	/// </summary>
	float healthDifferenceToFlee      = 0;
	/// <summary>
	/// Squared copies of the stats ranges, filled in Awake so they can be compared with
	/// sqrMagnitude values without square roots.
	/// </summary>
	float sqrGroupCheckRadius         = 0;
	float sqrMaxRangeToUseCounter     = 0;
	float sqrMaxRangeToUseShield      = 0;
	float sqrMaxRangeToUseDash        = 0;
	float sqrMaxRangeToUseSlam        = 0;
	float sqrMaxRangeToUseFireball    = 0;
	float sqrMaxRangeToUseHook        = 0;
	float sqrMaxRangeToUseBomb        = 0;
	float sqrMinRangeToUseBomb        = 0;
	/// <summary>
	/// When above zero, each UpdateTargets call consumes one and returns at once, which keeps the
	/// escape destination set after being stuck in a wall.
	/// </summary>
	int targetUpdatesLeftToSkip       = 0;
	float nextUpdateTargetPositionTime;
	
	/// <summary>
	/// Seconds the bot has moved less than 0.1 units since lastPos while its agent still has
	/// somewhere to go.
	/// </summary>
	float stuckInWallTimer            = 0;
	Vector3 lastPos;
	override public bool isBot
	{
		get
		{
			return true;
		}
	}

	RaycastHit fleeAttemptHitResult;

	/// <summary>
	/// Melee delay state used by Update: -10 marks out of range, a positive value counts down, and
	/// 0 or less (but not below -5) means attack.
	/// </summary>
	float timeUntilCanAttack;

	/// <summary>
	/// Set while TraverseOffMeshLink runs so Update starts only one traversal per link.
	/// </summary>
	bool isTraversingOffMeshLink = false;

	/// <summary>
	/// Abilities are refused by UseAbilityIfOwned until this time, which Awake sets to 3 seconds
	/// after creation.
	/// </summary>
	float abilityStartTime       = 0f;


	protected override void Awake()
	{
    stats = BotControllerStats.GetBotStats();
		base.Awake();
    profileLevel = stats.profileLevel;
    // Integer Random.Range excludes its upper bound, so the +1 makes the spread symmetric: with
    // stats.profileLevel 5 the result lies in 0..10 before clamping to 1..max level.
    profileLevel += Random.Range(-stats.profileLevel, stats.profileLevel + 1);

    if (profileLevel < 1)
      profileLevel = 1;
    if (profileLevel > OutOfGameXPStats.GetMaxOOGPlayerLevel())
      profileLevel = OutOfGameXPStats.GetMaxOOGPlayerLevel();
    
    eloRating = stats.eloRating;

    targetExtraInitialWait        = 0.1f * instances.Count;

		sqrGroupCheckRadius = stats.groupCheckRadius * stats.groupCheckRadius;

		sqrMaxRangeToUseDash = stats.maxRangeToUseDash    * stats.maxRangeToUseDash;
		sqrMaxRangeToUseShield = stats.maxRangeToUseShield    * stats.maxRangeToUseShield;
		sqrMaxRangeToUseCounter = stats.maxRangeToUseCounter * stats.maxRangeToUseCounter;
		sqrMaxRangeToUseSlam = stats.maxRangeToUseSlam     * stats.maxRangeToUseSlam;
		sqrMaxRangeToUseFireball = stats.maxRangeToUseFireball * stats.maxRangeToUseFireball;
		sqrMaxRangeToUseHook = stats.maxRangeToUseHook     * stats.maxRangeToUseHook;
		sqrMaxRangeToUseBomb = stats.maxRangeToUseBomb     * stats.maxRangeToUseBomb;
		sqrMinRangeToUseBomb = stats.minRangeToUseBomb     * stats.minRangeToUseBomb;

		healthDifferenceToFlee = Random.Range(stats.minHealthDifferenceToFlee, stats.maxHealthDifferenceToFlee);

    // The count is stored in a local that nothing below reads.
    int abilityCount = System.Enum.GetValues(typeof(Warrior.Ability.EAbilityType)).Length;

    if (PhotonNetwork.isMasterClient)
    {
      List<Warrior.Ability.EAbilityType> availableAbilityTypes = new List<Warrior.Ability.EAbilityType>();

      // Only ability types whose unlock level is at or below the rolled profile level are
      // eligible.
      foreach (KeyValuePair<Warrior.Ability.EAbilityType, MetaAbilitiesStats.MetaAbilityStats> entry in MetaAbilitiesStats.sortedStats)
      {
        if (profileLevel >= entry.Value.unlockLevel)
        {
          availableAbilityTypes.Add(entry.Key);
        }
      }
      // The two indexes are rolled separately, and a clash moves the second one up by one,
      // wrapping around: with 4 types and both rolls at 3, ability2 becomes 0.
      byte ability1 = (byte)Random.Range(0, availableAbilityTypes.Count);
      byte ability2 = (byte)Random.Range(0, availableAbilityTypes.Count);
      if (ability2 == ability1)
      {
        if (ability2 == (availableAbilityTypes.Count - 1))
          ability2 = 0;
        else
          ++ability2;
      }
      // Buffered and kept after disconnect, so players who join later also receive the bot's
      // abilities.
      this.pv.RPC("SetAbilitiesAndSkillsAndRunesForBot", PhotonTargets.AllBufferedDontRemoveOnDisconnect, (byte)availableAbilityTypes[ability1], (byte)availableAbilityTypes[ability2]);
    }
    abilityStartTime = Time.time + 3f;
  }

  protected override void Start()
  {
    base.Start();
    // Only the master client rolls name, equipment, team and id, and the results reach other
    // clients by RPC.
    if ( PhotonNetwork.isMasterClient )
    {
			// Set name
			int iIndex = Random.Range( 0, Global.settings.botNames.Length );
			this.playerNameString = Global.settings.botNames[iIndex];
			this.pv.RPC( "RpcAssignNameString", PhotonTargets.AllBufferedDontRemoveOnDisconnect, playerNameString );


      // Choose random equipment
      int colour    = Random.Range( 0, Global.settings.colours.Length );
			int weapon    = Random.Range( 0, Global.settings.weaponsSingleHanded.Length );
			int hat       = Random.Range( 0, Global.settings.hats.Length );
			int face      = Random.Range( 0, Global.settings.faces.Length );
			int tail      = Random.Range( 0, Global.settings.tails.Length );
      
			// Forced values skip range checks and go straight into Equipment.
			if( forcedColour >= 0 )
				colour = forcedColour;
			if( forcedWeapon >= 0 )
				weapon = forcedWeapon;
			if( forcedHat >= 0 )
				hat = forcedHat;
			if( forcedFace >= 0 )
				face = forcedFace;
			if( forcedTail >= 0 )
				tail = forcedTail;
	

      // Bots never get a boost, so this is always 0.
      int boost     = 0;

      equip = new Equipment( colour, weapon, hat, face, tail, boost );
      // The team is chosen while the bot itself may already be in the instance list, which
      // GetTeamWithLeastPlayers receives through this.
      team = Controller.GetTeamWithLeastPlayers( this );
      SetEquip( equip, team );
      // Tries -2, then -3, and so on, until no other controller reports the same PlayerId.
      botId = -2;
      while( !IsIdUnique( botId ) )
      {
        botId -= 1;
      }
     
      this.pv.RPC( "RPCUpdateBotId", PhotonTargets.All, botId );

      // Any earlier loop is stopped first so one bot never runs two InfrequentUpdate loops.
      if( infrequentUpdate != null )
        StopCoroutine( infrequentUpdate );

      infrequentUpdate = StartCoroutine( DelayedStartServer() );
    }
  }

  public override Player SpawnPlayer( Vector3 a_position )
  {
    // Returning null here means no Player exists yet, and callers must expect that.
    if( PhotonGameController.instance.isInPreGame || PhotonGameController.instance.isInPreGameAlmostEnded )
    {
      // Don't spawn bots whilst in pregame
      return null;
    }

    // Call base impl.
    Player playerInstance = base.SpawnPlayer( a_position );

    if( playerInstance != null )
    {
      this.agent          = playerInstance.GetComponent<NavMeshAgent>();
      // The agent only moves the body, and its own rotation updates are switched off.
      this.agent.updateRotation = false;
      // The agent radius follows the player's scaled size, and SetLevel refreshes it again.
      this.agent.radius   = this.controlledPlayer.scaledRadius;
      // The player is disabled if the game has ended, or if movement is locked outside a
      // free-for-all start countdown.
      if( PhotonGameController.instance.isGameEnded ||
        ( ( !PhotonGameController.instance.isInGameStartCountdown || GameModeManager.instance.teamsEnabled ) && this.movementLocked ) )
        playerInstance.Disable( !GameModeManager.instance.inTutorial );
    }

    // Because && binds tighter than ||, this reads as (countdown and no teams) or pregame or
    // pregame almost ended.
    if( PhotonGameController.instance.isInGameStartCountdown && !GameModeManager.instance.teamsEnabled ||
      PhotonGameController.instance.isInPreGame || PhotonGameController.instance.isInPreGameAlmostEnded )
    {
      // Immediately lock player on spawn
      SetMovementLocked( true );
    }
		return playerInstance;
	}

  protected override void Update()
  {
    base.Update();

    // Only the master client simulates bot decisions, and other clients just run base.Update.
    if( !PhotonNetwork.isMasterClient )
      return;

    if( PhotonGameController.instance.isGameEnded )
      return;

    // Test to see if we can attack
    if( controlledPlayer && controlledPlayer.closestPlayer )
    {
      // Melee reach is the attack range plus the closest player's radius, compared squared: range
      // 2 and radius 0.5 give 6.25.
      float dist                = controlledPlayer.currentStats.attackRange + controlledPlayer.closestPlayer.scaledRadius;
      if( ( controlledPlayer.closestPlayer.position - controlledPlayer.position ).sqrMagnitude < ( dist * dist ) )
      {
        // Coming back into range from the -10 sentinel rolls a fresh random delay, then counts
        // down to zero, after which Attack is called every frame.
        if( timeUntilCanAttack < -5f )
        {
          // Create new time until attack
          timeUntilCanAttack    = Random.Range( stats.minDelayBeforeAttack, stats.maxDelayBeforeAttack );
        }
        else if( timeUntilCanAttack > 0f )
        {
          // Count down!
          timeUntilCanAttack      -= Time.deltaTime;
        }
        else
        {
          // Try to attack as much as possible (it will be blocked by prominent and cooldown stuff
          controlledPlayer.Attack();
        }
      }
      else
      {
        timeUntilCanAttack      = -10f;
      }
    }

    // Check if too close to leaving NavMesh Area
    if( controlledPlayer && agent.enabled )
    {
			// The agent speed is rebuilt every frame from all the same multipliers, so speed buffs
			// and slows also apply to the agent.
			float skillMult = skillSpeedMult * ( 1f + ( 0.01f * GetSkillMetaLevelModifier( SkillType.SpeedBoost ) ) );
			float speed = currentStats.moveSpeed * skillMult * impactedByAbilitySpeedMult * usingAbilitySpeedMult * pickupSpeedMult * moveSpeedRuneMult;
      agent.speed = speed;

      // Reaching the current destination asks for new targets at once instead of waiting for the
      // next half-second tick, and the return skips the off-mesh check this frame.
      if (!agent.pathPending && agent.remainingDistance <= agent.stoppingDistance)
      {
        UpdateTargets();
        return;
      }
      else
      {
        // Moving more than 0.1 units, 0.01 squared, since the last sample counts as progress and
        // resets the stuck timer.
        if ((lastPos - controlledPlayer.position).sqrMagnitude > 0.01f)
        {
          stuckInWallTimer = 0f;
          lastPos = controlledPlayer.position;
        }
        else
        {
          stuckInWallTimer += Time.deltaTime;
          if (stuckInWallTimer > stats.timeStuckInWallBeforeMovingAway && fleeTarget)
          {
            // The new destination lies along the line toward fleeTarget at five times its current
            // offset from the bot.
            agent.SetDestination((fleeTarget.position - controlledPlayer.position) * 5f + controlledPlayer.position);
            stuckInWallTimer = 0f;
            lastPos = controlledPlayer.position;
            // Blocks the next few UpdateTargets calls so this escape destination isn't replaced at
            // once.
            targetUpdatesLeftToSkip = stats.targetUpdatesToSkipAfterBeingStuckInWall;
          }
        }
      }

      // Links are not crossed during the game start countdown, and the flag stops a second
      // coroutine from starting while one is running.
      if (!isTraversingOffMeshLink && agent.isOnOffMeshLink && !PhotonGameController.instance.isInGameStartCountdown)
      {
        StartCoroutine(TraverseOffMeshLink());
      }
    }
  }
  IEnumerator TraverseOffMeshLink()
  {
    isTraversingOffMeshLink = true;
    OffMeshLinkData data = agent.currentOffMeshLinkData;
    Vector3 endPos = data.endPos;
    // Vector3.MoveTowards lands exactly on endPos once it is within one step, so this exact
    // comparison ends the loop.
    while (controlledPlayer.position != endPos)
    {
      controlledPlayer.transform.position = Vector3.MoveTowards(controlledPlayer.position, endPos, agent.speed * Time.deltaTime);
      yield return null;
    }
    // The link is completed only after the body reaches its end, so the agent goes back to normal
    // pathing from there.
    agent.CompleteOffMeshLink();
    isTraversingOffMeshLink = false;
  }

  /// <summary>
  /// The handle is overwritten with the InfrequentUpdate coroutine, so later StopCoroutine calls on
  /// infrequentUpdate stop the running loop.
  /// </summary>
  private IEnumerator DelayedStartServer()
  {
    // Wait a few to let Photon initialize
    yield return null;
    yield return null;

    this.infrequentUpdate = StartCoroutine( InfrequentUpdate() );
  }

  const float 		  kInfrequentUpdateTime 	= 0.5f;
	private IEnumerator InfrequentUpdate()
	{
		// Set sane default
		WaitForSeconds wait = new WaitForSeconds( kInfrequentUpdateTime );
    
		// The staggered wait from Awake runs once, before the first tick.
		yield return new WaitForSeconds( targetExtraInitialWait );

    while( true )
    {
      if( PhotonGameController.instance.isGameEnded )
      {
        // Break out and end coroutine for good
        yield break;
      }

      // The loop keeps running while no player is spawned, and it simply skips the work until one
      // exists.
      if( this.controlledPlayer != null )
      {
				this.UpdateTargets();

				// Use health
				if( controlledPlayer.health / controlledPlayer.maxHealth < stats.maxHealthPercentToUseHeal )
					this.UseAbilityIfOwned( Warrior.Ability.EAbilityType.Heal );

				// Use health pickup
				if( currentPickup != null && ( controlledPlayer.health / controlledPlayer.maxHealth ) < stats.maxHealthPercentToUseHealthPickup )
					if( currentPickup.pickupType == Pickup.Types.HealthLarge || currentPickup.pickupType == Pickup.Types.HealthMedium || currentPickup.pickupType == Pickup.Types.HealthSmall )
						this.UsePickup();
			}
		    
      // One WaitForSeconds instance is reused for every tick.
      yield return wait;
    }
  }

  /// <summary>
  /// A linear scan over all controllers that ignores this one, so the bot's own current id never
  /// counts as a clash.
  /// </summary>
  bool IsIdUnique( int a_id )
  {
    for( int i = 0; i < instances.Count; ++i )
    {
      if( instances[i] == this )
        continue;

      if( instances[i].PlayerId == a_id )
        return false;
    }
    return true;
  }

  // Called from GameController on server when a new player have connected
  public static void SendAllBotStatesToNewJoiner( PhotonPlayer a_newPlayer )
  {
    // Each bot's id is sent only to the new player, then the base class sends the rest of that
    // controller's state to them.
    for( int i = 0; i < Controller.instances.Count; ++i )
    {
      if( Controller.instances[i].isBot )
      {
        Controller.instances[i].pv.RPC( "RpcSendBotStateToNewJoiner", a_newPlayer, Controller.instances[i].PlayerId );
        Controller.instances[i].UpdateNewlyConnectedPlayer( a_newPlayer );
      }
    }
  }

  public override void OnDeath()
  {
    // Runs on whichever client calls it, with no master-client check in this override.
    base.OnDeath(); 

    // Play emotes randomly
    if( UnityEngine.Random.value < stats.onDeathEmoteChance )
    {
      int index = Random.Range( 0, onDeathEmotes.Length );
      pv.RPC( "RpcAddEmote", PhotonTargets.All, onDeathEmotes[index] );
    }

    // If we are in a tutorial, the only time we will respawn a bot is during a gameplay step. Otherwise, IGNORE THOSE BOTS!
    if( !GameModeManager.instance.inTutorial || TutorialManager.instance.step is TutorialStep_Gameplay)
    {
      StartCoroutine( DelayedRespawn() );
    }
  }

  IEnumerator DelayedRespawn()
  {
    // The delay is read from currentStats when the coroutine starts, then RespawnManager spawns
    // the bot again.
    yield return new WaitForSeconds( currentStats.respawnTime );
    RespawnManager.instance.Respawn( this );
  }

	public Vector3 GetMoveDirection()
	{
		// Should be done by navigation agent
		return Vector3.zero;
	}


  /// <summary>
  /// Clears all three targets and rebuilds them from scratch: nearest weak-enough opponent to
  /// attack, nearest strong opponent to flee, nearest pickup, else an NPC, then uses abilities and
  /// sets one destination.
  /// </summary>
  void UpdateTargets()
  {
    if (targetUpdatesLeftToSkip > 0)
    {
      targetUpdatesLeftToSkip--;
      return;
    }

    // A disabled agent, for example one whose movement is locked, leaves the targets untouched.
    if( !this.agent.enabled )
    {
      return;
    }

    fleeTarget = null;
    attackTarget = null;
    pickupTarget = null;

    float minSqrDistToPlayerTarget = stats.detectionDistance * stats.detectionDistance;     // Cache a squared version, to do comparing agains squared stuff later on
    float minSqrDistToFleePlayer = minSqrDistToPlayerTarget;     // Cache a squared version, to do comparing agains squared stuff later on
    Transform tf = this.controlledPlayer.transform;
    Vector3 myPos = tf.position;

    // Players already counted in a group, so the loop skips them when it reaches them.
    List<Player> playersChecked = new List<Player>();
    // Carrying the flag turns every nearby opponent into a flee candidate and stops any attacks on
    // players.
    bool fleeDueToFlag = Flag.playerHoldingFlag == controlledPlayer;

    // Find a target to consider
    for( int i = 0; i < Player.instances.Count; ++i )
    {
      Player opponent = Player.instances[i];

      // Destroyed players are removed from the shared list during the scan, and i-- keeps the next
      // entry from being skipped.
      if( !opponent )
      {
        Player.instances.RemoveAt( i );
        i--;
        continue;
      }

      // Ignore self
      if( opponent.controller == this || ( opponent.controller.team == team && GameModeManager.instance.teamsEnabled ) )
        continue;

      // Check so player isn't dead
      if( opponent.isDead )
        continue;

      // Check if player has been already been checked for (in a group)
      if( playersChecked.Contains( opponent ) )
      {
        continue;
      }

      Vector3 opponentPosRelative = opponent.transform.position - myPos;
      float distanceSquared = opponentPosRelative.sqrMagnitude;

			// Random noise of up to ±healthDetectionInaccuracy is added to the opponent's health,
			// so decisions near the threshold can change from tick to tick.
			float health = opponent.health + Random.Range(-stats.healthDetectionInaccuracy, stats.healthDetectionInaccuracy);
      float opponentHealthDifferenceRelativeMe = controlledPlayer.health - health;

      if (distanceSquared < minSqrDistToPlayerTarget && !fleeDueToFlag)
      {
        // Closer enemy
        if ( opponentHealthDifferenceRelativeMe > -healthDifferenceToFlee || !opponent.inputAllowed )
        {
          // Verify not group (ignore in that case) - Let's rather flee this!
          List<Player> groupPlayers = new List<Player>();
          // Counts every other living player within the group radius of this opponent, teammates
          // included, but not this bot.
          for( int j = 0; j < Player.instances.Count; ++j )
          {
            if( !Player.instances[j] || Player.instances[j].controller == this || Player.instances[j].isDead || Player.instances[j] == opponent)
              continue;

            if( (Player.instances[j].position - opponent.position).sqrMagnitude < sqrGroupCheckRadius )
            {
              groupPlayers.Add( Player.instances[j] );
            }
          }
          // The +1 counts the opponent itself, and a group this large is skipped entirely, neither
          // attacked nor fled from.
          if( groupPlayers.Count + 1 >= stats.groupCheckNumber )
          {
            // Add them to checked players, and continue
            playersChecked.AddRange( groupPlayers );
            continue;       
          }

          // The threshold shrinks to this distance, so later opponents must be closer to replace
          // this target.
          minSqrDistToPlayerTarget = distanceSquared;
          this.attackTarget = opponent;
          continue;
        }
      }

      if( distanceSquared < minSqrDistToFleePlayer )
      {
        // Closer enemy
        if ( opponentHealthDifferenceRelativeMe <= -healthDifferenceToFlee || fleeDueToFlag)
        {
          minSqrDistToFleePlayer = distanceSquared;
          this.fleeTarget = opponent;
        }
      }
    }
    
    // Check if we should flee
    if (minSqrDistToFleePlayer < minSqrDistToPlayerTarget && this.fleeTarget)
    {
      fleeDueToFlag = true;
    }
    
		// Use ability?
		if( !abilityComponent.bIsPerformingAbility )
		{
			float radiusDist 	        = controlledPlayer.scaledRadius;
			float sqrRadiusDistShield = radiusDist + sqrMaxRangeToUseShield;
			float sqrRadiusDistCounter = radiusDist + sqrMaxRangeToUseCounter;
			// Both distances are still the detection distance squared when no target was found, so
			// these checks only pass with a real target in range.
			if( ( minSqrDistToPlayerTarget < sqrRadiusDistShield ||
				minSqrDistToFleePlayer < sqrRadiusDistShield ) )
			{
        // Shield
        if( !controlledPlayer.isCountering)
        {
          this.UseAbilityIfOwned( Warrior.Ability.EAbilityType.Shield );
        }
			}
			if( ( minSqrDistToPlayerTarget < sqrRadiusDistCounter ||
				minSqrDistToFleePlayer < sqrRadiusDistCounter ) )
			{
        // Counter
        if( controlledPlayer.damageReduction != 1f )
        {
          this.UseAbilityIfOwned( Warrior.Ability.EAbilityType.Counter );
        }
			}
			if( minSqrDistToFleePlayer < sqrMaxRangeToUseDash )
			{
				this.UseAbilityIfOwned( Warrior.Ability.EAbilityType.Dash );
			}
			if( minSqrDistToPlayerTarget < sqrMaxRangeToUseSlam ||
				minSqrDistToFleePlayer < sqrMaxRangeToUseSlam )
			{
				this.UseAbilityIfOwned( Warrior.Ability.EAbilityType.Slam );
			}

      float dotAngleTarget = 0.0f;
      float dotAngleFlee = 0.0f;

      if (this.attackTarget)
      {
        dotAngleTarget  = Vector3.Dot(tf.forward, attackTarget.transform.position - myPos);
        // Dot squared over distance squared is the squared cosine, with the sign kept: a target 45
        // degrees ahead gives 0.5, and one directly behind gives -1.
        dotAngleTarget = dotAngleTarget * dotAngleTarget / minSqrDistToPlayerTarget * (dotAngleTarget > 0 ? 1 : -1);
      }
      if( this.fleeTarget )
      {
        dotAngleFlee    = Vector3.Dot( tf.forward, fleeTarget.transform.position - myPos );
        dotAngleFlee    = dotAngleFlee * dotAngleFlee / minSqrDistToFleePlayer * (dotAngleFlee > 0 ? 1 : -1);   // Power 2 of dot product!
      }

			float rayRange      = -1f;

			if( minSqrDistToPlayerTarget < sqrMaxRangeToUseHook &&
				dotAngleTarget > stats.minDotAngleToUseHook )
			{
				// The wall ray runs along the bot's facing for the target's distance, and the
				// ability is used only if no wall or one-sided wall is hit.
				rayRange = Mathf.Sqrt( minSqrDistToPlayerTarget );
				if( !Physics.Raycast( myPos, tf.forward, rayRange, Global.WALL_LAYER | Global.ONE_SIDED_WALL, QueryTriggerInteraction.Ignore ) )
				{
					this.UseAbilityIfOwned( Warrior.Ability.EAbilityType.Hook );
				}
			}

			// Fireball prefers the attack target, and the flee target is tried only when the
			// attack case fails.
			if( attackTarget && minSqrDistToPlayerTarget < sqrMaxRangeToUseFireball
				&& dotAngleTarget > stats.minDotAngleToUseFireball )
			{
				// Reuses the ray length computed for Hook if there was one.
				if( rayRange < 0 )
					rayRange = Mathf.Sqrt( minSqrDistToPlayerTarget );
				if( !Physics.Raycast( myPos, tf.forward, rayRange, Global.WALL_LAYER | Global.ONE_SIDED_WALL, QueryTriggerInteraction.Ignore ) )
				{
					this.UseAbilityIfOwned( Warrior.Ability.EAbilityType.Fireball );
				}
			}
			else if( fleeTarget && minSqrDistToFleePlayer < sqrMaxRangeToUseFireball
					 && dotAngleFlee > stats.minDotAngleToUseFireball )
			{
				float range = Mathf.Sqrt( minSqrDistToFleePlayer );
				if( !Physics.Raycast( myPos, tf.forward, range, Global.WALL_LAYER | Global.ONE_SIDED_WALL, QueryTriggerInteraction.Ignore ) )
				{
					this.UseAbilityIfOwned( Warrior.Ability.EAbilityType.Fireball );
				}
			}

      // A held bomb is used only on an attack target that is farther than the minimum and nearer
      // than the maximum bomb range, and roughly in front.
      if( currentPickup != null && currentPickup.pickupType == Pickup.Types.Bomb &&
				attackTarget && minSqrDistToPlayerTarget > sqrMinRangeToUseBomb && minSqrDistToPlayerTarget < sqrMaxRangeToUseBomb  &&
          dotAngleTarget > stats.minDotAngleToUseBomb )
			{
				this.UsePickup();
			}
		}

    // Pickups are searched for only when the bot holds none, and inactive or destroyed ones are
    // ignored.
    if( currentPickup == null )
    {
      float closestPickupSqrDist = Mathf.Infinity;
      for( int i = 0; i < Pickup.instances.Count; ++i )
      {
        Pickup pickup = Pickup.instances[i];
        if( !pickup )
          continue;

        if( !pickup.gameObject.activeSelf )
          continue;

        float sqrDist = ( pickup.position - myPos ).sqrMagnitude;
        if( sqrDist < closestPickupSqrDist )
        {
          this.pickupTarget = pickup;
          closestPickupSqrDist = sqrDist;
        }
      }
    }

    // NPCs are a fallback used only when neither an opposing player nor a pickup was chosen.
    if( !attackTarget && !pickupTarget )
    {
      NPC target = LevelManager.GetClosestEntityToPositionInRadius(myPos, this.stats.detectionDistance, LevelManager.GridEntities.NPC, null) as NPC;
			if( target )
			{
				Vector3 opponentPosRelative = target.transform.position - myPos;
				float distanceSquared = opponentPosRelative.sqrMagnitude;
				if( distanceSquared < minSqrDistToPlayerTarget )
				{
					minSqrDistToPlayerTarget = distanceSquared;
					this.attackTarget = target;
				}
			}
		}

		// Decide which target to go for
		Blob target2 = ( fleeDueToFlag && fleeTarget ? fleeTarget : attackTarget );
    if ( target2 == null && pickupTarget == null)
    {
      // No target. Go to random
      Vector2 insideSphere = Random.insideUnitCircle;
      NavMeshHit hit;
      // Picks a random point up to 10 units away on the horizontal plane, snaps it to the NavMesh
      // within 10 units using area mask 1, and leaves the destination unchanged if that fails.
      if (NavMesh.SamplePosition(myPos + new Vector3(insideSphere.x, 0.0f, insideSphere.y) * 10.0f, out hit, 10.0f, 1))
      {
        this.agent.SetDestination(hit.position);
      }
    }
    else if( target2 != null && pickupTarget == null )
    {
      // Go to target
      if ( fleeDueToFlag )
      {
				// Move in opposite direction, but always away
				Vector3 pos = 2*controlledPlayer.position - target2.position;
				// A short downward ray from 0.1 above the point that hits a BotRedirectArea
				// trigger swaps the goal for that area's redirect point.
				if( Physics.Raycast( pos + new Vector3( 0f, 0.1f, 0f ), Vector3.down, out this.fleeAttemptHitResult, 0.2f, Global.BOT_REDIRECT_LAYER, QueryTriggerInteraction.Collide ) )
				{
					pos = this.fleeAttemptHitResult.collider.GetComponent<BotRedirectArea>().pointToDirectTo.position;
				}
				this.agent.SetDestination(pos);
      }
      else
      {
				Vector3 pos = target2.position;
				if( Physics.Raycast( pos + new Vector3( 0f, 0.1f, 0f ), Vector3.down, out this.fleeAttemptHitResult, 0.2f, Global.BOT_REDIRECT_LAYER, QueryTriggerInteraction.Collide ) )
				{
					pos = this.fleeAttemptHitResult.collider.GetComponent<BotRedirectArea>().pointToDirectTo.position;
				}
				this.agent.SetDestination(pos);
      }
		}
		else if( pickupTarget != null && target2 == null )
    {
      // Go to pickup
      this.agent.SetDestination( pickupTarget.position );
    }
    else
    {
      // Decide whether to go to pickup ot target
      if ( Random.value > 0.5f )
      {
        if (fleeDueToFlag)
        {
          // Move in opposite direction
					Vector3 pos = 2 * controlledPlayer.position - target2.position;
					if( Physics.Raycast( pos + new Vector3( 0f, 0.1f, 0f ), Vector3.down, out this.fleeAttemptHitResult, 0.2f, Global.BOT_REDIRECT_LAYER, QueryTriggerInteraction.Collide ) )
					{
						pos = this.fleeAttemptHitResult.collider.GetComponent<BotRedirectArea>().pointToDirectTo.position;
					}
					this.agent.SetDestination(pos);
        }
        else
        {
					Vector3 pos = target2.position;
					if( Physics.Raycast( pos + new Vector3( 0f, 0.1f, 0f ), Vector3.down, out this.fleeAttemptHitResult, 0.2f, Global.BOT_REDIRECT_LAYER, QueryTriggerInteraction.Collide ) )
					{
						pos = this.fleeAttemptHitResult.collider.GetComponent<BotRedirectArea>().pointToDirectTo.position;
					}
					this.agent.SetDestination(pos);
        }
      }
      else
      {
        this.agent.SetDestination( pickupTarget.position );
      }
    }
  }

  public void UseAbilityIfOwned( Warrior.Ability.EAbilityType a_type )
  {
    // Abilities are refused during the first 3 seconds after Awake and while another ability is
    // running.
    if( Time.time < abilityStartTime )
      return;

    if( abilityComponent.bIsPerformingAbility )
      return;

    // The requested type is matched against the bot's two slots, so types it doesn't own are
    // ignored.
    if (this.ability1 == a_type)
    {
      this.abilityComponent.PerformDefaultAbility1(true);
    }
    else if (this.ability2 == a_type)
    {
      this.abilityComponent.PerformDefaultAbility2(true);
    }
  }

  public void SelectSkill()
  {
    // Max active skills
    if( mySkillTree.activePlayerSkills.Count >= 5 )
      return;

    // Get three choices
    SkillType[] skills = mySkillTree.GetSkillUpgradeChoices();

    // Prefer skills that aren't charged yet
    List<SkillType> chargedSkills = new List<SkillType>();
    // Despite its name, chargedSkills collects the choices that are not charged yet, and those are
    // preferred when any exist.
    for (int i =0; i < skills.Length; ++i)
    {
      if (!SkillTree.IsSkillCharged(skills[i]))
      {
        chargedSkills.Add(skills[i]);
      }
    }

    SkillType pickedSkill;
    if (chargedSkills.Count > 0)
      pickedSkill = chargedSkills[UnityEngine.Random.Range(0, chargedSkills.Count)];
    else
      pickedSkill = skills[UnityEngine.Random.Range(0, skills.Length)];

    // Add it
    mySkillTree.AddSkill( pickedSkill, false );
  }
  
  public override void OnKill(Controller a_killedPlayer, Player.DamageTypes a_damageType, byte a_killerLevel)
  {
    base.OnKill(a_killedPlayer, a_damageType, a_killerLevel);

		// Play emotes randomly
		if( PhotonNetwork.isMasterClient && UnityEngine.Random.value < stats.onKillEmoteChance )
		{
			int index = Random.Range( 0, onKillEmotes.Length );
			pv.RPC( "RpcAddEmote", PhotonTargets.All, onKillEmotes[index] );
		}
	}
  
  public override void SetMovementLocked( bool a_locked )
	{
		base.SetMovementLocked( a_locked );

		// Locking movement disables the agent, which also makes UpdateTargets return early until
		// it is unlocked.
		if( this.agent )
			this.agent.enabled = !a_locked;
	}

	[PunRPC]
	public override void RpcAddEmote( byte a_emoteIndex )
	{
		base.RpcAddEmote( a_emoteIndex );
	}
	public override void SetLevel( int a_newLevel, bool a_resetXPAmount, bool a_keepHealthPercent = true )
	{
		base.SetLevel( a_newLevel, a_resetXPAmount, a_keepHealthPercent );
		// Keeps the agent radius matched to the player's scaled radius after a level change.
		if( this.agent )
			this.agent.radius = this.controlledPlayer.scaledRadius;
	}

	[PunRPC]
	protected override void RpcSetPreCharging()
	{
		base.RpcSetPreCharging();
	}
  
	[PunRPC]
	void SetAbilitiesAndSkillsAndRunesForBot( byte ability1, byte ability2 )
	{
		// Only the two rolled abilities vary: every other argument is fixed at 0 or 1.0.
		SetAbilitiesAndSkillsAndRunes( ability1, ability2, 0, 0, 0, 0, 0, 0, 0, 0, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f );
	}
  
  [PunRPC]
  protected override void RpcOnDeath()
  {
    base.RpcOnDeath();
  }

  [PunRPC]
  private void RPCUpdateBotId( int botId )
  {
    // Every client stores the id sent by the master, then the base class is told the id is final.
    this.botId = botId;
    this.UniqueIdHasBeenSet();
  }

  [PunRPC]
  public void RpcAssignNameString( string a_name )
  {
    if( this.statsBar != null )
      this.statsBar.SetName( a_name );

    this.playerNameString = a_name;
    // The GameObject is also renamed to the bot's name.
    this.gameObject.name = a_name;  // Assign name to object since it's prettier in editor
  }

  [PunRPC]
  protected override void RpcSetEquip( short colour, short weapon, short hat, short face, short tail, short boost, bool team, int profileLevel )
  {
    base.RpcSetEquip( colour, weapon, hat, face, tail, boost, team, profileLevel );
  }

  [PunRPC]
  void RpcSendBotStateToNewJoiner( int a_id )
  {
    // Reuses the normal id RPC so a late joiner goes through the same steps as clients that were
    // present at Start.
    this.RPCUpdateBotId( a_id );
  }
 
  [PunRPC]
  protected override void RpcSendStateToNewController( int xp, byte level, float timeAlive, float pickupSpeedMult, int score, byte[] skills )
  {
    base.RpcSendStateToNewController( xp, level, timeAlive, pickupSpeedMult, score, skills );
  }
  
  [PunRPC]
  protected override void RpcAddSkill( byte type )
  {
    base.RpcAddSkill( type );
  }

  [PunRPC]
  protected override void RpcResetSkills()
  {
    base.RpcResetSkills();
  }

  [PunRPC]
  protected override void RpcChargeRelease( byte chargeSkill )
  {
    base.RpcChargeRelease( chargeSkill );
  }

  [PunRPC]
  protected override void RpcSetSkillCharge( byte charge )
  {
    base.RpcSetSkillCharge( charge );
  }

  [PunRPC]
  protected override void RpcResyncScore( int a_score )
  {
    base.RpcResyncScore( a_score );
  }

  public void OnMasterClientChanged()
  {
    // Restarts the two-frame delayed loop on this client, replacing any loop it was already
    // running.
    if( infrequentUpdate != null )
      StopCoroutine( infrequentUpdate );

    infrequentUpdate = StartCoroutine( DelayedStartServer() );

    if (this.controlledPlayer != null)
    {
      agent = controlledPlayer.GetComponent<NavMeshAgent>();
      // The agent is enabled only if the player currently accepts input, so a locked bot stays
      // still.
      if (controlledPlayer.inputAllowed)
      {
        agent.enabled = true;
      }
      // The animator keeps running even when off screen, and the closest-player search coroutine
      // is restarted under the same stored handle.
      controlledPlayer.artContainer.artObject.playerAnimator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
      if (controlledPlayer.refreshClosestPlayerCoroutine != null)
      {
        controlledPlayer.StopCoroutine(controlledPlayer.refreshClosestPlayerCoroutine);
      }
      controlledPlayer.refreshClosestPlayerCoroutine = controlledPlayer.StartCoroutine(controlledPlayer.CheckForClosestPlayer());
    }
  }

  public override void OnPhotonSerializeView( PhotonStream stream, PhotonMessageInfo info )
  {
    base.OnPhotonSerializeView( stream, info );
  }
}
