/*
 * The heal ability adds a fraction of max health at once on activation, taken from the level table
 * and scaled by the meta modifier. It then broadcasts the effect, plays the matching sound and
 * ends the ability in the same call.
 */
using UnityEngine;

namespace Warrior.Ability
{
	public class HealAbility : Ability
	{
        public override EAbilityType abilityType
        {
            get
            {
                return EAbilityType.Heal;
            }
        }

        internal override void AbilityActivated(bool a_abilityIsAimed)
        {
            base.AbilityActivated(a_abilityIsAimed);

            Player player = playerController.controlledPlayer;
			// Example: a heal fraction of 0.25 with a modifier of 20 gives 0.3; with max health
			// 200 that heals 60.
			var healPercent = HealAbilityStats.GetHealPercent(playerController.level) * (1f + 0.01f * playerController.GetAbilityMetaLevelModifier(EAbilityType.Heal));
			player.AddHealthInstantly(player.maxHealth * healPercent);
	        player.photonView.RPC("RpcHealAbilityActivate", PhotonTargets.All);
	        if (player.isMine && !player.controller.isBot)
	        {
                AudioController.Play("Pickup_Health_Activate");
            }
            else
            {
                AudioController.Play("Pickup_Health_Activate_NPC", player.controller.transform.position);
            }
            
            // Ends right away, since the heal is instant.
            EndAbility(true);
        }
    }
}
