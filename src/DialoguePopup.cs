using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tutorial dialogue box: shows one of its dialogues by index until dismissed. Shown through the
/// DialoguePopup panel when the scene's PanelManager has one, else by activating itself.
/// </summary>
public class DialoguePopup : MonoBehaviour
{
	[SerializeField] string[] dialogues = new string[0];
	[SerializeField] Text dialogueText;
	/// <summary>
	/// Full-screen button that dismisses on any tap.
	/// </summary>
	[SerializeField] GameObject tapAnywhereToDismiss;

	/// <summary>
	/// Set after ShowDialogue; dismissing then brings up the matching menu prompt once.
	/// </summary>
	[HideInInspector] public bool showForce5v5PopupOnDismiss;
	[HideInInspector] public bool showEquipPopupOnDismiss;

	Action onDismiss;
	bool pausedGame;
	float timeScaleBeforePause = 1f;

	public void ShowDialogue(int a_dialogueIndex, bool a_pauseGame, bool a_tapAnywhereToDismiss, Action a_onDismiss = null)
	{
		dialogueText.text = dialogues[a_dialogueIndex];
		tapAnywhereToDismiss.SetActive(a_tapAnywhereToDismiss);
		onDismiss = a_onDismiss;

		if (a_pauseGame && !pausedGame)
		{
			timeScaleBeforePause = Time.timeScale;
			Time.timeScale = 0f;
		}
		pausedGame = pausedGame || a_pauseGame;

		SetShown(true);
	}

	public void Dismiss()
	{
		SetShown(false);

		if (pausedGame)
		{
			pausedGame = false;
			Time.timeScale = timeScaleBeforePause;
		}

		if (showForce5v5PopupOnDismiss)
		{
			showForce5v5PopupOnDismiss = false;
			Menu.instance.force5v5FTUE.SetActive(true);
		}
		if (showEquipPopupOnDismiss)
		{
			showEquipPopupOnDismiss = false;
			Menu.instance.switchToEquipFTUE.SetActive(true);
		}

		Action callback = onDismiss;
		onDismiss = null;
		if (callback != null)
		{
			callback();
		}
	}

	void SetShown(bool a_shown)
	{
		PanelManager panelManager = PanelManager.Instance;
		if (panelManager != null && panelManager.panels[(int)PanelID.DialoguePopup] != null)
		{
			if (a_shown)
			{
				panelManager.EnableScreen(PanelID.DialoguePopup);
			}
			else
			{
				panelManager.DisableScreen(PanelID.DialoguePopup);
			}
		}
		else
		{
			gameObject.SetActive(a_shown);
		}
	}
}
