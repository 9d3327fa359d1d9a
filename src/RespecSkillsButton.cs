/*
 * Runs a respec button on a cooldown read from Variables. Respec resets the local player's skills,
 * disables the button and shows the timer objects. Update drains the fill image and, once the
 * cooldown passes, re-enables the button and hides the timer objects again. OnEnable brings the
 * button in line with the cooldown when it is reactivated.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class RespecSkillsButton : MonoBehaviour {
    float scoreLossPercent;
    float respecCooldown;

    Button button;
    /// <summary>
    /// Starts at 0, so the first respec is available immediately.
    /// </summary>
    float nextRespecTime;

    [SerializeField] Image respecFillProgress;
    [SerializeField] GameObject[] objectsToDisableOnTimerComplete;
	bool objectsEnabled;
	[SerializeField] CanvasGroup canvasGroup;

	void Awake() {
        respecCooldown = Variables.GetFloat("RespecCooldown");
        button = GetComponent<Button>();
        objectsEnabled = false;
        for(int i = 0; i < objectsToDisableOnTimerComplete.Length; i++) {
            objectsToDisableOnTimerComplete[i].SetActive(false);
        }
    }

	/// <summary>
	/// Update does not run while the object is disabled, so the button state is recomputed here.
	/// </summary>
	void OnEnable() {
		button.enabled = (Time.time > nextRespecTime);
		canvasGroup.alpha = Time.time > nextRespecTime ? 1 : Global.settings.disabledButtonAlpha;
	}

	public void Respec() {
        if(Time.time > nextRespecTime) {
            nextRespecTime = Time.time + respecCooldown;
            button.enabled = false;
			canvasGroup.alpha = Global.settings.disabledButtonAlpha;
			for(int i = 0; i < objectsToDisableOnTimerComplete.Length; i++) {
                objectsToDisableOnTimerComplete[i].SetActive(true);
            }
            objectsEnabled = true;
            if(PlayerController.localInstance.mySkillTree.activePlayerSkills.Count > 0) {
				PlayerController.localInstance.mySkillTree.ResetSkills(false);
			}
		}
	}

	void Update() {
		float timeLeft = nextRespecTime - Time.time;

		int timeLeftDisplay = ((int)timeLeft) + 1;
        // A cooldown of 30 with 12 seconds left gives 0.4. The value goes negative after expiry,
        // and Image clamps it to 0.
        respecFillProgress.fillAmount = timeLeft / respecCooldown;
        // The flag makes the restore run once per cooldown instead of every frame.
        if(objectsEnabled && Time.time > nextRespecTime) {
            button.enabled = true;
            canvasGroup.alpha = 1;
			for(int i = 0; i < objectsToDisableOnTimerComplete.Length; i++) {
                objectsToDisableOnTimerComplete[i].SetActive(false);
            }
            objectsEnabled = false;
        }
    }
}
