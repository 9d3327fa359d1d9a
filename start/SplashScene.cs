using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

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

    /// <summary>
    /// SceneKit.Add, then what Unity's serializer gives every serialized field the inspector left
    /// empty: an empty array or list, an empty string, a new instance of a serializable class.
    /// </summary>
    public static T Add<T>(GameObject a_go) where T : Component
    {
        var component = SceneKit.Add<T>(a_go);
        for (var t = component.GetType(); t != null && t.Assembly != typeof(GameObject).Assembly; t = t.BaseType)
        {
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                var type = f.FieldType;
                if (f.IsInitOnly || (f.Attributes & FieldAttributes.NotSerialized) != 0 || !(f.IsPublic || f.IsDefined(typeof(SerializeField)))
                    || f.GetValue(component) != null) continue;
                object value = type == typeof(string) ? "" : type.IsArray ? Array.CreateInstance(type.GetElementType(), 0)
                    : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? Activator.CreateInstance(type)
                    : type.IsClass && type.IsSerializable && !typeof(Delegate).IsAssignableFrom(type) && type.Namespace?.StartsWith("System") != true
                      && !typeof(UnityEngine.Object).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(type) : null;
                if (value != null) f.SetValue(component, value);
            }
        }
        return component;
    }

    /// <summary> A new object (a UI one under a UI parent) holding T, filled as by Add. </summary>
    public static T Make<T>(string a_name, GameObject a_parent = null) where T : Component
    {
        bool ui = typeof(T).Namespace == "UnityEngine.UI" || (a_parent != null && a_parent.transform is RectTransform);
        return Add<T>(ui ? SceneKit.UINode(a_name, a_parent) : SceneKit.Node(a_name, a_parent));
    }

    /// <summary>
    /// Gives each empty public engine-type field of a plain serialized object (a row of an
    /// inspector list) a placeholder under a_owner: a child with that component, or the child itself.
    /// </summary>
    public static T Fill<T>(T a_data, GameObject a_owner)
    {
        foreach (var f in a_data.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            var type = f.FieldType;
            if (f.GetValue(a_data) != null || !(type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)) || type.IsAbstract) continue;
            var child = a_owner.transform is RectTransform ? SceneKit.UINode(f.Name, a_owner) : SceneKit.Node(f.Name, a_owner);
            f.SetValue(a_data, type == typeof(GameObject) ? child : type == typeof(Transform) || type == typeof(RectTransform) ? child.transform : child.AddComponent(type));
        }
        return a_data;
    }

    /// <summary> A spawner of a_prefab that puts the copy under itself. </summary>
    public static SpawnObjectOnCreate Spawner(string a_name, GameObject a_parent, GameObject a_prefab)
    {
        var spawner = Make<SpawnObjectOnCreate>(a_name, a_parent);
        spawner.prefab = a_prefab;
        spawner.parent = spawner.transform;
        return spawner;
    }

    /// <summary> A UI prefab (an asset root with a RectTransform) registered under a_name. </summary>
    public static GameObject UIPrefab(string a_name)
    {
        var prefab = new GameObject(a_name, typeof(RectTransform));
        EngineHost.RegisterPrefab(a_name, prefab);
        return prefab;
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

    /// <summary> A button wired as the inspector would. </summary>
    public static Button Button(GameObject a_parent, string a_name, UnityEngine.Events.UnityAction a_onClick = null)
    {
        var button = Make<Button>(a_name, a_parent);
        if (a_onClick != null) button.onClick.AddListener(a_onClick);
        return button;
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
