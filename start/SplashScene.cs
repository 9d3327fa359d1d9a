using UnityEngine;
using UnityEngine.UI;
using static SceneKit;

/// <summary>
/// The splash scene ("Splash", build index 0): the managers kept for the whole run (Global with the
/// music and audio-snapshot managers, PlayfabManager, PhotonNetworkManager, Yodo1, chat, friends,
/// KTPlay), the splash screen with its loading bar, and the panels it shows: the account login and
/// the popup window. <see cref="last"/> holds the objects of the latest build.
/// </summary>
public class SplashScene
{
    public static SplashScene last;

    public SplashScreen splash;
    public Slider loadingBar;
    public PanelManager panelManager;
    public AccountLoginPopup login;
    public Button guestButton, loginButton, createAccountButton;
    public Text username, password, error;
    public PopupWindowUI popup;

    public static void Register() => EngineHost.RegisterScene(SceneID.S_0_SPLASH_SCREEN, () => last = new SplashScene());

    SplashScene()
    {
        Managers();
        var canvas = SceneKit.UINode("Canvas");
        panelManager = Add<PanelManager>(canvas);

        var splashPanel = Panel(canvas, PanelID.Splash, true);
        splash = Add<SplashScreen>(splashPanel.gameObject);
        loadingBar = Make<Slider>("LoadingBar", splashPanel.gameObject);
        SceneKit.Set(splash, "loadingBar", loadingBar);
        SceneKit.Set(splash, "inverseLerpSpeed", 0.1f);

        var loginPanel = Panel(canvas, PanelID.AccountLogin, false);
        login = Add<AccountLoginPopup>(loginPanel.gameObject);
        username = Field(login, "m_usernameInput", "Username");
        password = Field(login, "m_passwordInput", "Password");
        error = Field(login, "m_errorText", "Error");
        guestButton = Button(loginPanel.gameObject, "GuestButton", login.OnGuestButton);
        loginButton = Button(loginPanel.gameObject, "LoginButton", login.OnLoginButton);
        createAccountButton = Button(loginPanel.gameObject, "CreateAccountButton", login.OnCreateAccountButton);
        SceneKit.Set(login, "m_guestButton", guestButton);
        SceneKit.Set(login, "m_loginButton", loginButton);
        SceneKit.Set(login, "m_createAccountButton", createAccountButton);

        popup = PopupWindow(canvas, out var popupPanel);
        splash.popupUI = popup;
        panelManager.panels = new[] { splashPanel, loginPanel, popupPanel };
    }

    /// <summary> The managers that keep themselves across scenes. </summary>
    static void Managers()
    {
        var global = SceneKit.Node("Global");
        Add<Global>(global);
        // Kept with Global: SplashScreen.ReturnToSplashScreen destroys them apart when it logs out.
        Make<MusicManager>("MusicManager", global);
        Make<AudioSnapshotManager>("AudioSnapshotManager", global);
        Make<PlayfabManager>("PlayfabManager");

        var photon = Make<PhotonNetworkManager>("PhotonNetworkManager");
        SceneKit.Set(photon, "room2v2", "Match2v2");
        SceneKit.Set(photon, "room5v5", "Match5v5");
        SceneKit.Set(photon, "roomFFA", "MatchFFA");
        SceneKit.Set(photon, "roomTutorial", "MatchTutorial");
        SceneKit.Set(photon, "room5v5Tutorial", "Match5v5Tutorial");
        // Rooms are filled with bots up to the minimum (BotManager); the tutorial's bots are counted
        // apart (BotsInTutorialGame), FFA places run to 10 (GameEndedPopup's rankings).
        SceneKit.Set(photon, "playersPerMode", new[]
        {
            Mode(GameModeManager.GameMode.TEAM_2V2, 4, 4),
            Mode(GameModeManager.GameMode.TEAM_5V5, 10, 10),
            Mode(GameModeManager.GameMode.FREE_FOR_ALL, 8, 10),
            Mode(GameModeManager.GameMode.OFFLINE_BOTS, 8, 10),
            Mode(GameModeManager.GameMode.TUTORIAL, 1, 4),
            Mode(GameModeManager.GameMode.TEAM_5V5_TUTORIAL, 10, 10),
        });

        Make<Yodo1SdkManager>("Yodo1SdkManager");
        Make<ChatManager>("ChatManager");
        Make<FriendsManager>("FriendsManager");
        Make<KTPlayManager>("KTPlayManager");
    }

    static PlayersPerMode Mode(GameModeManager.GameMode a_mode, byte a_min, byte a_max) =>
        new PlayersPerMode { mode = a_mode, minPlayersPerRoom = a_min, maxPlayersPerRoom = a_max };

    static Text Field(Component a_owner, string a_field, string a_name)
    {
        var text = Make<Text>(a_name, a_owner.gameObject);
        SceneKit.Set(a_owner, a_field, text);
        return text;
    }

    // ---- pieces the menu scene builds the same way ----

    /// <summary> A spawner of a_prefab that puts the copy under itself. </summary>
    public static SpawnObjectOnCreate Spawner(string a_name, GameObject a_parent, GameObject a_prefab)
    {
        var spawner = Make<SpawnObjectOnCreate>(a_name, a_parent);
        spawner.prefab = a_prefab;
        spawner.parent = spawner.transform;
        return spawner;
    }

    /// <summary> A panel (an inactive one starts hidden) showing a_others with it. </summary>
    public static Panel Panel(GameObject a_parent, PanelID a_id, bool a_active, params PanelID[] a_others)
    {
        var panel = Make<Panel>(a_id.ToString(), a_parent);
        panel.id = a_id;
        panel.otherPanelsToShow = a_others;
        panel.gameObject.SetActive(a_active);
        return panel;
    }

    /// <summary> The Popups panel holding the popup window and one container a layout. </summary>
    public static PopupWindowUI PopupWindow(GameObject a_parent, out Panel a_panel)
    {
        a_panel = Panel(a_parent, PanelID.Popups, false);
        var window = Add<PopupWindowUI>(a_panel.gameObject);
        foreach (PopupWindowContainer.PopupIDs id in System.Enum.GetValues(typeof(PopupWindowContainer.PopupIDs)))
        {
            var container = Make<PopupWindowContainer>(id.ToString(), a_panel.gameObject);
            container.popupId = id;
            container.gameObject.SetActive(false);
        }
        return window;
    }
}
