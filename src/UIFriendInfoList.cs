/*
 * Shows the friend list as a recycled scrolling list in which rows exist only for indices inside
 * the window from _index to _index + viewCount, keyed by each friend's playfab ID. Refresh clears
 * every row and restarts at the current scroll position, then OnValueChange releases rows that
 * fall outside the window into _unUsedQueue and builds rows for the indices still missing from the
 * sorted friends list. AddItem and DelItem shift the Index of the existing rows to follow an
 * inserted or removed friend and keep DataCount in step.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Linq;

public class UIFriendInfoList : UIScrollViewExtend
{
	/// <summary>
	/// Rows on screen, keyed by playfab ID; Add throws on a repeated key, so each friend can have
	/// only one row.
	/// </summary>
	Dictionary<string, UIFriendInfoListElement> infoObjList = new Dictionary<string, UIFriendInfoListElement> ();
	List<GameFriendInfo> sortingList = new List<GameFriendInfo>();

	protected float tempposition = -2f;

	void Start ()
	{
	}

	void OnEnable()
	{
		if (UIFriendsPanel.Instance != null)
		{
			UIFriendsPanel.Instance.SetLoading(false);
			UIFriendsPanel.Instance.CloseTips();
		}

		Refresh();
	}

	public void Refresh()
	{
		if (m_infoParent.childCount != 0)
		{
			for (int i = 0; i < m_infoParent.childCount; i++)
			{
				Destroy(m_infoParent.GetChild(i).gameObject);
			}
		}
		
		// Setting _index to -1 makes the following OnValueChange see a changed index and rebuild
		// the whole window.
		_index = -1;
		infoObjList.Clear ();
		_unUsedQueue.Clear ();

		DataCount = FriendsManager.Instance.FriendsList.Count;

		// Only a position at or above the top is reset, so a list scrolled down keeps its place.
		if (m_infoParent.anchoredPosition.y <= 0f)
		{
			m_infoParent.anchoredPosition = Vector2.zero;
		}

		OnValueChange (Vector2.zero);

		if (UIFriendsPanel.Instance != null)
		{
			UIFriendsPanel.Instance.RefreshMaxFriendsCount();
		}
	}

	public void OnValueChange(Vector2 pos)
	{
		int tempIndex = GetPosIndex();
		
		// With viewCount 8, scrolling from index 3 to 4 releases the row with Index 3 and creates
		// the row for index 11.
		if (_index != tempIndex && tempIndex > -1)
		{
			_index = tempIndex;
			
			infoListKeys = new List<string>(infoObjList.Keys);
			// Looping over a copy of the keys lets rows be removed from the dictionary inside the
			// loop.
			for (int key = infoObjList.Count; key > 0; key--)
			{
				UIFriendInfoListElement infoObj = infoObjList[infoListKeys[key - 1]];
				if ((infoObj.Index < tempIndex) || (infoObj.Index >= tempIndex + viewCount))
				{
					infoObjList.Remove (infoObj.ElementPlayfabID);
					_unUsedQueue.Enqueue (infoObj);
				}
			}
			
			sortingList = FriendsManager.Instance.OnSortingFromFriendslist ();
			if (sortingList == null)
			{
				return;
			}
			
			for (int i = _index; i < _index + viewCount; i++)
			{
				if (i < 0)
				{
					continue;
				}
				if (i > sortingList.Count - 1)
				{
					continue;
				}
				
				// Indices that already have a row are skipped, which also keeps CreateItem from
				// adding a playfab ID twice.
				bool isIndex = false;
				foreach (UIFriendInfoListElement infoObj in infoObjList.Values)
				{
					if (infoObj.Index == i)
					{
						isIndex = true;
					}
				}
				
				if (isIndex == true)
				{
					continue;
				}
				
				sortingList[i].Index = i;
				CreateItem (sortingList[i]);
			}
		}
	}
	
	void CreateItem(GameFriendInfo item)
	{
		UIFriendInfoListElement element;
		// A released row is reused before a new one is made; a reused row is already parented
		// under m_infoParent.
		if (_unUsedQueue.Count > 0)
		{
			element = _unUsedQueue.Dequeue ();
		} else
		{
			GameObject obj = Instantiate (FriendInfoObj) as GameObject;
			obj.transform.SetParent (m_infoParent, false);
			element = obj.GetComponent<UIFriendInfoListElement> ();
		}
		element.Scroller = this;
		element.Index = item.Index;
		
		element.SetInfo (InfoType.FriendList,
		                 item.avatar, 
		                 item.level,
		                 item.name, 
		                 item.playfabID, 
		                 item.lastLoginTime,
		                 item.status);

		infoObjList.Add(item.playfabID, element);
	}
	
	public void AddItem(int index)
	{
		// An index equal to DataCount is accepted and appends after the last friend.
		if (index > DataCount)
		{
			Debug.LogError ("add error :" + index);
			return;
		}
		
		AddItemIntoPanel (index);
		
		DataCount++;
	}

	void AddItemIntoPanel(int index)
	{		
		infoListKeys = new List<string>(infoObjList.Keys);
		for (int key = 1; key <= infoObjList.Count; key++)
		{
			if (infoObjList.ContainsKey(infoListKeys[key - 1]))
			{
				UIFriendInfoListElement element = infoObjList[infoListKeys[key - 1]];
				// Rows at or after the insertion point move down one place, so the new row can
				// take index.
				if (element.Index >= index)
				{
					element.Index++;
				}
			}
		}
		
		sortingList = FriendsManager.Instance.OnSortingFromFriendslist();
		sortingList[index].Index = index;
		CreateItem (sortingList [index]);
	}
	
	public void DelItem(int index)
	{
		if (index < 0 || index > DataCount - 1)
		{
			Debug.LogError ("delete error :" + index);
			return;
		}
		
		DelItemFromPanel (index);
		
		DataCount--;
	}

	void DelItemFromPanel(int index)
	{
		int maxIndex = -1;
		int minIndex = int.MaxValue;

		infoListKeys = new List<string>(infoObjList.Keys);

		for (int key = infoObjList.Count; key > 0; key--)
		{
			UIFriendInfoListElement element = infoObjList[infoListKeys[key - 1]];
			if (element.Index == index)
			{
				Destroy (element.gameObject);
				infoObjList.Remove (element.ElementPlayfabID);
			}
			if (element.Index > maxIndex)
			{
				maxIndex = element.Index;
			}
			
			if (element.Index < minIndex)
			{
				minIndex = element.Index;
			}
			
			if (element.Index > index)
			{
				element.Index--;
			}
		}

		// When more friends exist past the highest index shown, a row for maxIndex is built from
		// the sortingList fetched last.
		if (maxIndex < DataCount - 1)
		{
			sortingList[maxIndex].Index = maxIndex;
			CreateItem(sortingList[maxIndex]);
		}

		if (UIFriendsPanel.Instance != null)
		{
			UIFriendsPanel.Instance.RefreshMaxFriendsCount();
		}
	}
}
