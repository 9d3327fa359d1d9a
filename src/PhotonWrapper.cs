/*
 * Spawns a prefab by its Resources name: over Photon when in a room, and as a plain local instance
 * with no network view setup when offline.
 */
using UnityEngine;

public class PhotonWrapper
{
    public static GameObject Instantiate(string a_prefabName, Vector3 a_position, Quaternion a_rotation, bool a_playerControlled)
    {
        if (PhotonNetwork.inRoom)
        {
            // Player-controlled objects are owned by this client; everything else becomes a
            // room-owned scene object with empty instantiation data.
            if (a_playerControlled)
            {
                return PhotonNetwork.Instantiate(a_prefabName, a_position, a_rotation, 0);
            }
            else
            {
                return PhotonNetwork.InstantiateSceneObject(a_prefabName, a_position, a_rotation, 0, new object[0]);
            }
        }
        else
        {
            return (GameObject)GameObject.Instantiate(Resources.Load(a_prefabName), a_position, a_rotation); ;
        }
    }
}
