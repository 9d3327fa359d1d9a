using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Networked player blob. Every client holds a copy of each player. The owning client, or the
/// master client for bots, runs movement, collection and damage decisions, and RPCs carry the
/// results to the other copies.
/// </summary>
public class Player : Blob, IPunObservable
{
    /// <summary>
    /// These values cross the network cast to byte, in the death RPC and in
    /// CallTakeDamageOnOwningPlayer. Existing numbers must stay fixed, and new ones must stay below
    /// 256.
    /// </summary>
    public enum DamageTypes
    {
        PlayerAttack				= 0x00,
        Fireball					= 0x01,
        SpinAttack					= 0x02,
        SpikeAttack					= 0x03,
        Bomb						= 0x04,
        Hook						= 0x05,
        Charge						= 0x06,
        FlagDrain					= 0x07,
        ReachAttack					= 0x08,
        CounterAttack				= 0x09,
    }

    public enum HoldAttackButtonState
    {
        NotHoldingAttack,
        HoldingAttack,
        HoldingAttackForNextAttack,
    }

    /// <summary> Percentage of the current radius that will be used to check for close-enough NPCs to collect. </summary>
    private static float collectNPCRadius = 0;

    private static float collectPickupRadius;

    public static List<Player> instances;

    public const float TIME_COLLIDING_WITH_WALL_BEFORE_TEST_IGNORE_COLLISIONS = 0.1f; // if the player is trying to move, but is colliding with a wall for at least this amount of time, then consider turning off their spherecast for terrain - it will be turned back on by the MovementManager class when the player is no longer not moving, i.e. if they steer in a new direction

    private const float CHECK_FOR_NPCS_FREQUENCY = 0.1f;

    private const float TIME_BETWEEN_AUTO_ATTACK_CHECKS = 0.1f;

    public Coroutine checkForNPCsCoroutine;

    public Coroutine refreshClosestPlayerCoroutine;

    private const float REFRESH_CLOSEST_PLAYER_FREQUENCY = 0.75f; // how often we will check for the closest player

    internal Vector3 moveDirection;		// The direction the player is trying to move ; Multipled by moveSpeed

    [Header("Movement")]
    [SerializeField]
    private AnimationCurve stunAirMove; 		// moveDirection.magnitude is given as input to this curve.

    [Header("Death Pit")]
    [SerializeField]
    private AnimationCurve fallHeight;			// time elapsed since death is given as input to this curve. Evaluates to a Y coordinate.
    [SerializeField]
    private float fallDuration;					// how long should it take to fall into the death pit
    [Header("PFX")]
    public Transform aboveHeadPFXParent;

    private float timeCanNextAttack	 = 0;
    private int		currentAttackAnimation	 =	0;

    private bool animationIsRunning =	false;

    private const float SLIDE_AWAY_FROM_WALLS_WHILE_LEVELLING_UP_SPEED = 10f; // how fast the player will move away from obstacles that surround them on levelup

    internal float pushAwayFromWallTime = 0f;

    private Vector3 previousLevelsScale		=   Vector3.zero;

    internal Player closestPlayer;
    internal GameObject spikeTrail;
    private NPC[] npcsInMagnetRange;

    internal Transform transform;		// Fast access to the player transform

    private bool	shouldAttackAsSoonAsAble = false;		// Set to true when the user presses the attack key during the cooldown time. When the player is able to attack again, it will be checked and we'll automatically trigger it

    internal bool   isCountering			=  false;

    private WarriorTransformView netTransform;				// The network transform
    private Coroutine disableNetTransform;					// Coroutine that re-enables the network transform after a x amount of time

    // Timing the attack button down
    private HoldAttackButtonState holdButtonState;
    private bool					nextAttackIsCounter;

    Vector3 positionLastFrame;

    /// <summary> Lets us know when a counter attack has interrupted a charging attack. </summary>
    bool counterAttackedMidChargeAttack;

    private float timeComboLostAt = -1f;

    // Locked attack direction. If this isn't identity (zero), then we rotate to this direction
    internal Quaternion lockedAttackRotation = Quaternion.identity;
    /// <summary> Which attack animation are we playing? True = fireball, false = hook - used in ThrowFireballOrHook, as there is both a hook and fireball attack triggering that method. </summary>
    private bool fireballAnimIsForFireball = true;

    private Coroutine endCounterAbilityCoroutine;

    internal float xpPercentToGiveOnDeathOverride = -1f;

    static float touchSpikeRadius;

    internal bool stunPFXPlaying = false;

    internal float timeCollidingWithWall = 0f;

    /// <summary>
    /// The radius follows the animator's world X scale. It is 0 until art exists, so radius queries
    /// before then use only the extra collect, pickup and spike radii.
    /// </summary>
    public override float scaledRadius { get { return artContainer != null ? preScaleRadius * artContainer.artObject.playerAnimator.transform.lossyScale.x : 0f; } }

    public float	maxHealth { get
    {
            // For example, health 100, skillHealthMult 1.2 and a meta modifier of 25 give 1.2 *
            // 1.25 = 1.5, so 150, which is then multiplied by healthRuneMult.
            float healthBoostFromSkills = controller.skillHealthMult * (1f + 0.01f * controller.GetSkillMetaLevelModifier(SkillType.HealthBoost));
            return currentStats.health * healthBoostFromSkills * controller.healthRuneMult;
    }}

    internal bool inputAllowed = true;

    /// <summary> This player's controller class. </summary>
    public Controller controller { get; private set; }

    /// <summary> The player's current health. Not sure if we need this separate from &quot;currentStats.health&quot;. </summary>
    public float health	{ get; private set; }

    public float damageReduction { get; private set; }

    /// <summary> The stats for this player's current level. </summary>
    public PlayerStats.LevelStats currentStats
    {
        get
        {
            return controller.currentStats;
        }
    }
    /// <summary> The level that this player is currently at. </summary>
    public int		level { get { return controller.level; } }
    /// <summary> The player's current XP amount. </summary>
    public int		xp { get { return controller.xp; } }
    public StatsBar statsBar { get { return controller.statsBar; } }

    public bool immuneToDisablesFromOthers { get; private set; }

    // initialises quite a few things, such as the Transform, the NetworkTransform and the Rigidbody
    protected override void Awake()
    {
        // if we create any new instances of this class, MAKE SURE we are resetting the required vars here.
        base.Awake();

        // The radii are cached in statics and read from Variables on first use. A stored 0 means
        // not loaded yet, so a configured 0 is re-read on every Awake.
        if (collectNPCRadius == 0)
            collectNPCRadius = Variables.GetFloat("CollectNPCRadius");

        if (collectPickupRadius == 0)
            collectPickupRadius = Variables.GetFloat("CollectPickupRadius");

        if (touchSpikeRadius == 0)
            touchSpikeRadius = Variables.GetFloat("TouchSpikeRadius");

        transform					= gameObject.transform;
        netTransform				= GetComponent<WarriorTransformView>();

        positionLastFrame			= transform.position;

        // We need a rigidbody for the OnTrigger... functions to trigger
        Rigidbody rb			= gameObject.AddComponent<Rigidbody>();
        rb.freezeRotation		= true;
        // FreezeAll stops physics from moving or rotating the body; position is only ever set
        // through transform.
        rb.constraints			= RigidbodyConstraints.FreezeAll;

        // instantiationData[0] must hold the player index passed to the network instantiation.
        int playerIndex = (int)pv.instantiationData[0];

        // find which controller this player belongs to, and initialise
        if (isMine)
            InitialiseFromController(Controller.GetControllerFromIndex(playerIndex));

        // Network - Initialise this class
        InitialiseFromControllerAll(playerIndex);

    }

    public void InitialiseFromController(Controller a_controller)
    {
        controller = a_controller;

        // Stopping the old coroutine keeps a single closest-player loop if this is called again.
        // It is only called for owned instances, so remote copies never refresh closestPlayer.
        if (refreshClosestPlayerCoroutine != null)
            StopCoroutine(refreshClosestPlayerCoroutine);

        // start calling CheckForClosestPlayer
        refreshClosestPlayerCoroutine = StartCoroutine(CheckForClosestPlayer());
    }

    protected override void ArtContainerInitialised()
    {
        // AlwaysAnimate keeps the animator running off-screen. Animation-driven calls such as
        // OnAttackCheckContact therefore keep firing for bots the master client runs.
        if (PhotonNetwork.isMasterClient && controller.isBot)
        {
            artContainer.artObject.playerAnimator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
        }

        artContainer.SetMoveSpeed(animationIsRunning);

        // grab the colours
        if (GameModeManager.instance.teamsEnabled)
        {
			UnlockableColour colour = Global.settings.colours[(int)controller.equip.colour];
			artContainer.SwapMaterial(colour.innerMaterial, colour.outerMaterial);
			ColourBasedOnBlob[] blobColours = GetComponentsInChildren<ColourBasedOnBlob>(true);
			for (int i=0; i<blobColours.Length; i++)
				blobColours[i].Init(colour.innerMaterial, colour.outerMaterial, colour.pfxColourMin, colour.pfxColourMax);
        }
        else
        {
			UnlockableColour colour = Global.settings.colours[(int)controller.equip.colour];
			artContainer.SwapMaterial(colour.innerMaterial, colour.outerMaterial);
			ColourBasedOnBlob[] blobColours = GetComponentsInChildren<ColourBasedOnBlob>(true);
			for (int i=0; i<blobColours.Length; i++)
				blobColours[i].Init(colour.innerMaterial, colour.outerMaterial, colour.pfxColourMin, colour.pfxColourMax);
		}

		SetPFXColorBasedOnTeam();

		if (artContainer.boostTrail)
            artContainer.boostTrail.ShowOrHide(false);

		// The scale comes from the level stats once the art exists; OnLevelChanged keeps it
		// current after that.
		transform.localScale = currentStats.scale;
	}

    /// <summary>
    ///	Refreshes the slam warmup PFX colour depending on whether this player is friendly to the local player.
    /// </summary>
    public void SetPFXColorBasedOnTeam()
    {
        if (controller.slamWarmupPFX == null)
            return;

        ColourBasedOnFriendly colourBasedOnFriendly = controller.slamWarmupPFX.GetComponentInChildren<ColourBasedOnFriendly>(true);
        if (colourBasedOnFriendly)
            colourBasedOnFriendly.Refresh(controller.IsFriendlyToLocalPlayer());
        else
            Debug.LogError("Could not find 'Colour Based On Friendly' component anywhere under '" + controller.slamWarmupPFX.name + "'");
    }

    /// <summary> Finds a player in the world (alive or dead) by player id. </summary>
    /// <param name="a_playerIndex">Which player we are searching for</param>
	public static Player GetPlayerFromIndex(int a_playerIndex)
	{
        for (int i = 0; i < Controller.instances.Count; i++)
        {
            // This matches on PlayerId, not list position. It returns null both when no controller
            // has the id and when that controller controls no player.
            if (Controller.instances[i].PlayerId == a_playerIndex)
                return Controller.instances[i].controlledPlayer;
        }
        return null;
	}

    public void SpawnDeathParticles()
    {
		UnlockableColour colour = Global.settings.colours[(int)controller.equip.colour];
		artContainer.SpawnDeathParticles(colour);
	}

    /// <summary> Begins the stun on the local computer. </summary>
    /// <param name="a_stunTime">For how long, in seconds, for the player to be stunned</param>
    public void Stun(Player a_source, float a_stunTime)
    {
        // Immunity blocks stuns from others only; a stun whose source is this player still
        // applies.
        if (immuneToDisablesFromOthers && a_source != this)
            return;

        controller.CancelAbility();
        inputAllowed = false;

        // a_source must not be null, because it is dereferenced here.
        if (a_source.isMine)
        {
            if (!a_source.controller.isBot)
            {
				AudioController.Play("Player_Stun_NPC");
			}
        }

		pv.RPC("RpcOnDisableEffectBegin", PhotonTargets.All);

		if (pv.isMine)
            pv.RPC("PlayStunPFX", PhotonTargets.All, a_stunTime);

		if (controller.isMine && !controller.isBot)
			HUDManager.instance.SetButtonsEnabled(false);

		// The string overloads pair up: StopCoroutine(string) stops only coroutines started by
		// name. A new stun therefore restarts the timer, and the earlier timer cannot end it
		// early.
		StopCoroutine("StopStunAfterTime");
		StartCoroutine("StopStunAfterTime", a_stunTime);
	}

    /// <summary> Maks the player fly into the air during the stun state on the way up and down </summary>
    IEnumerator SetHeightFromStun()
    {
        // This loop is time-based and covers about one second. The curve is sampled by elapsed
        // seconds, so its keys from 0 to 1 define the whole lift.
        for (float i = 0; i < 1f; i += Time.deltaTime)
        {
            transform.position = new Vector3(transform.position.x, stunAirMove.Evaluate(i), transform.position.z);
            yield return null;
        }
    }

    /// <summary> Sets the network transform to on or off. Can be set to automatically turn back on after a certain amount of time. </summary>
    /// <param name="a_enabled">True if we are enabling, false if disabling</param>
    /// <param name="a_maxDisableTime">The max amount of time that the network transform will be disabled for</param>
    public void SetNetTransformEnabled(bool a_enabled, float a_maxDisableTime)
    {
        if (a_enabled)
        {
            netTransform.enabled = true;

            // interrupt the DelayedReEnableNetTranform coroutine while we are enabling again
            if (disableNetTransform != null)
                StopCoroutine(disableNetTransform);
        }
        else
        {
            netTransform.enabled = false;

            // start a coroutine that will enable this network transform again after a certain amount of time
            disableNetTransform = StartCoroutine(DelayedReenableNetTransform(a_maxDisableTime));
        }

    }

    /// <summary> Automatically renables the network transform, if it has been disabled. Overriding functions can set the amount of time, a_maxDisableTime to wait for. </summary>
    /// <param name="a_maxDisableTime"></param>
    IEnumerator DelayedReenableNetTransform(float a_maxDisableTime)
    {
        yield return new WaitForSeconds(a_maxDisableTime);

        netTransform.enabled = true;
    }

	/// <summary> Input is allowed again after x amount of time </summary>
	/// <param name="time">How long to wait before enabling input again</param>
	IEnumerator StopStunAfterTime(float time)
    {
        yield return new WaitForSeconds(time);

        // Input, attacking, the stun effect and the HUD buttons are all reopened here. Every stun
        // relies on this coroutine to end it.
        inputAllowed = true;

		if (controller.abilityComponent != null)
		{
			controller.abilityComponent.bCanAttack = true;
		}

		OnStunEnd();

        if (controller.isMine && !controller.isBot)
            HUDManager.instance.SetButtonsEnabled(true);
    }

    /// <summary> Checks for close-by NPCs, and then collects them. Called by a coroutine from Start(). </summary>
    public IEnumerator CheckForNPCs()
    {
        WaitForSeconds wait = new WaitForSeconds(CHECK_FOR_NPCS_FREQUENCY);

        // Runs every 0.1 s on every client, and stops only when the player is dead.
        while (true)
        {
            yield return wait;

            if (isDead)
                yield break;

            if (!controller)
                continue;
            
            // we don't want the player to collect NPCs during the prematch "in game start countdown" or the pregame
            if (PhotonGameController.instance.isInGameStartCountdown || PhotonGameController.instance.isInPreGame || PhotonGameController.instance.isInPreGameAlmostEnded)
                continue;

            float myRadius = scaledRadius;
            // Collection is decided only by the instance with authority: the owning client for a
            // human, the master client for a bot. Every other copy skips NPCs and pickups.
            if (isMine && !controller.isBot || (PhotonNetwork.isMasterClient && controller.isBot))
            {
                if (NPC.instances != null && NPC.instances.Count > 0)
                {
                    // radiusCheckResults is one shared list, filled by reference, and every query
                    // overwrites it. Each loop over it must finish before the next query runs.
                    LevelManager.GetEntitiesInRadiusOfPosition(transform.position, myRadius + collectNPCRadius, LevelManager.GridEntities.NPC, ref controller.radiusCheckResults);
                    for (int i = 0; i < controller.radiusCheckResults.Count; i++)
                    {
                        NPC nearbyNPC = (NPC)controller.radiusCheckResults[i];

                        if (!controller.isBot)
                        {
                            if (GameModeManager.instance.inTutorial)
                            {
                                TutorialManager.instance.OnNPCCollected();
                            }
                            else
                            {
                                AchievementManager.OnNPCCollected((uint)nearbyNPC.xpGain);
                            }
                        }

                        if (nearbyNPC.isDead)
                            continue;
                        
                        nearbyNPC.KillOnMasterClient(controller.PlayerId);

                        // network optimisation: when a client version of the player eats an NPC, the NPC should hide itself straight away,
                        // rather than waiting for the master client to send it an RPC to tell it to hide its art object, to make it feel more immediate on the client side
                        if (!PhotonNetwork.isMasterClient)
                        {
                            nearbyNPC.canBeAbsorbed = false;
                            if (nearbyNPC.artContainer != null && nearbyNPC.artContainer.artObject != null)
                                nearbyNPC.artContainer.artObject.gameObject.SetActive(false);
                            else
                                CoroutineManager.instance.StartCoroutine(CoroutineManager.instance.DelayedSetNPCArtObjectDisabled(nearbyNPC));
                        }
                        int xpGain = nearbyNPC.xpGain;
                        // During tutorial steps other than gameplay, each NPC gives the fixed
                        // PipXPInTutorial amount instead of its own xpGain.
                        if (GameModeManager.instance.inTutorial && !(TutorialManager.instance.step is TutorialStep_Gameplay))
                            xpGain = Variables.GetInt("PipXPInTutorial");

                        controller.SetXP(xp + xpGain);
                        AddHealth(nearbyNPC.healthGain, 0);
                        controller.npcsEaten++;
                    }

                    // Magnet range scales with the rune multiplier: a range of 4 with a multiplier
                    // of 1.5 covers 6 units.
                    LevelManager.GetEntitiesInRadiusOfPosition(transform.position, currentStats.magnetRange * controller.magnetRuneMult, LevelManager.GridEntities.NPC, ref controller.radiusCheckResults);
                    controller.radiusCheckResults.ToArray();

                    // The results are copied into their own array because the pickup and spike
                    // queries below reuse radiusCheckResults. Update reads this array every frame
                    // until the next check replaces it.
                    npcsInMagnetRange = new NPC[controller.radiusCheckResults.Count];
                    for (int i = 0; i < npcsInMagnetRange.Length; i++)
                        npcsInMagnetRange[i] = (NPC)controller.radiusCheckResults[i];
                }

                LevelManager.GetEntitiesInRadiusOfPosition(transform.position, myRadius + collectPickupRadius, LevelManager.GridEntities.PICKUP, ref controller.radiusCheckResults);
                for (int i = 0; i < controller.radiusCheckResults.Count; i++)
                {
                    Pickup nearbyPickup = (Pickup)controller.radiusCheckResults[i];

                    if (nearbyPickup.isDead)
                        continue;

                    CollectedPickup(nearbyPickup);
                }
            }

            // Kill Player if touching a spike
            LevelManager.GetEntitiesInRadiusOfPosition(transform.position, myRadius + touchSpikeRadius, LevelManager.GridEntities.SPIKE, ref controller.radiusCheckResults);
            // Spike contact is checked on every copy, so each client removes the spike locally.
            // Only the authority applies the damage.
            for (int i = 0; i < controller.radiusCheckResults.Count; i++)
            {
                Spike nearbySpike = (Spike)controller.radiusCheckResults[i];

                // A player's own spikes, and teammates' spikes in team modes, are ignored and left
                // in place.
                if (nearbySpike.spawner == controller)
                    continue;

                if (GameModeManager.instance.teamsEnabled && nearbySpike.spawner.team == controller.team)
                    continue;

                // Spike damage is a percentage of max health. For example, damage 20 against a
                // maxHealth of 150 takes 30.
                if ((isMine && !controller.isBot) || (PhotonNetwork.isMasterClient && controller.isBot))
                    TakeDamage(nearbySpike.damage * maxHealth * 0.01f, nearbySpike.spawner, DamageTypes.SpikeAttack);

                nearbySpike.RemoveSpike();
            }
        }
    }
    /// <summary>Assumes the player has just collected a pickup, and checks to see if the controller can collect said pickup from a priority perspective.
    /// Then assigns the pickup's properties to the local Player instance as it currently holds it. Then receives decells the pickup from the public instance.</summary>
    /// <param name="a_pickup">A pickup that could potentially be collected by the player</param>
    private void CollectedPickup(Pickup a_pickup)
    {
        // check to see if this player has a current active pickup with lower priority than this, and if so, it will
        // be replaced with the new pickup
        if (controller.TryPickupItem(a_pickup))
        {
			a_pickup.Collect(controller);

			// Play collect particle
			switch (controller.currentPickup.pickupType)
			{
				case Pickup.Types.HealthSmall:
					if (isMine && !controller.isBot)
					{
						AudioController.Play("Pickup_Health", transform.position);
					}
					else
					{
						AudioController.Play("Pickup_Health_NPC", transform.position);
					}
					break;
				case Pickup.Types.HealthMedium:
					if (isMine && !controller.isBot)
					{
						AudioController.Play("Pickup_Health", transform.position);
					}
					else
					{
						AudioController.Play("Pickup_Health_NPC", transform.position);
					}
					break;
				case Pickup.Types.HealthLarge:
					if (isMine && !controller.isBot)
					{
						AudioController.Play("Pickup_Health", transform.position);
					}
					else
					{
						AudioController.Play("Pickup_Health_NPC", transform.position);
					}
					break;
				case Pickup.Types.Bomb:
					if (isMine && !controller.isBot)
					{
						AudioController.Play("Pickup_Grenade", transform.position);
					}
					else
					{
						AudioController.Play("Pickup_Grenade_NPC", transform.position);
					}
					break;
				case Pickup.Types.Flag:
					// Only send one RPC call, otherwise multiple players will collect the flag. 
					// We are already certain that this pickup itself is collectable, as it checks this in TryPickupItem (which checked this condition in its call to IsItemCollectable)
					if (Flag.playerHoldingFlag == null)
					{
						// PhotonNetwork.time is the shared network clock, so every client receives
						// the same collection timestamp.
						pv.RPC("RpcFlagActivate", PhotonTargets.All, PhotonNetwork.time);
					}
					break;
				case Pickup.Types.Charge:
					// This should never be called, as this pickup is only meant to lightly charge everyone it touches.
					break;
				// Every pickup type that can reach here needs a case; any type without one throws.
				default:
					throw new UnityException("Unhandled pickup type " + controller.currentPickup.pickupType);
			}
		}
    }

    /// <summary>Keeps track of the closest player to the current one. This is then used to auto-orient the current player towards this player.</summary>
    public IEnumerator CheckForClosestPlayer()
    {
        WaitForSeconds wait = new WaitForSeconds(REFRESH_CLOSEST_PLAYER_FREQUENCY);

        while (true)
        {
            yield return wait;

            LevelManager.IGridItem player = LevelManager.GetClosestEntityToPositionInRadius(transform.position, currentStats.autoFaceRadius, LevelManager.GridEntities.PLAYER, this, 
                delegate(LevelManager.IGridItem a_player) { 
                    Player localPlayer = a_player as Player;
                    if (localPlayer && localPlayer.controller)
                        return localPlayer.controller.team == this.controller.team && GameModeManager.instance.teamsEnabled;
                    return true;
                });

            // The as-cast yields null for a grid item that is not a Player.
            if (player != null)
                closestPlayer = player as Player;
            else
                closestPlayer = null;
        }
    }

    private void Update() // I would normally call this fixedupdate but we already risk too many movement based overlapping here
    {

        float deltaTime = Time.deltaTime;

        // This smoothing does not depend on frame rate: after t seconds the gap that remains is
        // slideAmount^t of the original. Take slideAmount 0.01 and a 60 fps frame of 0.0167 s: the
        // pow is about 0.926, so about 7.4% of the gap closes this frame and 99% of it over a full
        // second. A slideAmount of 1 freezes the direction, and 0 snaps it to the stick.
        if (!controller.isBot)	//Bots calculate this themselves
            moveDirection = Vector3.Lerp(moveDirection, VirtualStick.controlInstance.direction3D, 1f - Mathf.Pow(currentStats.slideAmount, deltaTime));	// take into account the slowness on touching ground here

        if (pv.isMine && inputAllowed && !isDead)
        {
            // move the character...
            if (!controller.movementLocked) // if you're stunned, you will say "no you don't!"
            {
                if (controller != null && controller.isBot)
                {
                    moveDirection = ((BotController)controller).GetMoveDirection();
                }
                Move(moveDirection);
            }

            bool showChargingAttackDirection = lockedAttackRotation == Quaternion.identity && !controller.shouldFaceChargingAttackDirection && VirtualStick.abilityOrPickupAimInstance.IsVisible() && controller.abilityOrPickupChargeDirection != Helpers.Vec3Zero && !controller.isBot;
            if (controller.abilityIndicator)
                controller.abilityIndicator.SetActive(showChargingAttackDirection);

            // Facing priority, where the first match wins: a locked attack rotation, then the
            // charging-attack direction, then the aim stick while it is visible, then the closest
            // player, then the move direction, and finally, for bots only, the direction actually
            // travelled since last frame.
            if (lockedAttackRotation != Quaternion.identity)
                transform.rotation = lockedAttackRotation;
            else if (controller.shouldFaceChargingAttackDirection)
            {
                // Face locked direction
                // Check if we are currently moving or not
                if (controller.isChargingAttack)
                {
                    // Snap rotation
                    transform.rotation = Quaternion.LookRotation(controller.attackChargeDirection);
                }
                else
                {
                    // Rotate smoothly towards the snapping direction, at a constant rate
                    Vector3 oldRotationEuler = transform.rotation.eulerAngles;
                    
                    float rotationStart = oldRotationEuler.y;
                    float rotationGoal = Quaternion.LookRotation(controller.attackChargeDirection).eulerAngles.y;

                    float lerpedRotation;
                    // DeltaAngle gives the signed shortest turn in -180..180, which picks the side
                    // to step toward. At attackDirectionRotationSpeed 360 and a 0.02 s frame, the
                    // step is 7.2 degrees, clamped to rotationGoal on that side.
                    if (Mathf.DeltaAngle(rotationStart, rotationGoal) > 0)
                    {
                        lerpedRotation = rotationStart + currentStats.attackDirectionRotationSpeed * Time.deltaTime;
                        if (lerpedRotation > rotationGoal)
                            lerpedRotation = rotationGoal;
                    }
                    else
                    {
                        lerpedRotation = rotationStart - currentStats.attackDirectionRotationSpeed * Time.deltaTime;
                        if (lerpedRotation < rotationGoal)
                            lerpedRotation = rotationGoal;
                    }

                    transform.rotation = Quaternion.Euler(oldRotationEuler.x, lerpedRotation, oldRotationEuler.z);
                }

            }
            else if (showChargingAttackDirection)
            {
                transform.rotation = Quaternion.LookRotation(controller.abilityOrPickupChargeDirection);
            }
            else if (closestPlayer != null)
            {
                Vector3 direction = (closestPlayer.position - transform.position).normalized;
                direction = Helpers.RemoveYComponent(direction);
                if (direction != Helpers.Vec3Zero)
                {
                    // Face player forward direction
                    transform.rotation = Quaternion.LookRotation(direction);
                }
            }
            else if (moveDirection != Helpers.Vec3Zero)
            {
                // Face move direction
                transform.rotation = Quaternion.LookRotation(Helpers.RemoveYComponent(moveDirection));
            }
            else if (controller.isBot)
            {
                // Update bot facing direction from forward movement
                UnityEngine.AI.NavMeshAgent agent = ((BotController)controller).agent;
                if (agent && position != positionLastFrame)
                {
                    Vector3 dir = Helpers.RemoveYComponent(position - positionLastFrame);
                    if (dir != Vector3.zero)
                    {
                        transform.rotation = Quaternion.LookRotation(dir);
                    }
                }
            }

            if (!controller.movementLocked)
                animationIsRunning = VirtualStick.controlInstance.direction != Vector2.zero || controller.isBot; // set if our move speed is currently affected on our animator (rolling at the moment... ARGH). OR set to true for flying lol, well let's see how that goes
        }
        
        if (artContainer)
            artContainer.SetMoveSpeed(animationIsRunning);

        // If the is set to move away from walls because they are leveling up, then move them one coordinate per frame,
        // until they aren't colliding with any walls, unless the flag is turned off when they start moving.
        if (pushAwayFromWallTime > 0f)
        {
            pushAwayFromWallTime -= deltaTime;

            RaycastHit hit;
            // The cast starts 15 units below the player and sweeps 15 units straight up. It
            // therefore finds any wall or one-sided wall on the vertical line through the player,
            // widened to the scaled radius plus 0.3.
            if (Physics.SphereCast(transform.position - new Vector3(0, 15, 0), scaledRadius+0.3f, Vector3.up, out hit, 15,
                                    Global.WALL_LAYER | Global.ONE_SIDED_WALL, QueryTriggerInteraction.Ignore))
            {
                Vector3 directionAwayFromWall = transform.position - hit.point;
                directionAwayFromWall = new Vector3(directionAwayFromWall.x, 0, directionAwayFromWall.z);
                // The player is pushed horizontally away from the hit point at 10 units per
                // second, which is 0.2 units on a 0.02 s frame.
                transform.position += directionAwayFromWall.normalized * deltaTime * SLIDE_AWAY_FROM_WALLS_WHILE_LEVELLING_UP_SPEED;

                // While a wall is still hit, the timer is topped back up above zero. The push
                // therefore keeps going past its initial 0.1 s until the cast finds nothing.
                if (pushAwayFromWallTime <= 0)
                    pushAwayFromWallTime += deltaTime;
            }
        }

        if (statsBar)
        {
            statsBar.transform.localPosition = Helpers.WorldToCanvas(transform.position);
        }

        // Pull in any NPCs we have magnetised
        if (npcsInMagnetRange != null)
        {
            for (int i=0; i<npcsInMagnetRange.Length; i++)
            {
                if (npcsInMagnetRange[i] == null)
                    continue;

                // Each frame moves the NPC by magnetPullSpeed * deltaTime of the remaining
                // distance, so it approaches exponentially. With a pull speed of 5 and a 0.02 s
                // frame, 10% of the gap closes per frame; a product of 1 or more overshoots the
                // player. The grid entry is refreshed after the move so radius queries see the new
                // spot.
                npcsInMagnetRange[i].transform.position += (position-npcsInMagnetRange[i].transform.position) * currentStats.magnetPullSpeed * Time.deltaTime;
                LevelManager.UpdatePos(LevelManager.GridEntities.NPC, npcsInMagnetRange[i]);
            }
        }

        // lose the auto attack combo/attack speed when enough time has passed
        if (Time.time > timeComboLostAt)
            ResetAttackAnimation();

        // Attack as soon as we are able to after we begin the attack button - must be done in the main Update function to avoid it
        // being turned on by the NetworkTransform, resulting in setting all the bits off, resulting in the attack animation
        // not playing.
        if (Time.time > timeCanNextAttack && shouldAttackAsSoonAsAble)
            Attack(); // try to attack.. if it fails, then it will be cleared when we try to attack

        LevelManager.UpdatePos(LevelManager.GridEntities.PLAYER, this);

        // overriding Y axis so that we don't rise/drop from the sky. Destroying this as we may already have done so on another computer for this player instance
        transform.position = new Vector3(transform.position.x, 0f, transform.position.z);
        // This is stored after Y is flattened, so the bot facing fallback compares flat positions.
        // SetHeightFromStun resumes after Update in the same frame, so the stun lift is still what
        // gets rendered despite the flattening.
        positionLastFrame = transform.position;
    }

    /// <summary> Cleans up when this player is destroyed. </summary>
    public void OnDestroy()
    {
        if (statsBar)
        {
            // The bar is hidden only when there is no controller or the bar still belongs to this
            // player; the controller may already have a newer player using it.
            if (controller == null || controller.controlledPlayer == this)
                statsBar.gameObject.SetActive(false);
        }

        FlagDeactivateIfHolding();
        RemoveInstance();

        if (controller != null)
        {
            // The position is recorded before the controller link is cleared below.
            controller.deathPos = transform.position;
            if (controller.controlledPlayer == this)
            {
                controller.controlledPlayer = null;
            }
        }
    }

    /// <summary> Called by the blob via remote procedure call to locally scale the player/ </summary>
    public void SetTransformScale(Vector3 a_scale)
    {
        transform.localScale = a_scale;
    }

    /// <summary> Caluclates the ratio of the player's current health to their health on the prvious level. </summary>
    public float GetHealthPercentForLevelChange(out float a_lerpingHealthAmount)
    {
        // This guards the divisions below against a zero max health.
        if (currentStats == null || level == 0 || maxHealth == 0)
        {
            a_lerpingHealthAmount = 0;
            return 0;
        }

        // The second output is the displayed health over max; for example, 60 of 150 gives 0.4.
        if (statsBar)
            a_lerpingHealthAmount = statsBar.currentHealth / maxHealth;
        else
            a_lerpingHealthAmount = 0;

        return health / maxHealth;
    }

    /// <summary> Converts a fraction of max health into a health amount. </summary>
    public float GetHealthFromPercent(float a_healthPercent)
    {
        return a_healthPercent * maxHealth;
    }

    /// <summary> This function is called by the Controller class whenever his player levels up or down. </summary>
    public void OnLevelChanged(bool a_levelIncreased, float a_healthPercentBeforeLevelChange, float a_currentHealthPercentBeforeLevelChange)
    {
        if (a_levelIncreased)
        {
            // Level-up PFX
            PlayLevelUpPFX();
            if (isMine && !controller.isBot)
				AudioController.Play("Player_LevelUp");
		}

        if (statsBar)
            statsBar.SetLevel(level, a_levelIncreased);

        SetTransformScale(currentStats.scale);

        // Reset the charge if it is a charge skill, otherwise some of the charge level will be added to the next level
        SkillTree skillTree = controller.mySkillTree;
        ButtonChargeSkill chargeSkill = skillTree.GetChargeSkill();

        if (chargeSkill != null)
            chargeSkill.OnPlayerLevelUp();

        // Starts the wall push in Update, nudging the resized player out of walls it now overlaps.
        pushAwayFromWallTime = 0.10f;

        // Sets the animator speed from clip length over cooldown. With clips of 0.6 s and a
        // cooldown of 0.5 / 1.25 = 0.4 s, the multiplier is 1.5.
        float attackSpeed = currentStats.attackAnimationDurations / (currentStats.attackSpeed/(controller.attackSpeedRuneMult));
        artContainer.artObject.playerAnimator.SetFloat("AttackSpeedMultiplier", attackSpeed);

        ResetAttackAnimation();

        if (level > controller.highestLevel)
            controller.highestLevel = level;

        // A non-zero percent keeps health at the same fraction of the new max and animates toward
        // it; zero snaps the bar to the current health.
        if (a_healthPercentBeforeLevelChange != 0)
        {
            // For example, 0.5 of a new max of 180 gives 90, which is sent as 9000.
            short healthShort = SmallFloatToShort(GetHealthFromPercent(a_healthPercentBeforeLevelChange));
            short currentHealthShort = SmallFloatToShort(GetHealthFromPercent(a_currentHealthPercentBeforeLevelChange));

            int healthGainSpeedIdx = -1;
            if (statsBar)
                Helpers.ArrayContains(controller.healthGainSpeeds, statsBar.lerpSpeedHealth, out healthGainSpeedIdx);

            // Falls back to the first gain speed when there is no bar or its speed is not in the
            // list.
            if (healthGainSpeedIdx < 0)
                healthGainSpeedIdx = 0;

            RpcSetHealth(currentHealthShort, healthShort, (byte)healthGainSpeedIdx, false);
            a_healthPercentBeforeLevelChange = 0;
        }
        else
        {
            RpcSetHealth(SmallFloatToShort(health), SmallFloatToShort(health), 0, true);
        }

    }

    private void ResetAttackAnimation()
    {
        currentAttackAnimation = 0;

		// Clears Attack1 to Attack3, the same names Attack cycles through; adding a fourth combo
		// step means changing both places.
		for (int i = 1 ; i < 4 ; i++) // clear all the attack bits
        {
            string attackAnim = "Attack" + i;

            // In multiplayer, on death, the artObject is destroyed, then sometime later OnLevelChanged is called when the game 
            // is shutting down and artObject has already been destroyed. So make sure this is not null
            if (artContainer && artContainer.artObject && artContainer.artObject.playerAnimator)
                artContainer.artObject.playerAnimator.SetBool(attackAnim, false);
		}

        // Infinity keeps Update's combo-loss check from firing again until Attack sets a new
        // deadline.
        timeComboLostAt = float.PositiveInfinity;

    }

    public bool IsShieldActive() { return damageReduction != 0; }

	/// <summary> Moves the player. Should only be called by a client with isMine == true. Must take deltaTime into account since this
    /// may be called over multiple frames.</summary>
    private void Move(Vector3 a_direction)
    {
        if (!inputAllowed)
            return;

        // Update the speed from the skills. Can't do this when skills are assigned as the player doesn't exist yet
        float skillMoveSpeedMult = controller.skillSpeedMult * ( 1f + 0.01f * controller.GetSkillMetaLevelModifier(SkillType.SpeedBoost));
        // Same pattern as maxHealth: skillSpeedMult 1.1 with a meta modifier of 20 gives 1.32,
        // multiplied into the other speed factors.
        float moveSpeed = currentStats.moveSpeed * skillMoveSpeedMult * controller.impactedByAbilitySpeedMult * controller.usingAbilitySpeedMult * controller.pickupSpeedMult * controller.moveSpeedRuneMult;

		Vector3 oldPosition = transform.position;

		// Clamp the movement to the map's boundaries using a navmesh
		transform.position = MovementManager.Move(this, a_direction, moveSpeed);

        // Counts time spent steering without moving; any movement, or no input, resets it to zero.
        if (isMine && a_direction != Helpers.Vec3Zero && oldPosition == transform.position)
            timeCollidingWithWall += Time.deltaTime;
        else
            timeCollidingWithWall = 0;
    }
    #region Attack

    bool FindPlayerInAttackRange(out Player a_targetPlayer)
    {
        Animator playerAnimator = artContainer.artObject.playerAnimator;
        // The next state is checked too, so a transition into the counter animation also blocks
        // the hit.
        bool counterAttackAnimIsRunning = playerAnimator.GetCurrentAnimatorStateInfo(0).IsName("CounterAttack") ||
                                            playerAnimator.GetNextAnimatorStateInfo(0).IsName("CounterAttack");

        if (counterAttackAnimIsRunning)
        {
            a_targetPlayer = null;
            return false;
        }

        for (int i = 0; i < instances.Count; i++)
        {
            Player player = instances[i];
            if (player == null || player == this)
                continue;

            if (player.isDead)
                continue;

            // player.controller may have been destroyed when logging off
            // also skip if we are in a team based game mode and we are on the same team
            if (player.controller == controller)
                continue;
            // Other players' controllers are dereferenced here and must not be null.
            if (GameModeManager.instance.teamsEnabled && (player.controller.team == controller.team))
                continue;

            float targetPlayerRadius = player.scaledRadius;

            // check the attack distance of this player, and see if it collides with the other player
            float radiiRange = (currentStats.attackRange + targetPlayerRadius);
            // For example, a range of 2 plus a target radius of 1 gives 3, compared as 9 against
            // the squared distance.
            float radiiRangeSqrd = radiiRange * radiiRange; // Note that using sqrMagnitude is more efficient as it avoid a call to sqrt
            Vector3 toTargetPlayer = player.transform.position - transform.position;
            // A positive dot product means the target is in the front half-space, less than 90
            // degrees from forward.
            if (toTargetPlayer.sqrMagnitude < radiiRangeSqrd && Vector3.Dot(toTargetPlayer, transform.forward) > 0)
            {
                a_targetPlayer = player;
                return true;
            }

        }

        a_targetPlayer = null;

        return false;
    }

    /// <summary> Tries to attack if the time cool down has elapsed. If not it returns false. If attacked, it goes through every player on the map and sees if another player was within range. </summary>
    /// <returns>True if we attacked, false if we did not</returns>
    public bool Attack()
    {
        if (!inputAllowed)
            return false;

        if (isDead)
            return false;

        if (controller.movementLocked)
            return false;

        // Pressing during the cooldown queues the attack, and Update fires it once the cooldown
        // has passed.
        if (Time.time < timeCanNextAttack)
        {
			holdButtonState = HoldAttackButtonState.HoldingAttackForNextAttack;
			shouldAttackAsSoonAsAble = true;
			return false;
        }

        // We can't attack if the reach attack is currently running
        ButtonChargeSkill chargeSkill = controller.mySkillTree.GetChargeSkill();
        // A running reach attack also queues the press instead of dropping it.
        if (chargeSkill != null && chargeSkill is ReachSkill && ((ReachSkill)chargeSkill).isReachAttacking)
        {
            shouldAttackAsSoonAsAble = true;
			holdButtonState = HoldAttackButtonState.HoldingAttackForNextAttack;
			return false;
        }

        // Setting the values below to true fixes the bug where the player would hold down the button while attacking, release the button,
        // the button state would go to not attacking, then when the player is able to attack again, they would then attack themself, even
        // though they are not holding the attack button.
        if (!shouldAttackAsSoonAsAble || holdButtonState == HoldAttackButtonState.HoldingAttackForNextAttack)
            holdButtonState = HoldAttackButtonState.HoldingAttack;

        shouldAttackAsSoonAsAble = false;

        // Calculate the cooldown before our next attack, for both clients and the server
        timeCanNextAttack = Time.time + currentStats.attackSpeed/controller.attackSpeedRuneMult;
        // Together with the line above: an attackSpeed of 0.5 with a rune multiplier of 1.25
        // allows the next attack 0.4 s later. The combo resets if no attack follows within
        // comboLossDuration.
        timeComboLostAt = Time.time + currentStats.comboLossDuration;

        // Cycles 1, 2, 3, 1 and so on; RpcAttack plays the matching trigger on every client.
        currentAttackAnimation ++;
        if(currentAttackAnimation > 3)
        {
            currentAttackAnimation = 1;
        }

        string attackAnim = "Attack" + currentAttackAnimation;

        pv.RPC("RpcAttack", PhotonTargets.All, attackAnim);

        return true;
    }

    [PunRPC]
    void RpcAttack(string a_animName)
    {
        if (isDead)
            return;

        artContainer.SetAnimTrigger(a_animName);
    }

    /// <summary> Releases the attack, and deactivates the charging part if they are currently charging. </summary>
    public void ReleaseAttack()   // once button is no longer held down
    {
        if (!inputAllowed)
            return;

        if (isDead)
            return;

        // no longer holding attack button
        holdButtonState = HoldAttackButtonState.NotHoldingAttack;
        AttackButton.instance.ResetChargeAnim();

        // didn't hold attack button down long enough to charge up and the player isn't holding it for next auto attack
        if (!counterAttackedMidChargeAttack && !controller.isBot && controller.mySkillTree.ChargingAttackRelease())
        {
            shouldAttackAsSoonAsAble = false;
        }
    }

    /// <summary> Resets the attack button's charge animation, as well as sets some variables that if we are about to attack immediately. </summary>
    public void CancelChargedAttack()
    {
        holdButtonState = HoldAttackButtonState.NotHoldingAttack;
        shouldAttackAsSoonAsAble = false;
    }

    /// <summary> When the attack animation has finished, if the player is still holding down the attack button, then flag this attack as a charge attack. </summary>
    public void OnAttackAnimationFinished()
    {
        if (controller.isBot)
            return;

        if (counterAttackedMidChargeAttack)
        {
            counterAttackedMidChargeAttack = false;
            artContainer.artObject.playerAnimator.Play("Special_Intro");

            if (holdButtonState == HoldAttackButtonState.NotHoldingAttack)
                ReleaseAttack();
            return;
        }

        // Holding through the end of an attack, with nothing queued, moves into pre-charge.
        if (holdButtonState == HoldAttackButtonState.HoldingAttack && !shouldAttackAsSoonAsAble)
        {
            controller.SetPreCharging();
        }
    }

    /// <summary> Checks for close-by players, ignoring players who happen to be close but behind the attacker, then damages them. </summary>
    public void OnAttackCheckContact()
    {
        if (!inputAllowed)
            return;

        if (!(pv.isMine))
            return;

        if (!artContainer)
            return;

        Animator playerAnimator = artContainer.artObject.playerAnimator;

        // Don't deal damage during a counter attack
        bool counterAttackAnimIsRunning = playerAnimator.GetCurrentAnimatorStateInfo(0).IsName("CounterAttack") ||
                                            playerAnimator.GetNextAnimatorStateInfo(0).IsName("CounterAttack");
        if (counterAttackAnimIsRunning)
            return;

        // This loops through all of the currently known player instances. Close players are checked to ensure they are ahead of this player and are within range. If the target is valid, they are damaged
        Player targetPlayer;
        if (FindPlayerInAttackRange(out targetPlayer))
        {
            float baseDamage = currentStats.damage;
            float skillDamageMult = controller.skillDamageAdd * (1f + 0.01f * controller.GetSkillMetaLevelModifier(SkillType.DamageBoost));
            // For example, base 10, skillDamageAdd 2 and a meta modifier of 50 give 2 * 1.5 = 3,
            // so 13, which is then multiplied by the rune multiplier. Only the owner reaches this,
            // so the damage is dealt once.
            float damage = (baseDamage + skillDamageMult) * controller.damageRuneMult;

            if (targetPlayer)
                targetPlayer.TakeDamage(damage, controller, DamageTypes.PlayerAttack);
        }
    }

    #endregion

    public void OnDeathAnimationComplete()
    {
        // Player is now fully animated off the map. It can finally be destroyed
        if (isMine)
        {
            controller.DestroyBlob();
        }

    }

    /// <summary>Triggers an animation for gaining health, and gives the player the health they now have on all devices.</summary>
    /// <param name="a_healthIncrease">The amount of health to give the player</param>
	public void AddHealth(float a_healthIncrease, byte a_healthGainSpeedIdx)
    {
        float oldHealth = statsBar.IsLerpingUp() ? statsBar.currentHealth : health;

        float newHealth;
        // While a heal is animating, a new gain stacks on the target the bar is heading to, not on
        // the displayed value. Two quick pickups of 10 starting from 50 therefore end at 70, not
        // 60.
        if(statsBar.IsLerpingUp())
        {
            newHealth = statsBar.currentTargetHealth + a_healthIncrease;
        }
        else
        {
            newHealth = oldHealth + a_healthIncrease;
        }

		if (newHealth > maxHealth) // if we exceed max health, then cap at max health
            newHealth = maxHealth;

        if (oldHealth < maxHealth - Mathf.Epsilon) // if we're not at full health already
        {
            // The RPC is sent only when health is below max, so a pickup at full health produces
            // no RPC and no bar animation.
            pv.RPC("RpcSetHealth", PhotonTargets.All, SmallFloatToShort(oldHealth), SmallFloatToShort(newHealth), a_healthGainSpeedIdx, false);
        }
    }

    /// <summary> Adds a given amound of health to the player instantly, with no slow gain effect. </summary>
    public void AddHealthInstantly(float a_healthIncrease)
    {
        float newHealth = health + a_healthIncrease;

        if (newHealth > maxHealth) // if we exceed max health, then cap at max health
            newHealth = maxHealth;

        if (!controller.isBot)
            MedalsManager.instance.OnHeal(health / maxHealth, newHealth / maxHealth);

        // Mid-heal, the animation starts from the displayed value plus the gain; otherwise it
        // starts from stored health. Both targets use the uncapped sum, and RpcSetHealth applies
        // the cap. The capped newHealth only feeds the medal call.
        if (statsBar.IsLerpingUp())
            pv.RPC("RpcSetHealth", PhotonTargets.All, SmallFloatToShort(statsBar.currentHealth + a_healthIncrease), SmallFloatToShort(health + a_healthIncrease), (byte)0, false);
        else
            pv.RPC("RpcSetHealth", PhotonTargets.All, SmallFloatToShort(health + a_healthIncrease), SmallFloatToShort(health + a_healthIncrease), (byte)0, false);
    }

    /// <summary> Removes health from the player over time. Called as a result of taking something such as a spike. </summary>
    public void SubtractHealth(float a_healthLoss)
    {
        // Mid-heal, the loss animates from the displayed value minus the loss; otherwise it
        // animates from current health down.
        if (statsBar.IsLerpingUp())
            pv.RPC("RpcSetHealth", PhotonTargets.All, SmallFloatToShort(statsBar.currentHealth - a_healthLoss), SmallFloatToShort(health - a_healthLoss), (byte)0, false);
        else
            pv.RPC("RpcSetHealth", PhotonTargets.All, SmallFloatToShort(health), SmallFloatToShort(health - a_healthLoss), (byte)0, false);
    }

    public void SetHealthInstantly(float a_newHealth)
    {
        short newHealth = SmallFloatToShort(a_newHealth);
        pv.RPC("RpcSetHealth", PhotonTargets.All, newHealth, newHealth, (byte)0, true);
    }

    public static short SmallFloatToShort(float f)
    {
        // Convert.ToInt16 rounds to the nearest whole number, with halves going to even. It does
        // not truncate, and it throws OverflowException instead of wrapping when the hundredfold
        // value falls outside -32768..32767. That means health above 327.67 or below -327.68
        // cannot be sent. Every health RPC goes through here, so maxHealth with all its
        // multipliers must stay inside that range.
        return Convert.ToInt16(f * 100f); // i.e., it converts 123.41 to 12341, a short.
    }

    public static float ShortToSmallFloat(short s)
    {
        // 0.01f is not exact in binary, so 12341 comes back as roughly 123.41. Comparisons against
        // these values use Mathf.Epsilon rather than equality, as in AddHealth and RpcSetHealth.
        return s * 0.01f; // i.e., it converts 12341 to 123.41, a float with 2 decimal places at most.
    }

    /// <summary> Sets the player's health on all devices over the network. Used for setting or losing health over time, or setting it instantly. There are other RPC functions that call this
    /// which are those that called by the NPC spawner class in the case of spike and bomb damage. </summary>
    /// <param name="a_newHealthShort">The new health amount, taking damage or healing into account.</param>
    [PunRPC]
    public void RpcSetHealth(short a_currentHealthShort, short a_newHealthShort, byte a_healthGainSpeedIdx, bool a_snapImmediately)
    {
        float currentHealth =   ShortToSmallFloat(a_currentHealthShort);
        float newHealth		=   ShortToSmallFloat(a_newHealthShort);

        // The clamp is needed here because callers send uncapped values. A lower maxHealth after a
        // level change also pulls health down on the next call.
        if (newHealth >= maxHealth)
            newHealth = maxHealth;

        if (statsBar)
        {
			// A snap cancels any running lerp. A gain uses a_healthGainSpeedIdx, which must be a
			// valid index into controller.healthGainSpeeds. Equal values take the loss path.
			if (a_snapImmediately)
			{
				statsBar.CancelHealthLerp();
				statsBar.SetHealthFraction(newHealth, maxHealth);
			}
			else if (newHealth > currentHealth)
			{
				statsBar.StartHealthGain(currentHealth, newHealth, maxHealth, controller.healthGainSpeeds[a_healthGainSpeedIdx]);
			}
			else
			{
				statsBar.StartHealthLoss(currentHealth, newHealth, maxHealth);
			}
		}

        if (currentHealth >  maxHealth)
            currentHealth =   maxHealth;

        // Equal or lower health counts as a hit for the art, so an update that changes nothing
        // still plays OnHit.
        if (newHealth < currentHealth + Mathf.Epsilon && artContainer)
            artContainer.OnHit();	// hides the disk when hit

        // health always takes the new value, with or without a stats bar; the bar only animates
        // toward it.
        health = newHealth;
    }

    /// <summary> A function destructible objects, such as spikes, can call to damage the player. </summary>
    /// <param name="a_damageDealt">How much damage to apply to the player, before damage reduction.</param>
    public bool TakeDamage(float a_damageDealt, Controller a_attacker, DamageTypes a_damageType)
    {
		float damage = a_damageDealt;
		// damage keeps the amount before reduction, for the failed-impact message. damageReduction
		// is a fraction: 0.25 lets 75% through, and 1 blocks everything.
		a_damageDealt	*= 1f - damageReduction;

		// These phases return before any RPC, so no failed-impact effect plays during them.
		if (PhotonGameController.instance.isInPreGame || PhotonGameController.instance.isInPreGameAlmostEnded || PhotonGameController.instance.isGameEnded || PhotonGameController.instance.isInGameStartCountdown)
        {
            return false;    // still in tutorial or pre-game... can't die!
        }

        if (controller.IsInvincible())
        {
            pv.RPC("RpcPlayFailedImpactPFX", PhotonTargets.All, a_attacker.PlayerId, 0f); // Play the "attack hit but did no damage" fail animation
            return false;
        }
        if (a_attacker && controller.team == a_attacker.team && GameModeManager.instance.teamsEnabled)
        {
            pv.RPC("RpcPlayFailedImpactPFX", PhotonTargets.All, a_attacker.PlayerId, 0f); // Play the "attack hit but did no damage" fail animation
            return false;    // if the teammate is damaged (this can only ever happen multiplayer, from random stuff revolving around the run button)
        }

        // This is reached when the incoming damage was 0 or damageReduction is exactly 1. The
        // unreduced amount is sent so the owner's medal tracking counts what the shield absorbed.
        if (a_damageDealt == 0)
        {
            pv.RPC("RpcPlayFailedImpactPFX", PhotonTargets.All, a_attacker.PlayerId, damage); // Play the "attack hit but did no damage" fail animation
            return false;
        }

        // isDead is checked only after the invincibility, team and shield branches, so a dead
        // player can still trigger failed-impact effects.
        if (isDead)
            return false;

        // A counter reflects only basic attacks. Abilities and spikes still land while countering.
        if (isCountering && a_damageType == DamageTypes.PlayerAttack)
        {
            pv.RPC("RpcPlayFailedImpactPFX", PhotonTargets.All, a_attacker.PlayerId, 0f); // Play the "attack hit but did no damage" fail animation
            OnSuccessfulCounter(a_attacker);
            return false;
        }

        // We don't want the player to kill themselves if they touch the tutorial player's charge skill warmup, or if they touch a spike place by the tutorial player
        if (GameModeManager.instance.inTutorial && TutorialManager.instance.BotIsChargeDamageableOnly() && a_damageType != DamageTypes.ReachAttack && a_damageType != DamageTypes.SpinAttack && a_damageType != DamageTypes.SpikeAttack)
        {
            pv.RPC("RpcPlayFailedImpactPFX", PhotonTargets.All, a_attacker.PlayerId, 0f); // Play the "attack hit but did no damage" fail animation
            return false;
        }

        // While the bar is animating a heal, the displayed value, not the target held in health,
        // decides whether this hit kills.
        float currentHealth = statsBar.IsLerpingUp() ? statsBar.currentHealth : health;
        if (a_damageDealt >= currentHealth)
        {
            // The killer id and damage type travel on as -1 or a byte, and the killer level is
            // cast to byte, so levels above 255 would wrap. -1 marks a death with no attacker.
            SetHealthInstantly(0.0f);
            // we only do death FX/statistic calls if we KILL the guy, not just hit him!
            OwningPlayerCallOnDeath(a_attacker ? a_attacker.PlayerId : -1, (byte)a_damageType, (byte)(a_attacker ? a_attacker.level : 0));

            if (a_attacker)
            {
                float xpGained = currentStats.xp;
                if (xpPercentToGiveOnDeathOverride > 0f)
                {
                    float xpPercent = xpPercentToGiveOnDeathOverride;
                    // The override path adds one extra XP point. With xp 200 and an override of
                    // 0.5 it gives 101, while the normal path at 0.5 gives 100. Both casts
                    // truncate: 0.3 of 7 gives 2.
                    a_attacker.SetXP(a_attacker.xp + (int)(xpGained * xpPercent) + 1);
                }
                else
                {
                    float xpPercent = currentStats.xpPercentToGiveOnDeath;
                    a_attacker.SetXP(a_attacker.xp + (int)(xpGained * xpPercent));
                }

            }
        }
        else
        {
            SubtractHealth(a_damageDealt);
        }

		switch(a_damageType)
		{
		case DamageTypes.PlayerAttack:
			// The number sent for the floating text is the damage times 10, truncated, so 12.34
			// damage arrives as 123. The other impact cases below use the same scaling.
			pv.RPC("RpcPlayAttackImpactPFX", PhotonTargets.All, a_attacker.PlayerId, (int)(a_damageDealt*SLIDE_AWAY_FROM_WALLS_WHILE_LEVELLING_UP_SPEED));
			break;
		case DamageTypes.SpinAttack:
			if (controller.isMine)
			{
				pv.RPC("RpcSpinHitFXActivate", PhotonTargets.All, a_attacker.PlayerId, (int)(a_damageDealt*SLIDE_AWAY_FROM_WALLS_WHILE_LEVELLING_UP_SPEED));
			}
			break;
		case DamageTypes.SpikeAttack:
			if (controller.isMine)
			{
				pv.RPC("RpcPlaySpikeImpactPFX", PhotonTargets.All, a_attacker.PlayerId, (int)(a_damageDealt*SLIDE_AWAY_FROM_WALLS_WHILE_LEVELLING_UP_SPEED));
				if (!controller.isBot)
				{
					CameraShake.instance.StartCameraShake("Spike");
				}
			}
			break;
		case DamageTypes.Hook:
			if (controller.isMine)
			{
				pv.RPC("RpcPlayHookImpactPFX", PhotonTargets.All, a_attacker.PlayerId, (int)(a_damageDealt*SLIDE_AWAY_FROM_WALLS_WHILE_LEVELLING_UP_SPEED));
				if (!controller.isBot)
				{
					CameraShake.instance.StartCameraShake("Hook");
				}
			}
			break;
		case DamageTypes.Fireball:
			if (controller.isMine)
			{
				pv.RPC("RpcPlayFireballImpactPFX", PhotonTargets.All, a_attacker.PlayerId, (int)(a_damageDealt*SLIDE_AWAY_FROM_WALLS_WHILE_LEVELLING_UP_SPEED));
			}
			break;
		case DamageTypes.ReachAttack:
			if (controller.isMine)
			{
				pv.RPC("RpcPlayReachAttackImpactPFX", PhotonTargets.All, a_attacker.PlayerId, (int)(a_damageDealt*SLIDE_AWAY_FROM_WALLS_WHILE_LEVELLING_UP_SPEED));
			}
			break;
		case DamageTypes.CounterAttack:
			if ((a_attacker != null && a_attacker.isMine && !a_attacker.isBot) || (controller.isMine && !controller.isBot))
			{
				CameraShake.instance.StartCameraShake("Counter");
			}
			if (controller.isMine)
			{
				pv.RPC("RpcPlayCounterAttackImpactPFX", PhotonTargets.All, a_attacker.PlayerId, (int)(a_damageDealt*SLIDE_AWAY_FROM_WALLS_WHILE_LEVELLING_UP_SPEED));
			}
			break;
		default:
			break;
		}

		if (a_attacker && a_attacker.isMe)
		{
			LogStashData.Instance.TakeDamage(a_damageType, a_damageDealt, true, a_damageDealt >= currentHealth);
		}
		if (controller.isMe)
		{
			LogStashData.Instance.TakeDamage(a_damageType, a_damageDealt, false, a_damageDealt >= currentHealth);
		}

		return true;
    }

    /// <summary>
    /// Updates the leader indicator
    /// </summary>
    public static void UpdateLeaderIndicator(int a_leaderPlayerId)
    {
        if (LeaderIndicator.instance)
        {
            for (int i = 0; i < Controller.instances.Count; i++)
            {
                Controller player = Controller.instances[i];
                // -1 matches no player, so nothing is set; FlagDeactivateIfHolding clears the
                // indicator separately.
                bool isTheLeader = player.PlayerId == a_leaderPlayerId;
                if (player.controlledPlayer != null && isTheLeader)
                {
                    LeaderIndicator.instance.SetLeadersTransform(player.controlledPlayer.statsBar.GetMainRectTransform(), player.team == PlayerController.localInstance.team && GameModeManager.instance.teamsEnabled);
                }
            }
        }
    }

    /// <summary> When a new player joins, tell them this player's current health. </summary>
    /// <param name="a_newPlayer">Who just joined.</param>
    public void UpdateNewlyConnectedPlayer(PhotonPlayer a_newPlayer) // Called by master client when someone joins
    {
		pv.RPC("RpcSendStateToNewPlayer", a_newPlayer, SmallFloatToShort(health));
	}

    /// <summary> Spawns a dead player that is not linked to the controller class, purely a visual representation. </summary>
    private void SpawnDeadPlayer()
    {
        GameObject deadPlayer = PhotonNetwork.Instantiate("DeadPlayer", transform.position, transform.rotation, 0);
		Extensions.GetPhotonView(deadPlayer).RPC("RpcDeadPlayerInit", PhotonTargets.All, controller.PlayerId, level, controller.equip.colour, currentStats.scale.x);
    }

    [PunRPC]
    public void RpcOnDisableEffectBegin() // Players may disable effect abilities later (counter, immune)
    {
        ButtonChargeSkill chargeSkill = controller.mySkillTree.GetChargeSkill();
        if (chargeSkill != null)
            chargeSkill.OnAttackCancelled();

		artContainer.SetAnimTrigger("Stun");

        if (controller.isChargingAttack || controller.isPreChargingAttack)
        {
			RpcStunnedWhileChargingAttack();
		}
	}

    [PunRPC]
    void RpcStunnedWhileChargingAttack()
    {
		PlayChargeAttackPFX(0);
		controller.RpcStunnedWhileChargingAttack();
	}

    /// <summary> When a stun ends, turn off the PFX that is showing the player being stunned. </summary>
    private void OnStunEnd()
    {
        if (pv.isMine)
        {
            pv.RPC("EndStunPFX", PhotonTargets.All);
        }

    }
    public void PlayLevelUpPFX()
    {
        // Switching the effect off and on again restarts it even when it is already active. The
        // same pattern is used for every effect below.
        controller.levelUpPFX.SetActive(false);
        controller.levelUpPFX.SetActive(true);

        if (isMine && !controller.isBot)
            EventTextManager.instance.SpawnText(EventTextType.LEVEL_UP, 0, transform, false);
    }

    public void PlayChargeAttackPFX(int a_chargeAmount)
    {
		// Every charge level is cleared first, so at most one is visible afterwards.
		for (int i = 0; i < controller.chargePFX.Length; ++i)
		{
			controller.chargePFX[i].SetActive(false);
		}
		if (controller.preChargePFX) {
            controller.preChargePFX.SetActive(false);
        }

		// Valid amounts are 1 to chargePFX.Length, mapped to index amount - 1; with 3 levels, 2
		// gives index 1. Any negative amount shows pre-charge. 0 or an out-of-range amount leaves
		// everything off.
		if (a_chargeAmount <= controller.chargePFX.Length && a_chargeAmount > 0)
		{
			controller.chargePFX[a_chargeAmount - 1].SetActive(true);
			artContainer.OnChargeIncreased();
		}
		else if (a_chargeAmount < 0 && controller.preChargePFX) {
            controller.preChargePFX.SetActive(true);
        }

		if (a_chargeAmount > 0)
		{
			artContainer.SetAnimTrigger("Special");
		}
		else
		{
			artContainer.ResetAnimTrigger("Special");
		}
	}

    /// <summary> Disables current player, brought up when there is an end-game condition, if a player joins late, or another has left and the first to join has won </summary>
    public void Disable(bool a_setInputAllowed = true)
    {
        // interrupt current ability, such as if he is slamming or reaching
        controller.CancelAbility();

        // he can no longer control his character, as he has either won or lost
        if (a_setInputAllowed)
            inputAllowed = false;

        // stop the agent, if they are a bot
        if (controller.isBot)
        {
            // Only bots stop their NPC and closest-player loops here.
            BotController botController = controller as BotController;
            if (botController.agent != null)
                botController.agent.enabled = false;

            if (checkForNPCsCoroutine != null)
                StopCoroutine(checkForNPCsCoroutine);
            if (refreshClosestPlayerCoroutine != null)
                StopCoroutine(refreshClosestPlayerCoroutine);
        }
    }

    /// <summary> Called by the "Reach" animation when it gets to the point where we want to fire the fireball </summary>
    public void ThrowFireballOrHookFromAnim()
    {
        // The lock is cleared before the ownership check, so every client stops forcing the
        // rotation.
        lockedAttackRotation = Quaternion.identity;

        if (!isMine)
            return;

        controller.abilityComponent.currentAbility.EndAbility(true);

        // Throw the fireball from the character position
        PhotonNetwork.Instantiate(fireballAnimIsForFireball ? "Fireball" : "Hook", transform.position, controller.GetAbilityOrPickupRotation(false), 0, new object[] { controller.PlayerId });
    }

    /// <summary> Called by the "Reach" animation. </summary>
    public void PlayFireballOrHookStartPFX()
    {
        if (fireballAnimIsForFireball)
        {
            if (controller.startFireballPFX)
            {
                controller.startFireballPFX.SetActive(false);
                controller.startFireballPFX.SetActive(true);
            }
        }
        else if (controller.startHookPFX)
        {
            controller.startHookPFX.SetActive(false);
            controller.startHookPFX.SetActive(true);
        }
        
    }

    /// <summary> Interrupts the reach attack if it is currently playing. </summary>
    private void OnReachAttackAnimationInterrupted()
    {
        ButtonChargeSkill chargeSkill = controller.mySkillTree.GetChargeSkill();

        // If we were charging a reach attack, cancel it
        if (chargeSkill != null && chargeSkill.type == SkillType.Reach)
        {
            ReachSkill reachSkill = chargeSkill as ReachSkill;
            if (reachSkill.isReachAttacking)
            {
                reachSkill.isReachAttacking = false;
                reachSkill.currentCharge = 0;
            }
        }
    }

    /// <summary> Enables damage reduction for a certain duration. Sent to everyone via RPC, refers to the Immune Ability. </summary>
    /// <param name="a_damageReduction">How much damage to subtract from attacks</param>
    /// <param name="a_duration">How long to remain immune for</param>
    [PunRPC]
    void RpcShieldAbilityActivate(float a_damageReduction, float a_duration)
    {
        // A fraction used by TakeDamage: 1 blocks all damage.
        damageReduction = a_damageReduction;
        immuneToDisablesFromOthers = true;

        controller.shieldPFX.SetActive(false);
        controller.shieldPFX.SetActive(true);

        // For example, a duration of 5 with an effect that runs 1.5 s gives a 3.5 s pause.
        if (controller.shieldPFXPauseScript != null)
            controller.shieldPFXPauseScript.pauseDuration = a_duration - controller.shieldPFXPauseScript.pfxDuration;

        StartCoroutine(EndShieldAbility(a_duration));

        if (isMine && !controller.isBot)
        {
			AudioController.Play("Player_Ability_Shield_Lp");
            AudioController.Play("Player_Ability_Shield_Start");
		}
        else
        {
            AudioController.Play("NPC_Ability_Shield_Lp",transform);
            AudioController.Play("NPC_Ability_Shield_Start", transform);
        }

        statsBar.OnStatusEffectStart(StatsBar.StatusEffectTypes.Immune, a_duration);
    }

    /// <summary> Called by RpcShieldAbilityActivate, ends damage reduction after a certain amount of time. </summary>
    IEnumerator EndShieldAbility(float a_duration)
    {
        yield return new WaitForSeconds(a_duration);

        immuneToDisablesFromOthers = false;
        damageReduction = 0;

        if (isMine && !controller.isBot)
        {
            AudioController.Stop("Player_Ability_Shield_Lp");
            AudioController.Play("Player_Ability_Shield_Stop");
        }
        else
        {
            AudioController.Stop("NPC_Ability_Shield_Lp");
            AudioController.Play("NPC_Ability_Shield_Stop", transform);
        }

        statsBar.OnStatusEffectEnd(StatsBar.StatusEffectTypes.Immune);
    }

    /// <summary> Enables the counter status, which is the invincibility and ability to stun players on contact until a given amount of time has passed. </summary>
    /// <param name="a_duration">To the to remain in counter mode for, after which the counter state will wear off</param>
    [PunRPC]
    void RpcCounterActivate(float a_duration)
    {
        isCountering = true;

        controller.counterPFX.SetActive(false);
        controller.counterPFX.SetActive(true);

        // The handle is kept so RpcCounterAttack can stop the timer when a counter lands.
        endCounterAbilityCoroutine = StartCoroutine(EndCounterAbility(a_duration));

        statsBar.OnStatusEffectStart(StatsBar.StatusEffectTypes.Counter, a_duration);
    }

    /// <summary> Ends the counter status after a given amount of seconds. </summary>
    IEnumerator EndCounterAbility(float a_duration)
    {
        yield return new WaitForSeconds(a_duration);

        isCountering = false;

        // Ending a counter also clears immunity and damage reduction.
        immuneToDisablesFromOthers = false;
        damageReduction = 0;

        statsBar.OnStatusEffectEnd(StatsBar.StatusEffectTypes.Counter);
        if (isMine)
        {
            controller.abilityComponent.currentAbility.EndAbility(true);
        }
    }

    /// <summary> Tell everyone that this player has successfully countered another player. </summary>
    /// <param name="a_attacker">The attacker that has been countered.</param>
    void OnSuccessfulCounter(Controller a_attacker)
    {
        pv.RPC("RpcCounterAttack", PhotonTargets.All, a_attacker.PlayerId);
    }

    [PunRPC]
    public void RpcFlagActivate(double a_collectedTime) // called when collecting it, if it isn't already being held by someone else
    {
        if (isMine)
            Flag.OnCollectedLocal(this, a_collectedTime);
        else
        {
            if (!Flag.OnCollectedRemote(this, a_collectedTime))
                return;
        }

        AudioController.Play("Game_BallPickup");

        controller.flagHeldPFX.SetActive(false);
        controller.flagHeldPFX.SetActive(true);

        UpdateLeaderIndicator(controller.PlayerId); // this is authoritative for all current connected players... but on a new player joining (joinRandom or join room) we need to send an RPC upon joining this room. otherwise this state is not resolved
    }

    /// <summary> Drops the flag, restoring their move speed back to normal, and informing everyone of the event </summary>
    public void FlagDeactivateIfHolding()
    {
        if (Flag.playerHoldingFlag == this)
        {
            Flag.OnDropped();

            // The drop sound and team feed play only when the drop comes from death;
            // PlayerController.localInstance must exist.
            if (isDead)
            {
                AudioController.Play("Game_BallDropped");
                if (controller.team == PlayerController.localInstance.team)
                    HUDManager.instance.teamFeed.ShowOwnTeamHasDroppedFlag();
                else
                    HUDManager.instance.teamFeed.ShowOtherTeamHasDroppedFlag();
            }

            controller.flagHeldPFX.SetActive(false);

            // 1 is the neutral value in the move-speed product.
            controller.pickupSpeedMult = 1f;

            UpdateLeaderIndicator(-1);
            LeaderIndicator.instance.SetLeadersTransform(null);
        }
    }

    /// <summary> Removes this instance from the player static list. </summary>
    public void RemoveInstance()
    {
        // Both RpcOnDeath and OnDestroy call this, so the Contains check turns a second call into
        // a no-op.
        if (instances.Contains(this))
            instances.Remove(this);

        LevelManager.RemoveEntity(LevelManager.GridEntities.PLAYER, this);
    }

    /// <summary> Adds this instance to the player static list. </summary>
    public void AddInstance()
    {
        if (instances == null)
            instances = new List<Player>();

        // There is no duplicate check here; InitialiseFromControllerAll calls this once per spawn.
        instances.Add(this);
    }


    [PunRPC]
    void CallTakeDamageOnOwningPlayer(float a_damage, int a_attackerId, byte a_damageType)
    {
        // called by the master client on the owning player
        TakeDamage(a_damage, Controller.GetControllerFromIndex(a_attackerId), (DamageTypes)a_damageType);
    }

    [PunRPC]
	void RpcCounterAttack(int a_attackerId)
	{
        if (controller.abilityComponent.currentAbility)
            controller.abilityComponent.currentAbility.EndAbility(true);

		isCountering = false;
		controller.counterPFX.SetActive(false);

        if (endCounterAbilityCoroutine != null)
            StopCoroutine(endCounterAbilityCoroutine);

		artContainer.SetAnimTrigger("CounterAttack");

        if (controller.mySkillTree.GetIsChargingSkill())
        {
            // Read by OnAttackAnimationFinished, which then replays Special_Intro instead of
            // entering pre-charge.
            counterAttackedMidChargeAttack = true;
        }

        if (isMine && !controller.isBot)
            MedalsManager.instance.OnCounter();

        OnReachAttackAnimationInterrupted();

        if (controller.shouldFaceChargingAttackDirection)
            controller.StartCoroutine(controller.ReenableDirectionChanges(currentStats.attackAnimationDurations));

        Controller attacker = Controller.GetControllerFromIndex(a_attackerId);
		// The stun's source is this player, so the attacker's own immunity blocks it.
		if (attacker && attacker.controlledPlayer)
		{
			// Stun the player's attacking the defender
			attacker.controlledPlayer.Stun(this, CounterAbilityStats.GetStunDuration(level));
			// ...and deal damage
			if (attacker.isMine) // The player that owns the attacking player also deals the damage
            {
                // Only the attacker's owning client applies the counter damage, so it lands once.
                attacker.controlledPlayer.TakeDamage(CounterAbilityStats.GetDamage(level), controller, DamageTypes.CounterAttack);
            }
        }

        statsBar.OnStatusEffectEnd(StatsBar.StatusEffectTypes.Counter);
    }

    [PunRPC]
    void PlayStunPFX(float a_duration)
    {
        controller.stunPFX.SetActive(false);
        controller.stunPFX.SetActive(true);
        controller.stunPFX.transform.rotation = Quaternion.identity;

        statsBar.OnStatusEffectStart(StatsBar.StatusEffectTypes.Stun, a_duration);
        if (controller.isMine && !controller.isBot)
        {
            AudioController.Play("Player_Stun");
            AudioSnapshotManager.instance.stunned.TransitionTo(0.1f);
            AudioController.Play("Player_Stun_Tone");
        }
        else
        {
            AudioController.Play("NPC_Stun", transform.position);
        }

        if (controller.isBot)
        {
            var botController = controller as BotController;
            if (botController.agent)
            {
                ((BotController)controller).agent.enabled = false;
            }
        }

        StartCoroutine(SetHeightFromStun());
        stunPFXPlaying = true;
     }

    [PunRPC]
    void EndStunPFX()
    {
        controller.stunPFX.SetActive(false);

        if (controller.isBot)
        {
            var botController = controller as BotController;
            if (botController.agent)
            {
                botController.agent.enabled = true;
            }
        }

        statsBar.OnStatusEffectEnd(StatsBar.StatusEffectTypes.Stun);
        if (controller.isMine && !controller.isBot)
        {
            AudioSnapshotManager.instance.normal.TransitionTo(0);
            AudioController.Stop("Player_Stun_Tone");
        }

        stunPFXPlaying = false;
    }

    [PunRPC]
    void RpcPlayFailedImpactPFX(int a_playerId, float a_damageThatWouldHaveBeenDealt)
    {
        Controller attacker = Controller.GetControllerFromIndex(a_playerId);
        PlayAboveHeadPFX(attacker, controller.failedAttackImpactPfx);

        if (isMine && !controller.isBot && a_damageThatWouldHaveBeenDealt > 0f)
            MedalsManager.instance.OnShieldedDamage(a_damageThatWouldHaveBeenDealt);
    }

    [PunRPC]
    void RpcSpinHitFXActivate(int a_playerId, int a_damageDealt)
    {
        Controller attackingPlayer = Controller.GetControllerFromIndex(a_playerId);
        // Show the damage event text above the player that dealt the damage
        if ((attackingPlayer && attackingPlayer.isMine && !attackingPlayer.isBot) || (isMine && !controller.isBot))
        {
            if (attackingPlayer.controlledPlayer != null)
            {
                EventTextManager.instance.SpawnDirectionMoveText(EventTextType.DAMAGE_ABILITY, a_damageDealt, transform.position, transform.position - attackingPlayer.controlledPlayer.position);
            }
        }
        PlayAboveHeadPFX(attackingPlayer, controller.spinHitPFX);
        if (attackingPlayer.isMine && !attackingPlayer.isBot)
        {
            AudioController.Play("TapAbility_Spin_Impact");
        }
        else
        {
            AudioController.Play("NPC_TapAbility_Spin_Impact", attackingPlayer.transform.position);
        }
        if (isMine && !controller.isBot || (attackingPlayer && attackingPlayer.isMine && !attackingPlayer.isBot))
        {
            CameraShake.instance.StartCameraShake("SpinHit");
        }
    }

    [PunRPC]
    void RpcPlayAttackImpactPFX(int a_playerId, int a_damageDealt)
    {
        Controller attackerController = Controller.GetControllerFromIndex(a_playerId);

        if (attackerController != null && attackerController.isMine && !attackerController.isBot || (controller.isMine && !controller.isBot))
            CameraShake.instance.StartCameraShake("GetHit");

        // Show the damage event text above the player that dealt the damage
        if ((attackerController && attackerController.isMine && !attackerController.isBot) || (isMine && !controller.isBot))
        {
            if (attackerController.controlledPlayer)
            {
                EventTextManager.instance.SpawnDirectionMoveText(EventTextType.DAMAGE, a_damageDealt, transform.position, transform.position - attackerController.controlledPlayer.position);
            }
        }
        if (attackerController != null)
        {
            PlayAboveHeadPFX(attackerController, controller.attackImpactPfx);

            if (attackerController.controlledPlayer)
            {
                if (attackerController.isMine && !attackerController.isBot)
                {
                    AudioController.Play(attackerController.controlledPlayer.artContainer.weaponLocator.weaponArt.playerAttackNPCImpactSFX);
                }
                else if (isMine && !controller.isBot)
                {
                    AudioController.Play(attackerController.controlledPlayer.artContainer.weaponLocator.weaponArt.playerAttackImpactSFX);
                }
                else
                {
                    AudioController.Play(attackerController.controlledPlayer.artContainer.weaponLocator.weaponArt.npcAttackImpactSFX, transform.position);
                }
            }
        }
    }

    [PunRPC]
    void RpcPlayCounterAttackImpactPFX(int a_playerId, int a_damageDealt)
    {
        Controller attackerController = Controller.GetControllerFromIndex(a_playerId);

        // Show the damage event text above the player that dealt the damage
        if ((attackerController && attackerController.isMine && !attackerController.isBot) || (isMine && !controller.isBot))
        {
            if (attackerController.controlledPlayer)
            {
                EventTextManager.instance.SpawnDirectionMoveText(EventTextType.DAMAGE_ABILITY, a_damageDealt, transform.position, transform.position - attackerController.controlledPlayer.position);
            }
        }
        if (attackerController != null)
        {
            PlayAboveHeadPFX(attackerController, controller.counterImpactPfx);

            if (attackerController.controlledPlayer)
            {
                if (isMine && !controller.isBot)
                {
                    AudioController.Play(attackerController.controlledPlayer.artContainer.weaponLocator.weaponArt.playerAttackImpactSFX);
                }
                else
                {
                    AudioController.Play(attackerController.controlledPlayer.artContainer.weaponLocator.weaponArt.npcAttackImpactSFX, transform.position);
                }
            }
        }
    }

    [PunRPC]
    void RpcPlayReachAttackImpactPFX(int a_playerId, int a_damageDealt)
    {
        Controller attacker = Controller.GetControllerFromIndex(a_playerId);
        if ((attacker && attacker.isMine && !attacker.isBot) || (isMine && !controller.isBot))
        {
            CameraShake.instance.StartCameraShake("Reach");
            if (attacker.controlledPlayer)
            {
                EventTextManager.instance.SpawnDirectionMoveText(EventTextType.DAMAGE_ABILITY, a_damageDealt, transform.position, transform.position - attacker.controlledPlayer.position);
            }
        }
        PlayAboveHeadPFX(attacker, controller.reachAttackImpactPFX);
    }

    [PunRPC]
    void RpcPlayHookImpactPFX(int a_playerId, int a_damageDealt)
    {
        Controller attacker = Controller.GetControllerFromIndex(a_playerId);
        if ((attacker && attacker.isMine && !attacker.isBot) || (isMine && !controller.isBot))
        {
            if (attacker.controlledPlayer)
            {
                EventTextManager.instance.SpawnDirectionMoveText(EventTextType.DAMAGE_ABILITY, a_damageDealt, transform.position, transform.position - attacker.controlledPlayer.position);
            }
        }
    }

    [PunRPC]
    void RpcPlayFireballImpactPFX(int a_playerId, int a_damageDealt)
    {
        Controller attacker = Controller.GetControllerFromIndex(a_playerId);
        if ((attacker && attacker.isMine && !attacker.isBot) || (isMine && !controller.isBot))
        {
            if (attacker.controlledPlayer)
            {
                EventTextManager.instance.SpawnDirectionMoveText(EventTextType.DAMAGE_ABILITY, a_damageDealt, transform.position, transform.position - attacker.controlledPlayer.position);
            }
        }
    }

    [PunRPC]
    void RpcPlaySpikeImpactPFX(int a_playerId, int a_damageDealt)
    {
        Controller attacker = Controller.GetControllerFromIndex(a_playerId);
        PlayAboveHeadPFX(attacker, controller.spikeImpactPFX);
        if ((attacker && attacker.isMine && !attacker.isBot) || (isMine && !controller.isBot))
        {
            if (attacker.controlledPlayer)
            {
                EventTextManager.instance.SpawnDirectionMoveText(EventTextType.DAMAGE_ABILITY, a_damageDealt, transform.position, transform.position - attacker.controlledPlayer.position);
            }
        }
        
        if (attacker.isMine && !attacker.isBot)
        {
            AudioController.Play("TapAbility_Ice_Impact");
        }
        else
        {
            AudioController.Play("NPC_TapAbility_Ice_Impact", attacker.transform.position);
        }
    }

    private void PlayAboveHeadPFX(Controller a_attackingPlayer, GameObject a_pfx)
    {
        // Orient attack impact effects relative to the attacker so it is above their head
        if (a_attackingPlayer && a_attackingPlayer.controlledPlayer)
        {
            // Scale PFX with player size
            Vector3 localScale = artContainer.artObject.playerAnimator.transform.lossyScale;
            // Skips scaling when this player's art has zero scale, which would otherwise divide by
            // zero.
            if (localScale != Helpers.Vec3Zero)
            {
                Vector3 attackingPlayerScale = a_attackingPlayer.controlledPlayer.artContainer.artObject.playerAnimator.transform.lossyScale;
                // The parent scale is the attacker's size over this player's size. For example,
                // attacker 2 over self 1 gives 2, cancelling this player's own scale.
                aboveHeadPFXParent.transform.localScale = new Vector3(attackingPlayerScale.x / localScale.x, attackingPlayerScale.y / localScale.y, attackingPlayerScale.z / localScale.z);
            }
        }

        a_pfx.SetActive(false);
        a_pfx.SetActive(true);
    }

    #region NetworkCallbacks

    private void InitialiseFromControllerAll(int a_playerId)
    {
        for (int i = 0; i < Controller.instances.Count; i++)
        {
            if (Controller.instances[i].PlayerId == a_playerId)
            {
                controller = Controller.instances[i];
                break;
            }
        }

        // assume that if we couldn't find the player, then this player is probably in the middle of spawning in...
        //  there is some very rare race condition (if someone joins and instantiates between WaitingForPlayersToSpawn turning off and Init getting called AND my intuition is wrong about a late player not spawning me)
        if (controller == null)
        {
            // Falls back to the local controller when no PlayerId matches.
            for (int i = 0; i < Controller.instances.Count; i++)
            {
                if (Controller.instances[i].isMine)
                {
                    controller = Controller.instances[i];
                    break;
                }
            }
        }

        controller.hasSpawnedFirstPlayer = true;

        controller.ResetStateAll();

        // Restarting the loop keeps a single NPC check on an instance that is initialised again.
        if (checkForNPCsCoroutine != null)
            StopCoroutine(checkForNPCsCoroutine);

        checkForNPCsCoroutine = StartCoroutine(CheckForNPCs());
        controller.controlledPlayer = this;

        // reparent the pfx
        controller.ReparentPFX(true);

        // This is base health without skill or rune multipliers; OnLevelChanged(false, 1, 1) below
        // raises it to the full maxHealth.
        health = currentStats.health;

        // we need to create the stats bar for multiplayer cases, because it may not have been created already
        if (!statsBar)
            controller.CreateStatsBar();

        int activeSkills = 0;
        SkillTree skillTree = controller.mySkillTree;
        if (skillTree.activePlayerSkills.Count > 0)
            activeSkills = skillTree.CalculateActiveOfType(skillTree.activePlayerSkills[0]);

        statsBar.SetChargeBarsActive(activeSkills);
        statsBar.transform.localPosition = Helpers.WorldToCanvas(transform.position);
        statsBar.gameObject.SetActive(true);

        statsBar.ResetBar(health, level, xp, currentStats.xp);

        AddInstance();

        // The art must exist before OnLevelChanged, which reads the animator through
        // artContainer.artObject.
        InitialiseArtContainer();
        artContainer.EquipItems(Global.settings.weaponPrefabSingleHanded, Global.settings.shieldPrefab, Global.settings.hatPrefab, Global.settings.facePrefab, Global.settings.tailPrefab,
                                Global.settings.weaponsSingleHanded[(int)controller.equip.weapon], Global.settings.hats[(int)controller.equip.hat], Global.settings.faces[(int)controller.equip.face], Global.settings.tails[(int)controller.equip.tail]);


        if (HUDScoreboard.instance)
            HUDScoreboard.instance.RefreshEntryColor(controller); // update stuff such as the player's blob colour, which could change if joining a game where there is already someone using default equip

        // Percents of 1 put health at the full max and take the animated path, not the snap.
        OnLevelChanged(false, 1, 1);

        controller.abilityComponent.SetSelectedAbilities(controller.ability1, controller.ability2);

        // Bots move only on the master client, so their navmesh agent is disabled everywhere else.
        if (controller.isBot && !PhotonNetwork.isMasterClient)
        {
            GetComponent<UnityEngine.AI.NavMeshAgent>().enabled = false;
        }
    }

    [PunRPC]
    public override void RPCOwningPlayerOnDeath(int a_killerId, byte a_damageType, byte a_killerLevel)
    {
        // Invincible players ignore the death call entirely, before the base handling runs.
        if (controller.IsInvincible())
        {
            return;
        }

        base.RPCOwningPlayerOnDeath(a_killerId, a_damageType, a_killerLevel);

        inputAllowed = false;

        if (!controller.isBot)
        {
            VirtualStick.ResetAllAttackSticks();
            MedalsManager.instance.OnDeath(Controller.GetControllerFromIndex(a_killerId));
            AudioController.Play("Player_Death");
            AudioSnapshotManager.instance.normal.TransitionTo(0);
        }

        // One spawn per npcsToSpawnOnDeath; 0 spawns none.
        for (int i = 0; i < currentStats.npcsToSpawnOnDeath; i++)
        {
            NPCSpawner.instance.SpawnFromPlayer(this, false);
        }
    }

    [PunRPC]
    protected override void RpcOnDeath(int a_killerId, byte a_damageType, byte a_killerLevel)
    {
        base.RpcOnDeath(a_killerId, a_damageType, a_killerLevel);

        // player will be be animated before they are destroyed entirely
        artContainer.SetAnimTrigger("Death");

        // Stop showing the state bar of the player in level mode
        statsBar.gameObject.SetActive(false);

        controller.CancelAbility();

        controller.wasStunnedDuringLastDeath = stunPFXPlaying;

        // -1 means there was no attacker, so no one scores the kill.
        if (a_killerId != -1)
        {
            controller.myKiller = Controller.GetControllerFromIndex(a_killerId);
            controller.myKiller.AddScore((byte)Variables.GetInt("ScorePerKill"));
            controller.myKiller.OnKill(controller, (DamageTypes)a_damageType, a_killerLevel);

            if (controller.myKiller.isMine && !controller.myKiller.isBot)
            {
                AudioController.Play("Player_Death_NPC");
            }
        }

        // Remote players and bots use the positional death sound.
        if (!isMine || controller.isBot)
        {
            AudioController.Play("NPC_Death", transform.position);
        }

        // Removing the instance also takes the player off the grid, so radius queries skip the
        // dead body.
        RemoveInstance();

        // move these PFXs onto the LevelPlayers object instead, so that they don't get destroyed when the hero does,
        // so they can play to the end
        // if they're playing to begin with!
        controller.ReparentPFX(false);

    }

    [PunRPC]
    void RpcSendStateToNewPlayer(short a_healthFromSmallFloat)
    {
        // Snapping sets a late joiner's bar to the value with no animation.
        RpcSetHealth(a_healthFromSmallFloat, a_healthFromSmallFloat, 0, true);
    }

    [PunRPC]
    public void RpcPlaySlamPFX(float a_slamDuration, float a_radius)
    {
        controller.slamWarmupPFX.radius = a_radius;
        controller.slamWarmupPFX.ResetCircle(a_slamDuration);
		controller.slamWarmupPFX.gameObject.SetActive(false);
        controller.slamWarmupPFX.gameObject.SetActive(true);

        // now all players will show slam start animations locally
		if (artContainer)
			artContainer.SetAnimTrigger("Slam");
    }

    [PunRPC]
    public void RpcDashStarted()
    {
        // Zero scale hides the art during the dash; RpcDashEnded sets it back to one.
        artContainer.artObject.transform.localScale = Helpers.Vec3Zero;

        GameObject dashPrefab = Warrior.Ability.AbilityManager.instance.GetAbilityPrefab(Warrior.Ability.EAbilityType.Dash);
        Warrior.Ability.DashAbility dashScript = dashPrefab.GetComponent<Warrior.Ability.DashAbility>();
        if (dashScript.DashBeginPFX != null)
        {
            Instantiate(dashScript.DashBeginPFX, transform.position, transform.rotation);
        }

		if (isMine && !controller.isBot)
		{
			AudioController.Play("Player_Dash");
		}
		else
		{
			AudioController.Play("NPC_Dash", transform.position);
		}

		if (controller.abilityIndicator && isMine)
            controller.abilityIndicator.SetActive(false);
    }

    [PunRPC]
    public void RpcDashEnded()
    {
        artContainer.artObject.transform.localScale = Helpers.Vec3One;

        GameObject dashPrefab = Warrior.Ability.AbilityManager.instance.GetAbilityPrefab(Warrior.Ability.EAbilityType.Dash);
        Warrior.Ability.DashAbility dashScript = dashPrefab.GetComponent<Warrior.Ability.DashAbility>();
        if (dashScript.DashEndPFX != null)
        {
            Instantiate(dashScript.DashEndPFX, transform.position, transform.rotation);
        }
    }

    [PunRPC]
    void RpcHealAbilityActivate()
    {
        controller.healPFX.SetActive(false);
        controller.healPFX.SetActive(true);
    }

    [PunRPC]
    void RpcHealPickupActivate()
    {
        controller.healPickupPFX.SetActive(false);
        controller.healPickupPFX.SetActive(true);
    }

    [PunRPC]
    void StartReachAttack(byte a_chargeAmount)
    {
        SkillTree skillTree = controller.mySkillTree;
        int reachSkillIndex = skillTree.CalculateActiveOfType(SkillType.Reach);

        List<BaseSkill> allReachSkills = skillTree.allSkillsDictionary[SkillType.Reach];
        // reachSkillIndex is 1-based here, so an active reach skill is required; a value of 0
        // would index -1.
        ReachSkill reachSkill = allReachSkills[reachSkillIndex - 1] as ReachSkill;
        reachSkill.currentCharge = a_chargeAmount;

        // a_chargeAmount is 1-based: charge 2 loads path index 1. A charge of 0 cannot be used.
        GameObject reachPFX = (GameObject)Instantiate(Resources.Load(reachSkill.reachPFXResourcePath[a_chargeAmount - 1]), transform.position, transform.rotation);
        // The effect is removed locally after 5 seconds.
        DelayedDestroyManager.instance.LocalDestroyAfterDelay(reachPFX, 5);

        // The table is indexed [charge - 1][level - 1], so charge 3 at level 4 reads [2][3].
        float scale = reachSkill.scalePerChargePerLevel[a_chargeAmount - 1][level - 1];
        reachPFX.transform.localScale = new Vector3(scale, scale, scale);

        // destroy the reach skill indicator, if there is one
        if (reachSkill.reachIndicator != null)
            Destroy(reachSkill.reachIndicator.gameObject);

        // if we're not the highest skill, set the current charge value on the next skill level
        if (reachSkillIndex+1 < allReachSkills.Count)
            (allReachSkills[reachSkillIndex] as ReachSkill).currentCharge = a_chargeAmount;

        artContainer.SetAnimTrigger("Thrust_Special");

        // Locks facing for the thrust; Update applies this rotation every frame while it is not
        // identity.
        lockedAttackRotation = transform.rotation;

        if (controller.isMine && !controller.isBot)
        {
            AudioController.Play("TapAbility_Reach_Attack");
        }
        else
        {
            AudioController.Play("NPC_TapAbility_Reach_Attack", transform.position);
        }
    }
    
    [PunRPC]
    void RpcStartFireball()
    {
        // Read later by ThrowFireballOrHookFromAnim and PlayFireballOrHookStartPFX, because both
        // attacks share the Fireball animation.
        fireballAnimIsForFireball = true;

        artContainer.SetAnimTrigger("Fireball");

        lockedAttackRotation = transform.rotation;
        OnReachAttackAnimationInterrupted();

        if (controller.isChargingAttack || controller.isPreChargingAttack)
            artContainer.SetAnimTrigger("Special");
		
    }

    [PunRPC]
    void RpcStartHook()
    {
        fireballAnimIsForFireball = false;

        artContainer.SetAnimTrigger("Fireball");

        lockedAttackRotation = transform.rotation;
        OnReachAttackAnimationInterrupted();

        if (controller.isChargingAttack || controller.isPreChargingAttack)
            artContainer.SetAnimTrigger("Special");
        
    }

    /// <summary> Photon callback </summary>
    public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // Base data goes first. Reads must follow the same order as writes, with
        // animationIsRunning last.
        base.OnPhotonSerializeView(stream, info);

        if (stream.isWriting) // sending
        {
            // Only the owner computes animationIsRunning in Update; other copies take the streamed
            // value.
            stream.SendNext(animationIsRunning);
        }
        else // receiving
        {
            animationIsRunning = (bool)stream.ReceiveNext();
        }
    }

    #endregion
}
