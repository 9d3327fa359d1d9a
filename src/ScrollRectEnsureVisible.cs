/*
 * Moves a ScrollRect's content so a chosen item's centre meets the viewport's centre, at once or
 * eased over time, then runs an optional callback. CenterOnItem works out the target
 * anchoredPosition and, unless instant, starts ScrollTo; the shared scrolling field lets a new
 * request stop one in progress, whose callback then never runs.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Scrolls a ScrollRect so that an item of its content sits in the middle of the view, along the
/// axes the ScrollRect scrolls, then calls back.
/// </summary>
public class ScrollRectEnsureVisible : MonoBehaviour
{
	[SerializeField] ScrollRect scrollRect;
	[SerializeField] float defaultDuration = 0.3f;

	Coroutine scrolling;

	void Awake()
	{
		if (scrollRect == null)
		{
			scrollRect = GetComponent<ScrollRect>();
		}
	}

	/// <summary>
	/// a_duration below zero uses the default duration.
	/// </summary>
	public void CenterOnItem(Transform a_item, bool a_instant, float a_duration = -1f, Action a_onDone = null)
	{
		RectTransform content = scrollRect.content;
		RectTransform viewport = scrollRect.viewport != null ? scrollRect.viewport : (RectTransform)scrollRect.transform;
		Transform contentParent = content.parent;

		Vector3 itemCentre = a_item.position;
		RectTransform itemRect = a_item as RectTransform;
		if (itemRect != null)
		{
			// The pivot need not be the centre, so the rect's own centre is used.
			itemCentre = itemRect.TransformPoint(itemRect.rect.center);
		}
		Vector3 viewCentre = viewport.TransformPoint(viewport.rect.center);

		// Measured in the content parent's space, where anchoredPosition lives; view centre (0,0)
		// and item (0,-200) give shift (0,200), raising the content 200.
		Vector2 shift = contentParent.InverseTransformPoint(viewCentre) - contentParent.InverseTransformPoint(itemCentre);
		if (!scrollRect.horizontal)
		{
			shift.x = 0f;
		}
		if (!scrollRect.vertical)
		{
			shift.y = 0f;
		}
		Vector2 target = content.anchoredPosition + shift;

		if (scrolling != null)
		{
			StopCoroutine(scrolling);
			scrolling = null;
		}

		float duration = a_duration < 0f ? defaultDuration : a_duration;
		if (a_instant || duration <= 0f)
		{
			content.anchoredPosition = target;
			if (a_onDone != null)
			{
				a_onDone();
			}
			return;
		}
		scrolling = StartCoroutine(ScrollTo(content, target, duration, a_onDone));
	}

	IEnumerator ScrollTo(RectTransform a_content, Vector2 a_target, float a_duration, Action a_onDone)
	{
		Vector2 start = a_content.anchoredPosition;
		for (float time = 0f; time < a_duration; time += Time.deltaTime)
		{
			a_content.anchoredPosition = Vector2.Lerp(start, a_target, Mathf.SmoothStep(0f, 1f, time / a_duration));
			yield return null;
		}
		// The loop's last step eases short of 1, so the exact target is set here.
		a_content.anchoredPosition = a_target;
		scrolling = null;
		if (a_onDone != null)
		{
			a_onDone();
		}
	}
}
