/*
 * Runs the ability picker popup. On enable it shows an overall upgrade percentage, fills the list
 * with one item per stats entry and turns off the ability menu's star effect until the popup is
 * disabled. Tapping an item calls EnableInfoHierarchy, which fills the info panel and remembers
 * the index. EquipAbility then hands that index to the ability menu and closes the panel.
 */
using System.Collections.Generic;
using Warrior.Ability;
using UnityEngine;
using UnityEngine.UI;
using PlayFab.ClientModels;

public class AbilitySelection : PopupItemSelection {
    [SerializeField] Text upgradedPercent = null;
    [Header("Info Panel")]
    public GameObject abilityInfoHierarchy;
    [SerializeField] Text abilityNameText = null;
    [SerializeField] Text abilityDescriptionText = null;
    [SerializeField] Image abilityPreviewImage = null;
    [SerializeField] GameObject equipButton = null;
    [SerializeField] GameObject unlockButton = null;
    [SerializeField] Text requiredLevelText = null;
    int selectedIndex;

    /// <summary>
    /// Set in Awake and read by list items to open the info panel.
    /// </summary>
    public static AbilitySelection instance;

    void Awake() {
        instance = this;
    }

    void OnEnable() {
        abilityInfoHierarchy.SetActive(false);
        int level = 0;
        foreach (KeyValuePair<EAbilityType, MetaAbilitiesStats.MetaAbilityStats> kvp in MetaAbilitiesStats.sortedStats) {
            level += kvp.Value.level;
        }
        // Counts every enum value, not only the types present in the stats table, and each type
        // adds 5 to the denominator; e.g. 4 types with levels summing to 6 give 6 / 20 * 100 = 30.
        int typesOfAbilities = System.Enum.GetValues(typeof(EAbilityType)).Length;
        // divide total level by max total level
        upgradedPercent.text = ((level / (typesOfAbilities * 5f)) * 100f).ToString("##");
        // The "##" format writes nothing for a value of 0, so the empty text is replaced by an
        // explicit zero.
        if (upgradedPercent.text == string.Empty) {
            upgradedPercent.text = "0";
        }

        RefreshList(MetaAbilitiesStats.sortedStats.Count, MenuManager.instance.upgradesScreen.abilitiesTabNotiIcon);
        MenuManager.instance.abilityMenu.SetStarPFXEnabled(false);
    }

    void OnDisable() {
        MenuManager.instance.abilityMenu.SetStarPFXEnabled(true);
    }

    public void EnableInfoHierarchy(int a_index) {
        abilityInfoHierarchy.SetActive(true);
        EAbilityType type = (EAbilityType)(a_index + 1);
		MetaAbilitiesStats.MetaAbilityStats stat = MetaAbilitiesStats.sortedStats[type];
		abilityNameText.text = stat.playFabItem.DisplayName;
		abilityPreviewImage.sprite = stat.previewSprite;
        CatalogItem nextLevelItem = MetaAbilitiesStats.GetPlayfabCatalogItem(type, stat.level + 1);
        CatalogItem currentLevelItem = MetaAbilitiesStats.GetPlayfabCatalogItem(type, stat.level);
        
        // The description list is indexed by the current level, so it needs an entry for every
        // level the ability can reach.
        abilityDescriptionText.text = DescriptionTextStats.abilityDescriptions[type].description[stat.level];
        bool locked = PlayerProfile.GetStat(PlayerProfile.Stats.Level, 0) < MetaAbilitiesStats.sortedStats[(EAbilityType)(a_index + 1)].unlockLevel;
        // Only one of the two buttons is shown, depending on whether the player's level reaches
        // the unlock level.
        equipButton.SetActive(!locked);
        unlockButton.SetActive(locked);
        requiredLevelText.text = MetaAbilitiesStats.sortedStats[(EAbilityType)(a_index + 1)].unlockLevel.ToString();

        // Kept for EquipAbility, which runs later from a button.
        selectedIndex = a_index;
    }
    
    public void EquipAbility() {
        MenuManager.instance.abilityMenu.ItemSelected(selectedIndex, false);
        PanelManager.Instance.DisableScreen(PanelID.AbilitySelect);
        AudioController.Play("UI_SelectAbility");
    }

    public void UnlockAbility() {
    }

    /// <summary>
    /// Unlocks the selected stats entry and then runs the same equip path as the equip button.
    /// </summary>
    void UnlockAbilityComplete() {
        MetaAbilitiesStats.sortedStats[(EAbilityType)(selectedIndex + 1)].Unlock();
        EquipAbility();
    }

    public void DisableInfoHierarchy() {
        abilityInfoHierarchy.SetActive(false);
    }
}
