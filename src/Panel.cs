using System.Collections;
using UnityEngine;

/// <summary>
/// One menu screen. PanelManager shows and hides it by id, together with the panels listed in
/// otherPanelsToShow. An Animator on the panel gets the "On"/"Off" triggers, and a CanvasGroup
/// stops taking input as soon as the panel starts to hide.
/// </summary>
public class Panel : MonoBehaviour
{
	public PanelID id;
	public PanelID[] otherPanelsToShow = new PanelID[0];

	/// <summary>
	/// Seconds the "Off" animation plays before the panel is deactivated; 0 deactivates at once.
	/// </summary>
	[SerializeField] float hideDuration = 0f;

	Coroutine hiding;

	public void Show(bool a_instant)
	{
		if (hiding != null)
		{
			StopCoroutine(hiding);
			hiding = null;
		}

		gameObject.SetActive(true);

		CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
		if (canvasGroup != null)
		{
			canvasGroup.interactable = true;
		}

		if (!a_instant)
		{
			PlayTransition("On");
		}
	}

	public void Hide(bool a_instant)
	{
		CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
		if (canvasGroup != null)
		{
			canvasGroup.interactable = false;
		}

		if (!a_instant)
		{
			PlayTransition("Off");
		}

		if (!a_instant && hideDuration > 0f && gameObject.activeInHierarchy)
		{
			if (hiding != null)
			{
				StopCoroutine(hiding);
			}
			hiding = StartCoroutine(DeactivateAfterHide());
		}
		else
		{
			gameObject.SetActive(false);
		}
	}

	public void PlayTransition(string a_transition)
	{
		Animator animator = GetComponent<Animator>();
		if (animator != null)
		{
			animator.SetTrigger(a_transition);
		}
	}

	IEnumerator DeactivateAfterHide()
	{
		yield return new WaitForSeconds(hideDuration);
		hiding = null;
		gameObject.SetActive(false);
	}
}
