/*
 * Keeps the local player's friends list, pending friend requests and a small "ready room" of up to
 * five players gathered for a 5v5 match, as one persistent component reached through Instance.
 * PlayFab results arrive through OnRefreshFriendList and OnGetFriendRequestsList. Chat messages
 * from other players arrive through the On* handlers, which update the lists and then refresh
 * whichever UI panels currently exist. Room state lives in ReadyRoomList and HostRoomName. A
 * player adds itself with AddSelfToReadyRoom, the host accepts joiners in OnGameAccept and pushes
 * the full roster to every member, and at start it sends the room name so guests can join through
 * TryJoinFriendRoom. Status changes to list entries go through UpdateFriendsStatus, which keeps
 * both lists and the UI in step.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using PlayFab;
using PlayFab.ClientModels;
using PlayFab.Json;
using UnityEngine.EventSystems;

public class FriendsManager : MonoBehaviour
{
	/// <summary>
	/// Public, so a value set in the Unity Inspector replaces 65. AcceptFriendRequest refuses new
	/// friends once FriendsList.Count reaches it.
	/// </summary>
	public int MAX_FRIEND_COUNT = 65;
	/// <summary>
	/// Set by the first instance's Start, so Instance returns null until that has run.
	/// </summary>
	private static FriendsManager m_Instance;
	private List<GameFriendInfo> m_FriendsList;
	private List<GameFriendInfo> m_ReadyRoomList;
	private System.Action AcceptGameCallBack;
	private System.Action RejectGameCallBack;
	public GameFriendInfo CurrentPlayerInfo;
	/// <summary>
	/// Photon room name of the host's match. It is set from the start message in OnStartGame or
	/// discovered in TryJoinFriendRoom, and cleared by ClearRoomData.
	/// </summary>
	private string HostRoomName;

	public bool isRoomHost{ get; private set; }
	public List<Message> FriendRequestArray { get; private set; }

	/// <summary>
	/// Lazily creates an empty list, so readers never get null. OnRefreshFriendList replaces the
	/// whole list.
	/// </summary>
	public List<GameFriendInfo> FriendsList{
		get{
			if(m_FriendsList == null){
				m_FriendsList = new List<GameFriendInfo>();
			}
			return m_FriendsList;
		}
		private set{
			m_FriendsList = value;
		}
	}

	/// <summary>
	/// Uses the same lazy creation as FriendsList, so the null checks on ReadyRoomList elsewhere in
	/// this class always see a list.
	/// </summary>
	public List<GameFriendInfo> ReadyRoomList{
		get{
			if(m_ReadyRoomList == null){
				m_ReadyRoomList = new List<GameFriendInfo>();
			}
			return m_ReadyRoomList;
		}
		private set{
			m_ReadyRoomList = value;
		}
	}

	/// <summary>
	/// Nulling the backing list makes the next read of ReadyRoomList build a fresh empty list.
	/// Anyone still holding the old list sees it emptied by Clear.
	/// </summary>
	public void ClearRoomData(){
		HostRoomName = null;
		if(ReadyRoomList != null){
			ReadyRoomList.Clear();
		}
		ReadyRoomList = null;
	}
	/// <summary>
	/// Includes the local player's own ID whenever it was added through AddSelfToReadyRoom.
	/// </summary>
	public string[] RoomFriendsID(){
		if(ReadyRoomList == null)
			return null;
		
		List<string> temp = new List<string> ();
		foreach (GameFriendInfo friendinfo in ReadyRoomList) {		
			temp.Add (friendinfo.playfabID);
		}
		return temp.ToArray ();
	}

	public static FriendsManager Instance{
		get{
			return m_Instance;
		}
	}

	/// <summary>
	/// Invoked by UpdateFriendsStatus only while the invite display UI is active in the hierarchy.
	/// </summary>
	public static System.Action UpdateStatusCallBack = null;

	/// <summary>
	/// Five is the 5v5 room capacity. Because the getter never yields null, this returns true only
	/// at five or more entries.
	/// </summary>
	public bool IsRoomFull(){
		if(ReadyRoomList == null || ReadyRoomList.Count >= 5){
			Debug.Log("room is full of avators");
			return true;
		}else{
			return false;
		}
	}
		
	/// <summary>
	/// A second copy destroys its GameObject, leaving the first one as the single instance that
	/// survives scene loads.
	/// </summary>
	void Start () {
		if(m_Instance != null){
			Destroy(gameObject);
			return;
		}
		DontDestroyOnLoad(this);
		m_Instance = this;
	}

	public bool FriendsRequestNotificationActiveSelf(){
		if(FriendRequestArray != null){
			return FriendRequestArray.Count > 0;
		}else{
			return false;
		}
	}
		
	/// <summary>
	/// Friends with no recorded login were stamped with the refresh time in OnRefreshFriendList, so
	/// they sort first.
	/// </summary>
	public List<GameFriendInfo> OnSortingFromFriendslist() {
        return FriendsList.OrderByDescending(x => x.lastLoginTime).ToList();
    }

	/// <summary>
	/// OrderByDescending is stable, so the second sort keeps the first one's order within each
	/// group. ONLINE friends come first, then in-game or room statuses, then the rest. For [A
	/// OFFLINE, B GAMING, C ONLINE] the first pass gives [B, A, C] and the second gives [C, B, A].
	/// </summary>
	public List<GameFriendInfo> OnSortingByStatusFriendslist() {
		List<GameFriendInfo> tempGames = FriendsList.OrderByDescending (x => (x.status == ChatManager.UserStatus.READY_GAME 
			|| x.status == ChatManager.UserStatus.GAMING 
			|| x.status == ChatManager.UserStatus.UNREADY_GAME)).ToList ();

		return tempGames.OrderByDescending (x => (x.status == ChatManager.UserStatus.ONLINE)).ToList();
	}

	/// <summary>
	/// Rebuilds the list from a PlayFab result. Every friend starts OFFLINE until a chat status
	/// update arrives, and level comes from the first statistic named "Level"; if there is none,
	/// level is not set here.
	/// </summary>
	public void OnRefreshFriendList(GetFriendsListResult a_result){
		FriendsList = new List<GameFriendInfo>();
		foreach(var temp in a_result.Friends){
			GameFriendInfo friend = new GameFriendInfo ();
			friend.name = temp.Profile.DisplayName;
			friend.playfabID = temp.FriendPlayFabId;
			if(temp.Profile.LastLogin.HasValue){
				friend.lastLoginTime = temp.Profile.LastLogin.Value;
			}else{
				friend.lastLoginTime = System.DateTime.UtcNow;
			}
			friend.status = ChatManager.UserStatus.OFFLINE;
			friend.avatar = temp.Profile.AvatarUrl;

			foreach (var t in temp.Profile.Statistics) {
				if (t.Name.Equals ("Level")) {			
					friend.level = t.Value;
					break;
				}
			}			

			FriendsList.Add (friend);
		}	
		if (UIFriendsPanel.Instance != null) {
			UIFriendsPanel.Instance.FriendList.Refresh ();
		}

		if (FriendsList != null) {
			// keep track how many friends player has.
			PlayerProfile.SetStat (PlayerProfile.Stats.FriendsCount, FriendsList.Count);
			PlayerProfile.SyncToPlayfab ();
		}
		// Hands the rebuilt list to ChatManager after the friend count has been synced.
		ChatManager.Instance.UpdateFriendsList (FriendsList);
	}

	/// <summary>
	/// Expects the cloud script result to be a JSON object whose "messages" array holds one request
	/// per element. That array replaces FriendRequestArray entirely, then the request list, the
	/// panel badge and the nav button are refreshed.
	/// </summary>
	public void OnGetFriendRequestsList(ExecuteCloudScriptResult a_result){
		var result = a_result.FunctionResult as JsonObject;				
		var msgArr = result["messages"] as JsonArray;
		FriendRequestArray = new List<Message>();
		for (int i = 0; i < msgArr.Count; i++) {
			FriendRequestArray.Add(new Message(msgArr[i] as JsonObject));	
		}
		foreach(Message msg in FriendRequestArray){
			Debug.Log(msg.ToString());
		}
		if (UIFriendsPanel.Instance != null) {
			UIFriendsPanel.Instance.FriendRequestList.Refresh ();
			UIFriendsPanel.Instance.RefreshNotification ();
		}
		if (NavButtonNotifications.instance != null) {
			NavButtonNotifications.instance.UpdateFriendsNotification ();
		}
	}

	public void OnFriendStatusChanged(string userID, ChatManager.UserStatus status, object message){
		UpdateFriendsStatus (userID, status);
	}

	/// <summary>
	/// Sends the request through PlayFab and also sends a chat message to the target.
	/// </summary>
	public void AddFriend (string userID, System.Action<bool, string> callBack){
		PlayfabManager.instance.AddFriend (userID, callBack);
		ChatManager.Instance.SendAddFriendMessage (userID);
	}

	/// <summary>
	/// Ignores requests whose userID is the local player. A request whose sender and target both
	/// match one already stored is dropped.
	/// </summary>
	public void OnAddFriend(string userID, Message msg){
		if (userID.Equals (PlayfabManager.instance.UserID))
			return;
		foreach (Message temp in FriendRequestArray) {
			if(temp.userID.Equals(msg.userID) && temp.targetID.Equals(msg.targetID)){
				Debug.Log("multi request message.");
				return;
			}
		}
			
		FriendRequestArray.Add (msg);
		if (UIFriendsPanel.Instance != null) {
			UIFriendsPanel.Instance.FriendRequestList.Refresh ();
			UIFriendsPanel.Instance.RefreshNotification ();
		}
		if (NavButtonNotifications.instance != null) {
			NavButtonNotifications.instance.UpdateFriendsNotification ();
		}
	}

	/// <summary>
	/// Both removal and acceptance reload the friends list from PlayFab instead of editing the
	/// local copy.
	/// </summary>
	public void OnRemoveFriend(string userID, Message msg){
		PlayfabManager.instance.RefreshFriendList ();
	}

	public void OnAcceptFriend(string userID, Message msg){
		PlayfabManager.instance.RefreshFriendList ();
	}

	public void RemoveFriend (string userID, System.Action<bool, string> callBack){
		PlayfabManager.instance.RemoveFriend (userID, callBack);
		ChatManager.Instance.SendRemoveFriend (userID);
	}

	/// <summary>
	/// Removes only the first match. The break is required because continuing a foreach after
	/// Remove would make the enumerator throw.
	/// </summary>
	public void RemoveFriendData(string userID){
		foreach(GameFriendInfo temp in FriendsList){
			if(temp.playfabID.Equals(userID)){
				FriendsList.Remove(temp);
				break;
			}
		}
	}	

	/// <summary>
	/// Uses the same first-match removal as RemoveFriendData, then refreshes the notification
	/// badges.
	/// </summary>
	public void RemoveFriendRequestData(string userID){
		foreach(Message temp in FriendRequestArray){
			if(temp.userID.Equals(userID)){
				FriendRequestArray.Remove(temp);
				break;
			}
		}
		if (NavButtonNotifications.instance != null) {
			NavButtonNotifications.instance.UpdateFriendsNotification ();
		}
		if (UIFriendsPanel.Instance != null) {
			UIFriendsPanel.Instance.RefreshNotification ();
		}
	}

	/// <summary>
	/// The limit is checked locally. With MAX_FRIEND_COUNT at 65 and 65 friends, callBack gets
	/// false with a message and PlayFab is never called.
	/// </summary>
	public void AcceptFriendRequest(string userID, System.Action<bool, string> callBack){
		if (FriendsList.Count >= MAX_FRIEND_COUNT) {
			callBack.Invoke (false, "Friends have reached the upper limit");
		} else {
			PlayfabManager.instance.AcceptFriendRequest (userID, callBack);
		}
	}

	/// <summary>
	/// The local request is removed before PlayFab answers, so it leaves the UI whatever the
	/// callback later reports.
	/// </summary>
	public void RejectFriendRequest(string userID, System.Action<bool, string> callBack){
		foreach(Message temp in FriendRequestArray){
			if(temp.userID.Equals(userID)){
				FriendRequestArray.Remove(temp);
				break;
			}
		}
		PlayfabManager.instance.RejectFriendRequest (userID, callBack);
		if (NavButtonNotifications.instance != null) {
			NavButtonNotifications.instance.UpdateFriendsNotification ();
		}
		if (UIFriendsPanel.Instance != null) {
			UIFriendsPanel.Instance.RefreshNotification ();
		}
	}

	/// <summary>
	/// When the room is full the invite does nothing and gives no feedback.
	/// </summary>
	public void InviteGame(string userID, bool isHost){
		if(IsRoomFull()){
			return;
		}
		ChatManager.Instance.SendInviteMessage (userID, isHost);
	}

	/// <summary>
	/// Shows the spinner that OnJoinFriendGameSuccess or OnJoinFriendGameFail later hides. A null
	/// callBack leaves any stored callback unchanged.
	/// </summary>
	public void AcceptGameRequest(string userID, System.Action callBack){
		PanelManager.Instance.EnableScreen (PanelID.SpinningAnimator);
		ChatManager.Instance.SendAcceptGameMessage (userID);
		if (callBack != null) 
			AcceptGameCallBack = callBack;
	}

	public void RejectGameRequest(string userID, System.Action callBack){	
		ChatManager.Instance.SendRejectGameMessage (userID);
		if (callBack != null) 
			RejectGameCallBack = callBack;
	}

	/// <summary>
	/// Empties the room first, then adds the local player as its first entry. Equipment comes from
	/// PlayfabPrefs, and Elo falls back to the startingElo variable. CurrentPlayerInfo then points
	/// at this entry.
	/// </summary>
	public void AddSelfToReadyRoom(bool isHost){		
		ClearRoomData();
		Message msg = new Message ();
		msg.userName = PlayfabManager.instance.UserDisplayName;
		msg.userID = PlayfabManager.instance.UserID;
		var eq = new Equipment (
			PlayfabPrefs.GetString (StaticStrings.PlayfabPrefsKeys.colourChoice, string.Empty),
			PlayfabPrefs.GetString (StaticStrings.PlayfabPrefsKeys.weaponChoice, string.Empty),
			PlayfabPrefs.GetString (StaticStrings.PlayfabPrefsKeys.hatChoice, string.Empty),
			PlayfabPrefs.GetString (StaticStrings.PlayfabPrefsKeys.faceChoice, string.Empty),
			PlayfabPrefs.GetString (StaticStrings.PlayfabPrefsKeys.tailChoice, string.Empty));
		msg.equip = eq.ToString ();
		msg.isHost = isHost;
		msg.level = PlayerProfile.GetStat (PlayerProfile.Stats.Level, 0);
		msg.eloRating = PlayerProfile.GetStat (PlayerProfile.Stats.Elo, Variables.GetInt (StaticStrings.DefaultVariablesKeys.startingElo));
		AddToReadyRoom (msg, true);
	}
		
	public void MarkRoomHost(bool isHost){		
		isRoomHost = isHost;
	}
		
	/// <summary>
	/// Skips a player already present by playfabID. New entries start as UNREADY_GAME whatever
	/// status the message carried, and that status is pushed to the friends list and UI through
	/// UpdateFriendsStatus.
	/// </summary>
	private void AddToReadyRoom(Message msg, bool isSelf = false){		
		if(ReadyRoomList == null){
			ReadyRoomList = new List<GameFriendInfo>();
		}
		foreach(GameFriendInfo temp in ReadyRoomList){
			if(temp.playfabID.Equals(msg.userID)){
				return;
			}
		}
		GameFriendInfo friendInfo = new GameFriendInfo();
		friendInfo.name = msg.userName;
		friendInfo.status = ChatManager.UserStatus.UNREADY_GAME;
		friendInfo.playfabID = msg.userID;
		friendInfo.equip = new Equipment(msg.equip);
		friendInfo.isHost = msg.isHost;
		friendInfo.level = msg.level;
		friendInfo.eloRating = msg.eloRating;
		ReadyRoomList.Add (friendInfo);	
		if (isSelf)
			CurrentPlayerInfo = friendInfo;			
		Debug.Log(string.Format("AddToReadyRoom Count: {0}, isHost:{1} Name:{2} userID:{3}", ReadyRoomList.Count, friendInfo.isHost, friendInfo.name, friendInfo.playfabID));	

		UpdateFriendsStatus (msg.userID, friendInfo.status);
	}

	private void ShowPopup(string message){
		PopupMessageBase.PopupInfo popupInfo = new PopupMessageBase.PopupInfo(
			"5v5 invitation", null, 
			message, 
			"OK", PopupWindowContainer.PopupIDs.SingleOption, null, null);
		MenuManager.instance.popupController.PopupOrQueue(popupInfo, true);
	}

	/// <summary>
	/// On Agree the order matters. AddSelfToReadyRoom clears the room, so the inviter must be added
	/// after it or they would be wiped; the accept message is sent last.
	/// </summary>
	private void ShowInvitePopup(string userID, Message msg){
		PopupMessageBase.PopupInfo popupInfo = new PopupMessageBase.PopupInfo(
			"5v5 invitation", null, 
			"your friend <color=#FFBE33>" + msg.userName + "</color> invited you to join 5 vs 5, would you accept?",
			"Agree", PopupWindowContainer.PopupIDs.Default,
			()=>{
				AddSelfToReadyRoom(false);
				AddToReadyRoom(msg, false);
				AcceptGameRequest (userID, null);
			},
			()=>{
				RejectGameRequest (userID, null);
			});
		MenuManager.instance.popupController.PopupOrQueue(popupInfo, false);
	}


	/// <summary>
	/// Invites are shown only while the local status is ONLINE. Otherwise they are dropped with no
	/// reply to the sender.
	/// </summary>
	public void OnInviteGame(string userID, Message msg){
		if(ChatManager.Instance.m_UserStatus == ChatManager.UserStatus.ONLINE){	
			ShowInvitePopup(userID, msg);		
		}
	}
		
	/// <summary>
	/// Empties the room so a later invite starts fresh, then hides the spinner and tells the player
	/// the room is full.
	/// </summary>
	public void OnJoinFriendGameFail(string userID, Message msg){
		Debug.Log ("OnJoinFriendGameFail");
		ClearRoomData();
		PanelManager.Instance.DisableScreen (PanelID.SpinningAnimator);
		ShowPopup ("Sorry, the room is full!");
	}

	/// <summary>
	/// Opens the 5v5 screen and marks the local player ready, which notifies every other room
	/// member.
	/// </summary>
	public void OnJoinFriendGameSuccess(string userID, Message msg){
		Debug.Log ("OnJoinFriendGameSuccess");
		PanelManager.Instance.DisableAllScreens (true);
		MenuManager.instance.Click_5v5 ();
		PanelManager.Instance.DisableScreen (PanelID.SpinningAnimator);
		SetReady(true);		
	}
		
	/// <summary>
	/// Host side of an accept. It replies with failure when the room holds five or the host is
	/// already playing. Otherwise it replies success, adds the joiner, and sends every room member,
	/// including the host's own entry, the full roster as a JSON array with all values as strings
	/// and the status as its integer value.
	/// </summary>
	public void OnGameAccept(string userID, Message msg){		
		// check is full
		if (IsRoomFull () || ChatManager.Instance.IsGaming())
		{		
            //accept failed
            Debug.Log("ACCEPT_GAME_FAIL");
			ChatManager.Instance.SendAcceptGameResultMessage(userID, false);
		}
		else
		{			
            //accept successful
            Debug.Log("ACCEPT_GAME_SCCESS");
			ChatManager.Instance.SendAcceptGameResultMessage(userID, true);
			AddToReadyRoom (msg, false);
			foreach (GameFriendInfo temp in ReadyRoomList) {
				// The roster is rebuilt for each recipient but is identical every time.
				JsonArray ja = new JsonArray();
				foreach(GameFriendInfo player in ReadyRoomList){
					JsonObject jo = new JsonObject();
					jo.Add (MessageKey.userID, player.playfabID);
					jo.Add (MessageKey.userName, player.name);
					jo.Add (MessageKey.equip, player.equip.ToString());	
					jo.Add (MessageKey.isHost, player.isHost.ToString());
					jo.Add (MessageKey.level, player.level.ToString());
					jo.Add (MessageKey.eloRating, player.eloRating.ToString());
					jo.Add (MessageKey.userStatus, ((int)player.status).ToString());
					ja.Add(jo);
				}
				ChatManager.Instance.SendPlayerInfoMessage (temp.playfabID, ja.ToString ());
			}
		}
	}

	/// <summary>
	/// Adds each roster entry through AddToReadyRoom, which skips players already present, so
	/// repeated rosters only add newcomers.
	/// </summary>
	public void OnPlayerInfo(string userID, Message msg){
		object jsonDeserialized;
		PlayFabSimpleJson.TryDeserializeObject(msg.playersInfo_JsonArray, out jsonDeserialized);
		JsonArray ja = jsonDeserialized as JsonArray;
		foreach (JsonObject jo in ja) {
			AddToReadyRoom (new Message (jo));
		}		
	}
		
	/// <summary>
	/// Starts a Photon connection without waiting for it to finish. Ready or unready state goes to
	/// every member except the local player.
	/// </summary>
	public void SetReady(bool isReady){
		
		if(!PhotonNetwork.connected){
			PhotonNetworkManager.instance.ConnetToMaster();
		}
		foreach (GameFriendInfo temp in ReadyRoomList) {		
			if (!temp.playfabID.Equals (PlayfabManager.instance.UserID)) {
				if (isReady) {
					ChatManager.Instance.SendReadyMessage (temp.playfabID);
				} else {
					ChatManager.Instance.SendUnReadyMessage (temp.playfabID);
				}
			}
		}
		if (isReady) {
			UpdateFriendsStatus (PlayfabManager.instance.UserID, ChatManager.UserStatus.READY_GAME);
		} else {
			UpdateFriendsStatus (PlayfabManager.instance.UserID, ChatManager.UserStatus.UNREADY_GAME);
		}
	}

	/// <summary>
	/// Tells each other member the local player left before clearing the room, since clearing first
	/// would leave no one to notify.
	/// </summary>
	public void LeaveReadyRoom(){
		if(ReadyRoomList != null){
			foreach (GameFriendInfo temp in ReadyRoomList) {
				if (!temp.playfabID.Equals(PlayfabManager.instance.UserID)) {
					ChatManager.Instance.SendLeaveReadyRoomMessage (temp.playfabID);
				}
			}
		}
		ClearRoomData();
		ChatManager.Instance.UpdateClientStatus (ChatManager.UserStatus.ONLINE);
	}
	/// <summary>
	/// If the leaver was the host, the local player also leaves: it resets its own status to
	/// ONLINE, closes the invite UI and shows a delayed popup. A non-host leaver is just removed,
	/// and the break right after Remove stops the enumeration. Either way the leaver is shown
	/// ONLINE in the friends list.
	/// </summary>
	public void OnLeaveReadyRom(string userID){
		if (ReadyRoomList != null) {
			foreach (GameFriendInfo temp in ReadyRoomList) {
				if (temp.playfabID.Equals (userID)) {
                    if (temp.isHost)
                    {                        
                        ChatManager.Instance.SendLeaveReadyRoomMessage(PlayfabManager.instance.UserID);
                        ChatManager.Instance.UpdateClientStatus(ChatManager.UserStatus.ONLINE);
                        InviteDisplayUI.instance.LeaveRoom();
                        // Started by name, so this string must match the coroutine's method name.
                        StartCoroutine("PopLeveRoomMsg");
                    }
                    else
                    {
                        ReadyRoomList.Remove(temp);
                    }
                    break;
				}
			}
		}

		if (FriendsList != null) {
			foreach (GameFriendInfo temp in FriendsList) {
				if (temp.playfabID.Equals (userID)) {
					UpdateFriendsStatus (temp.playfabID, ChatManager.UserStatus.ONLINE);
                    break;
				}
			}
		}
	}
    /// <summary>
    /// Waits one second after InviteDisplayUI.LeaveRoom before queuing the popup.
    /// </summary>
    IEnumerator PopLeveRoomMsg()
    {
        yield return new WaitForSeconds(1.0F);
        PopupMessageBase.PopupInfo popupInfoNoAdvert = new PopupMessageBase.PopupInfo("Room does not exist", null, "Sorry,Host has left the room.", 
            "OK", PopupWindowContainer.PopupIDs.SingleOption, null, null);
        MenuManager.instance.popupController.PopupOrQueue(popupInfoNoAdvert, true);
    }
	public void OnReadyGame(string userID, bool isReady){
		if (isReady) {
			UpdateFriendsStatus (userID, ChatManager.UserStatus.READY_GAME);
		} else {
			UpdateFriendsStatus (userID, ChatManager.UserStatus.UNREADY_GAME);
		}
	}

	/// <summary>
	/// Updates the first matching entry in each list, since one player can appear in both the room
	/// and the friends list. The friends panel refreshes even when no entry matched.
	/// </summary>
	private void UpdateFriendsStatus(string userID, ChatManager.UserStatus status){
		Debug.Log ("UpdateFriendsStatus: " + userID + " status:" + status);
		if(ReadyRoomList != null){
			foreach(GameFriendInfo temp in ReadyRoomList){
				if(temp.playfabID.Equals(userID)){
					temp.status = status;
					break;
				}
			}
		}
		if(FriendsList != null){
			foreach(GameFriendInfo temp in FriendsList){
				if(temp.playfabID.Equals(userID)){
					temp.status = status;
					break;
				}
			}
			if (UIFriendsPanel.Instance != null) {
				UIFriendsPanel.Instance.FriendList.Refresh ();
			}
		}
		if (InviteDisplayUI.instance != null && InviteDisplayUI.instance.gameObject.activeInHierarchy) {
			if (UpdateStatusCallBack != null) 
				UpdateStatusCallBack ();
		}
	}

	/// <summary>
	/// Handles the loading message that StartGame sends. It disables the search screen's cancel
	/// button and fades out the searching panel.
	/// </summary>
	public void OnLoadingGame(string userID, Message msg){
		MenuManager.instance.searchForGameScreen.DisableCancelButton();
		ChestFadeOut.instance.FadeOutChest (PanelID.SearchingForGame);
	}
		
	/// <summary>
	/// Host path. It sends a loading message to every room entry, then counts the game as played
	/// with friends if any room member's playfabID is in FriendsList. For a room [self, X] where X
	/// is a friend, Game5v5HaveFriends rises by one; otherwise Game5v5NoFriends does.
	/// </summary>
	public void StartGame(){		
		MenuManager.instance.searchForGameScreen.DisableCancelButton();
		Menu.instance.Play5v5 ();
		ChestFadeOut.instance.FadeOutChest (PanelID.SearchingForGame);

		bool isPlayFriend = false;
		if(ReadyRoomList != null){
			foreach (GameFriendInfo temp in ReadyRoomList) {					
				ChatManager.Instance.SendLoadingMessage (temp.playfabID);
			}				
			for (int i = 0; i < ReadyRoomList.Count; i++) {
				for (int j = 0; j < FriendsList.Count; j++) {
					if (ReadyRoomList [i].playfabID == FriendsList [j].playfabID) {
						isPlayFriend = true;
						break;
					}
				}
                if (isPlayFriend)
                    break;
			}
		}
		if (isPlayFriend) {
			PlayerProfile.AddStat (PlayerProfile.Stats.Game5v5HaveFriends, 1);
		} else {
			PlayerProfile.AddStat (PlayerProfile.Stats.Game5v5NoFriends, 1);
		}
		PlayerProfile.SyncToPlayfab ();
	}

	/// <summary>
	/// Entries marked as host are skipped, so only guests receive the room name.
	/// </summary>
	public void SendStartMessageToFriends(string roomName){		
		if (ReadyRoomList != null) {
			foreach (GameFriendInfo temp in ReadyRoomList) {					
				if (!temp.isHost) {
					ChatManager.Instance.SendStartGameMessage (temp.playfabID, roomName);
				}
			}
		}
	}

	/// <summary>
	/// Records the same friend statistic as StartGame, then stores the host's room name and begins
	/// joining.
	/// </summary>
	public void OnStartGame(string userID, Message msg){	
		bool isPlayFriend = false;
		if (ReadyRoomList != null) {			
			for (int i = 0; i < ReadyRoomList.Count; i++) {
				for (int j = 0; j < FriendsList.Count; j++) {
					if (ReadyRoomList [i].playfabID == FriendsList [j].playfabID) {
						isPlayFriend = true;
						break;
					}
				}
				if (isPlayFriend)
					break;
			}
		}
		if (isPlayFriend) {
			PlayerProfile.AddStat (PlayerProfile.Stats.Game5v5HaveFriends, 1);
		} else {
			PlayerProfile.AddStat (PlayerProfile.Stats.Game5v5NoFriends, 1);
		}
		PlayerProfile.SyncToPlayfab ();

		HostRoomName = msg.roomName;
		TryJoinFriendRoom ();
	}
	/// <summary>
	/// Retries itself through Invoke by name until it joins or gives up. It stops if already in a
	/// room or if panel 15, the 5v5 screen, is not active. While disconnected it starts a
	/// connection only from the fully Disconnected state and rechecks every 0.1 seconds.
	/// </summary>
	void TryJoinFriendRoom(){  
		if (PhotonNetwork.inRoom)
			return;
		if(!PanelManager.Instance.panels[15].gameObject.activeSelf)
			return; //return if not in 5v5 screen		
		if(!PhotonNetwork.connected){
			if(PhotonNetwork.networkingPeer.PeerState == ExitGames.Client.Photon.PeerStateValue.Disconnected){			
				PhotonNetworkManager.instance.ConnetToMaster();
			}			
			Invoke ("TryJoinFriendRoom", 0.1f);
			return;
		}	
		if(string.IsNullOrEmpty(HostRoomName)){
			Debug.Log("HostRoomName is null!!!");
			string leaderUserId = null;	
			foreach (GameFriendInfo temp in ReadyRoomList) {					
				if (temp.isHost) {
					leaderUserId = temp.playfabID;
					break;
				}
			}
            Debug.Log("leaderUserId:" + leaderUserId);
            // FindFriends answers asynchronously, so Friends may still be null here; the
            // one-second retry checks again.
            PhotonNetwork.FindFriends (new string[]{leaderUserId});
			if (PhotonNetwork.Friends == null) {
				Invoke ("TryJoinFriendRoom", 1f);
				return;
			}

			foreach (FriendInfo friend in PhotonNetwork.Friends) {				
				if(friend.Name.Equals(leaderUserId) && friend.IsInRoom){					
					HostRoomName = friend.Room;					
						break;					
				}
			}
		}
		// With no room name yet, polling continues every second until the host is found in a room.
		if (!string.IsNullOrEmpty (HostRoomName)) {
			Debug.Log ("Join room: " + HostRoomName);
			Menu.instance.JoinFriendsRoom (HostRoomName);
		} else {
			Invoke ("TryJoinFriendRoom", 1f);
		}
	}

	/// <summary>
	/// Returns the avatar value unchanged.
	/// </summary>
	public string GetAvatarIcon(string avatar){
		return avatar;
	}

	/// <summary>
	/// Returns false when a friend already has exactly this display name, and true otherwise.
	/// string.Equals compares ordinally and is case-sensitive.
	/// </summary>
	public bool SearchUserTest(string nickName){		
		foreach(GameFriendInfo temp in FriendsList){
			if(temp.name.Equals(nickName)){
				return false;
			}
		}
		return true;
	}
}
