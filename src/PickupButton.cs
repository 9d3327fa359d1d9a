/*
 * Drives the on-screen pickup button. It mirrors the local player's current pickup in the icon,
 * label and interactable state, and on release it uses that pickup unless the touch ended over the
 * cancel-aim button. As a VirtualStickRelay it overrides HoldToAimEnabled so that only a Bomb
 * pickup turns on hold-to-aim. Awake registers it as the single static instance.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class PickupButton : VirtualStickRelay
{
    [SerializeField]
    private Button button;
    [SerializeField]
    private Image iconImage;
    [SerializeField]
    private Text labelText;

    public static PickupButton instance;

    void Awake()
    {
        if (instance != null)
        {
            // A second PickupButton throws here, and the first one stays registered as instance.
            throw new UnityException("Singleton instance already exists");
        }
        instance = this;
        
        RefreshButtonDisplay();
    }

    public void RefreshButtonDisplay()
    {
        Pickup pickup = null;
        if (PlayerController.localInstance != null && PlayerController.localInstance.currentPickup != null)
        {
            pickup = PlayerController.localInstance.currentPickup;
        }

        // A missing local player, a missing pickup, or a pickup of type None all hide the icon and
        // label and disable the button.
        if (pickup == null || pickup.pickupType == Pickup.Types.None)
        {
            iconImage.gameObject.SetActive(false);
            labelText.gameObject.SetActive(false);
            button.interactable = false;
        }
        else
        {
            iconImage.gameObject.SetActive(true);
            iconImage.sprite = pickup.sprite;
            labelText.gameObject.SetActive(true);
            labelText.text = pickup.pickupName;
            button.interactable = true;
        }
    }

    protected override bool HoldToAimEnabled()
    {
        return PlayerController.localInstance.currentPickup != null && PlayerController.localInstance.currentPickup.pickupType == Pickup.Types.Bomb;
    }

    public override void OnPointerUp(PointerEventData eventData)
    {
        // While the HUD is paused the release is ignored completely, and the base relay's
        // pointer-up handling is skipped as well.
        if(HUDManager.instance.paused) return;
        bool resetInput = false;
        if (eventData != null) {
            // Checked before the base handler runs; a null eventData counts as not released on the
            // cancel button.
            resetInput = CancelStickAimButton.instance.IsReleaseOnCancelButton(eventData.position);
        }
        
        base.OnPointerUp(eventData);

        // if reset, stop now before using the bomb
        if (resetInput) return;
        
        // The pickup is used only if VirtualStickRelay.buttonTouchedDown, read after the base
        // handler has run, is this button.
        if(VirtualStickRelay.buttonTouchedDown == this)
        {
            PlayerController.localInstance.UsePickup();
        }
    }
}
