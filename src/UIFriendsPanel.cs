/*
 * Runs the friends screen: each time it is enabled it shows the player's own ID, hides the loading
 * overlay and tip, and refreshes the request badge, the friend count and the request rows. Rows
 * reach the panel through the static Instance, which Awake sets and OnDestroy clears only while it
 * still points here. Each friend action turns on the loading overlay and hands the request to
 * FriendsManager. Its callback turns the overlay off and shows any failure message as a tip. A
 * successful remove or accept also updates FriendsManager's local data before the lists are
 * redrawn.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The friends screen: the friend list, the friend requests, adding a friend by player ID, and the
/// remove/accept/reject actions of its rows. Results show as a tip line.
/// </summary>
public class UIFriendsPanel : MonoBehaviour
{
	/// <summary>
	/// The friend requests, one row each, rebuilt on every Refresh.
	/// </summary>
	[Serializable]
	public class RequestList
	{
		public Transform listParent;
		public GameObject rowPrefab;

		public void Refresh()
		{
			// Old rows are removed first, so a null request list leaves the screen empty rather
			// than stale.
			Helpers.RemoveAllChildren(listParent);

			List<Message> requests = FriendsManager.Instance.FriendRequestArray;
			if (requests == null)
			{
				return;
			}
			for (int i = 0; i < requests.Count; i++)
			{
				GameObject row = UnityEngine.Object.Instantiate(rowPrefab, listParent);
				// A request row shows fixed request text and no online icon, so the time and
				// status passed here do not change what is displayed.
				row.GetComponent<UIFriendInfoListElement>().SetInfo(InfoType.FriendRequest, requests[i].avatar, requests[i].level,
					requests[i].userName, requests[i].userID, DateTime.UtcNow, ChatManager.UserStatus.OFFLINE);
			}
		}
	}

	public static UIFriendsPanel Instance;

	public UIFriendInfoList FriendList;
	public RequestList FriendRequestList = new RequestList();

	[SerializeField] GameObject loadingHierarchy;
	[SerializeField] GameObject requestNotification;
	[SerializeField] Text friendsCountText;
	[SerializeField] Text tipText;
	[SerializeField] Text ownIdText;
	/// <summary>
	/// Text of the input field the player types a friend's player ID into.
	/// </summary>
	[SerializeField] Text addFriendInput;

	void Awake()
	{
		Instance = this;
	}

	void OnDestroy()
	{
		// A newer panel may already have replaced Instance in its Awake; clearing only this
		// panel's own reference keeps that one reachable.
		if (Instance == this)
		{
			Instance = null;
		}
	}

	void OnEnable()
	{
		ownIdText.text = PlayfabManager.instance.UserID;
		SetLoading(false);
		CloseTips();
		RefreshNotification();
		RefreshMaxFriendsCount();
		FriendRequestList.Refresh();
	}

	public void SetLoading(bool a_loading)
	{
		loadingHierarchy.SetActive(a_loading);
	}

	public void CloseTips()
	{
		tipText.gameObject.SetActive(false);
	}

	public void RefreshNotification()
	{
		requestNotification.SetActive(FriendsManager.Instance.FriendsRequestNotificationActiveSelf());
	}

	public void RefreshMaxFriendsCount()
	{
		friendsCountText.text = FriendsManager.Instance.FriendsList.Count + "/" + FriendsManager.Instance.MAX_FRIEND_COUNT;
	}

	public void AddFriend()
	{
		string playfabId = addFriendInput.text.Trim();
		// Blank or whitespace-only input is ignored without a tip.
		if (playfabId.Length == 0)
		{
			return;
		}
		// The self, duplicate and limit checks run locally, before the loading overlay; for
		// example, a player who already has MAX_FRIEND_COUNT friends sees only the limit tip and
		// no request is sent.
		if (playfabId == PlayfabManager.instance.UserID)
		{
			ShowTip("YOU CAN'T ADD YOURSELF");
			return;
		}
		if (FriendsManager.Instance.FriendsList.Exists(a_friend => a_friend.playfabID == playfabId))
		{
			ShowTip("ALREADY YOUR FRIEND");
			return;
		}
		if (FriendsManager.Instance.FriendsList.Count >= FriendsManager.Instance.MAX_FRIEND_COUNT)
		{
			ShowTip("Friends have reached the upper limit");
			return;
		}

		SetLoading(true);
		FriendsManager.Instance.AddFriend(playfabId, (a_success, a_message) =>
		{
			SetLoading(false);
			ShowTip(a_success ? "FRIEND REQUEST SENT" : a_message);
		});
	}

	public void RemoveFriend(string a_playfabId)
	{
		SetLoading(true);
		FriendsManager.Instance.RemoveFriend(a_playfabId, (a_success, a_message) =>
		{
			SetLoading(false);
			if (a_success)
			{
				FriendsManager.Instance.RemoveFriendData(a_playfabId);
				FriendList.Refresh();
			}
			else
			{
				ShowTip(a_message);
			}
		});
	}

	public void AcceptFriendRequest(string a_playfabId)
	{
		SetLoading(true);
		FriendsManager.Instance.AcceptFriendRequest(a_playfabId, (a_success, a_message) =>
		{
			SetLoading(false);
			if (a_success)
			{
				// The request is dropped from local data first, so the Refresh at the end of this
				// callback no longer draws its row.
				FriendsManager.Instance.RemoveFriendRequestData(a_playfabId);
				ChatManager.Instance.AcceptFriendRequest(a_playfabId);
				PlayfabManager.instance.RefreshFriendList();
			}
			else
			{
				ShowTip(a_message);
			}
			FriendRequestList.Refresh();
		});
	}

	public void RejectFriendRequest(string a_playfabId)
	{
		SetLoading(true);
		FriendsManager.Instance.RejectFriendRequest(a_playfabId, (a_success, a_message) =>
		{
			SetLoading(false);
			if (!a_success)
			{
				ShowTip(a_message);
			}
		});
		FriendRequestList.Refresh();
	}

	void ShowTip(string a_tip)
	{
		tipText.text = a_tip;
		tipText.gameObject.SetActive(true);
	}
}
