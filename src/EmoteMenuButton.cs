/*
 * Shows or hides the whole set of emote buttons at once, flipping one shared flag on each toggle.
 */
using UnityEngine;

public class EmoteMenuButton : MonoBehaviour
{
	//------------------------------------------
	// Members

	[SerializeField] EmoteButton[] 	emoteButtons;

	bool							emoteButtonsEnabled = true;

	public static EmoteMenuButton	instance;

	//------------------------------------------
	// My Functions

	void Awake()
	{
		instance = this;
	}

	void Start()
	{
		// The flag starts true, so this first toggle leaves the buttons disabled.
		ToggleEmoteButtons();
	}

	public void ToggleEmoteButtons()
	{
		emoteButtonsEnabled = !emoteButtonsEnabled;
		for (var i = 0; i < emoteButtons.Length; ++i)
		{
			emoteButtons[ i ].SetEnabled(emoteButtonsEnabled);
		}
	}

}
