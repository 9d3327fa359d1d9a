/*
 * Plays UI sound cues through AudioController, with one public method per fixed cue name plus one
 * that plays any clip name passed in.
 */
using UnityEngine;
using ExitGames.Client.Photon;


public class UIAudioTrigger : MonoBehaviour
{
    public void PlayCustomSound(string clip)
    {
        AudioController.Play(clip);
    }

	public void PlaySelect()
	{
        AudioController.Play("UI_Select");
	}

    public void PlayBack()
    {
        AudioController.Play("UI_Back");
    }

    public void PlaySelectItem()
    {
        AudioController.Play("UI_SelectItem");
    }

    public void PlaySelectTab()
    {
        AudioController.Play("UI_SelectTab");
    }

    public void PlaySelectAbility()
    {
        AudioController.Play("UI_SelectAbility");
    }
}
