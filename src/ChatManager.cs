/*
 * Keeps a Photon Chat connection for the local user and uses it for friend presence and private
 * messages. Update services the client once per accumulated second, then republishes the local
 * status and retries queued messages. The listener callbacks set m_connnected when traffic
 * arrives, reconnect on disconnect, and route incoming private messages by action type to
 * FriendsManager. Outgoing Send* methods build a Message, often change the local status first, and
 * fall back to the queue plus Reconnect when a send fails. ConnectToChatServer has to run first,
 * because most other methods use m_ChatClient without a null check.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon.Chat;

public class ChatManager : MonoBehaviour, IChatClientListener
{

    /// <summary>
    /// Set in Start, so Instance returns null until the first Start runs, and a later ChatManager's
    /// Start replaces it.
    /// </summary>
    private static ChatManager m_Instance = null;
    private ChatClient m_ChatClient;
    /// <summary>
    /// Seconds added up since the last Service call, which lets Update limit the work to about once
    /// a second.
    /// </summary>
    private float m_ServiceUpdateTime;
    /// <summary>
    /// Set by OnConnected and by any incoming private message or status update, and cleared by
    /// OnDisconnected; IsChatOnline ORs it with CanChat.
    /// </summary>
    private bool m_connnected;
    /// <summary>
    /// Numbering starts at 2, and the values travel as ints through SetOnlineStatus and are cast
    /// back in OnStatusUpdate: OFFLINE 2, ONLINE 3, READY_GAME 4, UNREADY_GAME 5, GAMING 6.
    /// </summary>
    public enum UserStatus
    {
        OFFLINE = 2,		// User is offline
        ONLINE,			// User is available
        READY_GAME,	// User is ready to play
        UNREADY_GAME, // cancel ready
        GAMING,		// User is currently playing
    }

    public UserStatus m_UserStatus = UserStatus.OFFLINE;
    /// <summary>
    /// Status before the latest change, restored on connect and on resume from pause;
    /// UpdateClientStatus moves m_UserStatus into it before each change.
    /// </summary>
    private UserStatus m_LastUserStatus = UserStatus.OFFLINE;

    /// <summary>
    /// Messages whose first send failed, held in order until SendMessageFromQueue resends them.
    /// </summary>
    private Queue<MessageQueueElement> m_MessageQueue = new Queue<MessageQueueElement>();
    private class MessageQueueElement
    {
        public string tartgetID;
        public Message message;

        public MessageQueueElement(string id, Message msg)
        {
            tartgetID = id;
            message = msg;
        }
    }

    public ChatManager()
    {

    }

    public bool IsGaming()
    {
        return this.m_UserStatus == UserStatus.GAMING;
    }

    void Start()
    {
        // DontDestroyOnLoad only works on root objects, so a manager placed under a parent shares
        // that parent's lifetime.
        if (transform.parent == null)
        {
            GameObject.DontDestroyOnLoad(this);
        }

        m_Instance = this;
    }

    // Static singleton property
    public static ChatManager Instance
    {
        get
        {
            return m_Instance;
        }
    }

    void Update()
    {

        // At 60 frames per second about 60 frames pass between Service calls, and status and queue
        // work happens only on those ticks and only once a client exists.
        m_ServiceUpdateTime += UnityEngine.Time.deltaTime;
        if (m_ChatClient != null && m_ServiceUpdateTime >= 1.0f)
        {
            m_ChatClient.Service(); // make sure to call this regularly! it limits effort internally, so calling often is ok!
            m_ServiceUpdateTime = 0.0f;	// reset after Service() call.

            // Republishing on every tick covers pushes that RefreshClientStatus skipped while the
            // client could not chat.
            RefreshClientStatus();
            SendMessageFromQueue();
        }

    }

    public bool IsChatOnline()
    {
        if (m_ChatClient == null)
        {
            return false;
        }

        // True once a callback or incoming traffic has set the flag, or whenever the client itself
        // reports it can chat.
        return m_connnected || m_ChatClient.CanChat;
    }

    public void ConnectToChatServer()
    {
        Debug.Log("[Chat] ConnectToChatServer.");
        // A new client replaces any earlier one; it uses UDP, and sends are handed to the
        // background worker.
        m_ChatClient = new ChatClient(this, ExitGames.Client.Photon.ConnectionProtocol.Udp);

        m_ChatClient.UseBackgroundWorkerForSending = true;

        // The PlayfabManager user ID becomes the chat user ID, which is why incoming senders are
        // compared against it and friends are added by playfabID.
        m_ChatClient.Connect(PhotonNetwork.PhotonServerSettings.ChatAppID, "1.0", new ExitGames.Client.Photon.Chat.AuthenticationValues(PlayfabManager.instance.UserID));

    }

    public void Logout()
    {
        m_ChatClient.Disconnect();
        // With the client null, Update stops servicing it and IsChatOnline returns false until
        // ConnectToChatServer runs again.
        m_ChatClient = null;
    }

    public void Reconnect()
    {
        // Reuses the existing client, so ConnectToChatServer must already have created one.
        m_ChatClient.Connect(PhotonNetwork.PhotonServerSettings.ChatAppID, "1.0", new ExitGames.Client.Photon.Chat.AuthenticationValues(PlayfabManager.instance.UserID));
    }

    public void OnDisconnected()
    {
        Debug.Log("[Chat] OnDisconnected.");
        m_connnected = false;
        // The reconnect starts at once, with no delay and no retry limit.
        this.Reconnect();
    }

    public void OnConnected()
    {
        Debug.Log("[Chat] OnConnected.");
        m_connnected = true;

        // Passing m_LastUserStatus makes that status current again, while UpdateClientStatus moves
        // the prior current value into m_LastUserStatus.
        this.UpdateClientStatus(m_LastUserStatus);
        // Registers the friends' playfabIDs with the chat client so their status changes reach
        // OnStatusUpdate.
        this.UpdateFriendsList(FriendsManager.Instance.FriendsList);

    }

    public void OnChatStateChange(ChatState state)
    {
        // use OnConnected() and OnDisconnected()
        // this method might become more useful in the future, when more complex states are being used.
        Debug.Log("[Chat] OnChatStateChange:" + state.ToString());

    }

    public void OnGetMessages(string channelName, string[] senders, object[] messages)
    {
        Debug.Log("[Chat] OnGetMessages.");

    }

    public void OnPrivateMessage(string sender, object message, string channelName)
    {
        // Any incoming message shows the link is alive.
        m_connnected = true;

        // Messages from the local user ID are dropped, so they are never dispatched to
        // FriendsManager.
        if (sender.Equals(PlayfabManager.instance.UserID))
        {
            // ignore own messages
            return;
        }

        Debug.Log("[Chat] OnPrivateMessage.");

        // The payload is expected to be a Dictionary<string, string>, from which Message reads its
        // action and fields.
        Message chatMessage = new Message(message as Dictionary<string, string>);

        // Each action goes to FriendsManager with the sender ID. READY_GAME and UNREADY_GAME both
        // map to OnReadyGame, with true or false. Actions that have no case here are ignored.
        switch (chatMessage.action)
        {
            case Message.ActionType.ACCEPT_GAME:
                FriendsManager.Instance.OnGameAccept(sender, chatMessage);
                break;
            case Message.ActionType.REQUEST_GAME:
                FriendsManager.Instance.OnInviteGame(sender, chatMessage);
                break;
            case Message.ActionType.REQUEST_FRIEND:
                FriendsManager.Instance.OnAddFriend(sender, chatMessage);
                break;
            case Message.ActionType.ACCEPT_FRIEND:
                FriendsManager.Instance.OnAcceptFriend(sender, chatMessage);
                break;
            case Message.ActionType.REMOVE_FRIEND:
                FriendsManager.Instance.OnRemoveFriend(sender, chatMessage);
                break;
            case Message.ActionType.READY_GAME:
                FriendsManager.Instance.OnReadyGame(sender, true);
                break;
            case Message.ActionType.UNREADY_GAME:
                FriendsManager.Instance.OnReadyGame(sender, false);
                break;
            case Message.ActionType.PLAYERINFO_GAME:
                FriendsManager.Instance.OnPlayerInfo(sender, chatMessage);
                break;
            case Message.ActionType.LEAVE_GAME:
                FriendsManager.Instance.OnLeaveReadyRom(sender);
                break;
            case Message.ActionType.START_GAME:
                FriendsManager.Instance.OnStartGame(sender, chatMessage);
                break;
            case Message.ActionType.LOADING_GAME:
                FriendsManager.Instance.OnLoadingGame(sender, chatMessage);
                break;

            case Message.ActionType.ACCEPT_GAME_FAIL:
                FriendsManager.Instance.OnJoinFriendGameFail(sender, chatMessage);
                break;
            case Message.ActionType.ACCEPT_GAME_SUCCESS:
                FriendsManager.Instance.OnJoinFriendGameSuccess(sender, chatMessage);
                break;
        }
    }

    public void UpdateClientStatus(UserStatus status)
    {
        Debug.Log("Update Client Status: " + status.ToString());

        // Example: going from ONLINE to GAMING leaves m_LastUserStatus ONLINE and m_UserStatus
        // GAMING; if the client cannot chat, the push waits for the next Update tick.
        m_LastUserStatus = m_UserStatus;
        m_UserStatus = status;

        this.RefreshClientStatus();
    }

    private void FixUserStatus()
    {
        // On the Menu scene, when no invite UI is visible, the stored status is forced to ONLINE,
        // whatever was set before.
        if (SceneManagerHelper.ActiveSceneName.Equals("Menu"))
        {
            if (InviteDisplayUI.instance == null ||
              !InviteDisplayUI.instance.gameObject.activeSelf)
            {
                m_UserStatus = UserStatus.ONLINE;
            }
        }
    }

    private void RefreshClientStatus()
    {
        // Skipped while the client cannot chat; Update calls this again on its next tick.
        if (m_ChatClient != null && m_ChatClient.CanChat)
        {
            FixUserStatus();

            // Sent as the enum's int value, so GAMING goes out as 6.
            m_ChatClient.SetOnlineStatus((int)m_UserStatus);
        }

    }

    public void OnSubscribed(string[] channels, bool[] results)
    {
    }

    public void OnUnsubscribed(string[] channels)
    {
    }

    public void OnStatusUpdate(string user, int status, bool gotMessage, object message)
    {
        Debug.Log("[Chat] OnStatusUpdate user:" + user + " status:" + status);
        // A status update also shows the connection is alive.
        m_connnected = true;

        // The int is cast straight back to UserStatus, so 3 arrives as ONLINE.
        FriendsManager.Instance.OnFriendStatusChanged(user, (UserStatus)status, message);
    }

    public void DebugReturn(ExitGames.Client.Photon.DebugLevel level, string message)
    {
        Debug.Log("[Chat] DebugReturn:" + message);
    }

    #region ChatRooms

    /// <summary>
    /// Registers the given friends' playfabIDs so their presence is reported; a null or empty list
    /// sends nothing, and m_ChatClient must exist.
    /// </summary>
    public void UpdateFriendsList(List<GameFriendInfo> friendList)
    {
        // add all friends
        if (friendList != null)
        {
            List<string> newFriends = new List<string>();
            foreach (GameFriendInfo friend in friendList)
            {
                newFriends.Add(friend.playfabID);
            }

            if (newFriends.Count > 0)
            {
                m_ChatClient.AddFriends(newFriends.ToArray());
            }
        }

    }

    public void SendInviteMessage(string targetID, bool isHost)
    {
        this.SendMessage(targetID, Message.InviteGameMessage(PlayfabManager.instance.UserID, targetID, isHost));
    }

    public void SendAcceptGameMessage(string targetID)
    {
        // The local user is marked READY_GAME before the acceptance goes out.
        this.UpdateClientStatus(UserStatus.READY_GAME);
        this.SendMessage(targetID, Message.AcceptGameMessage(PlayfabManager.instance.UserID, targetID));
    }

    public void SendAcceptGameResultMessage(string targetID, bool success)
    {
        this.SendMessage(targetID, Message.AcceptGameResultMessage(PlayfabManager.instance.UserID, success));
    }

    public void SendRejectGameMessage(string targetID)
    {
        this.SendMessage(targetID, Message.RejectGameMessage(PlayfabManager.instance.UserID, targetID));
    }

    public void SendReadyMessage(string targetID)
    {
        this.UpdateClientStatus(UserStatus.READY_GAME);
        this.SendMessage(targetID, Message.ReadyGameMessage());
    }

    public void SendUnReadyMessage(string targetID)
    {
        this.UpdateClientStatus(UserStatus.UNREADY_GAME);
        this.SendMessage(targetID, Message.UnReadyGameMessage());
    }

    public void SendLeaveReadyRoomMessage(string targetID)
    {
        this.SendMessage(targetID, Message.LeaveReadyRoomMessage());
    }


    public void SendPlayerInfoMessage(string targetID, string playersInfo)
    {
        this.SendMessage(targetID, Message.PlayerInfoMessage(playersInfo));
    }



    public void SendStartGameMessage(string targetID, string roomName)
    {
        // Starting and loading messages both switch the local status to GAMING before sending.
        this.UpdateClientStatus(UserStatus.GAMING);
        this.SendMessage(targetID, Message.StartGameMessage(targetID, roomName));
    }

    public void SendLoadingMessage(string targetID)
    {
        this.UpdateClientStatus(UserStatus.GAMING);
        this.SendMessage(targetID, Message.LoadingGameMessage(targetID));
    }

    /// <summary>
    /// Tries an immediate send. If the client refuses it, the message is queued, a reconnect
    /// starts, and SendMessageFromQueue resends it once the client can chat; m_ChatClient must not
    /// be null.
    /// </summary>
    private void SendMessage(string tartgetID, Message msg)
    {
        MessageQueueElement ele = new MessageQueueElement(tartgetID, msg);

        if (!m_ChatClient.SendPrivateMessage(tartgetID, msg.ToDictionary()))
        {
            // if failed, enqueue message
            m_MessageQueue.Enqueue(ele);
            Debug.Log("Can not send message, SendPrivateMessage false.");

            this.Reconnect();
        }
    }

    private void SendMessageFromQueue()
    {
        // Sends from the front of the queue and removes a message only after it is sent. At the
        // first failure it reconnects and stops, so the order of messages is kept.
        if (m_MessageQueue.Count > 0 && m_ChatClient.CanChat)
        {
            for (int i = 0; i < m_MessageQueue.Count; ++i)
            {
                var ele = m_MessageQueue.Peek();
                
                if (m_ChatClient.SendPrivateMessage(ele.tartgetID, ele.message.ToDictionary()))
                {
                    m_MessageQueue.Dequeue();
                }
                else
                {
                    this.Reconnect();
                    break;
                }
            }
        }
    }

    // friend
    public void SendAddFriendMessage(string targetID)
    {
        this.SendMessage(targetID, Message.FriendRequestMessage(PlayfabManager.instance.UserID, targetID));
    }

    public void AcceptFriendRequest(string targetID)
    {
        this.SendMessage(targetID, Message.AcceptFriendMessage(PlayfabManager.instance.UserID, targetID));
    }

    public void SendRemoveFriend(string targetID)
    {
        this.SendMessage(targetID, Message.RemoveFriendMessage());
    }


    #endregion


    public void OnApplicationPause(bool pause)
    {
        // Example: while GAMING, pausing stores GAMING as the last status and publishes OFFLINE;
        // resuming passes GAMING back in and publishes it again.
        if (pause)
        {
            this.UpdateClientStatus(UserStatus.OFFLINE);
        }
        else
        {

            this.UpdateClientStatus(m_LastUserStatus);
        }
    }

    public void OnApplicationQuit()
    {
        // The UTC quit time is stored as a 14-digit yyyyMMddHHmmss string before the status goes
        // to OFFLINE.
        PlayerPrefs.SetString("JN_lastQuitTime", DateTime.UtcNow.ToString("yyyyMMddHHmmss"));

        this.UpdateClientStatus(UserStatus.OFFLINE);
    }
}
