/*
 * Puts the name saved in player prefs on its Text at load and exposes it through a static
 * instance.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class ProfileNameUI : MonoBehaviour {
	internal Text nameText;

	public static ProfileNameUI instance;

	void Awake() {
		instance = this;
		nameText = GetComponent<Text>();
		nameText.text = PlayerPrefs.GetString("name");
	}
}
