/*
 * Builds per-ability upgrade tables from stored PlayFab catalog data and tracks how far the player
 * has upgraded each ability from their PlayFab inventory. ReadFromPlayFab walks the catalog and
 * keeps ids that start with "ABILITY_" and end in a digit. That digit selects an array slot, and
 * the entry's cost, upgrade value and optional level requirement fill it. The first item seen for
 * an ability creates its MetaAbilityStats, whose constructor derives the owned level by probing
 * inventory ids. Upgrade raises that level and adds the matching catalog item to the inventory.
 */
using System.Collections.Generic;
using PlayFab.ClientModels;
using Warrior.Ability;

public class MetaAbilitiesStats {

    #region Properties

    /// <summary>
    /// Rebuilt from scratch on every ReadFromPlayFab call, keyed by each item's ItemClass.
    /// </summary>
    public static Dictionary<EAbilityType, MetaAbilityStats> sortedStats { get; private set; }

    #endregion

    public class MetaAbilityStats {
        #region Properties

        public EAbilityType type;
        public float[] upgrades;
        public int[] costs;
        public int[] levelRequirements;
        public int unlockLevel;

        public int level { get; private set; }

        public float currentUpgrade {
            // Level 0 means nothing owned, so 0. Otherwise the slot is level minus one, so level 3
            // reads upgrades[2].
            get { return level == 0 ? 0 : upgrades[level - 1]; }
        }

        public bool isMaxed {
            get { return level == upgrades.Length; }
        }

        public CatalogItem playFabItem;
        public bool canBeAimed { get; private set; }
        public UnityEngine.Sprite iconSprite;
        public UnityEngine.Sprite previewSprite;

        #endregion

        public MetaAbilityStats(EAbilityType a_type) {
            type = a_type;
            upgrades = new float[5];
            costs = new int[5];
            levelRequirements = new int[5];
            level = upgrades.Length;
            while(level > 0 && GetPlayFabInventoryItem(type, level) == null) --level;
            unlockLevel = AbilityUnlockLevelsStats.statsById[type].Level;
            // With no level owned, the level 1 catalog item is used.
            playFabItem = GetPlayfabCatalogItem(type, level == 0 ? 1 : level);
            iconSprite = ResourceLoader.Load<UnityEngine.Sprite>("Ability_Icon_" + type);
            previewSprite = ResourceLoader.Load<UnityEngine.Sprite>("Ability_Preview_" + type);
            canBeAimed = type == EAbilityType.Dash || type == EAbilityType.Fireball || type == EAbilityType.Hook;
        }

        public void Upgrade() {
            // Incrementing first makes the added item the newly reached level, so going from level
            // 2 to 3 adds Upgrade3.
            ++level;
            PlayfabManager.instance.AddInventoryItem(GetPlayfabCatalogItem(type, level));
        }

        public void Unlock() {

        }
    }

    public static CatalogItem GetPlayfabCatalogItem(EAbilityType a_type, int a_level) {
        // Levels outside 1 to 5 return null without asking PlayfabManager.
        if(a_level <= 0 || a_level > 5) return null;
        return PlayfabManager.instance.GetCatalogItem("ABILITY_" + a_type + "Upgrade" + a_level);
    }

    public static CatalogItem GetPlayfabCatalogItem(EAbilityType a_type) {
        return PlayfabManager.instance.GetCatalogItem("ABILITY_" + a_type);
    }

    public static ItemInstance GetPlayFabInventoryItem(EAbilityType a_type, int a_level) {
        return PlayfabManager.instance.GetInventoryItem("ABILITY_" + a_type + "Upgrade" + a_level);
    }

    public static ItemInstance GetPlayFabInventoryItem(EAbilityType a_type) {
        return PlayfabManager.instance.GetInventoryItem("ABILITY_" + a_type);
    }

    public static void ReadFromPlayFab() {
        sortedStats = new Dictionary<EAbilityType, MetaAbilityStats>();
        List<CatalogItem> catalogItems = PlayfabManager.instance.storedCatalogueData;
        for(int i = 0; i < catalogItems.Count; ++i) {
            if(catalogItems[i].ItemId.StartsWith("ABILITY_")) {
                int level;
                // Only the id's last character is parsed, so "ABILITY_FireballUpgrade3" gives 3
                // and then slot 2. Ids ending in a non-digit are skipped.
                if(int.TryParse(catalogItems[i].ItemId[catalogItems[i].ItemId.Length - 1].ToString(), out level)) {
                    --level;
                    EAbilityType type = Helpers.ParseEnum<EAbilityType>(catalogItems[i].ItemClass);
                    if(!sortedStats.ContainsKey(type)) {
                        sortedStats.Add(type, new MetaAbilityStats(type));
                    }
                    string powerBlobType = PlayfabManager.CurrencyTypeToString(Inventory.CurrencyTypes.PowerBlobs);
                    // The PowerBlobs price is used when present, otherwise the Gems price.
                    if(catalogItems[i].VirtualCurrencyPrices.ContainsKey(powerBlobType)) {
                        sortedStats[type].costs[level] = (int)catalogItems[i].VirtualCurrencyPrices[powerBlobType];
                    } else {
                        sortedStats[type].costs[level] =
                            (int)catalogItems[i].VirtualCurrencyPrices[PlayfabManager.CurrencyTypeToString(Inventory.CurrencyTypes.Gems)];
                    }
                    // CustomData holds comma-separated values. For example, "25,10" stores an
                    // upgrade of 25 and a level requirement of 10, while a single value leaves the
                    // requirement untouched.
                    string[] data = catalogItems[i].CustomData.Split(',');
                    sortedStats[type].upgrades[level] = int.Parse(data[0]);
                    if(data.Length > 1) sortedStats[type].levelRequirements[level] = int.Parse(data[1]);
                } else continue;
            }
        }
    }
}
