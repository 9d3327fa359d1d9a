/*
 * Builds the menu scene in code. Creating a MenuScene makes the 3D camera and the blob preview
 * spawners, then a canvas holding PanelManager, Menu, MenuManager and one Panel for each screen,
 * and hooks each button's onClick to a component method. Register builds the shared prefabs
 * through MenuPrefabs.Register first, then registers a factory under "Menu" with EngineHost that
 * stores each new scene in last. The constructor's steps depend on their order. World must run
 * before camera3D and previews are handed out. MainMenu must come before Chest, FreeChest, Invite
 * and NextReward, which reuse mainMenu, freeChestButton and play5v5. Profile and Navigation must
 * come before Achievements, and Currency before Store.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Warrior.Ability;
using static SceneKit;
using static SplashScene;

/// <summary>
/// The menu scene ("Menu"): the 3D camera and the blob previews, then "UIContainer/Canvas_Main"
/// holding PanelManager, Menu, MenuManager and one panel a screen. The scroll screens (Profile,
/// Equipment, MainMenu, Upgrades, Friends) slide under the nav bar; the rest open over them.
/// <see cref="last"/> holds the objects of the latest build, grouped by screen, for a run to press.
/// </summary>
public class MenuScene
{
    /// <summary>
    /// Assigned only by the factory lambda in Register, the one place the private constructor is
    /// called, so it refers to the most recently built scene.
    /// </summary>
    public static MenuScene last;

    // scene
    public Camera camera3D;
    /// <summary>
    /// Two spawners, main menu first and equipment second, both spawning MenuPrefabs.blob;
    /// MenuManager receives this same array as playerPreviews.
    /// </summary>
    public SpawnObjectOnCreate[] previews;
    public GameObject canvas;
    /// <summary>
    /// Holds the Panel array that the constructor fills in list order; the indexer reads it by the
    /// integer value of a PanelID.
    /// </summary>
    public PanelManager panelManager;
    public Menu menu;
    public MenuManager menuManager;
    /// <summary>
    /// Created after every panel exists and given Chest, FreeChestScreen and InviteRoom as its
    /// panelsToClose.
    /// </summary>
    public ChestFadeOut chestFadeOut;
    // navigation
    public ScreenScroller scroller;
    /// <summary>
    /// Added to the ScreenScroller's own object and also set as that scroller's touchGestures.
    /// </summary>
    public TouchGestures touchGestures;
    public UIMainNav mainNav;
    public MainMenuScrollNav scrollNav;
    public NavButtonNotifications navNotifications;
    /// <summary>
    /// One button for each scroll screen, in the order Profile, Equipment, MainMenu, Upgrades,
    /// Friends. Achievements relies on index 0 being Profile, and Navigation places badges on
    /// indexes 1 and 3.
    /// </summary>
    public UIMainNavButton[] navButtons;
    // main menu
    public Button play2v2, play5v5, playFFA, playOffline;
    public Button[] gameModeHelpButtons;
    /// <summary>
    /// Sits on the main menu's free chest button; FreeChest later overwrites that button's
    /// PanelNotifier transitions.
    /// </summary>
    public FreeChestButton freeChestButton;
    public ProfileNameUI profileName;
    // currency bar
    public HUDInvCurrency coins, gems, powerBlobs;
    /// <summary>
    /// Four counters, indexed by ChestTypes values 0 to 3.
    /// </summary>
    public HUDInvChests[] chests;
    public UICurrencyController currencyController;
    // equipment
    public SelectionMenuEquipment equipMenu;
    /// <summary>
    /// Five tabs, indexed by the SelectionMenuEquipment.EquipmentTypes value that each one passes
    /// to SelectEquipmentType.
    /// </summary>
    public Button[] equipmentTabs;
    public Button buyEquipmentButton;
    // upgrades: abilities, skills, runes
    public UIUpgradesScreen upgrades;
    public Button[] upgradeTabs;
    public SelectionMenuAbility abilityMenu;
    /// <summary>
    /// Index 0 calls SelectSlot(1) and index 1 calls SelectSlot(2), so the slot number passed is
    /// one more than the array index.
    /// </summary>
    public Button[] abilitySlotButtons;
    public AbilitySelection abilitySelection;
    public Button equipAbilityButton;
    public SelectionMenuSkills skillsMenu;
    public Button upgradeSkillButton;
    public RuneMenu runeMenu;
    /// <summary>
    /// Four slots, whose array index is passed unchanged to RuneMenu.SetRuneToSelect.
    /// </summary>
    public Button[] runeSlotButtons;
    public RuneSelection runeSelection;
    /// <summary>
    /// equipRuneButton and sellRuneButton are read from RuneSelection as Buttons, while
    /// unequipRuneButton gets a Button added to a GameObject.
    /// </summary>
    public Button equipRuneButton, unequipRuneButton, sellRuneButton, closeRuneSelectButton;
    // profile, friends, invite room, next reward
    public PlayerProfileScreen profile;
    public AchievementsScreen achievements;
    public Button achievementsButton;
    // sound: the music and effects buttons beside the option buttons
    public MuteAudioButton muteMusic, muteSfx;
    public UIFriendsPanel friends;
    /// <summary>
    /// Uses MenuPrefabs.friendRow as its row, the same prefab the request list uses.
    /// </summary>
    public UIFriendInfoList friendList;
    public Button addFriendButton;
    public InviteDisplayUI invite;
    public InviteFriendMenu inviteFriends;
    public Button readyButton, leaveRoomButton;
    public NextRewardScreen nextReward;
    public Button nextRewardButton, closeNextRewardButton;
    // chests
    public ChestRewardScreen chestScreen;
    /// <summary>
    /// openChestButton is read from ChestRewardScreen; buyChestButton is the PurchaseChestButton's
    /// own button.
    /// </summary>
    public Button openChestButton, buyChestButton;
    /// <summary>
    /// chestsButton sits on the main menu panel and opens Chest; the others belong to
    /// ChestRewardScreen.
    /// </summary>
    public Button chestsButton, chestBackButton, nextChestButton, claimChestButton, previousChestTypeButton, nextChestTypeButton;
    public FreeChestReward freeChestReward;
    public Button freeChestOkButton;
    // store: coin packs for gems, gem packs for money
    public RestorePurchases[] coinPacks, gemPacks;
    /// <summary>
    /// goToStoreButtons is the same array the currency controller holds; Store reads it back from
    /// there.
    /// </summary>
    public Button[] coinPackButtons, gemPackButtons, goToStoreButtons;
    // popups and screens over the menu
    public PopupWindowUI popup;
    public DialoguePopup dialogue;
    public Button dismissDialogueButton;
    public SetNickName setNickName;
    /// <summary>
    /// Taken from SetNickName's m_inputField rather than created here.
    /// </summary>
    public Text nickNameInput;
    public Button submitNickNameButton;
    public SearchForGameScreen searchForGame;
    public Button cancelSearchButton;
    public ReleaseNotesHandler releaseNotes;
    public Text releaseNotesText;
    public Button showReleaseNotesButton, closeReleaseNotesButton;
    // settings: log out, reset the saved data
    public AccountLoginPopup account;
    public ResetSaveData resetSaveData;
    /// <summary>
    /// settingsButton sits on the option buttons panel and switches Settings On;
    /// closeSettingsButton switches it Off.
    /// </summary>
    public Button settingsButton, closeSettingsButton, logoutButton, resetButton;

    // the main menu's panel, which Opener puts its buttons on
    GameObject mainMenu;

    /// <summary>
    /// The prefabs are built before the factory is registered because the constructor reads
    /// MenuPrefabs fields such as blob, lootBox, the row prefabs and mixer.
    /// </summary>
    public static void Register()
    {
        MenuPrefabs.Register();
        // The lambda's result is the assignment's value, so the factory returns the same MenuScene
        // it stores in last.
        EngineHost.RegisterScene("Menu", () => last = new MenuScene());
    }

    /// <summary> The panel of a_id once the scene has awoken (null when the scene has none). </summary>
    public Panel this[PanelID a_id] => panelManager.panels[(int)a_id];

    MenuScene()
    {
        // Runs first because camera3D and previews are handed to CanvasAccessor and MenuManager a
        // few lines below.
        World();
        // Canvas_Main is created under a new UIContainer node, and every panel below is parented
        // to it.
        canvas = SceneKit.UINode("Canvas_Main", SceneKit.UINode("UIContainer"));
        panelManager = Add<PanelManager>(canvas);
        Add<CanvasGroup>(canvas);
        menu = Add<Menu>(canvas);
        // Both FTUE objects on Menu start inactive.
        menu.force5v5FTUE.SetActive(false);
        menu.switchToEquipFTUE.SetActive(false);
        // CanvasAccessor receives the 3D camera as its canvasCamera.
        SceneKit.Set(Add<CanvasAccessor>(canvas), "canvasCamera", camera3D);
        menuManager = Make<MenuManager>("MenuManager", canvas);
        SceneKit.Set(menuManager, "camera3D", camera3D);
        menuManager.playerPreviews = previews;
        // The full screen blocker starts inactive.
        menuManager.fullScreenBlocker.SetActive(false);
        ChestTitles();

        // The collection initializer calls these methods left to right, so this order is the build
        // order and the order of panelManager.panels. The first five must stay Profile, Equipment,
        // MainMenu, Upgrades, Friends, and MainMenu must come before Chest, FreeChest, Invite and
        // NextReward.
        var panels = new List<Panel>
        {
            Profile(), Equipment(), MainMenu(), Upgrades(), Friends(), Navigation(), OptionButtons(), Currency(),
            AbilitySelect(), RuneSelect(), Chest(), FreeChest(), Invite(), NextReward(), SetNickNamePanel(), SearchingForGame(),
            ReleaseNotes(), Dialogue(), PopupPanel(), Panel(canvas, PanelID.SpinningAnimator, false), Settings(),
        };
        // Needs profile, navNotifications and navButtons, which Profile and Navigation have
        // already set.
        panels.Add(Achievements());
        // Needs the currencyController built in Currency; Store turns that controller's store
        // buttons into openers for IAP.
        panels.Add(Store());
        // Finds the OptionButtons panel by id, so the mute buttons join the release notes and
        // settings buttons there.
        Sound(panels.Find(p => p.id == PanelID.OptionButtons).gameObject);
        panelManager.panels = panels.ToArray();
        // GetRange(0, 5) takes the five scroll screens in the same order as the nav buttons'
        // targets; the scroller was created in Navigation, which runs earlier in the list.
        scroller.scrollPanelList = panels.GetRange(0, 5);
        chestFadeOut = Make<ChestFadeOut>("ChestFadeOut", canvas);
        // These are the three screens that show a chest or the room's podium blobs over the menu.
        SceneKit.Set(chestFadeOut, "panelsToClose", new[] { PanelID.Chest, PanelID.FreeChestScreen, PanelID.InviteRoom });

        // MenuManager receives components made while the panels were built, so these assignments
        // have to follow the list above.
        menuManager.equipMenu = equipMenu;
        menuManager.abilityMenu = abilityMenu;
        menuManager.abilitySelection = abilitySelection;
        menuManager.runeSelection = runeSelection;
        menuManager.popupController = popup;
        menuManager.scrollNav = scrollNav;
        menuManager.searchForGameScreen = searchForGame;
        menuManager.upgradesScreen = upgrades;
        menuManager.dialoguePopup = dialogue;
    }

    /// <summary> The 3D side: the camera the chest screens zoom and shake, and the blob previews. </summary>
    void World()
    {
        // The MainCamera tag lets Camera.main find it; CameraShake is attached to the same object.
        camera3D = Make<Camera>("Camera3D");
        camera3D.tag = "MainCamera";
        Add<CameraShake>(camera3D.gameObject);
        var world = SceneKit.Node("Previews");
        // Both spawners use MenuPrefabs.blob, which has to exist already, as Register ensures.
        previews = new[] { Spawner("MainMenuPreview", world, MenuPrefabs.blob), Spawner("EquipmentPreview", world, MenuPrefabs.blob) };
    }

    /// <summary> The chest screen's rarity titles: awake from the start so they register. </summary>
    void ChestTitles()
    {
        var titles = SceneKit.UINode("ChestTitles", canvas);
        // Covers every ChestTypes value from Common up to but not including Free; each name is the
        // value plus "Title", so Common gives "CommonTitle".
        for (var type = ChestTypes.Common; type < ChestTypes.Free; type++)
            SceneKit.Set(Make<ChestScreenRarityTitle>(type + "Title", titles), "rarity", type);
    }

    /// <summary>
    /// The badge is named after its icon id, so Upgrades_Skills gives "Upgrades_SkillsBadge". It
    /// returns the NotiIconWithChildren that Set hands back with iconId filled in.
    /// </summary>
    static NotiIconWithChildren Badge(GameObject a_parent, NotiIcon.ParentIcons a_id) =>
        SceneKit.Set(Make<NotiIconWithChildren>(a_id + "Badge", a_parent), "iconId", a_id);

    /// <summary>
    /// For GameObject it takes each component's gameObject. For any other T it casts with as,
    /// giving null for a component that is not a T. For example, Objects&lt;Transform&gt; keeps
    /// every RectTransform, because RectTransform derives from Transform.
    /// </summary>
    static T[] Objects<T>(Component[] a_components) where T : Object
    {
        var all = new T[a_components.Length];
        for (int i = 0; i < all.Length; i++) all[i] = typeof(T) == typeof(GameObject) ? a_components[i].gameObject as T : a_components[i] as T;
        return all;
    }

    // ---- scroll screens ----

    Panel Profile()
    {
        var panel = Panel(canvas, PanelID.Profile, true);
        profile = Add<PlayerProfileScreen>(panel.gameObject);
        // PROFILE marks this level icon apart from the MAIN_MENU icon that MainMenu makes.
        SceneKit.Set(Make<OwnPlayerLevelIcon>("LevelIcon", panel.gameObject), "iconType", LevelIconsStats.LevelIconTypes.PROFILE);
        return panel;
    }

    Panel Equipment()
    {
        var panel = Panel(canvas, PanelID.Equipment, true);
        var go = panel.gameObject;
        equipMenu = Add<SelectionMenuEquipment>(go);
        var list = List(go, "ItemList");
        // Items go under the list's content; ScrollRectEnsureVisible sits on the list object and
        // becomes itemCenter.
        SceneKit.Set(equipMenu, "itemsList", list.content);
        SceneKit.Set(equipMenu, "itemCenter", Add<ScrollRectEnsureVisible>(list.gameObject));
        SceneKit.Set(equipMenu, "equipmentListItemPrefab", MenuPrefabs.equipmentRow);
        equipmentTabs = new Button[5];
        for (int i = 0; i < equipmentTabs.Length; i++)
        {
            // Copies i so that each lambda keeps its own tab; a lambda capturing i itself would
            // see 5 once the loop ends.
            int tab = i;
            equipmentTabs[i] = Button(go, (SelectionMenuEquipment.EquipmentTypes)i + "Tab", () => equipMenu.SelectEquipmentType(tab));
            equipmentTabs[i].gameObject.AddComponent<Animator>();
        }
        // Button.animator returns the Animator on the button's object, which exists only because
        // of the AddComponent in the loop above.
        SceneKit.Set(equipMenu, "tabButtonAnimators", System.Array.ConvertAll(equipmentTabs, b => b.animator));
        string[] badges = { "notiIconColors", "notiIconWeapons", "notiIconHats", "notiIconFaces", "notiIconTails" };
        for (int i = 0; i < badges.Length; i++)
            SceneKit.Set(equipMenu, badges[i], Badge(equipmentTabs[i].gameObject, NotiIcon.ParentIcons.Equipment_Color + i));
        // The buy button belongs to equipMenu; only its listener is added here.
        buyEquipmentButton = (Button)SceneKit.Get(equipMenu, "buyButton");
        buyEquipmentButton.onClick.AddListener(equipMenu.BuySelectedItem);
        SceneKit.Set(equipMenu, "equipFTUEArrowFollow", Make<FollowObjectOnY>("EquipArrow", go));
        SceneKit.Set(equipMenu, "equipDialogueIndex", 1);
        // All six FTUE objects start inactive.
        foreach (var ftue in new[] { equipMenu.equipFTUE, equipMenu.faceFTUE, equipMenu.hatFTUE, equipMenu.tailFTUE, equipMenu.weaponFTUE, equipMenu.selectPlayModeFTUE })
            ftue.SetActive(false);
        return panel;
    }

    Panel MainMenu()
    {
        var panel = Panel(canvas, PanelID.MainMenu, true, PanelID.OptionButtons);
        // Stored in mainMenu for Opener, which Chest and NextReward call later.
        var go = mainMenu = panel.gameObject;
        play2v2 = Button(go, "Play2v2", menu.Play2v2);
        play5v5 = Button(go, "Play5v5"); // opens the ready room: see Invite()
        // Invite later sets this PanelSwitchNotifier's panelsToEnable to InviteRoom.
        play5v5.gameObject.AddComponent<PanelSwitchNotifier>();
        // MenuManager receives the same button as Btn_5v5.
        SceneKit.Set(menuManager, "Btn_5v5", play5v5);
        playFFA = Button(go, "PlayFFA", menu.PlayFreeForAll);
        playOffline = Button(go, "PlayOffline", menu.PlayOffline);
        SceneKit.Set(menu, "force5v5DialogueIndex", 0);
        profileName = Add<ProfileNameUI>(Make<Text>("ProfileName", go).gameObject);
        SceneKit.Set(Make<OwnPlayerLevelIcon>("LevelIcon", go), "iconType", LevelIconsStats.LevelIconTypes.MAIN_MENU);

        var free = Button(go, "FreeChestButton");
        Add<PanelNotifier>(free.gameObject); // its transitions: see FreeChest()
        // This LootBox is a child of the main menu with its own Chest animator, separate from the
        // MenuPrefabs.lootBox prefab that the chest screens use.
        var box = Make<LootBox>("FreeChest", go);
        box.lootBoxAnimator = Make<Animator>("Chest", box.gameObject);
        freeChestButton = Add<FreeChestButton>(free.gameObject);
        freeChestButton.lootBoxObj = box.gameObject;
        free.onClick.AddListener(freeChestButton.FreeChestButtonClick);
        // One help button for each play mode, in the same order as the play buttons above.
        gameModeHelpButtons = new[] { Button(go, "Help2v2", menu.ShowGameModeHelp2v2), Button(go, "Help5v5", menu.ShowGameModeHelp5v5),
                                      Button(go, "HelpFFA", menu.ShowGameModeHelpFFA), Button(go, "HelpOffline", menu.ShowGameModeHelpOffline) };
        return panel;
    }

    Panel Upgrades()
    {
        var panel = Panel(canvas, PanelID.Upgrades, true);
        upgrades = Add<UIUpgradesScreen>(panel.gameObject);
        // Tab order is 0 abilities, 1 skills, 2 runes; the badges, the menus and the SelectTab
        // indexes below all follow it.
        var tabs = new[] { SceneKit.UINode("AbilitiesTab", panel.gameObject), SceneKit.UINode("SkillsTab", panel.gameObject), SceneKit.UINode("RunesTab", panel.gameObject) };
        SceneKit.Set(upgrades, "tabHierarchies", tabs);
        upgradeTabs = new Button[tabs.Length];
        for (int i = 0; i < tabs.Length; i++)
        {
            int tab = i;
            // Each button is named after its tab node, so the first becomes "AbilitiesTabButton".
            upgradeTabs[i] = Button(panel.gameObject, tabs[i].name + "Button", () => upgrades.SelectTab(tab));
        }
        upgrades.abilitiesTabNotiIcon = Badge(upgradeTabs[0].gameObject, NotiIcon.ParentIcons.Upgrades_Abilities);
        upgrades.skillsTabNotiIcon = Badge(upgradeTabs[1].gameObject, NotiIcon.ParentIcons.Upgrades_Skills);
        upgrades.runesTabNotiIcon = Badge(upgradeTabs[2].gameObject, NotiIcon.ParentIcons.Upgrades_Runes);

        abilityMenu = Add<SelectionMenuAbility>(tabs[0]);
        // Two icons and two names, one for each ability slot.
        SceneKit.Set(abilityMenu, "slotIcons", Many<Image>(tabs[0], "SlotIcon", 2));
        SceneKit.Set(abilityMenu, "slotNames", Many<Text>(tabs[0], "SlotName", 2));
        SceneKit.Set(abilityMenu, "starPFX", new[] { SceneKit.UINode("StarPFX", tabs[0]) });
        abilitySlotButtons = new[] { Button(tabs[0], "Slot1", () => abilityMenu.SelectSlot(1)), Button(tabs[0], "Slot2", () => abilityMenu.SelectSlot(2)) };

        skillsMenu = Add<SelectionMenuSkills>(tabs[1]);
        SceneKit.Set(skillsMenu, "listItemPrefab", MenuPrefabs.skillRow);
        // The five star Images are handed over as their GameObjects through Objects.
        SceneKit.Set(skillsMenu, "starIcons", Objects<GameObject>(Many<Image>(tabs[1], "Star", 5)));
        upgradeSkillButton = (Button)SceneKit.Get(skillsMenu, "upgradeButton");
        upgradeSkillButton.onClick.AddListener(skillsMenu.UpgradeSkill);

        runeMenu = Add<RuneMenu>(tabs[2]);
        runeSlotButtons = new Button[4];
        for (int i = 0; i < runeSlotButtons.Length; i++)
        {
            int slot = i;
            runeSlotButtons[i] = Button(tabs[2], "RuneSlot" + i, () => runeMenu.SetRuneToSelect(slot));
        }
        SceneKit.Set(runeMenu, "runeButtons", runeSlotButtons);
        // Like the slot buttons, the locked images, level numbers, parents and animators each come
        // four to a set, so index i describes rune slot i.
        SceneKit.Set(runeMenu, "lockedImages", Objects<GameObject>(Many<Image>(tabs[2], "Locked", 4)));
        SceneKit.Set(runeMenu, "lockedLevelNumbers", Many<Text>(tabs[2], "LockedLevel", 4));
        // Objects<Transform> passes each RectTransform on as a Transform.
        SceneKit.Set(runeMenu, "runeParents", Objects<Transform>(Many<RectTransform>(tabs[2], "Rune", 4)));
        SceneKit.Set(runeMenu, "runeAnimators", Many<Animator>(tabs[2], "RuneAnimator", 4));
        SceneKit.Set(runeMenu, "equipAnimName", "Equip");
        return panel;
    }

    Panel Friends()
    {
        var panel = Panel(canvas, PanelID.Friends, true);
        var go = panel.gameObject;
        friends = Add<UIFriendsPanel>(go);
        // The friend list is a child object made here, not a component on the panel.
        friendList = Make<UIFriendInfoList>("FriendList", go);
        friendList.FriendInfoObj = MenuPrefabs.friendRow;
        friends.FriendList = friendList;
        // Fill receives the request list with rowPrefab already set; the friend list uses the same
        // row, whose remove, accept and reject buttons MenuPrefabs wires.
        friends.FriendRequestList = Fill(new UIFriendsPanel.RequestList { rowPrefab = MenuPrefabs.friendRow }, go);
        addFriendButton = Button(go, "AddFriend", friends.AddFriend);
        return panel;
    }

    // ---- bars over the scroll screens ----

    Panel Navigation()
    {
        var panel = Panel(canvas, PanelID.ScrollNav, true);
        var go = panel.gameObject;
        // The scroller is parented to the canvas, not to the nav panel, and touchGestures lives on
        // the scroller's object.
        scroller = Make<ScreenScroller>("ScreenScroller", canvas);
        touchGestures = Add<TouchGestures>(scroller.gameObject);
        SceneKit.Set(scroller, "touchGestures", touchGestures);
        // The scroller starts on MainMenu, the third of the five pages.
        SceneKit.Set(scroller, "startPanel", PanelID.MainMenu);

        mainNav = Add<UIMainNav>(go);
        scrollNav = Add<MainMenuScrollNav>(go);
        navNotifications = Add<NavButtonNotifications>(go);
        // Same order as scrollPanelList, so navButtons[i] points at page i.
        PanelID[] targets = { PanelID.Profile, PanelID.Equipment, PanelID.MainMenu, PanelID.Upgrades, PanelID.Friends };
        navButtons = new UIMainNavButton[targets.Length];
        for (int i = 0; i < targets.Length; i++)
        {
            var nav = Make<UIMainNavButton>(targets[i] + "NavButton", go);
            nav.targetPanelID = targets[i];
            nav.button.gameObject.AddComponent<Animator>();
            nav.button.onClick.AddListener(nav.SetCurrentPanel);
            navButtons[i] = nav;
        }
        mainNav.mainNavButtons = navButtons;
        // Index 1 is the Equipment button and index 3 the Upgrades button.
        scrollNav.notiIconLoadout = Badge(navButtons[1].gameObject, NotiIcon.ParentIcons.MainMenu_Loadout);
        scrollNav.notiIconUpgrades = Badge(navButtons[3].gameObject, NotiIcon.ParentIcons.MainMenu_Upgrades);
        return panel;
    }

    Panel OptionButtons()
    {
        var panel = Panel(canvas, PanelID.OptionButtons, false);
        // ReleaseNotesButton is added to the panel itself, and its ShowReleaseNotes handles the
        // click.
        showReleaseNotesButton = Button(panel.gameObject, "ReleaseNotesButton", Add<ReleaseNotesButton>(panel.gameObject).ShowReleaseNotes);
        settingsButton = Switcher(panel.gameObject, "SettingsButton", PanelID.Settings, "On");
        return panel;
    }

    /// <summary> A button firing one PanelNotifier transition of a_panel. </summary>
    static Button Switcher(GameObject a_parent, string a_name, PanelID a_panel, string a_transition) => Notify(Button(a_parent, a_name), a_panel, a_transition);

    /// <summary> Gives a_button a PanelNotifier that fires one transition of a_panel when it is pressed. </summary>
    static Button Notify(Button a_button, PanelID a_panel, string a_transition = "On")
    {
        // Set returns the PanelNotifier, so one expression both fills in its single transition,
        // panel a_panel with a_transition, and keeps the notifier.
        var notifier = SceneKit.Set(Add<PanelNotifier>(a_button.gameObject), "transitions",
                                    new[] { new PanelNotifier.PanelTransition { panel = a_panel, transition = a_transition } });
        // The listener is added only after transitions is set; when no transition is given it is
        // "On", which is what Store relies on.
        a_button.onClick.AddListener(notifier.TransitionAll);
        return a_button;
    }

    /// <summary> A PanelSwitchNotifier on a_go whose switch disables a_panel, then enables a_enable. </summary>
    static PanelSwitchNotifier Disabler(GameObject a_go, PanelID a_panel, params PanelID[] a_enable) =>
        SceneKit.Set(SceneKit.Set(Add<PanelSwitchNotifier>(a_go), "panelsToDisable", new[] { a_panel }), "panelsToEnable", a_enable);

    Panel Currency()
    {
        var panel = Panel(canvas, PanelID.Currency, false);
        var go = panel.gameObject;
        // Each counter is a Text with its HUD component on the same object.
        coins = Add<HUDInvCoins>(Make<Text>("Coins", go).gameObject);
        gems = Add<HUDInvGems>(Make<Text>("Gems", go).gameObject);
        powerBlobs = Add<HUDInvPowerBlobs>(Make<Text>("PowerBlobs", go).gameObject);
        chests = new HUDInvChests[4];
        for (int i = 0; i < chests.Length; i++)
        {
            chests[i] = Add<HUDInvChests>(Make<Text>((ChestTypes)i + "Chests", go).gameObject);
            chests[i].chestType = (ChestTypes)i;
        }
        // ChestCount watches the four chest currency types together.
        var show = Add<HUDInvShowIfNonZero>(SceneKit.UINode("ChestCount", go));
        SceneKit.Set(show, "currencyType", new[] { Inventory.CurrencyTypes.CommonChests, Inventory.CurrencyTypes.RareChests,
                                                   Inventory.CurrencyTypes.EpicChests, Inventory.CurrencyTypes.LegendaryChests });
        currencyController = Add<UICurrencyController>(go);
        // The two store buttons get no handler here; Store reads them back and gives each one a
        // PanelNotifier that opens IAP.
        SceneKit.Set(currencyController, "goToStoreButtons", new[] { Button(go, "GemsStoreButton"), Button(go, "CoinsStoreButton") });
        return panel;
    }

    // ---- screens opened over the menu ----

    Panel AbilitySelect()
    {
        var panel = Panel(canvas, PanelID.AbilitySelect, false);
        abilitySelection = Add<AbilitySelection>(panel.gameObject);
        SceneKit.Set(abilitySelection, "listItemPrefab", MenuPrefabs.abilityRow);
        // equipButton and unlockButton are read as GameObjects, so a Button is added to each one
        // before it is wired.
        equipAbilityButton = Add<Button>((GameObject)SceneKit.Get(abilitySelection, "equipButton"));
        equipAbilityButton.onClick.AddListener(abilitySelection.EquipAbility);
        Add<Button>((GameObject)SceneKit.Get(abilitySelection, "unlockButton")).onClick.AddListener(abilitySelection.UnlockAbility);
        return panel;
    }

    Panel RuneSelect()
    {
        var panel = Panel(canvas, PanelID.RuneSelect, false);
        var list = List(panel.gameObject, "RuneList");
        // ShrinkScrollEdgeItems is given the same list that RuneSelection fills.
        SceneKit.Set(Add<ShrinkScrollEdgeItems>(panel.gameObject), "scrollRect", list);
        runeSelection = Add<RuneSelection>(panel.gameObject);
        SceneKit.Set(runeSelection, "listHierarchy", list.content);
        SceneKit.Set(runeSelection, "listItemPrefab", MenuPrefabs.runeRow);
        SceneKit.Set(runeSelection, "runeChangeAmountPrefab", MenuPrefabs.runeStatRow);
        equipRuneButton = (Button)SceneKit.Get(runeSelection, "equipRuneButton");
        equipRuneButton.onClick.AddListener(runeSelection.EquipRune);
        // Unlike the equip and sell buttons, this one is read as a GameObject, so a Button is
        // added to it.
        unequipRuneButton = Add<Button>((GameObject)SceneKit.Get(runeSelection, "unequipRuneButton"));
        unequipRuneButton.onClick.AddListener(runeSelection.UnequipRune);
        sellRuneButton = (Button)SceneKit.Get(runeSelection, "sellRuneButton");
        sellRuneButton.onClick.AddListener(runeSelection.SellSelectedRune);
        closeRuneSelectButton = Switcher(panel.gameObject, "Close", PanelID.RuneSelect, "Off");
        // Added after the Switcher's listener, so one press switches RuneSelect Off and also calls
        // OnStartDisable.
        closeRuneSelectButton.onClick.AddListener(runeSelection.OnStartDisable);
        return panel;
    }

    Panel Chest()
    {
        var panel = Panel(canvas, PanelID.Chest, false);
        var go = panel.gameObject;
        var buy = Make<PurchaseChestButton>("BuyChest", go);
        // This buy button always purchases the item "CHEST_Common".
        buy.itemId = "CHEST_Common";
        buy.button.onClick.AddListener(buy.Purchase);
        buyChestButton = buy.button;
        buy.gameObject.AddComponent<Animator>();
        chestScreen = Add<ChestRewardScreen>(go);
        SceneKit.Set(chestScreen, "chestPrefab", MenuPrefabs.lootBox);
        SceneKit.Set(chestScreen, "rewardCardPrefab", MenuPrefabs.rewardCard);
        SceneKit.Set(chestScreen, "buyChestButton", buy);
        chestScreen.camera3D = camera3D;
        // Both keys have tangents of 1, so the curve is a straight line from (0,0) to (1,1): at
        // time 0.5 it gives 0.5.
        var linear = new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f));
        foreach (var curve in new[] { "disappearChestCurve", "appearChestCurve", "moveAnimationCurve" }) SceneKit.Set(chestScreen, curve, linear);
        foreach (var duration in new[] { "transitionDuration", "removeCarouselChestsOnOpeningChestDuration", "reAddCarouselChestsAfterChestOpenDuration", "backgroundLinesFadeTime" })
            SceneKit.Set(chestScreen, duration, 0.3f);
        openChestButton = (Button)SceneKit.Get(chestScreen, "openChestButton");
        SceneKit.UINode("Icon", openChestButton.gameObject);
        foreach (var button in new[] { openChestButton, (Button)SceneKit.Get(chestScreen, "backButton") }) button.gameObject.AddComponent<Animator>();
        // The open button and the next button both call AdvanceState.
        openChestButton.onClick.AddListener(chestScreen.AdvanceState);
        chestBackButton = (Button)SceneKit.Get(chestScreen, "backButton");
        chestBackButton.onClick.AddListener(chestScreen.OnAndroidBackButtonPushed);
        nextChestButton = Add<Button>((GameObject)SceneKit.Get(chestScreen, "nextChestButton"));
        nextChestButton.onClick.AddListener(chestScreen.AdvanceState);
        claimChestButton = Add<Button>((GameObject)SceneKit.Get(chestScreen, "okayButton"));
        claimChestButton.onClick.AddListener(chestScreen.SetFinishState);
        // The left and right chest images become buttons that step to the previous or next chest
        // type.
        previousChestTypeButton = Add<Button>(((Image)SceneKit.Get(chestScreen, "leftChestImage")).gameObject);
        previousChestTypeButton.onClick.AddListener(chestScreen.PreviousChestType);
        nextChestTypeButton = Add<Button>(((Image)SceneKit.Get(chestScreen, "rightChestImage")).gameObject);
        nextChestTypeButton.onClick.AddListener(chestScreen.NextChestType);
        // Opener puts this button on mainMenu, which MainMenu set earlier.
        chestsButton = Opener(PanelID.Chest, "ChestsButton");
        return panel;
    }

    /// <summary> A main-menu button whose PanelNotifier opens a_panel over the menu. </summary>
    Button Opener(PanelID a_panel, string a_name) => Switcher(mainMenu, a_name, a_panel, "On");

    Panel FreeChest()
    {
        var panel = Panel(canvas, PanelID.FreeChestScreen, false);
        // A failed open goes back to the main menu through it.
        Disabler(panel.gameObject, PanelID.FreeChestScreen, PanelID.MainMenu);
        // FreeChestReward gets the same chest and reward card prefabs as the chest screen.
        freeChestReward = Add<FreeChestReward>(panel.gameObject);
        SceneKit.Set(freeChestReward, "chestPrefab", MenuPrefabs.lootBox);
        SceneKit.Set(freeChestReward, "rewardCardPrefab", MenuPrefabs.rewardCard);
        freeChestReward.camera3D = camera3D;
        // The main menu's free chest button opens this screen and hides the menu, so the button
        // takes its locked state again when ChestFadeOut brings the menu back.
        SceneKit.Set(freeChestButton.GetComponent<PanelNotifier>(), "transitions", new[]
            { new PanelNotifier.PanelTransition { panel = PanelID.FreeChestScreen }, new PanelNotifier.PanelTransition { panel = PanelID.MainMenu, transition = "Off" } });
        // OKButton is a GameObject, so a Button is added to it before it is wired.
        freeChestOkButton = Add<Button>(freeChestReward.OKButton);
        freeChestOkButton.onClick.AddListener(freeChestReward.OnAndroidBackButtonPushed);
        return panel;
    }

    Panel Invite()
    {
        var panel = Panel(canvas, PanelID.InviteRoom, false);
        var go = panel.gameObject;
        // Five podiums, each with a Podium node holding a blob spawner and its extra data.
        var podiums = new PregameDisplayUI.PodiumData[5];
        var extras = new InviteDisplayUI.PodiumExtraData[5];
        for (int i = 0; i < podiums.Length; i++)
        {
            var podium = SceneKit.Node("Podium" + i, go);
            // Every podium spawns MenuPrefabs.blob, the same prefab as the menu previews.
            podiums[i] = Fill(new PregameDisplayUI.PodiumData { playerBlobSpawner = Spawner("Blob", podium, MenuPrefabs.blob) }, podium);
            extras[i] = Fill(new InviteDisplayUI.PodiumExtraData(), podium);
        }
        invite = Add<InviteDisplayUI>(go);
        SceneKit.Set(invite, "podiumData", podiums);
        SceneKit.Set(invite, "podiumExtraData", extras);
        // The status button, wired to ClickState, serves as the ready button.
        readyButton = (Button)SceneKit.Get(invite, "statusButton");
        readyButton.onClick.AddListener(invite.ClickState);
        leaveRoomButton = (Button)SceneKit.Get(invite, "backButton");
        leaveRoomButton.onClick.AddListener(invite.LeaveRoom);

        inviteFriends = Make<InviteFriendMenu>("InviteFriends", go);
        SceneKit.Set(inviteFriends, "friendListItem", MenuPrefabs.inviteRow);
        // refreshButton belongs to InviteFriendMenu; only its listener is added here.
        var refresh = (Button)SceneKit.Get(inviteFriends, "refreshButton");
        refresh.onClick.AddListener(inviteFriends.OnRefresh);

        // The main menu's 5v5 button marks the player as the room's host (the room's OnEnable shows a
        // host's buttons), opens the room through MenuManager.Click_5v5 (its switch also brings an
        // invited player here), then seats the player, so the chat publishes READY_GAME with the room
        // showing; START plays the 5v5 game.
        SceneKit.Set(play5v5.GetComponent<PanelSwitchNotifier>(), "panelsToEnable", new[] { PanelID.InviteRoom });
        play5v5.onClick.AddListener(() => FriendsManager.Instance.MarkRoomHost(true));
        play5v5.onClick.AddListener(menuManager.Click_5v5);
        play5v5.onClick.AddListener(invite.AddSelfToReadyRoom);
        return panel;
    }

    Panel NextReward()
    {
        var panel = Panel(canvas, PanelID.NextReward, false);
        var go = panel.gameObject;
        nextReward = Add<NextRewardScreen>(go);
        var chestGroups = new List<NextRewardScreen.NextRewardChest>();
        // Same ChestTypes range as ChestTitles; each group's node is the type plus "Chest", for
        // example "CommonChest".
        for (var type = ChestTypes.Common; type < ChestTypes.Free; type++)
            chestGroups.Add(new NextRewardScreen.NextRewardChest { type = type, uiGroup = SceneKit.UINode(type + "Chest", go) });
        var abilityGroups = new List<NextRewardScreen.NextRewardAbility>();
        // Counter through Slam inclusive, one group for each ability type in that range.
        for (var type = EAbilityType.Counter; type <= EAbilityType.Slam; type++)
            abilityGroups.Add(new NextRewardScreen.NextRewardAbility { type = type, uiGroup = SceneKit.UINode(type + "Ability", go) });
        SceneKit.Set(nextReward, "chestGroups", chestGroups);
        SceneKit.Set(nextReward, "abilityGroups", abilityGroups);
        // Each group's row names its reward, as the inspector set it.
        foreach (var group in chestGroups)
            Make<NextRewardScreenEntry>("Entry", group.uiGroup).Populate(Global.GetChestName(group.type), Resources.Load<Sprite>(group.type + "Chest"));
        // The entry's name and icon both come from MetaAbilitiesStats.sortedStats, looked up by
        // the group's type.
        foreach (var group in abilityGroups)
            Make<NextRewardScreenEntry>("Entry", group.uiGroup).Populate(MetaAbilitiesStats.sortedStats[group.type].playFabItem.DisplayName, MetaAbilitiesStats.sortedStats[group.type].iconSprite);
        nextRewardButton = Opener(PanelID.NextReward, "NextRewardButton");
        // A Disabler with no panels to enable only switches NextReward off; the Close button calls
        // its Switch.
        closeNextRewardButton = Button(go, "Close", Disabler(go, PanelID.NextReward).Switch);
        return panel;
    }

    /// <summary>
    /// The store over the menu (the currency bar's store buttons open it): coin packs bought with
    /// gems, and gem packs bought with money through the billing SDK.
    /// </summary>
    Panel Store()
    {
        var panel = Panel(canvas, PanelID.IAP, false);
        var go = panel.gameObject;
        Add<StoreUI>(go);
        // The sizes become the item ids, for example "CoinPack_Small" and "GemPack_Large".
        string[] sizes = { "Small", "Medium", "Large" };
        coinPacks = new RestorePurchases[3];
        gemPacks = new RestorePurchases[3];
        coinPackButtons = new Button[3];
        gemPackButtons = new Button[3];
        for (int i = 0; i < sizes.Length; i++)
        {
            coinPacks[i] = Pack(go, "CoinPack_" + sizes[i], true);
            coinPackButtons[i] = Button(coinPacks[i].gameObject, "Buy", coinPacks[i].PurchaseByGem);
            gemPacks[i] = Pack(go, "GemPack_" + sizes[i], false);
            gemPackButtons[i] = Button(gemPacks[i].gameObject, "Buy", gemPacks[i].PurchaseByRM);
        }
        // Close only switches IAP off, since its Disabler enables nothing.
        Button(go, "Close", Disabler(go, PanelID.IAP).Switch);
        goToStoreButtons = (Button[])SceneKit.Get(currencyController, "goToStoreButtons");
        // Notify's default transition "On" opens IAP from either currency bar button.
        foreach (var button in goToStoreButtons) Notify(button, PanelID.IAP);
        return panel;
    }

    static RestorePurchases Pack(GameObject a_parent, string a_itemId, bool a_byGems)
    {
        var pack = Make<RestorePurchases>(a_itemId, a_parent);
        // The item id matches the object's name; isByGems is true for coin packs and false for gem
        // packs, while currency is Gems for both kinds.
        SceneKit.Set(pack, "m_itemId", a_itemId);
        SceneKit.Set(pack, "isByGems", a_byGems);
        SceneKit.Set(pack, "currency", Inventory.CurrencyTypes.Gems);
        return pack;
    }

    Panel SetNickNamePanel()
    {
        var panel = Panel(canvas, PanelID.SetNickName, false);
        // A PanelSwitchNotifier is added to this panel with no panels set.
        Add<PanelSwitchNotifier>(panel.gameObject);
        setNickName = Add<SetNickName>(panel.gameObject);
        // The input field is read from SetNickName, and Submit passes the click to NameSubmitted.
        nickNameInput = (Text)SceneKit.Get(setNickName, "m_inputField");
        submitNickNameButton = Button(panel.gameObject, "Submit", setNickName.NameSubmitted);
        return panel;
    }

    Panel SearchingForGame()
    {
        var panel = Panel(canvas, PanelID.SearchingForGame, false);
        searchForGame = Add<SearchForGameScreen>(panel.gameObject);
        cancelSearchButton = Add<Button>((GameObject)SceneKit.Get(searchForGame, "hierarchyCancelButton"));
        // StopNetworkDiscovery is added first, so it runs before the panel switch below.
        cancelSearchButton.onClick.AddListener(menu.StopNetworkDiscovery);
        // then back to the main menu, as the game's own cancel does (PhotonNetworkManager)
        cancelSearchButton.onClick.AddListener(Disabler(panel.gameObject, PanelID.SearchingForGame, PanelID.MainMenu).Switch);
        return panel;
    }

    Panel ReleaseNotes()
    {
        var panel = Panel(canvas, PanelID.ReleaseNotes, false);
        releaseNotes = Add<ReleaseNotesHandler>(panel.gameObject);
        // MenuManager receives the same handler.
        menuManager.releaseNotesHandler = releaseNotes;
        // the notes shipped with this build fill the panel's text
        releaseNotesText = Make<Text>("Notes", panel.gameObject);
        // The text comes from the TextAsset "ReleaseNotes" in Resources.
        SceneKit.Set(Add<PopulateTextFromFile>(releaseNotesText.gameObject), "textFile", Resources.Load<TextAsset>("ReleaseNotes"));
        // The Disabler is not kept here; the Close button below finds it again through
        // GetComponent, which works because the panel carries one PanelSwitchNotifier.
        Disabler(panel.gameObject, PanelID.ReleaseNotes);
        closeReleaseNotesButton = Button(panel.gameObject, "Close", releaseNotes.SetReleaseNotesShown);
        // Added after SetReleaseNotesShown, so the notes are marked as shown before the panel
        // switches off.
        closeReleaseNotesButton.onClick.AddListener(panel.GetComponent<PanelSwitchNotifier>().Switch);
        return panel;
    }

    Panel Dialogue()
    {
        var panel = Panel(canvas, PanelID.DialoguePopup, false);
        dialogue = Add<DialoguePopup>(panel.gameObject);
        // Two strings at indexes 0 and 1.
        SceneKit.Set(dialogue, "dialogues", new[] { "TIME FOR A REAL BATTLE! PLAY A 5V5 GAME WITH YOUR TEAM.", "YOU GOT A NEW ITEM! EQUIP IT ON YOUR BLOB." });
        // tapAnywhereToDismiss is a GameObject, so a Button is added before Dismiss is wired.
        dismissDialogueButton = Add<Button>((GameObject)SceneKit.Get(dialogue, "tapAnywhereToDismiss"));
        dismissDialogueButton.onClick.AddListener(dialogue.Dismiss);
        return panel;
    }

    /// <summary>
    /// Settings, opened from the option buttons: log out through the account panel's logout, and
    /// reset the saved data.
    /// </summary>
    Panel Settings()
    {
        var panel = Panel(canvas, PanelID.Settings, false);
        var go = panel.gameObject;
        // The account popup is a child object made here, and only its logout handler is used.
        account = Make<AccountLoginPopup>("Account", go);
        logoutButton = Button(go, "LogoutButton", account.OnLogoutButton);
        resetSaveData = Add<ResetSaveData>(go);
        resetButton = Button(go, "ResetButton", resetSaveData.ResetData);
        closeSettingsButton = Switcher(go, "Close", PanelID.Settings, "Off");
        return panel;
    }

    /// <summary>
    /// The achievements, opened from the profile over the menu; the nav bar's profile button
    /// carries the mark of achievements done but not claimed.
    /// </summary>
    Panel Achievements()
    {
        var panel = Panel(canvas, PanelID.Achievements, false);
        var go = panel.gameObject;
        achievements = Add<AchievementsScreen>(go);
        SceneKit.Set(achievements, "listHierarchy", List(go, "AchievementList").content);
        SceneKit.Set(achievements, "listItemPrefab", MenuPrefabs.achievementRow);
        // The button sits on the profile screen's object, so profile must already be set by
        // Profile.
        achievementsButton = Switcher(profile.gameObject, "AchievementsButton", PanelID.Achievements, "On");
        Switcher(go, "Close", PanelID.Achievements, "Off");
        ((GameObject)SceneKit.Get(navNotifications, "achievementNotification")).transform.SetParent(navButtons[0].transform, false);
        return panel;
    }

    /// <summary> The mute buttons and the saved volume, both on the shared mixer. </summary>
    void Sound(GameObject a_parent)
    {
        // false builds the music button and true builds the effects button.
        muteMusic = Mute(a_parent, "MuteMusic", false);
        muteSfx = Mute(a_parent, "MuteSfx", true);
        // UseSavedVolume on the canvas and both mute buttons refer to the same MenuPrefabs.mixer.
        SceneKit.Set(Add<UseSavedVolume>(canvas), "audioMixer", MenuPrefabs.mixer);
    }

    static MuteAudioButton Mute(GameObject a_parent, string a_name, bool a_sfx)
    {
        var button = Button(a_parent, a_name);
        var mute = Add<MuteAudioButton>(button.gameObject);
        mute.audioMixer = MenuPrefabs.mixer;
        SceneKit.Set(mute, "isSFX", a_sfx);
        // a_sfx chooses both the isSFX flag above and which mute method the click calls.
        button.onClick.AddListener(a_sfx ? mute.MuteSFX : mute.MuteMusic);
        return mute;
    }

    Panel PopupPanel()
    {
        // PopupWindow returns the PopupWindowUI and hands back its Panel through the out
        // parameter, which joins the panel list.
        popup = PopupWindow(canvas, out var panel);
        return panel;
    }
}
