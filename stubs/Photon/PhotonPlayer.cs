// Stand-in for PUN classic's PhotonPlayer (Photon Unity Networking, not rebuilt): a client in a room; the
// only client here is the local one; a room another device opened (PhotonNetwork.HostOpenRoom) holds its master too.
using ExitGames.Client.Photon;

public class PhotonPlayer
{
    internal PhotonPlayer(bool isLocal, int id)
    {
        IsLocal = isLocal;
        ID = id;
    }

    public int ID { get; internal set; }
    public bool IsLocal { get; }
    public string NickName { get; set; } = "";
    public string UserId { get; internal set; }
    public Hashtable CustomProperties { get; } = new Hashtable();

    // sets the values at once (null removes a key); in a room OnPhotonPlayerPropertiesChanged follows
    public void SetCustomProperties(Hashtable propertiesToSet)
    {
        if (propertiesToSet == null) return;
        Hashtable changed = PhotonNetwork.Merge(CustomProperties, propertiesToSet);
        Room room = PhotonNetwork.room;
        if (room != null && room.players.Contains(this))
            PhotonNetwork.Post("OnPhotonPlayerPropertiesChanged", new object[] { this, changed });
    }

    public override string ToString() => $"#{ID:00} '{NickName}'";
}
