/*
 * Drives a player's overhead bar: name, level, XP fill, health fill with separate gain and loss
 * layers, charge segments, and a status icon with a shrinking duration bar. Callers either set
 * values directly through Init, ResetBar and the Set methods, or start timed changes through
 * LerpXPTo, StartHealthGain and StartHealthLoss, which Update then advances every frame. A value
 * of zero in lerpToAmountXP or lerpTargetAmountHealth means that no animation is running. Status
 * effects are ranked by their index in statusEffectDisplayPriority, and a lower index wins.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class StatsBar : MonoBehaviour 
{
    public enum StatusEffectTypes
    {
        Immune = 0,
        Counter = 1,
        Stun = 2,
        Slow = 3
    }

    private class StatusEffectAndDuration
    {
        public float totalDuration;
        public float remainingTime;
        public StatusEffectTypes effect;

        public StatusEffectAndDuration(float a_duration, StatusEffectTypes a_type)
        {
            totalDuration = a_duration;
            remainingTime = a_duration;
            effect = a_type;
        }
    }

    [Header("Hierarchy")]
    [SerializeField]
    private GameObject progressCircleHierarchy;
    [SerializeField]
    private GameObject maxAmountHierarchy;
    [SerializeField]
    private Image healthBarMain = null;
    [SerializeField]
    private Image healthBarDecrease = null;
    [SerializeField]
    private Image healthBarIncrease = null;
    [SerializeField]
    private Image xpBar = null;
    [SerializeField]
    private Text amountLabel = null;
    public Text playerName = null;

    private Controller player;

	[Header("Tuning")]
	public float lerpDurationXP = 0.2f;
	public float fadeDurationHealth = 1.0f;

	[SerializeField]
	private Animator levelAnimator;

    [SerializeField]
    private Animator maxLevelAnimator;

    [SerializeField]
    private Transform emoteParent;

    private float lerpFromAmountXP = 0.0f;
    private float lerpToAmountXP = 0.0f;
    private float lerpMaxAmountXP = 0.0f;

    private float lerpCurrentAmountHealth = 0.0f;
    private float lerpTargetAmountHealth = 0.0f;
    private float lerpMaxAmountHealth = 0.0f;
    /// <summary>
    /// This is -1 after ResetBar, the starting health fraction while a gain runs, and 0 once Update
    /// has reported the finished gain; only values above 0 trigger that report.
    /// </summary>
    private float healthGainStartPercent = -1;

    private float lerpSpeedXP = 0.0f;
    /// <summary>
    /// Amount per second while health climbs. During a loss it becomes alpha per second for the
    /// fade, so a gain that follows a loss is compared against that fade rate.
    /// </summary>
    internal float lerpSpeedHealth = 0.0f;

    private int maxAmount;

    [SerializeField]
    private Image[] chargeBars;
    [SerializeField]
    private GameObject[] chargeBarContainers;
    [SerializeField]
    private GameObject[] chargeFilledPFX = null;

    [SerializeField]
    private GameObject stunnedStatus = null;
    [SerializeField]
    private GameObject slowedStatus = null;
    [SerializeField]
    private GameObject counteringStatus = null;
    [SerializeField]
    private GameObject immuneStatus = null;
    [SerializeField]
    private GameObject statusDurationBarRoot = null;
    [SerializeField]
    private Image statusDurationBar = null;
    [SerializeField]
    private List<StatusEffectTypes> statusEffectDisplayPriority = null;

    /// <summary>
    /// Holds at most one entry per type, because OnStatusEffectStart removes an existing entry of
    /// the same type before adding.
    /// </summary>
    private List<StatusEffectAndDuration> statusEffects = new List<StatusEffectAndDuration>();

    private int lastChargeAmount = 0;

    private Color healthBarDecreaseColor;
    private float healthBarDecreaseFullAlpha;

    public RectTransform GetMainRectTransform()
    {
        return amountLabel.rectTransform;
    }

    public float currentHealth { get { return lerpCurrentAmountHealth;} }
    public float currentTargetHealth { get { return lerpTargetAmountHealth; } }
    /// <summary>
    /// After a loss the current and target amounts are equal, so this returns false and Update
    /// fades instead of climbing.
    /// </summary>
    public bool IsLerpingUp() { return lerpTargetAmountHealth != 0 && lerpCurrentAmountHealth < lerpTargetAmountHealth; }

    void Awake()
    {
        lerpSpeedXP = 1 / lerpDurationXP;

        healthBarDecreaseColor = healthBarDecrease.color;
        healthBarDecreaseFullAlpha = healthBarDecreaseColor.a;
    }

    /// <summary>
    /// Update dereferences player when a health gain finishes, so Init has to run before
    /// StartHealthGain. SetLevel compares levels against the maxAmount set here.
    /// </summary>
    public void Init(Controller a_player, bool? a_allied, int a_maxAmount, int a_chargeBars)
    {
        SetName(a_player.playerNameString);
        maxAmount = a_maxAmount;
        SetTeam(a_allied);
        SetChargeBarsActive(a_chargeBars);
        player = a_player;
    }

    public void SetName (string a_playerNameString)
    {
        playerName.text = a_playerNameString;
    }

    public void SetTeam(bool? a_allied)
    {
        if (a_allied == null)
        {
            healthBarMain.color = Global.settings.myHealthBarColour;
            playerName.color = Global.settings.myNameColour;
        }
        else
        {
            healthBarMain.color = a_allied.Value ? Global.settings.allyHealthBarColour : Global.settings.enemyHealthBarColour;
            playerName.color = a_allied.Value ? Global.settings.allyNameColour : Global.settings.enemyNameColour;
        }
    }

    public void ResetBar(float a_health, int a_level, float a_xp, float a_maxXP)
    {
        // The -1 stops Update from reporting a gain end. Passing a_health as both amount and max
        // fills all three health layers to 1.
        healthGainStartPercent = -1;
        SetHealthFraction(a_health, a_health);
        SetLevel(a_level, false);
        SetXPFraction(a_xp, a_maxXP);
        lastChargeAmount = 0;
        statusEffects.Clear();
        stunnedStatus.SetActive(false);
        slowedStatus.SetActive(false);
        counteringStatus.SetActive(false);
        immuneStatus.SetActive(false);
        statusDurationBar.fillAmount = 0;
        statusDurationBarRoot.SetActive(false);
        playerName.gameObject.SetActive(true);
        for(int i = 0; i < chargeBars.Length; i++)
        {
            chargeBars[i].fillAmount = 0;
        }
    }

    public void LerpXPTo(float a_oldAmount, float a_newAmount, float a_max)
    {
        lerpFromAmountXP = a_oldAmount;
        lerpToAmountXP = a_newAmount;
        lerpMaxAmountXP = a_max;


        // Signed rate that covers the gap in lerpDurationXP. From 10 to 30 over 0.2 s gives 100
        // per second; from 30 to 10 gives -100, which UpdateLerp needs in order to move down.
        lerpSpeedXP = 1 / lerpDurationXP * (lerpToAmountXP - lerpFromAmountXP);
    }

    /// <summary>
    /// The increase layer jumps to the target fraction while the main layer climbs to it in Update.
    /// The speed is only ever raised, so a slower gain that arrives during a faster one keeps the
    /// faster rate. For example, old 40, new 70 and max 100 give an increase fill of 0.7 and a
    /// healthGainStartPercent of 0.4.
    /// </summary>
    public void StartHealthGain(float a_oldAmount, float a_newAmount, float a_max, float a_gainSpeed)
    {
        if(a_newAmount < a_oldAmount)
        {
            throw new UnityException("Can't start health gain, new health (" + a_newAmount + ") is lower than current health (" + a_oldAmount + ")");
        }

        lerpCurrentAmountHealth = a_oldAmount;
        lerpTargetAmountHealth = a_newAmount;
        lerpMaxAmountHealth = a_max;
        if(a_gainSpeed > lerpSpeedHealth)
            lerpSpeedHealth = a_gainSpeed;

        healthBarDecrease.fillAmount = 0;
        healthBarIncrease.fillAmount = lerpTargetAmountHealth / lerpMaxAmountHealth;

        healthGainStartPercent = a_oldAmount / a_max;
    }

    /// <summary>
    /// The main layer jumps to the new fraction, while the decrease layer keeps the old one and
    /// fades over fadeDurationHealth seconds. For example, old 80, new 50 and max 100 give main 0.5
    /// and decrease 0.8.
    /// </summary>
    public void StartHealthLoss(float a_oldAmount, float a_newAmount, float a_max)
    {
        if (a_newAmount > a_oldAmount)
        {
            throw new UnityException("Can't start health loss, new health (" + a_newAmount + ") is higher than current health (" + a_oldAmount + ")");
        }
        lerpCurrentAmountHealth = lerpTargetAmountHealth = a_newAmount;
        lerpMaxAmountHealth = a_max;
        lerpSpeedHealth = 1 / fadeDurationHealth;

        healthBarIncrease.fillAmount = 0;
        healthBarDecrease.fillAmount = a_oldAmount / lerpMaxAmountHealth;
        healthBarMain.fillAmount = lerpTargetAmountHealth / lerpMaxAmountHealth;

        // Only the working copy gets full alpha back here; UpdateHealthBarFade writes it to the
        // Image.
        healthBarDecreaseColor.a = healthBarDecreaseFullAlpha;
    }

    void Update()
    {
        // XP
        if(lerpToAmountXP != 0)
        {
            UpdateLerp(ref lerpFromAmountXP, ref lerpToAmountXP, lerpSpeedXP);
            SetXPFraction(lerpFromAmountXP, lerpMaxAmountXP);
        }

        // Health
        if(lerpTargetAmountHealth != 0)
        {
            if(IsLerpingUp())
            {
                UpdateLerp(ref lerpCurrentAmountHealth, ref lerpTargetAmountHealth, lerpSpeedHealth);
                healthBarMain.fillAmount = lerpCurrentAmountHealth / lerpMaxAmountHealth;
            }
            else
            {
                UpdateHealthBarFade();
            }
        }

        // Set back to pregain state
        if(healthGainStartPercent > 0 && !IsLerpingUp())
        {
            if (player.isMine && !player.isBot)
            {
                MedalsManager.instance.OnHeal(healthGainStartPercent, healthBarMain.fillAmount);
            }
            healthGainStartPercent = 0;
        }

        if (statusEffects.Count > 0)
        {
            UpdateStatusEffectBar();
        }
    }

    private void UpdateStatusEffectBar()
    {
        // The lowest index in statusEffectDisplayPriority wins. An effect missing from that list
        // gets -1 from IndexOf and outranks every listed one. On a tie the earlier entry is kept.
        int highestPriority = int.MaxValue;
        float prioEffectFraction = 0;

        for(int i = 0; i < statusEffects.Count; i++)
        {
            StatusEffectAndDuration current = statusEffects[i];
            // Every entry counts down, whether shown or not, and may go below zero. Entries leave
            // the list only through OnStatusEffectEnd or ResetBar.
            current.remainingTime -= Time.deltaTime;

            int priority = statusEffectDisplayPriority.IndexOf(current.effect);

            if(priority < highestPriority)
            {
                highestPriority = priority;
                prioEffectFraction = current.remainingTime / current.totalDuration;
            }
        }

        statusDurationBar.fillAmount = prioEffectFraction;
    }

    /// <summary>
    /// Bars before a_charge are full, bar a_charge shows a_amount, and later bars are empty. With
    /// three bars, a_charge 1 and a_amount 0.4, the fills are 1, 0.4, 0.
    /// </summary>
    public void UpdateChargeAmount(float a_amount, int a_charge)
    {
        for(int i = 0; i < chargeBars.Length; i++)
        {
            if(i < a_charge)
            {
                chargeBars[i].fillAmount = 1;
            }
            else if(i == a_charge)
            {
                chargeBars[i].fillAmount = a_amount;
            }
            else if (i > a_charge)
            {
                chargeBars[i].fillAmount = 0;
            }
        }

        // When the full count rises, the effect for the last filled bar is toggled off and on so
        // it replays; a jump from 0 to 2 replays only effect 1.
        if(a_charge > lastChargeAmount &&  (a_charge - 1) >= 0  && (a_charge - 1) < chargeFilledPFX.Length )
        {
            chargeFilledPFX[a_charge-1].SetActive(false);
            chargeFilledPFX[a_charge-1].SetActive(true);
        }

        lastChargeAmount = a_charge;
    }

    public void SetChargeBarsActive(int a_barsActive)
    {
        for(int i = 0; i < chargeBarContainers.Length; i++)
        {
            chargeBarContainers[i].SetActive(a_barsActive > i);
        }
    }

    /// <summary>
    /// Both branches add a_speed × deltaTime, so the sign of a_speed sets the direction, and the
    /// branch only picks the overshoot test. On passing a_to, a_from snaps to it and a_to becomes
    /// 0, which tells Update to stop.
    /// </summary>
    private void UpdateLerp(ref float a_from, ref float a_to, float a_speed)
    {
        if (a_from < a_to)
        {
            a_from += a_speed * Time.deltaTime;

            if (a_from > a_to)
            {
                a_from = a_to;
                a_to = 0;
            }
        }
        else
        {
            a_from += a_speed * Time.deltaTime;

            if (a_from < a_to)
            {
                a_from = a_to;
                a_to = 0;
            }
        }
    }

    private void UpdateHealthBarFade()
    {
        // A full alpha of 1 with fadeDurationHealth 1 fades in one second. At 0, the current
        // amount takes the target and the target is cleared, which ends the fade.
        healthBarDecreaseColor.a -= lerpSpeedHealth * Time.deltaTime;

        if(healthBarDecreaseColor.a <= 0)
        {
            lerpCurrentAmountHealth = lerpTargetAmountHealth;
            lerpTargetAmountHealth = 0;
        }

        healthBarDecrease.color = healthBarDecreaseColor;

    }

    public void SetLevel(int a_level, bool a_playLevelUpAnimation)
    {
        amountLabel.text = a_level.ToString();
        // A level above maxAmount shows neither hierarchy.
        progressCircleHierarchy.SetActive(a_level < maxAmount);
        maxAmountHierarchy.SetActive(a_level == maxAmount);

        if (a_playLevelUpAnimation)
        {
            if (a_level == maxAmount)
            {
                maxLevelAnimator.SetTrigger("LevelMax");
                LogStashData.Instance.MaxLevelTime = PhotonGameController.instance.GetGameDurationPass();
            }
            else
            {
                levelAnimator.SetTrigger("LevelUp");
            }
        }
    }

    public void SetHealthFraction(float a_amount, float a_max)
    {
        // The target is left alone, so a running climb continues from this new amount on the next
        // Update.
        lerpCurrentAmountHealth = a_amount;
        lerpMaxAmountHealth = a_max;
        healthBarIncrease.fillAmount = healthBarDecrease.fillAmount = healthBarMain.fillAmount = lerpCurrentAmountHealth / lerpMaxAmountHealth;
    }

    public void SetXPFraction(float a_amount, float a_max)
    {
        xpBar.fillAmount = a_amount / a_max;
    }

    public void CancelHealthLerp()
    {
        // Stops both the climb and the fade in place; if a gain was running, Update reports its
        // end on the next frame.
        lerpTargetAmountHealth = 0;
    }

    public void CancelXPLerp()
    {
        lerpToAmountXP = 0;
    }

    /// <summary>
    /// Removing an entry of the same type first means that re-applying an effect restarts its
    /// duration. The new effect takes the icon and refills the bar only if it outranks every other
    /// active effect; otherwise it waits in the list. With no other effects, int.MaxValue
    /// guarantees it wins.
    /// </summary>
    public void OnStatusEffectStart(StatusEffectTypes a_type, float a_duration)
    {
        for(int i = 0; i < statusEffects.Count; i++)
        {
            if(statusEffects[i].effect == a_type)
            {
                statusEffects.RemoveAt(i);
                break;
            }
        }

        int highestPriority = int.MaxValue;
        for (int i = 0; i < statusEffects.Count; i++)
        {
            int currentPriority = statusEffectDisplayPriority.IndexOf(statusEffects[i].effect);

            if (currentPriority < highestPriority)
            {
                highestPriority = currentPriority;
            }
        }

        statusEffects.Add(new StatusEffectAndDuration( a_duration, a_type));

        int thisPriority = statusEffectDisplayPriority.IndexOf(a_type);

        if(thisPriority < highestPriority)
        {
            stunnedStatus.SetActive(false);
            slowedStatus.SetActive(false);
            counteringStatus.SetActive(false);
            immuneStatus.SetActive(false);
            StatusToGameObject(a_type).SetActive(true);
            statusDurationBar.fillAmount = 1;
            statusDurationBarRoot.SetActive(true);
            playerName.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Hides the ended effect's icon and shows the best-ranked remaining one. With none left, the
    /// duration bar hides and the name reappears.
    /// </summary>
    public void OnStatusEffectEnd(StatusEffectTypes a_type)
    {
        for (int i = 0; i < statusEffects.Count; i++)
        {
            if (statusEffects[i].effect == a_type)
            {
                statusEffects.RemoveAt(i);
                break;
            }
        }

        int highestPriority = int.MaxValue;
        StatusEffectTypes? highestPriorityEffect = null;
        for (int i = 0; i < statusEffects.Count; i++)
        {
            int currentPriority = statusEffectDisplayPriority.IndexOf(statusEffects[i].effect);

            if (currentPriority < highestPriority)
            {
                highestPriority = currentPriority;
                highestPriorityEffect = statusEffects[i].effect;
            }
        }

        StatusToGameObject(a_type).SetActive(false);

        if (highestPriorityEffect == null)
        {
            statusDurationBarRoot.SetActive(false);
            playerName.gameObject.SetActive(true);
        }
        else
        {
            StatusToGameObject((StatusEffectTypes)highestPriorityEffect).SetActive(true);
        }
    }

    /// <summary>
    /// Covers all four enum values; any other value gives null, and both status methods call
    /// SetActive on the result directly.
    /// </summary>
    GameObject StatusToGameObject(StatusEffectTypes a_type)
    {
        switch(a_type)
        {
            case StatusEffectTypes.Stun:
                return stunnedStatus;
            case StatusEffectTypes.Slow:
                return slowedStatus;
            case StatusEffectTypes.Immune:
                return immuneStatus;
            case StatusEffectTypes.Counter:
                return counteringStatus;
        }

        return null;
    }
}
