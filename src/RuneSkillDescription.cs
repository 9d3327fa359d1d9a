/*
 * Builds the UI rows that show each rune's stat changes as signed, coloured percentages. The
 * static AddListOfRuneSkillDescriptions clears a container, instantiates one prefab row per
 * multiplier that differs from 1, and calls Populate on each row with the multiplier minus one and
 * a stat label. Populate then writes the sign, the percentage and the label into the row's text
 * fields and tints them.
 */
using UnityEngine;
using UnityEngine.UI;

public class RuneSkillDescription : MonoBehaviour
{
    [SerializeField]
    private Text percentText;
    [SerializeField]
    private Text descriptionText;
    [SerializeField]
    private Text titleText;
    [SerializeField]
    private Color positiveColour;
    [SerializeField]
    private Color negativeColour;

    /// <summary>
    /// Takes a fractional change, not a multiplier, and formats it. The "0.#%" format multiplies by
    /// 100 and keeps at most one decimal, so 0.25 shows "+25%" and -0.125 shows "-12.5%". Only
    /// values above zero count as positive, so exactly 0 is shown as "-0%" in the negative colour.
    /// </summary>
    public void Populate(float a_changeAmount, string a_changeTypeDescription)
    {
        bool _isPositive = a_changeAmount > 0;

        percentText.text = (_isPositive ? "+" : "-") + Mathf.Abs(a_changeAmount).ToString("0.#%");
        descriptionText.text = a_changeTypeDescription;

        // The title field is optional. Unity's object truth test skips it when it is unassigned or
        // destroyed, while the percent and description fields must be assigned or the calls above
        // throw.
        if(titleText)
        {
            titleText.text = a_changeTypeDescription;
        }
            

        Color _colour = _isPositive ? positiveColour : negativeColour;

        descriptionText.color = _colour;
        percentText.color = _colour;
    }

    /// <summary>
    /// Each multiplier is treated as a factor on the base stat, so 1 means no change and produces
    /// no row. For example, a damage multiplier of 1.2 becomes Populate(0.2, "damage") and shows
    /// "+20%". The prefab must carry a RuneSkillDescription component, or GetComponent returns null
    /// and Populate throws.
    /// </summary>
    public static void AddListOfRuneSkillDescriptions(GameObject a_skillDescriptionPrefab, Transform a_spawnParent, float a_damageMult, float a_healthMult, float a_moveSpeedMult, float a_attackSpeedMult, float a_magnetMult)
    {
        // Destroy is deferred until the end of the frame, so childCount stays stable while this
        // loop runs.
        for (int _i = 0; _i < a_spawnParent.childCount; _i++)
            Destroy(a_spawnParent.GetChild(_i).gameObject);

        // The check is an exact float comparison, so a value like 1.0000001 still adds a row that
        // displays "+0%".
        if(a_damageMult != 1)        
        {
            GameObject _skillDescriptionChild = Instantiate(a_skillDescriptionPrefab, a_spawnParent);
            RuneSkillDescription _skillDescription = _skillDescriptionChild.GetComponent<RuneSkillDescription>();

            _skillDescription.Populate(a_damageMult - 1, "damage");
        }

        if(a_healthMult != 1)
        {
            GameObject _skillDescriptionChild = Instantiate(a_skillDescriptionPrefab, a_spawnParent);
            RuneSkillDescription _skillDescription = _skillDescriptionChild.GetComponent<RuneSkillDescription>();

            _skillDescription.Populate(a_healthMult - 1, "health");
        }

        if(a_moveSpeedMult != 1)
        {
            GameObject _skillDescriptionChild = Instantiate(a_skillDescriptionPrefab, a_spawnParent);
            RuneSkillDescription _skillDescription = _skillDescriptionChild.GetComponent<RuneSkillDescription>();

            _skillDescription.Populate(a_moveSpeedMult - 1, "move speed");
        }

        if (a_attackSpeedMult != 1)
        {
            GameObject _skillDescriptionChild = Instantiate(a_skillDescriptionPrefab, a_spawnParent);
            RuneSkillDescription _skillDescription = _skillDescriptionChild.GetComponent<RuneSkillDescription>();

            _skillDescription.Populate(a_attackSpeedMult - 1, "attack speed");
        }

        if (a_magnetMult != 1)
        {
            GameObject _skillDescriptionChild = Instantiate(a_skillDescriptionPrefab, a_spawnParent);
            RuneSkillDescription _skillDescription = _skillDescriptionChild.GetComponent<RuneSkillDescription>();

            _skillDescription.Populate(a_magnetMult - 1, "magnet strength");
        }
    }
}
