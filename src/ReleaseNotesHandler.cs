/*
 * Shows the release notes once per build date after the tutorial stat reaches 4, and records the
 * build as seen in player prefs.
 */
using UnityEngine;

public class ReleaseNotesHandler : MonoBehaviour {
	const string playerPrefsKeyReleaseNotes = "ReleaseNotesShown";

	public void ShowReleaseNotesIfNecessary() {
		// Below 4, the current build is marked as seen, so its notes are not shown later.
		if(PlayerProfile.GetStat(PlayerProfile.Stats.HasPlayedTutorial, 0) < 4) {
			SetReleaseNotesShown();
			return; // Skip release notes if they haven't completed basic tutorial
        }
		if(PlayerPrefs.GetString(playerPrefsKeyReleaseNotes) != CurrentBundleVersion.BuildDate) {
			PanelManager.Instance.EnableScreen(PanelID.ReleaseNotes);
		}
	}

	public void SetReleaseNotesShown() {
		PlayerPrefs.SetString(playerPrefsKeyReleaseNotes, CurrentBundleVersion.BuildDate);
		PlayerPrefs.Save();
	}
}
