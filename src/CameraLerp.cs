/*
 * Moves a camera rig after the local player's character, keeping a fixed offset, and leans it
 * toward nearby players. It also eases the child camera's orthographic size toward a value set by
 * the local level. A coroutine rebuilds the list of players within a radius every 0.1 seconds, and
 * Update reads that list each frame. Tuning values are read from Variables in Start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CameraLerp : MonoBehaviour
{
	[SerializeField] Camera childCamera;
	
	float enemyPositionImpact;
	float OrthoSizePerLevel;
	float enemyRadius;
	float cameraLerpSpeed;
	float initialOrthoSize;
	float sqrEnemyRadius;

	List<Player> enemies;

	Vector3 offset;

	private const float TIME_BETWEEN_INFREQUENT_UPDATES = 0.1f;

	public static CameraLerp instance;

	void Awake()
	{
		instance = this;
		enemies = new List<Player>();
		// The rig's starting scene position becomes the fixed offset from the player.
		offset = transform.position;
	}

	void Start()
	{
		enemyPositionImpact = Variables.GetFloat("CameraEnemyPositionImpact");
		OrthoSizePerLevel = Variables.GetFloat("CameraOrthoSizePerLevel");
		initialOrthoSize = Variables.GetFloat("CameraInitialOrthoSize");
		enemyRadius = Variables.GetFloat("CameraEnemyRadius");
		cameraLerpSpeed = Variables.GetFloat("CameraLerpSpeed");
		// The squared radius lets the coroutine compare sqrMagnitude without taking a square root.
		sqrEnemyRadius = enemyRadius * enemyRadius;

		StartCoroutine (InfrequentUpdate ());
	}

	public void SnapToPosition (){
		if (PlayerController.localInstance.controlledPlayer != null) {
			transform.position = PlayerController.localInstance.controlledPlayer.transform.position + offset;
		}
	}

	IEnumerator InfrequentUpdate()
	{
		WaitForSeconds wait = new WaitForSeconds (TIME_BETWEEN_INFREQUENT_UPDATES);

		while (true) {
			yield return wait;

			// The list is cleared on each pass, so it stays empty whenever the local player has no
			// character.
			enemies.Clear ();
			if (Player.instances != null && PlayerController.localInstance != null && PlayerController.localInstance.controlledPlayer != null) {
				for (int i = 0; i < Player.instances.Count; i++) {
					if (Player.instances [i] == null){
						continue;
					}
					if ((Player.instances [i].transform.position - PlayerController.localInstance.controlledPlayer.transform.position).sqrMagnitude < sqrEnemyRadius) {
						enemies.Add (Player.instances [i]);
					}
				}
			}
		}
	}

	void Update()
	{
		PlayerController controller = PlayerController.localInstance;
		if (!controller) {
			return;
		}
		if (controller.controlledPlayer == null) {
			return;
		}

		// With nobody in range, the camera neither moves nor resizes this frame.
		if (enemies.Count == 0) {
			return;
		}

		Vector3 shift = Vector3.zero;
		int averageLevel = 0;

		for (int i = 0; i < enemies.Count; i++)
		{

			if (enemies[i] == null){
				continue;
			}

			Vector3 diff = enemies[i].transform.position - controller.controlledPlayer.position;
            // Each nearby player pulls the target by enemyPositionImpact times its offset.
            // Example: an impact of 0.1 and an enemy 10 units east shift the target 1 unit east.
            shift += enemyPositionImpact * diff;
			averageLevel += enemies[i].level;
		}

		averageLevel /= enemies.Count;

		// Using 1 - pow(speed, deltaTime) makes the smoothing independent of frame rate. With a
		// speed of 0.01, one second of frames closes 99% of the gap. The target size is
		// initialOrthoSize + level * OrthoSizePerLevel; for example, 5 + 3 * 0.5 = 6.5.
		childCamera.orthographicSize = Mathf.LerpUnclamped(childCamera.orthographicSize, initialOrthoSize + (controller.level * OrthoSizePerLevel), 1 - Mathf.Pow(cameraLerpSpeed, Time.deltaTime));
        transform.position = Vector3.LerpUnclamped(transform.position, controller.controlledPlayer.position + offset + shift, 1 - Mathf.Pow(cameraLerpSpeed, Time.deltaTime));
	}
}
