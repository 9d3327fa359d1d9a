/*
 * The dash ability locks the player's input on activation, broadcasts the start, picks a direction
 * and starts a timer coroutine. AbilityUpdate then moves the player each update at move speed
 * times the level's multiplier and refreshes its grid position. When the timer ends, EndAbility
 * leads to AbilityEnded, which sets a short push-away time, restores input and broadcasts the end.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Warrior.Ability
{
	public class DashAbility : Ability
	{
		public GameObject DashBeginPFX;
		public GameObject DashEndPFX;
		private Vector3 dashDir;

		public override EAbilityType abilityType
		{
			get
			{
				return EAbilityType.Dash;
			}
		}

		internal override void AbilityActivated(bool a_abilityIsAimed)
		{
			base.AbilityActivated(a_abilityIsAimed);

			Player player = playerController.controlledPlayer;
			player.inputAllowed = false;
			player.photonView.RPC("RpcDashStarted", PhotonTargets.All);

			// Aimed dashes use the controller's aim direction, and unaimed ones use the virtual
			// stick's current direction.
			if (a_abilityIsAimed)
			{
				dashDir = playerController.GetAbilityOrPickupDirection(true);
			}
			else
			{
				dashDir = VirtualStick.controlInstance.direction3D;
			}

			if (!player.controller.isBot) CameraShake.instance.StartCameraShake("Boost");

			// Example: a dash time of 0.3 with a modifier of 10 gives 0.33; only the duration is
			// scaled, not the speed multiplier.
			float dashTime = DashAbilityStats.GetDashTime(player.level) *
			                 (1f + 0.01f * playerController.GetAbilityMetaLevelModifier(EAbilityType.Dash));
			StartCoroutine("StopAbilityAfterTime", dashTime);
		}

		internal override void AbilityUpdate()
		{
			Player player = playerController.controlledPlayer;
			if (!player)
				return;

			// The position comes from MovementManager at the boosted speed, and the grid entry is
			// refreshed right after so it tracks the new position.
			player.transform.position = MovementManager.Move(player, dashDir,
				player.currentStats.moveSpeed * DashAbilityStats.GetDashSpeedMultiplier(player.level), true);
			LevelManager.UpdatePos(LevelManager.GridEntities.PLAYER, player);
		}

		IEnumerator StopAbilityAfterTime(float a_time)
		{
			yield return new WaitForSeconds(a_time);
			EndAbility(true);
		}

		protected override void AbilityEnded()
		{
			base.AbilityEnded();
			Player player = playerController.controlledPlayer;
			if (player)
			{
				// Input is restored before the end is broadcast, and the push-away time starts a
				// brief push away from walls.
				player.pushAwayFromWallTime = 0.1f;
				player.inputAllowed = true;
				player.photonView.RPC("RpcDashEnded", PhotonTargets.All);
			}
		}

		void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
		{
		}
	}
}
