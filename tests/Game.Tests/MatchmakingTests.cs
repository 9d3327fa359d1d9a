/*
 * Runs whole matches through the menu's real play buttons and checks the flow from searching,
 * through the match scene and its phases, to the results, rewards and return to the menu. It also
 * covers cancelling a search, the offline tutorial for new players, quitting mid-match and the
 * host score. Each test first sets the account's tutorial stat before the menu opens. It then
 * clicks UI buttons and advances the engine with EngineHost.RunUntil or RunSeconds until a
 * condition holds or a timeout passes. Assertions read shared statics such as PhotonNetwork,
 * PhotonGameController.instance, Controller.instances and the account statistics.
 */
using System;
using System.Collections.Generic;
using PlayFab;
using UnityEngine;
using Xunit;
using Mode = GameModeManager.GameMode;

/// <summary> Matchmaking and the match flow: from the menu's play buttons to the match's end and back. </summary>
public class MatchmakingTests : Game
{

    /// <summary> The menu of a player in the given tutorial state (a returning player by default). </summary>
    MenuScene Menu(PlayerProfile.TutorialStates a_state = PlayerProfile.TutorialStates.HasPlayedFakeGame) =>
        ToMenu(a => a.Statistics["HasPlayedTutorial"] = (int)a_state);

    /// <summary>
    /// Each row gives the mode, the scene it must load and the total controller count, bots
    /// included. OFFLINE_BOTS shares the FFA scene.
    /// </summary>
    [Theory]
    [InlineData(Mode.TEAM_2V2, "Match2v2", 4)]
    [InlineData(Mode.TEAM_5V5, "Match5v5", 10)]
    [InlineData(Mode.FREE_FOR_ALL, "MatchFFA", 8)]
    [InlineData(Mode.OFFLINE_BOTS, "MatchFFA", 8)]
    [InlineData(Mode.TEAM_5V5_TUTORIAL, "Match5v5Tutorial", 10)]
    public void AMatchOfEachModeRunsFromTheMenuToItsEndAndBack(Mode a_mode, string a_scene, int a_players)
    {
        // Only the tutorial row starts from the HasEquippedItem state; every other row starts from
        // a returning player.
        var menu = a_mode == Mode.TEAM_5V5_TUTORIAL ? Menu(PlayerProfile.TutorialStates.HasEquippedItem) : Menu();
        // Coins are taken before the match so the reward can be checked as a difference after it.
        int coins = Inventory.currencies.Get(Inventory.CurrencyTypes.Coins);
        (a_mode == Mode.TEAM_2V2 ? menu.play2v2 : a_mode == Mode.TEAM_5V5 ? menu.play5v5 : a_mode == Mode.OFFLINE_BOTS ? menu.playOffline : menu.playFFA).onClick.Invoke();
        if (a_mode == Mode.TEAM_5V5) menu.readyButton.onClick.Invoke(); // 5v5 opens the ready room, whose host starts the game
        // Offline means the bot match and the tutorial. This flag decides whether the searching
        // screen shows, whether offlineMode is set and whether the room properties are checked.
        bool online = a_mode != Mode.OFFLINE_BOTS && a_mode != Mode.TEAM_5V5_TUTORIAL;
        Assert.Equal(online, menu.panelManager.IsScreenEnabled(PanelID.SearchingForGame));
        // RunUntil returns false on timeout, so each message names the wait that failed.
        Assert.True(EngineHost.RunUntil(() => Scene == a_scene, 15f), "no match scene");
        Assert.Equal(!online, PhotonNetwork.offlineMode);

        // pregame (online), countdown, play until the timer or the score limit ends it
        var phases = new List<string>();
        // A phase is recorded only when it differs from the last one recorded. For example, frames
        // of pregame, pregame, countdown, play, play give "pregame countdown play". A frame with
        // none of the three flags adds nothing. The 240 s budget covers a full timed match.
        Assert.True(EngineHost.RunUntil(() =>
        {
            var game = PhotonGameController.instance;
            string phase = game.isInPreGame ? "pregame" : game.isInGameStartCountdown ? "countdown" : game.isGamePlaying ? "play" : null;
            if (phase != null && (phases.Count == 0 || phases[^1] != phase)) phases.Add(phase);
            return game.isGameEnded;
        }, 240f), "the match did not end");
        var me = PlayerController.localInstance;
        // The same sequence is required of every row, offline modes included.
        Assert.Equal("pregame countdown play", string.Join(" ", phases));
        bool teams = a_mode != Mode.FREE_FOR_ALL && a_mode != Mode.OFFLINE_BOTS;
        Assert.Equal(a_players, Controller.instances.Count);
        // Team modes split evenly: 5v5 gives 10 / 2 = 5 controllers on the local player's team,
        // itself included. The other modes must have run at least 180 s, so they ended on the
        // timer.
        if (teams) Assert.Equal(a_players / 2, Controller.instances.FindAll(c => c.team == me.team).Count);
        else Assert.True(PhotonGameController.instance.secondsSinceGameStarted >= 180f, "FFA ends on the clock");
        // The room stores the mode as a byte under this key; a value of any other type fails the
        // equality.
        if (online) Assert.Equal((byte)a_mode, PhotonNetwork.room.CustomProperties["C1"]);
        // a player with no Elo stored yet is matched at the starting Elo
        if (online) Assert.Equal(Variables.GetInt("StartingElo"), PhotonNetwork.room.CustomProperties["C0"]);

        // the pre-ended banner, then the results with one row a player, the rewards and back to the menu
        Assert.True((teams ? Match.preEnded.teamWinHierarchy.activeSelf || Match.preEnded.teamLoseHierarchy.activeSelf || Match.preEnded.teamDrawHierarchy.activeSelf : Match.preEnded.ffaHierarchy.activeSelf));
        Assert.True(EngineHost.RunUntil(() => Match.ended.gameObject.activeSelf, 5f));
        // The results list has one row per controller, bots included; the parent is read from a
        // private field by name.
        Assert.Equal(Controller.instances.Count, ((Transform)SceneKit.Get(Match.ended, "playerListParent")).childCount);
        Assert.Equal(coins + me.coinsGained, Inventory.currencies.Get(Inventory.CurrencyTypes.Coins));
        var stats = Account.Statistics;
        // The account starts with no games counted, so one finished match makes the count 1.
        Assert.Equal(1, stats["TotalGames"]);
        // 2v2 grants no profile XP; every other mode grants some.
        Assert.Equal(a_mode != Mode.TEAM_2V2, me.profileXPGained > 0);
        // Each profile stat must equal the account statistic stored under the enum's name, so the
        // match's progress reached the account.
        foreach (var stat in new[] { PlayerProfile.Stats.Elo, PlayerProfile.Stats.Level, PlayerProfile.Stats.SubLevelProgress, PlayerProfile.Stats.HasPlayedTutorial })
            Assert.Equal(PlayerProfile.GetStat(stat), stats[stat.ToString()]);
        // Finishing any of these matches, the tutorial included, leaves the tutorial stat at
        // HasPlayedFakeGame.
        Assert.Equal((int)PlayerProfile.TutorialStates.HasPlayedFakeGame, stats["HasPlayedTutorial"]);
        Match.continueButton.onClick.Invoke();
        Assert.True(EngineHost.RunUntil(() =>
        {
            // The level-up screen appears only sometimes; pressing it whenever shown lets the loop
            // reach the exit button.
            if (Match.levelUpContinueButton.isActiveAndEnabled) Match.levelUpContinueButton.onClick.Invoke();
            return Match.exitButton.isActiveAndEnabled;
        }, 30f));
        Match.exitButton.onClick.Invoke();
        Assert.True(EngineHost.RunUntil(() => Scene == "Menu", 5f));
        Assert.False(PhotonNetwork.inRoom);
    }

    [Fact]
    public void ACancelledSearchJoinsNoRoomAndShowsTheMainMenu()
    {
        var menu = Menu();
        menu.playFFA.onClick.Invoke();
        // One second lets the search start before it is cancelled.
        EngineHost.RunSeconds(1f);
        Assert.True(PanelManager.Instance.IsScreenEnabled(PanelID.SearchingForGame));
        menu.cancelSearchButton.onClick.Invoke();
        // Ten seconds gives the disconnect time to finish before the checks.
        EngineHost.RunSeconds(10f);
        Assert.Equal("Menu", Scene);
        // The client must be fully disconnected and no longer searching, not just out of a room.
        Assert.False(PhotonNetwork.connected || PhotonNetwork.inRoom || PhotonNetworkManager.instance.isSearchingForGame);
        Assert.False(PanelManager.Instance.IsScreenEnabled(PanelID.SearchingForGame) || menu.searchForGame.gameObject.activeInHierarchy);
        Assert.True(PanelManager.Instance.IsScreenEnabled(PanelID.MainMenu));
    }

    [Fact]
    public void ANewPlayersTutorialStartsOfflineAndQuitsToTheMenu()
    {
        // Without a tutorial stat the menu sends a new player straight to the tutorial scene with
        // no button pressed.
        ToMenu();
        Assert.True(EngineHost.RunUntil(() => Scene == "MatchTutorial", 5f));
        EngineHost.RunSeconds(1f);
        Assert.True(PhotonNetwork.offlineMode);
        // One player and three bots.
        Assert.Equal(1 + 3, Controller.instances.Count);
        Assert.Single(Player.instances);

        Match.pauseQuitButton.onClick.Invoke();
        Assert.True(EngineHost.RunUntil(() => Scene == "Menu", 5f));
        // Quitting the tutorial turns offline mode back off.
        Assert.False(PhotonNetwork.offlineMode);
    }

    [Fact]
    public void QuittingAnOnlineMatchLeavesTheRoomAndCountsNoGame()
    {
        Playing(menu => menu.play2v2, "Match2v2", 30f);
        Match.pauseQuitButton.onClick.Invoke();
        Assert.True(EngineHost.RunUntil(() => Scene == "Menu", 5f));
        Assert.False(PhotonNetwork.inRoom);
        // Quitting counts no game but raises the ExitToMenu statistic to 1.
        Assert.Equal(0, PlayerProfile.GetStat(PlayerProfile.Stats.TotalGames));
        Assert.Equal(1, Account.Statistics["ExitToMenu"]);
    }

    [Fact]
    public void TheHostIsTheDeviceWithTheBestScore()
    {
        Playing(menu =>
        {
            menu.play5v5.onClick.Invoke();
            return menu.readyButton; // 5v5 opens the ready room, whose host starts the game
        }, "Match5v5", 30f);
        int score = (int)PhotonNetwork.player.CustomProperties["hostScore"];
        // With the normal round trip the score sits at 30, give or take 1.
        Assert.InRange(score, 29, 31);

        // a slow connection lowers this device's score; past the limit the game looks for a better host
        PhotonNetwork.networkingPeer.RoundTripTime = 500;
        // Six seconds gives the score time to be recomputed after the round trip rises.
        EngineHost.RunSeconds(6f);
        // A 500 ms round trip lowers the score by 500 ± 1: from 30 it must land between -471 and
        // -469.
        Assert.InRange((int)PhotonNetwork.player.CustomProperties["hostScore"], score - 501, score - 499);
        Assert.True(PhotonNetwork.isMasterClient, "no other device scores better");
    }
}
