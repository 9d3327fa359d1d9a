/*
 * Sets how often the listed dynamic bones update. In menus, pre-game or after the game ends the
 * rate is a fixed 60. During play it is recomputed every 0.1 seconds and falls from 30 toward 2 as
 * the distance to the local player's character grows.
 */
using UnityEngine;

public class DynamicBoneDynamicUpdateRate : MonoBehaviour
{
	[SerializeField]
	private DynamicBone[] bones;
	
	const float menuUpdateRate = 60f;
	const float maxGameUpdateRate = 30f;
	const float minGameUpdateRate = 2f;
	
	const float maxGameRadius = 12.5f;
	
	float sqrRadius;
	
	public const float UPDATE_DISTANCE_RATE = 0.1f;
	
	private void OnEnable() {
		// update the update rate based off if this is in the game or not
		if(PhotonGameController.instance == null || PhotonGameController.instance.isInPreGame || PhotonGameController.instance.isGameEnded) {
			for (int i = 0; i < bones.Length; ++i)
			{
				bones[i].m_UpdateRate = menuUpdateRate;
			}
		}
		else
		{
			sqrRadius = maxGameRadius * maxGameRadius;
			StartCoroutine(UpdateUpdateRate());
		}
	}
	
	System.Collections.IEnumerator UpdateUpdateRate () {
		WaitForSeconds wait = new WaitForSeconds(UPDATE_DISTANCE_RATE);
		while(true) {
			yield return wait;
			
			// Skips this tick, not the loop, while there is no local player or controlled
			// character.
			if(PlayerController.localInstance == null || PlayerController.localInstance.controlledPlayer == null)
				continue;
			
			Vector2 toPlayer = Helpers.Vec3To2(PlayerController.localInstance.controlledPlayer.position - transform.position);
			
			for (int i = 0; i < bones.Length; ++i)
			{
				// Lerp clamps its factor. At 6.25 units, 39.06 / 156.25 = 0.25, which gives 30 -
				// 0.25 × 28 = 23. At 12.5 units or more the rate stays at 2.
				bones[i].m_UpdateRate = Mathf.Lerp(maxGameUpdateRate, minGameUpdateRate, toPlayer.sqrMagnitude / sqrRadius);
			}
		}
	}
}
