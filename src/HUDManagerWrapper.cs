/*
 * Exposes HUDManager actions as instance methods on a component; quitting to the menu also adds
 * one ExitToMenu stat and syncs the profile.
 */
using UnityEngine;
using UnityEngine.UI;
/// <summary>
/// forwards HUD actions to the HUDManager instance
/// </summary>
public class HUDManagerWrapper : MonoBehaviour
{

	public void PauseGame(bool a_paused)
	{
		HUDManager.instance.PauseGame(a_paused);
	}

    public void Respawn()
    {
        HUDManager.instance.Respawn();
    }

	public void QuitToMenu()
    {
        HUDManager.instance.QuitToMenu();
		PlayerProfile.AddStat(PlayerProfile.Stats.ExitToMenu, 1);
		PlayerProfile.SyncToPlayfab();
    }
}
