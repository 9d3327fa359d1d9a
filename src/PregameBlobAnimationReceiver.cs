/*
 * Passes a landing animation event to the pregame display for this podium.
 */
using UnityEngine;

public class PregameBlobAnimationReceiver : MonoBehaviour {
	[SerializeField] private int podiumIndex;

	public void PlayLandPFX() {
		PregameDisplayUI.instance.PlayLandPFX(podiumIndex);
	}
}
