using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The start: plays the engine's part for the game. Loads the splash scene and runs frames for the
/// game time given as the first argument (seconds, default 60), printing the log lines, the scene
/// loads and each change of the panels PanelManager shows. On a first start (no saved sign-in) it
/// presses the login panel's guest button, as a player would. With a mode as the second argument
/// (offline, ffa, 2v2, 5v5) it plays a match as a returning player (see MatchRun) and ends back in
/// the menu. At the end it prints the match reports the log-server stand-in received.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        float seconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 60f;
        Boot.Prepare();
        MatchRun run = args.Length > 1 ? new MatchRun(args[1], Print) : null;
        run?.ReturningPlayer();
        EngineHost.logHandler = (type, message) => Print(type == LogType.Log ? message : "[" + type + "] " + message);
        SceneManager.sceneLoaded += (scene, mode) => Print("scene loaded: " + scene.name);

        string panels = "";
        bool guestPressed = false, menuReached = false;
        SceneManager.LoadScene(SceneID.S_0_SPLASH_SCREEN);
        EngineHost.RunUntil(() =>
        {
            string now = EnabledPanels();
            if (now != panels) Print("panels: " + ((panels = now) == "" ? "(none)" : now));
            if (!guestPressed && SplashScene.last != null && SplashScene.last.guestButton
                && SplashScene.last.guestButton.gameObject.activeInHierarchy && SplashScene.last.guestButton.interactable)
            {
                guestPressed = true;
                Print("start: no saved sign-in; pressing the guest button of the login panel");
                SplashScene.last.guestButton.onClick.Invoke();
            }
            if (!menuReached && Menu.instance && SceneManager.GetActiveScene().name == "Menu")
            {
                menuReached = true;
                Print("start: the menu is reached (signed in as " + PlayfabManager.instance.UserID + ")");
            }
            if (menuReached && run != null)
            {
                run.Frame();
                return run.done;
            }
            return false;
        }, seconds);
        Print("Ran " + seconds + " s of game time; " + (menuReached ? "the menu was reached." : "the menu was NOT reached."));
        List<string> reports = Boot.logServer.Lines;
        Print("log server: " + reports.Count + " match report line(s) received");
        foreach (string line in reports) Print("log server: " + line);
        if (run != null) Print(run.winner != null ? "The match was played: winner " + run.winner + "." : "The match did NOT end.");
        return menuReached && (run == null || run.winner != null) ? 0 : 1;
    }

    static void Print(string a_line) => Console.WriteLine(Time.time.ToString("0.00", CultureInfo.InvariantCulture).PadLeft(7) + "  " + a_line);

    /// <summary> The panels PanelManager has enabled, by id. </summary>
    static string EnabledPanels()
    {
        var on = new List<string>();
        if (PanelManager.Instance)
            foreach (PanelID id in Enum.GetValues(typeof(PanelID)))
                if (PanelManager.Instance.IsScreenEnabled(id)) on.Add(id.ToString());
        return string.Join(", ", on);
    }
}
