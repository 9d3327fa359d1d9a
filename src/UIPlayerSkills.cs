using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The in-match skill picker of the local player: offers the skill tree's upgrade choices on the
/// add-skill buttons while picks are pending, shows the picked skills, and a tooltip with the
/// next level's text on a long press.
/// </summary>
public class UIPlayerSkills : MonoBehaviour
{
    public static UIPlayerSkills Instance;

    [Header("Hierarchy")]
    [SerializeField] GameObject skillsHierarchy = null;
    [SerializeField] GameObject selectSkillsHierarchy = null;
    [SerializeField] AddSkillButton[] addSkillButtons = null;
    [SerializeField] Image[] equipedSkillImages = null;

    [Header("Tooltip")]
    public GameObject toolTip;
    [SerializeField] Text toolTipNameText = null;
    [SerializeField] Text toolTipText = null;

    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Called once the local player's controller exists: nothing picked and nothing to pick yet.
    /// </summary>
    public void StartSkills()
    {
        toolTip.SetActive(false);
        RefreshEquipedButtons(false);
    }

    /// <summary>
    /// Skills are neither shown nor picked before the match starts.
    /// </summary>
    public void SetPreGame(bool a_preGame)
    {
        skillsHierarchy.SetActive(!a_preGame);
        if (a_preGame)
        {
            toolTip.SetActive(false);
        }
    }

    public void AssignNewSkillsToSelect()
    {
        SkillTree skillTree = PlayerController.localInstance.mySkillTree;
        SkillType[] choices = skillTree.GetSkillUpgradeChoices();

        for (int i = 0; i < addSkillButtons.Length; i++)
        {
            AddSkillButton button = addSkillButtons[i];
            bool used = i < choices.Length;
            button.gameObject.SetActive(used);
            if (!used)
                continue;

            SkillType type = choices[i];
            button.typeToAdd = type;
            button.buttonImage.sprite = SkillTree.GetIcon(type);
            button.labelText.text = skillTree.GetName(type);
            bool charged = SkillTree.IsSkillCharged(type);
            button.chargedSkillGlow.SetActive(charged);
            button.passiveSkillGlow.SetActive(!charged);
        }

        toolTip.SetActive(false);
        selectSkillsHierarchy.SetActive(true);
    }

    /// <summary>
    /// Shows the picked skills in pick order; offers new choices while picks remain, else hides
    /// the picker.
    /// </summary>
    public void RefreshEquipedButtons(bool a_skillsLeftToAdd)
    {
        SkillTree skillTree = PlayerController.localInstance.mySkillTree;
        for (int i = 0; i < equipedSkillImages.Length; i++)
        {
            bool used = i < skillTree.activePlayerSkills.Count;
            equipedSkillImages[i].gameObject.SetActive(used);
            if (used)
            {
                equipedSkillImages[i].sprite = SkillTree.GetIcon(skillTree.activePlayerSkills[i]);
            }
        }

        if (a_skillsLeftToAdd)
        {
            AssignNewSkillsToSelect();
        }
        else
        {
            selectSkillsHierarchy.SetActive(false);
            toolTip.SetActive(false);
        }
    }

    /// <summary>
    /// The text is that of the level the skill would reach if picked now.
    /// </summary>
    public void DisplayToolTipForNextSkill(SkillType a_type)
    {
        SkillTree skillTree = PlayerController.localInstance.mySkillTree;
        string[] descriptions = SkillTooltipTextStats.statsById[a_type].descriptions;
        int nextLevelIndex = Mathf.Min(skillTree.CalculateActiveOfType(a_type), descriptions.Length - 1);

        toolTipNameText.text = skillTree.GetName(a_type);
        toolTipText.text = descriptions[nextLevelIndex];
        toolTip.SetActive(true);
    }
}
