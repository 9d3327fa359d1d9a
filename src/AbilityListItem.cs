/*
 * Shows one ability entry in a popup list. It looks up the stats for its list position and shows
 * the icon, the name and a lock overlay, and it scales itself up when that ability sits in either
 * equipped slot. Tapping it opens the shared info panel through the static selection instance.
 */
using Warrior.Ability;
using UnityEngine;
using UnityEngine.UI;

public class AbilityListItem : EquipListItem {
    [SerializeField] protected Image mainIcon = null;
    [SerializeField] Text nameText = null;
    [SerializeField] GameObject lockedHierarchy = null;
    [SerializeField] float equippedScale = default(float);
    [SerializeField] float unequippedScale = default(float);
    bool locked;

    public override void Populate(int a_index, NotiIconWithChildren a_parentNotiIcon) {
        base.Populate(a_index, a_parentNotiIcon);
        // List index i maps to ability type i + 1, so index 0 shows type 1 and index 2 shows type
        // 3.
        mainIcon.sprite = MetaAbilitiesStats.sortedStats[(EAbilityType)(a_index + 1)].iconSprite;
        nameText.text = MetaAbilitiesStats.sortedStats[(EAbilityType)(a_index + 1)].playFabItem.DisplayName;
        // The entry is locked while the player's Level stat is below the unlock level; equal
        // levels count as unlocked.
        locked = PlayerProfile.GetStat(PlayerProfile.Stats.Level, 0) < MetaAbilitiesStats.sortedStats[(EAbilityType)(a_index + 1)].unlockLevel;
        lockedHierarchy.SetActive(locked);

        if (ShouldBeSelected()) {
            transform.localScale = new Vector3(equippedScale, equippedScale, equippedScale);
        }
        else {
            transform.localScale = new Vector3(unequippedScale, unequippedScale, unequippedScale);
        }
    }

    public override void IconSelected() {
    }

    protected override bool ShouldBeSelected() {
        // Both the selected marker from the base class and the scale in Populate follow this
        // equipped check.
        return index == MenuManager.instance.abilityMenu.equippedAbility1
            || index == MenuManager.instance.abilityMenu.equippedAbility2;
    }

    public void DisplayInfo() {
        AbilitySelection.instance.EnableInfoHierarchy(index);
    }
}
