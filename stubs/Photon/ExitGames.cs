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

    public enum ConnectionProtocol : byte { Udp = 0, Tcp = 1 }

    public enum PeerStateValue : byte { Disconnected = 0, Connecting = 1, Connected = 3, Disconnecting = 4 }

    public enum DebugLevel : byte { OFF = 0, ERROR = 1, WARNING = 2, INFO = 3, ALL = 5 }

    // the answer to a web RPC; nothing is read from it here
    public class OperationResponse
    {
    }
}
