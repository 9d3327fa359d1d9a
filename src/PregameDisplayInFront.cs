/*
 * Updates the countdown and timer labels from the game controller's display time, playing a tick
 * animation only when the shown number changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class PregameDisplayInFront : MonoBehaviour {
	[Header("Countdown")]
	public GameObject countdown;
	public Animator countdownAnimator;
	public Text countdownText;
	public Text timer; // Timer that gets replaced with the countdown Timer
	public GameObject timerContainer;
	public Animator timerAnimator;

	static public PregameDisplayInFront instance;

	void Awake() {
		instance = this;
	}

	/// <summary>
	/// This runs every frame, so comparing against the current text limits the trigger and sound to
	/// one per new number. A value of 1 plays the go sound.
	/// </summary>
	public void RefreshCountdownText() {
		int time = PhotonGameController.instance.GetDisplayTime();
		string timeText = time.ToString();
		if(countdownText.text != timeText && countdownText.gameObject.activeInHierarchy) {
			countdownText.text = timeText;
			countdownAnimator.SetTrigger("CountdownTick");
			if(time == 1) {
				AudioController.Play("UI_Countdown_Go");
            }
			else {
				AudioController.Play("UI_Countdown_Ready");
			}
		}

		// Timer element
		if(timer.text != timeText) {
			timer.text = timeText;
			if(timerAnimator) {
				timerAnimator.SetTrigger("CountdownTick");
			}
		}
	}
}
