/*
 * Fills one end-of-round scoreboard row from a player record: placing, name and score, text
 * colours for the local player versus others, a taller highlighted row for first place, and an
 * add-friend control. Two button objects act as a two-state toggle. The first is offered for other
 * players who aren't already friends, and the second replaces it once a request succeeds or when
 * the player has no id.
 */
using UnityEngine;
using UnityEngine.UI;

public class EORScoreboardEntry : MonoBehaviour {
    [SerializeField] Text placement;
    [SerializeField] Text name;
    [SerializeField] Text score;
    [SerializeField] GameObject ownPlayerHierarchy;
    [SerializeField] LayoutElement layoutElement;
    [SerializeField] float leaderPreferredHeight;
    [SerializeField] float otherPreferredHeight;
    [SerializeField] Image selectedImage;
    [SerializeField] Color leaderColour;
    [SerializeField] Color otherColour;
    [SerializeField] Color myTextColour;
    [SerializeField] Color notMeTextColour;
    [SerializeField] GameObject AddbuttonObjOne;
    [SerializeField] GameObject AddbuttonObjTwo;

    GameEndedPopup.EORPlayerData player;

    public void Populate(GameEndedPopup.EORPlayerData a_player) {
        player = a_player;
        // Placing is zero-based, so placing 0 shows as 1.
        placement.text = (player.placing + 1).ToString();
        name.text = player.name;
        score.text = player.score.ToString();
        if (player.isMine) {
            ownPlayerHierarchy.SetActive(true);
            name.color = myTextColour;
            score.color = myTextColour;
            AddbuttonObjOne.SetActive(false);
            AddbuttonObjTwo.SetActive(false);
        }
        else {
            ownPlayerHierarchy.SetActive(false);
            name.color = notMeTextColour;
            score.color = notMeTextColour;
            AddbuttonObjOne.SetActive(true);
            AddbuttonObjTwo.SetActive(false);
        }
        // Runs after the own/other branch so that a player already in the friends list hides the
        // add control even though it was just shown.
        foreach (GameFriendInfo friend in FriendsManager.Instance.FriendsList) {
            if (friend.playfabID == player.PlayerId) {
                AddbuttonObjOne.SetActive(false);
                AddbuttonObjTwo.SetActive(false);
                break;
            }
        }

        // Placing 0 marks the leader, who gets the taller row and the leader colour.
        if (player.placing == 0) {
            layoutElement.preferredHeight = leaderPreferredHeight;
            selectedImage.color = leaderColour;
        }
        else {
            layoutElement.preferredHeight = otherPreferredHeight;
            selectedImage.color = otherColour;
        }
    }

    public void OnSelect() {
        GameEndedPopup.instance.SelectEnemy(player);
    }

    public void AddFriend() {
        // A request is sent only when the player has an id; otherwise the control switches
        // straight to the second object.
        if (!string.IsNullOrEmpty(player.PlayerId)) {
            FriendsManager.Instance.AddFriend(player.PlayerId, OnRequestCallback);
        }
        else {
            AddbuttonObjOne.SetActive(false);
            AddbuttonObjTwo.SetActive(true);
        }
    }
    /// <summary>
    /// On failure the first button comes back so the request can be sent again.
    /// </summary>
    void OnRequestCallback(bool istrue, string msg) {
        if (istrue) {
            Debug.Log("request successful: " + player.PlayerId);
            AddbuttonObjOne.SetActive(false);
            AddbuttonObjTwo.SetActive(true);
        }
        else {
            Debug.LogError("sendRequest fali: " + msg);
            AddbuttonObjOne.SetActive(true);
            AddbuttonObjTwo.SetActive(false);
        }
    }

}
