/*
 * Bomb pickup. It reports the Bomb type so base Awake loads the bomb stats, and keeps the stats
 * amount as damage. Its RPC overrides only forward to the base.
 */
using UnityEngine;

public class PickupBomb : Pickup
{
    internal int                            damageAmount;

    #region pickupType
    public override Types pickupType { get { return Types.Bomb; } }
    #endregion

    #region Awake
    protected override void Awake()
    {
        base.Awake();
        // Runs after base Awake. The amount is truncated to an int, so 25.9 becomes 25.
        PickupStats.PickupInfo info = PickupStats.allPickupStats[pickupType];
        damageAmount = (int)info.amount;
    }
    #endregion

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
