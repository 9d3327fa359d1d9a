/*
 * Runs the main menu screen: it starts or cancels matchmaking, handles the tutorial first-run
 * screens, the player name, the connection-type toggle and the game-mode help popups. Awake picks
 * between two startup paths by tutorial state. In the chest path it trims OptionButtons from the
 * main menu panel's show list and restores it later from a coroutine. Both paths enable the
 * Currency screen, and OptionButtons too on the normal path, a couple of frames after startup.
 * PlayGame locks the canvas group and StopNetworkDiscovery unlocks it, so each started search must
 * end with that call to make the menu usable again. The static instance and playedGameBefore are
 * shared with other code.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Menu : MonoBehaviour
{
    [Header("Region Selection")]
    [SerializeField]
    private GameObject autoConnectionText;
    [SerializeField]
    private GameObject chinaConnectionText;

    [Header("Game Mode Help")]
    [SerializeField]
    private Sprite gameModeIcon2v2;
    [SerializeField]
    private Sprite gameModeIcon5v5;
    [SerializeField]
    private Sprite gameModeIconFFA;

    [Header("FTUE")]
    public GameObject force5v5FTUE;
    [SerializeField]
    private int force5v5DialogueIndex;
    public GameObject switchToEquipFTUE;

    private CanvasGroup canvasGroup;
    /// <summary>
    /// Set in Awake, so it points at whichever Menu woke last and is only usable after that.
    /// </summary>
    public static Menu instance;

    /// <summary>
    /// Static, so its value outlasts this component; when true, Start cancels any running search
    /// and restores the menu state.
    /// </summary>
    public static bool playedGameBefore = false;
    internal bool connectionAuto = true;

    private void Awake()
    {
        // Disable multi-touch as only single touch should be used in this game.
        Input.multiTouchEnabled = false;

        instance = this;

        canvasGroup = GetComponent<CanvasGroup>();
        // Hidden at startup to match connectionAuto starting true; the auto text keeps whatever
        // state it has in the scene.
        chinaConnectionText.SetActive(false);

        if (PlayerProfile.GetIsInTutorialState(PlayerProfile.TutorialStates.HasPlayedTutorialButNotClaimedChest))
        {
            // Need to remove OptionsButtons from the OtherPanelsToShow as this enables them on Awake, but the main menu is
            // pushed out-of-screen hiding the options buttons. However, when the chest is claimed are OtherPanelsToShow are
            // used to enable OptionsButtons again.
            Panel panel = PanelManager.Instance.panels[2];
            // The array has a fixed length, so it is copied into a list to remove the entry and
            // then replaced as a whole.
            List<PanelID> mainMenuPanelsToShow = new List<PanelID>(panel.otherPanelsToShow);
            if (mainMenuPanelsToShow.Contains(PanelID.OptionButtons))
            {
                mainMenuPanelsToShow.Remove(PanelID.OptionButtons);
                panel.otherPanelsToShow = mainMenuPanelsToShow.ToArray();

                // The restore coroutine starts only if the entry was actually removed, so
                // OptionButtons is never added twice.
                StartCoroutine(DelayedResetMainMenuPanelsToShow());
            }

            PanelManager.Instance.EnableScreenInstant(PanelID.Chest);
            PanelManager.Instance.DisableScreenInstant(PanelID.OptionButtons);
            // The chest path enables only Currency later, because OptionButtons must stay hidden
            // until the restored show list brings it back.
            StartCoroutine(DelayedEnableCurrency());
        }
        else
        {
            StartCoroutine(DelayedEnableCurrencyAndProfile());
        }
    }

    private void OnEnable()
    {
        // Started on every enable, so the forced 5v5 dialogue shows again each time the menu
        // returns while the HasEquippedItem state holds.
        StartCoroutine(DelayedShow5v5FTUE());

        // After the fake game, a player without a set nickname is sent straight to the SetNickName
        // screen.
        if (PlayerProfile.GetIsInTutorialState(PlayerProfile.TutorialStates.HasPlayedFakeGame)
         && !PlayfabManager.instance.isSetNickName)
        {
            PanelManager.Instance.EnableScreenInstant(PanelID.SetNickName);
        }
    }

    public IEnumerator DelayedShow5v5FTUE()
    {
        // Delay to allow PanelManager to disable, as CanvasGroup.interactive needed to activate the dialogue popup.
        yield return null;

        if (PlayerProfile.GetIsInTutorialState(PlayerProfile.TutorialStates.HasEquippedItem))
        {
            MenuManager.instance.dialoguePopup.ShowDialogue(force5v5DialogueIndex, false, true, null);
            // Set after the dialogue is shown, so the popup has the flag when it is dismissed.
            MenuManager.instance.dialoguePopup.showForce5v5PopupOnDismiss = true;
        }
    }

    private IEnumerator DelayedResetMainMenuPanelsToShow()
    {
        yield return null;
        // The trimmed list stays in force for two frames before OptionButtons is appended to the
        // end again.
        yield return null;

        // As "OptionButtons" was removed from the MainMenu's otherPanelsToShow on Awake, we need to add it
        // back now the chest is claimed and the MainMenu should appear normally.
        Panel panel = PanelManager.Instance.panels[2];
        List<PanelID> mainMenuPanelsToShow = new List<PanelID>(panel.otherPanelsToShow);
        mainMenuPanelsToShow.Add(PanelID.OptionButtons);
        panel.otherPanelsToShow = mainMenuPanelsToShow.ToArray();
    }

    void Start()
    {
        if (playedGameBefore)
        {
            StopNetworkDiscovery();
        }

        // Reads the same "name" key that OnUpdateName writes, and falls back to an empty name if
        // none was saved.
        PhotonNetwork.playerName = PlayerPrefs.GetString("name", string.Empty);
    }

    private IEnumerator DelayedEnableCurrencyAndProfile()
    {
        yield return null;
        yield return null;

        PanelManager.Instance.EnableScreen(PanelID.Currency);
        PanelManager.Instance.EnableScreen(PanelID.OptionButtons);
    }

    private IEnumerator DelayedEnableCurrency()
    {
        yield return null;
        yield return null;

        PanelManager.Instance.EnableScreen(PanelID.Currency);
    }

    public void OnUpdateName(string a_name)
    {
        // Saves the name locally and applies it to Photon, so the next Start and other readers of
        // "name" get it.
        PlayerPrefs.SetString("name", a_name);
        PhotonNetwork.playerName = a_name;
        // The profile name UI may not exist in the scene, so it is updated only when its instance
        // is set.
        if (ProfileNameUI.instance != null)
        {
            ProfileNameUI.instance.nameText.text = a_name;
        }
    }

    /// <summary>
    /// The order is: stop menu music, reset log data, lock the menu, tell the search screen the
    /// mode, hide the 5v5 FTUE, then start a game. Tutorial state overrides the mode chosen. For
    /// example, PlayFreeForAll in the HasEquippedItem state starts the tutorial game with cancel
    /// disabled, not free-for-all. roomName reaches only the StartOrFindGame branch.
    /// </summary>
    void PlayGame(GameModeManager.GameMode a_gameMode, string roomName = null)
    {
        MusicManager.instance.StopMainMenu();

        LogStashData.Instance.ResetData();

        canvasGroup.interactable = false;
        MenuManager.instance.searchForGameScreen.SetGameMode(a_gameMode);
        force5v5FTUE.SetActive(false);

        if (PlayerProfile.GetIsInTutorialState(PlayerProfile.TutorialStates.HasEquippedItem))
        {
            MenuManager.instance.searchForGameScreen.DisableCancelButton();
            PhotonNetworkManager.instance.StartTutorialGame(true, true);
            PlayfabManager.instance.LogEvent(StaticStrings.AnalyticEvents.tutorialStart5v5);
        }
        else if (a_gameMode == GameModeManager.GameMode.OFFLINE_BOTS)
        {
            PhotonNetworkManager.instance.StartSinglePlayerGame();
        }
        else
        {
            PhotonNetworkManager.instance.StartOrFindGame(a_gameMode, roomName);
        }
    }

    public void PlayFreeForAll()
    {
        PlayGame(GameModeManager.GameMode.FREE_FOR_ALL);
    }

    public void Play2v2()
    {
        PlayGame(GameModeManager.GameMode.TEAM_2V2);
    }

    public void Play5v5()
    {
        PlayGame(GameModeManager.GameMode.TEAM_5V5);
    }

    public void PlayOffline()
    {
        PlayGame(GameModeManager.GameMode.OFFLINE_BOTS);
    }

    /// <summary>
    /// Skips PlayGame, so the menu stays interactable, the music keeps playing and no game mode is
    /// set on the search screen.
    /// </summary>
    public void PlayTutorial()
    {
        PhotonNetworkManager.instance.StartTutorialGame(false, false);
    }

    public void JoinFriendsRoom(string roomName)
    {
        // Always asks for 5v5 with the given room name, but the tutorial branch in PlayGame still
        // takes precedence.
        PlayGame(GameModeManager.GameMode.TEAM_5V5, roomName);
    }

    /// <summary>
    /// Undoes the lock from PlayGame, cancels the search and restarts the main menu music.
    /// </summary>
    public void StopNetworkDiscovery()
    {
        canvasGroup.interactable = true;
        PhotonNetworkManager.instance.CancelFindingGame();

        MusicManager.instance.MusicMainMenu();
    }

    public void ChangeConnectionType()
    {
        connectionAuto = !connectionAuto;

        chinaConnectionText.SetActive(!connectionAuto);
        autoConnectionText.SetActive(connectionAuto);
    }

    public void ShowGameModeHelp(string a_title, string a_message, Sprite a_icon)
    {
        // Uses the WithImage popup layout with an empty fourth text argument and no callbacks.
        var options = new PopupMessageBase.PopupInfo(a_title, a_icon, a_message, string.Empty, PopupWindowContainer.PopupIDs.WithImage, null, null);
        MenuManager.instance.popupController.PopupOrQueue(options, true);
    }

    public void ShowGameModeHelp2v2()
    {
        ShowGameModeHelp("ABOUT 2V2 MODE", "THIS IS A TEAM MODE. GRAB THE GOLDEN PIP AND HOLD ONTO IT FOR AS LONG AS YOU CAN, TO KEEP YOUR TEAM'S SCORE INCREASING!", gameModeIcon2v2);
    }

    public void ShowGameModeHelp5v5()
    {
        ShowGameModeHelp("ABOUT 5V5 MODE", "THIS IS A TEAM MODE. GRAB THE GOLDEN PIP AND HOLD ONTO IT FOR AS LONG AS YOU CAN, TO KEEP YOUR TEAM'S SCORE INCREASING!", gameModeIcon5v5);
    }

    public void ShowGameModeHelpFFA()
    {
        ShowGameModeHelp("ABOUT FREE-FOR-ALL MODE", "IT'S EVERY BLOB FOR THEMSELVES IN THIS ACTION-PACKED MODE. COLLECT PIPS AND KILL OTHER PLAYERS TO INCREASE YOUR SCORE, LEVEL AND SIZE UNTIL THE TIMER RUNS OUT!", gameModeIconFFA);
    }

    public void ShowGameModeHelpOffline()
    {
        // Passes a null icon, so this popup shows no mode image.
        ShowGameModeHelp("ABOUT OFFLINE MODE", "THIS IS A DEBUG-ONLY TEST MODE FOR PLAYING OFFLINE AGAINST BOTS, AND WILL NOT BE IN THE FINAL GAME.", null);
    }
}
