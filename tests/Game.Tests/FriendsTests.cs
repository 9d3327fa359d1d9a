using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon.Chat;
using PlayFab;
using PlayFab.ClientModels;
using PlayFab.Json;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Status = ChatManager.UserStatus;
using Action = Message.ActionType;

/// <summary>
/// Friends, presence and party invites, from the start's menu scene. The friend plays on another
/// device: a PlayFab account of its own (PlayFabHost.As acts as it) and a second chat client.
/// </summary>
public class FriendsTests : Game
{
    /// <summary> The friend's side: its account and chat client, and what reached it. </summary>
    class Friend : IChatClientListener
    {
        public readonly string id, name;
        public readonly ChatClient chat;
        public readonly List<Message> got = new List<Message>();
        public readonly Dictionary<string, int> seen = new Dictionary<string, int>();

        public Friend(string a_name, int a_level = 1, string a_avatar = null)
        {
            name = a_name;
            id = PlayFabHost.CreateAccount(a_name);
            var account = PlayFabHost.accounts[id];
            account.DisplayName = a_name;
            account.AvatarUrl = a_avatar;
            account.Statistics["Level"] = a_level;
            chat = new ChatClient(this);
        }

        public void GoOnline(Status a_status = Status.ONLINE)
        {
            chat.Connect("any", "1.0", new ExitGames.Client.Photon.Chat.AuthenticationValues(id));
            chat.Service();
            chat.SetOnlineStatus((int)a_status);
            chat.AddFriends(PlayFabHost.accounts[id].Friends.ToArray());
        }

        public void Send(string a_to, Action a_action, Action<Message> a_fill = null)
        {
            var message = new Message { action = a_action, userID = id, userName = name, equip = "0,0,0,0,0", level = 3, eloRating = 1000 };
            a_fill?.Invoke(message);
            chat.SendPrivateMessage(a_to, message.ToDictionary());
        }

        /// <summary> Runs a PlayFab cloud-script friend function as this friend. </summary>
        public void Cloud(string a_function, string a_other, JsonObject a_message = null)
        {
            var args = new JsonObject { { "FriendPlayFabId", a_other } };
            if (a_message != null) args.Add("Message", a_message);
            PlayFabHost.As(id, () => PlayFabClientAPI.ExecuteCloudScript(new ExecuteCloudScriptRequest { FunctionName = a_function, FunctionParameter = args }, null, null));
        }

        public Message Last(Action a_action) => got.LastOrDefault(m => m.action == a_action);

        public void DebugReturn(ExitGames.Client.Photon.DebugLevel level, string message) { }
        public void OnDisconnected() { }
        public void OnConnected() { }
        public void OnChatStateChange(ChatState state) { }
        public void OnGetMessages(string channelName, string[] senders, object[] messages) { }
        public void OnPrivateMessage(string sender, object message, string channelName)
        {
            if (sender != id) got.Add(new Message((Dictionary<string, string>)message));
        }
        public void OnSubscribed(string[] channels, bool[] results) { }
        public void OnUnsubscribed(string[] channels) { }
        public void OnStatusUpdate(string user, int status, bool gotMessage, object message) => seen[user] = status;
    }

    readonly List<Friend> friends = new List<Friend>();
    MenuScene menu;

    string Me => PlayfabManager.instance.UserID;

    /// <summary> Boots to the menu as a returning player already befriended with a_friends. </summary>
    MenuScene ToMenuWith(params Friend[] a_friends)
    {
        friends.AddRange(a_friends);
        menu = ToMenu(a_account =>
        {
            PlayedTutorial(a_account);
            foreach (var friend in a_friends)
            {
                a_account.Friends.Add(friend.id);
                PlayFabHost.accounts[friend.id].Friends.Add(a_account.PlayFabId);
            }
        });
        return menu;
    }

    /// <summary> Runs frames, servicing the friends' chat clients, until a_done (false after a_seconds). </summary>
    bool Run(Func<bool> a_done, float a_seconds = 5f) => EngineHost.RunUntil(() =>
    {
        foreach (var friend in friends) friend.chat.Service();
        return a_done();
    }, a_seconds);

    void Wait(float a_seconds) => Run(() => false, a_seconds);

    /// <summary> The friends screen's live rows (friends, then requests) by name. </summary>
    UIFriendInfoListElement Row(string a_name, bool a_request = false)
    {
        var parent = a_request ? menu.friends.FriendRequestList.listParent.gameObject : menu.friendList.m_infoParent.gameObject;
        return SceneKit.All<UIFriendInfoListElement>(parent).FirstOrDefault(r => r && Text(r, "nameText") == a_name);
    }

    static string Text(Component a_owner, string a_field) => ((Text)SceneKit.Get(a_owner, a_field)).text;

    static Button Press(GameObject a_parent, string a_button)
    {
        var button = a_parent.GetComponentsInChildren<Button>(true).First(b => b.name == a_button);
        button.onClick.Invoke();
        return button;
    }

    [Fact]
    public void ChatConnectsAfterLoginAndFriendPresenceReachesTheLists()
    {
        var bob = new Friend("Bob");
        ToMenuWith(bob);
        bob.GoOnline();

        Assert.True(Run(() => Row("Bob") && Text(Row("Bob"), "statusText").Contains("Online")), "Bob is not shown online");
        Assert.True(ChatManager.Instance.IsChatOnline());
        Assert.Equal(Status.ONLINE, FriendsManager.Instance.FriendsList.Single().status);
        Assert.Equal((int)Status.ONLINE, bob.seen[Me]);

        bob.chat.SetOnlineStatus((int)Status.GAMING);
        Assert.True(Run(() => Text(Row("Bob"), "statusText").Contains("Fighting")), "Bob is not shown in a game");
        bob.chat.Disconnect();
        Assert.True(Run(() => Text(Row("Bob"), "statusText").Contains("Offline")), "Bob is not shown offline");
        Assert.False(((GameObject)SceneKit.Get(Row("Bob"), "onlineIcon")).activeSelf);
    }
}
