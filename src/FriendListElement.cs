/*
 * Fills one friend row from a GameFriendInfo: name, level, avatar and a status display that
 * decides whether the invite control is offered. Invite sends a game invite to the id stored by
 * SetFriendInfo, so SetFriendInfo must run first.
 */
using UnityEngine;
using UnityEngine.UI;
public class FriendListElement : MonoBehaviour {
    [SerializeField]
    public Text name;
    [SerializeField]
    public Text leve;

    public GameObject online;
    [SerializeField]
    public Image icon;

    [SerializeField]
    public GameObject invite;
    [SerializeField]
    public Text fight;
    [HideInInspector]
    public string id;

    public void SetFriendInfo(GameFriendInfo friendInfo)
    {
        id = friendInfo.playfabID;
        name.text = friendInfo.name;
        // Level 12 shows as "Lv12".
        leve.text = "Lv" + friendInfo.level.ToString();
        if (friendInfo.avatar != null)
        {
            // The avatar arrives later through the callback, which checks icon again before
            // assigning the sprite.
            FBUtils.Instance.LoadFriendImgFromID(friendInfo.avatar, (_sprite) =>
            {
                if (_sprite != null && icon != null)
                {
                    icon.sprite = _sprite;
                }
                else
                {
                    Debug.Log("sprite is null");
                }
            });
        }
        else
        {
            icon.sprite.name = "icon";
        }
       
        // Only ONLINE shows the invite control. The three in-game statuses show "Fighting", and
        // any other status falls through to "Offline".
        switch (friendInfo.status)
        {
            case ChatManager.UserStatus.ONLINE:
                online.SetActive(true);
                invite.SetActive(true);
                fight.gameObject.SetActive(false);
                break;
            case ChatManager.UserStatus.READY_GAME:
            case ChatManager.UserStatus.UNREADY_GAME:
            case ChatManager.UserStatus.GAMING:
                online.SetActive(false);
                invite.SetActive(false);
                // Rich-text color tags use RGBA hex; FF0000FF is opaque red.
                fight.text = "<color=#FF0000FF>Fighting</color>";
                fight.gameObject.SetActive(true);
                break;
            default:
                online.SetActive(false);
                invite.SetActive(false);
                fight.text = "<color=#6B6B6BFF>Offline</color>";
                fight.gameObject.SetActive(true);
                break;
        }
    }

    public void Invite()
    {
        // Passes the shared host flag along with the friend's PlayFab id.
        FriendsManager.Instance.InviteGame(id, FriendsManager.Instance.isRoomHost);
    }
}
