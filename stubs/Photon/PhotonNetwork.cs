// Stand-in for PUN classic's PhotonNetwork (Photon Unity Networking, not rebuilt) and, behind it, the game
// server: connection, lobby and rooms kept in process for the one local client, matchmaking (with the SQL
// lobby filter), custom properties, master client, Instantiate/Destroy and RPC. Callbacks are messages to
// every active MonoBehaviour, as PUN sends them, delivered on the next frame by a hidden runner kept across
// scenes; after LoadLevel they wait until the new scene has loaded. Host-only (not PUN's API): HostOpenRoom puts
// another device's room on the server (its master, properties and scene) for FindFriends and JoinRoom to reach.
using System;
using IEnumerator = System.Collections.IEnumerator;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text.RegularExpressions;
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

public static class PhotonNetwork
{
    const int MaxViewIds = 1000;

    public static PhotonLogLevel logLevel;
    public static bool autoJoinLobby;
    public static bool automaticallySyncScene;
    public static float BackgroundTimeout;
    public static int sendRateOnSerialize;
    public static AuthenticationValues AuthValues;
    public static List<FriendInfo> Friends;
    public static NetworkingPeer networkingPeer;
    public static ServerSettings PhotonServerSettings = new ServerSettings();

    static bool s_offline, s_connected, s_connecting, s_busy;
    static int s_session, s_loadFrame = -1;
    static float s_pausedAt = -1f;
    static Room s_room;
    static PhotonPlayer s_player;
    static PhotonRunner s_runner;
    static readonly List<Room> s_rooms = new List<Room>();
    static readonly Queue<Action> s_queue = new Queue<Action>();
    static readonly Dictionary<int, PhotonView> s_views = new Dictionary<int, PhotonView>();
    static readonly Dictionary<int, int> s_lastSubId = new Dictionary<int, int>();
    static readonly List<GameObject> s_instantiated = new List<GameObject>();
    static readonly Dictionary<(Type, string), List<MethodInfo>> s_rpcMethods = new Dictionary<(Type, string), List<MethodInfo>>();

    static PhotonNetwork()
    {
        ResetState();
        EngineHost.Resetting += ResetState;
    }

    static void ResetState()
    {
        s_offline = s_connected = s_connecting = s_busy = false;
        s_session++;
        s_loadFrame = -1;
        s_pausedAt = -1f;
        s_room = null;
        s_player = new PhotonPlayer(true, -1);
        s_runner = null;
        s_rooms.Clear();
        s_queue.Clear();
        s_views.Clear();
        s_lastSubId.Clear();
        s_instantiated.Clear();
        logLevel = PhotonLogLevel.ErrorsOnly;
        autoJoinLobby = true;
        automaticallySyncScene = false;
        BackgroundTimeout = 60f;
        sendRateOnSerialize = 10;
        AuthValues = null;
        Friends = null;
        networkingPeer = new NetworkingPeer();
    }

    // ---- state ----

    public static bool connected => s_offline || s_connected;
    public static bool connecting => s_connecting;
    public static bool inRoom => s_room != null;
    public static Room room => s_room;
    public static PhotonPlayer player => s_player;
    public static string playerName { get => s_player.NickName; set => s_player.NickName = value; }
    public static PhotonPlayer[] playerList => s_room != null ? s_room.players.ToArray() : new[] { s_player };
    public static bool isMasterClient => s_offline || (s_room != null && s_room.masterId == s_player.ID);
    public static PhotonPlayer masterClient => s_offline ? s_player : s_room == null ? null : FindPlayer(s_room.masterId);
    /// <summary>
    /// Local game time here, so it starts near zero on each client and follows Time.timeScale,
    /// while PUN's time is the Photon server's clock, the same for every client in the room.
    /// </summary>
    public static double time => Time.time;
    public static int GetPing() => networkingPeer.RoundTripTime;

    public static bool offlineMode
    {
        get => s_offline;
        set
        {
            if (value == s_offline) return;
            if (value && (s_connected || s_connecting)) { Debug.LogError("Can't start OFFLINE mode while connected!"); return; }
            if (s_room != null) ExitRoom();
            s_offline = value;
            s_session++;
            s_busy = false;
            if (value) Post(() => { if (s_offline) Send("OnConnectedToMaster"); });
        }
    }

    internal static PhotonPlayer FindPlayer(int id)
    {
        if (s_room != null) return s_room.players.Find(p => p.ID == id);
        return id == s_player.ID ? s_player : null;
    }

    // ---- connection ----

    public static bool ConnectUsingSettings(string gameVersion)
    {
        if (connected || s_connecting)
        {
            Debug.LogWarning("ConnectUsingSettings() failed. Can only connect while disconnected.");
            return false;
        }
        s_connecting = true;
        // No server is contacted: the answer is always a success on the next frame and gameVersion
        // is not used, while PUN can answer with OnFailedToConnectToPhoton and keeps clients of
        // different game versions apart.
        Operation(() =>
        {
            s_connecting = false;
            s_connected = true;
            s_player.UserId = string.IsNullOrEmpty(AuthValues?.UserId) ? Guid.NewGuid().ToString() : AuthValues.UserId;
            Send("OnConnectedToPhoton");
            EnterMaster();
        });
        return true;
    }

    static void EnterMaster()
    {
        if (autoJoinLobby)
        {
            Send("OnJoinedLobby");
            Send("OnReceivedRoomListUpdate");
        }
        else Send("OnConnectedToMaster");
    }

    public static void Disconnect()
    {
        if (!connected && !s_connecting) return;
        if (s_room != null) ExitRoom();
        s_offline = s_connected = s_connecting = s_busy = false;
        s_session++;
        Post("OnDisconnectedFromPhoton");
    }

    // back from the background after BackgroundTimeout or more (game-clock seconds): the connection is lost
    internal static void ApplicationPaused(bool paused)
    {
        if (paused) { s_pausedAt = Time.realtimeSinceStartup; return; }
        bool lost = s_pausedAt >= 0f && s_connected && Time.realtimeSinceStartup - s_pausedAt >= BackgroundTimeout;
        s_pausedAt = -1f;
        if (!lost) return;
        Post("OnConnectionFail", DisconnectCause.DisconnectByClientTimeout);
        Disconnect();
    }

    public static bool FindFriends(string[] friendsToFind)
    {
        if (!s_connected || s_room != null || friendsToFind == null) return false;
        Operation(false, () =>
        {
            var found = new List<FriendInfo>();
            foreach (string id in friendsToFind)
            {
                if (id == null) continue;
                Room r = s_rooms.Find(x => x.players.Exists(p => p.UserId == id));
                found.Add(new FriendInfo { Name = id, IsInRoom = r != null, Room = r?.Name ?? "" });
            }
            Friends = found;
            Send("OnUpdatedFriendList");
        });
        return true;
    }

    // ---- rooms ----

    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby) =>
        CreateRoom(roomName, roomOptions, typedLobby, null);

    /// <summary>
    /// expectedUsers is ignored here, while PUN reserves slots in the room for those user ids.
    /// </summary>
    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby, string[] expectedUsers)
    {
        if (!CanCallOperation("CreateRoom")) return false;
        Operation(() =>
        {
            string name = string.IsNullOrEmpty(roomName) ? Guid.NewGuid().ToString() : roomName;
            if (!s_offline && s_rooms.Exists(r => r.Name == name))
            {
                Send("OnPhotonCreateRoomFailed", new object[] { (short)32766, "A game with the specified id already exist." });
                return;
            }
            var created = new Room(name, roomOptions, typedLobby);
            if (!s_offline) s_rooms.Add(created);
            EnterRoom(created);
            Send("OnCreatedRoom");
            Post("OnJoinedRoom");
        });
        return true;
    }

    public static bool JoinRoom(string roomName)
    {
        if (!CanCallOperation("JoinRoom")) return false;
        Operation(() =>
        {
            if (s_offline) { EnterRoom(new Room(roomName, null, null)); Post("OnJoinedRoom"); return; }
            Room r = s_rooms.Find(x => x.Name == roomName);
            if (r == null) JoinFailed(32758, "Game does not exist");
            else if (!r.IsOpen) JoinFailed(32764, "Game closed");
            else if (r.MaxPlayers > 0 && r.PlayerCount >= r.MaxPlayers) JoinFailed(32765, "Game full");
            else
            {
                EnterRoom(r);
                if (automaticallySyncScene && r.scene != null) LoadLevel(r.scene);
                Post("OnJoinedRoom");
            }
        });
        return true;
    }

    // Host-only (not PUN's API): a room another device opened, with its master (user id and player
    // properties), its custom properties and the scene its master loaded
    public static void HostOpenRoom(string roomName, string masterUserId, Hashtable masterProperties, Hashtable roomProperties, string masterScene)
    {
        var r = new Room(roomName, new RoomOptions { CustomRoomProperties = roomProperties }, null) { scene = masterScene };
        var master = new PhotonPlayer(false, r.masterId = r.nextActorId++) { UserId = masterUserId };
        Merge(master.CustomProperties, masterProperties);
        r.players.Add(master);
        s_rooms.Add(r);
    }

    static void JoinFailed(short code, string message) => Send("OnPhotonJoinRoomFailed", new object[] { code, message });

    // joins the first open, visible room of the lobby that has space and matches; else OnPhotonRandomJoinFailed
    public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers, MatchmakingMode matchingType,
        TypedLobby typedLobby, string sqlLobbyFilter, string[] expectedUsers = null)
    {
        if (!CanCallOperation("JoinRandomRoom")) return false;
        Operation(() =>
        {
            if (s_offline) { EnterRoom(new Room("offline room", null, null)); Post("OnJoinedRoom"); return; }
            int needed = 1 + (expectedUsers?.Length ?? 0);
            // matchingType is ignored: the first fitting room in the order the rooms were added is
            // taken, while PUN also offers serial and random matching.
            Room match = s_rooms.Find(r => r.IsOpen && r.IsVisible && r.lobby.SameAs(typedLobby)
                && (r.MaxPlayers == 0 || r.PlayerCount + needed <= r.MaxPlayers)
                && (expectedMaxPlayers == 0 || r.MaxPlayers == expectedMaxPlayers)
                && HasProperties(r.LobbyProperties(), expectedCustomRoomProperties)
                && (r.lobby.Type != LobbyType.SqlLobby || string.IsNullOrEmpty(sqlLobbyFilter) || SqlFilterMatches(sqlLobbyFilter, r.LobbyProperties())));
            if (match == null) Send("OnPhotonRandomJoinFailed", new object[] { (short)32760, "No match found" });
            else { EnterRoom(match); Post("OnJoinedRoom"); }
        });
        return true;
    }

    public static bool LeaveRoom()
    {
        if (s_room == null)
        {
            Debug.LogWarning("PhotonNetwork.room is null. You don't have to call LeaveRoom() when you're not in one.");
            return false;
        }
        Room left = s_room;
        PhotonPlayer[] remaining = left.players.FindAll(p => p != s_player).ToArray();
        ExitRoom();
        bool backToMaster = s_connected;
        int session = s_session;
        // the original shape of this project's OnLeftRoom: { room left, players still in it }
        Post(() =>
        {
            Send("OnLeftRoom", new object[] { left, remaining });
            if (backToMaster) Post(() => { if (session == s_session && s_connected) EnterMaster(); });
        });
        return true;
    }

    // takes effect when the server confirms it, i.e. with OnMasterClientSwitched on a later frame
    public static bool SetMasterClient(PhotonPlayer masterClientPlayer)
    {
        if (s_room == null || s_offline || masterClientPlayer == null || !isMasterClient) return false;
        Room r = s_room;
        Post(() =>
        {
            if (r != s_room || !r.players.Contains(masterClientPlayer) || r.masterId == masterClientPlayer.ID) return;
            r.masterId = masterClientPlayer.ID;
            Send("OnMasterClientSwitched", masterClientPlayer);
        });
        return true;
    }

    public static void SetPlayerCustomProperties(Hashtable customProperties)
    {
        if (customProperties == null)
        {
            customProperties = new Hashtable();
            foreach (object key in s_player.CustomProperties.Keys) customProperties[key] = null;
        }
        s_player.SetCustomProperties(customProperties);
    }

    // loads the scene; callbacks wait until it has loaded (PUN pauses its message queue meanwhile)
    public static void LoadLevel(string levelName)
    {
        // Unlike PUN, the scene is not written into the room even with automaticallySyncScene, so
        // JoinRoom loads only scenes given to HostOpenRoom.
        s_loadFrame = Time.frameCount;
        SceneManager.LoadScene(levelName);
    }

    static bool CanCallOperation(string name)
    {
        if ((s_offline || s_connected) && s_room == null && !s_busy) return true;
        Debug.LogError(name + " failed. Client is not on Master Server or not yet ready to call operations. Wait for callback: OnJoinedLobby or OnConnectedToMaster.");
        return false;
    }

    static void EnterRoom(Room r)
    {
        s_player.ID = r.nextActorId++;
        r.players.Add(s_player);
        if (r.masterId == 0) r.masterId = s_player.ID;
        s_room = r;
    }

    // leaves the room at once: the networked objects this client instantiated are destroyed
    static void ExitRoom()
    {
        s_room.players.Remove(s_player);
        if (s_room.PlayerCount == 0) s_rooms.Remove(s_room);
        else if (s_room.masterId == s_player.ID) s_room.masterId = s_room.players[0].ID;
        s_room = null;
        s_player.ID = -1;
        foreach (GameObject go in s_instantiated) if (go) Object.Destroy(go);
        s_instantiated.Clear();
    }

    static bool HasProperties(Hashtable props, Hashtable expected)
    {
        if (expected == null) return true;
        foreach (var kv in expected)
            if (!props.ContainsKey(kv.Key) || !Equals(props[kv.Key], kv.Value)) return false;
        return true;
    }

    // the SQL lobby filter: "key op value" terms (=, <>, !=, <, <=, >, >=, BETWEEN a AND b) joined by AND / OR
    internal static bool SqlFilterMatches(string filter, Hashtable props)
    {
        var t = new List<string>();
        // Only the listed terms are understood, not the parentheses that Photon's SQL lobby
        // accepts: a bracket sticks to its token, so in "(C0 = 1)" the key is "(C0", which has no
        // value, and the term is false.
        foreach (Match m in Regex.Matches(filter, @"'[^']*'|<>|!=|<=|>=|[=<>]|[^\s=<>!]+")) t.Add(m.Value);
        bool any = false, all = true;
        for (int i = 0; i + 2 < t.Count; i++)
        {
            string key = t[i], op = t[i + 1].ToUpperInvariant();
            int? c = Compare(props[key], t[i + 2]);
            bool ok;
            if (op == "BETWEEN")
            {
                int? hi = i + 4 < t.Count ? Compare(props[key], t[i + 4]) : null;
                ok = c >= 0 && hi <= 0;
                i += 4;
            }
            else
            {
                ok = op switch { "=" => c == 0, "<>" or "!=" => c != null && c != 0, "<" => c < 0, "<=" => c <= 0, ">" => c > 0, ">=" => c >= 0, _ => false };
                i += 2;
            }
            all &= ok;
            bool or = i + 1 < t.Count && t[i + 1].ToUpperInvariant() == "OR";
            if (or || i + 1 >= t.Count) { any |= all; all = true; }
            i++;
        }
        return any;
    }

    static int? Compare(object value, string literal)
    {
        if (value == null) return null;
        if (literal.StartsWith("'")) return string.CompareOrdinal(value.ToString(), literal.Trim('\''));
        if (value is string || value is bool || !(value is IConvertible)) return null;
        if (!double.TryParse(literal, NumberStyles.Float, CultureInfo.InvariantCulture, out double number)) return null;
        return Convert.ToDouble(value, CultureInfo.InvariantCulture).CompareTo(number);
    }

    // copies the values into the table (null removes a key) and returns what was set
    internal static Hashtable Merge(Hashtable target, Hashtable values)
    {
        var changed = new Hashtable();
        foreach (var kv in values) changed[kv.Key] = kv.Value;
        foreach (var kv in changed)
        {
            if (kv.Value == null) target.Remove(kv.Key);
            else target[kv.Key] = kv.Value;
        }
        return changed;
    }

    // ---- networked objects ----

    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group) =>
        DoInstantiate(prefabName, position, rotation, null, false);

    /// <summary>
    /// group is ignored here, while PUN uses it as the interest group that decides which clients
    /// get the instantiation; here the object exists only on this client.
    /// </summary>
    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data) =>
        DoInstantiate(prefabName, position, rotation, data, false);

    public static GameObject InstantiateSceneObject(string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data) =>
        DoInstantiate(prefabName, position, rotation, data, true);

    static GameObject DoInstantiate(string prefabName, Vector3 position, Quaternion rotation, object[] data, bool sceneObject)
    {
        if (s_room == null) { Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Client should be in a room."); return null; }
        if (sceneObject && !isMasterClient) { Debug.LogError("Failed to InstantiateSceneObject prefab: " + prefabName + ". Client is not the MasterClient in this room."); return null; }
        GameObject prefab = Resources.Load<GameObject>(prefabName);
        if (prefab == null) { Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Verify the Prefab is in a Resources folder (and not in a subfolder)"); return null; }
        PhotonView[] views = prefab.GetComponentsInChildren<PhotonView>(true);
        if (views.Length == 0) { Debug.LogError("PhotonNetwork.Instantiate() can only instantiate objects with a PhotonView component. This prefab does not have one: " + prefabName); return null; }

        // the views' id, owner and data are set on the prefab so that the copy has them before its Awake
        int owner = sceneObject ? 0 : s_player.ID;
        var saved = new (int, int, int, object[])[views.Length];
        GameObject go;
        try
        {
            for (int i = 0; i < views.Length; i++)
            {
                PhotonView v = views[i];
                saved[i] = (v.viewID, v.ownerId, v.instantiationId, v.instantiationData);
                v.viewID = AllocateViewID(owner);
                s_views[v.viewID] = null;
                v.ownerId = owner;
                v.instantiationId = views[0].viewID;
                v.instantiationData = data;
            }
            go = Object.Instantiate(prefab, position, rotation);
        }
        finally
        {
            for (int i = 0; i < views.Length; i++)
                (views[i].viewID, views[i].ownerId, views[i].instantiationId, views[i].instantiationData) = saved[i];
        }
        PhotonView[] copies = go.GetComponentsInChildren<PhotonView>(true);
        foreach (PhotonView v in copies) s_views[v.viewID] = v;
        s_instantiated.Add(go);
        go.SendMessage("OnPhotonInstantiate", new PhotonMessageInfo(s_player, time, copies[0]), SendMessageOptions.DontRequireReceiver);
        return go;
    }

    public static void Destroy(PhotonView targetView)
    {
        if (targetView == null) { Debug.LogError("Destroy(targetPhotonView) failed, cause targetPhotonView is null."); return; }
        Destroy(targetView.gameObject);
    }

    // only what PhotonNetwork instantiated, and in a room only by its owner or (scene objects) the master client
    public static void Destroy(GameObject targetGo)
    {
        if (targetGo == null) return;
        PhotonView view = targetGo.GetComponentInChildren<PhotonView>(true);
        if (view == null || view.instantiationId == 0)
        {
            Debug.LogError("Failed to 'network-remove' GameObject because it was not instantiated by PhotonNetwork: " + targetGo.name);
            return;
        }
        if (s_room != null && !view.isMine)
        {
            Debug.LogError("Failed to 'network-remove' GameObject. Client is neither owner nor masterClient taking over for owner who left: " + view);
            return;
        }
        s_instantiated.Remove(targetGo);
        Object.Destroy(targetGo);
    }

    internal static int AllocateViewID(int ownerId)
    {
        s_lastSubId.TryGetValue(ownerId, out int sub);
        for (int i = 1; i < MaxViewIds; i++)
        {
            sub = sub % (MaxViewIds - 1) + 1;
            int id = ownerId * MaxViewIds + sub;
            if (s_views.ContainsKey(id)) continue;
            s_lastSubId[ownerId] = sub;
            return id;
        }
        throw new InvalidOperationException("AllocateViewID() failed. The user " + ownerId + " is out of view ids.");
    }

    internal static void RegisterView(PhotonView view) => s_views[view.viewID] = view;

    internal static void UnregisterView(PhotonView view)
    {
        if (s_views.TryGetValue(view.viewID, out PhotonView known) && ReferenceEquals(known, view)) s_views.Remove(view.viewID);
    }

    // ---- RPC ----

    internal static void RPC(PhotonView view, string methodName, PhotonTargets target, PhotonPlayer targetPlayer, object[] parameters)
    {
        if (s_room == null)
        {
            Debug.LogWarning("RPCs can only be sent in rooms. Call of \"" + methodName + "\" is not executed.");
            return;
        }
        // Only the local call is made: no other player in the room receives the RPC, and the
        // Buffered targets keep nothing for later joiners, as PUN's server does.
        bool here = targetPlayer != null ? targetPlayer.IsLocal
            : target == PhotonTargets.MasterClient ? isMasterClient
            : target != PhotonTargets.Others && target != PhotonTargets.OthersBuffered;
        if (here) ExecuteRpc(view, methodName, parameters ?? new object[0]);
    }

    static void ExecuteRpc(PhotonView view, string methodName, object[] args)
    {
        bool found = false;
        foreach (UnityEngine.MonoBehaviour target in view.GetComponents<UnityEngine.MonoBehaviour>())
        {
            foreach (MethodInfo m in RpcMethods(target.GetType(), methodName))
            {
                object[] call = BindRpc(m.GetParameters(), args, view);
                if (call == null) continue;
                found = true;
                object result;
                try { result = m.Invoke(target, call); }
                catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
                if (result is IEnumerator routine) target.StartCoroutine(routine);
            }
        }
        if (!found)
            Debug.LogError("PhotonView with ID " + view.viewID + " has no method \"" + methodName + "\" marked with the [PunRPC] property that takes "
                + args.Length + " argument(s): " + string.Join(", ", Array.ConvertAll(args, a => a == null ? "null" : a.GetType().Name)));
    }

    // the [PunRPC] methods of that name on the type and its bases (an override counts once)
    static List<MethodInfo> RpcMethods(Type type, string name)
    {
        if (s_rpcMethods.TryGetValue((type, name), out var list)) return list;
        list = new List<MethodInfo>();
        var seen = new HashSet<IntPtr>();
        for (Type k = type; k != null && k != typeof(UnityEngine.MonoBehaviour); k = k.BaseType)
            foreach (MethodInfo m in k.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (m.Name == name && Attribute.IsDefined(m, typeof(PunRPC), true) && seen.Add(m.GetBaseDefinition().MethodHandle.Value))
                    list.Add(m);
        return s_rpcMethods[(type, name)] = list;
    }

    // the arguments for the method, or null when they do not fit; a last PhotonMessageInfo parameter is added
    static object[] BindRpc(ParameterInfo[] ps, object[] args, PhotonView view)
    {
        bool withInfo = ps.Length == args.Length + 1 && ps[ps.Length - 1].ParameterType == typeof(PhotonMessageInfo);
        if (ps.Length != args.Length && !withInfo)
            return ps.Length == 1 && ps[0].ParameterType == typeof(object[]) ? new object[] { args } : null;
        var call = new object[ps.Length];
        for (int i = 0; i < args.Length; i++)
        {
            Type t = ps[i].ParameterType;
            object a = args[i];
            if (a == null ? t.IsValueType && Nullable.GetUnderlyingType(t) == null : !t.IsInstanceOfType(a) && !(t.IsEnum && Enum.GetUnderlyingType(t) == a.GetType()))
                return null;
            call[i] = a != null && t.IsEnum && !t.IsInstanceOfType(a) ? Enum.ToObject(t, a) : a;
        }
        if (withInfo) call[args.Length] = new PhotonMessageInfo(s_player, time, view);
        return call;
    }

    // ---- callbacks ----

    // a callback message to every active GameObject (only scripts have the callback methods)
    internal static void Send(string methodName, object value = null) => UnityEngine.Engine.SendToAll(methodName, value);

    // a callback for the next frame
    internal static void Post(string methodName, object value = null) => Post(() => Send(methodName, value));

    internal static void Post(Action action)
    {
        if (s_runner == null)
        {
            var go = new GameObject("PhotonMono");
            Object.DontDestroyOnLoad(go);
            s_runner = go.AddComponent<PhotonRunner>();
        }
        s_queue.Enqueue(action);
    }

    // a server operation: answered on the next frame unless the client disconnected meanwhile
    static void Operation(Action answer) => Operation(true, answer);

    static void Operation(bool busy, Action answer)
    {
        int session = s_session;
        s_busy |= busy;
        Post(() =>
        {
            if (session != s_session) return;
            if (busy) s_busy = false;
            answer();
        });
    }

    // runs what was queued before this frame; stops while a level loads
    internal static void Service()
    {
        for (int n = s_queue.Count; n > 0 && s_queue.Count > 0; n--)
        {
            if (Time.frameCount <= s_loadFrame) return;
            Action next = s_queue.Dequeue();
            try { next(); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }
}

// the hidden object that delivers PhotonNetwork's callbacks each frame
internal class PhotonRunner : UnityEngine.MonoBehaviour
{
    void Update() => PhotonNetwork.Service();

    void OnApplicationPause(bool paused) => PhotonNetwork.ApplicationPaused(paused);
}
