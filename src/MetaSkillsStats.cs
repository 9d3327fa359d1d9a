/*
 * Builds per-skill upgrade tables from the PlayFab catalogue and tracks each skill's owned level
 * from the player's inventory. ReadFromPlayFab needs the catalogue already stored. It groups
 * "SKILL_" items by ItemClass into SkillStats and fills five cost and upgrade slots from the item
 * ID's last digit. Each SkillStats finds its level by probing inventory from level 5 down, and
 * Upgrade grants the next level's catalogue item.
 */
using System.Collections.Generic;
using UnityEngine;
using PlayFab.ClientModels;

public class MetaSkillsStats
{
	// Get methods
	public static CatalogItem GetPlayfabCatalogItem(SkillType a_type, int a_level)
	{
		// Levels run 1 to 5, matching SkillStats' five slots; anything else yields null.
		if(a_level <= 0 || a_level > 5)
		{
			return null;
		}
		return PlayfabManager.instance.GetCatalogItem("SKILL_" + a_type + "Upgrade" + a_level);
	}

	public static ItemInstance GetPlayFabInventoryItem(SkillType a_type, int a_level)
	{
		return PlayfabManager.instance.GetInventoryItem("SKILL_" + a_type + "Upgrade" + a_level);
	}

	public static Dictionary<SkillType, SkillStats> sortedStats { get; private set; }

	public static void ReadFromPlayFab()
	{
		sortedStats = new Dictionary<SkillType, SkillStats>();
		List<CatalogItem> skillStats = PlayfabManager.instance.storedCatalogueData;

		for(int i = 0; i < skillStats.Count; ++i)
		{
			if(skillStats[i].ItemId.StartsWith("SKILL_"))
			{
				int level;
				// Only the final character is read, so an ID ending "Upgrade3" gives level 3,
				// stored at index 2.
				if(int.TryParse(skillStats[i].ItemId[skillStats[i].ItemId.Length - 1].ToString(), out level))
				{
					level -= 1;
					SkillType type = Helpers.ParseEnum<SkillType>(skillStats[i].ItemClass);
					if(!sortedStats.ContainsKey(type))
					{
						sortedStats.Add(type, new SkillStats(type));
					}
					string currencyKey = PlayfabManager.CurrencyTypeToString(Inventory.CurrencyTypes.PowerBlobs);
					// When no PowerBlobs price exists, the "GE" price is used.
					if(skillStats[i].VirtualCurrencyPrices.ContainsKey(currencyKey))
					{
						sortedStats[type].costs[level] = (int)skillStats[i].VirtualCurrencyPrices[currencyKey];
					}
					else
					{
						sortedStats[type].costs[level] = (int)skillStats[i].VirtualCurrencyPrices["GE"];
					}

					sortedStats[type].upgrades[level] = int.Parse(skillStats[i].CustomData);
				}
				else
				{
					Debug.LogError("Error parsing Skill '" + skillStats[i].ItemId + "' from PlayFab: 'Item ID' does not end in an integer for Upgrade number");
				}
			}
		}
	}

	public class SkillStats
	{
		public SkillType type;
		public float[] upgrades;
		public int[] costs;

		public SkillStats(SkillType a_type)
		{
			type = a_type;
			upgrades = new float[5];
			costs = new int[5];
			level = upgrades.Length;
			// The loop stops at the highest owned level; owning upgrades 1 and 2 gives level 2.
			while(level > 0 && GetPlayFabInventoryItem(type, level) == null)
			{
				level--;
			}
		}

		public int level { get; private set; }

		public float currentUpgrade
		{
			get
			{
				// Level 0 means nothing is owned, so the bonus is 0; level 3 reads upgrades[2].
				return level == 0 ? 0 : upgrades[level - 1];
			}
		}

		public bool isMaxed
		{
			get
			{
				return level == upgrades.Length;
			}
		}

		public void Upgrade()
		{
			// Level is raised first so the catalogue item for the new level is added.
			level++;
			PlayfabManager.instance.AddInventoryItem(GetPlayfabCatalogItem(type, level));
		}
	}
}
