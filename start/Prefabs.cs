/*
 * Builds the prefabs the match code needs out of the game's own component classes, and keeps the
 * ones that scene objects reference in static fields. Register is the only public method, and its
 * order matters: art comes before the fighters and NPCs that point at it, the slam radius comes
 * before the slam ability, and the HUD comes last. Networked prefabs are rooted by Viewed, so the
 * PhotonView is added before any other component. Fields the code does not assign directly are
 * filled or read by name through SceneKit's Set and Get. Most components go through Add with
 * Elements.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using Warrior.Ability;
using static SceneKit;

/// <summary>
/// The prefabs the match code loads by name (PhotonNetwork.Instantiate, PhotonWrapper, Resources.Load),
/// and the ones its scene objects reference (art, abilities, HUD rows), built from the game's real
/// classes. Views come first on networked prefabs, as Awake reads the view id.
/// </summary>
public static class Prefabs
{
    /// <summary> Blank elements each empty engine-type array of a match object gets (SceneKit.Blank), as its inspector list held. </summary>
    internal const int Elements = 3;

    /// <summary> Ability prefabs by type, for the scene's AbilityManager. </summary>
    public static Dictionary<EAbilityType, GameObject> abilities;
    /// <summary> Referenced prefabs the match scenes hand to their objects. </summary>
    public static GameObject playerArt, botController, npc, pickupSpawner, flagSpawner,
        statsBarOwn, statsBarBot, statsBarOther, scoreboardEntry, eorEntry, medalUI, youKilledEntry, eventText, levelUpText, scoreText, textFollower;

    /// <summary>
    /// Builds every prefab in a fixed order; later steps read objects that earlier steps made.
    /// </summary>
    public static void Register()
    {
        // The player art must exist before Fighter runs, because both fighter prefabs store it as
        // their artPrefab.
        playerArt = Art("PlayerArt", false);
        GameObject npcArt = Art("NPCArt", true);
        GameObject pickupArt = Art("PickupArt", true);

        // Only the bot controller is kept, because scene objects reference it; the player
        // controller is loaded by name.
        Controller<PlayerController>("PlayerController");
        botController = Controller<BotController>("BotController");
        // a bot cheers after a kill and sulks after its death (GlobalSettings emotes: Happy, Angry, Laugh, Sad)
        Set(botController.GetComponent<BotController>(), "onKillEmotes", new byte[] { 0, 2 });
        Set(botController.GetComponent<BotController>(), "onDeathEmotes", new byte[] { 1, 3 });
        // The player and the bot share the same art and differ only in the nav agent that Fighter
        // gives the bot.
        Fighter("Player", false);
        Fighter("Player_Bot", true);
        DeadBody();

        // Both NPC variants share one art prefab, and both are handed to the spawner below.
        npc = Npc("NPC", npcArt);
        GameObject npcFromPlayer = Npc("NPC_FromPlayer", npcArt);
        var npcSpawner = Networked<NPCSpawner>("NPCSpawner");
        npcSpawner.npcPrefab = npc;
        npcSpawner.spawnFromPlayerNPC = npcFromPlayer;
        Set(npcSpawner, "playerDeathNPCSpawnRadius", 3f);

        // The general spawner has no override, while the flag spawner is pinned to the Flag type.
        pickupSpawner = PickupSpawner("PickupSpawner", global::Pickup.Types.None);
        flagSpawner = PickupSpawner("PickupSpawner_Flag", global::Pickup.Types.Flag);
        // All five pickups share one art prefab; for the health pickups, only the type argument
        // tells the three sizes apart.
        PickupPrefab<PickupHealth>("Pickup_HealthSmall", pickupArt, global::Pickup.Types.HealthSmall);
        PickupPrefab<PickupHealth>("Pickup_HealthMedium", pickupArt, global::Pickup.Types.HealthMedium);
        PickupPrefab<PickupHealth>("Pickup_HealthLarge", pickupArt, global::Pickup.Types.HealthLarge);
        PickupPrefab<PickupBomb>("Pickup_Bomb", pickupArt, global::Pickup.Types.Bomb);
        PickupPrefab<PickupFlag>("Pickup_Flag", pickupArt, global::Pickup.Types.Flag);

        Bomb();
        Networked<Fireball>("Fireball");
        Hook();
        Abilities();

        Networked<SpinAttack>("SpinAttack");
        Networked<Spike>("Spike");
        // Each indicator gets a tinted child from Friendly, and the indicator stores that child's
        // ColourBasedOnFriendly.
        var spinIndicator = EngineHost.CreatePrefab("SpinIndicator");
        Set(Add<CircleIndicator>(spinIndicator, Elements), "colorBasedOnFriendly", Friendly(spinIndicator));
        var reach = EngineHost.CreatePrefab("ReachRangeIndicator");
        Set(Add<RectangleIndicator>(reach, Elements), "colorBasedOnFriendly", Friendly(reach));
        // These effects are bare named prefabs with no components added here.
        foreach (string effect in new[] { "ReachPFX", "SpinAttackPFX1", "SpinAttackPFX2", "SpinAttackPFX3" })
            EngineHost.CreatePrefab(effect);

        Hud();
    }

    // ---- fighters ----

    /// <summary> A fighter's or pip's art: ArtContainer over an animated UnitArtObject with item locators. </summary>
    static GameObject Art(string a_name, bool a_npc)
    {
        // Builds a root with an "Art" child that holds the animator, the body mesh and five named
        // locator nodes, then wires an ArtContainer on the root to them.
        var root = EngineHost.CreatePrefab(a_name);
        var art = SceneKit.Node("Art", root);
        var unit = art.AddComponent<UnitArtObject>();
        unit.playerAnimator = Animated(art);
        unit.renderer = Mesh("Body", art);
        foreach (string locator in new[] { "weaponLocator", "leftHandLocator", "hatLocator", "faceLocator", "tailLocator" })
            Set(unit, locator, SceneKit.Node(locator, art).transform);
        var container = root.AddComponent<ArtContainer>();
        container.artObject = unit;
        container.blobInnerRenderer = unit.renderer;
        Set(container, "blobOuterRenderer", Mesh("Outer", art));
        container.reticleRenderer = Mesh("Reticle", root);
        // The reticle is excluded from the hit flash, so it stays as it is when the unit is
        // struck.
        Set(container, "renderersToNotFlashOnHit", new Renderer[] { container.reticleRenderer });
        // An NPC art reuses the unit's animator as its NPC animator, so both fields point at the
        // same Animator.
        if (a_npc) container.npcAnimator = unit.playerAnimator;
        // The death effect is named after the art, for example "NPCArtDeathPFX".
        container.deathPFXPrefab = EngineHost.CreatePrefab(a_name + "DeathPFX");
        // Blank comes after the Sets, so the arrays set above are no longer empty when it runs.
        Blank(container, Elements);
        Set(Add<AnimateAtImportedFramerate>(art, Elements), "artContainer", container);
        art.AddComponent<AnimationReceiver>().art = container;
        return root;
    }

    /// <summary> An Animator whose controller has one clip (AnimateAtImportedFramerate reads its rate). </summary>
    internal static Animator Animated(GameObject a_go)
    {
        var animator = a_go.GetComponent<Animator>() ?? a_go.AddComponent<Animator>();
        // Gives the object a controller with a single 30 fps clip named "Idle", with the
        // controller named after the object, for example "ScoreGainText".
        animator.runtimeAnimatorController = new RuntimeAnimatorController { name = a_go.name, animationClips = new[] { new AnimationClip { name = "Idle", frameRate = 30f } } };
        return animator;
    }

    static Renderer Mesh(string a_name, GameObject a_parent)
    {
        var renderer = SceneKit.Node(a_name, a_parent).AddComponent<MeshRenderer>();
        // Each renderer gets its own material, named after its node.
        renderer.sharedMaterial = new Material((Shader)null) { name = a_name };
        return renderer;
    }

    static ColourBasedOnFriendly Friendly(GameObject a_parent)
    {
        // Adds a "Tint" child with a SpriteRenderer and returns its ColourBasedOnFriendly, so
        // callers can store the tint on the object that drives it.
        var go = SceneKit.Node("Tint", a_parent);
        go.AddComponent<SpriteRenderer>();
        return Add<ColourBasedOnFriendly>(go, Elements);
    }

    /// <summary>
    /// A controller (player's or bot's): view, controller, abilities. Its effects are prefabs of their
    /// own, which the controller copies in Awake.
    /// </summary>
    static GameObject Controller<T>(string a_name) where T : Controller
    {
        var p = Viewed(a_name);
        var controller = p.AddComponent<T>();
        p.AddComponent<AbilityComponent>();
        // Every public instance GameObject field on Controller gets its own prefab, named after
        // the controller and the field, for example "BotController_shieldPFX".
        foreach (var f in typeof(Controller).GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            if (f.FieldType == typeof(GameObject)) f.SetValue(controller, EngineHost.CreatePrefab(a_name + "_" + f.Name));
        }
        controller.chargePFX = new[] { EngineHost.CreatePrefab(a_name + "_charge1"), EngineHost.CreatePrefab(a_name + "_charge2"), EngineHost.CreatePrefab(a_name + "_charge3") };
        // This relies on the loop above having filled flagHeldPFX and shieldPFX, so these
        // components land on those effect prefabs.
        Add<Flag>(controller.flagHeldPFX, Elements);
        Add<PFXPauseResume>(controller.shieldPFX, Elements);
        var warmup = EngineHost.CreatePrefab(a_name + "_slamWarmupPFX");
        // The slam warmup display gets its own tint child, which Friendly adds next.
        controller.slamWarmupPFX = Add<SlamWarmupDisplay>(warmup, Elements);
        Friendly(warmup);
        Blank(controller, Elements);
        return p;
    }

    /// <summary> The fighter a controller spawns: view, network transform, Player (and a nav agent for bots). </summary>
    static void Fighter(string a_name, bool a_bot)
    {
        var p = Viewed(a_name);
        // The whole prefab is put on layer 8.
        p.layer = 8;
        var view = p.AddComponent<WarriorTransformView>();
        ((PhotonTransformViewPositionModel)SceneKit.Get(view, "m_PositionModel")).SynchronizeEnabled = true;
        ((PhotonTransformViewRotationModel)SceneKit.Get(view, "m_RotationModel")).SynchronizeEnabled = true;
        // The transform view comes before Player, right after the PhotonView, and both of its sync
        // models are switched on.
        var player = p.AddComponent<Player>();
        Set(player, "artPrefab", playerArt);
        // An arc: 0 at the start, a peak of 1 at the middle, and back to 0 at the end.
        Set(player, "stunAirMove", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f)));
        // The fighter drops linearly to -5 over the curve, with a fall duration of 1.
        Set(player, "fallHeight", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, -5f)));
        Set(player, "fallDuration", 1f);
        player.aboveHeadPFXParent = SceneKit.Node("AboveHead", p).transform;
        player.aboveHeadPFXParent.localPosition = new Vector3(0f, 2f, 0f);
        Blank(player, Elements);
        // preScaleRadius is read from the newly added Player, so the collider takes the class's
        // own value.
        p.AddComponent<SphereCollider>().radius = player.preScaleRadius;
        // Only bots get a nav agent; it stops 0.5 short of its target.
        if (a_bot) p.AddComponent<NavMeshAgent>().stoppingDistance = 0.5f;
    }

    static void DeadBody()
    {
        // The dead body is networked and tints itself from its blob colour.
        var p = Viewed("DeadPlayer");
        p.AddComponent<DeadPlayer>();
        Add<ColourBasedOnBlob>(p, Elements);
    }

    static GameObject Npc(string a_name, GameObject a_art)
    {
        var p = Viewed(a_name);
        var npc = p.AddComponent<NPC>();
        // NPC keeps its own transform field, which is pointed at the prefab root.
        npc.transform = p.transform;
        Set(npc, "artPrefab", a_art);
        // The two values bound the range of idle animation speeds, 0.8 to 1.2.
        Set(npc, "minAnimIdleSpeed", 0.8f);
        Set(npc, "maxAnimIdleSpeed", 1.2f);
        Blank(npc, Elements);
        return p;
    }

    // ---- pickups ----

    static GameObject PickupSpawner(string a_name, global::Pickup.Types a_override)
    {
        var spawner = Networked<PickupSpawner>(a_name);
        // The platform is a separate prefab named after its spawner, for example
        // "PickupSpawner_FlagPlatform", and it has one fill bar.
        var platform = EngineHost.CreatePrefab(a_name + "Platform").AddComponent<PickupPlatform>();
        platform.fillBars = new[] { SceneKit.Make<Image>("Fill", platform.gameObject) };
        Set(spawner, "spawnerPrefab", platform);
        spawner.pickupOverride = a_override;
        return spawner.gameObject;
    }

    static void PickupPrefab<T>(string a_name, GameObject a_art, global::Pickup.Types a_type) where T : Pickup
    {
        var p = Viewed(a_name);
        var pickup = p.AddComponent<T>();
        // Only health pickups store the type, so the three health sizes differ; the other pickup
        // classes get art alone.
        if (pickup is PickupHealth) Set(pickup, "healthType", a_type);
        Set(pickup, "artPrefab", a_art);
        Blank(pickup, Elements);
    }

    static void Bomb()
    {
        var p = Viewed("Bomb");
        // The bomb's collider has a radius of 3.
        p.AddComponent<SphereCollider>().radius = 3f;
        var bomb = p.AddComponent<Bomb>();
        var indicator = SceneKit.Node("Indicator", p).AddComponent<SpriteRenderer>();
        Set(bomb, "fadingIndicatorRenderers", new SpriteRenderer[] { indicator });
        Set(bomb, "colorsBasedOnFriendly", new[] { Friendly(p) });
        // The throw follows the same rise-and-return arc as a fighter's stun, while the scale
        // grows linearly from 0 to 1.
        Set(bomb, "throwAnimCurve", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f)));
        Set(bomb, "scalingAnimCurve", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f)));
        // The bomb and the hook pass 1 to Blank, not Elements.
        Blank(bomb, 1);
    }

    static void Hook()
    {
        var hook = Networked<Hook>("Hook");
        // The chain renderer is a child of the hook and is stored on it by name.
        Set(hook, "chain", Mesh("Chain", hook.gameObject));
        Blank(hook, 1);
    }

    static void Abilities()
    {
        // The slam radius is made first, because the slam ability below stores it.
        var slamRadius = Networked<Slam>("SlamRadius"); // its SphereCollider comes with Slam (RequireComponent)
        // Set returns the component it changed, which lets the shield entry chain into
        // .gameObject.
        abilities = new Dictionary<EAbilityType, GameObject>
        {
            { EAbilityType.Counter, Ability<CounterAbility>("Ability_Counter").gameObject },
            { EAbilityType.Dash, Ability<DashAbility>("Ability_Dash").gameObject },
            { EAbilityType.Fireball, Ability<FireballAbility>("Ability_Fireball").gameObject },
            { EAbilityType.Heal, Ability<HealAbility>("Ability_Heal").gameObject },
            { EAbilityType.Hook, Ability<HookAbility>("Ability_Hook").gameObject },
            { EAbilityType.Shield, Set(Ability<ShieldAbility>("Ability_Shield"), "damageReduction", 1f).gameObject }, // the start's inspector value (no table holds it): blocks all damage
        };
        // Slam is added after the initializer, once its radius prefab is attached.
        var slam = Ability<SlamAbility>("Ability_Slam");
        slam.SlamRadiusPrefab = slamRadius.gameObject;
        abilities[EAbilityType.Slam] = slam.gameObject;
    }

    /// <summary>
    /// Ability prefabs get no PhotonView; they are plain prefabs holding a single ability
    /// component.
    /// </summary>
    static T Ability<T>(string a_name) where T : Ability => Add<T>(EngineHost.CreatePrefab(a_name), Elements);

    // ---- HUD rows ----

    static void Hud()
    {
        // The three stats bars are built the same way and differ only in name.
        statsBarOwn = StatsBar("StatsBar_Own");
        statsBarBot = StatsBar("StatsBar_Bot");
        statsBarOther = StatsBar("StatsBar_Other");
        scoreboardEntry = Ui<HUDScoreboardEntry>("ScoreboardEntry");
        // Scoreboard rows move along a linear 0-to-1 curve.
        Set(scoreboardEntry.GetComponent<HUDScoreboardEntry>(), "moveCurve", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f)));
        eorEntry = Ui<EORScoreboardEntry>("EORScoreboardEntry");
        // Clicking an end-of-round row calls the row's own OnSelect.
        eorEntry.AddComponent<Button>().onClick.AddListener(eorEntry.GetComponent<EORScoreboardEntry>().OnSelect);
        // another player's row: its first add object is the button that sends a friend request
        var addFriend = (GameObject)SceneKit.Get(eorEntry.GetComponent<EORScoreboardEntry>(), "AddbuttonObjOne");
        addFriend.AddComponent<Button>().onClick.AddListener(eorEntry.GetComponent<EORScoreboardEntry>().AddFriend);
        medalUI = Ui<SingleMedalUI>("MedalUI");
        // The medal's animator object gets a one-clip controller, and the medal's root is the
        // prefab itself.
        Animated(((Animator)SceneKit.Get(medalUI.GetComponent<SingleMedalUI>(), "animator")).gameObject);
        Set(medalUI.GetComponent<SingleMedalUI>(), "root", medalUI);
        youKilledEntry = Ui<YouKilledEntry>("YouKilledEntry");
        eventText = UIPrefab("EventText");
        // Event text gets an empty Text, which is filled at run time.
        eventText.AddComponent<Text>();
        // the level-up text carries its words (the game sets none)
        levelUpText = UIPrefab("LevelUpText");
        levelUpText.AddComponent<Text>().text = "LEVEL UP!";
        // the floating "+ N SCORE": its clip pauses at a freeze point while more score comes in, then removes it
        scoreText = UIPrefab("ScoreGainText");
        scoreText.AddComponent<Text>();
        // The score text needs an animator with a clip before ScoreText is added.
        Animated(scoreText);
        Add<ScoreText>(scoreText, Elements);
        // The follower is a plain prefab that moves in a direction; it has no UI root.
        textFollower = EngineHost.CreatePrefab("DirectionalTextFollow");
        Add<MoveInDirection>(textFollower, Elements);
    }

    static GameObject StatsBar(string a_name)
    {
        var bar = Ui<StatsBar>(a_name).GetComponent<StatsBar>();
        // Every status effect type is listed in the order Enum.GetValues returns them, so a type
        // added to the enum joins the priority list.
        Set(bar, "statusEffectDisplayPriority", new List<StatsBar.StatusEffectTypes>((StatsBar.StatusEffectTypes[])Enum.GetValues(typeof(StatsBar.StatusEffectTypes))));
        // The XP bar lerps over 0.2, and the health bar fades over 0.5.
        Set(bar, "lerpDurationXP", 0.2f);
        Set(bar, "fadeDurationHealth", 0.5f);
        return bar.gameObject;
    }

    /// <summary>
    /// Builds a UI prefab and adds T to it; callers get the GameObject and fetch T again when they
    /// need it.
    /// </summary>
    static GameObject Ui<T>(string a_name) where T : Component => Add<T>(UIPrefab(a_name), Elements).gameObject;

    // ---- helpers ----

    /// <summary> A networked prefab's root: its view comes first. </summary>
    static GameObject Viewed(string a_name)
    {
        // The view must be the first component, because the networked components' Awake reads the
        // view id.
        var p = EngineHost.CreatePrefab(a_name);
        p.AddComponent<PhotonView>();
        return p;
    }

    /// <summary> A networked prefab: a view, then T. </summary>
    static T Networked<T>(string a_name) where T : Component => Add<T>(Viewed(a_name), Elements);
}
