/*
 * An aimable fireball ability whose activation runs the base step, then broadcasts
 * RpcStartFireball to all clients on the controlled player's photon view.
 */
using UnityEngine;

namespace Warrior.Ability
{
    public class FireballAbility : Ability
    {
        public override EAbilityType abilityType
        {
            get { return EAbilityType.Fireball; }
        }

        public override bool CanBeAimed
        {
            get { return true; }
        }
        
        internal override void AbilityActivated(bool a_abilityIsAimed)
        {
            base.AbilityActivated(a_abilityIsAimed);
            playerController.controlledPlayer.pv.RPC("RpcStartFireball", PhotonTargets.All);
        }
    }
}
