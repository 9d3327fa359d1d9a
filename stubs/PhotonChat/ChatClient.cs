// Stand-in for Photon Chat's ChatClient, IChatClientListener, ChatState and AuthenticationValues (namespace
// ExitGames.Client.Photon.Chat, not rebuilt): a client of the in-process chat server (ChatServer). Every
// callback reaches the listener from this client's Service().
using System;
using System.Collections.Generic;

namespace ExitGames.Client.Photon.Chat
{
    public interface IChatClientListener
    {
        void DebugReturn(DebugLevel level, string message);
        void OnDisconnected();
        void OnConnected();
        void OnChatStateChange(ChatState state);
        void OnGetMessages(string channelName, string[] senders, object[] messages);
        void OnPrivateMessage(string sender, object message, string channelName);
        void OnSubscribed(string[] channels, bool[] results);
        void OnUnsubscribed(string[] channels);
        void OnStatusUpdate(string user, int status, bool gotMessage, object message);
    }

    /// <summary>
    /// Only four states here; Photon Chat's ChatState also has the authenticating,
    /// connected-to-name-server and disconnecting steps in between, which this stub never goes
    /// through.
    /// </summary>
    public enum ChatState { Uninitialized, ConnectingToNameServer, ConnectedToFrontEnd, Disconnected }

    public class AuthenticationValues
    {
        public AuthenticationValues(string userId)
        {
            UserId = userId;
        }

        public string UserId { get; set; }
    }

    public class ChatClient
    {
        readonly IChatClientListener m_listener;
        readonly Queue<Action<IChatClientListener>> m_inbox = new Queue<Action<IChatClientListener>>();
        internal readonly HashSet<string> friends = new HashSet<string>();
        internal string userId;
        ChatState m_state = ChatState.Uninitialized;

        /// <summary>
        /// The protocol argument is ignored here, whereas Photon Chat's ChatClient chooses its
        /// transport from it.
        /// </summary>
        public ChatClient(IChatClientListener listener, ConnectionProtocol protocol = ConnectionProtocol.Udp)
        {
            m_listener = listener;
        }

        /// <summary>
        /// A plain flag with no effect here; in Photon Chat it makes sending run on a background
        /// thread.
        /// </summary>
        public bool UseBackgroundWorkerForSending { get; set; }

        public bool CanChat => m_state == ChatState.ConnectedToFrontEnd;

        // the connection completes on the next Service()
        public bool Connect(string appId, string appVersion, AuthenticationValues authValues)
        {
            if (m_state == ChatState.ConnectingToNameServer || CanChat) return false;
            userId = string.IsNullOrEmpty(authValues?.UserId) ? Guid.NewGuid().ToString() : authValues.UserId;
            SetState(ChatState.ConnectingToNameServer);
            return true;
        }

        public void Disconnect()
        {
            if (m_state == ChatState.Uninitialized || m_state == ChatState.Disconnected) return;
            if (CanChat) ChatServer.Leave(this);
            friends.Clear();
            SetState(ChatState.Disconnected);
            Post(l => l.OnDisconnected());
        }

        // delivers what arrived for this client
        public void Service()
        {
            if (m_state == ChatState.ConnectingToNameServer)
            {
                SetState(ChatState.ConnectedToFrontEnd);
                Post(l => l.OnConnected());
                ChatServer.Join(this);
            }
            while (m_inbox.Count > 0) m_inbox.Dequeue()(m_listener);
        }

        public bool SetOnlineStatus(int status)
        {
            if (!CanChat) return false;
            ChatServer.SetStatus(userId, status);
            return true;
        }

        // status updates of these users will arrive; the current status of those online comes at once
        public bool AddFriends(string[] friends)
        {
            if (!CanChat || friends == null) return false;
            ChatServer.AddFriends(this, friends);
            return true;
        }

        // reaches the target's clients and comes back to this one, as Photon does
        public bool SendPrivateMessage(string target, object message)
        {
            if (!CanChat || string.IsNullOrEmpty(target)) return false;
            ChatServer.SendPrivate(this, target, message);
            return true;
        }

        void SetState(ChatState state)
        {
            m_state = state;
            Post(l => l.OnChatStateChange(state));
        }

        internal void Post(Action<IChatClientListener> callback) => m_inbox.Enqueue(callback);

        internal void Drop()
        {
            m_state = ChatState.Disconnected;
            m_inbox.Clear();
            friends.Clear();
        }
    }
}
