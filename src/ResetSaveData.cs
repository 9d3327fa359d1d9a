using UnityEngine;

public class ResetSaveData : MonoBehaviour {

	public void ResetData() {
		// Signs out of chat and KTPlay as logout does, deletes the prefs and tears down the kept
		// managers, then reloads the splash so components that read prefs in Awake, such as the
		// profile name, start again from the wiped data.
		ChatManager.Instance.Logout();
		KTPlayManager.KTAccountOut();
		SplashScreen.ReturnToSplashScreen(true);
	}
}
