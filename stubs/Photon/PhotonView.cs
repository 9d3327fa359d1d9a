// Stand-in for PUN classic's PhotonView and Photon.MonoBehaviour (Photon Unity Networking, not rebuilt): a
// networked object's id, owner and instantiation data, and RPC, which runs the [PunRPC] methods here at
// once when the target includes this client.
using System;
using UnityEngine;

public class PhotonView : UnityEngine.MonoBehaviour
{
    // copied by Instantiate: PhotonNetwork sets them on the prefab's views before cloning
    [SerializeField] int m_viewID;
    [SerializeField] internal int ownerId;
    [SerializeField] internal int instantiationId;
    internal object[] m_instantiationData;

    public int viewID { get => m_viewID; set => m_viewID = value; }
    public object[] instantiationData { get => m_instantiationData; set => m_instantiationData = value; }
    public PhotonPlayer owner => PhotonNetwork.FindPlayer(ownerId);

    // the local player's, or a scene object's (no owner) while this client is the master client
    public bool isMine => (ownerId != 0 && ownerId == PhotonNetwork.player.ID) || (ownerId == 0 && PhotonNetwork.isMasterClient);

    void Awake()
    {
        // a view placed in a scene gets its scene view id here (the editor assigns it in Unity)
        if (m_viewID == 0) m_viewID = PhotonNetwork.AllocateViewID(0);
        PhotonNetwork.RegisterView(this);
    }

    void OnDestroy() => PhotonNetwork.UnregisterView(this);

    public void RPC(string methodName, PhotonTargets target, params object[] parameters) =>
        PhotonNetwork.RPC(this, methodName, target, null, parameters);

    public void RPC(string methodName, PhotonPlayer targetPlayer, params object[] parameters)
    {
        if (targetPlayer == null) { Debug.LogError("RPC can't be sent to target PhotonPlayer being null! Did you use a PhotonPlayer that left?"); return; }
        PhotonNetwork.RPC(this, methodName, PhotonTargets.All, targetPlayer, parameters);
    }

    public override string ToString() => $"View ({m_viewID}) on {(this ? gameObject.name : "destroyed")}";
}

namespace Photon
{
    // base for scripts on networked objects
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
        [NonSerialized] PhotonView m_view;

        public PhotonView photonView
        {
            get
            {
                if (m_view == null) m_view = GetComponent<PhotonView>();
                return m_view;
            }
        }
    }
}
