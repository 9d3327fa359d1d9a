/*
 * Shows one popup layout at a time from its child containers, using the panel manager's Popups
 * screen as the on/off switch for the whole window.
 */
using UnityEngine;

public class PopupWindowUI : PopupMessageBase {
    PopupWindowContainer[] popups;
    internal PopupWindowContainer.PopupIDs? lastPopupType;

    /// <summary>
    /// The child containers are found once, including inactive ones. On each call the container
    /// whose ID matches is activated and all others are deactivated. Returns null when no container
    /// matches.
    /// </summary>
    protected override PopupWindowContainer ShowContainer(PopupWindowContainer.PopupIDs _popupId) {
        PopupWindowContainer container = null;
        if (popups == null)
            popups = GetComponentsInChildren<PopupWindowContainer>(true);

        for (int i = 0; i < popups.Length; i++) {
            PopupWindowContainer popup = popups[i];
            if (popup.popupId == _popupId) {
                popup.gameObject.SetActive(true);
                container = popup;
            }
            else {
                popup.gameObject.SetActive(false);
            }
        }
        lastPopupType = _popupId;
        return container;
    }

    protected override void Show() {
        PanelManager.Instance.EnableScreen(PanelID.Popups);
    }

    protected override void Hide() {
        PanelManager.Instance.DisableScreen(PanelID.Popups);
    }

    protected override bool IsShowing() {
        return PanelManager.Instance.IsScreenEnabled(PanelID.Popups);
    }
}
