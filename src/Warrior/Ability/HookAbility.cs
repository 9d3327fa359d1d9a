/*
 * The hook ability's activation runs the base step, then broadcasts RpcStartHook to all clients on
 * the controlled player's photon view.
 */
using UnityEngine;

namespace Warrior.Ability
{
    public class HookAbility : Ability
    {
        public override EAbilityType abilityType
        {
            get { return EAbilityType.Hook; }
        }

        internal override void AbilityActivated(bool a_abilityIsAimed)
        {
            base.AbilityActivated(a_abilityIsAimed);
            playerController.controlledPlayer.pv.RPC("RpcStartHook", PhotonTargets.All);
        }
    }
}
