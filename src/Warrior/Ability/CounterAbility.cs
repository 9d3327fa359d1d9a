/*
 * On activation, the counter ability works out a duration from its level table, scaled by the meta
 * modifier, and broadcasts it through RpcCounterActivate on the controlled player. It then plays
 * the player sound for a local human and a positioned NPC sound otherwise.
 */
using UnityEngine;

namespace Warrior.Ability
{
    /// <summary>
    /// Sets up a timed counter on activation.
    /// </summary>
    public class CounterAbility : Ability
    {
        public override EAbilityType abilityType
        {
            get
            {
                return EAbilityType.Counter;
            }
        }

        internal override void AbilityActivated(bool a_abilityIsAimed)
        {
            base.AbilityActivated(a_abilityIsAimed);

            // Example: a base duration of 1.5 with a modifier of 20 gives 1.5 × 1.2 = 1.8.
            float duration = CounterAbilityStats.GetDuration(playerController.level) *
                             (1f + 0.01f * playerController.GetAbilityMetaLevelModifier(EAbilityType.Counter));
            playerController.controlledPlayer.photonView.RPC("RpcCounterActivate", PhotonTargets.All, duration);
            if (playerController.isMine && !playerController.isBot)
            {
                AudioController.Play("Player_Ability_Parry");
            }
            else
            {
                AudioController.Play("NPC_Ability_Parry", playerController.transform.position);
            }
        }
    }
}
