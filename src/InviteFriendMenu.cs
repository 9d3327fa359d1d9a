/*
 * Lists the player's friends, one instantiated row per friend in the order given by
 * FriendsManager's status sort, and keeps those rows up to date whenever FriendsManager raises
 * UpdateStatusCallBack. When the chat service is offline, the rows are hidden and a tip and a
 * refresh button that reconnects chat are shown instead.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class InviteFriendMenu : MonoBehaviour {

    [SerializeField]
    private Transform friendtListParent;
    [SerializeField]
    private GameObject friendListItem;
    [SerializeField]
    private Text tip;
    [SerializeField]
    private Button refreshButton;

    private List<GameFriendInfo> friendsList;
    private List<FriendListElement> friendListElements = new List<FriendListElement>();

    public static InviteFriendMenu instance;

    void Start()
    {
        instance = this;
    }


    private void OnEnable()
    {
        // The early return below still leaves this subscription in place, and OnDisable removes
        // it.
        FriendsManager.UpdateStatusCallBack += UpdateStatus;

        refreshButton.gameObject.SetActive(false);

        // Old rows are destroyed here each time the menu opens, because OnDisable clears only the
        // list of references.
        Helpers.RemoveAllChildren(friendtListParent);
        if (FriendsManager.Instance == null || FriendsManager.Instance.FriendsList == null)
            return;

        friendsList = FriendsManager.Instance.OnSortingByStatusFriendslist();
        for (int i = 0; i < friendsList.Count; i++)
        {
            GameObject friendItem = Instantiate(friendListItem, friendtListParent);
            FriendListElement friendListElement = friendItem.GetComponent<FriendListElement>();
            friendListElement.SetFriendInfo(friendsList[i]);
            friendListElements.Add(friendListElement);
        }

        // The rows are built first, because UpdateStatus only refreshes existing rows and never
        // creates them.
        UpdateStatus();
    }

    public void OnDisable()
    {
        FriendsManager.UpdateStatusCallBack -= UpdateStatus;

        friendListElements.Clear();
    }

    public void OnRefresh()
    {
        ChatManager.Instance.Reconnect();
    }

    public void UpdateStatus()
    {
        // The list is sorted again on each update and assigned to the rows by index, so row i
        // always shows the friend at position i in the current order.
        friendsList = FriendsManager.Instance.OnSortingByStatusFriendslist();
        // With no friends, only the add-friends tip is shown and the refresh button keeps its
        // earlier state.
        if (friendsList == null || friendsList.Count == 0)
        {
            tip.gameObject.SetActive(true);
            tip.text = "You can add friends after each battle.";
            return;
        }

        if (ChatManager.Instance.IsChatOnline())
        {
            for (int i = 0; i < friendListElements.Count; i++)
            {
                friendListElements[i].gameObject.SetActive(true);
                friendListElements[i].SetFriendInfo(friendsList[i]);
            }
        }
        else
        {
            for (int i = 0; i < friendListElements.Count; i++)
            {
                friendListElements[i].gameObject.SetActive(false);
            }

            tip.text = "Firend service is offline, we are trying to reconnect now...";
        }

        // The tip and the refresh button are shown together, and only while chat is offline.
        tip.gameObject.SetActive(!ChatManager.Instance.IsChatOnline());
        refreshButton.gameObject.SetActive(!ChatManager.Instance.IsChatOnline());
    }
}
