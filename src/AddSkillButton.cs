/*
 * Adds a skill of typeToAdd to the local player's tree on a short tap and shows its tooltip on a
 * long press, timing the hold in Update. buttonHeldLength is -1 when idle and counts up from 0.01
 * while held. When the pointer leaves, it is pushed past the threshold so that release adds
 * nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AddSkillButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
{
    public Image            buttonImage;
    public GameObject       chargedSkillGlow;
    public GameObject       passiveSkillGlow;
    public Text             labelText;
    [SerializeField] float  timeToHoldBeforeTooltip;

    internal SkillType      typeToAdd;

    float                   buttonHeldLength = -1.0f;

    public void AddSkill()
    {
        PlayerController.localInstance.mySkillTree.AddSkill(this.typeToAdd, false);
        AudioController.Play("UI_Upgrade");
        UIPlayerSkills.Instance.toolTip.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
        // Timing stops once the hold passes the threshold, so the tooltip request fires once per
        // hold.
        if (this.buttonHeldLength > 0.0 && this.buttonHeldLength < this.timeToHoldBeforeTooltip)
        {
            this.buttonHeldLength += Time.deltaTime;

            if (this.buttonHeldLength > this.timeToHoldBeforeTooltip)
            {
                UIPlayerSkills.Instance.DisplayToolTipForNextSkill(this.typeToAdd);
            }
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // start hold timer
        this.buttonHeldLength = 0.01f;
    }
    public void OnPointerUp(PointerEventData eventData)
    {
        // add a skill if a long press wasn't detected
        if (this.buttonHeldLength < this.timeToHoldBeforeTooltip)
        {
            this.AddSkill();
        }

        this.buttonHeldLength = -1.0f;
    }
    public void OnPointerExit(PointerEventData eventData)
    {
        // set button time to the max value
        this.buttonHeldLength = this.timeToHoldBeforeTooltip + 0.01f;
    }
}
