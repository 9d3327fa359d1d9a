/*
 * Runs one on-screen ability button. At startup it reads the player's saved choice for this slot
 * and shows that ability's icon and name. On release it asks the local player's ability component
 * to perform ability 1 or 2, with or without aim. StartCooldown disables the button and empties
 * its fill image; UpdateFillAmount then feeds progress in, and SetEnabled can turn the button back
 * on and replay the refill effect. Each live button sits in the static instances list from Awake
 * until OnDestroy.
 */
using System.Collections.Generic;
using Warrior.Ability;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[System.Serializable]
public class ButtonDisplayData
{
    public EAbilityType     AbilityType;
    public Sprite           DisplayImage;
    public string           DisplayText;
};

public class AbilityButton : VirtualStickRelay
{
    [HeaderAttribute("Ability Button Specific")]
    public Button               button;
    /// <summary>
    /// Slot number: it picks both the saved-choice key and which PerformDefaultAbility method runs,
    /// and only slots 1 and 2 do anything on release.
    /// </summary>
    public int                  abilityNum = 1;
    [SerializeField] Image      iconImage;
    [SerializeField] Text       labelText;
    [SerializeField] Image      fillImage;
    [SerializeField] GameObject onFilledPFX;

    // helpers
    Color                       enabledTextColor;
    Color                       disabledTextColor;
    Color                       enabledImageColor;
    Color                       disabledImageColor;

    EAbilityType                abilityType;
    MetaAbilitiesStats.MetaAbilityStats abilityStats;
    AbilityComponent            _abilityComponent;
    /// <summary>
    /// Resolved on first use rather than in Awake, then cached; it is looked up again for as long
    /// as the cached value is null.
    /// </summary>
    AbilityComponent            abilityComponent
    {
        get
        {
            if (_abilityComponent == null)
            {
                _abilityComponent = PlayerController.localInstance.abilityComponent;
            }
            return _abilityComponent;
        }
    }

    public static List<AbilityButton> instances;

    void Awake()
    {
        if (instances == null)
            instances = new List<AbilityButton>();

        instances.Add(this);

        // The disabled colors are the authored colors at half alpha, so an alpha of 1 becomes 0.5.
        this.enabledTextColor = this.disabledTextColor = this.labelText.color;
        this.disabledTextColor.a *= 0.5f;

        this.enabledImageColor = this.disabledImageColor = this.iconImage.color;
        this.disabledImageColor.a *= 0.5f;

        SetEnabled(true);
    }

    void OnEnable()
    {
        this.onFilledPFX.SetActive(false);
    }

    void Start()
    {
        // The saved choice is zero-based and the enum one-based: with nothing saved, slot 2
        // defaults to 1, and adding one gives enum value 2.
        this.abilityType = (EAbilityType)(PlayfabPrefs.GetInt("abilityChoice"+ this.abilityNum, this.abilityNum-1) + 1);
        this.abilityStats = MetaAbilitiesStats.sortedStats[ this.abilityType ];
        RefreshButtonDisplay();
    }

    void OnDestroy()
    {
        if (instances.Contains(this))
            instances.Remove(this);
    }

    protected override bool HoldToAimEnabled()
    {
        // Aiming by holding is offered only while the button is usable and the chosen ability
        // allows aiming.
        return button.interactable && this.abilityStats.canBeAimed;
    }

    /// <summary>
    /// Button can't be pressed for a time
    /// </summary>
    public void StartCooldown()
    {
        SetEnabled(false);
        fillImage.fillAmount = 0.0f;
    }

    void RefreshButtonDisplay()
    {
        this.iconImage.sprite = this.abilityStats.iconSprite;
        this.labelText.text = this.abilityStats.playFabItem.DisplayName;
    }

    public void SetEnabled(bool a_enable, bool a_playPFX = false)
    {
        var previousEnabled = this.button.interactable;
        this.button.interactable = a_enable;
        this.labelText.color = a_enable ? enabledTextColor : disabledTextColor;
        this.iconImage.color = a_enable ? enabledImageColor : disabledImageColor;

        // The effect restarts only on a change from disabled to enabled; turning it off first
        // makes SetActive(true) replay it even if it was still active.
        if (a_enable && a_playPFX)
        {
            if (previousEnabled == false)
            {
                this.onFilledPFX.SetActive(false);
                this.onFilledPFX.SetActive(true);
            }
        }
    }

    #region Input Functions

    public override void OnPointerUp(PointerEventData eventData)
    {
        // Returning here also skips base.OnPointerUp, so the relay's own release handling does not
        // run while paused or while buttons are off.
        if (HUDManager.instance.paused)
        {
            return;
        }
        if (!HUDManager.instance.buttonsEnabled)
        {
            return;
        }

        // Sampled before the base handler runs, so it records how the press ended.
        bool doingAim = virtualStickState == VirtualStickRelay.VirtualStickStates.Dragging;

        bool releaseOnCancelButton = false;
        if (eventData != null)
        {
            releaseOnCancelButton = CancelStickAimButton.instance.IsReleaseOnCancelButton( eventData.position );
        }
        base.OnPointerUp(eventData);

        if (releaseOnCancelButton)
            return;

        // Only the button that got the press fires, and nothing fires while an ability is already
        // in progress.
        if(VirtualStickRelay.buttonTouchedDown == this)
        {
            if (this.abilityComponent != null && !this.abilityComponent.bIsPerformingAbility )
            {
                switch (this.abilityNum)
                {
                    case 1:
                        this.abilityComponent.PerformDefaultAbility1(doingAim);
                        break;
                    case 2:
                        this.abilityComponent.PerformDefaultAbility2(doingAim);
                        break;
                }
            }
        }
    }

    public void UpdateFillAmount(float a_cooldownProgress)
    {
        this.fillImage.fillAmount = a_cooldownProgress;
    }

    #endregion
}
