/*
 * Tracks one networked participant, either a human or a bot, that lives apart from the Player body
 * it spawns and controls; it holds that participant's level, xp, kills, deaths, score, skills,
 * held pickup and speed multipliers. Every controller joins the shared static instances list in
 * Awake and leaves it in OnDestroy, and the static helpers use that list to balance teams, find a
 * controller by PlayerId and lock movement. Awake makes a private inactive copy of each
 * particle-effect prefab, and ReparentPFX attaches those copies to each newly spawned body or
 * detaches them again. State moves between clients through Photon RPCs. UniqueIdHasBeenSet and
 * RpcSetEquip form a two-call handshake before the first spawn, RpcSetXP turns xp into level-ups
 * and skill grants, and UpdateNewlyConnectedPlayer sends a snapshot to a player who joins late.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using Warrior.Ability;

/// <summary>
/// Base for human and bot controllers; subclasses override the virtual members, and a bot is
/// expected to be a BotController because several methods cast this to that type whenever isBot is
/// true.
/// </summary>
public class Controller : Photon.MonoBehaviour
{
    public Equipment equip { get; protected set; }
    public PhotonView pv { get { return photonView; } }

    /// <summary>
    /// True for the owner of the photon view, and in offline mode for every controller, bots
    /// included; isMe narrows this to the local human.
    /// </summary>
    public bool isMine { get { return pv.isMine || PhotonNetwork.offlineMode; } }
    public bool isMe { get { return isMine && !isBot; } }
    /// <summary>
    /// False in this class. Any override that returns true must belong to a BotController, because
    /// Awake, SetLevel, RpcSetXP and RpcSendStateToNewController cast this to BotController
    /// whenever isBot is true.
    /// </summary>
    public virtual bool isBot
    {
        get { return false; }
    }

    /// <summary>
    /// Defaults to the photon view ID. SpawnPlayer sends this value as the instantiation data of
    /// the body, and GetControllerFromIndex matches on it.
    /// </summary>
    public virtual int PlayerId
    {
        get { return pv.viewID; }
    }

    public string playFabUserID { get; set; }

    public bool isDead { get; protected set; }

    public string playerNameString { get; protected set; }

    public float timeAlive { get; private set; }

    /// <summary>
    /// Gives spawn protection while timeAlive is below the current level's spawnInvincibilityTime.
    /// Example: with a time of 3 s and timeAlive at 1.2 it returns true. Inside the tutorial it
    /// returns false until the step becomes TutorialStep_Gameplay. ResetStateAll sets timeAlive
    /// back to 0, which starts the window again.
    /// </summary>
    public bool IsInvincible()
    {
        return timeAlive < currentStats.spawnInvincibilityTime && !(GameModeManager.instance.inTutorial && !(TutorialManager.instance.step is TutorialStep_Gameplay));
    }

    /// <summary>
    /// ResetState raises 0 to 1, and ResetFromPregameFinishedAll sets it to 1.
    /// </summary>
    public int highestLevel { get; set; }

    public bool isInScoreboard { get; set; }

    /// <summary>
    /// Update adds frame time to this only while isInScoreboard is true;
    /// ResetFromPregameFinishedAll clears it.
    /// </summary>
    public float timeInScoreboard { get; private set; }

    /// <summary>
    /// Awake sets -1, meaning not yet assigned; the team-counting helpers skip negative teams. For
    /// remote controllers RpcSetEquip sets 0 or 1.
    /// </summary>
    public int team { get; protected set; }

    /// <summary>
    /// Stat row for the current level. Awake, SetLevel and RpcSendStateToNewController reload it
    /// after each level change. Its xp field is the xp threshold that RpcSetXP uses for the current
    /// level.
    /// </summary>
    public PlayerStats.LevelStats currentStats { get; private set; }

    public int level { get; private set; }
    public int xp { get; private set; }

    private int maxLevel { get { return PlayerStats.GetMaxPlayerLevel(); } }

    public bool isChargingAttack { get; protected set; }


    public bool isPreChargingAttack { get; protected set; }

    public bool shouldFaceChargingAttackDirection { get; set; }

    public int kills { get; private set; }

    public int killsThisLife { get; private set; }

    public int deaths { get; private set; }

    public StatsBar statsBar { get; private set; }

    /// <summary>
    /// Multipliers set through the SetSkillBoost methods; Awake resets all three to 1.
    /// </summary>
    internal float skillSpeedMult = 1;
    internal float skillHealthMult = 1;
    internal float skillDamageAdd = 1;

    /// <summary>
    /// Speed factor that comes from this participant's own ability; SetUsingAbilitySpeedMult can
    /// block changes from other sources.
    /// </summary>
    public float usingAbilitySpeedMult { get; private set; }

    /// <summary>
    /// Speed factor applied by someone else's ability; a coroutine sets it back to 1 once the
    /// slow's duration ends.
    /// </summary>
    public float impactedByAbilitySpeedMult { get; private set; }

    internal float pickupSpeedMult = 1;

    public Pickup currentPickup { get; private set; }

    public AbilityComponent abilityComponent { get; private set; }
    
    /// <summary>
    /// A single cached wait object that DelayedRemoveEmote reuses for the 0.3 s pause before an
    /// emote is destroyed.
    /// </summary>
    readonly WaitForSeconds emotePostRemoveDeleteWait = new WaitForSeconds(0.3f);

    [SerializeField]
    private Vector2 emotesOffset;

    [Header("PFX")]
    public GameObject levelUpPFX;
    public GameObject stunPFX;
    public GameObject healPFX;
    public GameObject healPickupPFX;
    public GameObject shieldPFX;
    public GameObject spinHitPFX;
    public SlamWarmupDisplay slamWarmupPFX;
    public GameObject flagHeldPFX;
    public GameObject preChargePFX;
    public GameObject[] chargePFX;
    public GameObject counterPFX, reachAttackImpactPFX, spikeImpactPFX, attackImpactPfx, counterImpactPfx, failedAttackImpactPfx, startFireballPFX, startHookPFX, spawnPFX, abilityIndicator;

    public GameObject attack1Pfx;
    public GameObject attack2Pfx;
    public GameObject attack3Pfx;
    public GameObject counterAttackPfx;

    /// <summary>
    /// Handshake flag. Whichever of UniqueIdHasBeenSet and RpcSetEquip runs first only sets it, and
    /// the one that runs second does the first-spawn work.
    /// </summary>
    bool readyToInitialise;

    /// <summary>
    /// The currently spawned body. DestroyBlob sets it to null, and many methods check it before
    /// use because it is empty between death and respawn.
    /// </summary>
    internal Player controlledPlayer;

    internal int npcsEaten;

    internal Controller myKiller;

    /// <summary>
    /// Reusable result buffer; Awake preallocates room for 64 entries.
    /// </summary>
    internal List<LevelManager.IGridItem> radiusCheckResults = new List<LevelManager.IGridItem>();

    /// <summary>
    /// Static registry shared by every controller, created by the first Awake. Other methods read
    /// from it, and only SetAllPlayersMovementLocked guards against it still being null.
    /// </summary>
    public static List<Controller> instances = null;

    /// <summary>
    /// Registers the controller, sets defaults, loads the stats for level 1, and swaps every effect
    /// prefab reference for an inactive instance that this controller owns.
    /// </summary>
    protected virtual void Awake()
    {
        if (instances == null)
            instances = new List<Controller>();
        instances.Add(this);

        team = -1;

        // Every multiplier starts at 1 so speed, health and damage are unchanged until a skill or
        // ability sets them.
        impactedByAbilitySpeedMult = usingAbilitySpeedMult = skillSpeedMult = skillHealthMult = skillDamageAdd = 1;
        pickupSpeedMult = 1;

        level = 1;
        // A bot reads its stat table through the playerStatsIndex of its BotController; a human
        // uses the shared player table.
        if (isBot)
            currentStats = PlayerStats.GetBotStats(level, ((BotController)this).stats.playerStatsIndex);
        else
            currentStats = PlayerStats.GetPlayerStats(level);

        if (radiusCheckResults == null)
            radiusCheckResults = new List<LevelManager.IGridItem>();
        radiusCheckResults.Capacity = 64;

        // Two health-gain lerp speeds from configuration; SetSkillBoostHealth sends the position
        // of the stats bar's current speed in this array as a byte.
        healthGainSpeeds = new float[] { Variables.GetFloat("HealthGainSpeed0"), Variables.GetFloat("HealthGainSpeed1") };

        mySkillTree = new SkillTree(this);
        abilityComponent = GetComponent<AbilityComponent>();
        kills = deaths = killsThisLife = 0;

        //Initialize pool
        //levelUpPFX
        levelUpPFX = (GameObject)Instantiate(levelUpPFX, transform.position, transform.rotation, null);
        levelUpPFX.SetActive(false);
        //healPFX
        healPFX = (GameObject)Instantiate(healPFX, transform.position, Quaternion.identity, null);
        healPFX.SetActive(false);
        //healPickupPFX
        healPickupPFX = (GameObject)Instantiate(healPickupPFX, transform.position, Quaternion.identity, null);
        healPickupPFX.SetActive(false);
        //stunPFX
        stunPFX = (GameObject)Instantiate(stunPFX, transform.position, Quaternion.identity, null);
        stunPFX.SetActive(false);
        //shieldPFX
        shieldPFX = (GameObject)Instantiate(shieldPFX, transform.position, Quaternion.identity, null);
        // The pause/resume component of the shield instance is cached for later use.
        shieldPFX.SetActive(false); shieldPFXPauseScript = shieldPFX.GetComponent<PFXPauseResume>();

        counterPFX = (GameObject)Instantiate(counterPFX, transform.position, Quaternion.identity, null);
        counterPFX.SetActive(false);

        startFireballPFX = (GameObject)Instantiate(startFireballPFX, transform.position, Quaternion.identity, null);
        startFireballPFX.SetActive(false);

        startHookPFX = (GameObject)Instantiate(startHookPFX, transform.position, Quaternion.identity, null);
        startHookPFX.SetActive(false);


        //slamWarmupPFX
        slamWarmupPFX = ((GameObject)Instantiate(slamWarmupPFX.gameObject, transform.position, Quaternion.identity, null)).GetComponent<SlamWarmupDisplay>();
        slamWarmupPFX.gameObject.SetActive(false);
        //attack1Pfx
        attack1Pfx = (GameObject)Instantiate(attack1Pfx.gameObject, transform.position, Quaternion.identity, null);
        attack1Pfx.SetActive(false);
        //attack2Pfx
        attack2Pfx = (GameObject)Instantiate(attack2Pfx.gameObject, transform.position, Quaternion.identity, null);
        attack2Pfx.SetActive(false);

        //attack3Pfx
        attack3Pfx = (GameObject)Instantiate(attack3Pfx.gameObject, transform.position, Quaternion.identity, null);
        attack3Pfx.SetActive(false);

        //counterAttackPfx
        counterAttackPfx = (GameObject)Instantiate(counterAttackPfx.gameObject, transform.position, Quaternion.identity, null);
        counterAttackPfx.SetActive(false);

        //spawnPFX
        spawnPFX = (GameObject)Instantiate(spawnPFX.gameObject, transform.position, Quaternion.identity);
        spawnPFX.gameObject.SetActive(false);

        {
            // The DestroyAfterPFX component, if the prefab has one, is removed from the copy, so
            // ReparentPFX can activate this same object again at every spawn.
            DestroyAfterPFX d = spawnPFX.GetComponent<DestroyAfterPFX>();
            if (d != null)
                Destroy(d);
        }


        //flag
        flagHeldPFX = (GameObject)Instantiate(flagHeldPFX, transform.position, Quaternion.identity, null);
        flagHeldPFX.SetActive(false);
        {
            // The flag effect must carry a Flag component. If it does not, Awake throws an
            // exception naming the object, and the effects after this point are never
            // instantiated.
            Flag flag = flagHeldPFX.GetComponent<Flag>();

            if (flag == null)
            {
                throw new UnityException("Could not find Flag component attached to '" + flagHeldPFX.name + "'");
            }
        }

        flagHeldPFX.GetComponent<Flag>().Init(this);

        //preChargePFX
        preChargePFX = (GameObject)Instantiate(preChargePFX, transform.position, Quaternion.identity, null);
        preChargePFX.SetActive(false);

        //abilityIndicator
        abilityIndicator = (GameObject)Instantiate(abilityIndicator, transform.position, transform.rotation, null);
        abilityIndicator.SetActive(false);

        // The elements of the serialized array are overwritten in place with their instances.
        for (int i = 0; i < chargePFX.Length; i++)
        {
            chargePFX[i] = (GameObject)Instantiate(chargePFX[i], transform.position, Quaternion.identity, null);
            chargePFX[i].SetActive(false);
        }



        //spinHitPFX
        spinHitPFX = (GameObject)Instantiate(spinHitPFX, null);
        spinHitPFX.SetActive(false);
        attackImpactPfx = (GameObject)Instantiate(attackImpactPfx, null);
        attackImpactPfx.SetActive(false);
        counterImpactPfx = (GameObject)Instantiate(counterImpactPfx, null);
        counterImpactPfx.SetActive(false);
        reachAttackImpactPFX = (GameObject)Instantiate(reachAttackImpactPFX, null);
        reachAttackImpactPFX.SetActive(false);
        failedAttackImpactPfx = (GameObject)Instantiate(failedAttackImpactPfx, null);
        failedAttackImpactPfx.SetActive(false);
        spikeImpactPFX = (GameObject)Instantiate(spikeImpactPFX, null);
        spikeImpactPFX.SetActive(false);
    }

    /// <summary>
    /// The master client reports each human controller to BotManager once it starts.
    /// </summary>
    protected virtual void Start()
    {
        if (PhotonNetwork.isMasterClient && !isBot)
            BotManager.instance.OnPlayerJoined();
    }

    /// <summary>
    /// Chooses one of three HUD prefabs (the local human's own bar, a local bot's bar, or another
    /// player's bar), creates it hidden and fills it from this controller.
    /// </summary>
    public void CreateStatsBar()
    {
        GameObject prefabToLoad;
        if (isMine)
        {
            prefabToLoad = isBot ? HUDManager.instance.statsBarBot : HUDManager.instance.statsBarOwnPlayer;
        }
        else
        {
            prefabToLoad = HUDManager.instance.statsBarOtherPlayer;
        }
        var statsBarObj = Instantiate(prefabToLoad, HUDManager.instance.spawnContainer);

        // Moving it to the first sibling draws it beneath any HUD elements already under
        // spawnContainer.
        statsBarObj.transform.SetAsFirstSibling();
        statsBar = statsBarObj.GetComponent<StatsBar>();
        // Null for the local human's own bar. For every other controller it is true only when
        // teams are enabled and its team equals the local player's team.
        bool? team;
        if (isMine && !isBot)
            team = null;
        else
            team = this.team == PlayerController.localInstance.team && GameModeManager.instance.teamsEnabled || isMine && !isBot && !GameModeManager.instance.teamsEnabled;

        // The roman numeral shows CalculateActiveOfType for the first active skill; it is 0 when
        // the controller has no skills.
        int romanNumeralValue = 0;
        if (mySkillTree.activePlayerSkills.Count > 0)
        {
            romanNumeralValue = mySkillTree.CalculateActiveOfType(mySkillTree.activePlayerSkills[0]);
        }

        statsBar.Init(this, team, PlayerStats.GetMaxPlayerLevel(), romanNumeralValue);
        statsBar.gameObject.SetActive(false);
    }

    /// <summary>
    /// Counts time alive, times any attack charge that is running, and advances the skill tree each
    /// frame.
    /// </summary>
    protected virtual void Update()
    {
        timeAlive += Time.deltaTime;

        // A positive timeChargingAttack marks a charge in progress; SetPreCharging sets 0.01 to
        // start it and a stun sets -1 to stop it.
        if (timeChargingAttack > 0)
        {            
            timeChargingAttack += Time.deltaTime;
            timeChargingCurrentLevelOfAttack += Time.deltaTime;

            ChargingAttackUpdate();

            // For the local human, a simulated attack-button release fires once the current charge
            // level has been held longer than chargeAttackMaxHoldTime. ChargingAttackUpdate sets
            // the per-level timer to zero whenever the level rises. Example: with a 1.5 s limit
            // the release comes 1.5 s after the latest level was reached.
            if (isMine && !isBot && controlledPlayer && timeChargingCurrentLevelOfAttack > controlledPlayer.currentStats.chargeAttackMaxHoldTime)
            {
                AttackButton.instance.OnPointerUp(null);
            }
        }

        if (isInScoreboard)
            timeInScoreboard += Time.deltaTime;

        mySkillTree.Update();
    }
    internal bool hasSpawnedFirstPlayer;
    /// <summary>
    /// Spawns the owned body the first time; disableInitialSpawn blocks this entirely.
    /// </summary>
    public void FirstSpawnPlayer()
    {
        if (disableInitialSpawn) return;

        // A human on the master client opens the room and makes it visible once the first spawn
        // happens.
        if (!isBot && !PhotonNetwork.offlineMode && PhotonNetwork.isMasterClient)
        {
            PhotonNetwork.room.IsOpen = true;
            PhotonNetwork.room.IsVisible = true;
        }
        // This is set before SpawnPlayer runs, because SpawnPlayer returns null while it is false.
        hasSpawnedFirstPlayer = true;
        // With teams enabled the spawn point depends on the team; otherwise -1 asks for any spawn
        // point.
        SpawnPlayer(SpawnPosManager.instance.GetRandomSpawnPosition(GameModeManager.instance.teamsEnabled ? team : -1, isBot));
        if (isBot && GameModeManager.instance.inTutorial)
        {
            // A tutorial bot is turned to face the local player's body; RemoveYComponent keeps the
            // rotation flat on the horizontal plane.
            controlledPlayer.transform.rotation = Quaternion.LookRotation(Helpers.RemoveYComponent(PlayerController.localInstance.controlledPlayer.position - controlledPlayer.position));
        }
        // Every other body's effect colours are refreshed, since a new team membership can change
        // which bodies count as friendly.
        if (Player.instances != null)
        {
            for (int i = 0; i < Player.instances.Count; i++)
            {
                var player = Player.instances[i];
                if (player != controlledPlayer)
                {
                    player.SetPFXColorBasedOnTeam();
                }
            }
        }
    }

    /// <summary>
    /// One side of the handshake with RpcSetEquip. If that RPC has already arrived, the owner
    /// spawns its first body; a remote controller is only marked as spawned, and on the master
    /// client a full room during pregame skips ahead to the nearly-ended pregame phase. If the RPC
    /// has not arrived yet, this only arms readyToInitialise.
    /// </summary>
    protected void UniqueIdHasBeenSet()
    {
        if (readyToInitialise)
        {
            if (isMine)
            {
                FirstSpawnPlayer();
            }
            else
            {
                hasSpawnedFirstPlayer = true;
                if (PhotonNetwork.isMasterClient && !isBot)
                {
                    // instances holds every controller, bots included, so bots count toward
                    // MaxPlayers here.
                    bool roomIsFull = instances.Count == PhotonNetwork.room.MaxPlayers;
                    if (PhotonGameController.instance.isInPreGame && roomIsFull)
                    {
                        PhotonGameController.instance.MasterClientSkipToPregameNearlyEnded();
                    }
                }
            }
        }
        else
        {
            readyToInitialise = true;
        }
        if (HUDScoreboard.instance)
            HUDScoreboard.instance.OnPlayerJoined(this);
    }

    /// <summary>
    /// Counts members per team, skipping controllerToIgnore and any controller with no team, and
    /// returns the index with the fewest members. On equal counts, a human moves to the team with
    /// more bots and a bot moves to the team with fewer bots. Example: counts [3,3] and bots [0,2]
    /// give team 1 for a human and team 0 for a bot. controllerToIgnore is read in that tie-break,
    /// so callers pass a real controller.
    /// </summary>
    public static int GetTeamWithLeastPlayers(Controller controllerToIgnore)
    {
        // With teams disabled every controller counts as team 0.
        if (!GameModeManager.instance.teamsEnabled)
            return 0;

        int numberOfTeams = Variables.GetInt("NumberOfTeams");

        int[] totalNumbers = new int[numberOfTeams];
        int[] totalNumbersBots = new int[numberOfTeams];
        for (int i = 0; i < instances.Count; i++)
        {
            if (instances[i] == controllerToIgnore)
            {
                continue;
            }

            if (instances[i].team < 0)
                continue;
            totalNumbers[instances[i].team]++;
            if (instances[i].isBot)
            {
                totalNumbersBots[instances[i].team]++;
            }
        }

        // The scan starts at team 0, so team 0 wins a full tie that has no bot difference.
        int lowestTeam = 0;

        for (int i = 1; i < totalNumbers.Length; i++)
        {
            if (totalNumbers[i] < totalNumbers[lowestTeam])
            {
                lowestTeam = i;
            }
            else if (totalNumbers[i] == totalNumbers[lowestTeam] 
                && (totalNumbersBots[i] > totalNumbersBots[lowestTeam] && !controllerToIgnore.isBot
                || totalNumbersBots[i] < totalNumbersBots[lowestTeam] && controllerToIgnore.isBot))
            {
                lowestTeam = i;
            }
        }

        return lowestTeam;
    }

    /// <summary>
    /// Returns the team with the most members that have a team; equal counts go to the team with
    /// more bots. Example: counts [4,4] and bots [1,3] give team 1.
    /// </summary>
    public static int GetTeamWithMostPlayers()
    {
        if (!GameModeManager.instance.teamsEnabled)
            return 0;

        int numberOfTeams = Variables.GetInt("NumberOfTeams");

        int[] totalNumbers = new int[numberOfTeams];
        int[] totalNumbersBots = new int[numberOfTeams];
        for (int i = 0; i < instances.Count; i++)
        {
            if (instances[i].team < 0)
                continue;
            totalNumbers[instances[i].team]++;
            if (instances[i].isBot)
            {
                totalNumbersBots[instances[i].team]++;
            }
        }

        int highestTeam = 0;

        for (int i = 1; i < totalNumbers.Length; i++)
        {
            if (totalNumbers[i] > totalNumbers[highestTeam])
            {
                highestTeam = i;
            }
            else if (totalNumbers[i] == totalNumbers[highestTeam]
                && totalNumbersBots[i] > totalNumbersBots[highestTeam])
            {
                highestTeam = i;
            }
        }

        return highestTeam;
    }

    /// <summary>
    /// Asks Photon to create a body carrying PlayerId as instantiation data. It does nothing before
    /// the first spawn or during either pregame phase. Bots are created as room scene objects and
    /// humans as objects owned by their client. It returns controlledPlayer exactly as it stands
    /// after the request and does not assign that field itself.
    /// </summary>
    public virtual Player SpawnPlayer(Vector3 position)
    {
        if (!hasSpawnedFirstPlayer)
            return null;

        if (PhotonGameController.instance.isInPreGame || PhotonGameController.instance.isInPreGameAlmostEnded)
            return null;

        if (isBot)
        {
            PhotonNetwork.InstantiateSceneObject("Player_Bot", position, Quaternion.identity, 0, new object[] { PlayerId });
        }
        else
        {
            PhotonNetwork.Instantiate("Player", position, Quaternion.identity, 0, new object[] { PlayerId });
        }

        // Ability state is cleared on every spawn request that gets this far.
        abilityComponent.ResetState();
        return controlledPlayer;
    }

    /// <summary>
    /// Turning the object off and then on restarts its effect even while it is still playing;
    /// numbers other than 1 to 3 do nothing.
    /// </summary>
    public void PlayAttackPFX(int attackNumber)
    {
        switch (attackNumber)
        {
            case 1:
                attack1Pfx.SetActive(false);
                attack1Pfx.SetActive(true);
                break;
            case 2:
                attack2Pfx.SetActive(false);
                attack2Pfx.SetActive(true);
                break;
            case 3:
                attack3Pfx.SetActive(false);
                attack3Pfx.SetActive(true);
                break;
        }
    }

    /// <summary>
    /// When toPlayer is true, moves every pooled effect onto the current body and parents it there:
    /// body effects go to the body transform, and the spin, attack, counter and reach impact
    /// effects go to aboveHeadPFXParent. When toPlayer is false, it detaches and hides them.
    /// controlledPlayer must be set when toPlayer is true.
    /// </summary>
    public void ReparentPFX(bool toPlayer)
    {
        Transform parent = toPlayer ? controlledPlayer.transform : null;

        if (toPlayer)
        {
            Vector3 pos = controlledPlayer.position;
            Vector3 aboveHead = controlledPlayer.aboveHeadPFXParent.position;

            levelUpPFX.transform.position = pos;
            healPFX.transform.position = pos;
            healPickupPFX.transform.position = pos;
            shieldPFX.transform.position = pos;
            counterPFX.transform.position = pos;
            startFireballPFX.transform.position = pos;
            startHookPFX.transform.position = pos;
            slamWarmupPFX.transform.position = pos;
            flagHeldPFX.transform.position = pos;
            preChargePFX.transform.position = pos;
            stunPFX.transform.position = pos;

            attack1Pfx.transform.position = pos;
            attack2Pfx.transform.position = pos;
            attack3Pfx.transform.position = pos;
            counterAttackPfx.transform.position = pos;

            
            // Only the owner positions and parents the ability indicator.
            if (isMine)
                abilityIndicator.transform.position = pos;

            for (int i = 0; i < chargePFX.Length; i++)
            {
                chargePFX[i].transform.position = pos;
            }

            spinHitPFX.transform.position = aboveHead;
            attackImpactPfx.transform.position = aboveHead;
            counterImpactPfx.transform.position = aboveHead;
            reachAttackImpactPFX.transform.position = aboveHead;

            // These two are placed at body height but parented to the above-head anchor further
            // down.
            failedAttackImpactPfx.transform.position = pos;
            spikeImpactPFX.transform.position = pos;

            // The spawn effect plays here and is never reparented, so it stays at the spawn point
            // in the world.
            spawnPFX.transform.position = pos;
            spawnPFX.SetActive(true);
        }

        ReparentSinglePFX(levelUpPFX, parent);

        ReparentSinglePFX(healPFX, parent);
        ReparentSinglePFX(healPickupPFX, parent);
        ReparentSinglePFX(shieldPFX, parent);
        ReparentSinglePFX(counterPFX, parent);
        ReparentSinglePFX(startFireballPFX, parent);
        ReparentSinglePFX(startHookPFX, parent);
        ReparentSinglePFX(slamWarmupPFX.gameObject, parent);
        ReparentSinglePFX(flagHeldPFX, parent);
        ReparentSinglePFX(preChargePFX, parent);
        ReparentSinglePFX(stunPFX, parent);

        ReparentSinglePFX(attack1Pfx, parent);
        ReparentSinglePFX(attack2Pfx, parent);
        ReparentSinglePFX(attack3Pfx, parent);
        ReparentSinglePFX(counterAttackPfx, parent);

        if (isMine)
            ReparentSinglePFX(abilityIndicator, parent);

        for (int i = 0; i < chargePFX.Length; i++)
        {
            ReparentSinglePFX(chargePFX[i], parent);
        }

        // From here on the impact effects attach to the above-head anchor; when detaching, parent
        // stays null.
        if (toPlayer)
            parent = controlledPlayer.aboveHeadPFXParent;

        ReparentSinglePFX(spinHitPFX, parent);
        ReparentSinglePFX(attackImpactPfx, parent);
        ReparentSinglePFX(counterImpactPfx, parent);
        ReparentSinglePFX(reachAttackImpactPFX, parent);

        ReparentSinglePFX(failedAttackImpactPfx, parent);
        ReparentSinglePFX(spikeImpactPFX, parent);
    }
    /// <summary>
    /// Hides the effect when it is detached, reparents it while keeping its world position, then
    /// writes back the local scale read before the move and resets local rotation so the effect
    /// follows its new parent's orientation.
    /// </summary>
    private void ReparentSinglePFX(GameObject pfx, Transform parent)
    {
        if (parent == null)
            pfx.SetActive(false);

        Vector3 lossyScale = pfx.transform.localScale;

        pfx.transform.SetParent(parent, true);

        pfx.transform.localScale = lossyScale;
        pfx.transform.localRotation = Quaternion.identity;
    }
    /// <summary>
    /// Linear search through instances by PlayerId; returns null when nothing matches.
    /// </summary>
    public static Controller GetControllerFromIndex(int playerIndex)
    {
        for (int i = 0; i < instances.Count; i++)
        {
            if (instances[i].PlayerId == playerIndex)
                return instances[i];
        }

        return null;
    }

    /// <summary>
    /// Applies the lock to every controller and also switches input on the local human's body, so a
    /// lock stops both movement and input.
    /// </summary>
    public static void SetAllPlayersMovementLocked(bool locked)
    {
        if (instances == null)
            return;

        for (int i = 0; i < instances.Count; i++)
        {
            instances[i].SetMovementLocked(locked);
        }

        if (PlayerController.localInstance != null && PlayerController.localInstance.controlledPlayer != null)
        {
            PlayerController.localInstance.controlledPlayer.inputAllowed = !locked;
        }

    }

    /// <summary>
    /// The Unity truthiness check on this skips the call on a destroyed component. The owner
    /// removes the body over the network, clears the reference, then goes through OnDeath, which is
    /// skipped while the player is invincible.
    /// </summary>
    public void DestroyBlob()
    {
        if (this && isMine)
        {
            PhotonNetwork.Destroy(controlledPlayer.gameObject);
            controlledPlayer = null;

            OnDeath();
        }
    }

    /// <summary>
    /// Requests a fresh spawn, clears the scoreboard flag, the pickup speed and the held pickup,
    /// and ends any running ability with false.
    /// </summary>
    public virtual void ResetState()
    {
        SpawnPlayer(SpawnPosManager.instance.GetRandomSpawnPosition(GameModeManager.instance.teamsEnabled ? team : -1, isBot));

        isInScoreboard = false;
        pickupSpeedMult = 1;

        if (abilityComponent.currentAbility != null)
        {
            abilityComponent.currentAbility.EndAbility(false);
        }

        if (highestLevel == 0)
            highestLevel = 1;
        ClearPickup();
    }
    /// <summary>
    /// Resets the per-life counters. Because timeAlive goes back to 0, IsInvincible's window opens
    /// again, and the immunity icon is shown except in the tutorial before its gameplay step.
    /// </summary>
    public void ResetStateAll()
    {
        timeAlive = 0;

        isDead = false;
        killsThisLife = 0;

        if (!GameModeManager.instance.inTutorial || TutorialManager.instance.step is TutorialStep_Gameplay)
            StartCoroutine(HandleSpawnInvincibilityStatsBarIcon());
    }
    /// <summary>
    /// Waits one frame before checking statsBar, then shows the Immune status for exactly the spawn
    /// invincibility time.
    /// </summary>
    private IEnumerator HandleSpawnInvincibilityStatsBarIcon()
    {
        yield return null;
        if (statsBar)
        {
            statsBar.OnStatusEffectStart(StatsBar.StatusEffectTypes.Immune, currentStats.spawnInvincibilityTime);

            yield return new WaitForSeconds(currentStats.spawnInvincibilityTime);

            statsBar.OnStatusEffectEnd(StatsBar.StatusEffectTypes.Immune);
        }
    }

    /// <summary>
    /// Owner-side reset when pregame finishes: removes any body, respawns through the HUD for a
    /// human or through RespawnManager for a bot if a first spawn has happened, and drops pending
    /// skill choices.
    /// </summary>
    public virtual void ResetFromPregameFinishedOwningPlayer()
    {
        if (controlledPlayer)
            DestroyBlob();

        if (hasSpawnedFirstPlayer)
        {
            if (!isBot)
            {
                HUDManager.instance.Respawn();
            }
            else
            {
                RespawnManager.instance.Respawn(this);
            }
        }

        mySkillTree.skillsToAdd = 0;
    }
    /// <summary>
    /// Clears the match statistics on every client; SetLevel(1, true) also sets xp to zero through
    /// a local RpcSetXP call.
    /// </summary>
    public virtual void ResetFromPregameFinishedAll()
    {
        highestLevel = 1;

        isInScoreboard = false;
        timeInScoreboard = 0;
        npcsEaten = 0;

        usingAbilitySpeedMult = impactedByAbilitySpeedMult = 1;
        score = kills = deaths = killsThisLife = 0;

        SetLevel(1, true);
    }

    /// <summary>
    /// Broadcasts appearance, team and profile level as a buffered RPC that stays buffered after
    /// disconnect, so late joiners receive it. Team goes over the network as a bool, so receivers
    /// turn team 1 into 1 and any other value into 0. Bots send whatever profileLevel already
    /// holds.
    /// </summary>
    public void SetEquip(Equipment equip, int team)
    {
        if (!isBot)
        {
            profileLevel = PlayerProfile.GetStat(PlayerProfile.Stats.Level, 0);
        }

        pv.RPC("RpcSetEquip", PhotonTargets.AllBufferedViaServerDontRemoveOnDisconnect, (short)equip.colour, (short)equip.weapon, (short)equip.hat, (short)equip.face, (short)equip.tail, (short)equip.boost, team == 1, profileLevel);
    }

    /// <summary>
    /// With teams enabled, a controller is friendly when it shares the local player's team; without
    /// teams, only the local player's own controller is friendly.
    /// </summary>
    public bool IsFriendlyToLocalPlayer()
    {
        if (GameModeManager.instance.teamsEnabled)
            return team == PlayerController.localInstance.team;
        else
            return this == PlayerController.localInstance;
    }

    /// <summary>
    /// Counts the kill for this life and in total, then notifies medals and the kill-streak feed.
    /// </summary>
    public virtual void OnKill(Controller killedPlayer, Player.DamageTypes damageType, byte killerLevel)
    {
        killsThisLife++;
        kills++;

        MedalsManager.instance.OnAnyPlayerKill(this);
        HUDManager.instance.teamFeed.ShowPlayerKillStreak(this);
    }

    public void DisablePlayer()
    {
        if (controlledPlayer != null)
            controlledPlayer.Disable(true);
    }

    /// <summary>
    /// Ignored while invincible. isDead is set on this side before the RPC, so a repeated call does
    /// not send it again; RpcOnDeath then records the death on every client.
    /// </summary>
    public virtual void OnDeath()
    {
        if (IsInvincible())
            return;
        if (!isDead)
        {
            isDead = true;
            pv.RPC("RpcOnDeath", PhotonTargets.All);
        }
    }

    /// <summary>
    /// Unregisters from the scoreboard and from instances, refreshes the pregame count, and
    /// destroys the stats bar and every pooled effect by hand, since those objects sit outside this
    /// controller's hierarchy.
    /// </summary>
    protected virtual void OnDestroy()
    {
        if (HUDScoreboard.instance != null)
            HUDScoreboard.instance.OnPlayerLeft(this);

        if (instances != null && instances.Contains(this))
            instances.Remove(this);

        if (PhotonGameController.instance && PhotonGameController.instance.isInPreGame)
            PregameDisplayUI.instance.UpdatePlayerCountText();

        if (statsBar)
            Destroy(statsBar.gameObject);

        Destroy(levelUpPFX);
        Destroy(stunPFX);
        Destroy(healPFX);
        Destroy(healPickupPFX);
        Destroy(shieldPFX);
        Destroy(spinHitPFX);
        if (slamWarmupPFX) Destroy(slamWarmupPFX.gameObject);
        Destroy(flagHeldPFX);
        Destroy(preChargePFX);
        Destroy(attack1Pfx);
        Destroy(attack2Pfx);
        Destroy(attack3Pfx);
        Destroy(counterAttackPfx);
        for (int i = 0; i < chargePFX.Length; i++)
        {
            Destroy(chargePFX[i]);
        }
        Destroy(counterPFX);
        Destroy(reachAttackImpactPFX);
        Destroy(spikeImpactPFX);
        Destroy(attackImpactPfx);
        Destroy(counterImpactPfx);
        Destroy(failedAttackImpactPfx);
        Destroy(startFireballPFX);
        Destroy(startHookPFX);
        Destroy(spawnPFX);
        Destroy(abilityIndicator);
    }

    /// <summary>
    /// No effect without a body. If the body is immune to disables from others, only a change whose
    /// source is the body itself is applied.
    /// </summary>
    public void SetUsingAbilitySpeedMult(Player changeSource, float speedMult)
    {
        if (controlledPlayer && (!controlledPlayer.immuneToDisablesFromOthers || changeSource == controlledPlayer))
            usingAbilitySpeedMult = speedMult;
    }

    /// <summary>
    /// Shows a Slow status, applies the factor, and starts a coroutine that sets it back to 1 after
    /// duration seconds; an immune body ignores the call.
    /// </summary>
    public void SetImpactedByAbilitySpeedMult(float speedMult, float duration)
    {
        if (controlledPlayer.immuneToDisablesFromOthers)
            return;
        if (statsBar)
            statsBar.OnStatusEffectStart(StatsBar.StatusEffectTypes.Slow, duration);
        impactedByAbilitySpeedMult = speedMult;
        StartCoroutine(ResetImpactedByAbilitySpeedMult(duration));
    }

    private IEnumerator ResetImpactedByAbilitySpeedMult(float duration)
    {
        yield return new WaitForSeconds(duration);
        impactedByAbilitySpeedMult = 1;
        statsBar.OnStatusEffectEnd(StatsBar.StatusEffectTypes.Slow);

    }

    /// <summary>
    /// Caps newLevel at the maximum, reports in-game level rises for the local human outside the
    /// tutorial, and reloads stats. The body's health fraction is read before the new stats load,
    /// so OnLevelChanged can rebuild health from the same fraction. When resetXPAmount is true, xp
    /// is set to zero through a direct local call rather than an RPC.
    /// </summary>
    public virtual void SetLevel(int newLevel, bool resetXPAmount, bool keepHealthPercent = true)
    {
        if (newLevel > maxLevel)
            newLevel = maxLevel;

        if (!isBot && isMine && !GameModeManager.instance.inTutorial)
            AchievementManager.OnLevelIncreasedInGame(newLevel);

        bool increasedLevel = newLevel > level;

        level = newLevel;

        float healthPercent = 0;
        float oldTotalHealth = 0;
        if (controlledPlayer != null && keepHealthPercent)
        {
            healthPercent = controlledPlayer.GetHealthPercentForLevelChange(out oldTotalHealth);
        }

        if (isBot)
            currentStats = PlayerStats.GetBotStats(level, ((BotController)this).stats.playerStatsIndex);
        else
            currentStats = PlayerStats.GetPlayerStats(level);

        if (controlledPlayer != null)
        {
            controlledPlayer.OnLevelChanged(increasedLevel, healthPercent, oldTotalHealth);
        }

        if (resetXPAmount)
            RpcSetXP(0, true);
    }

    /// <summary>
    /// Sends the new total to every client; each one runs the level-up loop in RpcSetXP.
    /// </summary>
    public void SetXP(int newXP)
    {
        pv.RPC("RpcSetXP", PhotonTargets.All, newXP, false);
    }

    internal int profileLevel;

    /// <summary>
    /// Ignored once the game has ended, in either pregame phase, during the start countdown, and
    /// after RpcGameEndedSetScore locks the score. The byte argument limits each call to 0 to 255
    /// points.
    /// </summary>
    [PunRPC]
    public virtual void AddScore(byte scoreToAdd)
    {
        if (PhotonGameController.instance.isGameEnded || PhotonGameController.instance.isInPreGame || PhotonGameController.instance.isInPreGameAlmostEnded || PhotonGameController.instance.isInGameStartCountdown)
        {
            return;
        }

        if (lockScore)
            return;
        score += scoreToAdd;

        if (HUDScoreboard.instance)
        {
            HUDScoreboard.instance.OnScoreAdded(this, scoreToAdd);
        }

        if (isMine && !isBot)
        {
            EventTextManager.instance.SpawnText(EventTextType.SCORE_GAIN, scoreToAdd, controlledPlayer.transform, true);
        }
    }

    /// <summary>
    /// Meta level 0 means no upgrade; level n reads upgrades[n - 1], so level 2 returns
    /// upgrades[1]. An index outside the list returns 0. If the type matches neither equipped
    /// ability it throws, and if both slots hold the type the first slot's level is used.
    /// </summary>
    public float GetAbilityMetaLevelModifier(Warrior.Ability.EAbilityType type)
    {
        if (ability1 == type)
        {
            if (ability1MetaLevel == 0 || !IsValidIndex(MetaAbilitiesStats.sortedStats[type].upgrades, ability1MetaLevel - 1))
                return 0;
            return MetaAbilitiesStats.sortedStats[type].upgrades[ability1MetaLevel - 1];
        }
        else if (ability2 == type)
        {
            if (ability2MetaLevel == 0 || !IsValidIndex(MetaAbilitiesStats.sortedStats[type].upgrades, ability2MetaLevel - 1))
                return 0;
            return MetaAbilitiesStats.sortedStats[type].upgrades[ability2MetaLevel - 1];
        }
        throw new UnityException("Invalid ability type for getting ability meta level modifier!");
    }

    /// <summary>
    /// False for a null collection and for any index outside 0 to Count - 1.
    /// </summary>
    private static bool IsValidIndex(ICollection items, int index)
    {
        return items != null && index >= 0 && index < items.Count;
    }

    /// <summary>
    /// Same 1-based lookup as the ability version, here for the six skill types listed; any other
    /// type throws.
    /// </summary>
    public float GetSkillMetaLevelModifier(SkillType type)
    {
        switch (type)
        {
            case SkillType.HealthBoost:
                if (healthSkillMetaLevel == 0 || !IsValidIndex(MetaSkillsStats.sortedStats[SkillType.HealthBoost].upgrades, healthSkillMetaLevel - 1))
                    return 0;
                return MetaSkillsStats.sortedStats[SkillType.HealthBoost].upgrades[healthSkillMetaLevel - 1];
            case SkillType.DamageBoost:
                if (damageSkillMetaLevel == 0 || !IsValidIndex(MetaSkillsStats.sortedStats[SkillType.DamageBoost].upgrades, damageSkillMetaLevel - 1))
                    return 0;
                return MetaSkillsStats.sortedStats[SkillType.DamageBoost].upgrades[damageSkillMetaLevel - 1];
            case SkillType.SpeedBoost:
                if (speedSkillMetaLevel == 0 || !IsValidIndex(MetaSkillsStats.sortedStats[SkillType.SpeedBoost].upgrades, speedSkillMetaLevel - 1))
                    return 0;
                return MetaSkillsStats.sortedStats[SkillType.SpeedBoost].upgrades[speedSkillMetaLevel - 1];
            case SkillType.SpikeDrop:
                if (spikeSkillMetaLevel == 0 || !IsValidIndex(MetaSkillsStats.sortedStats[SkillType.SpikeDrop].upgrades, spikeSkillMetaLevel - 1))
                    return 0;
                return MetaSkillsStats.sortedStats[SkillType.SpikeDrop].upgrades[spikeSkillMetaLevel - 1];
            case SkillType.Spin:
                if (spinSkillMetaLevel == 0 || !IsValidIndex(MetaSkillsStats.sortedStats[SkillType.Spin].upgrades, spinSkillMetaLevel - 1))
                    return 0;
                return MetaSkillsStats.sortedStats[SkillType.Spin].upgrades[spinSkillMetaLevel - 1];
            case SkillType.Reach:
                if (reachSkillMetaLevel == 0 || !IsValidIndex(MetaSkillsStats.sortedStats[SkillType.Reach].upgrades, reachSkillMetaLevel - 1))
                    return 0;
                return MetaSkillsStats.sortedStats[SkillType.Reach].upgrades[reachSkillMetaLevel - 1];
        }
        throw new UnityException("Invalid skill type!");
    }

    internal bool wasStunnedDuringLastDeath;

    /// <summary>
    /// Written by SetAbilitiesAndSkillsAndRunes.
    /// </summary>
    internal EAbilityType ability1, ability2;

    /// <summary>
    /// A zero abilityOrPickupChargeDirection counts as having no aim, and UsePickup then falls back
    /// to the stick or the facing direction.
    /// </summary>
    internal Vector3 attackChargeDirection, abilityOrPickupChargeDirection;

    internal int ability1MetaLevel, ability2MetaLevel, healthSkillMetaLevel, speedSkillMetaLevel, damageSkillMetaLevel, spikeSkillMetaLevel, reachSkillMetaLevel, spinSkillMetaLevel;

    /// <summary>
    /// Coroutine that clears the facing lock after delay seconds; it only runs when started with
    /// StartCoroutine.
    /// </summary>
    public IEnumerator ReenableDirectionChanges(float delay)
    {
        yield return new WaitForSeconds(delay);
        shouldFaceChargingAttackDirection = false;
    }

    public SkillTree mySkillTree;

    /// <summary>
    /// Handle to the running spike-animation timer, kept so a new release can stop the old timer.
    /// </summary>
    private Coroutine delayedDisableSpike;



    public virtual void SetMovementLocked(bool locked)
    {
        movementLocked = locked;
    }
    /// <summary>
    /// Only one pickup can be held at a time; while one is held the call returns false and keeps
    /// the current pickup.
    /// </summary>
    public bool TryPickupItem(Pickup pickup)
    {
        if (currentPickup == null)
        {
            currentPickup = pickup;
            if (isMine && !isBot)
            {
                PickupButton.instance.RefreshButtonDisplay();
            }
            return true;
        }

        return false;
    }

    public void ClearPickup()
    {
        currentPickup = null;

        if (isMine && !isBot)
        {
            PickupButton.instance.RefreshButtonDisplay();
        }
    }

    /// <summary>
    /// Uses the held pickup and then clears it. It does nothing without a living body or without a
    /// pickup.
    /// </summary>
    public void UsePickup()
    {
        if (controlledPlayer == null || controlledPlayer.isDead)
            return;
        if (currentPickup == null)
            return;

        switch (currentPickup.pickupType)
        {
            case Pickup.Types.HealthSmall:
            case Pickup.Types.HealthMedium:
            case Pickup.Types.HealthLarge:
                // Health pickups heal by their amount, play one sound for the local human and
                // another for everyone else, and trigger the heal effect on all clients.
                controlledPlayer.AddHealth(((PickupHealth)currentPickup).healthAmount, 1);

                if (isMine && !controlledPlayer.controller.isBot)
                {
                    AudioController.Play("Pickup_Health_Activate", controlledPlayer.position);
                }
                else
                {
                    AudioController.Play("Pickup_Health_Activate_NPC", controlledPlayer.position);
                }

                controlledPlayer.pv.RPC("RpcHealPickupActivate", PhotonTargets.All);

                break;
            case Pickup.Types.Bomb:

                Quaternion rotation;
                // Bomb direction is picked in this order: the charged aim direction, then the
                // virtual stick with its x and y mapped to world x and z, then the body's forward.
                if (abilityOrPickupChargeDirection != Helpers.Vec3Zero)
                {
                    rotation = Quaternion.LookRotation(this.abilityOrPickupChargeDirection);
                }
                else if (VirtualStick.controlInstance.direction != Helpers.Vec2Zero)
                {
                    rotation = Quaternion.LookRotation(new Vector3(VirtualStick.controlInstance.direction.x, 0, VirtualStick.controlInstance.direction.y));
                }
                else
                {
                    rotation = Quaternion.LookRotation(controlledPlayer.transform.forward);
                }

                var bomb = PhotonNetwork.Instantiate("Bomb", controlledPlayer.transform.position, rotation, 0, new object[] { PlayerId, ((PickupBomb)currentPickup).damageAmount });
                break;
            case Pickup.Types.Flag:
                // A flag returns before ClearPickup, so it stays held.
                return; // Special case
            case Pickup.Types.Charge:
                var spawnedCharge = PhotonNetwork.Instantiate("Charge", controlledPlayer.transform.position, controlledPlayer.transform.rotation, 0, new object[] { PlayerId });
                break;
            default:
                // An unknown type throws before ClearPickup, so that pickup is not cleared.
                throw new UnityException("Unhandled pickup type " + currentPickup.pickupType);
        }

        ClearPickup();
    }

    /// <summary>
    /// Reads the body's health fraction before changing the multiplier, then sends health rebuilt
    /// from that fraction through a direct RpcSetHealth call. The speed index is the position of
    /// the stats bar's current lerp speed in healthGainSpeeds, or 0 when that speed is not in the
    /// array.
    /// </summary>
    public void SetSkillBoostHealth(float multAmount)
    {
        if (controlledPlayer)
        {
            float healthPercent = 0, maxHealth = 0;
            healthPercent = controlledPlayer.GetHealthPercentForLevelChange(out maxHealth);

            skillHealthMult = multAmount;

            short healthToShortCurrent = Player.SmallFloatToShort(controlledPlayer.GetHealthFromPercent(healthPercent));
            short healthToShortMax = Player.SmallFloatToShort(controlledPlayer.GetHealthFromPercent(maxHealth));
            int speedIndex = -1;
            Helpers.ArrayContains(healthGainSpeeds, statsBar.lerpSpeedHealth, out speedIndex);
            if (speedIndex < 0)
            {
                speedIndex = 0;
            }
            controlledPlayer.RpcSetHealth(healthToShortCurrent, healthToShortCurrent, (byte)speedIndex, false);
        }
    }

    public void SetSkillBoostSpeed(float multAmount)
    {
        skillSpeedMult = multAmount;
    }
    public void SetSkillBoostDamage(float multAmount)
    {
        skillDamageAdd = multAmount;
    }

    public bool HasSkill(SkillType skillType)
    {
        return mySkillTree.activePlayerSkills.Contains(skillType);
    }

    /// <summary>
    /// Advances the charge skill and compares its level before and after; a change sets the
    /// per-level hold timer back to zero, which restarts the auto-release countdown in Update.
    /// </summary>
    public void ChargingAttackUpdate()
    {
        var charge = mySkillTree.GetChargeSkill();
        int currentCharge = 0;
        if (charge != null)
            currentCharge = charge.currentCharge;

        isChargingAttack = mySkillTree.ChargingAttackUpdate(timeChargingAttack);

        if (charge != null && charge.currentCharge != currentCharge)
        {
            timeChargingCurrentLevelOfAttack = 0;
        }
    }

    /// <summary>
    /// Requires at least one active skill. Setting both timers just above zero makes Update begin
    /// counting. If a pre-charge is already running, only the timers are reset. A first call locks
    /// the Reach aim to the body's flat forward, starts the button animation for the local human,
    /// and tells every client through an RPC.
    /// </summary>
    public void SetPreCharging()
    {
        if (mySkillTree.activePlayerSkills.Count == 0)
            return;

        timeChargingAttack = 0.01f; //Any value slightly over zero will work
        timeChargingCurrentLevelOfAttack = 0.01f; //Any value slightly over zero will work

        if (!isPreChargingAttack)
        {
            if (mySkillTree.activePlayerSkills[0] == SkillType.Reach)
            {
                attackChargeDirection = Helpers.RemoveYComponent(controlledPlayer.transform.forward);
                shouldFaceChargingAttackDirection = true;
            }

            if (isMine && !isBot)
            {
                AttackButton.instance.StartChargingAnim();

               
            }

            if (controlledPlayer)
            {
                pv.RPC("RpcSetPreCharging", PhotonTargets.All);
            }
        }
    }

    [PunRPC]
    protected virtual void RpcSetPreCharging()
    {
        // Charge level -1 selects the pre-charge effect.
        isPreChargingAttack = true;
        controlledPlayer.PlayChargeAttackPFX(-1);
    }

    [PunRPC]
    protected virtual void RpcAddSkill(byte type)
    {
        mySkillTree.AddSkill((SkillType)type);
    }

    [PunRPC]
    protected virtual void RpcResetSkills()
    {
        mySkillTree.ResetSkills();
    }

    /// <summary>
    /// The charge byte means 0 for a plain release, 100 for a cancel, and any other value for a
    /// charged release. A charged spike release removes this controller's spikes and keeps the
    /// Spike_Special animation on for a timed period. A cancel sets the charge to zero and tears
    /// down any Reach indicator.
    /// </summary>
    [PunRPC]
    protected virtual void RpcChargeRelease(byte charge)
    {
        if (controlledPlayer)
        {
            controlledPlayer.PlayChargeAttackPFX(0);
            if (charge > 0 && charge != 100)
            {
                var skill = mySkillTree.GetChargeSkill();
                if (skill is SpikeSkill)
                {
                    // Remove spikes
                    if (Spike.instances != null)
                    {
                        for (int i = 0; i < Spike.instances.Count; i++)
                        {
                            if (Spike.instances[i].spawner == this)
                            {
                                Spike.instances[i].RemoveSpike();
                                // The index steps back after each RemoveSpike, so the same slot is
                                // read again.
                                i--;
                            }
                        }
                    }

                    controlledPlayer.artContainer.SetAnimBool("Spike_Special", true);

                    // The older timer is stopped first, so it cannot switch off the animation of a
                    // newer release early.
                    if (delayedDisableSpike != null)
                        StopCoroutine(delayedDisableSpike);

                    delayedDisableSpike = StartCoroutine(DelayedDisableSpikeSpecial((SpikeSkill)skill));
                }
            }
            else if (charge == 100)
            {
                controlledPlayer.artContainer.SetAnimTrigger("ChargeCancelled");

                var skillHandler = mySkillTree.GetChargeSkill();
                if (skillHandler != null)
                {
                    skillHandler.currentCharge = 0;

                    switch (skillHandler.type)
                    {
                        case SkillType.Reach:
                            ReachSkill skill = skillHandler as ReachSkill;
                            if (skill.reachIndicator)
                                Destroy(skill.reachIndicator.gameObject);
                            skill.isReachAttacking = false;
                            break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// The owner reads the duration at lastUsedCharge and other clients read it at currentCharge;
    /// both index spikeDropDurationPerCharge.
    /// </summary>
    private IEnumerator DelayedDisableSpikeSpecial(SpikeSkill skill)
    {
        if (isMine)
            yield return new WaitForSeconds(skill.spikeDropDurationPerCharge[skill.lastUsedCharge]);
        else
            yield return new WaitForSeconds(skill.spikeDropDurationPerCharge[skill.currentCharge]);
        if (controlledPlayer)
            controlledPlayer.artContainer.SetAnimBool("Spike_Special", false);
        delayedDisableSpike = null;
    }

    /// <summary>
    /// Called directly rather than as an RPC, for example from RpcOnDeath. It clears every charge
    /// flag, sets the charge skill back to zero and destroys its Reach or Spin indicator. Only the
    /// local human's timers are set to -1, which stops Update from counting.
    /// </summary>
    public void RpcStunnedWhileChargingAttack()
    {
        isChargingAttack = false;
        isPreChargingAttack = false;
        shouldFaceChargingAttackDirection = false;

        if (isMine && !isBot)
        {
            timeChargingAttack = -1;
            timeChargingCurrentLevelOfAttack = -1;
            AttackButton.instance.ResetChargeAnim();
        }

        var skillHandler = mySkillTree.GetChargeSkill();
        if(skillHandler != null)
        {
            skillHandler.currentCharge = 0;

            switch(skillHandler.type)
            {
                case SkillType.Reach:
                    ReachSkill skill = skillHandler as ReachSkill;
                    skill.isReachAttacking = false;
                    if (skill.reachIndicator)
                        Destroy(skill.reachIndicator.gameObject);
                    break;
                case SkillType.Spin:
                    SpinSkill spin = skillHandler as SpinSkill;
                    if (spin.spinIndicator)
                        Destroy(spin.spinIndicator.gameObject);
                    break;
            }
        }
    }

    /// <summary>
    /// Passes the received charge level to the charge skill and plays the matching effect on the
    /// body.
    /// </summary>
    [PunRPC]
    protected virtual void RpcSetSkillCharge(byte chargeAmount)
    {
        var skill = mySkillTree.GetChargeSkill();
        if (skill != null)
        {
            skill.RpcSetSkillCharge(chargeAmount);
        }

        if (controlledPlayer != null)
        {
            controlledPlayer.PlayChargeAttackPFX(chargeAmount);
        }
    }

    /// <summary>
    /// Only the local human uses the aimed direction, and only when useFacingDirection is false;
    /// bots and remote players use the body's rotation.
    /// </summary>
    public Quaternion GetAbilityOrPickupRotation(bool useFacingDirection)
    {
        if (!useFacingDirection && isMine && !isBot)
        {
            return Quaternion.LookRotation(abilityOrPickupChargeDirection);
        }
        else
        {
            return controlledPlayer.transform.rotation;
        }
    }

    public Vector3 GetAbilityOrPickupDirection(bool useFacingDirection)
    {
        if (!useFacingDirection && isMine && !isBot)
        {
            return abilityOrPickupChargeDirection;
        }
        else
        {
            return controlledPlayer.transform.forward;
        }
    }

    public void CancelAbility()
    {
        if (abilityComponent != null)
        {
            abilityComponent.Interrupt();
            abilityComponent.bCanAttack = false;
        }
    }

    /// <summary>
    /// Bots and other players play positional sound at the given transform; the local human's own
    /// sound plays without a position.
    /// </summary>
    public void PlayAudio(string ownPlayersAudio, string botAudio, string otherPlayersAudio, Transform transform)
    {
        if (isBot)
        {
            AudioController.Play(botAudio, transform.position);
        }
        else if (isMine)
        {
            AudioController.Play(ownPlayersAudio);
        }
        else
        {
            AudioController.Play(otherPlayersAudio, transform.position);

        }
    }

    /// <summary>
    /// Plays On, waits displayTime, plays Off, then waits 0.3 s before destroying the emote and
    /// allowing the next one.
    /// </summary>
    private IEnumerator DelayedRemoveEmote(Emote emote)
    {
        emote.animator.Play("On");

        yield return new WaitForSeconds(emote.displayTime);

        emote.animator.Play("Off");

        yield return emotePostRemoveDeleteWait;

        Destroy(emote.gameObject);
        isPlayingEmote = false;
    }

    /// <summary>
    /// Only one emote plays at a time. It needs a body and an index inside the emotes list, and is
    /// placed at the body's canvas position plus emotesOffset.
    /// </summary>
    [PunRPC]
    public virtual void RpcAddEmote(byte emoteIndex)
    {
        if (isPlayingEmote) return;
        if (!controlledPlayer)
            return;
        if (!IsValidIndex(Global.settings.emotes, emoteIndex))
            return;
        isPlayingEmote = true;
        var emoteObj = (GameObject)Instantiate(Global.settings.emotes[emoteIndex], HUDManager.instance.spawnContainer);
        var emote = emoteObj.GetComponent<Emote>();

        var screenPoint = deathPos;
        if (controlledPlayer)
            screenPoint = controlledPlayer.position;
        Vector3 pos = Helpers.WorldToCanvas(screenPoint) + emotesOffset;

        emote.transform.localPosition = pos;

        emote.Initialise(controlledPlayer, emotesOffset);

        StartCoroutine(DelayedRemoveEmote(emote));
    }

    /// <summary>
    /// Stores the equipped abilities, the meta levels used by the modifier lookups and the rune
    /// multipliers, then passes the two abilities to the ability component.
    /// </summary>
    [PunRPC]
    protected virtual void SetAbilitiesAndSkillsAndRunes(byte ability1, byte ability2, byte metaLevel1, byte metaLevel2, byte healthMeta, byte speedMeta, byte damageMeta, byte spikeMeta, byte reachMeta, byte spinMeta, float runeDamageMult, float runeHealthMult, float runeMoveSpeedMult, float runeAttackSpeedMult, float runeMagnetMult)
    {
        this.ability1 = (EAbilityType)ability1;
        this.ability2 = (EAbilityType)ability2;
        this.ability1MetaLevel = (int)metaLevel1;
        this.ability2MetaLevel = (int)metaLevel2;
        this.healthSkillMetaLevel = (int)healthMeta;
        this.speedSkillMetaLevel = (int)speedMeta;
        this.damageSkillMetaLevel = (int)damageMeta;
        this.spikeSkillMetaLevel = (int)spikeMeta;
        this.reachSkillMetaLevel = (int)reachMeta;
        this.spinSkillMetaLevel = (int)spinMeta;
        damageRuneMult = runeDamageMult;
        healthRuneMult = runeHealthMult;
        moveSpeedRuneMult = runeMoveSpeedMult;
        attackSpeedRuneMult = runeAttackSpeedMult;
        magnetRuneMult = runeMagnetMult;

        abilityComponent.SetSelectedAbilities(this.ability1, this.ability2);
    }

    internal float damageRuneMult,
        healthRuneMult,
        moveSpeedRuneMult,
        attackSpeedRuneMult,
        magnetRuneMult;

    [PunRPC]
    protected virtual void RpcOnDeath()
    {
        // Every client marks the death and increments the death count, then clears any charge
        // state.
        isDead = true;
        deaths++;

        RpcStunnedWhileChargingAttack(); // Doesnt really need to be here, but it fixes the slam animation never dissapiering when stunned
    }

    /// <summary>
    /// Builds the equipment, and applies the team only for remote controllers since the owner
    /// already knows its own. It then runs the same readyToInitialise handshake as
    /// UniqueIdHasBeenSet and creates the stats bar once, when it does not exist yet.
    /// </summary>
    [PunRPC]
    protected virtual void RpcSetEquip(short colour, short weapon, short hat, short face, short tail, short boost, bool team, int profileLevel)
    {
        if (!isMine)
            this.team = team ? 1 : 0;

        equip = new Equipment(colour, weapon, hat, face, tail, boost);

        if (readyToInitialise)
        {
            if (isMine)
            {
                FirstSpawnPlayer();
            }
            else
            {
                hasSpawnedFirstPlayer = true;
                if (PhotonNetwork.isMasterClient && !isBot)
                {
                    bool roomIsFull = instances.Count == PhotonNetwork.room.MaxPlayers;
                    if (PhotonGameController.instance.isInPreGame && roomIsFull)
                    {
                        PhotonGameController.instance.MasterClientSkipToPregameNearlyEnded();
                    }
                }
            }
        }
        else
        {
            readyToInitialise = true;
        }

        this.profileLevel = profileLevel;

        if (!statsBar)
            CreateStatsBar();
    }

    internal bool isPlayingEmote;


    /// <summary>
    /// currentStats.xp is the threshold for the current level. The loop subtracts thresholds until
    /// xp falls below the next one. Example: thresholds of 100 for level 1, 150 for level 2 and 200
    /// for level 3, with newXP 260, give 160 then 10, two levels gained and 10 xp left. At the
    /// maximum level xp is pinned to threshold - 1, so the bar never fills.
    /// </summary>
    [PunRPC]
    public void RpcSetXP(int newXP, bool snapImmediately = false)
    {
        int oldXP = currentStats.xp;

        int levelDelta = 0;
        if (level == maxLevel)
            newXP = oldXP - 1;

        if (newXP >= oldXP)
        {
            // Shadows the maxLevel property with the same value.
            int maxLevel = PlayerStats.GetMaxPlayerLevel();

            while (newXP >= oldXP)
            {
                newXP -= oldXP;
                if (level + levelDelta < maxLevel)
                {
                    levelDelta++;
                    oldXP = (isBot ? PlayerStats.GetBotStats(level + levelDelta, ((BotController)this).stats.playerStatsIndex) : PlayerStats.GetPlayerStats(level + levelDelta)).xp;

                    if (level + levelDelta == maxLevel)
                        newXP = oldXP - 1;
                }
                else
                {
                    newXP = oldXP - 1;
                }
            }

            // The owner grants one skill for each multiple of LevelsPerSkill that is crossed.
            // Example: 5 levels per skill and a maximum of 20 check levels 0, 5, 10 and 15, so a
            // jump from level 4 to 7 grants one skill. Humans get a selection UI, and bots choose
            // right away.
            if (isMine)
            {
                int skillsToGive = 0;
                int levelsPerSkill = Variables.GetInt("LevelsPerSkill");
                int numberOfSkills = maxLevel / levelsPerSkill;
                for (int i = 0; i < numberOfSkills; i++)
                {
                    int checkLevel = levelsPerSkill * i;
                    if (level < checkLevel && level + levelDelta >= checkLevel)
                    {
                        skillsToGive++;
                    }
                }

                for (int i = 0; i < skillsToGive; i++)
                {
                    mySkillTree.skillsToAdd++;
                    if (!isBot)
                        UIPlayerSkills.Instance.AssignNewSkillsToSelect();
                    else
                    {
                        ((BotController)this).SelectSkill();
                    }
                }
            }

            if (levelDelta != 0)
            {
                SetLevel(level + levelDelta, false);
            }
        }

        if (statsBar != null)
        {
            // A level-up or an explicit snap sets the bar directly; otherwise it animates from the
            // old xp, which is why xp is assigned only after this block.
            if (snapImmediately || levelDelta > 0)
            {
                statsBar.SetXPFraction(newXP, currentStats.xp);
                statsBar.CancelXPLerp();
            }
            else
            {
                statsBar.LerpXPTo(xp, newXP, currentStats.xp);
            }
        }

        xp = newXP;
    }
    
    /// <summary>
    /// Sends this controller's progress, score and skill list to the one player who just joined,
    /// then has the body send its own state.
    /// </summary>
    public virtual void UpdateNewlyConnectedPlayer(PhotonPlayer newPlayer)
    {
        byte[] skillsByte = new byte[mySkillTree.activePlayerSkills.Count];
        for (int i = 0; i < skillsByte.Length; i++)
        {
            skillsByte[i] = (byte)mySkillTree.activePlayerSkills[i];
        }
        pv.RPC("RpcSendStateToNewController", newPlayer, xp, (byte)level, timeAlive, pickupSpeedMult, score, skillsByte);

        if (controlledPlayer != null)
        {
            controlledPlayer.UpdateNewlyConnectedPlayer(newPlayer);
        }
    }

    /// <summary>
    /// Applies the snapshot, reloads stats for the received level, and adds the received skills to
    /// whatever the skill tree already holds.
    /// </summary>
    [PunRPC]
    protected virtual void RpcSendStateToNewController(int xp, byte level, float timeAlive, float pickupSpeedMult, int score, byte[] skills)
    {
        this.xp = xp;
        this.level = level;
        if (isBot)
            currentStats = PlayerStats.GetBotStats(this.level, ((BotController)this).stats.playerStatsIndex);
        else
            currentStats = PlayerStats.GetPlayerStats(this.level);
        this.timeAlive = timeAlive;
        this.pickupSpeedMult = pickupSpeedMult;
        this.score = score;

        for (int i = 0; i < skills.Length; i++)
        {
            mySkillTree.AddSkill((SkillType)skills[i]);
        }
    }


    /// <summary>
    /// Sets the final score and locks it, so any later AddScore call is ignored.
    /// </summary>
    [PunRPC]
    protected virtual void RpcGameEndedSetScore(int score)
    {
        this.score = score;
        lockScore = true;
    }

    /// <summary>
    /// Overwrites the score even while it is locked.
    /// </summary>
    [PunRPC]
    protected virtual void RpcResyncScore(int score)
    {
        this.score = score;
    }

    internal float[] healthGainSpeeds;

    internal int score;
    internal bool lockScore;

    internal bool movementLocked;

    internal Vector3 deathPos;

    /// <summary>
    /// Above zero while charging; 0.01 starts the count and -1 marks it stopped.
    /// </summary>
    internal float timeChargingAttack;
    internal float timeChargingCurrentLevelOfAttack;

    internal PFXPauseResume shieldPFXPauseScript;

    /// <summary>
    /// Does nothing in this class; because it is virtual, a subclass can override it to stream
    /// state.
    /// </summary>
    public virtual void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
    }

    /// <summary>
    /// Checked at the start of FirstSpawnPlayer, where it skips the automatic first spawn.
    /// </summary>
    internal bool disableInitialSpawn;
    internal int eloRating;
}
