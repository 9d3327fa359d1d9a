// Stand-in for the Photon Chat server (Photon Cloud, not rebuilt): one in-process server shared by every
// ChatClient of the process. It keeps who is online with which status, who asked for whose status, and
// routes private messages. Cleared by EngineHost.Reset.
using System.Collections.Generic;
using UnityEngine;

namespace ExitGames.Client.Photon.Chat
{
    internal static class ChatServer
    {
        const int Offline = 0, Online = 2;   // Photon Chat's status values for leaving and joining

        static readonly List<ChatClient> s_clients = new List<ChatClient>();
        static readonly Dictionary<string, int> s_status = new Dictionary<string, int>();

        static ChatServer()
        {
            EngineHost.Resetting += () =>
            {
                foreach (ChatClient c in s_clients) c.Drop();
                s_clients.Clear();
                s_status.Clear();
            };
        }

        internal static void Join(ChatClient client)
        {
            s_clients.Add(client);
            if (!s_status.ContainsKey(client.userId)) SetStatus(client.userId, Online);
        }

        internal static void Leave(ChatClient client)
        {
            s_clients.Remove(client);
            if (s_clients.Exists(c => c.userId == client.userId)) return;
            s_status.Remove(client.userId);
            Notify(client.userId, Offline);
        }

        internal static void SetStatus(string user, int status)
        {
            s_status[user] = status;
            Notify(user, status);
        }

        static void Notify(string user, int status)
        {
            foreach (ChatClient c in s_clients)
                if (c.friends.Contains(user)) c.Post(l => l.OnStatusUpdate(user, status, false, null));
        }

        internal static void AddFriends(ChatClient client, string[] users)
        {
            foreach (string user in users)
            {
                if (user == null) continue;
                client.friends.Add(user);
                // the current status of one online comes at once, also when asked for again
                if (s_status.TryGetValue(user, out int status)) client.Post(l => l.OnStatusUpdate(user, status, false, null));
            }
        }

        internal static void SendPrivate(ChatClient from, string target, object message)
        {
            string sender = from.userId, channel = sender + ":" + target;
            from.Post(l => l.OnPrivateMessage(sender, Copy(message), channel));
            foreach (ChatClient c in s_clients)
                if (c != from && c.userId == target) c.Post(l => l.OnPrivateMessage(sender, Copy(message), channel));
        }

        // what arrives is a copy, as after a trip over the network
        static object Copy(object message) =>
            message is Dictionary<string, string> d ? new Dictionary<string, string>(d) : message;
    }
}
