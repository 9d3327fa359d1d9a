// Stand-in for PUN classic's small types (Photon Unity Networking, not rebuilt): the callback and observer
// interfaces, the [PunRPC] attribute, RPC targets, log level, disconnect cause, authentication values,
// server settings, the networking peer's ping and state, PhotonMessageInfo, PhotonStream, Extensions and
// SceneManagerHelper.
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.SceneManagement;

public interface IPunCallbacks
{
    void OnConnectedToPhoton();
    void OnLeftRoom(object a_params);
    void OnMasterClientSwitched(PhotonPlayer newMasterClient);
    void OnPhotonCreateRoomFailed(object[] codeAndMsg);
    void OnPhotonJoinRoomFailed(object[] codeAndMsg);
    void OnCreatedRoom();
    void OnJoinedLobby();
    void OnLeftLobby();
    void OnFailedToConnectToPhoton(DisconnectCause cause);
    void OnConnectionFail(DisconnectCause cause);
    void OnDisconnectedFromPhoton();
    void OnPhotonInstantiate(PhotonMessageInfo info);
    void OnReceivedRoomListUpdate();
    void OnJoinedRoom();
    void OnPhotonPlayerConnected(PhotonPlayer newPlayer);
    void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer);
    void OnPhotonRandomJoinFailed(object[] codeAndMsg);
    void OnConnectedToMaster();
    void OnPhotonMaxCccuReached();
    void OnPhotonCustomRoomPropertiesChanged(Hashtable propertiesThatChanged);
    void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps);
    void OnUpdatedFriendList();
    void OnCustomAuthenticationFailed(string debugMessage);
    void OnCustomAuthenticationResponse(Dictionary<string, object> data);
    void OnWebRpcResponse(OperationResponse response);
    void OnOwnershipRequest(object[] viewAndPlayer);
    void OnLobbyStatisticsUpdate();
    void OnPhotonPlayerActivityChanged(PhotonPlayer otherPlayer);
    void OnOwnershipTransfered(object[] viewAndPlayers);
}

public interface IPunObservable
{
    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
}

// marks a method that PhotonView.RPC may call
[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute
{
}

// who runs an RPC; the two "DontRemoveOnDisconnect" kinds are this project's own additions
public enum PhotonTargets
{
    All, Others, MasterClient, OthersBuffered, AllBufferedDontRemoveOnDisconnect, AllBufferedViaServerDontRemoveOnDisconnect
}

public enum PhotonLogLevel { ErrorsOnly, Informational, Full }

public enum DisconnectCause { ExceptionOnConnect, DisconnectByClientTimeout, DisconnectByServerTimeout }

public enum CustomAuthenticationType : byte { Custom = 0, None = byte.MaxValue }

public class AuthenticationValues
{
    public CustomAuthenticationType AuthType { get; set; } = CustomAuthenticationType.None;
    public string UserId { get; set; }
    public string AuthGetParameters { get; set; }

    public void AddAuthParameter(string key, string value)
    {
        string prefix = string.IsNullOrEmpty(AuthGetParameters) ? "" : AuthGetParameters + "&";
        AuthGetParameters = prefix + Uri.EscapeDataString(key) + "=" + Uri.EscapeDataString(value ?? "");
    }
}

// PhotonServerSettings: the project's Photon configuration asset
public class ServerSettings
{
    public string ChatAppID = "";
}

// the connection to the game server; RoundTripTime (ms) is what GetPing reports, settable by a test
public class NetworkingPeer
{
    public int RoundTripTime;

    public PeerStateValue PeerState =>
        PhotonNetwork.connecting ? PeerStateValue.Connecting
        : PhotonNetwork.connected && !PhotonNetwork.offlineMode ? PeerStateValue.Connected : PeerStateValue.Disconnected;
}

public struct PhotonMessageInfo
{
    public readonly PhotonPlayer sender;
    public readonly double timestamp;
    public readonly PhotonView photonView;

    public PhotonMessageInfo(PhotonPlayer player, double timestamp, PhotonView view)
    {
        sender = player;
        this.timestamp = timestamp;
        photonView = view;
    }
}

// the values an observed component writes or reads in OnPhotonSerializeView
public class PhotonStream
{
    readonly List<object> m_data;
    int m_read;

    public PhotonStream(bool write, object[] incomingData)
    {
        isWriting = write;
        m_data = incomingData == null ? new List<object>() : new List<object>(incomingData);
    }

    public bool isWriting { get; }

    public void SendNext(object obj)
    {
        if (!isWriting) { Debug.LogError("Error: you cannot write/send to a stream that is being read!"); return; }
        m_data.Add(obj);
    }

    public object ReceiveNext()
    {
        if (isWriting) { Debug.LogError("Error: you cannot read this stream that you are writing!"); return null; }
        return m_read < m_data.Count ? m_data[m_read++] : null;
    }
}

public static class Extensions
{
    public static PhotonView GetPhotonView(this GameObject go) => go.GetComponent<PhotonView>();
}

public static class SceneManagerHelper
{
    public static string ActiveSceneName => SceneManager.GetActiveScene().name;
}
