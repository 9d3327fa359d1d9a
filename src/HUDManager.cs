/*
 * Runs the in-match HUD as a single scene-wide instance, switching the controls, gameplay buttons,
 * pause window, death popup and end-of-game popups on and off as the match moves through play,
 * death, respawn, game end and quit. Death is shown through a delayed coroutine whose handle is
 * kept so that Respawn can cancel it. Pausing and the popups also switch audio snapshots, and
 * pausing freezes time only in offline mode. Quitting records end-of-game results or achievements,
 * unless in the tutorial, before leaving the match and logging an early quit.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class HUDManager : MonoBehaviour
{
    public static HUDManager instance;

    [Header("Hierarchy")]
    public Transform spawnContainer;
    [SerializeField]
    private GameObject playerControlsHierarchy;
    public DeathPopup deathPopup;
    [SerializeField]
    private GameEndedPopup gameEndedPopup;
    public GameObject gameplayButtonsHierarchy;
    [SerializeField]
    private CanvasGroup gameplayButtonsCanvasGroup;
    public GameObject attackButtonHierarchy;
    public GameObject ability1ButtonHierarchy;
    public GameObject ability2ButtonHierarchy;
    public GameObject pickupButtonHierarchy;
    [SerializeField]
    private GameObject pauseWindowHeirarchy;
    [SerializeField]
    private Button pauseButton;
    public HostIcon hostIcon;
    [SerializeField]
    private GameTimer gameTimer;
    public KillStreakPopup killStreakPopup;
    public GameObject skillsDisplay;
    public TeamFeed teamFeed;
    public DialoguePopup dialoguePopup;

    [Header("Prefabs")]
    public GameObject statsBarOwnPlayer;
    public GameObject statsBarBot;
    public GameObject statsBarOtherPlayer;

    internal bool paused = false;
    /// <summary>
    /// Handle of the pending death-screen coroutine, kept so Respawn can stop it before it fires.
    /// </summary>
    internal Coroutine delayedShowDeathScreen = null;
    /// <summary>
    /// Mirrors the interactable state last given to the gameplay button canvas group.
    /// </summary>
    internal bool buttonsEnabled = true;

    private void Awake()
    {
        // A second HUDManager in the scene throws here rather than replacing the static instance.
        if (instance != null)
        {
            throw new UnityException("Singleton instance already exists");
        }
        instance = this;
    }

    /// <summary>
    /// Each enable resets the HUD to its in-play state: controls and timer shown, death and
    /// game-ended popups hidden.
    /// </summary>
    private void OnEnable()
    {
        playerControlsHierarchy.SetActive(true);

        if (deathPopup != null)
        {
            deathPopup.gameObject.SetActive(false);
        }

        if (gameEndedPopup != null)
        {
            gameEndedPopup.gameObject.SetActive(false);
        }

        gameTimer.gameObject.SetActive(true);
    }

    public void PauseGame(bool a_paused)
    {
        paused = a_paused;
        pauseWindowHeirarchy.SetActive(paused);

        // Time is frozen only offline; online, the pause window opens but the game keeps running.
        if (PhotonNetwork.offlineMode)
        {
            Time.timeScale = a_paused ? 0 : 1;
        }

        if (a_paused)
        {
            AudioSnapshotManager.instance.paused.TransitionTo(0.5f);
        }
        else
        {
            AudioSnapshotManager.instance.normal.TransitionTo(0f);
        }
    }

    public void ShowDeathScreen(Controller a_killer)
    {
        // The handle is stored so Respawn can cancel a death screen that has not yet appeared.
        delayedShowDeathScreen = StartCoroutine(DelayedShowDeathScreen(a_killer));
    }

    private IEnumerator DelayedShowDeathScreen(Controller a_killer)
    {
        yield return new WaitForSeconds(deathPopup.popupDelay);

        // If the game-ended popup is already showing when the delay ends, the death screen is
        // skipped so it does not cover the results.
        if (gameEndedPopup == null || !gameEndedPopup.gameObject.activeSelf)
        {
            gameplayButtonsHierarchy.SetActive(false);
            playerControlsHierarchy.SetActive(false);
            // Buttons are set back to full alpha and interactable so they are usable again once
            // the player respawns.
            SetButtonsEnabled(true);
            deathPopup.Populate(a_killer);
            deathPopup.SetRespawnTimeRemaining(PlayerController.localInstance.currentStats.respawnTime);
            deathPopup.gameObject.SetActive(true);
            AudioSnapshotManager.instance.killed.TransitionTo(0.5f);
        }
    }

    public void SetGameplayElementsEnabled(bool a_enable, bool a_setButtonsToo = true)
    {
        pauseButton.enabled = a_enable;
        playerControlsHierarchy.SetActive(a_enable);
        if (a_setButtonsToo)
        {
            SetButtonsEnabled(a_enable);
        }

        // Turning gameplay off also unpauses, which closes the pause window and, offline, restores
        // the time scale.
        if (!a_enable)
        {
            PauseGame(false);
        }
    }

    public void SetButtonsEnabled(bool a_enable)
    {
        buttonsEnabled = a_enable;
        gameplayButtonsCanvasGroup.interactable = a_enable;
        gameplayButtonsCanvasGroup.alpha = a_enable ? 1 : Global.settings.disabledButtonAlpha;
    }

    /// <summary>
    /// Runs when the match first ends: stats and profile updates are skipped in the tutorial, and
    /// the pause button, death popup and pause window are shut before the pre-end popup takes over.
    /// </summary>
    public void ShowGamePreEndedScreen()
    {
        bool isInTutorial = GameModeManager.instance.inTutorial;

        // Update stats
        if (!isInTutorial)
        {
            gameEndedPopup.SetPlayerData();
        }

        pauseButton.enabled = false;
        deathPopup.gameObject.SetActive(false);
        pauseWindowHeirarchy.SetActive(false);

        // Send end-of-game data
        if (!isInTutorial)
        {
            PlayerProfile.EndOfGameUpdate(true);
        }

        GamePreEndedPopup.instance.OnGameEnded();
        AudioSnapshotManager.instance.killed.TransitionTo(0.5f);
    }

    /// <summary>
    /// Shows the final results, turning off all gameplay controls and buttons, which also unpauses.
    /// </summary>
    public void ShowGameEndedScreen()
    {
        SetGameplayElementsEnabled(false);
        deathPopup.gameObject.SetActive(false);
        pauseWindowHeirarchy.SetActive(false);
        gameEndedPopup.Populate();
        gameEndedPopup.gameObject.SetActive(true);
    }

    public void Respawn()
    {
        // Stopping the pending coroutine keeps a late death screen from opening after the player
        // has already respawned.
        if (delayedShowDeathScreen != null)
        {
            StopCoroutine(delayedShowDeathScreen);
        }

        playerControlsHierarchy.SetActive(true);
        gameplayButtonsHierarchy.SetActive(true);

        if (deathPopup)
        {
            deathPopup.gameObject.SetActive(false);
        }

        if (gameEndedPopup)
        {
            gameEndedPopup.gameObject.SetActive(false);
        }

        RespawnManager.instance.Respawn(PlayerController.localInstance);
        AudioSnapshotManager.instance.normal.TransitionTo(0.1f);
    }

    public void QuitToMenu()
    {
        // The time scale is reset first because an offline pause may have left it at 0.
        Time.timeScale = 1f;
        AudioSnapshotManager.instance.normal.TransitionTo(0.1f);

        // A visible game-ended popup means the match finished; otherwise the player is leaving
        // early.
        bool gameEnded = false;
        if (gameEndedPopup)
        {
            gameEnded = gameEndedPopup.gameObject.activeSelf;
        }

        // In case player quits before the game ends
        if (!GameModeManager.instance.inTutorial)
        {
            if (gameEnded)
            {
                // Check for achievement related stuff
                bool playerWon = (!GameModeManager.instance.teamsEnabled && HUDScoreboard.instance.entries[PlayerController.localInstance.PlayerId].position == 0) ||
                    (GameModeManager.instance.teamsEnabled && HUDScoreboard.instance.ownTeamsScore > HUDScoreboard.instance.otherTeamsScore);
                AchievementManager.OnGameComplete(playerWon);
            }
            else
            {
                PlayerProfile.EndOfGameUpdate(false);
            }
        }

        // Offline matches leave offline mode and load the menu scene directly; online ones
        // disconnect through the network manager.
        if (PhotonNetwork.offlineMode)
        {
            PhotonNetwork.offlineMode = false;
            UnityEngine.SceneManagement.SceneManager.LoadScene("Menu");
        }
        else
        {
            PhotonNetworkManager.instance.Disconnect();
        }

        gameTimer.enabled = false;

        LogQuitEvent();
    }

    /// <summary>
    /// Logs an analytics event only when the match is still running, and only for 5v5 and
    /// free-for-all; other modes log nothing.
    /// </summary>
    private void LogQuitEvent()
    {
        if (PhotonGameController.instance.isGameEnded)  // Log these events only when players quit before the game ends
        {
            return;
        }

        switch (GameModeManager.instance.gameMode)
        {
            case GameModeManager.GameMode.TEAM_5V5:
                PlayfabManager.instance.LogEvent(StaticStrings.AnalyticEvents.quitFrom5v5);
                break;
            case GameModeManager.GameMode.FREE_FOR_ALL:
                PlayfabManager.instance.LogEvent(StaticStrings.AnalyticEvents.quitFromFFA);
                break;
        }
    }

    /// <summary>
    /// Also records an early quit when the application closes during a match.
    /// </summary>
    private void OnApplicationQuit()
    {
        LogQuitEvent();
    }
}
