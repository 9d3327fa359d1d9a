using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Scales the ScollShrinkItems of a scroll list by their distance from the middle of the view:
/// full size in the middle, smaller towards the edges, hidden once out of view.
/// </summary>
public class ShrinkScrollEdgeItems : MonoBehaviour
{
	[SerializeField] ScrollRect scrollRect;
	/// <summary>
	/// Part of the half view, from the middle, where items keep full size.
	/// </summary>
	[SerializeField] float fullSizeFraction = 0.5f;
	[SerializeField] float edgeScale = 0.6f;
	/// <summary>
	/// Distance, in half views, beyond which an item is hidden.
	/// </summary>
	[SerializeField] float hideDistance = 1.2f;

	ScollShrinkItem[] items = new ScollShrinkItem[0];

	/// <summary>
	/// Collects the list's items again; call after the list is rebuilt.
	/// </summary>
	public void Initialize()
	{
		items = scrollRect.content.GetComponentsInChildren<ScollShrinkItem>(true);
		UpdateScales();
	}

	void LateUpdate()
	{
		UpdateScales();
	}

	void UpdateScales()
	{
		RectTransform viewport = scrollRect.viewport != null ? scrollRect.viewport : (RectTransform)scrollRect.transform;
		Rect view = viewport.rect;
		bool vertical = scrollRect.vertical;
		float halfView = (vertical ? view.height : view.width) * 0.5f;
		if (halfView <= 0f)
		{
			return;
		}

		for (int i = 0; i < items.Length; i++)
		{
			if (items[i] == null)
			{
				continue;
			}
			Vector3 local = viewport.InverseTransformPoint(items[i].transform.position);
			float offset = vertical ? local.y - view.center.y : local.x - view.center.x;
			float distance = Mathf.Abs(offset) / halfView;

			float scale;
			if (distance > hideDistance)
			{
				scale = -1f;
			}
			else if (distance <= fullSizeFraction)
			{
				scale = 1f;
			}
			else
			{
				scale = Mathf.Lerp(1f, edgeScale, (distance - fullSizeFraction) / (1f - fullSizeFraction));
			}
			items[i].SetScale(scale);
		}
	}
}
