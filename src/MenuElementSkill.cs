/*
 * List entry for one skill upgrade. Populate looks up the skill's stats, picks the catalog item
 * for the level to show, copies its display name and fills in the gem cost, then clears the
 * entry's highlighting. The entry counts as always unlocked and stays purchasable until the skill
 * is maxed.
 */
using UnityEngine;
using PlayFab.ClientModels;

public class MenuElementSkill : MenuElement
{
    [SerializeField] protected NotiIconWithCatalogItem notiIcon = null;

    public MetaSkillsStats.SkillStats skillStats { get; private set; } = null;

    public override bool IsUnlocked()
    {
        return true;
    }

    [SerializeField] private Color textColorUnselected = Colors.DarkCyan;
    /// <summary>
    /// skillStats is only assigned in Populate, so this check depends on Populate having run first.
    /// </summary>
    public override bool CanBePurchased()
    {
        return !skillStats.isMaxed;
    }

    public override Color GetDefaultFgColor()
    {
        return textColorUnselected;
    }

    public void Populate(SelectionMenu a_parentMenu,
        int a_listIndex, SkillType a_skillType, NotiIconWithChildren a_parentNotiIcon)
    {
        parentMenu = a_parentMenu;
        listIndex = a_listIndex;

        skillStats = MetaSkillsStats.sortedStats[a_skillType];
        // display next upgrade level if not maxed
        int lvl = skillStats.isMaxed ? skillStats.level : skillStats.level + 1;
        // For a skill at level 2 that is not maxed, this fetches the catalog item for level 3. A
        // maxed skill at level 5 keeps the item for level 5.
        playFabItem = MetaSkillsStats.GetPlayfabCatalogItem(skillStats.type, lvl);
        nameText.text = playFabItem.DisplayName;

        // costs is indexed by the current level, so costs[2] is the price of going up to level 3.
        // If the level is outside the array, gemCost keeps its previous value, which starts at 0.
        if (!skillStats.isMaxed && skillStats.level < skillStats.costs.Length && skillStats.level >= 0)
        {
            gemCost = skillStats.costs[skillStats.level];
        }

        // Every entry starts unselected and without the equipped icon.
        SetEquippedAndSelected(false);
    }
}
