/*
 * Runs the match clock and phase state machine for a networked game. The master client fixes one
 * absolute end time on the Photon clock that already includes pregame, countdown and play time,
 * and every client turns it into whole seconds left each frame. Update compares those seconds with
 * cumulative phase thresholds to move from PreGame to PreGameAlmostEnded, Countdown, Gameplay,
 * AlmostEndedGameplay and EOR, and calls the callbacks that close the room, spawn pickups, log
 * analytics and switch HUD state. Late joiners get the end time, and team scores, by RPC but apply
 * them only once their local player has spawned. The master also hands over hosting when its ping
 * or frame rate stays bad, and re-sends team scores every few seconds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PhotonGameController : Photon.MonoBehaviour
{
    private GameStates gameState;
    /// <summary>
    /// Whole seconds until gameEndTime, truncated toward zero and counting pregame and countdown
    /// time too; every phase threshold is compared against it.
    /// </summary>
    private int gameTimeLeft;
    /// <summary>
    /// Photon time at which play ends; 0 means no time received yet or the game has ended, and
    /// Update then stops refreshing gameTimeLeft.
    /// </summary>
    private double gameEndTime;

    /// <summary>
    /// Set when the end time lay past Global.MAX_PHOTON_TIME and was reduced by it, so
    /// RefreshGameTimeLeft adds the period back while the clock has not yet wrapped.
    /// </summary>
    private bool gameTimeWrapsAround;
    /// <summary>
    /// Four cumulative seconds-before-end thresholds: play only, plus start countdown, plus the
    /// almost-ended pregame period, plus the pregame itself; see SetGameDuration.
    /// </summary>
    private float gameDuration;
    private float gameDurationWithCountdownAndPreGameAlmostEndedCountdown;
    private float gameDurationWithCountdown;
    private float gameDurationWithPreGame;
    /// <summary>
    /// Local Time.time at Awake; only secondsSinceGameStarted reads it, and it is never synced.
    /// </summary>
    private float unityGameStartTime;

    /// <summary>
    /// In TUTORIAL mode, the Gameplay warnings and the game end wait until SetTimerToTutorialStart
    /// sets this.
    /// </summary>
    private bool tutorialTimerStarted;

    /// <summary>
    /// Seconds-left values at which a remaining-time message appears; warningsShown is the parallel
    /// array of flags that makes each one fire once.
    /// </summary>
    public int[] timeWarningTimes;
    public bool[] warningsShown;
	
	/// <summary>
	/// Host-migration limits read in Awake: a ping above maxPing or an FPS below minFPS must last
	/// longer than the matching time before migration is asked for.
	/// </summary>
	private int maxPingBeforeHostMigrate;
	private float timeAtMaxPingBeforeHostMigrate;
	private float minFPSBeforeHostMigrate;
	private float timeAtMinFPSBeforeHostMigrate;
	
	/// <summary>
	/// Seconds the master has spent continuously past each limit; any frame back within the limit
	/// resets the count to 0.
	/// </summary>
	private float timeOverMaxPing;
    private float timeUnderMinFPS;
    /// <summary>
    /// Pending late-join coroutine, kept so a newer end time can stop it and restart it with the
    /// new value.
    /// </summary>
    private Coroutine delayedSetupNewJoinerGameTime;

    public bool isInPreGame { get { return gameState == GameStates.PreGame; } }
    public bool isInPreGameAlmostEnded { get { return gameState == GameStates.PreGameAlmostEnded; } }
    public bool isInGameStartCountdown { get { return gameState == GameStates.Countdown; } }
    public bool isGameEnded { get { return gameState == GameStates.EOR; } }
    public bool isGamePlaying { get { return gameState == GameStates.Gameplay; } }

    public float secondsSinceGameStarted { get { return Time.time - unityGameStartTime; } }

    public static PhotonGameController instance;
    private const float SYNC_TEAM_SCORE_FREQUENCY = 10;

    /// <summary>
    /// ClientWaitingForTime is the non-master start state until an end time arrives;
    /// AlmostEndedGameplay covers the last 3 seconds.
    /// </summary>
    private enum GameStates
    {
        ClientWaitingForTime,
        PreGame,
        PreGameAlmostEnded,
        Countdown,
        Gameplay,
        AlmostEndedGameplay,
        EOR,
    }

    #region Unity

    /// <summary>
    /// Throws on a second instance instead of replacing the first.
    /// </summary>
    private void Awake()
    {
        if (instance != null)
        {
            throw new UnityException("Singleton instance already exists");
        }

        instance = this;

        Input.multiTouchEnabled = true;

        // The master sets the end time itself in Start, so it can begin in PreGame; other clients
        // must wait for it.
        if (PhotonNetwork.isMasterClient)
        {
            gameState = GameStates.PreGame;
        }
        else
        {
            gameState = GameStates.ClientWaitingForTime;
        }

        unityGameStartTime = Time.time;

        // Modes not listed leave all durations at 0 until SetTimerToTutorialStart sets them.
        switch (GameModeManager.instance.gameMode)
        {
            case GameModeManager.GameMode.TEAM_2V2:
                SetGameDuration(Variables.GetInt("GameTime2v2"), Variables.GetInt("PregameTime2v2"));
                break;
            case GameModeManager.GameMode.TEAM_5V5:
            case GameModeManager.GameMode.TEAM_5V5_TUTORIAL:
                SetGameDuration(Variables.GetInt("GameTime5v5"), Variables.GetInt("PregameTime5v5"));
                break;
            case GameModeManager.GameMode.FREE_FOR_ALL:
                SetGameDuration(Variables.GetInt("GameTimeFFA"), Variables.GetInt("PregameTimeFFA"));
                break;
        }

        // Comma-separated list with empty entries dropped, e.g. "60,,10" gives two warnings;
        // int.Parse throws on any non-integer entry.
        string timeWarningTimesString = StringVariables.GetString("TimeWarningTimes");
        string[] timeWarningTimesStringSplit = timeWarningTimesString.Split(new string[] { "," }, System.StringSplitOptions.RemoveEmptyEntries);
        timeWarningTimes = new int[timeWarningTimesStringSplit.Length];
        warningsShown = new bool[timeWarningTimesStringSplit.Length];
        for (int i = 0; i < timeWarningTimesStringSplit.Length; i++)
        {
            timeWarningTimes[i] = int.Parse(timeWarningTimesStringSplit[i]);
            warningsShown[i] = false;
        }
		
		maxPingBeforeHostMigrate = Variables.GetInt ("MaxPingBeforeHostMigrate");
		timeAtMaxPingBeforeHostMigrate = Variables.GetFloat ("TimeAtMaxPingBeforeHostMigrate");
		minFPSBeforeHostMigrate = Variables.GetFloat ("MinFPSBeforeHostMigrate");
		timeAtMinFPSBeforeHostMigrate = Variables.GetFloat ("TimeAtMinFPSBeforeHostMigrate");
    }

    /// <summary>
    /// Example: game 180, countdown 3, almost-ended 5, pregame 30 gives thresholds 180, 183, 188
    /// and 218.
    /// </summary>
    private void SetGameDuration(int a_gameTime, int a_preGameTime)
    {
        gameDuration = a_gameTime;
        gameDurationWithCountdown = gameDuration + Variables.GetInt("GameStartCountdownTime");
        gameDurationWithCountdownAndPreGameAlmostEndedCountdown = gameDurationWithCountdown + Variables.GetInt("PregameAlmostEndedTime");
        gameDurationWithPreGame = gameDurationWithCountdownAndPreGameAlmostEndedCountdown + a_preGameTime;
    }

    private void Start()
    {
        MusicManager.instance.MusicGameplay();
        // Offline play has no pregame: the end time is set to countdown plus play, and the state
        // jumps straight to Countdown, so PreGameAlmostEnded and its bot fill are skipped.
        if (PhotonNetwork.offlineMode)
        {
            MasterClientEndPreGameNow();

            PreGameHasEnded();
        }
        else if (PhotonNetwork.isMasterClient)
        {
            MasterClientStartGameTimer();
        }
    }

    private void MasterClientStartGameTimer()
    {
        // Called as a plain method, so only this client stores the time; other clients get it from
        // SendAllToNewJoiner or ResyncGameTimeAcrossNetwork.
        RpcSetGameEndTime(PhotonNetwork.time + gameDurationWithPreGame);
        UIPlayerSkills.Instance.SetPreGame(true);
        PregameDisplayUI.instance.SetShown(true);

        RefreshGameTimeLeft();
    }

    private void Update()
    {
        // Only the master migrates: once either accumulated time passes its limit, it asks
        // PhotonNetworkManager to pick another master.
        if (PhotonNetwork.isMasterClient)
        {
			if (PhotonNetwork.GetPing() > maxPingBeforeHostMigrate)
			{
				timeOverMaxPing += Time.deltaTime;
				if(timeOverMaxPing > timeAtMaxPingBeforeHostMigrate)
				{
					PhotonNetworkManager.instance.SetMasterClientToBestDevice();
				}
			}
			else
			{
				timeOverMaxPing = 0;
			}
			
			if (Framerate.Instance.m_fpsRecent < minFPSBeforeHostMigrate)
			{
				timeUnderMinFPS += Time.deltaTime;
				if(timeUnderMinFPS > timeAtMinFPSBeforeHostMigrate)
				{
					PhotonNetworkManager.instance.SetMasterClientToBestDevice();
				}
			}
			else
			{
				timeUnderMinFPS = 0;
			}
        }

        // Skipping the refresh when there is no end time keeps gameTimeLeft frozen, which holds
        // waiting clients and ended games in place.
        if (gameEndTime != 0)
        {
            RefreshGameTimeLeft();
        }

        switch (gameState)
        {
            case GameStates.ClientWaitingForTime:
                break;
            case GameStates.PreGame:
                // With the example thresholds, PreGame ends once gameTimeLeft is 188 or less and
                // PreGameAlmostEnded ends at 183; the switch allows one transition per frame.
                if (gameTimeLeft <= gameDurationWithCountdownAndPreGameAlmostEndedCountdown)
                {
                    gameState = GameStates.PreGameAlmostEnded;
                    if(PhotonNetwork.isMasterClient)
                    {
                        BotManager.instance.FillGameWithBots(); 
                    }
                    PregameDisplayUI.instance.PregameAlmostEnded();

                    // The room is hidden and closed here already, before the countdown begins.
                    if(PhotonNetwork.room != null)
                    {
                        PhotonNetwork.room.IsVisible = false;
                        PhotonNetwork.room.IsOpen = false; 
                    }
                }
                break;
            case GameStates.PreGameAlmostEnded:
                if (gameTimeLeft <= gameDurationWithCountdown)
                {
                    PreGameHasEnded();
                }
                break;
            case GameStates.Countdown:
                if (gameTimeLeft <= gameDuration)
                {
                    CountdownEnded();
                }
                break;
            case GameStates.Gameplay:
            case GameStates.AlmostEndedGameplay:
                if(GameModeManager.instance.gameMode != GameModeManager.GameMode.TUTORIAL || tutorialTimerStarted)
                {
                    for (int i = 0; i < warningsShown.Length; i++)
                    {
                        // A warning fires when its time is reached and it has not fired yet; if a
                        // late joiner is already past several thresholds, they all fire on the
                        // same frame.
                        if (warningsShown[i] == false && gameTimeLeft <= timeWarningTimes[i])
                        {
                            warningsShown[i] = true;

                            HUDManager.instance.teamFeed.ShowTimeRemaining(timeWarningTimes[i]);
                        }
                    }

                    // The state check makes the switch to the end countdown display happen once.
                    if (gameTimeLeft <= 3 && gameState == GameStates.Gameplay)
                    {
                        gameState = GameStates.AlmostEndedGameplay;
                        GameTimer.instance.SetDisplayType(GameTimer.DisplayTypes.EORCountdown);
                    }

                    // Each client ends the game from its own clock; nothing here waits for the
                    // master.
                    if (gameTimeLeft <= 0)
                    {
                        GameEnded();
                    }
                }
                break;
            case GameStates.EOR:
                break;
            default:
                throw new UnityException("Unhandled Game State " + gameState);
        }
    }

    #endregion

    #region Game Timer Synchronisation

    private void RefreshGameTimeLeft()
    {
        // Example of the wrap: with period M, now = M−10 and a stored end of 20 (M+20 reduced),
        // time is 30−M, below −M/2, so adding M gives 30.
        double time = gameEndTime - PhotonNetwork.time;

        if (gameTimeWrapsAround && time < -Global.MAX_PHOTON_TIME / 2)
        {
            time += Global.MAX_PHOTON_TIME;
        }

        // The cast truncates toward zero, so 0.9 and −0.5 both give 0, and the game ends at the
        // first frame under one second left.
        gameTimeLeft = (int)time;
    }

    /// <summary>
    /// Returns seconds left in the current phase only. With the example thresholds, 200 in PreGame
    /// shows 12 and 181 in Countdown shows 1.
    /// </summary>
    public int GetDisplayTime()
    {
        if (gameState == GameStates.PreGameAlmostEnded)
        {
            return gameTimeLeft - (int)gameDurationWithCountdown;
        }
        else if (gameState == GameStates.PreGame)
        {
            return gameTimeLeft - (int)gameDurationWithCountdownAndPreGameAlmostEndedCountdown;
        }
        else if (gameState == GameStates.Countdown)
        {
            return gameTimeLeft - (int)gameDuration;
        }

        return gameTimeLeft;
    }

    /// <summary>
    /// Seconds of play elapsed; negative during pregame and countdown, since gameTimeLeft is then
    /// above gameDuration.
    /// </summary>
    public int GetGameDurationPass()
    {
        return (int)gameDuration - gameTimeLeft;
    }

    /// <summary>
    /// Turns this client's own and other scores into absolute team 0 and team 1 scores, because the
    /// joiner may be on the other team; any team other than 0 is treated as team 1.
    /// </summary>
    public void SendAllToNewJoiner(PhotonPlayer a_newPlayer)
    {
        if (GameModeManager.instance.teamsEnabled)
        {
            int team0Score, team1Score;
            if (PlayerController.localInstance.team == 0)
            {
                team0Score = HUDScoreboard.instance.ownTeamsScore;
                team1Score = HUDScoreboard.instance.otherTeamsScore;
            }
            else
            {
                team0Score = HUDScoreboard.instance.otherTeamsScore;
                team1Score = HUDScoreboard.instance.ownTeamsScore;
            }

            photonView.RPC("RpcSetupNewJoinerGameTimeAndTeamScores", a_newPlayer, gameEndTime, team0Score, team1Score);
        }
        else
        {
            photonView.RPC("RpcSetupNewJoinerGameTime", a_newPlayer, gameEndTime);
        }
    }

    /// <summary>
    /// Both entry points defer the work to coroutines, because the joiner's local player may not
    /// exist yet.
    /// </summary>
    [PunRPC]
    private void RpcSetupNewJoinerGameTime(double a_endTime)
    {
        delayedSetupNewJoinerGameTime = StartCoroutine(DelayedRpcSetupNewJoinerGameTime(a_endTime));
    }

    [PunRPC]
    private void RpcSetupNewJoinerGameTimeAndTeamScores(double a_endTime, int a_team0Score, int a_team1Score)
    {
        delayedSetupNewJoinerGameTime = StartCoroutine(DelayedRpcSetupNewJoinerGameTime(a_endTime));

        StartCoroutine(DelayedSetupNewJoinerTeamScores(a_team0Score, a_team1Score));
    }

    /// <summary>
    /// Waits until the local player has a team and has spawned, since the mapping to own or other
    /// score depends on the team.
    /// </summary>
    private IEnumerator DelayedSetupNewJoinerTeamScores(int a_team0Score, int a_team1Score)
    {
        while (PlayerController.localInstance == null ||
            PlayerController.localInstance.team == -1 ||
            !PlayerController.localInstance.hasSpawnedFirstPlayer)
        {
            yield return null;
        }

        if (PlayerController.localInstance.team == 0)
        {
            HUDScoreboard.instance.ownTeamsScore = a_team0Score;
            HUDScoreboard.instance.otherTeamsScore = a_team1Score;
        }
        else
        {
            HUDScoreboard.instance.ownTeamsScore = a_team1Score;
            HUDScoreboard.instance.otherTeamsScore = a_team0Score;
        }
    }

    private IEnumerator DelayedRpcSetupNewJoinerGameTime(double a_endTime)
    {
        // The team check applies only in team modes; free-for-all joiners wait only for
        // GameModeManager and their first spawn.
        while (PlayerController.localInstance == null || 
            !GameModeManager.instance || 
            (GameModeManager.instance.teamsEnabled && PlayerController.localInstance.team == -1) || 
            !PlayerController.localInstance.hasSpawnedFirstPlayer) // need to wait for local player to be spawned too
        {
            yield return null;
        }

        // Moves a waiting client into PreGame so Update's threshold checks can start moving it
        // forward.
        if (!PhotonNetwork.isMasterClient && gameState == GameStates.ClientWaitingForTime)
        {
            gameState = GameStates.PreGame;
        }

        // Passing true makes the internal method store the time instead of restarting this same
        // coroutine.
        RpcSetGameEndTimeInternal(a_endTime, true);
        RefreshGameTimeLeft();

        // Still in pregame: show the pregame UI and let Update advance. Otherwise go straight to
        // Countdown, skipping the per-player resets, and call Update at once so a joiner already
        // past the countdown reaches Gameplay on this frame.
        if (gameTimeLeft > gameDurationWithCountdown)
        {
            UIPlayerSkills.Instance.SetPreGame(true);
            PregameDisplayUI.instance.SetShown(true);
        }
        else
        {
            PreGameHasEnded(true);
            Update();
        }
    }

    public void ResyncGameTimeAcrossNetwork()
    {
        photonView.RPC("RpcSetGameEndTime", PhotonTargets.All, gameEndTime);
    }

    [PunRPC]
    private void RpcSetGameEndTime(double a_endTime)
    {
        RpcSetGameEndTimeInternal(a_endTime);
    }

    private void RpcSetGameEndTimeInternal(double a_endTime, bool a_comingFromCoroutine = false)
    {
        // While a late-join coroutine is still waiting, a newer end time replaces the one it
        // holds, so the time is never applied before the local player spawns.
        if (delayedSetupNewJoinerGameTime != null && gameState == GameStates.ClientWaitingForTime && !a_comingFromCoroutine)
        {
            StopCoroutine(delayedSetupNewJoinerGameTime);
            delayedSetupNewJoinerGameTime = StartCoroutine(DelayedRpcSetupNewJoinerGameTime(a_endTime));
        }
        else
        {
            gameEndTime = a_endTime;

            // An end time past the wrap point is stored reduced by the period and flagged so that
            // RefreshGameTimeLeft can undo this.
            gameTimeWrapsAround = gameEndTime > Global.MAX_PHOTON_TIME;
            if (gameTimeWrapsAround)
            {
                gameEndTime = gameEndTime - Global.MAX_PHOTON_TIME;
            }
        }
    }

    /// <summary>
    /// Puts the end time exactly at the almost-ended threshold; truncation makes gameTimeLeft fall
    /// to it, so the next Update leaves PreGame.
    /// </summary>
    public void MasterClientSkipToPregameNearlyEnded()
    {
        RpcSetGameEndTime(PhotonNetwork.time + gameDurationWithCountdownAndPreGameAlmostEndedCountdown);
        ResyncGameTimeAcrossNetwork();
    }

    public void MasterClientEndPreGameNow()
    {
        // From PreGame this takes two Updates, one per state, to reach Countdown, because the
        // switch allows one transition per frame.
        RpcSetGameEndTime(PhotonNetwork.time + gameDurationWithCountdown);
        ResyncGameTimeAcrossNetwork();
    }

    #endregion

    #region State Callbacks

    /// <summary>
    /// a_lateJoinerSkippedPregame skips the player and bot resets and the pickup hiding, which
    /// matter only to clients that lived through the pregame.
    /// </summary>
    public void PreGameHasEnded(bool a_lateJoinerSkippedPregame = false)
    {
        gameState = GameStates.Countdown;

        // Stop new people connecting
        if (PhotonNetwork.room != null && !PhotonNetwork.offlineMode)
        {
            PhotonNetwork.room.IsVisible = false;
            PhotonNetwork.room.IsOpen = false;
        }

        if(PhotonNetwork.isMasterClient)
        {
            // Only the master spawns the initial XP pips and pickups.
            NPCSpawner.instance.SpawnInitialXPPips();
            for (int i = 0; i < PickupSpawner.instances.Count; i++)
            {
                PickupSpawner.instances[i].InitialSpawnPickups();
            }
        }

        if(!a_lateJoinerSkippedPregame)
        {
            if (PlayerController.localInstance)
            {
                PlayerController.localInstance.ResetFromPregameFinishedOwningPlayer();
            }

            if (PhotonNetwork.isMasterClient && Controller.instances != null)
            {
                for (int i = 0; i < Controller.instances.Count; i++)
                {
                    if (Controller.instances[i].isBot)
                    {
                        Controller.instances[i].ResetFromPregameFinishedOwningPlayer();
                    }
                }
            }

            if (Controller.instances != null)
            {
                for (int i = 0; i < Controller.instances.Count; i++)
                {
                    Controller.instances[i].ResetFromPregameFinishedAll();
                }
            }

            if (!PhotonNetwork.isMasterClient)
            {
                // Non-master clients disable every Pickup object found in the scene.
                Pickup[] pickups = FindObjectsOfType<Pickup>();
                for (int i = 0; i < pickups.Length; i++)
                {
                    pickups[i].gameObject.SetActive(false);
                }
            }
        }
        
        GameTimer.instance.OnPregameEnded();

        AchievementManager.OnGameStarted();

        switch (GameModeManager.instance.gameMode)
        {
            case GameModeManager.GameMode.TEAM_5V5:
                // The stat is added before it is read below, so a player's first game in a mode
                // reads 1 and triggers the first-time events.
                PlayerProfile.AddStat(PlayerProfile.Stats.Games5v5, 1);
                break;
            case GameModeManager.GameMode.FREE_FOR_ALL:
                PlayerProfile.AddStat(PlayerProfile.Stats.GamesFFA, 1);
                break;
        }

        PlayerProfile.SyncToPlayfab();
        int gamesFFA = PlayerProfile.GetStat(PlayerProfile.Stats.GamesFFA, 0);
        int games5v5 = PlayerProfile.GetStat(PlayerProfile.Stats.Games5v5, 0);

        switch (GameModeManager.instance.gameMode)
        {
            case GameModeManager.GameMode.TEAM_5V5:

                PlayfabManager.instance.LogEvent(StaticStrings.AnalyticEvents.played5v5, new KeyValuePair<string, object>(StaticStrings.AnalyticParameters.gamesPlayed5v5, games5v5), new KeyValuePair<string, object>(StaticStrings.AnalyticParameters.gamesPlayedFFA, gamesFFA));

                if(games5v5 == 1)
                {
                    PlayfabManager.instance.LogEvent(StaticStrings.AnalyticEvents.firstTimePlayed5v5, new KeyValuePair<string, object>(StaticStrings.AnalyticParameters.gamesPlayed5v5, games5v5), new KeyValuePair<string, object>(StaticStrings.AnalyticParameters.gamesPlayedFFA, gamesFFA));

                    if(gamesFFA > 0)
                    {
                        PlayfabManager.instance.LogEvent(StaticStrings.AnalyticEvents.firstTimePlayed5v5AndFFA, new KeyValuePair<string, object>(StaticStrings.AnalyticParameters.gamesPlayed5v5, games5v5), new KeyValuePair<string, object>(StaticStrings.AnalyticParameters.gamesPlayedFFA, gamesFFA));
                    }
                }

                break;
            case GameModeManager.GameMode.FREE_FOR_ALL:

                PlayfabManager.instance.LogEvent(StaticStrings.AnalyticEvents.playedFFA, new KeyValuePair<string, object>(StaticStrings.AnalyticParameters.gamesPlayed5v5, games5v5), new KeyValuePair<string, object>(StaticStrings.AnalyticParameters.gamesPlayedFFA, gamesFFA));

                if(gamesFFA == 1)
                {
                    PlayfabManager.instance.LogEvent(StaticStrings.AnalyticEvents.firstTimePlayedFFA, new KeyValuePair<string, object>(StaticStrings.AnalyticParameters.gamesPlayed5v5, games5v5), new KeyValuePair<string, object>(StaticStrings.AnalyticParameters.gamesPlayedFFA, gamesFFA));

                    if(games5v5 > 0)
                    {
                        PlayfabManager.instance.LogEvent(StaticStrings.AnalyticEvents.firstTimePlayed5v5AndFFA, new KeyValuePair<string, object>(StaticStrings.AnalyticParameters.gamesPlayed5v5, games5v5), new KeyValuePair<string, object>(StaticStrings.AnalyticParameters.gamesPlayedFFA, gamesFFA));
                    }
                }
               
                break;
        }

        switch(PlayfabManager.instance.loginType)
        {
            case PlayfabManager.PlayfabLoginType.ANONYMOUS:

                PlayfabManager.instance.LogEvent(StaticStrings.AnalyticEvents.playWithGuestAccount);
                break;
            case PlayfabManager.PlayfabLoginType.RECOVERABLE:

                PlayfabManager.instance.LogEvent(StaticStrings.AnalyticEvents.playWithMakeAccount);
                break;
        }

        UIPlayerSkills.Instance.SetPreGame(false);
        if (PregameDisplayUI.instance != null)
        {
            PregameDisplayUI.instance.SetShown(false);
        }

        // Without teams, movement and gameplay HUD stay off through the countdown; CountdownEnded
        // turns both back on.
        if (!GameModeManager.instance.teamsEnabled)
        {
            Controller.SetAllPlayersMovementLocked(true);
            HUDManager.instance.SetGameplayElementsEnabled(false, true);
        }
    }

    public void CountdownEnded()
    {
        gameState = GameStates.Gameplay;

        GameTimer.instance.OnCountdownEnded();
        Controller.SetAllPlayersMovementLocked(false);
        HUDManager.instance.SetGameplayElementsEnabled(true, true);

        if (PickupSpawner.instances != null)
        {
            for (int i = 0; i < PickupSpawner.instances.Count; i++)
            {
                PickupSpawner.instances[i].OnCountdownEnded();
            }
        }

        if (GameModeManager.instance.teamsEnabled)
        {
            // Team modes start the periodic score resync only once play begins.
            StartCoroutine(ResyncTeamScoresOverTime());
        }
    }

    [PunRPC]
    public void GameEnded()
    {
        // Called locally
        gameEndTime = 0;
        // Zeroing gameEndTime stops Update refreshing the time, so gameTimeLeft stays 0 and the
        // state stays EOR.
        gameTimeLeft = 0;
        gameState = GameStates.EOR;

        GameTimer.instance.Disable();

        BotManager.instance.DisableAllBots();

        PlayerController.localInstance.SetMovementLocked(true);
        PlayerController.localInstance.CancelledChargedAttack();

        HUDManager.instance.ShowGamePreEndedScreen();

        if(VirtualStick.weaponAimInstance)
        {
            VirtualStick.weaponAimInstance.FingerReleased();
        }

        if(VirtualStick.controlInstance)
        {
            VirtualStick.controlInstance.FingerReleased();
        }

        if (SpawnedAbility.instances != null)
        {
            for (int i = 0; i < SpawnedAbility.instances.Count; i++)
            {
                if (SpawnedAbility.instances[i])
                {
                    SpawnedAbility.instances[i].gameObject.SetActive(false);
                }
            }
        }

		if (Hook.instances != null)
		{
			for (int i = 0; i < Hook.instances.Count; i++)
			{
				if (Hook.instances[i])
				{
					Hook.instances[i].gameObject.SetActive(false);
				}
			}
		}

        if (Fireball.instances != null)
        {
            for (int i = 0; i < Fireball.instances.Count; i++)
            {
                if (Fireball.instances[i])
                {
                    Fireball.instances[i].gameObject.SetActive(false);
                }
            }
        }

        if (PhotonNetwork.isMasterClient)
        {
            if (GameModeManager.instance.teamsEnabled)
            {
                // The master pushes final scores so every client ends on the same numbers.
                SyncTeamScores();
            }

            // A failure to close the room is caught and only logged, so the rest of the end
            // sequence has already run.
            try
            {
                PhotonNetwork.room.IsOpen = false;
            }
            catch (System.Exception)
            {
                Debug.Log("Could not close room, likely a single player game");
            }
        }
    }

    [PunRPC]
    public void KickAllPlayers()
    {
        // Each client that receives this RPC disconnects itself.
        PhotonNetworkManager.instance.Disconnect();
    }

    #endregion
    
    #region Team Scoring

    [PunRPC]
    public void RpcSyncTeamScores(int a_team0Score, int a_team1Score)
    {
        // Inverse of the mapping in SyncTeamScores: absolute team scores become own and other by
        // the local team; any team other than 0 counts as team 1.
        if (PlayerController.localInstance.team == 0)
        {
            HUDScoreboard.instance.ownTeamsScore = a_team0Score;
            HUDScoreboard.instance.otherTeamsScore = a_team1Score;
        }
        else
        {
            HUDScoreboard.instance.ownTeamsScore = a_team1Score;
            HUDScoreboard.instance.otherTeamsScore = a_team0Score;
        }
    }

    private void SyncTeamScores()
    {
        int team0Score, team1Score;
        if (PlayerController.localInstance.team == 0)
        {
            team0Score = HUDScoreboard.instance.ownTeamsScore;
            team1Score = HUDScoreboard.instance.otherTeamsScore;
        }
        else
        {
            team0Score = HUDScoreboard.instance.otherTeamsScore;
            team1Score = HUDScoreboard.instance.ownTeamsScore;
        }

        // Sent to others only, since the master's own HUD already holds these scores.
        photonView.RPC("RpcSyncTeamScores", PhotonTargets.Others, team0Score, team1Score);
    }

    private IEnumerator ResyncTeamScoresOverTime()
    {
        while (true)
        {
            // Mastership is checked each tick, so whichever client is master at that moment sends
            // the scores, including after a migration.
            yield return new WaitForSeconds(SYNC_TEAM_SCORE_FREQUENCY);

            if (isGameEnded)
            {
                yield break;
            }

            if (PhotonNetwork.isMasterClient)
            {
                SyncTeamScores();
            }
        }
    }

    public void SetTimerToTutorialStart()
    {
        // Sets the end time directly, then derives the play duration from it with a fixed 3-second
        // pregame; the resync below runs RpcSetGameEndTime on every client, including this one.
        gameEndTime = PhotonNetwork.time + Variables.GetFloat("GameTimeTutorial");
        SetGameDuration((int)(gameEndTime - PhotonNetwork.time), 3);
        ResyncGameTimeAcrossNetwork();
        tutorialTimerStarted = true;
    }
    #endregion

    /// <summary>
    /// Empty, so nothing is streamed; all of this class's syncing goes through RPCs.
    /// </summary>
    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
    }
}
