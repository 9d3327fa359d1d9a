/*
 * Shows a list of six skills with a details panel for the selected one and buys level upgrades
 * with power gel through the base TryPurchase. Each entry is a MenuElementSkill whose index is
 * cast to SkillType; selecting one fills the name, icon, descriptions, stars and upgrade button.
 * After a purchase the skill is upgraded, its entry repopulated and the panel refreshed.
 */
using System.Collections.Generic;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.UI;

public class SelectionMenuSkills : SelectionMenu
{
	const string PlayerPrefsKey = "skillsChoice";
	[SerializeField][Header("List")] Transform itemsList = null;
	[SerializeField] GameObject listItemPrefab = null;
	
	[SerializeField][Header("Details Panel")] Text skillNameText = null;
	[SerializeField] Text skillDescriptionText = null;
	[SerializeField] Image skillIcon = null;
	[SerializeField] Text nextAdditionDescriptionText = null;
	[SerializeField] Text currentAdditionDescriptionText = null;
	[SerializeField] GameObject[] starIcons = null;
	[SerializeField] Button upgradeButton = null;
	[SerializeField] Text upgradeButtonCostText = null;
	
	int selectedItem       = 0;

	readonly List<MenuElementSkill> spawnedListItems = new List<MenuElementSkill>();

	void Start ()
	{
		PopulateItemsList();
	}

	public void PopulateItemsList()
	{
		for (int index = 0; index < itemsList.childCount; index++)
			Destroy(itemsList.GetChild(index).gameObject);
		spawnedListItems.Clear();
		// A fixed six entries are built, and entry i shows the SkillType with value i.
		int count = 6;
		for (int index = 0; index < count; index++)
		{
			GameObject    spawnedItemGameObject = Instantiate(listItemPrefab, itemsList);
			MenuElementSkill spawnedItem = spawnedItemGameObject.GetComponent<MenuElementSkill>();
			spawnedListItems.Add(spawnedItem);
			spawnedItem.Populate(this, index, (SkillType)index, MenuManager.instance.upgradesScreen.skillsTabNotiIcon);
		}
		spawnedListItems[selectedItem].SetEquippedAndSelected(true);
		// Reselects the kept selectedItem so the details panel is filled after every rebuild.
		ItemSelected(selectedItem, true);
	}
	
	public override void ItemSelected(int a_index, bool a_forceSelect)
	{
		spawnedListItems[selectedItem].SetSelected(false);
		selectedItem = a_index;
		MenuElementSkill item = spawnedListItems[selectedItem];
		item.SetSelected(true);
		spawnedListItems[selectedItem].SetEquipped(false);
		AudioController.Play("UI_SelectItem");
		SkillType skillType = item.skillStats.type;
		
		skillNameText.text = item.playFabItem.DisplayName;
		skillIcon.sprite = Resources.Load<Sprite>("Skill_" + skillType);

		// Descriptions come from the first line of each catalog item's CustomData for the next and
		// current level; a missing catalog item passes null instead.
		CatalogItem nextAdditionCatalogItem = MetaSkillsStats.GetPlayfabCatalogItem(skillType,item.skillStats.level+1);
		CatalogItem currentAdditionCatalogItem = MetaSkillsStats.GetPlayfabCatalogItem(skillType,item.skillStats.level);
		ParsePlayFabDescription(skillDescriptionText,
								nextAdditionDescriptionText,
								currentAdditionDescriptionText,
								nextAdditionCatalogItem == null ? null : nextAdditionCatalogItem.CustomData.Split('\n')[0],
								currentAdditionCatalogItem == null ? null:currentAdditionCatalogItem.CustomData.Split('\n')[0],
								DescriptionTextStats.skillDescriptions[skillType],
								item.skillStats.level);
		
		// Lights the first level stars, so level 2 turns on stars 0 and 1 and hides the rest.
		for(int index=0; index<starIcons.Length; index++)
		{
			starIcons[index].SetActive(index<item.skillStats.level);
		}
		
		if (upgradeButton != null)
		{
			if (item.CanBePurchased())
			{
				upgradeButtonCostText.text = item.gemCost.ToString();
				upgradeButton.gameObject.SetActive(true);
			}
			else
			{
				upgradeButton.gameObject.SetActive(false);
			}
		}
	}

	#region Payment
	public void UpgradeSkill()
	{
		MenuElementSkill item = spawnedListItems[selectedItem];
		// A maxed skill opens no purchase dialogue.
		if (!item.skillStats.isMaxed)
		{
			string powerBlobsHTML = ColorUtility.ToHtmlStringRGBA(Global.settings.textColorPowerGel);
			string skillNameHTML = ColorUtility.ToHtmlStringRGBA(Global.settings.textColorSkill);
			AudioController.Play("UI_Select");
			// The price is gemCost, but it is charged in PowerBlobs.
			TryPurchase(item.playFabItem.ItemId, skillNameHTML, item.playFabItem.DisplayName, Inventory.CurrencyTypes.PowerBlobs, item.gemCost,
														"PURCHASE SKILL UPGRADE?","ARE YOU SURE YOU WANT TO PURCHASE AN UPGRADE FOR \n<color=#" + skillNameHTML +">" + item.playFabItem.DisplayName + "</color> FOR <color=#" + powerBlobsHTML + ">" + item.gemCost + " POWERGEL</color>?");
		}
	}

	protected override void PurchaseSucceeded()
	{
		base.PurchaseSucceeded();
		AudioController.Play("UI_Upgrade");
		MenuElementSkill item = spawnedListItems[selectedItem];
		// Upgrades locally, repopulates the entry and reselects it so the panel shows the new
		// level.
		item.skillStats.Upgrade();		
		item.Populate(this, selectedItem, item.skillStats.type, MenuManager.instance.upgradesScreen.skillsTabNotiIcon);
		ItemSelected(selectedItem, true);
		// The logged skill type is derived from selectedItem, relying on list index matching
		// SkillType, and the amount is the level after the upgrade.
		PlayfabManager.instance.LogEvent(StaticStrings.AnalyticEvents.upgradeSkill, new KeyValuePair<string, object>(StaticStrings.AnalyticParameters.skillType, ((SkillType)selectedItem).ToString()), new KeyValuePair<string, object>(StaticStrings.AnalyticParameters.upgradeAmount, item.skillStats.level));
	}
	#endregion
}
