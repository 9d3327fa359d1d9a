/*
 * Turns the attack button's touch events into player attack calls and shows charge feedback. A
 * press attacks at once and plays the pressed animation. A release ends the charge if it lands on
 * the cancel-aim button; otherwise it is reported to the player. The charge display is driven from
 * outside through StartChargingAnim, SetChargeProgress and ResetChargeAnim.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AttackButton : VirtualStickRelay
{
	[SerializeField] string 	animTriggerNormal = "Normal";
	[SerializeField] string 	animTriggerPressed = "Pressed";
	[SerializeField] string 	animTriggerCharging = "Charging";

    [SerializeField]
    [HeaderAttribute("Charging Animation")]
    Animator					anim;
    [SerializeField] Image		chargeFillImage;
    [SerializeField] Color[]	chargeFillColors;

    int chargeIdx;

	public static AttackButton instance;

    void Awake()
    {
        // Only one attack button may exist; a second Awake throws.
        if (instance != null)
            throw new UnityException("Singleton instance already exists");
        instance = this;
    }

    void Start()
    {
        ResetChargeAnim();
    }

    protected override bool HoldToAimEnabled()
    {
        // Hold-to-aim is available only once the local player has the Reach skill.
        return PlayerController.localInstance.HasSkill(SkillType.Reach);
    }

    void AttackTriggered()
    {
        if (HUDManager.instance.paused)
        {
            return;
        }
        PlayerController.localInstance.Attack();
    }

    #region Input Functions

    public override void OnPointerDown(PointerEventData eventData)
    {
        // The base handler runs before the pause check, so the relay records the press even when
        // no attack is made.
        base.OnPointerDown(eventData);
        if (HUDManager.instance.paused || !HUDManager.instance.buttonsEnabled)
        {
            return;
        }
        AttackTriggered();	// handle first attack
        this.anim.SetTrigger(this.animTriggerPressed);
    }
    public override void OnPointerUp(PointerEventData eventData)
    {
        bool releaseOnCancelButton = false;
        if (eventData != null)
        {
            releaseOnCancelButton = CancelStickAimButton.instance.IsReleaseOnCancelButton( eventData.position );
        }
        base.OnPointerUp(eventData);

        if (releaseOnCancelButton)
        {
            // Do not resolve any held attacks.
            this.ResetChargeAnim();
            PlayerController.localInstance.CancelledChargedAttack();
        }
        else
        {
            // If the buttons are off at the time of release, we must report it.
            if (!HUDManager.instance.buttonsEnabled)
            {
                this.ResetChargeAnim();
                PlayerController.localInstance.ReleasedAttackWhileButtonsAreDisabled();
            }
            // Called on every release that is not cancelled, including right after the
            // disabled-buttons report above.
            PlayerController.localInstance.ReleasedAttack();
        }
    }

    public override void OnPointerExit( PointerEventData eventData )
    {
        base.OnPointerExit( eventData );

        // Without hold-to-aim, dragging off the pressed button counts as releasing the attack.
        if ( AttackButton.buttonTouchedDown == this && !this.HoldToAimEnabled() )
        {
            PlayerController.localInstance.ReleasedAttack();
        }
    }

    #endregion

    #region Charging Attack Methods

    public void StartChargingAnim()
    {
        this.anim.SetTrigger(this.animTriggerCharging);
        AudioController.Play("UI_Charge_Start");
    }

    // chargeIdx indicates which attack we will have (0 for just normal, 1 for first charge etc
    public void SetChargeProgress( int a_chargeIdx, float a_chargeProgress )
    {
        // The color and the ready sound change only when the charge step changes, not on every
        // progress update.
        if (this.chargeIdx != a_chargeIdx)
        {
			this.chargeIdx = a_chargeIdx;

            if( this.chargeIdx != 0 )       // don't want to play this on first button touch (Attack())
                AudioController.Play("UI_Charge_Ready");

            // Steps past the last color reuse the final one: with three colors, step 3 uses index
            // 2.
            if (this.chargeIdx >= this.chargeFillColors.Length)
            {
                this.chargeFillImage.color = this.chargeFillColors[ this.chargeIdx-1 ];  
            }
            else
            {
                this.chargeFillImage.color = this.chargeFillColors[ this.chargeIdx ];          
            }
        }

        this.chargeFillImage.fillAmount = a_chargeProgress;

        if ( PlayerController.localInstance.controlledPlayer )
            PlayerController.localInstance.controlledPlayer.statsBar.UpdateChargeAmount( a_chargeProgress, a_chargeIdx );
    }

    public void ResetChargeAnim()
    {
        this.anim.SetTrigger(this.animTriggerNormal);
        this.chargeFillImage.fillAmount = 0.0f;
        // -1 matches no real step, so the next SetChargeProgress call, even with step 0, applies
        // the fill color again.
        this.chargeIdx = -1;

        // localInstance is checked as well, because this also runs from Start.
        if ( PlayerController.localInstance && PlayerController.localInstance.controlledPlayer )
            PlayerController.localInstance.controlledPlayer.statsBar.UpdateChargeAmount( 0f, 0 );
    }

    #endregion
}
