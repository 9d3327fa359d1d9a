/*
 * On Start, spawns the prefab by name over Photon as a scene object, at the parent transform's
 * position and rotation.
 */
using UnityEngine;

public class NetworkSpawnObjectOnCreate : MonoBehaviour {
    public GameObject prefab;
    public Transform parent;

    private void Start() {
        PhotonNetwork.InstantiateSceneObject(prefab.name, parent.position, parent.rotation, 0, null);
    }
}
