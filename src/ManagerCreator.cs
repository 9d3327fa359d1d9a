/*
 * On Awake, only the Photon master client network-instantiates every listed manager prefab by name
 * at the origin; other clients return at once.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ManagerCreator : MonoBehaviour
{
    public List<GameObject> managers;
	// Use this for initialization
	void Awake ()
    {
        if (!PhotonNetwork.isMasterClient)
            return;
        for (int j = 0; j < managers.Count; j++)
        {
            PhotonWrapper.Instantiate(managers[j].name, Vector3.zero, Quaternion.identity, false);                       
        }
    }
}
