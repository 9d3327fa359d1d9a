/*
 * Runs a slam in two phases. Activation slows the character by the level's move speed multiplier,
 * plays the warm-up effect on all clients and records when the warm-up ends. Once that time has
 * passed, Update spawns the networked slam sphere at the character and ends the ability. The end
 * handler then restores normal speed.
 */
using UnityEngine;

namespace Warrior.Ability
{
    public class SlamAbility : Ability
    {
        public GameObject SlamRadiusPrefab;
        /// <summary>
        /// Fixed-time timestamp at which the warm-up ends.
        /// </summary>
        float m_slamTime;

        public override EAbilityType abilityType { get { return EAbilityType.Slam; } }

        internal override void AbilityActivated(bool a_abilityIsAimed)
        {
            base.AbilityActivated(a_abilityIsAimed);

            Player controlledPlayer = playerController.controlledPlayer;
            playerController.SetUsingAbilitySpeedMult(controlledPlayer, SlamAbilityStats.GetMoveSpeedMult(playerController.level));

            float chargeTime = SlamAbilityStats.GetWarmupTime(playerController.level);
            // With a 0.5 s warm-up activated at fixed time 10, the slam fires on the first Update
            // after fixed time passes 10.5.
            m_slamTime = Time.fixedTime + chargeTime;

            float pfxRadius = SlamAbilityStats.GetRadius(playerController.level) * SlamAbilityStats.GetArtRadiusMultiplier(playerController.level);
            // The effect radius uses the same radius × art multiplier as the Slam sphere's effect,
            // so the warm-up display matches the hit area's visuals.
            controlledPlayer.pv.RPC("RpcPlaySlamPFX", PhotonTargets.All, chargeTime, pfxRadius);

            if (!playerController.isBot && playerController.isMine)
            {
                AudioController.Play("Player_Slam");
            }
        }

        void Update()
        {
            if (Time.fixedTime > m_slamTime)
                Slam();
        }

        void Slam()
        {
            Player controlledPlayer = playerController.controlledPlayer;

            if (controlledPlayer != null)
                PhotonNetwork.Instantiate(SlamRadiusPrefab.name, controlledPlayer.transform.position, controlledPlayer.transform.rotation, 0, new object[] { playerController.PlayerId, SlamAbilityStats.GetRadius(playerController.level) });

            EndAbility(true);
        }

        protected override void AbilityEnded()
        {
            base.AbilityEnded();

            // Undoes the slow-down applied in AbilityActivated.
            playerController.SetUsingAbilitySpeedMult(playerController.controlledPlayer, 1);
        }
    }
}
