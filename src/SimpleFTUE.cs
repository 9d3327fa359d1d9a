/*
 * When enabled, shows at most one tutorial sub-screen that has not been completed yet. Completing
 * it stores a per-screen flag in PlayfabPrefs and calls SaveToPlayfab, so that screen is skipped
 * on later enables.
 */
using UnityEngine;

public class SimpleFTUE : MonoBehaviour {
	[SerializeField] private GameObject ftueHierarchy;
	[SerializeField] private GameObject[] ftueSubScreens;

	private GameObject currentFTUEScreen;

	private void OnEnable() {
		if (ftueHierarchy != null) {
			CheckForNextFTUE();
		}
	}

	private void CheckForNextFTUE(){
		currentFTUEScreen = null;
		for (int i = 0; i < ftueSubScreens.Length; i++ ) {
			var screen = ftueSubScreens[i];
			// Only the first screen in array order whose flag reads 0 is activated; every other
			// screen is hidden, and the parent hierarchy stays on only if such a screen was found.
			if (currentFTUEScreen == null && PlayfabPrefs.GetInt(GetPlayerPrefsKey(screen)) == 0){
				screen.SetActive(true);
				currentFTUEScreen = screen;
			} else {
				screen.SetActive(false);
			}
		}
		ftueHierarchy.SetActive(currentFTUEScreen != null);
	}

	private string GetPlayerPrefsKey(GameObject _ftueScreen){
		// Renaming the parent, this object or a screen changes the key, so that screen's stored
		// completion is no longer found.
		return "SimpleFTUE_Shown_" + transform.parent.name +  "/" + gameObject.name + "/" + _ftueScreen.name;
	}

	public void FTUEComplete() {
		if (currentFTUEScreen == null){
			throw new UnityException("currentFTUEScreen is null - FTUE screen was not enabled");
		}
		PlayfabPrefs.SetInt(GetPlayerPrefsKey(currentFTUEScreen), 1 );
        PlayfabPrefs.SaveToPlayfab();

		ftueHierarchy.SetActive(false);
		currentFTUEScreen.SetActive(false);
		currentFTUEScreen = null;
	}

	public void RestartFTUEAnimIfNecessary() {
		if (currentFTUEScreen != null) {
			var anim = currentFTUEScreen.GetComponentInChildren<Animator>();
			if (anim != null) {
				// Turning the Animator's object off and on makes it start again from its default
				// state.
				anim.gameObject.SetActive(false);
				anim.gameObject.SetActive(true);
			}
		}
	}
}
