using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row of the friends screen: a friend (status, remove button) or a friend request (accept
/// and reject buttons). In a virtualised list the row moves to the slot of its Index.
/// </summary>
public class UIFriendInfoListElement : MonoBehaviour
{
	[SerializeField] Text nameText;
	[SerializeField] Text levelText;
	[SerializeField] Text statusText;
	[SerializeField] Image avatarImage;
	[SerializeField] GameObject onlineIcon;
	[SerializeField] GameObject friendButtons;
	[SerializeField] GameObject requestButtons;

	[HideInInspector] public UIScrollViewExtend Scroller;

	int index = -1;

	public string ElementPlayfabID { get; private set; }

	public int Index
	{
		get { return index; }
		set
		{
			index = value;
			if (Scroller != null)
			{
				((RectTransform)transform).anchoredPosition = Scroller.GetItemPosition(index);
			}
		}
	}

	public void SetInfo(InfoType a_type, string a_avatar, int a_level, string a_name, string a_playfabId, DateTime a_lastLogin, ChatManager.UserStatus a_status)
	{
		ElementPlayfabID = a_playfabId;
		gameObject.SetActive(true);

		nameText.text = a_name;
		levelText.text = a_level >= 0 ? "Lv" + a_level : string.Empty;
		friendButtons.SetActive(a_type == InfoType.FriendList);
		requestButtons.SetActive(a_type == InfoType.FriendRequest);

		// A friend who left the chat comes back as status 0, which is no member: offline too.
		bool online = a_status >= ChatManager.UserStatus.ONLINE && a_status <= ChatManager.UserStatus.GAMING;
		onlineIcon.SetActive(a_type == InfoType.FriendList && online);
		if (a_type == InfoType.FriendRequest)
		{
			statusText.text = "WANTS TO BE YOUR FRIEND";
		}
		else if (a_status == ChatManager.UserStatus.ONLINE)
		{
			statusText.text = "<color=#0C9440FF>Online</color>";
		}
		else if (online)
		{
			statusText.text = "<color=#FF0000FF>Fighting</color>";
		}
		else
		{
			statusText.text = "<color=#6B6B6BFF>" + LastSeenText(a_lastLogin) + "</color>";
		}

		if (!string.IsNullOrEmpty(a_avatar))
		{
			FBUtils.Instance.LoadFriendImgFromID(FriendsManager.Instance.GetAvatarIcon(a_avatar), (a_sprite) =>
			{
				// The row may have been destroyed or reused before the image arrives.
				if (a_sprite != null && avatarImage != null && ElementPlayfabID == a_playfabId)
				{
					avatarImage.sprite = a_sprite;
				}
			});
		}
	}

	static string LastSeenText(DateTime a_lastLogin)
	{
		TimeSpan since = DateTime.UtcNow - a_lastLogin;
		if (since.TotalDays >= 1)
		{
			return "Offline " + (int)since.TotalDays + "d";
		}
		if (since.TotalHours >= 1)
		{
			return "Offline " + (int)since.TotalHours + "h";
		}
		return "Offline";
	}

	public void RemoveFriend()
	{
		UIFriendsPanel.Instance.RemoveFriend(ElementPlayfabID);
	}

	public void AcceptFriendRequest()
	{
		UIFriendsPanel.Instance.AcceptFriendRequest(ElementPlayfabID);
	}

	public void RejectFriendRequest()
	{
		UIFriendsPanel.Instance.RejectFriendRequest(ElementPlayfabID);
	}
}
