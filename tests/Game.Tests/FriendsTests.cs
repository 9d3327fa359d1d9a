/*
 * Drives friends, presence and party invites on the menu against simulated second players, each
 * with a PlayFab account from PlayFabHost and its own chat client. A Friend listens to its own
 * ChatClient, recording private messages from others in got and status updates in seen. ToMenuWith
 * registers the friends, boots to the menu through ToMenu (optionally befriending them on the
 * server first) and waits for the player's chat. Chat traffic in both directions only moves while
 * Run or Wait steps frames, because Run services every registered friend's client on each frame.
 * Tests act as a friend with Send or Cloud, then poll UI rows, FriendsManager lists and what the
 * friend received.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon.Chat;
using PlayFab;
using PlayFab.ClientModels;
using PlayFab.Json;
using UnityEngine;
using UnityEngine.UI;
using Warrior.Ability;
using Xunit;
using Status = ChatManager.UserStatus;
using Action = Message.ActionType;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>
/// Friends, presence and party invites, from the start's menu scene. The friend plays on another
/// device: a PlayFab account of its own (PlayFabHost.As acts as it) and a second chat client.
/// </summary>
public class FriendsTests : Game
{
    /// <summary> The friend's side: its account and chat client, and what reached it. </summary>
    public class Friend : IChatClientListener
    {
        /// <summary>
        /// id is the PlayFab id CreateAccount returned; the chat client also authenticates with it,
        /// so the player's messages to id reach this friend.
        /// </summary>
        public readonly string id, name;
        public readonly ChatClient chat;
        /// <summary>
        /// Private messages from other users in arrival order; Last searches from the end, so the
        /// newest message of an action wins.
        /// </summary>
        public readonly List<Message> got = new List<Message>();
        /// <summary>
        /// Latest status number per user id reported to this friend's client; it only fills for
        /// users passed to AddFriends in GoOnline.
        /// </summary>
        public readonly Dictionary<string, int> seen = new Dictionary<string, int>();

        /// <summary>
        /// The account exists as soon as the Friend is built, so its id can be befriended or
        /// targeted before the menu boots; a_level becomes the "Level" statistic the rows show as
        /// "Lv".
        /// </summary>
        public Friend(string a_name, int a_level = 1, string a_avatar = null)
        {
            name = a_name;
            id = PlayFabHost.CreateAccount(a_name);
            var account = PlayFabHost.accounts[id];
            account.DisplayName = a_name;
            account.AvatarUrl = a_avatar;
            account.Statistics["Level"] = a_level;
            // The friend is its own listener, which is how the callbacks below fill got and seen.
            chat = new ChatClient(this);
        }

        /// <summary> Makes the friend and a_account friends on the server, both ways. </summary>
        public void Befriend(PlayFabAccount a_account)
        {
            // Each side's Friends gets the other's id, so the two server-side lists agree before
            // the game reads them.
            a_account.Friends.Add(id);
            PlayFabHost.accounts[id].Friends.Add(a_account.PlayFabId);
        }

        public void GoOnline()
        {
            // The auth user id is the PlayFab id, which makes it the address the game uses for
            // this friend.
            chat.Connect("any", "1.0", new ExitGames.Client.Photon.Chat.AuthenticationValues(id));
            // One Service right after Connect; all later servicing comes from Run.
            chat.Service();
            chat.SetOnlineStatus((int)Status.ONLINE);
            // The friend list is read now, so Befriend must come before GoOnline for seen to
            // receive the player's status.
            chat.AddFriends(PlayFabHost.accounts[id].Friends.ToArray());
        }

        /// <summary>
        /// Builds a message with fixed defaults (equip "0,0,0,0,0", level 3, elo 1000), lets a_fill
        /// override fields, sends it, and returns its dictionary so callers can reuse the same
        /// fields.
        /// </summary>
        public Dictionary<string, string> Send(string a_to, Action a_action, Action<Message> a_fill = null)
        {
            var message = new Message { action = a_action, userID = id, targetID = a_to, userName = name, equip = "0,0,0,0,0", level = 3, eloRating = 1000 };
            a_fill?.Invoke(message);
            chat.SendPrivateMessage(a_to, message.ToDictionary());
            return message.ToDictionary();
        }

        /// <summary> A friend request as the game sends one: the cloud-script function, then the chat message. </summary>
        public void AskToBeFriends(string a_to)
        {
            var json = new JsonObject();
            // The chat message goes out first, and its fields then become the "Message" argument
            // of the cloud call.
            foreach (var field in Send(a_to, Action.REQUEST_FRIEND)) json.Add(field.Key, field.Value);
            Cloud("SendFriendRequest", a_to, json);
        }

        /// <summary> Runs a PlayFab cloud-script friend function as this friend. </summary>
        public void Cloud(string a_function, string a_other, JsonObject a_message = null)
        {
            var args = new JsonObject { { "FriendPlayFabId", a_other } };
            if (a_message != null) args.Add("Message", a_message);
            // PlayFabHost.As runs the call as this friend's account; both callbacks are null, so
            // tests see the outcome only through server state.
            PlayFabHost.As(id, () => PlayFabClientAPI.ExecuteCloudScript(new ExecuteCloudScriptRequest { FunctionName = a_function, FunctionParameter = args }, null, null));
        }

        /// <summary>
        /// Null when no message of that action has arrived.
        /// </summary>
        public Message Last(Action a_action) => got.LastOrDefault(m => m.action == a_action);

        public void DebugReturn(ExitGames.Client.Photon.DebugLevel level, string message) { }
        public void OnDisconnected() { }
        public void OnConnected() { }
        public void OnChatStateChange(ChatState state) { }
        public void OnGetMessages(string channelName, string[] senders, object[] messages) { }
        public void OnPrivateMessage(string sender, object message, string channelName)
        {
            // A message this friend sent itself is skipped; the payload is read as the string
            // dictionary form Send also produces.
            if (sender != id) got.Add(new Message((Dictionary<string, string>)message));
        }
        public void OnSubscribed(string[] channels, bool[] results) { }
        public void OnUnsubscribed(string[] channels) { }
        /// <summary>
        /// Overwrites, so only the newest status per user is kept.
        /// </summary>
        public void OnStatusUpdate(string user, int status, bool gotMessage, object message) => seen[user] = status;
    }

    /// <summary>
    /// Every friend passed to ToMenuWith; Run services all of them.
    /// </summary>
    readonly List<Friend> friends = new List<Friend>();
    MenuScene menu;

    /// <summary>
    /// The player's PlayFab id, readable only after login.
    /// </summary>
    string Me => PlayfabManager.instance.UserID;

    /// <summary> Boots to the menu as a returning player (befriended with a_friends when a_befriended) whose chat is on. </summary>
    void ToMenuWith(bool a_befriended, params Friend[] a_friends)
    {
        // Registered before booting so each later Run services their chat.
        friends.AddRange(a_friends);
        // The account callback runs before the splash loads: a returning player, and the Where
        // with a constant predicate befriends either all a_friends or none.
        menu = ToMenu(a_account =>
        {
            PlayedTutorial(a_account);
            foreach (var friend in a_friends.Where(_ => a_befriended)) friend.Befriend(a_account);
        });
        // Tests start only once the player's chat reports online.
        Assert.True(Run(() => ChatManager.Instance.IsChatOnline()), "the chat did not connect");
    }

    /// <summary> Runs frames, servicing the friends' chat clients, until a_done (false after a_seconds). </summary>
    bool Run(Func<bool> a_done, float a_seconds = 5f) => EngineHost.RunUntil(() =>
    {
        // Servicing the friend clients each frame is what delivers messages and presence for them.
        foreach (var friend in friends) friend.chat.Service();
        return a_done();
    }, a_seconds);

    /// <summary>
    /// The predicate never holds, so frames run until a_seconds pass; the false result is dropped.
    /// </summary>
    void Wait(float a_seconds) => Run(() => false, a_seconds);

    /// <summary> The friends screen's live rows (friends, then requests) by name. </summary>
    UIFriendInfoListElement Row(string a_name, bool a_request = false)
    {
        // Request rows and friend rows sit under different parents.
        var parent = a_request ? menu.friends.FriendRequestList.listParent.gameObject : menu.friendList.m_infoParent.gameObject;
        // The r test skips destroyed rows, since destroyed Unity objects compare false; null when
        // no name matches, which tests use to check a row is gone.
        return SceneKit.All<UIFriendInfoListElement>(parent).FirstOrDefault(r => r && TextOf(r, "nameText").text == a_name);
    }

    /// <summary> The room list a host sends: a_host hosting, the player invited. </summary>
    string Roster(Friend a_host) => new JsonArray { Seat(a_host.id, a_host.name, true), Seat(Me, "Me", false) }.ToString();

    /// <summary>
    /// One room entry with every value as a string: unready status, level "3"; Roster puts the host
    /// first and the player, named "Me", second.
    /// </summary>
    static JsonObject Seat(string a_id, string a_name, bool a_host) => new JsonObject
    {
        { MessageKey.userID, a_id }, { MessageKey.userName, a_name }, { MessageKey.equip, "0,0,0,0,0" },
        { MessageKey.isHost, a_host.ToString() }, { MessageKey.level, "3" }, { MessageKey.userStatus, ((int)Status.UNREADY_GAME).ToString() },
    };

    /// <summary> a_host invites the player, who agrees in the popup. </summary>
    void AcceptInviteOf(Friend a_host)
    {
        // isHost marks the invite as coming from a host.
        a_host.Send(Me, Action.REQUEST_GAME, m => m.isHost = true);
        Assert.True(Run(() => PopupMessage != null && PopupMessage.Contains("invited you")), "no invitation");
        // OK is pressed with no extra frames; the ACCEPT_GAME reply is then awaited through Run,
        // which also services the host's chat.
        Okay(0);
        Assert.True(Run(() => a_host.Last(Action.ACCEPT_GAME) != null));
    }

    /// <summary> <see cref="AcceptInviteOf"/> a_host, who then takes the player into its ready room. </summary>
    void JoinReadyRoomOf(Friend a_host)
    {
        AcceptInviteOf(a_host);
        // The host confirms the join and sends the roster; the invitee's game then sends
        // READY_GAME on its own, with no button pressed.
        a_host.Send(Me, Action.ACCEPT_GAME_SUCCESS);
        a_host.Send(Me, Action.PLAYERINFO_GAME, m => m.playersInfo_JsonArray = Roster(a_host));
        Assert.True(Run(() => a_host.Last(Action.READY_GAME) != null), "not readied");
    }

    /// <summary>
    /// Looks the button up by object name, inactive children included; First throws when none
    /// matches.
    /// </summary>
    static void Press(GameObject a_row, string a_button) => a_row.GetComponentsInChildren<Button>(true).First(b => b.name == a_button).onClick.Invoke();

    [Fact]
    public void ChatConnectsAfterLoginAndFriendPresenceReachesTheLists()
    {
        var bob = new Friend("Bob");
        ToMenuWith(true, bob);
        bob.GoOnline();

        // Row is tested first so the status text is read only once the row exists.
        Assert.True(Run(() => Row("Bob") && TextOf(Row("Bob"), "statusText").text.Contains("Online")), "Bob is not shown online");
        Assert.True(ChatManager.Instance.IsChatOnline());
        Assert.Equal(Status.ONLINE, FriendsManager.Instance.FriendsList.Single().status);
        // The player's status reached Bob because Bob subscribed to his friends in GoOnline.
        Assert.Equal((int)Status.ONLINE, bob.seen[Me]);

        // GAMING shows as "Fighting" and a disconnect as "Offline".
        bob.chat.SetOnlineStatus((int)Status.GAMING);
        Assert.True(Run(() => TextOf(Row("Bob"), "statusText").text.Contains("Fighting")), "Bob is not shown in a game");
        bob.chat.Disconnect();
        Assert.True(Run(() => TextOf(Row("Bob"), "statusText").text.Contains("Offline")), "Bob is not shown offline");
        Assert.False(((GameObject)SceneKit.Get(Row("Bob"), "onlineIcon")).activeSelf);
    }

    [Fact]
    public void FriendListFillsTheFriendsScreenAndTheReadyRoomsInviteList()
    {
        var bob = new Friend("Bob", 7);
        var cat = new Friend("Cat", 2);
        // Cat never goes online; a last login three days back yields the "Offline 3d" label
        // checked below.
        PlayFabHost.accounts[cat.id].LastLogin = DateTime.UtcNow.AddDays(-3);
        ToMenuWith(true, bob, cat);
        bob.GoOnline();
        Assert.True(Run(() => Row("Bob") && TextOf(Row("Bob"), "statusText").text.Contains("Online")));

        // Two friends out of a limit shown as 65.
        Assert.Equal("2/65", TextOf(menu.friends, "friendsCountText").text);
        Assert.Equal("Lv7", TextOf(Row("Bob"), "levelText").text);
        Assert.Equal("<color=#6B6B6BFF>Offline 3d</color>", TextOf(Row("Cat"), "statusText").text);
        // Bob, online, is listed above Cat, offline.
        Assert.True(Row("Bob").Index < Row("Cat").Index);
        Assert.Equal(2, PlayerProfile.GetStat(PlayerProfile.Stats.FriendsCount));

        menu.play5v5.onClick.Invoke();
        Wait(1f);
        Assert.True(menu.panelManager.IsScreenEnabled(PanelID.InviteRoom));
        var rows = SceneKit.All<FriendListElement>(menu.inviteFriends.gameObject).Where(r => r).ToList();
        Assert.Equal(new[] { "Bob", "Cat" }, rows.Select(r => r.name.text));
        // Only the online friend gets an invite button.
        Assert.True(rows[0].invite.activeSelf && rows[0].online.activeSelf);
        Assert.False(rows[1].invite.activeSelf);
        Assert.Equal("Lv2", rows[1].leve.text);
    }

    [Fact]
    public void HostInvitesAFriendWhoReadiesAndTheStartedPartyMatchIsSentToThem()
    {
        var bob = new Friend("Bob");
        ToMenuWith(true, bob);
        bob.GoOnline();
        Assert.True(Run(() => FriendsManager.Instance.FriendsList[0].status == Status.ONLINE));

        menu.play5v5.onClick.Invoke();
        Wait(0.5f);
        // Opening the 5v5 room sets the player's presence to READY_GAME, which Bob's client sees.
        Assert.Equal((int)Status.READY_GAME, bob.seen[Me]);
        // Green START while the player is alone in the room.
        Assert.Equal("<color=#0C9440FF>START</color>", TextOf(menu.invite, "statusText").text);
        SceneKit.All<FriendListElement>(menu.inviteFriends.gameObject).First(r => r).invite.GetComponent<Button>().onClick.Invoke();
        Assert.True(Run(() => bob.Last(Action.REQUEST_GAME) != null));
        Assert.True(bob.Last(Action.REQUEST_GAME).isHost);

        // Bob's accept makes the host answer with ACCEPT_GAME_SUCCESS and then the roster.
        bob.Send(Me, Action.ACCEPT_GAME);
        Assert.True(Run(() => bob.Last(Action.PLAYERINFO_GAME) != null));
        Assert.NotNull(bob.Last(Action.ACCEPT_GAME_SUCCESS));
        Assert.Equal(2, FriendsManager.Instance.ReadyRoomList.Count);
        // With an unready member, START turns grey and the ready button is disabled until
        // READY_GAME arrives.
        Assert.Equal("<color=#767676FF>START</color>", TextOf(menu.invite, "statusText").text);
        Assert.False(menu.readyButton.enabled);

        bob.Send(Me, Action.READY_GAME);
        Assert.True(Run(() => menu.readyButton.enabled));
        menu.readyButton.onClick.Invoke();
        // Room creation and loading get 30 seconds; LOADING_GAME arrives along with START_GAME.
        Assert.True(Run(() => bob.Last(Action.START_GAME) != null, 30f), "no start message");
        Assert.NotNull(bob.Last(Action.LOADING_GAME));
        Assert.Equal(PhotonNetwork.room.Name, bob.Last(Action.START_GAME).roomName);
        Assert.Equal(1, PlayerProfile.GetStat(PlayerProfile.Stats.Game5v5HaveFriends));
        Assert.True(Run(() => Scene == "Match5v5"), "the party match did not start");
    }

    [Fact]
    public void InvitedPlayerAgreesReadiesAndFollowsTheHostIntoItsRoom()
    {
        var bob = new Friend("Bob");
        ToMenuWith(true, bob);
        bob.GoOnline();

        JoinReadyRoomOf(bob);
        Assert.True(menu.panelManager.IsScreenEnabled(PanelID.InviteRoom));
        // The list holds the player first and Bob second, the reverse of the roster Bob sent.
        Assert.Equal(new[] { Me, bob.id }, FriendsManager.Instance.ReadyRoomList.Select(f => f.playfabID));
        Assert.Equal("<color=#9C571BFF>CANCEL</color>", TextOf(menu.invite, "statusText").text);

        bob.Send(Me, Action.LOADING_GAME);
        // LOADING_GAME from the host moves the invitee to the searching screen.
        Assert.True(Run(() => menu.panelManager.IsScreenEnabled(PanelID.SearchingForGame)));
        // Bob's device creates its 5v5 room (C1: the mode) on team 0, loads the match, then sends the start.
        PhotonNetwork.HostOpenRoom("BobsRoom", bob.id, new Hashtable { { "team", 0 } }, new Hashtable { { "C1", (byte)GameModeManager.GameMode.TEAM_5V5 } }, "Match5v5");
        // The invitee joins whatever room START_GAME names.
        bob.Send(Me, Action.START_GAME, m => m.roomName = "BobsRoom");
        Assert.True(Run(() => Scene == "Match5v5" && PlayerController.localInstance, 10f), "not in the host's match");
        Assert.Equal("BobsRoom", PhotonNetwork.room.Name);
        Assert.Equal(bob.id, PhotonNetwork.masterClient.UserId);
        Assert.Equal(0, PhotonNetworkManager.instance.GetPlayerTeam());
        Assert.Null(PopupMessage);
    }

    [Fact]
    public void AddingFromTheEndOfRoundRowReachesTheFriendWhoseAcceptReachesTheList()
    {
        var bob = new Friend("Bob");
        // Not befriended, so the end-of-round add button is offered.
        ToMenuWith(false, bob);
        bob.GoOnline();
        // A row of the match's end screen, from the prefab the screen fills its list with.
        var entry = UnityEngine.Object.Instantiate(Prefabs.eorEntry, menu.canvas.transform).GetComponent<EORScoreboardEntry>();
        var add = (GameObject)SceneKit.Get(entry, "AddbuttonObjOne");
        // Bob's id is the last argument, the id the add button sends to.
        entry.Populate(new GameEndedPopup.EORPlayerData(false, 1, "Bob", EAbilityType.Dash, EAbilityType.Heal, new List<SkillType>(), 2, 1, 30, 0, 0, 0, 0, 0, bob.id));
        Assert.True(add.activeSelf);

        add.GetComponent<Button>().onClick.Invoke();
        // The request reaches Bob by chat and the row switches to its second button.
        Assert.True(Run(() => bob.Last(Action.REQUEST_FRIEND) != null && ((GameObject)SceneKit.Get(entry, "AddbuttonObjTwo")).activeSelf));
        Assert.False(add.activeSelf);
        Assert.Equal(PlayfabManager.instance.UserDisplayName, bob.Last(Action.REQUEST_FRIEND).userName);
        // The server stores the request under the sender's id, with "u" holding the sender.
        Assert.Equal(Me, (string)PlayFabHost.accounts[bob.id].FriendRequests[Me]["u"]);

        // Bob accepts on the server first, then tells the player by chat; the list row appears
        // after that.
        bob.Cloud("AcceptFriendRequest", Me);
        bob.Send(Me, Action.ACCEPT_FRIEND);
        Assert.True(Run(() => Row("Bob")), "Bob is not in the list");
        Assert.Equal("1/65", TextOf(menu.friends, "friendsCountText").text);
    }

    [Fact]
    public void FriendsRequestAcceptedOnTheFriendsScreenThenRemoved()
    {
        var bob = new Friend("Bob");
        ToMenuWith(false, bob);
        bob.GoOnline();
        bob.AskToBeFriends(Me);
        // AskToBeFriends made both the server request and the chat message that fill the request
        // row.
        Assert.True(Run(() => Row("Bob", true)), "no request row");
        Assert.Equal("WANTS TO BE YOUR FRIEND", TextOf(Row("Bob", true), "statusText").text);
        Assert.True(((GameObject)SceneKit.Get(menu.friends, "requestNotification")).activeSelf);

        Press(Row("Bob", true).gameObject, "Accept");
        Assert.True(Run(() => Row("Bob") && !Row("Bob", true)), "Bob did not become a friend");
        Assert.Contains(Me, PlayFabHost.accounts[bob.id].Friends);
        // Accepting sends exactly one ACCEPT_FRIEND.
        Assert.Single(bob.got, m => m.action == Action.ACCEPT_FRIEND);

        Press(Row("Bob").gameObject, "Remove");
        // Remove tells Bob by chat and drops the row.
        Assert.True(Run(() => bob.Last(Action.REMOVE_FRIEND) != null && !Row("Bob")));
        // Removal clears Bob's side on the server too.
        Assert.Empty(PlayFabHost.accounts[bob.id].Friends);
        Assert.Empty(FriendsManager.Instance.FriendsList);
        Assert.Equal("0/65", TextOf(menu.friends, "friendsCountText").text);
    }

    [Fact]
    public void RejectedRequestIsGoneAndTheFriendLimitStopsAcceptingAndAdding()
    {
        var bob = new Friend("Bob");
        var cat = new Friend("Cat");
        ToMenuWith(false, bob, cat);
        bob.GoOnline();
        cat.GoOnline();
        bob.AskToBeFriends(Me);
        cat.AskToBeFriends(Me);
        Assert.True(Run(() => Row("Bob", true) && Row("Cat", true)));

        Press(Row("Bob", true).gameObject, "Reject");
        Assert.True(Run(() => !Row("Bob", true)));
        // Rejecting deletes the pending request from the player's server record.
        Assert.False(PlayFabHost.accounts[Me].FriendRequests.ContainsKey(bob.id));

        // A limit of zero puts any accept or add over the limit.
        FriendsManager.Instance.MAX_FRIEND_COUNT = 0;
        Press(Row("Cat", true).gameObject, "Accept");
        Wait(0.5f);
        Assert.Equal("Friends have reached the upper limit", TextOf(menu.friends, "tipText").text);
        // The refused accept leaves Cat's request row in place and adds no friend.
        Assert.True(Row("Cat", true));
        Assert.Empty(PlayFabHost.accounts[Me].Friends);

        // Adding by typed id is refused the same way, and no request reaches Bob.
        TextOf(menu.friends, "addFriendInput").text = bob.id;
        menu.addFriendButton.onClick.Invoke();
        Assert.Equal("Friends have reached the upper limit", TextOf(menu.friends, "tipText").text);
        Assert.Empty(PlayFabHost.accounts[bob.id].FriendRequests);
    }

    [Fact]
    public void InviteeCancelsReadiesAndLeavesAndIsSentBackWhenTheHostLeaves()
    {
        var bob = new Friend("Bob");
        ToMenuWith(true, bob);
        bob.GoOnline();
        JoinReadyRoomOf(bob);

        menu.readyButton.onClick.Invoke();
        // Joining readied the player on its own, so the first press unreadies and sends
        // UNREADY_GAME.
        Assert.True(Run(() => bob.Last(Action.UNREADY_GAME) != null));
        Assert.Equal("<color=#0C9440FF>READY</color>", TextOf(menu.invite, "statusText").text);
        Assert.True(menu.leaveRoomButton.gameObject.activeSelf);
        menu.readyButton.onClick.Invoke();
        // Readying again starts a three-second lock showing CANCEL(3), with ready and leave both
        // unavailable until it ends.
        Assert.Equal("<color=#767676FF>CANCEL(3)</color>", TextOf(menu.invite, "statusText").text);
        Assert.False(menu.readyButton.enabled || menu.leaveRoomButton.gameObject.activeSelf);
        Assert.True(Run(() => menu.readyButton.enabled));
        Assert.Equal("<color=#9C571BFF>CANCEL</color>", TextOf(menu.invite, "statusText").text);

        // Unready first, then leave, which sends LEAVE_GAME and returns to the main menu.
        menu.readyButton.onClick.Invoke();
        menu.leaveRoomButton.onClick.Invoke();
        Assert.True(Run(() => bob.Last(Action.LEAVE_GAME) != null && !menu.panelManager.IsScreenEnabled(PanelID.InviteRoom)));
        Assert.True(menu.panelManager.IsScreenEnabled(PanelID.MainMenu));

        // Cleared so Last reads only the second join's messages.
        bob.got.Clear();
        JoinReadyRoomOf(bob);
        // The host leaving sends the invitee back with a popup and empties its room list.
        bob.Send(Me, Action.LEAVE_GAME);
        Assert.True(Run(() => PopupMessage == "Sorry,Host has left the room."));
        Assert.False(menu.panelManager.IsScreenEnabled(PanelID.InviteRoom));
        Assert.Empty(FriendsManager.Instance.ReadyRoomList);
    }

    [Fact]
    public void AFullRoomTurnsTheNextFriendAwayAndAnInviteeTurnedAwayIsTold()
    {
        var crowd = Enumerable.Range(0, 5).Select(i => new Friend("Friend" + i)).ToArray();
        ToMenuWith(false, crowd);
        foreach (var friend in crowd) friend.GoOnline();
        menu.play5v5.onClick.Invoke();
        // Four accepts fill the room to five: the player and four friends.
        foreach (var friend in crowd.Take(4)) friend.Send(Me, Action.ACCEPT_GAME);
        Assert.True(Run(() => FriendsManager.Instance.ReadyRoomList.Count == 5));
        // A fifth accept is answered with ACCEPT_GAME_FAIL and the list stays at five.
        crowd[4].Send(Me, Action.ACCEPT_GAME);
        Assert.True(Run(() => crowd[4].Last(Action.ACCEPT_GAME_FAIL) != null));
        Assert.Equal(5, FriendsManager.Instance.ReadyRoomList.Count);

        // Leaving as host sends LEAVE_GAME to each of the four members.
        menu.leaveRoomButton.onClick.Invoke();
        Assert.True(Run(() => crowd.Take(4).All(f => f.Last(Action.LEAVE_GAME) != null) && !menu.panelManager.IsScreenEnabled(PanelID.InviteRoom)));
        AcceptInviteOf(crowd[4]);
        // Now an invitee, the player is told the room is full and keeps no room list.
        crowd[4].Send(Me, Action.ACCEPT_GAME_FAIL);
        Assert.True(Run(() => PopupMessage == "Sorry, the room is full!"));
        Assert.Empty(FriendsManager.Instance.ReadyRoomList);
    }

    [Fact]
    public void FriendAvatarsAskFacebookWhereNobodyIsSignedInAndRowsKeepTheirPicture()
    {
        // "10001" is Bob's avatar URL; Cat has none.
        var bob = new Friend("Bob", 1, "10001");
        var cat = new Friend("Cat");
        ToMenuWith(true, bob, cat);
        bob.GoOnline();
        cat.GoOnline();
        Assert.True(Run(() => Row("Bob") && Row("Cat")));
        // With no Facebook sign-in the avatar lookup logs an error and the row gets no sprite.
        Assert.Contains("Error: " + Facebook.Unity.FB.notSignedInError + ": for friend 10001", log);
        Assert.Null(((Image)SceneKit.Get(Row("Bob"), "avatarImage")).sprite);

        log.Clear();
        menu.play5v5.onClick.Invoke();
        Wait(0.5f);
        var rows = SceneKit.All<FriendListElement>(menu.inviteFriends.gameObject).Where(r => r).ToDictionary(r => r.name.text);
        Assert.Contains("Error: " + Facebook.Unity.FB.notSignedInError + ": for friend 10001", log);
        // Bob's invite row keeps the prefab's sprite; Cat's row, without an avatar, shows one
        // named "icon".
        Assert.Same(MenuPrefabs.inviteRow.GetComponent<FriendListElement>().icon.sprite, rows["Bob"].icon.sprite);
        Assert.Equal("icon", rows["Cat"].icon.sprite.name);
    }

    [Fact]
    public void KTPlayCommunityHasTheGamesDelegatesAndShowsNothing()
    {
        // No friends; only the community hookup is under test.
        ToMenuWith(false);
        Assert.NotNull(KTPlay.viewDidAppearDelegate);
        Assert.NotNull(KTPlay.didDispatchRewardsDelegate);
        Assert.NotNull(KTPlay.deepLinkDelegate);
        Assert.True(KTPlay.interstitialNotificationDelegates.ContainsKey("fdasf"));

        // The login delegate logs the user's id.
        KTAccountManager.loginStatusChangeDelegate(true, new KTUser { userId = "kt-7", nickname = "Ann" });
        Assert.Contains("Log: [------Unity------] SetLoginStatusChangeDelegate, user.userId = kt-7", log);
        var panels = menu.panelManager.panels.Where(p => p && p.gameObject.activeSelf).ToList();
        KTPlayManager.ShowKTPlay();
        KTPlayManager.ShowKTPlayInterstital();
        Wait(0.5f);
        // Showing the community and its interstitial leaves the same panels active.
        Assert.Equal(panels, menu.panelManager.panels.Where(p => p && p.gameObject.activeSelf));
    }
}
