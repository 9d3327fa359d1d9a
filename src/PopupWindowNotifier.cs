/*
 * Asks the menu's popup controller to show or queue the configured popup.
 */
using UnityEngine;

public class PopupWindowNotifier : MonoBehaviour {
    public PopupWindowContainer.PopupIDs popupId;
	public void ShowPopup() {
        MenuManager.instance.popupController.PopupOrQueue(popupId);
    }
}
