using System;
using System.Collections.Generic;
using PlayFab;
using UnityEngine;
using UnityEngine.SceneManagement;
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
        SignIn(() => SplashScene.last.guestButton.onClick.Invoke());
        Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == "Menu", 10f), "the menu did not open");
        EngineHost.Step();
        return MenuScene.last;
    }

    /// <summary> Loads the splash scene and, once the login panel shows, does a_press. </summary>
    public void SignIn(Action a_press)
    {
        SceneManager.LoadScene(SceneID.S_0_SPLASH_SCREEN);
        Assert.True(EngineHost.RunUntil(() => SplashScene.last.login.isActiveAndEnabled, 5f), "the login panel did not show");
        a_press();
    }

    /// <summary> A returning player: the tutorial and its chest are behind them. </summary>
    public static void PlayedTutorial(PlayFabAccount a_account) => a_account.Statistics["HasPlayedTutorial"] = 4;

    public void Dispose() { lock (log) Assert.DoesNotContain(log, line => line.StartsWith("Exception")); }
}
