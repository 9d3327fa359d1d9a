using UnityEngine;
using UnityEngine.SceneManagement;

public class ResetSaveData : MonoBehaviour {
	[SerializeField] string sceneToReload = "Splash";

	public void ResetData() {
		PlayerPrefs.DeleteAll();
		PlayerPrefs.Save();

		// Reloads so components that read prefs in Awake, such as the profile name, start again
		// from the wiped data.
		SceneManager.LoadScene(sceneToReload);
	}
}
