/*
 * A toggle button that mutes or unmutes the "Sfx" or "Music" group of an audio mixer and swaps its
 * icon to match. The mixer value is the single source of truth. A level at or below -90 counts as
 * muted. Each toggle also stores the new state in PlayfabPrefs.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

public class MuteAudioButton : MonoBehaviour
{
    [SerializeField]
    private bool isSFX;
    [SerializeField]
    private Sprite enableSprite;
    [SerializeField]
    private Sprite disableSprite;
    [SerializeField]
    private Image iconImage;

    public AudioMixer audioMixer;

    private void OnEnable()
    {
        if (isSFX)
        {
            float vol;
            audioMixer.GetFloat("Sfx", out vol);
            // Reads the mixer and not the saved pref, so the icon matches whatever level is
            // currently applied.
            var isMuted = vol <= -90f;
            iconImage.sprite = isMuted ? disableSprite : enableSprite;
        }
        else
        {
            float vol;
            audioMixer.GetFloat("Music", out vol);
            var isMuted = vol <= -90f;
            iconImage.sprite = isMuted ? disableSprite : enableSprite;
        }
    }

    public void MuteSFX()
    {
        float vol;
        audioMixer.GetFloat("Sfx", out vol);
        var isMuted = vol <= -90f;
        if (isMuted)
        {
            // Unmuting sets the level to 0 and does not restore any earlier level, so a group
            // previously at -20 comes back at 0.
            audioMixer.SetFloat("Sfx", 0f);
            iconImage.sprite = enableSprite;
            PlayfabPrefs.SetInt("SFXMuted", 0, true);
        }
        else
        {
            audioMixer.SetFloat("Sfx", -90f);
            iconImage.sprite = disableSprite;
            // Stored as 1 for muted and 0 for unmuted under "SFXMuted"; MuteMusic uses
            // "MusicMuted" the same way.
            PlayfabPrefs.SetInt("SFXMuted", 1, true);
        }
    }

    public void MuteMusic()
    {
        float vol;
        audioMixer.GetFloat("Music", out vol);
        var isMuted = vol <= -90f;
        if (isMuted)
        {
            audioMixer.SetFloat("Music", 0f);
            iconImage.sprite = enableSprite;
            PlayfabPrefs.SetInt("MusicMuted", 0, true);
        }
        else
        {
            audioMixer.SetFloat("Music", -90f);
            iconImage.sprite = disableSprite;
            PlayfabPrefs.SetInt("MusicMuted", 1, true);
        }
    }
}
