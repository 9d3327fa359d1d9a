/*
 * Runs online matchmaking and room lifecycle over Photon PUN as a single instance that survives
 * scene loads. StartOrFindGame either connects first, fetching a custom auth token through
 * PlayfabManager when none is held, or goes straight to joining; OnConnectedToMaster then starts
 * the join. Random joins query an SQL lobby by Elo (C0), mode (C1) and free team slots (C2). Each
 * failed attempt widens the Elo range and retries on a coroutine until hostTime passes, then a
 * room is hosted instead. Creating a room loads the scene for lastMode, and joining one assigns a
 * team and republishes C2; lastMode, isSearchingForGame, joinTime/hostTime and
 * currentSearchEloRange are the state these steps share.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PhotonNetworkManager : MonoBehaviour, IPunCallbacks
{
	public PhotonLogLevel logLevel;

    // Hosting Players
    [SerializeField]
	private PlayersPerMode[] playersPerMode;
	/// <summary>
	/// Built once in Awake from playersPerMode; every later maxPlayersPerRoom lookup indexes it by
	/// lastMode and throws KeyNotFoundException for a mode that wasn't configured.
	/// </summary>
	internal Dictionary<GameModeManager.GameMode, PlayersPerModeWithoutMode> playersPerModeSorted;

	//the version of the game
    private const string deviceGameVersion = "NotEditor";//using in real device when run game

    //if this is true, then we will automatically join a game.
    [NonSerialized]
	public bool isSearchingForGame;

	/// <summary>
	/// Mode of the current or last search; it picks the scene to load, the capacity lookups and the
	/// C1 value used for matching and hosting.
	/// </summary>
	[NonSerialized]
	public GameModeManager.GameMode lastMode;

	//singleton instance
	public static PhotonNetworkManager instance;

#pragma warning disable 649
    //scene names
    [SerializeField]
	private string room2v2;
	[SerializeField]
	private string room5v5;
	[SerializeField]
	private string roomFFA;
	[SerializeField]
	private string roomTutorial;
	[SerializeField]
	private string room5v5Tutorial;
#pragma warning restore 649

    /// <summary>
    /// Absolute Time.time deadlines set by StartOrFindGame: random joins wait until joinTime, and a
    /// failed random join only hosts once Time.time is past hostTime.
    /// </summary>
    private float hostTime, joinTime;
	//save this to un-yield in one go instead of having to create new objects
	private WaitForSeconds delayedJoinRandomGameWait;
	/// <summary>
	/// Created lazily on first need and then reused, so the minimum-search delay is read from
	/// Variables only once per lifetime.
	/// </summary>
	private WaitForSeconds minJoinRandomGameWait;

	/// <summary>
	/// Half-width of the accepted Elo window; reset when a search starts and grown by each delayed
	/// retry.
	/// </summary>
	private int currentSearchEloRange;

	/// <summary>
	/// Start of the current search; OnJoinedRoom subtracts it to log how long matchmaking took.
	/// </summary>
	private DateTime beginSearchiTime;

	/// <summary>
	/// When empty, ConnetToMaster requests a token instead of connecting.
	/// </summary>
	public string PhotonCustomAuthenticationToken;

	/// <summary>
	/// Room name of the last JoinRoom call, or null/empty when the join was random.
	/// </summary>
	private string m_FriendRoom;
    private static Action wm;

    /// <summary>
    /// The first instance claims the static slot; any later copy, such as one in a reloaded scene,
    /// destroys itself before touching shared state.
    /// </summary>
    void Awake()
	{
		//singleton
		if (instance != null)
		{
			Destroy(gameObject);
			return;
		}
		instance = this;

		DontDestroyOnLoad(gameObject);

		delayedJoinRandomGameWait = new WaitForSeconds(1f);

		playersPerModeSorted = new Dictionary<GameModeManager.GameMode, PlayersPerModeWithoutMode>();
		// Dictionary.Add throws ArgumentException if two inspector entries share the same mode.
		for (int i = 0; i < playersPerMode.Length; i++)
		{
			playersPerModeSorted.Add(playersPerMode[i].mode, new PlayersPerModeWithoutMode(playersPerMode[i].minPlayersPerRoom, playersPerMode[i].maxPlayersPerRoom));
		}

		PhotonNetwork.logLevel = logLevel;
		// No lobby is joined on connect; the random join and the hosted room name their SQL lobby
		// explicitly.
		PhotonNetwork.autoJoinLobby = false;
		// With scene sync on, PhotonNetwork.LoadLevel on the master client also moves every other
		// client in the room to that scene.
		PhotonNetwork.automaticallySyncScene = true;
		PhotonNetwork.BackgroundTimeout = 0.2f;
	}

	public void Disconnect()
	{
		PhotonNetwork.LeaveRoom();
	}

	/// <summary>
	/// Starts or finds a game for the given mode
	/// </summary>
	/// <param name="a_mode">A mode.</param>
	/// <param name="roomName">A room name to join, or null to join a random game.</param>
	public void StartOrFindGame(GameModeManager.GameMode a_mode, string roomName = null)
	{
		// Restart the search clock and the status shown to chat before any network work begins.
		beginSearchiTime = DateTime.UtcNow;

		ChatManager.Instance.UpdateClientStatus(ChatManager.UserStatus.GAMING);

		//need to update title data
		PlayfabManager.instance.UpdateTitleDataIfNecessary();
		PhotonNetwork.offlineMode = false;
		lastMode = a_mode;

		//set the min/max wait time. 
		joinTime = Time.time + Variables.GetFloat("MinGameSearchTime");
		hostTime = Time.time + Variables.GetFloat("MaxGameSearchTime");

		// Show the searching panel only if it isn't already up, so calling again mid-search
		// doesn't re-enable it.
		if (!PanelManager.Instance.panels[(int)PanelID.SearchingForGame].gameObject.activeSelf) {
			PanelManager.Instance.EnableScreen(PanelID.SearchingForGame);
		}

		//connect or try to join a random game
		if (!PhotonNetwork.connected)
		{
			// Connecting is asynchronous; OnConnectedToMaster continues the search with a random
			// join once the master server answers.
			ConnetToMaster();
		}
		else
		{
			// An already-connected client skips the callback, so the Elo window has to be reset
			// here instead.
			currentSearchEloRange = Variables.GetInt("StartingAcceptedEloRange");
			//change the room properties to be what we are looking for. 
			JoinRoom (roomName);
		}
		// The connect callback reads this flag, and it only fires after this method returns, so
		// setting it last still counts.
		isSearchingForGame = true;
	}

    /// <summary>
    /// Callback for the token request. Success goes back into ConnetToMaster, which now finds a
    /// token. Failure shows a popup whose Retry requests the token again and whose other choice
    /// returns the UI to the main menu, as OnConnectionFail does.
    /// </summary>
    private void GetPhotonAuthenticationToken(bool success)
    {
        if (success)
            ConnetToMaster();
        else
        {
            var info = new PopupMessageBase.PopupInfo("Error", null, "Connect failed", "Retry"
              , PopupWindowContainer.PopupIDs.Default,
              () =>
              {
                  PlayfabManager.instance.GetPhotonAuthenticationToken(GetPhotonAuthenticationToken);
              }, () =>
              {
                  // Leave friend room if current room has friends invited
                  if (InviteDisplayUI.instance != null)
                      InviteDisplayUI.instance.LeaveRoom();

                  Menu.instance.StopNetworkDiscovery();
                  ChestFadeOut.instance.FadeOutChest(PanelID.MainMenu);
                  UIMainNav.Instance.SetButtonHighlighted(PanelID.MainMenu);

                  PlayfabManager.instance.LogEvent(StaticStrings.AnalyticEvents.quitFromWaitingForPlayers);
                  PanelManager.Instance.DisableScreen(PanelID.SearchingForGame);
              });

            MenuManager.instance.popupController.PopupOrQueue(info);
        }
    }

    /// <summary>
    /// Without a token this only asks PlayfabManager for one and returns; the callback re-enters
    /// this method. The Photon game version is the device prefix plus the bundle version, and
    /// Photon only matches clients that report the same version.
    /// </summary>
    public void ConnetToMaster()
	{
        if (string.IsNullOrEmpty(PhotonCustomAuthenticationToken))
        {
            PlayfabManager.instance.GetPhotonAuthenticationToken(GetPhotonAuthenticationToken);
            return;
        }

        //connect to master server
        AuthenticationValues authenticationValues = new AuthenticationValues { AuthType = CustomAuthenticationType.Custom };

		authenticationValues.UserId = PlayfabManager.instance.UserID;
		authenticationValues.AddAuthParameter("username", PlayfabManager.instance.UserID);
		authenticationValues.AddAuthParameter("token", PhotonCustomAuthenticationToken);

		PhotonNetwork.AuthValues = authenticationValues;
        PhotonNetwork.ConnectUsingSettings(deviceGameVersion + CurrentBundleVersion.Version);
    }

	/// <summary>
	/// The flag is cleared first so that pending DelayedJoinRandomGameWithSettings coroutines stop
	/// retrying when they wake.
	/// </summary>
	public void CancelFindingGame()
	{
		isSearchingForGame = false;
        if (PhotonNetwork.connected || PhotonNetwork.connecting)
        { 
            PhotonNetwork.Disconnect();
        }
    }

	#region PhotonNetworkingMessages

	/// <summary>
	/// Also reached in offline mode, where no matchmaking should run.
	/// </summary>
	public void OnConnectedToMaster()
	{
		Debug.Log("OnConnectedToMaster() was called by PUN");
		if(PhotonNetwork.offlineMode){
			return;
		}

		ExitGames.Client.Photon.Hashtable playerHashTable = PhotonNetwork.player.CustomProperties;
		// Team -1 marks the player as unassigned; GetTeamForSlot and GetMaxSlot count such players
		// as still free to place.
		playerHashTable["team"] = -1;
		PhotonNetwork.player.SetCustomProperties(playerHashTable);
		if (isSearchingForGame) {
			if (!PanelManager.Instance.panels[(int)PanelID.SearchingForGame].gameObject.activeSelf) {
				PanelManager.Instance.EnableScreen(PanelID.SearchingForGame);
			}

			// The callback path always joins randomly with a fresh Elo window, whatever room name
			// was passed to StartOrFindGame.
			currentSearchEloRange = Variables.GetInt("StartingAcceptedEloRange");
			JoinRoom (null);
		}
	}

	/// <summary>
	/// A null or empty name means matchmaking; any other name is a direct join, and its failure
	/// ends in OnPhotonJoinRoomFailed.
	/// </summary>
	private void JoinRoom(string roomName=null)
	{
		m_FriendRoom = roomName;
		if(string.IsNullOrEmpty(roomName))
			JoinRandomGameWithSettings();
		else
		{
			PhotonNetwork.JoinRoom(roomName);
		}
	}

	/// <summary>
	/// Either defers itself or issues a filtered random join. A failure lands in
	/// OnPhotonRandomJoinFailed, which retries through the coroutine or hosts.
	/// </summary>
	private void JoinRandomGameWithSettings(){
		// Too early, or title data is still refreshing: wait the minimum search time and try
		// again. The coroutine also widens the Elo range.
		if (Time.time < joinTime || PlayfabManager.instance.isUpdatingTitleData)
		{
			if (minJoinRandomGameWait == null) {
				minJoinRandomGameWait = new WaitForSeconds(Variables.GetFloat(StaticStrings.DefaultVariablesKeys.minGameSearchTime));
			}
			StartCoroutine(DelayedJoinRandomGameWithSettings(minJoinRandomGameWait));
			return;
		}

		//make the lobby that we will be in
		TypedLobby typedLobby = new TypedLobby("testLobby", LobbyType.SqlLobby);

		//set the room we are trying to join as the room we want to host
		ExitGames.Client.Photon.Hashtable expectedCustomRoomProperties = new ExitGames.Client.Photon.Hashtable();

		// Players without a stored Elo use the configured starting Elo.
		int playerElo = PlayerProfile.GetStat(PlayerProfile.Stats.Elo, Variables.GetInt(StaticStrings.DefaultVariablesKeys.startingElo));
		byte gameMode = (byte)lastMode;
		int friends = 0;

		// Party size. The filter needs a room with at least this many free slots on some team, and
		// the IDs passed below reserve places for the party.
		if(FriendsManager.Instance.RoomFriendsID() != null)
			friends = FriendsManager.Instance.RoomFriendsID().Length;

		// Example: mode byte 2, Elo 1000, range 100 and one friend give "C1 = 2 AND C0 BETWEEN 900
		// AND 1100 AND C2 >= 1".
		string filter = "C1 = "+ gameMode + " AND C0 BETWEEN " + (playerElo - currentSearchEloRange) + " AND " + (playerElo + currentSearchEloRange)+ " AND C2 >= "+ friends;

		//join a random game
		PhotonNetwork.JoinRandomRoom(expectedCustomRoomProperties, 0, MatchmakingMode.FillRoom, typedLobby, filter, FriendsManager.Instance.RoomFriendsID());
	}

	/// <summary>
	/// Creates the single player game.
	/// </summary>
	public void StartSinglePlayerGame()
	{
		// In offline mode CreateRoom completes locally, so OnCreatedRoom loads the free-for-all
		// scene with no server involved.
		beginSearchiTime = DateTime.UtcNow;
		PhotonNetwork.offlineMode = true;
		lastMode = GameModeManager.GameMode.FREE_FOR_ALL;
		byte maxPlayers = playersPerModeSorted[GameModeManager.GameMode.FREE_FOR_ALL].maxPlayersPerRoom;

		RoomOptions roomOptions = new RoomOptions
		{ MaxPlayers = maxPlayers };
		PhotonNetwork.CreateRoom (null, roomOptions, null);
	}

	/// <summary>
	/// Creates the tutorial game.
	/// </summary>
	public void StartTutorialGame(bool a_5v5, bool a_waitForLoadScreen)
	{
		// With the wait, a coroutine waits the minimum search time and then calls back here with
		// the wait off.
		if (a_waitForLoadScreen) {
			StartCoroutine(DelayedStartTutorialGame(a_5v5));
			return;
		}

		beginSearchiTime = DateTime.UtcNow;
		PhotonNetwork.offlineMode = true;
		lastMode = (a_5v5 ? GameModeManager.GameMode.TEAM_5V5_TUTORIAL : GameModeManager.GameMode.TUTORIAL);
		byte maxPlayers = playersPerModeSorted [lastMode].maxPlayersPerRoom;

		// The room gets the same C0/C1/C2 keys a matchmade room carries, with C2 fixed at 5.
		ExitGames.Client.Photon.Hashtable expectedCustomRoomProperties = new ExitGames.Client.Photon.Hashtable() {
			{ "C0", PlayerProfile.GetStat(PlayerProfile.Stats.Elo, Variables.GetInt(StaticStrings.DefaultVariablesKeys.startingElo)) },
			{ "C1", (byte)lastMode },
			{ "C2", (byte)5 }};

		RoomOptions roomOptions = new RoomOptions();
		roomOptions.MaxPlayers = maxPlayers;
		roomOptions.CustomRoomProperties = expectedCustomRoomProperties;

		PhotonNetwork.CreateRoom(null, roomOptions, null);
	}

	/// <summary>
	/// Uses the same cached minimum-search wait as delayed random joins.
	/// </summary>
	public IEnumerator DelayedStartTutorialGame(bool a_5v5)
	{
		if (minJoinRandomGameWait == null) {
			minJoinRandomGameWait = new WaitForSeconds(Variables.GetFloat(StaticStrings.DefaultVariablesKeys.minGameSearchTime));
		}
		yield return minJoinRandomGameWait;
		StartTutorialGame(a_5v5, false);
	}

    public void OnConnectedToPhoton()
	{
		Debug.Log("OnConnectedToPhoton() was called by PUN");

		// Every fresh connection starts the local player unassigned (team -1).
		ExitGames.Client.Photon.Hashtable playerHashTable = PhotonNetwork.player.CustomProperties;
		playerHashTable["team"] = -1;
		PhotonNetwork.player.SetCustomProperties(playerHashTable);
	}

	/// <summary>
	/// Unwinds the search UI: leaves any friend room, stops discovery, returns the menu to the main
	/// panel, logs the quit and hides the searching panel.
	/// </summary>
	public void OnConnectionFail(DisconnectCause cause)
	{
		Debug.LogError ("Connection fail: "+ cause);
		// Leave friend room if current room has friends invited
		if (InviteDisplayUI.instance != null)
			InviteDisplayUI.instance.LeaveRoom ();
		
		Menu.instance.StopNetworkDiscovery ();
		ChestFadeOut.instance.FadeOutChest(PanelID.MainMenu);
		UIMainNav.Instance.SetButtonHighlighted (PanelID.MainMenu);
		PlayfabManager.instance.LogEvent(StaticStrings.AnalyticEvents.quitFromWaitingForPlayers);
		PanelManager.Instance.DisableScreen(PanelID.SearchingForGame);
	}

	/// <summary>
	/// The creator is made master client before loading, so its LoadLevel call is the one scene
	/// sync propagates.
	/// </summary>
	public void OnCreatedRoom()
	{
		PhotonNetwork.SetMasterClient(PhotonNetwork.player);

		LoadLevelBasedOnLastMode ();
	}

	private void LoadLevelBasedOnLastMode ()
	{
		// Only these five modes have scenes; any other lastMode throws here.
		switch (lastMode) {
		case GameModeManager.GameMode.TEAM_2V2:
			PhotonNetwork.LoadLevel (room2v2);
			break;
		case GameModeManager.GameMode.TEAM_5V5:
			PhotonNetwork.LoadLevel (room5v5);
			break;
		case GameModeManager.GameMode.FREE_FOR_ALL:
			PhotonNetwork.LoadLevel (roomFFA);
			break;
		case GameModeManager.GameMode.TUTORIAL:
			PhotonNetwork.LoadLevel (roomTutorial);
			break;
		case GameModeManager.GameMode.TEAM_5V5_TUTORIAL:
			PhotonNetwork.LoadLevel (room5v5Tutorial);
			break;
		default:
			throw new UnityException ("Invalid game mode!");
		}
	}

	public void OnCustomAuthenticationFailed(string debugMessage)
	{
	}

	public void OnCustomAuthenticationResponse(Dictionary<string, object> data)
	{
	}

	public void OnDisconnectedFromPhoton()
	{
    }

    /// <summary>
    /// Waits for the Menu scene before showing the popup, re-checking every 0.1 seconds through
    /// Invoke by method name.
    /// </summary>
    private void ShowDisconnectTip()
    {
        if (SceneManagerHelper.ActiveSceneName.Equals("Menu"))
        {
            var info = new PopupMessageBase.PopupInfo("sorry", null, "Disconnected from server", "OK"
              , PopupWindowContainer.PopupIDs.SingleOption);

            MenuManager.instance.popupController.PopupOrQueue(info);
        }
        else
        {
            Invoke("ShowDisconnectTip", 0.1f);
        }
    }

	public void OnFailedToConnectToPhoton(DisconnectCause cause)
	{
        Debug.Log("Failed to connect from Photon!");
        // A failed connection asks the player whether to retry, or returns to the main menu.
        var info = new PopupMessageBase.PopupInfo("Error", null, "Connect failed", "Retry"
          , PopupWindowContainer.PopupIDs.Default,
          () => { ConnetToMaster(); }, () => { OnConnectionFail(cause); });
        MenuManager.instance.popupController.PopupOrQueue(info);
	}

	public void OnJoinedLobby()
	{
	}

	/// <summary>
	/// Ends the search and, when the scene has a SpawnPosManager, spawns a networked player
	/// controller. It then tells friends the room name, picks a team, and republishes the room's
	/// free-slot count.
	/// </summary>
	public void OnJoinedRoom()
	{
		LogStashData.Instance.searchingGameDuration = DateTime.UtcNow.Subtract (beginSearchiTime).TotalSeconds;
		isSearchingForGame = false;

        Debug.Log("Joined room, scene is " + SceneManager.GetActiveScene().name);


		//town
		if (SpawnPosManager.instance) {
			PhotonNetwork.Instantiate ("PlayerController", Helpers.Vec3Zero, Quaternion.identity, 0);
		}


        Debug.Log ("OnJoinedRoom name:"+ PhotonNetwork.room.Name);

        // Team assignment runs before the slot count is recomputed.
        FriendsManager.Instance.SendStartMessageToFriends(PhotonNetwork.room.Name);
		UpdateTeamInfo();
		UpdateRoomSlotInfo ();
	}

	/// <summary>
	/// Looks up the party host's PlayFab ID in the ready-room list, then finds the Photon player
	/// whose UserId matches and returns that player's team. The result is -1 when there is no host
	/// entry or no matching player.
	/// </summary>
	int GetTeamOfHost()
	{
		int teamResult = -1;
		string hostPlayfabId = string.Empty;
		foreach (GameFriendInfo friendInfo in FriendsManager.Instance.ReadyRoomList) {
			if(friendInfo.isHost){
				hostPlayfabId = friendInfo.playfabID;
				break;
			}	
		}

		foreach (var player in PhotonNetwork.playerList) {

			if(player.UserId.Equals( hostPlayfabId)){
				teamResult = (int)player.CustomProperties["team"];
				break;
			}
		}

		return teamResult;
	}

	/// <summary>
	/// Works out which team the local player should join. Other players are counted per team, with
	/// unassigned (-1) players held aside and team indices of noOfTeams or more ignored. The
	/// held-aside players are then placed one at a time on the smallest team, and the index of the
	/// smallest team is returned, with ties going to the lowest index. Example: two teams at [2,1]
	/// and two unassigned players give [2,2] and then [3,2], so the result is 1.
	/// </summary>
	int GetTeamForSlot(int slotRequired)
	{
		int returnTeamValue = 0;
		int noOfTeams = Variables.GetInt ("NumberOfTeams");
		int[] teamCount = new int[noOfTeams];
		int playersAvailable = 0;

		for (int i = 0; i < PhotonNetwork.playerList.Length; i++) {
			PhotonPlayer player = PhotonNetwork.playerList [i];

			if (player == PhotonNetwork.player)
				continue;
			
			ExitGames.Client.Photon.Hashtable customProperties = player.CustomProperties;
			int playerTeam = 0;
			playerTeam = (int)customProperties ["team"];

			if (playerTeam >= teamCount.Length)
				continue;

			if (playerTeam >= 0) {
				teamCount [playerTeam]++;
			} else {
				playersAvailable++;
			}

		}

		int minPos = 0;
		for (int i = 0; i < playersAvailable; i++) {

			//lets find the minPos
			minPos = 0;
			for(int j = 1; j < teamCount.Length; j++){
				if(teamCount[j] < teamCount[minPos])
					minPos = j;
			}
			//add available player to one of the lowest team
			teamCount[minPos]++;
		}
					
		minPos = 0;
		for (int i = 1; i < teamCount.Length; i++) {
			if (teamCount[i] < teamCount[minPos])
				minPos = i;
		}

		returnTeamValue = minPos;
		
		return returnTeamValue;
	}

    /// <summary>
    /// Returns -1 when the local player's team key is missing or null.
    /// </summary>
    public int GetPlayerTeam()
    {
        if (PhotonNetwork.player.CustomProperties.ContainsKey("team") && PhotonNetwork.player.CustomProperties["team"] != null)
            return (int)PhotonNetwork.player.CustomProperties["team"];
        return -1;
    }

	/// <summary>
	/// Computes the largest number of free places on any one team, floored at 0. Each team's
	/// capacity is maxPlayersPerRoom / noOfTeams in integer division, and an unassigned player
	/// counts against every team. Example: 10 players and 2 teams give 5 per team; counts [3,1]
	/// plus one unassigned become [4,2], so the result is max(1,3) = 3.
	/// </summary>
	int GetMaxSlot()
	{
		int maxSlotAvailable = 0;
		int noOfTeams = Variables.GetInt ("NumberOfTeams");
		int[] teamCount = new int[noOfTeams];

		for (int i = 0; i < PhotonNetwork.playerList.Length; i++) {
			PhotonPlayer player = PhotonNetwork.playerList [i];
			ExitGames.Client.Photon.Hashtable customProperties = player.CustomProperties;
			int playerTeam;
			if (customProperties.ContainsKey ("team") && customProperties ["team"] != null) {
				playerTeam = (int)customProperties ["team"];
			} else {
				playerTeam = -1;
			}

			if (playerTeam >= teamCount.Length)
				continue;

			if (playerTeam >= 0) {
				teamCount [playerTeam]++;
			} else {
				for (int j = 0; j < teamCount.Length; j++) {
					teamCount [j]++;
				}
			}
		}

		for (int i = 0; i < teamCount.Length; i++) {
			maxSlotAvailable = Math.Max (maxSlotAvailable, (playersPerModeSorted [lastMode].maxPlayersPerRoom / noOfTeams) - teamCount [i]);
		} 

		return maxSlotAvailable;
	}

	/// <summary>
	/// A party host takes the smallest team; a party member who isn't the host follows the host's
	/// team so the party stays together.
	/// </summary>
	void UpdateTeamInfo ()
	{

		// Without friend-party info the player takes the smallest team, as a party host does.
		int myTeam = GetTeamForSlot (1);

		if (FriendsManager.Instance.CurrentPlayerInfo != null) {
			if (FriendsManager.Instance.CurrentPlayerInfo.isHost) {
				myTeam = GetTeamForSlot (FriendsManager.Instance.ReadyRoomList.Count);
			} else {
				myTeam = GetTeamOfHost ();
			}
		}

		ExitGames.Client.Photon.Hashtable customProperties = PhotonNetwork.player.CustomProperties;
		customProperties ["team"] = myTeam;
		PhotonNetwork.player.SetCustomProperties(customProperties);		
	}

	//Every player will run this code. Updates everyone's room slot info
	void UpdateRoomSlotInfo ()
	{
        Debug.Log("UpdateRoomSlotInfo");
		// C2 is the key the lobby filter compares against party size, so recomputing it keeps
		// later searches from matching a room whose teams are full.
		ExitGames.Client.Photon.Hashtable customProperties = PhotonNetwork.room.CustomProperties;
		customProperties ["C2"] = GetMaxSlot ();
        PhotonNetwork.room.SetCustomProperties (customProperties);
    }

	public void OnLeftLobby()
	{
	}

	/// <summary>
	/// The argument is an object array holding the Room that was left and the remaining players.
	/// Human controllers that have spawned are counted. If this looks like the last player, the
	/// room is closed and hidden, and the others get a buffered kick. The menu scene is loaded in
	/// every case.
	/// </summary>
	public void OnLeftRoom(object a_params)
	{
		int aliveHumanPlayers = 0;
		object[] leftRoomParams = a_params as object[];
		Room room = leftRoomParams[0] as Room;
		PhotonPlayer[] remainingPlayers = leftRoomParams[1] as PhotonPlayer[];

		//see how many of us there are
		for (int i = 0; i < Controller.instances.Count; i++) {
			if (Controller.instances[i] != null && !Controller.instances[i].isBot && Controller.instances [i].hasSpawnedFirstPlayer)
			{
				aliveHumanPlayers++;
			}
		}
		
		//check if there are no players left in the room
		if (room != null) {
			
			//we are the only player in the entire room
			if (room.PlayerCount == 1 || aliveHumanPlayers == 1 || remainingPlayers.Length == 0) {
				//stop other players from joining it
				room.IsVisible = false;
				room.IsOpen = false;
				if(PhotonGameController.instance)
					PhotonGameController.instance.photonView.RPC("KickAllPlayers", PhotonTargets.OthersBuffered);
			}
		}

        //load the menu
        SceneManager.LoadScene("Menu");
    }

	public void OnLobbyStatisticsUpdate()
	{
	}

	/// <summary>
	/// Only reacts when the local player became master and has a local controller.
	/// </summary>
	public void OnMasterClientSwitched(PhotonPlayer newMasterClient)
	{
		Debug.Log("Master client switched!");
		if (newMasterClient.IsLocal && PlayerController.localInstance != null)
		{
			PlayerController.localInstance.ChangedToMasterClient();
			if (HUDManager.instance.hostIcon) {
				HUDManager.instance.hostIcon.JustBecameHost();
			}
		}
	}

	public void OnOwnershipRequest(object[] viewAndPlayer)
	{
	}

	public void OnOwnershipTransfered(object[] viewAndPlayers)
	{
	}

	public void OnPhotonCreateRoomFailed(object[] codeAndMsg)
	{
	}

	public void OnPhotonCustomRoomPropertiesChanged(ExitGames.Client.Photon.Hashtable propertiesThatChanged)
	{
	}

	public void OnPhotonInstantiate(PhotonMessageInfo info)
	{
	}

	/// <summary>
	/// Logs each element of the failure payload, then disconnects, stops the search screen and
	/// shows a timeout popup.
	/// </summary>
	public void OnPhotonJoinRoomFailed(object[] codeAndMsg)
	{
        foreach (var message in codeAndMsg)
        {
            Debug.Log("OnPhotonJoinRoomFailed codeAndMsg: " + message.ToString());
        }


        CancelFindingGame();

        SearchForGameScreen.CancelSearching();

        var info = new PopupMessageBase.PopupInfo("Timeout", null, "Network connection timeout", "OK"
          , PopupWindowContainer.PopupIDs.SingleOption);

        MenuManager.instance.popupController.PopupOrQueue(info);

    }

	public void OnPhotonMaxCccuReached()
	{
	}

	public void OnPhotonPlayerActivityChanged(PhotonPlayer otherPlayer)
	{
	}

	/// <summary>
	/// Only the master client sends the newcomer the bot, NPC, game, pickup and spawner state that
	/// outlives scene loads.
	/// </summary>
	public void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
	{
		Debug.Log("Photon player connected");

		//reset our client side data
		if(PlayerController.localInstance != null){
			PlayerController.localInstance.UpdateNewlyConnectedPlayer(newPlayer);
		}
		//tell the newly connected player all the client information that is persistent throughout levels (like bots)
		if (PhotonNetwork.isMasterClient)
		{
			BotController.SendAllBotStatesToNewJoiner(newPlayer);
            NPC.SendAllNPCStatesToNewJoiner(newPlayer);
            PhotonGameController.instance.SendAllToNewJoiner(newPlayer);
			Pickup.SendAllPickupsStatesToNewJoiner(newPlayer);
            PickupSpawner.SendAllPickupSpawnerStatesToNewJoiner(newPlayer);
		}
	}

	/// <summary>
	/// Removes the leaver's controllers, then counts the human players left. If only one remains,
	/// everyone is kicked back to the menu.
	/// </summary>
	public void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
	{
		Debug.Log("Photon player with actorID '" + otherPlayer.ID + "' has disconnected.");

		//destroy the player controller for the disconnected player (remote player does it normally)
		for (int i = 0; i < Controller.instances.Count; i++) {
			if(Controller.instances [i].pv.owner == otherPlayer){
				// Destroy only takes effect at the end of the frame, so these controllers are
				// still listed below. That is why the count also skips the leaver's controllers by
				// owner.
				Destroy(Controller.instances [i].gameObject);
			}
		}


		int aliveHumanPlayers = 0;
		for (int i = 0; i < Controller.instances.Count; i++) {
			if (Controller.instances[i] != null && !Controller.instances[i].isBot && Controller.instances [i].hasSpawnedFirstPlayer && Controller.instances [i].pv.owner != otherPlayer)
			{
				aliveHumanPlayers++;
			}
		}

		if (aliveHumanPlayers == 1)
		{
			// Send a RPC to kick all the players in the same scene and load the menu.
			PhotonGameController.instance.photonView.RPC("KickAllPlayers", PhotonTargets.AllBufferedDontRemoveOnDisconnect);
		}
			

		//update all the bots to re-evaluate it's target when a player leaves
		BotManager.instance.OnPlayerLeft();

        if (PhotonGameController.instance.isGamePlaying) {
            HUDManager.instance.teamFeed.ShowPlayerDisconnected(otherPlayer.NickName);
        }
    }

	public void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps)
	{
	}

	/// <summary>
	/// Past hostTime this client hosts a room with the keys the filter checks: C0 is its Elo, C1
	/// the mode, and C2 one team's capacity. Before then it retries after the one-second wait.
	/// Example: 10 players and 2 teams give C2 = 5.
	/// </summary>
	public void OnPhotonRandomJoinFailed(object[] codeAndMsg)
	{
		//create a new room if we are past the host time
		if (Time.time > hostTime) {
			//host a game
			Debug.Log("Can't find match: host one instead!");

			ExitGames.Client.Photon.Hashtable expectedCustomRoomProperties = new ExitGames.Client.Photon.Hashtable() {
				{ "C0", PlayerProfile.GetStat(PlayerProfile.Stats.Elo, Variables.GetInt(StaticStrings.DefaultVariablesKeys.startingElo)) },
				{ "C1", (byte)lastMode }
			};
			byte maxPlayers = playersPerModeSorted [lastMode].maxPlayersPerRoom;

            expectedCustomRoomProperties.Add ("C2", (byte)(maxPlayers / Variables.GetInt ("NumberOfTeams")));

            TypedLobby typedLobby = new TypedLobby("testLobby", LobbyType.SqlLobby);

			//create a room
			RoomOptions roomOptions = new RoomOptions();
			roomOptions.MaxPlayers = maxPlayers;
			roomOptions.IsVisible = false;
			roomOptions.IsOpen = false;
			// Only properties listed here are visible to lobby SQL filters.
			roomOptions.CustomRoomPropertiesForLobby = new string[] { "C0", "C1", "C2" };
			roomOptions.CustomRoomProperties = expectedCustomRoomProperties;
			// Published user IDs let GetTeamOfHost match Photon players to PlayFab IDs.
			roomOptions.PublishUserId = true;
			PhotonNetwork.CreateRoom(null, roomOptions, typedLobby, FriendsManager.Instance.RoomFriendsID());
		}
		else
		{
			StartCoroutine(DelayedJoinRandomGameWithSettings(delayedJoinRandomGameWait));
		}
	}

	/// <summary>
	/// After the wait, a search that is still running widens the Elo window once and tries again.
	/// The widening happens once per retry, whatever the wait length. Example: start 100 and
	/// increase 50 give 150, then 200.
	/// </summary>
	private IEnumerator DelayedJoinRandomGameWithSettings(WaitForSeconds a_wait)
	{
		yield return a_wait;

		if (isSearchingForGame)
		{
			if (!PanelManager.Instance.panels[(int)PanelID.SearchingForGame].gameObject.activeSelf) {
				PanelManager.Instance.EnableScreen(PanelID.SearchingForGame);
			}

			currentSearchEloRange += Variables.GetInt("EloRangeIncreasePerSecond");
			JoinRandomGameWithSettings();
		}
	}

	public void OnReceivedRoomListUpdate()
	{
		Debug.Log("Received room list!");
	}

	public void OnUpdatedFriendList()
	{
		Debug.Log("Photon friendlist is updated.");
	}

	public void OnWebRpcResponse(OperationResponse response)
	{
	}

    /// <summary>
    /// The player with the highest integer hostScore property becomes master client. Players
    /// without the property are skipped, the earlier player wins ties, and nothing changes if
    /// nobody qualifies or the best player is already master.
    /// </summary>
    public void SetMasterClientToBestDevice()
    {
        PhotonPlayer[] players = PhotonNetwork.playerList;

        PhotonPlayer bestDevicePlayer = null;
        int bestHostScore = Int32.MinValue;

        for (int i = 0; i < players.Length; i++)
        {
            object hostScore;
            if (players[i].CustomProperties.TryGetValue("hostScore", out hostScore)) {
                if ((int)hostScore > bestHostScore) {
                    bestHostScore = (int)hostScore;
                    bestDevicePlayer = players[i];
                }
            }
        }

        if (bestDevicePlayer != PhotonNetwork.masterClient && bestDevicePlayer != null)
        {
            PhotonNetwork.SetMasterClient(bestDevicePlayer);
            if (HUDManager.instance.hostIcon)
            {
                HUDManager.instance.hostIcon.SetState(PhotonNetwork.isMasterClient ? HostIcon.States.Client : HostIcon.States.Host);
            }
        }
    }
    #endregion PhotonNetworkingMessages
}
