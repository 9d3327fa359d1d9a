/*
 * Drives the equipped-rune panel. For each slot it compares the player's level to a configured
 * unlock level and shows either a lock label or the equipped rune's art. It then sums the equipped
 * runes' multipliers into five signed percentage texts. A slot index stored in
 * newlyEquippedRuneIndex gets its equip animation played once on the next refresh, and tapping a
 * slot records it on the rune selection screen and opens that panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class RuneMenu : MonoBehaviour {
    [SerializeField] Button[] runeButtons = null;
    [SerializeField] GameObject[] lockedImages = null;
    [SerializeField] Text[] lockedLevelNumbers = null;
    [SerializeField] Transform[] runeParents = null;
    [SerializeField] Animator[] runeAnimators = null;
    [SerializeField] Sprite emptyRuneSprite = null;
    [SerializeField] Color positiveEffectColour = default(Color);
    [SerializeField] Color neutralEffectColour = default(Color);
    [SerializeField] Color negativeEffectColour = default(Color);
    [SerializeField] Text healthPercentText = null;
    [SerializeField] Text damagePercentText = null;
    [SerializeField] Text moveSpeedPercentText = null;
    [SerializeField] Text attackSpeedPercentText = null;
    [SerializeField] Text magnetStrengthPercentText = null;
    [SerializeField] string equipAnimName = null;

    public static RuneMenu instance;

    /// <summary>
    /// -1 means no equip animation is pending; any other value must be a valid slot index.
    /// </summary>
    internal int newlyEquippedRuneIndex = -1;

    void Awake() {
        instance = this;
    }

    void OnEnable() {
        UpdateRuneImages();
    }

    public void UpdateRuneImages() {
        int level = PlayerProfile.GetStat(PlayerProfile.Stats.Level, 0);
        // The lock image, label and button arrays use the same slot number, so each needs at least
        // as many entries as runeParents.
        for (int i = 0; i < runeParents.Length; ++i) {
            Helpers.RemoveAllChildren(runeParents[i]);

            // Each slot reads its own setting, e.g. slot 2 reads "RuneSlotUnlockLevel2"; reaching
            // that level exactly unlocks the slot.
            int unlockLevel = Variables.GetInt("RuneSlotUnlockLevel" + i);
            bool unlocked = level >= unlockLevel;
            if (unlocked) {
                lockedImages[i].SetActive(false);
                runeButtons[i].interactable = true;
                // An empty id string marks an unused slot; any other id must be a key in the
                // owned-runes-by-instance table.
                if (RuneManager.equippedRunes[i] != string.Empty) { // make rune
                    GameObject runePrefab = Instantiate(Global.settings.runePrefab, runeParents[i]);
                    runePrefab.transform.position -= Vector3.forward;
                    RuneArt art = runePrefab.GetComponent<RuneArt>();
                    Rune rune = RuneManager.ownedRunesByInstanceId[RuneManager.equippedRunes[i]];
                    art.UpdateArt(rune.rarity, rune.colourType, rune.runeListIndex);
                }
            }
            else {
                lockedImages[i].SetActive(true);
                lockedLevelNumbers[i].text = "LVL " + unlockLevel;
                runeButtons[i].interactable = false;
            }
        }

        float damageMult;
        float healthMult;
        float moveSpeedMult;
        float attackSpeedMult;
        float magnetMult;
        RuneManager.GetTotalEquippedRuneMults(out damageMult, out healthMult, out moveSpeedMult,
                out attackSpeedMult, out magnetMult);

        SetTextPercent(damagePercentText, damageMult);
        SetTextPercent(healthPercentText, healthMult);
        SetTextPercent(moveSpeedPercentText, moveSpeedMult);
        SetTextPercent(attackSpeedPercentText, attackSpeedMult);
        SetTextPercent(magnetStrengthPercentText, magnetMult);
        if (newlyEquippedRuneIndex != -1) {
            runeAnimators[newlyEquippedRuneIndex].SetTrigger(equipAnimName);
            // Reset so that the animation plays only once per equip.
            newlyEquippedRuneIndex = -1;
        }
    }

    void SetTextPercent(Text a_text, float a_multiplier) {
        // Multipliers are relative to 1, so 1.15 shows "+15%", 0.9 shows "-10%" and 1 shows "+0%"
        // in the neutral colour. "0.#%" scales by 100 and keeps at most one decimal, e.g. 1.125
        // gives "+12.5%".
        float adjustedMultiplier = a_multiplier - 1;
        bool isPositive = adjustedMultiplier >= 0;
        a_text.text = (isPositive ? "+" : "-") + Mathf.Abs(adjustedMultiplier).ToString("0.#%");

        if (adjustedMultiplier == 0) {
            a_text.color = neutralEffectColour;
        }
        else if (isPositive) {
            a_text.color = positiveEffectColour;
        }
        else {
            a_text.color = negativeEffectColour;
        }
    }

    public void SetRuneToSelect(int a_runeNumber) {
        MenuManager.instance.runeSelection.SetRuneSlotToUse(a_runeNumber);
        PanelManager.Instance.Transition(PanelID.RuneSelect, "On");
        AudioController.Play("UI_Select");
        AudioController.Play("UI_Rune_Select");
    }

    public void SetRuneImagesEnabled(bool a_enabled) {
        for (int i = 0; i < runeParents.Length; ++i) {
            runeParents[i].gameObject.SetActive(a_enabled);
        }
    }
}
