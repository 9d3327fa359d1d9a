/*
 * Health pickup whose type comes from an inspector field, so one class can serve several health
 * variants. Its RPC overrides only forward to the base.
 */
using UnityEngine;

public class PickupHealth : Pickup
{
    #region Inspector Variables
    /// <summary>
    /// Serialized values are applied before Awake, so base Awake already looks up stats with this
    /// type.
    /// </summary>
    [SerializeField]
    private Types                           healthType;
    #endregion
    
    internal int                            healthAmount;

    #region pickupType
    public override Types pickupType { get { return healthType; } }
    #endregion

    #region Awake
    protected override void Awake()
    {
        base.Awake();
        // The stats amount is truncated to an int heal amount, for example 30.5 becomes 30.
        PickupStats.PickupInfo info = PickupStats.allPickupStats[pickupType];
        healthAmount = (int)info.amount;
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
