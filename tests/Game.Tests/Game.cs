using System;
using System.Collections.Generic;
using System.Linq;
using PlayFab;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Base of the game tests: a clean world set up by the start's own Boot, with the Debug log
/// captured. <see cref="ToMenu"/> plays the start: the splash scene, the guest button of the
/// login panel pressed as a player would, frames until the menu's objects have started (a new
/// player's tutorial match is asked for on the frames after). A logged exception fails the test
/// when it ends.
/// </summary>
public abstract class Game : IDisposable
{
    public readonly List<string> log = new List<string>();

    protected Game()
    {
        Boot.Prepare();
        // the engine's draws (bot profiles and abilities, spawns, pips) repeat from run to run
        UnityEngine.Random.InitState(1);
        EngineHost.logHandler = (type, message) => { lock (log) log.Add(type + ": " + message); }; // the game's sender threads log too
    }

    /// <summary>
    /// Boots to the menu. a_account, when given, prepares the guest account this device will sign
    /// in to (e.g. <see cref="PlayedTutorial"/>); without it the player is new.
    /// </summary>
    public MenuScene ToMenu(Action<PlayFabAccount> a_account = null)
    {
        if (a_account != null)
        {
            PlayerPrefs.SetString("LoginCustomId", "device");
            a_account(PlayFabHost.accounts[PlayFabHost.CreateAccount("device")]);
        }
        SceneManager.LoadScene(SceneID.S_0_SPLASH_SCREEN);
        return Login(() => SplashScene.last.guestButton.onClick.Invoke());
    }

    /// <summary> Once the splash's login panel shows, does a_press (a sign-in), then waits for the menu as <see cref="MenuOpened"/>. </summary>
    public static MenuScene Login(Action a_press)
    {
        AtLoginPanel(a_press);
        return MenuOpened("the menu did not open");
    }

    /// <summary> A sign-in for <see cref="Login"/>: the name and password typed on the login panel, then its login button. </summary>
    public static Action SignIn(string a_username, string a_password) => () =>
    {
        SplashScene.last.username.text = a_username;
        SplashScene.last.password.text = a_password;
        SplashScene.last.loginButton.onClick.Invoke();
    };

    /// <summary> Once the splash's login panel shows, does a_press. </summary>
    public static void AtLoginPanel(Action a_press)
    {
        Assert.True(EngineHost.RunUntil(() => SplashScene.last.login.isActiveAndEnabled, 5f), "the login panel did not show");
        a_press();
    }

    /// <summary> Frames until the menu scene is open, then one more for its objects to start; the menu. </summary>
    static MenuScene MenuOpened(string a_failure)
    {
        Assert.True(EngineHost.RunUntil(() => Scene == "Menu", 10f), a_failure);
        EngineHost.Step();
        return MenuScene.last;
    }

    /// <summary> A returning player: the tutorial and its chest are behind them. </summary>
    public static void PlayedTutorial(PlayFabAccount a_account) => a_account.Statistics["HasPlayedTutorial"] = 4;

    /// <summary> A returning player with a nickname: the menu opens with no nickname screen. </summary>
    public static void Returning(PlayFabAccount a_account)
    {
        PlayedTutorial(a_account);
        a_account.DisplayName = "Blob";
    }

    /// <summary> This device's account on the server. </summary>
    public static PlayFabAccount Account => PlayFabHost.accounts[PlayfabManager.instance.UserID];

    /// <summary>
    /// Boots to the menu (a_account prepares the account, a returning player's by default), presses the
    /// button a_play picks and runs frames until a_scene's match is in play (and a_until holds, when given).
    /// </summary>
    public void Playing(Func<MenuScene, Button> a_play, string a_scene, float a_timeout, Action<PlayFabAccount> a_account = null, Func<bool> a_until = null)
    {
        a_play(ToMenu(a_account ?? PlayedTutorial)).onClick.Invoke();
        Assert.True(EngineHost.RunUntil(() => Scene == a_scene && PhotonGameController.instance && PhotonGameController.instance.isGamePlaying && (a_until == null || a_until()), a_timeout),
                    "no " + a_scene + " match in play");
    }

    /// <summary> Back to the splash and signed in again the way this device did, as after a return to it. </summary>
    public static MenuScene NextLogin()
    {
        SplashScreen.ReturnToSplashScreen(false);
        return MenuOpened("the menu did not open again");
    }

    public static string Scene => SceneManager.GetActiveScene().name;
    public static MatchScenes.Built Match => MatchScenes.last;

    /// <summary> A controller's fighter (the game keeps it internal), or null. </summary>
    public static Player Fighter(Controller a_controller) => a_controller ? (Player)SceneKit.Get(a_controller, "controlledPlayer") : null;

    /// <summary> A finger (or mouse) at a screen point, for a pointer handler. </summary>
    public static PointerEventData Pointer(float a_x = 0f, float a_y = 0f) => new PointerEventData(null) { position = new Vector2(a_x, a_y) };

    /// <summary>
    /// A tap of a HUD button (attack, ability, pickup): pressed, then released with a_up; the buttons check
    /// the release's position against the cancel button only when it comes with an event.
    /// </summary>
    public static void Tap(VirtualStickRelay a_button, PointerEventData a_up = null)
    {
        a_button.OnPointerDown(a_up ?? Pointer());
        a_button.OnPointerUp(a_up);
    }

    /// <summary> Whether a "new" mark shows on the icon. </summary>
    public static bool Marked(NotiIcon a_icon) => (GameObject)SceneKit.Get(a_icon, "spawnedIcon") != null;

    /// <summary> The Text a component's field holds. </summary>
    public static Text TextOf(object a_owner, string a_field) => (Text)SceneKit.Get(a_owner, a_field);

    /// <summary> The text of the label on a_label's object. </summary>
    public static string Label(Component a_label) => a_label.GetComponent<Text>().text;

    /// <summary> The row of a_list that a_which picks, and a tap on a row's button. </summary>
    public static T Row<T>(Component a_list, Func<T, bool> a_which) where T : Component => a_list.GetComponentsInChildren<T>().First(a_which);
    public static void Press(Component a_row) => a_row.GetComponent<Button>().onClick.Invoke();

    /// <summary> The equipment screen's one row of a_itemId. </summary>
    public static MenuElementEquipment EquipmentRow(MenuScene a_menu, string a_itemId) =>
        a_menu.equipMenu.GetComponentsInChildren<MenuElementEquipment>().Single(r => r.playFabItem.ItemId == a_itemId);

    /// <summary>
    /// A purchase begun on the equipment screen: its nav button (then 30 frames for the scroll), a_tab and
    /// a_itemId's row (3 frames after each), then the buy button and a_frames frames; the popup asks or refuses.
    /// </summary>
    public static void BuyEquipment(MenuScene a_menu, SelectionMenuEquipment.EquipmentTypes a_tab, string a_itemId, int a_frames)
    {
        a_menu.navButtons[1].button.onClick.Invoke();
        EngineHost.RunFrames(30);
        a_menu.equipmentTabs[(int)a_tab].onClick.Invoke();
        EngineHost.RunFrames(3);
        Press(EquipmentRow(a_menu, a_itemId));
        EngineHost.RunFrames(3);
        a_menu.buyEquipmentButton.onClick.Invoke();
        EngineHost.RunFrames(a_frames);
    }

    /// <summary>
    /// The popup window's layout showing (null when none), its title and message (null when none), and a
    /// press of its OK button, then a_frames frames.
    /// </summary>
    public static PopupWindowContainer Popup => UnityEngine.Object.FindObjectsOfType<PopupWindowContainer>().SingleOrDefault();
    public static string PopupTitle => Popup ? TextOf(Popup, "titleText").text : null;
    public static string PopupMessage => Popup ? TextOf(Popup, "messageText").text : null;
    public static void Okay(int a_frames = 3)
    {
        ((Button)SceneKit.Get(Popup, "okayButton")).onClick.Invoke();
        EngineHost.RunFrames(a_frames);
    }

    public void Dispose() { lock (log) Assert.DoesNotContain(log, line => line.StartsWith("Exception")); }
}
