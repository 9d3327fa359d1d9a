// Stand-in for PUN classic's Room, RoomOptions, TypedLobby, LobbyType, MatchmakingMode and FriendInfo
// (Photon Unity Networking, not rebuilt): a room held by the in-process game server (PhotonNetwork).
using System.Collections.Generic;
using ExitGames.Client.Photon;

public class Room
{
    internal readonly List<PhotonPlayer> players = new List<PhotonPlayer>();
    internal readonly TypedLobby lobby;
    internal readonly string[] propsListedInLobby;
    internal int masterId, nextActorId = 1;
    internal string scene;

    internal Room(string name, RoomOptions options, TypedLobby typedLobby)
    {
        options = options ?? new RoomOptions();
        Name = name;
        lobby = typedLobby ?? TypedLobby.Default;
        IsOpen = options.IsOpen;
        IsVisible = options.IsVisible;
        MaxPlayers = options.MaxPlayers;
        propsListedInLobby = options.CustomRoomPropertiesForLobby ?? new string[0];
        if (options.CustomRoomProperties != null) PhotonNetwork.Merge(CustomProperties, options.CustomRoomProperties);
    }

    public string Name { get; }
    public bool IsOpen { get; set; }
    public bool IsVisible { get; set; }
    /// <summary>
    /// Read-only in this stub, unlike PUN's Room, whose MaxPlayers setter changes the room's player
    /// limit.
    /// </summary>
    public int MaxPlayers { get; }
    public int PlayerCount => players.Count;
    public Hashtable CustomProperties { get; } = new Hashtable();

    // sets the values at once (null removes a key); OnPhotonCustomRoomPropertiesChanged follows
    public void SetCustomProperties(Hashtable propertiesToSet)
    {
        if (propertiesToSet == null) return;
        Hashtable changed = PhotonNetwork.Merge(CustomProperties, propertiesToSet);
        if (this == PhotonNetwork.room) PhotonNetwork.Post("OnPhotonCustomRoomPropertiesChanged", changed);
    }

    // the properties random matchmaking can see
    internal Hashtable LobbyProperties()
    {
        var result = new Hashtable();
        foreach (string key in propsListedInLobby)
            if (CustomProperties.ContainsKey(key)) result[key] = CustomProperties[key];
        return result;
    }
}

public class RoomOptions
{
    public byte MaxPlayers;
    public bool IsVisible = true;
    public bool IsOpen = true;
    public Hashtable CustomRoomProperties;
    public string[] CustomRoomPropertiesForLobby;
    public bool PublishUserId;
}

/// <summary>
/// AsyncRandomLobby is missing here; PUN's LobbyType also has it, with the value 3.
/// </summary>
public enum LobbyType : byte { Default = 0, SqlLobby = 2 }

/// <summary>
/// Only FillRoom exists here; PUN's MatchmakingMode also has SerialMatching and RandomMatching.
/// </summary>
public enum MatchmakingMode : byte { FillRoom = 0 }

public class TypedLobby
{
    internal static readonly TypedLobby Default = new TypedLobby(null, LobbyType.Default);

    public string Name;
    public LobbyType Type;

    public TypedLobby(string name, LobbyType type)
    {
        Name = name;
        Type = type;
    }

    internal bool SameAs(TypedLobby other)
    {
        other = other ?? Default;
        return (Name ?? "") == (other.Name ?? "") && Type == other.Type;
    }
}

public class FriendInfo
{
    public string Name { get; internal set; }
    public bool IsInRoom { get; internal set; }
    public string Room { get; internal set; }
}
