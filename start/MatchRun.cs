using System;
using System.Collections.Generic;
using PlayFab;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// A run of one match from the start, as a returning player plays it: this device remembers its
/// sign-in to an account that has finished the tutorial (the new player's path sends them into the
/// tutorial first), the menu's play button of the mode is pressed, and the match's course is
/// printed from the game's own state: its phases, each kill, each level reached, and at its end
/// the results (GameEndedPopup's placings, or the team scores) with the winner; then the results
/// screen is clicked through back to the menu.
/// </summary>
public class MatchRun
{
    readonly string mode;
    readonly Action<string> print;
    bool pressed, resultsShown, continued, exited;
    int menuFrames;
    string phase;
    readonly Dictionary<Controller, int> levels = new Dictionary<Controller, int>();
    readonly HashSet<Player> dead = new HashSet<Player>();

    /// <summary> True once the results were printed and the menu is back. </summary>
    public bool done;
    /// <summary> The winner's name (or "your team", "the other team", "draw"). </summary>
    public string winner;

    public static readonly string[] Modes = { "offline", "ffa", "2v2", "5v5" };

    public MatchRun(string a_mode, Action<string> a_print)
    {
        mode = a_mode.ToLowerInvariant();
        print = a_print;
        if (Array.IndexOf(Modes, mode) < 0) throw new ArgumentException("mode must be one of: " + string.Join(", ", Modes));
    }

    /// <summary> Before the splash scene: the server holds this device's account, past the tutorial, and the device remembers it. </summary>
    public void ReturningPlayer()
    {
        PlayerPrefs.SetInt("LoginType", (int)PlayfabManager.PlayfabLoginType.ANONYMOUS);
        PlayerPrefs.SetString("LoginCustomId", "returning-player");
        var account = PlayFabHost.accounts[PlayFabHost.CreateAccount("returning-player")];
        account.DisplayName = "Returner";
        account.Statistics[PlayerProfile.Stats.HasPlayedTutorial.ToString()] = (int)PlayerProfile.TutorialStates.HasPlayedFakeGame;
    }

    /// <summary> Each frame once the menu is reached. </summary>
    public void Frame()
    {
        if (!pressed)
        {
            // the menu's objects start on the frame after it loads
            if (menuFrames++ < 2) return;
            pressed = true;
            var menu = MenuScene.last;
            var button = mode == "offline" ? menu.playOffline : mode == "ffa" ? menu.playFFA : mode == "2v2" ? menu.play2v2 : menu.play5v5;
            print("start: pressing the menu's " + button.name + " button");
            button.onClick.Invoke();
            if (mode == "5v5")
            {
                // 5v5 opens the ready room, whose host starts the game
                print("start: pressing the ready room's " + menu.readyButton.name + " button");
                menu.readyButton.onClick.Invoke();
            }
            return;
        }
        var game = PhotonGameController.instance;
        if (!game || !GameModeManager.instance || SceneManager.GetActiveScene().name == "Menu")
        {
            if (resultsShown && !done)
            {
                done = true;
                print("start: back in the menu");
            }
            return;
        }
        string now = game.isInPreGame ? "pregame" : game.isInGameStartCountdown ? "countdown" : game.isGamePlaying ? "play" : game.isGameEnded ? "ended" : null;
        if (now != null && now != phase) print("match: " + (phase = now) + " (" + SceneKit.Get(GameModeManager.instance, "gameMode") + ", " + (Controller.instances?.Count ?? 0) + " fighters)");
        if (game.isGamePlaying) Follow();
        if (!resultsShown && GameEndedPopup.instance && GameEndedPopup.instance.gameObject.activeInHierarchy) Results();
        if (resultsShown) ClickThrough();
    }

    static string Name(Controller a_controller) => a_controller ? a_controller.playerNameString + (a_controller.isBot ? "" : " (you)") : "nobody";

    /// <summary> Kills as they happen (a fighter falls, its controller names the killer) and levels reached. </summary>
    void Follow()
    {
        foreach (var controller in Controller.instances)
        {
            var fighter = (Player)SceneKit.Get(controller, "controlledPlayer");
            if (fighter && fighter.isDead && dead.Add(fighter))
                print("kill: " + Name((Controller)SceneKit.Get(controller, "myKiller")) + " killed " + Name(controller));
            levels.TryGetValue(controller, out int level);
            if (controller.level > level && level > 0) print("level: " + Name(controller) + " reaches level " + controller.level);
            levels[controller] = controller.level;
        }
    }

    void Results()
    {
        resultsShown = true;
        var popup = GameEndedPopup.instance;
        var rows = (GameEndedPopup.EORPlayerData[])SceneKit.Get(popup, "playerData");
        bool teams = (bool)SceneKit.Get(GameModeManager.instance, "teamsEnabled");
        print("results:");
        // SetPlayerData sorted Controller.instances into the rows' order
        for (int i = 0; i < rows.Length; i++)
        {
            var row = rows[i];
            var controller = i < Controller.instances.Count && Controller.instances[i].playerNameString == row.name ? Controller.instances[i] : null;
            string team = teams && controller ? (controller.team == PlayerController.localInstance.team ? "  your team" : "  other team") : "";
            print(string.Format("  {0,2}. {1,-16} kills {2,2}  deaths {3,2}  score {4,4}  highest level {5,2}{6}",
                row.placing + 1, row.name + (row.isMine ? " (you)" : ""), row.kills, row.deaths, row.score, controller ? controller.highestLevel : 0, team));
        }
        if (teams)
        {
            string own = ((UnityEngine.UI.Text)SceneKit.Get(popup, "blueTeamScore")).text, other = ((UnityEngine.UI.Text)SceneKit.Get(popup, "redTeamScore")).text;
            winner = ((GameObject)SceneKit.Get(popup, "ownTeamWonHierarchy")).activeSelf ? "your team"
                : ((GameObject)SceneKit.Get(popup, "otherTeamWonHierarchy")).activeSelf ? "the other team" : "draw";
            print("winner: " + winner + " (your team " + own + ", the other team " + other + ")");
        }
        else
        {
            winner = rows.Length > 0 ? rows[0].name : "nobody";
            print("winner: " + winner + " with score " + (rows.Length > 0 ? rows[0].score : 0));
        }
    }

    /// <summary> Continue, the level-up chest's continue if shown, then exit to the menu. </summary>
    void ClickThrough()
    {
        var match = MatchScenes.last;
        if (!continued && match.continueButton.isActiveAndEnabled)
        {
            continued = true;
            match.continueButton.onClick.Invoke();
        }
        else if (continued && match.levelUpContinueButton.isActiveAndEnabled) match.levelUpContinueButton.onClick.Invoke();
        else if (continued && !exited && match.exitButton.isActiveAndEnabled)
        {
            exited = true;
            match.exitButton.onClick.Invoke();
        }
    }
}
