/*
 * Per-button data and click handler. It asks ScreenScroller to show the target panel and resets
 * the equipment preview to the equipped items. When returning to MainMenu in the HasEquippedItem
 * tutorial state, it also starts Menu's delayed 5v5 tutorial prompt.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIMainNavButton : MonoBehaviour
{
    public Button button;
    public PanelID targetPanelID;
    public GameObject[] objectsToDisableForFTUE;

    public void SetCurrentPanel()
    {
        ScreenScroller.Instance.SetCurrentPanel(targetPanelID);
        Reset3DPreviewBlobs();
        if( targetPanelID == PanelID.MainMenu )
        {
            if( PlayerProfile.GetIsInTutorialState(PlayerProfile.TutorialStates.HasEquippedItem))
            {
                Menu.instance.StartCoroutine( Menu.instance.DelayedShow5v5FTUE() );
            }
        }
    }

    public void Reset3DPreviewBlobs()
    {
        MenuManager.instance.equipMenu.ResetBlobToEquippedItems();
    }
}
