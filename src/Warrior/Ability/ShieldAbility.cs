/*
 * On activation, the shield ability works out a duration from the level's stats plus a percentage
 * meta bonus. It sends that duration and the damage reduction to all clients through an RPC on the
 * controlled character, then ends the ability at once.
 */
using UnityEngine;

namespace Warrior.Ability
{
    public class ShieldAbility : Ability
    {
        [SerializeField]
        [Range(0.0f, 1.0f)]
        private float damageReduction;

        private WaitForSeconds abilityEndWait;

        public override EAbilityType abilityType { get { return EAbilityType.Shield; } }

        internal override void AbilityActivated(bool a_abilityIsAimed)
        {
            base.AbilityActivated(a_abilityIsAimed);
            // A 4 s base duration with modifier 50 gives 4 × 1.5 = 6 s.
            float duration = ShieldAbilityStats.GetDuration(playerController.level) * (1 + 0.01f * playerController.GetAbilityMetaLevelModifier(EAbilityType.Shield));
            playerController.controlledPlayer.photonView.RPC("RpcShieldAbilityActivate", PhotonTargets.All, damageReduction, duration);
            EndAbility(true);
        }
    }
}
