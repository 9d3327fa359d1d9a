/*
 * On start, reads the saved mute flags and sets the Sfx and Music mixer parameters to -90 when
 * muted and 0 otherwise.
 */
using UnityEngine;
using UnityEngine.Audio;

public class UseSavedVolume : MonoBehaviour
{
	[SerializeField]
	private AudioMixer audioMixer;
	
	void Start ()
	{
		bool sfxMuted = PlayfabPrefs.GetInt("SFXMuted", 0) > 0;
		
		audioMixer.SetFloat("Sfx", sfxMuted ? -90 : 0);
		
		bool musicMuted = PlayfabPrefs.GetInt("MusicMuted", 0) > 0;
		
		audioMixer.SetFloat("Music", musicMuted ? -90 : 0);
	}
}
