/*
 * On the master client only, spawns the configured prefab as a room-owned scene object at this
 * transform, passing this locator's byte id as the only instantiation data.
 */
using UnityEngine;

public class PickupLocator : MonoBehaviour
{
    #region Inspector Variables
    [SerializeField]
    private GameObject prefabToSpawn;
    #endregion

    public byte id;

    #region Awake
    private void Awake()
    {
        if (PhotonNetwork.isMasterClient)
        {
            PhotonNetwork.InstantiateSceneObject(prefabToSpawn.name, transform.position, transform.rotation, 0, new System.Object[] { id });
        }
    }
    #endregion
}
