/*
 * Sends a named analytics event at most once per device, keeping a "UILogSent_" flag in
 * PlayerPrefs that persists between sessions.
 */
using UnityEngine;

public class LogAnalyticsOnFirstButtonPush : MonoBehaviour {

	[SerializeField] private string analyticId;

	private bool alreadyLogged;

	public void Log() {
		if (alreadyLogged)
			return;

		PlayfabManager.instance.LogEvent(analyticId);
		alreadyLogged = true;
		PlayerPrefs.SetInt("UILogSent_" + analyticId, 1);
	}

	void Awake() {
		alreadyLogged = PlayerPrefs.GetInt("UILogSent_" + analyticId, 0) > 0;
	}

	/// <summary>
	/// Lets an event that passes a bool call Log only when the value is true.
	/// </summary>
	public void LogWhenTrue(bool a_value) {
		if (a_value)
			Log();
	}
}
