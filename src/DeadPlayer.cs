/*
 * Holds a player id and level received over the network, tints and scales this object, and keeps
 * it in the shared static instances list while it exists. RpcDeadPlayerInit fills the state and
 * registers the object. OnRaised asks the owner to destroy it, and the resulting OnDestroy
 * unregisters it.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class DeadPlayer : Photon.MonoBehaviour
{
	#region Variables

	public static List<DeadPlayer> instances = new List<DeadPlayer>();

	public int playerId { get; private set; }
	public int level    { get; private set; }

	#endregion

	#region Methods - initialization

	void OnDestroy()
	{
	  	instances.Remove(this);
	}

	#endregion

	#region Methods - Remote Procedure Calls

	public void OnRaised()
	{
	    // The RPC goes only to the owning client, which runs the PhotonNetwork.Destroy for this
	    // object.
	    photonView.RPC("RpcDeadPlayerOnRaised", photonView.owner);
	}

	[PunRPC]
  	void RpcDeadPlayerInit(int a_playerId, int a_level, int a_color, float a_scale)
  	{
	    playerId = a_playerId;
	    level    = a_level;
	    
	    // A negative or out-of-range index, for example -1, skips tinting and keeps the current
	    // materials.
	    if (a_color >= 0 && a_color < Global.settings.colours.Count())
	    {
		    UnlockableColour equipColour = Global.settings.colours[a_color];

			ColourBasedOnBlob colourScript = gameObject.GetComponent<ColourBasedOnBlob>();
			if (colourScript != null)
			{
				colourScript.Init(equipColour.innerMaterial, equipColour.outerMaterial,
					              equipColour.pfxColourMin, equipColour.pfxColourMax, null);
		    }
	    }

	    transform.localScale = new Vector3(a_scale, a_scale, a_scale);
    
		// An object joins the list only after this RPC arrives, so uninitialised objects are never
		// listed.
		instances.Add(this);				
  	}

	[PunRPC]
	void RpcDeadPlayerOnRaised()
	{
		PhotonNetwork.Destroy(gameObject);
	}

  	public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
  	{
  	}

	#endregion
}
