/*
 * Fills the "next level reward" screen each time it is enabled. It shows coins, gems, a chest, a
 * rune slot and ability unlocks for the player's next level by turning prebuilt UI groups on or
 * off. The chest and ability groups are lists in the inspector, each keyed by a type. Only a group
 * whose type matches the reward is shown.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Warrior.Ability;

public class NextRewardScreen : MonoBehaviour
{
    [System.Serializable]
    public class NextRewardChest
    {
        public ChestTypes type;
        public GameObject uiGroup;
    }

    [System.Serializable]
    public class NextRewardAbility
    {
        public EAbilityType type;
        public GameObject uiGroup;
    }

    [SerializeField]
    private List<NextRewardChest> chestGroups;
    [SerializeField]
    private List<NextRewardAbility> abilityGroups;
    [SerializeField]
    private GameObject gemsGroup;
    [SerializeField]
    private Text gemsAmountText;
    [SerializeField]
    private GameObject coinsGroup;
    [SerializeField]
    private Text coinsAmountText;
    [SerializeField]
    private GameObject runeSlotGroup;

    private void OnEnable()
    {
        UpdateRewards();
    }

    private void UpdateRewards()
    {
        var oldLevel = PlayerProfile.GetStat(PlayerProfile.Stats.Level, 0);
        // Example: at level 4 the next level is 5; at the maximum level the value is clamped, so
        // the unlock checks compare against the max level itself.
        var newLevel = oldLevel + 1;
        if (newLevel > OutOfGameXPStats.GetMaxOOGPlayerLevel())
        {
            newLevel = OutOfGameXPStats.GetMaxOOGPlayerLevel();
        }

        // Coins.
        var coinReward = OutOfGameXPStats.GetCoinRewardForLevel(oldLevel);
        coinsGroup.SetActive(coinReward > 0);
        if (coinReward > 0)
        {
            coinsAmountText.text = coinReward.ToString();
        }

        // Chests.
        var chestReward = OutOfGameXPStats.GetChestRewardTypeForLevel(oldLevel);
        for (var i = 0; i < chestGroups.Count; i++)
        {
            chestGroups[i].uiGroup.SetActive(chestGroups[i].type == chestReward && chestReward != null);
        }

        // Rune slots.
        for (var i = 0; i < 4; i++)
        {
            var unlockLevel = Variables.GetInt("RuneSlotUnlockLevel" + i);
            if (newLevel == unlockLevel)
            {
                runeSlotGroup.SetActive(true);
                break;
            }
            if (i == 3)
            {
                runeSlotGroup.SetActive(false);
            }
        }

        // Abilities.
        for (var i = 0; i < abilityGroups.Count; i++)
        {
            // Every type listed in abilityGroups needs an entry in sortedStats, since the lookup
            // is made for each group.
            abilityGroups[i].uiGroup.SetActive(MetaAbilitiesStats.sortedStats[abilityGroups[i].type].unlockLevel == newLevel);
        }

        // Gems.
        var gemReward = OutOfGameXPStats.GetGemRewardForLevel(oldLevel);
        gemsGroup.SetActive(gemReward > 0);
        if (gemReward > 0)
        {
            gemsAmountText.text = gemReward.ToString();
        }
    }
}
