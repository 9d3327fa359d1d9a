using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of a virtualised vertical scroll list: rows of itemHeight stack down from the top of the
/// content m_infoParent, and only viewCount rows from the first visible one exist at a time.
/// </summary>
public class UIScrollViewExtend : MonoBehaviour
{
	public RectTransform m_infoParent;
	/// <summary>
	/// Row prefab, carrying a UIFriendInfoListElement.
	/// </summary>
	public GameObject FriendInfoObj;
	public float itemHeight = 100f;
	/// <summary>
	/// Rows kept alive: those that fit in the view plus one.
	/// </summary>
	public int viewCount = 8;

	protected int _index = -1;
	protected Queue<UIFriendInfoListElement> _unUsedQueue = new Queue<UIFriendInfoListElement>();
	protected List<string> infoListKeys = new List<string>();

	int dataCount;

	/// <summary>
	/// Number of rows in the list; setting it sizes the content to hold them all.
	/// </summary>
	public int DataCount
	{
		get { return dataCount; }
		set
		{
			dataCount = value;
			Vector2 size = m_infoParent.sizeDelta;
			size.y = dataCount * itemHeight;
			m_infoParent.sizeDelta = size;
		}
	}

	/// <summary>
	/// First row to show for the current scroll position, or -1 when the list is empty.
	/// </summary>
	public int GetPosIndex()
	{
		if (dataCount <= 0)
		{
			return -1;
		}
		int index = Mathf.FloorToInt(m_infoParent.anchoredPosition.y / itemHeight);
		return Mathf.Clamp(index, 0, Mathf.Max(0, dataCount - viewCount));
	}

	public Vector2 GetItemPosition(int a_index)
	{
		return new Vector2(0f, -a_index * itemHeight);
	}
}
