/*
 * Flag pickup that only changes the reported type, selecting the flag stats entry in base Awake.
 * Each RPC override forwards to the base unchanged.
 */
using UnityEngine;

public class PickupFlag : Pickup
{
    public override Types pickupType { get { return Types.Flag; } }

    #region RpcPickupSendStateToNewJoiner
    [PunRPC]
    protected override void RpcPickupSendStateToNewJoiner(bool a_isDead)
    {
        base.RpcPickupSendStateToNewJoiner(a_isDead);
    }
    #endregion

    #region RpcPickupSetEnabled
    [PunRPC]
    protected override void RpcPickupSetEnabled()
    {
        base.RpcPickupSetEnabled();
    }
    #endregion

    #region RpcOnCollected
    [PunRPC]
    protected override void RpcOnCollected(int a_collectingPlayer, double a_collectedTime)
    {
        base.RpcOnCollected(a_collectingPlayer, a_collectedTime);
    }
    #endregion
}
