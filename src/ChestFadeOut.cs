using System.Collections;
using UnityEngine;

/// <summary>
/// Leaves the chest screens: fades them out, closes them and opens the panel asked for, scrolling
/// the menu to it when it is one of the scroll panels. Must sit on an object that stays active.
/// </summary>
public class ChestFadeOut : MonoBehaviour
{
	public static ChestFadeOut instance;

	[SerializeField] CanvasGroup fadeGroup;
	[SerializeField] float fadeDuration = 0.25f;
	/// <summary>
	/// The screens closed once the fade ends (the chest, free chest and friend room screens).
	/// </summary>
	[SerializeField] PanelID[] panelsToClose = new PanelID[0];

	Coroutine fading;

	void Awake()
	{
		instance = this;
	}

	public void FadeOutChest(PanelID a_targetPanel)
	{
		if (fading != null)
		{
			StopCoroutine(fading);
		}
		fading = StartCoroutine(FadeOut(a_targetPanel));
	}

	IEnumerator FadeOut(PanelID a_targetPanel)
	{
		for (float time = 0f; time < fadeDuration; time += Time.deltaTime)
		{
			fadeGroup.alpha = 1f - time / fadeDuration;
			yield return null;
		}

		for (int i = 0; i < panelsToClose.Length; i++)
		{
			if (panelsToClose[i] != a_targetPanel)
			{
				PanelManager.Instance.DisableScreenInstant(panelsToClose[i]);
			}
		}
		fadeGroup.alpha = 1f;
		fading = null;

		PanelManager.Instance.EnableScreen(a_targetPanel);
		ScreenScroller scroller = ScreenScroller.Instance;
		if (scroller != null && scroller.scrollPanelList.Exists(a_panel => a_panel.id == a_targetPanel))
		{
			scroller.SetCurrentPanel(a_targetPanel);
		}
	}
}
