/*
 * Builds each match scene in code when its name is loaded. Register pairs five scene names with a
 * mode, and Build makes, under one root object, the managers, then the level, the cameras and the
 * HUD, and the tutorial steps for the plain tutorial mode. Most wiring sets components' fields by
 * name through SceneKit, with prefabs taken from Prefabs. The parts that later code needs go into
 * a Built record held in the static last, which each build replaces; MatchRun reads its buttons to
 * click through the results screen.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Warrior.Ability;
using Mode = GameModeManager.GameMode;

/// <summary>
/// The match scene of each mode, built from the game's real classes: the match managers, the level
/// (bounds, spawn points, pickup locators), the camera rig, the HUD canvas and, in the tutorial
/// scenes, the tutorial steps. The mode itself comes from the room (GameModeManager reads "C1").
/// </summary>
public static class MatchScenes
{
    /// <summary> What the last built match scene holds, for runs and tests. </summary>
    public class Built
    {
        /// <summary>
        /// Parent of every object the build makes, so the whole scene hangs from one node.
        /// </summary>
        public GameObject root;
        public BotManager bots;
        public SpawnPosManager spawns;
        public Camera camera;
        public HUDManager hud;
        public GameTimer timer;
        public DeathPopup deathPopup;
        public GamePreEndedPopup preEnded;
        public GameEndedPopup ended;
        /// <summary>
        /// MatchRun.ClickThrough presses continueButton, then levelUpContinueButton while it is
        /// shown, then exitButton, to get from the results back to the menu.
        /// </summary>
        public Button continueButton, exitButton, pauseQuitButton, levelUpContinueButton;
        public HUDScoreboard scoreboard;
        public VirtualStick moveStick, aimStick, abilityStick;
        public AttackButton attack;
        public AbilityButton ability1, ability2;
        public PickupButton pickup;
        public UIPlayerSkills skills;
        /// <summary>
        /// Three buttons, filled by Skills in order, all under the SelectSkills node.
        /// </summary>
        public AddSkillButton[] addSkillButtons;
        public EmoteMenuButton emotes;
        /// <summary>
        /// Stays null unless the mode is TUTORIAL, as only that mode runs Tutorial.
        /// </summary>
        public TutorialManager tutorial;
    }

    /// <summary>
    /// Set at the top of Build, before any part is made, so code that runs during a build already
    /// sees the new, partly filled record.
    /// </summary>
    public static Built last;

    /// <summary>
    /// Each name gets a lambda, so a scene is built only when its factory is called, and again on
    /// each call.
    /// </summary>
    public static void Register()
    {
        EngineHost.RegisterScene("Match2v2", () => Build(Mode.TEAM_2V2));
        EngineHost.RegisterScene("Match5v5", () => Build(Mode.TEAM_5V5));
        EngineHost.RegisterScene("MatchFFA", () => Build(Mode.FREE_FOR_ALL));
        EngineHost.RegisterScene("MatchTutorial", () => Build(Mode.TUTORIAL));
        EngineHost.RegisterScene("Match5v5Tutorial", () => Build(Mode.TEAM_5V5_TUTORIAL));
    }

    static Built Build(Mode a_mode)
    {
        var b = last = new Built { root = SceneKit.Node("Match") };
        // TEAM_5V5_TUTORIAL counts as a team mode but not as tutorial: it gets the ring spawns,
        // the four pickups and the flag, and no TutorialManager.
        bool teams = a_mode == Mode.TEAM_2V2 || a_mode == Mode.TEAM_5V5 || a_mode == Mode.TEAM_5V5_TUTORIAL;
        bool tutorial = a_mode == Mode.TUTORIAL;

        // managers: the mode first, as the game controller's Awake reads it
        SceneKit.Make<GameModeManager>("GameModeManager", b.root);
        // The PhotonView is put on the object before the controller component is added beside it.
        var gameGo = SceneKit.Node("PhotonGameController", b.root);
        gameGo.AddComponent<PhotonView>();
        SceneKit.Add<PhotonGameController>(gameGo);
        b.bots = SceneKit.Make<BotManager>("BotManager", b.root);
        // The bot manager keeps the BotController component of the bot prefab, not the prefab's
        // GameObject.
        b.bots.botController = Prefabs.botController.GetComponent<BotController>();
        SceneKit.Make<RespawnManager>("RespawnManager", b.root);
        SceneKit.Make<CoroutineManager>("CoroutineManager", b.root);
        SceneKit.Make<MedalsManager>("MedalsManager", b.root);
        SceneKit.Make<DelayedDestroyManager>("DelayedDestroyManager", b.root);
        SceneKit.Make<Framerate>("Framerate", b.root);
        var abilities = SceneKit.Make<AbilityManager>("AbilityManager", b.root);
        // One AbilityData for each Prefabs.abilities entry, in the dictionary's enumeration order.
        abilities.AbilityData = new List<AbilityData>(Abilities()).ToArray();
        // Resources.Load gives null for a name it cannot find, and that null would then be the
        // list's one entry.
        SceneKit.Make<ManagerCreator>("ManagerCreator", b.root).managers = new List<GameObject> { Resources.Load<GameObject>("NPCSpawner") };

        // Hud must run before anything that reads b.hud; Ended, inside Hud, stores the popup on
        // it.
        Level(b, teams, tutorial);
        Cameras(b);
        Hud(b);
        if (tutorial) Tutorial(b);
        return b;
    }

    /// <summary>
    /// Lazily pairs each ability type key with its spawned object prefab.
    /// </summary>
    static IEnumerable<AbilityData> Abilities()
    {
        foreach (var kv in Prefabs.abilities)
            yield return new AbilityData { AbilityType = kv.Key, AbilityObject = kv.Value };
    }

    // ---- level ----

    static void Level(Built b, bool a_teams, bool a_tutorial)
    {
        var bounds = SceneKit.Make<BoundsManager>("Bounds", b.root);
        // The map is 60 units on both x and z.
        bounds.mapXWidth = bounds.mapZWidth = 60f;

        var spawnsGo = SceneKit.Node("SpawnPositions", b.root);
        // Makes one child of SpawnPositions per position, named prefix plus index (Spawn0, Spawn1,
        // …), and returns their transforms in the order given.
        Transform[] Points(string a_name, params Vector3[] a_at)
        {
            var points = new Transform[a_at.Length];
            for (int i = 0; i < a_at.Length; i++)
            {
                points[i] = SceneKit.Node(a_name + i, spawnsGo).transform;
                points[i].position = a_at[i];
            }
            return points;
        }
        // The manager sits on the same object as its point nodes.
        b.spawns = SceneKit.Add<SpawnPosManager>(spawnsGo);
        // the tutorial starts the player at one point, with a row of pips ahead of it to collect
        SceneKit.Set(b.spawns, "spawnPoints", a_tutorial ? Points("Spawn", new Vector3(0f, 0f, -10f)) : Points("Spawn", Ring(8, 18f, 0f)));
        // Three points per team, at z -4, 0 and 4, with the teams facing each other across x =
        // ±22.
        SceneKit.Set(b.spawns, "team0SpawnPoints", Points("Team0_", new Vector3(-22f, 0f, -4f), new Vector3(-22f, 0f, 0f), new Vector3(-22f, 0f, 4f)));
        SceneKit.Set(b.spawns, "team1SpawnPoints", Points("Team1_", new Vector3(22f, 0f, -4f), new Vector3(22f, 0f, 0f), new Vector3(22f, 0f, 4f)));
        // Ring(4, 8, 45) places bots at 45°, 135°, 225° and 315°, e.g. (5.66, 0, 5.66) first.
        SceneKit.Set(b.spawns, "botSpawnPoints", Points("Bot", Ring(4, 8f, 45f)));
        // Twelve points 30° apart from 15°, radius 12, used as the NPC spawn points.
        SceneKit.Set(b.spawns, "npcSpawnPoints", Points("Pip", Ring(12, 12f, 15f)));

        // Pips at z -6, -3 and 0 lie ahead of the tutorial spawn at z -10, three to match the
        // first step's npcsToCollect.
        if (a_tutorial)
        {
            var pips = SceneKit.Node("TutorialPips", b.root);
            for (int i = 0; i < 3; i++)
            {
                var pip = SceneKit.Make<NetworkSpawnObjectOnCreate>("Pip" + i, pips);
                pip.transform.position = new Vector3(0f, 0f, -6f + 3f * i);
                pip.prefab = Prefabs.npc;
                // The spawned pip is parented to its own spawner's object.
                pip.parent = pip.transform;
            }
            // The tutorial level has no pickup locators and no flag.
            return;
        }

        var pickups = SceneKit.Node("PickupLocators", b.root);
        // Ring(4, 14, 0) gives (14,0,0), (0,0,14), (-14,0,0) and (0,0,-14), up to float rounding,
        // with ids 0 to 3.
        Vector3[] at = Ring(4, 14f, 0f);
        for (int i = 0; i < at.Length; i++)
            Locator(pickups, "Pickup" + i, Prefabs.pickupSpawner, (byte)i, at[i]);
        // The flag takes id 4, the next after the pickups, so no two locators share an id, and it
        // stands at the map centre.
        if (a_teams)
            Locator(pickups, "Flag", Prefabs.flagSpawner, (byte)at.Length, Vector3.zero);
    }

    /// <summary>
    /// The id is a public field; the prefab goes into the locator's prefabToSpawn field by name.
    /// </summary>
    static void Locator(GameObject a_parent, string a_name, GameObject a_prefab, byte a_id, Vector3 a_at)
    {
        var locatorGo = SceneKit.Node(a_name, a_parent);
        locatorGo.transform.position = a_at;
        var locator = SceneKit.Add<PickupLocator>(locatorGo);
        SceneKit.Set(locator, "prefabToSpawn", a_prefab);
        locator.id = a_id;
    }

    /// <summary>
    /// Angle is start + 360·i/count degrees on the x-z plane at y = 0; e.g. Ring(8, 18, 0) at i = 1
    /// gives 45°, (12.73, 0, 12.73). A count of zero returns an empty array.
    /// </summary>
    static Vector3[] Ring(int a_count, float a_radius, float a_startDegrees)
    {
        var points = new Vector3[a_count];
        for (int i = 0; i < a_count; i++)
        {
            float angle = (a_startDegrees + 360f * i / a_count) * Mathf.Deg2Rad;
            points[i] = new Vector3(Mathf.Cos(angle) * a_radius, 0f, Mathf.Sin(angle) * a_radius);
        }
        return points;
    }

    // ---- cameras ----

    static void Cameras(Built b)
    {
        var rig = SceneKit.Node("CameraRig", b.root);
        // With a 59° tilt, tan 59° ≈ 1.66, so from 20 up the view axis meets the ground about 12
        // ahead, at z = 0 for this starting place.
        rig.transform.position = new Vector3(0f, 20f, -12f);
        var camGo = SceneKit.Node("MainCamera", rig);
        camGo.tag = "MainCamera";
        camGo.transform.localRotation = Quaternion.Euler(59f, 0f, 0f); // looks down at the rig's ground point ahead
        b.camera = camGo.AddComponent<Camera>();
        b.camera.orthographicSize = 10f;
        SceneKit.Add<CameraShake>(camGo);
        // The lerp script sits on the rig and is told which child camera it moves.
        SceneKit.Set(SceneKit.Add<CameraLerp>(rig), "childCamera", b.camera);

        // A second camera outside the rig, its shake flagged as the pregame one.
        var pregameGo = SceneKit.Node("PregameCamera", b.root);
        pregameGo.AddComponent<Camera>();
        SceneKit.Set(SceneKit.Add<CameraShake>(pregameGo), "isPregameCamera", true);
    }

    // ---- HUD ----

    static void Hud(Built b)
    {
        var canvasGo = SceneKit.UINode("Canvas", b.root);
        ((RectTransform)canvasGo.transform).sizeDelta = new Vector2(Screen.width, Screen.height); // a screen-space canvas fills the screen
        var uiCamera = SceneKit.Node("UICamera", b.root).AddComponent<Camera>();
        // The UI camera is a separate object, handed to the canvas accessor by field name.
        SceneKit.Set(SceneKit.Add<CanvasAccessor>(canvasGo), "canvasCamera", uiCamera);

        var hudGo = SceneKit.UINode("HUD", canvasGo);
        var spawnContainer = SceneKit.UINode("SpawnContainer", hudGo);
        var controls = SceneKit.UINode("PlayerControls", hudGo);
        var buttons = SceneKit.UINode("GameplayButtons", controls);
        // This group is what the HUD manager later gets as gameplayButtonsCanvasGroup, covering
        // every gameplay button at once.
        var buttonsGroup = buttons.AddComponent<CanvasGroup>();

        // sticks, then the buttons that relay to them
        b.moveStick = Stick("MoveStick", controls, VirtualStick.StickTypes.PlayerControl);
        b.aimStick = Stick("AimStick", controls, VirtualStick.StickTypes.WeaponAim);
        b.abilityStick = Stick("AbilityStick", controls, VirtualStick.StickTypes.AbilityOrPickupAim);
        // The touch area for moving belongs to the move stick.
        SceneKit.Set(SceneKit.Make<VirtualStickCollisionArea>("StickArea", controls, Prefabs.Elements), "virtualStick", b.moveStick);
        // The collider is added first, then the cancel button component on the same object.
        SceneKit.UINode("CancelAim", controls).AddComponent<SphereCollider>().gameObject.AddComponent<CancelStickAimButton>();

        // Charging attacks go through the aim stick; the three fill colours run yellow, orange (1,
        // 0.5, 0), red.
        b.attack = Relay<AttackButton>("AttackButton", buttons, b.aimStick);
        SceneKit.Set(b.attack, "chargeFillColors", new[] { Color.yellow, new Color(1f, 0.5f, 0f), Color.red });
        // Both ability buttons and the pickup button share one aim stick and are told apart by
        // abilityNum 1 and 2.
        b.ability1 = Relay<AbilityButton>("Ability1Button", buttons, b.abilityStick);
        b.ability2 = Relay<AbilityButton>("Ability2Button", buttons, b.abilityStick);
        b.ability1.abilityNum = 1;
        b.ability2.abilityNum = 2;
        b.pickup = Relay<PickupButton>("PickupButton", buttons, b.abilityStick);

        // Added after all controls exist, so every hierarchy it is given below is already built.
        var hud = b.hud = hudGo.AddComponent<HUDManager>();
        hud.spawnContainer = spawnContainer.transform;
        SceneKit.Set(hud, "playerControlsHierarchy", controls);
        hud.gameplayButtonsHierarchy = buttons;
        SceneKit.Set(hud, "gameplayButtonsCanvasGroup", buttonsGroup);
        hud.attackButtonHierarchy = b.attack.gameObject;
        hud.ability1ButtonHierarchy = b.ability1.gameObject;
        hud.ability2ButtonHierarchy = b.ability2.gameObject;
        hud.pickupButtonHierarchy = b.pickup.gameObject;
        hud.statsBarOwnPlayer = Prefabs.statsBarOwn;
        hud.statsBarBot = Prefabs.statsBarBot;
        hud.statsBarOtherPlayer = Prefabs.statsBarOther;
        // The wrapper is what the pause and quit buttons call.
        var wrapper = hudGo.AddComponent<HUDManagerWrapper>();

        // pause
        var pause = SceneKit.UINode("PauseWindow", hudGo);
        // Resume calls PauseGame(false), Quit goes to the menu, and the pause button outside the
        // window calls PauseGame(true).
        SceneKit.Button(pause, "Resume", () => wrapper.PauseGame(false));
        b.pauseQuitButton = SceneKit.Button(pause, "Quit", wrapper.QuitToMenu);
        SceneKit.Set(hud, "pauseWindowHeirarchy", pause);
        SceneKit.Set(hud, "pauseButton", SceneKit.Button(hudGo, "PauseButton", () => wrapper.PauseGame(true)));

        var host = SceneKit.Make<HostIcon>("HostIcon", hudGo, Prefabs.Elements);
        hud.hostIcon = host;
        b.timer = SceneKit.Make<GameTimer>("GameTimer", hudGo, Prefabs.Elements);
        // Both timer animators are read back from the timer made just above and marked animated.
        Prefabs.Animated(((Animator)SceneKit.Get(b.timer, "countdownAnimator")).gameObject);
        Prefabs.Animated(((Animator)SceneKit.Get(b.timer, "countdownEORAnimator")).gameObject);
        SceneKit.Set(hud, "gameTimer", b.timer);

        var streakGo = SceneKit.UINode("KillStreakPopup", hudGo);
        Prefabs.Animated(streakGo);
        var streak = hud.killStreakPopup = SceneKit.Add<KillStreakPopup>(streakGo, Prefabs.Elements);
        SceneKit.Set(streak, "entryPrefab", Prefabs.youKilledEntry);
        // Each kill-streak popup stays two seconds.
        SceneKit.Set(streak, "popupDuration", 2f);

        var feedGo = SceneKit.UINode("TeamFeed", hudGo);
        Prefabs.Animated(feedGo);
        var feed = hud.teamFeed = SceneKit.Add<TeamFeed>(feedGo, Prefabs.Elements);
        SceneKit.Set(feed, "anim", feedGo.GetComponent<Animator>());
        SceneKit.Set(feed, "displayDuration", 3f);
        SceneKit.Set(feed, "enableAnimationName", "On");
        // "Off" matches the TeamFeed kind in AnimationEvents, whose Off clip calls
        // DisableAnimComplete after 0.5 s to hide the feed.
        SceneKit.Set(feed, "disableTriggerName", "Off");

        Skills(b, hudGo);
        // Skills sets b.skills, so this line must come after that call.
        hud.skillsDisplay = b.skills.gameObject;
        Scoreboard(b, hudGo);

        var medals = SceneKit.Make<MedalsUI>("MedalsUI", hudGo, Prefabs.Elements);
        SceneKit.Set(medals, "medalUIPrefab", Prefabs.medalUI);
        // Medals are 100 apart, three on screen, each shown after 1 s and scrolled over 0.5 s.
        medals.positionOffsetPerMedal = 100f;
        medals.medalsShownOnScreen = 3;
        SceneKit.Set(medals, "delayOnShowing", 1f);
        SceneKit.Set(medals, "timeToScroll", 0.5f);

        var events = SceneKit.Make<EventTextManager>("EventTextManager", hudGo, Prefabs.Elements);
        // Plain damage and ability damage share one text prefab.
        foreach (string field in new[] { "damageText", "damageAbilityText" })
            SceneKit.Set(events, field, Prefabs.eventText);
        SceneKit.Set(events, "levelUpText", Prefabs.levelUpText);
        SceneKit.Set(events, "scoreLossText", Prefabs.scoreText);
        SceneKit.Set(events, "directionalTextFollowPrefab", Prefabs.textFollower);
        SceneKit.Set(events, "damageDisplayDuration", 1f);
        SceneKit.Set(events, "damageAbilityDisplayDuration", 1f);
        SceneKit.Set(events, "levelUpDisplayDuration", 1f);

        // Each counter gets its Text before its component is added.
        Counter<KillCountUI>("KillCount", hudGo);
        Counter<DeathCountUI>("DeathCount", hudGo);
        Counter<TotalScoreToWinUI>("TotalScoreToWin", hudGo);
        SceneKit.Make<NetworkPingIndicator>("PingIndicator", hudGo, Prefabs.Elements);

        var leaderGo = SceneKit.UINode("LeaderIndicator", hudGo);
        var leader = SceneKit.Add<LeaderIndicator>(leaderGo, Prefabs.Elements);
        // The leader indicator is given the HUD's rect to place itself within.
        SceneKit.Set(leader, "parentRectTransform", (RectTransform)hudGo.transform);

        Emotes(b, hudGo);

        // The same popup is kept both on the HUD manager and in the Built record.
        var death = b.deathPopup = hud.deathPopup = SceneKit.Make<DeathPopup>("DeathPopup", hudGo, Prefabs.Elements);
        death.popupDelay = 1f;
        // The pregame display hangs from the canvas, not the HUD; the two end popups go under the
        // HUD.
        Pregame(b, canvasGo);
        PreEnded(b, hudGo);
        Ended(b, hudGo);
    }

    /// <summary>
    /// The stick type is set before SceneKit.Blank, which returns the same stick for the caller.
    /// </summary>
    static VirtualStick Stick(string a_name, GameObject a_parent, VirtualStick.StickTypes a_type)
    {
        var go = SceneKit.UINode(a_name, a_parent);
        var stick = go.AddComponent<VirtualStick>();
        stick.stickType = a_type;
        return SceneKit.Blank(stick, Prefabs.Elements);
    }

    /// <summary>
    /// The Button goes on before the relay; only ability and pickup buttons get it as their button
    /// field, the attack relay does not.
    /// </summary>
    static T Relay<T>(string a_name, GameObject a_parent, VirtualStick a_stick) where T : VirtualStickRelay
    {
        var go = SceneKit.UINode(a_name, a_parent);
        var button = go.AddComponent<Button>();
        var relay = go.AddComponent<T>();
        SceneKit.Set(relay, "virtualStick", a_stick);
        if (relay is AbilityButton || relay is PickupButton) SceneKit.Set(relay, "button", button);
        return SceneKit.Blank(relay, Prefabs.Elements);
    }

    static void Counter<T>(string a_name, GameObject a_parent) where T : Component
    {
        var go = SceneKit.UINode(a_name, a_parent);
        go.AddComponent<Text>();
        SceneKit.Add<T>(go, Prefabs.Elements);
    }

    /// <summary>
    /// Each of the three AddSkill buttons calls its own AddSkill on click and waits 0.5 s of
    /// holding before its tooltip.
    /// </summary>
    static void Skills(Built b, GameObject a_hud)
    {
        var go = SceneKit.UINode("PlayerSkills", a_hud);
        var select = SceneKit.UINode("SelectSkills", go);
        var skills = b.skills = go.AddComponent<UIPlayerSkills>();
        SceneKit.Set(skills, "skillsHierarchy", go);
        SceneKit.Set(skills, "selectSkillsHierarchy", select);
        b.addSkillButtons = new AddSkillButton[3];
        for (int i = 0; i < 3; i++)
        {
            var buttonGo = SceneKit.UINode("AddSkill" + i, select);
            var button = buttonGo.AddComponent<Button>();
            b.addSkillButtons[i] = SceneKit.Add<AddSkillButton>(buttonGo, Prefabs.Elements);
            SceneKit.Set(b.addSkillButtons[i], "timeToHoldBeforeTooltip", 0.5f);
            button.onClick.AddListener(b.addSkillButtons[i].AddSkill);
        }
        // Set once the loop has filled all three entries.
        SceneKit.Set(skills, "addSkillButtons", b.addSkillButtons);
        SceneKit.Blank(skills, Prefabs.Elements);
        var respecGo = SceneKit.UINode("Respec", go);
        var respecButton = respecGo.AddComponent<Button>();
        var respec = SceneKit.Add<RespecSkillsButton>(respecGo, Prefabs.Elements);
        // The respec button calls Respec on the component beside it.
        respecButton.onClick.AddListener(respec.Respec);
    }

    static void Scoreboard(Built b, GameObject a_hud)
    {
        var board = b.scoreboard = SceneKit.Make<HUDScoreboard>("Scoreboard", a_hud, Prefabs.Elements);
        SceneKit.Set(board, "entryPrefab", Prefabs.scoreboardEntry);
        // Refreshes every second in both modes and shows five entries.
        SceneKit.Set(board, "refreshRateFreeForAll", 1f);
        SceneKit.Set(board, "refreshRateTeamMode", 1f);
        SceneKit.Set(board, "entriesToShow", 5);
        // The two team score animators come from the scoreboard itself.
        Prefabs.Animated(((Animator)SceneKit.Get(board, "ownTeamScoreAnim")).gameObject);
        Prefabs.Animated(((Animator)SceneKit.Get(board, "otherTeamScoreAnim")).gameObject);
    }

    static void Emotes(Built b, GameObject a_hud)
    {
        var menuGo = SceneKit.UINode("EmoteMenu", a_hud);
        var menuButton = menuGo.AddComponent<Button>();
        // Four emote buttons, each with a CanvasGroup and animated, given emote ids 0 to 3 as
        // bytes.
        var emoteButtons = new EmoteButton[4];
        for (int i = 0; i < emoteButtons.Length; i++)
        {
            var go = SceneKit.UINode("Emote" + i, menuGo);
            go.AddComponent<CanvasGroup>();
            Prefabs.Animated(go);
            var button = go.AddComponent<Button>();
            emoteButtons[i] = SceneKit.Add<EmoteButton>(go, Prefabs.Elements);
            SceneKit.Set(emoteButtons[i], "emote", (byte)i);
            button.onClick.AddListener(emoteButtons[i].PlayEmote);
        }
        b.emotes = menuGo.AddComponent<EmoteMenuButton>();
        SceneKit.Set(b.emotes, "emoteButtons", emoteButtons);
        // The menu button only toggles the four emote buttons.
        menuButton.onClick.AddListener(b.emotes.ToggleEmoteButtons);
    }

    static void Pregame(Built b, GameObject a_canvas)
    {
        // The in-front display is on the canvas, with its countdown and timer animators marked
        // animated.
        var inFront = SceneKit.Make<PregameDisplayInFront>("PregameInFront", a_canvas, Prefabs.Elements);
        Prefabs.Animated(((Animator)SceneKit.Get(inFront, "countdownAnimator")).gameObject);
        Prefabs.Animated(((Animator)SceneKit.Get(inFront, "timerAnimator")).gameObject);

        var go = SceneKit.Node("PregameDisplay", b.root);
        // Five podiums, podiumIndex 0 to 4.
        var podiums = new PregameDisplayUI.PodiumData[5];
        for (int i = 0; i < podiums.Length; i++)
        {
            var podium = SceneKit.Node("Podium" + i, go);
            var blobParent = SceneKit.Node("BlobParent", podium);
            // Its PregameBlobAnimationReceiver makes AnimationEvents drive this object's Animator
            // with the fighter clips, such as Spawn's landing effect.
            SceneKit.Set(blobParent.AddComponent<PregameBlobAnimationReceiver>(), "podiumIndex", i);
            var spawner = SceneKit.Node("BlobSpawner", blobParent).AddComponent<SpawnObjectOnCreate>();
            // The spawned art goes under BlobParent, whose Animator the podium data keeps.
            spawner.prefab = Prefabs.playerArt;
            spawner.parent = blobParent.transform;
            // Land and spawn effects both take the podium root as parent.
            podiums[i] = new PregameDisplayUI.PodiumData
            {
                podiumRenderer = SceneKit.Node("Podium", podium).AddComponent<MeshRenderer>(),
                reflectionRing = SceneKit.Node("Ring", podium).AddComponent<MeshRenderer>(),
                podiumPFX = SceneKit.Node("PodiumPFX", podium),
                podiumGameObject = podium,
                waitingText = SceneKit.Node("Waiting", podium),
                playerBlobSpawner = spawner,
                blobParentAnimator = Prefabs.Animated(blobParent),
                onLandPFXParent = podium.transform,
                onSpawnPFXParent = podium.transform,
                levelIconParent = SceneKit.Node("LevelIcon", podium).transform,
            };
        }
        // The display is added once all five podiums exist, and its podium array is set straight
        // after.
        var display = go.AddComponent<PregameDisplayUI>();
        SceneKit.Set(display, "podiumData", podiums);
        SceneKit.Set(display, "waitingElipseChangeTime", 0.5f);
        SceneKit.Blank(display, Prefabs.Elements);
        SceneKit.Button(go, "Back", display.Back);
    }

    static void PreEnded(Built b, GameObject a_hud)
    {
        // The pre-end popup comes entirely from SceneKit.Make.
        b.preEnded = SceneKit.Make<GamePreEndedPopup>("GamePreEndedPopup", a_hud, Prefabs.Elements);
    }

    static void Ended(Built b, GameObject a_hud)
    {
        // Four panels under the popup; only the start panel is left active at the end.
        var go = SceneKit.UINode("GameEndedPopup", a_hud);
        var start = SceneKit.UINode("StartPanel", go);
        var second = SceneKit.UINode("SecondPanel", go);
        var chest = SceneKit.UINode("LevelUpChestPanel", go);
        var enemy = SceneKit.UINode("EnemyInfoPanel", go);
        var popup = b.ended = go.AddComponent<GameEndedPopup>();
        // Needs b.hud, so Ended runs after the HUD manager is added in Hud.
        SceneKit.Set(b.hud, "gameEndedPopup", popup);
        popup.startPanel = start;
        popup.enemyInfoPanel = enemy;
        SceneKit.Set(popup, "secondPanel", second);
        SceneKit.Set(popup, "levelUpChestPanel", chest);
        // the result screen's blobs stand in the world, seen by the results camera
        var stage = SceneKit.Node("ResultsStage", b.root);
        SceneKit.Set(popup, "playerSpawner", ArtSpawner("PlayerBlob", stage));
        SceneKit.Set(popup, "enemySpawner", ArtSpawner("EnemyBlob", stage));
        SceneKit.Set(popup, "playerListParent", SceneKit.UINode("PlayerList", start).transform);
        SceneKit.Set(popup, "playerListEntryPrefab", Prefabs.eorEntry);
        SceneKit.Set(popup, "medalPrefab", Prefabs.medalUI);
        // The popup's bars run from 0.1 to 0.9.
        SceneKit.Set(popup, "barStartValue", 0.1f);
        SceneKit.Set(popup, "barEndValue", 0.9f);
        var medals = SceneKit.List(second, "Medals", true); // the medals stand in a row
        SceneKit.Set(popup, "medalParent", medals.content);
        SceneKit.Set(popup, "medalScroll", medals);
        SceneKit.Set(popup, "medalScrollCenter", medals.gameObject.AddComponent<ScrollRectEnsureVisible>()); // its Awake finds the list
        // Six skill images on the start panel and six on the enemy panel.
        SceneKit.Set(popup, "skillsImages", SceneKit.Many<Image>(start, "Skill", 6));
        SceneKit.Set(popup, "enemySkillsImages", SceneKit.Many<Image>(enemy, "EnemySkill", 6));
        // Exit and Next sit on the second panel, whose objects the popup gets to show or hide.
        var exit = b.exitButton = SceneKit.Button(second, "ExitButton", popup.QuitToMenu);
        var next = SceneKit.Button(second, "NextButton", popup.AdvanceSecondStage);
        SceneKit.Set(popup, "exitButton", exit.gameObject);
        SceneKit.Set(popup, "nextButton", next.gameObject);
        // Continue on the start panel moves to the second panel; the chest panel's Continue leaves
        // the level-up chest.
        b.continueButton = SceneKit.Button(start, "Continue", popup.SwitchToSecondPanel);
        b.levelUpContinueButton = SceneKit.Button(chest, "Continue", popup.ContinueFromLevelUpChestPanel);
        SceneKit.Button(enemy, "Close", popup.CloseSelectedEnemy);
        SceneKit.Button(start, "LeaderboardTab", popup.SwitchToLeaderboardTab);
        SceneKit.Button(start, "StatsTab", popup.SwitchToStatsTab);
        SceneKit.Blank(popup, Prefabs.Elements);
        // Panels are turned off only after all wiring, so their children exist when the popup is
        // built.
        second.SetActive(false);
        chest.SetActive(false);
        enemy.SetActive(false);
    }

    /// <summary>
    /// Spawns the player art under a holder node, one level above the spawner itself.
    /// </summary>
    static SpawnObjectOnCreate ArtSpawner(string a_name, GameObject a_parent)
    {
        var holder = SceneKit.Node(a_name, a_parent);
        var spawner = SceneKit.Node("Spawner", holder).AddComponent<SpawnObjectOnCreate>();
        spawner.prefab = Prefabs.playerArt;
        spawner.parent = holder.transform;
        return spawner;
    }

    // ---- tutorial ----

    static void Tutorial(Built b)
    {
        // Four steps become children of the manager in this order: collect pips, select skill,
        // kill a bot with a charge, then gameplay.
        var go = SceneKit.Node("TutorialManager", b.root);
        b.tutorial = go.AddComponent<TutorialManager>();
        // Needs three pips, the count Level places in the tutorial.
        var pipsHint = Step<TutorialStep>(go, "CollectPips", "tutorialCollectedPips", ("npcsToCollect", 3));
        Step<TutorialStep>(go, "SelectSkill", "tutorialSelectedSkill", ("completeOnSkillSelected", true));
        Step<TutorialStep_KillBotWithCharge>(go, "KillBotWithCharge", "tutorialKilledBot");
        Step<TutorialStep_Gameplay>(go, "Gameplay", "tutorialGameplayFinished");

        // the first step's hint opens with a how-to-play card, shown until the player dismisses it once
        var ftueGo = SceneKit.UINode("HowToPlay", pipsHint);
        var cards = SceneKit.UINode("Cards", ftueGo);
        var card = SceneKit.UINode("MoveAndCollect", cards);
        // One card only; its GotIt button calls FTUEComplete.
        var ftue = ftueGo.AddComponent<SimpleFTUE>();
        SceneKit.Set(ftue, "ftueHierarchy", cards);
        SceneKit.Set(ftue, "ftueSubScreens", new[] { card });
        SceneKit.Button(card, "GotIt", ftue.FTUEComplete);
    }

    /// <summary>
    /// Makes a step node with a Hint UI child, the step's only object to show, sets its analytics
    /// event, then applies each extra field by name, and returns the hint.
    /// </summary>
    static GameObject Step<T>(GameObject a_parent, string a_name, string a_event, params (string field, object value)[] a_settings) where T : TutorialStep
    {
        var go = SceneKit.Node(a_name, a_parent);
        var hint = SceneKit.UINode("Hint", go);
        var step = go.AddComponent<T>();
        step.onCompleteAnalyticsEventName = a_event;
        SceneKit.Set(step, "objectsToShow", new[] { hint });
        foreach (var (field, value) in a_settings) SceneKit.Set(step, field, value);
        return hint;
    }
}
