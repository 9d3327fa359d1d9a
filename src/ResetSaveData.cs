using UnityEngine;

public class ResetSaveData : MonoBehaviour {

	public void ResetData() {
		// Deletes the prefs and tears down the kept managers, then reloads the splash so components
		// that read prefs in Awake, such as the profile name, start again from the wiped data.
		SplashScreen.ReturnToSplashScreen(true);
	}
}
