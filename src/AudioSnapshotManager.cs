using UnityEngine;
using UnityEngine.Audio;

public class AudioSnapshotManager : MonoBehaviour

{
    /// <summary>
    /// There can be only ONE!!!
    /// </summary>
    public static AudioSnapshotManager instance;

    /// <summary>
    /// Link to Snap Shot in AudioMixer
    /// </summary>
    public AudioMixerSnapshot normal;
    /// <summary>
    /// Link to Snap Shot in AudioMixer
    /// </summary>
    public AudioMixerSnapshot killed;
    /// <summary>
    /// Link to Snap Shot in AudioMixer
    /// </summary>
    public AudioMixerSnapshot paused;
    /// <summary>
    /// Link to Snap Shot in AudioMixer
    /// </summary>
    public AudioMixerSnapshot stunned;

    private void Awake()
    {
        // A second instance throws rather than replacing the first, so instance always refers to
        // the first one created.
        if (AudioSnapshotManager.instance != null)
        {
            throw new UnityException("Singleton instance already exists");
        }

        AudioSnapshotManager.instance = this;
    }

};
