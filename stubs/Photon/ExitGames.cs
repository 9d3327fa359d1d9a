// Stand-in for the Photon client library types of namespace ExitGames.Client.Photon (Photon3Unity3D, not
// rebuilt): the property Hashtable, connection protocol, peer and debug-level enums, OperationResponse.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    // Photon's property table: a missing key reads as null.
    public class Hashtable : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get { object v; return TryGetValue(key, out v) ? v : null; }
            set { base[key] = value; }
        }
    }

    public enum ConnectionProtocol : byte { Udp, Tcp }

    public enum PeerStateValue : byte { Disconnected, Connecting, Connected }

    public enum DebugLevel : byte { OFF, ERROR, WARNING, INFO, ALL }

    // the answer to a web RPC; nothing is read from it here
    public class OperationResponse
    {
    }
}
