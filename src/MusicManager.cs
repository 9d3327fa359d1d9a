/*
 * Keeps one scene-wide music controller and switches tracks by name through AudioController. Awake
 * throws if a second instance wakes, so only one may exist. Each method plays or stops fixed track
 * names; the win and lose cues stop the gameplay music but leave the menu track alone.
 */
using UnityEngine;

public class MusicManager : MonoBehaviour
{
    /// <summary>
    /// There can be only ONE!!!
    /// </summary>
    public static MusicManager instance;

    private void Awake()
    {
        if (MusicManager.instance != null)
        {
            throw new UnityException("Singleton instance already exists");
        }

        MusicManager.instance = this;
    }


    public void MusicMainMenu()
    {
        AudioController.Play("Music_Menu");
        AudioController.Stop("Music_Gameplay");
    }

    public void StopMainMenu()
    {
        AudioController.Stop("Music_Menu");
    }

	public void MusicGameplay()
	{
        AudioController.Stop("Music_Menu");
        AudioController.Play("Music_Gameplay");
    }

    public void MusicWin()
    {
        AudioController.Play("Music_Win");
        AudioController.Stop("Music_Gameplay");
    }

    public void MusicLose()
    {
        AudioController.Play("Music_Lose");
        AudioController.Stop("Music_Gameplay");
    }
}
