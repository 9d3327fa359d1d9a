/*
 * Drives the equipment menu: for the category in currentType it fills itemsList with one
 * MenuElementEquipment per entry of the matching Global.settings array, and previews choices on
 * each player preview's ArtContainer. Equipped indices are read from stored PlayfabPrefs ids in
 * Start; selecting an unlocked entry equips it and writes its id back, while a LockedChest entry
 * is only previewed as a silhouette. Previews and silhouettes are reset whenever the tab changes.
 * Purchases go through the base TryPurchase and rebuild the list on success. A first-time hint can
 * lock selection to one inventory item until it is picked.
 */
using System.Collections;
using System.Collections.Generic;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.UI;

public class SelectionMenuEquipment : SelectionMenu
{
	/// <summary>
	/// Order matters: tab indices are cast straight to this enum, tab animators are matched by
	/// (int)currentType, and each name's ToString is used as a PlayFab item id prefix.
	/// </summary>
	public enum EquipmentTypes { COLOR, WEAPON, HAT, FACE, TAIL }
	
	[SerializeField][Header("Hierarchy - Required")] Transform itemsList = null;
	[SerializeField] GameObject equipmentListItemPrefab = null;
	[SerializeField] Text selectedTypeText = null;
	[SerializeField] Text unlockedNumberOfTypeText = null;
	[SerializeField] Text totalNumberOfTypeText = null;
	[SerializeField] ScrollRectEnsureVisible itemCenter = null;

	[SerializeField][Header("Hierarchy - Optional")] Button buyButton = null;
	[SerializeField] CanvasGroup buyButtonCanvasGroup = null;
	[SerializeField] Text buyButtonCostText = null;
	[SerializeField] Image buyButtonCostIcon = null;
	[SerializeField] Sprite gemSprite = null;
	[SerializeField] Sprite coinSprite = null;
	[SerializeField] Animator[] tabButtonAnimators = null;
	
	[SerializeField][Header("Notification Icons")] NotiIconWithChildren notiIconColors = null;
	[SerializeField] NotiIconWithChildren notiIconWeapons = null;
	[SerializeField] NotiIconWithChildren notiIconHats = null;
	[SerializeField] NotiIconWithChildren notiIconFaces = null;
	[SerializeField] NotiIconWithChildren notiIconTails = null;

	[SerializeField][Header("Silhouetting")] Material silhouetteMaterial = null;
	[SerializeField] Material outerGelSilhouetteMaterial = null;

	[Header("FTUE")] public GameObject equipFTUE = null;
	public GameObject faceFTUE = null;
	public GameObject hatFTUE = null;
	public GameObject tailFTUE = null;
	public GameObject weaponFTUE = null;
	public GameObject selectPlayModeFTUE = null;
	
	[SerializeField] int equipDialogueIndex = 0;
	[SerializeField] FollowObjectOnY equipFTUEArrowFollow = null;
	
	/// <summary>
	/// Each equipped value is an index into its Global.settings array and is what gets persisted;
	/// each previewed value is what the preview shows for the current tab and is reset to the
	/// equipped one by ResetBlobToEquippedItems.
	/// </summary>
	EquipmentTypes currentType       = 0;
	int            equippedColor     = 0;
	int            equippedWeapon    = 0;
	int            previewedWeapon   = 0;
	int            equippedHat       = 0;
	int            previewedHat      = 0;
	int            equippedFace      = 0;
	int            previewedFace     = 0;
	int            equippedTail      = 0;
	int            previewedTail     = 0;
	/// <summary>
	/// Index into spawnedEquipmentListItems of the highlighted entry; PopulateItemsList resets it
	/// to the equipped index of the shown category.
	/// </summary>
	int            selectedItem      = 0;
	/// <summary>
	/// While not null, ItemSelected ignores every entry whose playFabItem is not this exact object;
	/// the first accepted selection clears it and ends the hint.
	/// </summary>
	CatalogItem    itemToSelect      = null;
	
	/// <summary>
	/// Per category, whether the preview draws that item as a silhouette; a missing key counts as
	/// not hidden.
	/// </summary>
	readonly Dictionary<EquipmentTypes, bool> hiddenItems = new Dictionary<EquipmentTypes, bool>();
	
	/// <summary>
	/// Entry i is built from settings array index i, so list positions and item indices are
	/// interchangeable throughout.
	/// </summary>
	readonly List<MenuElementEquipment> spawnedEquipmentListItems = new List<MenuElementEquipment>();
	
	void Start ()
	{
		notiIconColors.Init(MenuManager.instance.scrollNav.notiIconLoadout);
		notiIconWeapons.Init(MenuManager.instance.scrollNav.notiIconLoadout);
		notiIconHats.Init(MenuManager.instance.scrollNav.notiIconLoadout);
		notiIconFaces.Init(MenuManager.instance.scrollNav.notiIconLoadout);
		notiIconTails.Init(MenuManager.instance.scrollNav.notiIconLoadout);

		// Each category's equipped index comes from the id saved in PlayfabPrefs, with an empty
		// string passed when no choice has been saved.
		equippedColor = Global.GetIndexOfItemWithId(EquipmentTypes.COLOR, PlayfabPrefs.GetString(StaticStrings.PlayfabPrefsKeys.colourChoice, string.Empty));
		equippedWeapon = Global.GetIndexOfItemWithId(EquipmentTypes.WEAPON,  PlayfabPrefs.GetString(StaticStrings.PlayfabPrefsKeys.weaponChoice, string.Empty));
		equippedHat = Global.GetIndexOfItemWithId(EquipmentTypes.HAT, PlayfabPrefs.GetString(StaticStrings.PlayfabPrefsKeys.hatChoice, string.Empty));
		equippedFace = Global.GetIndexOfItemWithId(EquipmentTypes.FACE, PlayfabPrefs.GetString(StaticStrings.PlayfabPrefsKeys.faceChoice, string.Empty));
		equippedTail = Global.GetIndexOfItemWithId(EquipmentTypes.TAIL, PlayfabPrefs.GetString(StaticStrings.PlayfabPrefsKeys.tailChoice, string.Empty));

		// The equipped indices must be loaded first, because the list marks the equipped entry and
		// the preview is drawn from them.
		PopulateItemsList();
		ResetBlobToEquippedItems();

		if (buyButton != null)
			buyButton.gameObject.SetActive(false);
		
		// The menu starts hidden; each later activation runs OnEnable to restart the hint check
		// and sync the tab animators.
		gameObject.SetActive(false);
	}

	public IEnumerator DelayedShowEquipFTUE()
	{
		// Waits one frame before checking the tutorial state and showing the equip dialogue.
		yield return null;
		if(PlayerProfile.GetIsInTutorialState(PlayerProfile.TutorialStates.HasClaimedChest))
		{
			MenuManager.instance.dialoguePopup.ShowDialogue(equipDialogueIndex,false,true);
			MenuManager.instance.dialoguePopup.showEquipPopupOnDismiss = true;
		}
	}
	
	void OnEnable()
	{
		StartCoroutine(DelayedShowEquipFTUE());
		// Assumes one animator per tab in enum order: the current category's tab gets "Pressed"
		// and every other tab "Normal".
		for(int index=0; index<tabButtonAnimators.Length; index++)
		{
			if (index == (int)currentType)
			{
				tabButtonAnimators[index].SetTrigger("Pressed");
			}
			else
			{
				tabButtonAnimators[index].SetTrigger("Normal");
			}
		}
	}

	/// <summary>
	/// Clears all silhouettes and previews and redraws every preview with the equipped items;
	/// SelectEquipmentType calls this so a preview from one tab never carries into another.
	/// </summary>
	public void ResetBlobToEquippedItems()
	{
		hiddenItems.Clear();
		previewedWeapon = equippedWeapon;
		previewedHat = equippedHat;
		previewedFace = equippedFace;
		previewedTail = equippedTail;
		RefreshBlobColour(equippedColor);
		RefreshBlobEquipment(equippedWeapon, equippedHat, equippedFace, equippedTail);
	}
	void RefreshBlobColour(int a_index)
	{
		// Runs over playerPreviews but paints the ArtContainer at the same index in playerArt.
		for (int index = 0; index < MenuManager.instance.playerPreviews.Length; index++)
		{
			// A hidden colour swaps in the silhouette materials instead of the colour's inner and
			// outer materials.
			if (hiddenItems.ContainsKey(EquipmentTypes.COLOR) && hiddenItems[EquipmentTypes.COLOR])
			{
				MenuManager.instance.playerArt[index].SwapMaterial(silhouetteMaterial, outerGelSilhouetteMaterial);
			}
			else
			{
				UnlockableColour currentColour = Global.settings.colours[a_index];
				MenuManager.instance.playerArt[index].SwapMaterial(currentColour.innerMaterial, currentColour.outerMaterial);
			}
		}
	}
	
	void RefreshBlobEquipment(int weaponToDisplay, int hatToDisplay, int faceToDisplay, int tailToDisplay)
	{
		for (int index = 0; index < MenuManager.instance.playerPreviews.Length; index++)
		{
			ArtContainer currentPlayerArt = MenuManager.instance.playerArt[index];
			
			// All four items are equipped first; the loop below then overrides the materials of
			// any hidden category on the freshly equipped art.
			currentPlayerArt.EquipItems(Global.settings.weaponPrefabSingleHanded, Global.settings.shieldPrefab,
										Global.settings.hatPrefab, Global.settings.facePrefab, Global.settings.tailPrefab,
										Global.settings.weaponsSingleHanded[weaponToDisplay], Global.settings.hats[hatToDisplay],
										Global.settings.faces[faceToDisplay], Global.settings.tails[tailToDisplay]);
			
			foreach (KeyValuePair<EquipmentTypes, bool> hiddenItem in hiddenItems)
			{
				if (!hiddenItem.Value)
					continue;
				Transform[] spawnedItems = null;
				// COLOR has value 0 and is skipped here because RefreshBlobColour handles it.
				if (hiddenItem.Key == 0)
					continue;
				
				switch (hiddenItem.Key)
				{
					//Omitted COLOR as colour doesn't get spawned
					case EquipmentTypes.WEAPON:
						// A hidden weapon silhouettes both the weapon art and the spawned
						// left-hand object.
						spawnedItems = new[] { currentPlayerArt.weaponLocator.weaponArt.transform, currentPlayerArt.spawnedLeftHand };
						break;
					case EquipmentTypes.HAT:
						spawnedItems = new[] { currentPlayerArt.spawnedHat };
						break;
					case EquipmentTypes.FACE:
						spawnedItems = new[] { currentPlayerArt.spawnedFace };
						break;
					case EquipmentTypes.TAIL:
						spawnedItems = new[] { currentPlayerArt.spawnedTail };
						break;
				}
				if (spawnedItems == null)
					continue;

				// Null transforms are skipped, so a category with nothing spawned is left alone.
				for(int spawnedItemsIndex=0; spawnedItemsIndex<spawnedItems.Length; spawnedItemsIndex++)
				{
					if(spawnedItems[spawnedItemsIndex]==null)
						continue;
					// Particle effects under a hidden item are turned off so only the dark shape
					// shows.
					ParticleSystem[]  particleSystems = spawnedItems[spawnedItemsIndex].GetComponentsInChildren<ParticleSystem>();
					for (int psIndex = 0; psIndex < particleSystems.Length; psIndex++)
						particleSystems[psIndex].gameObject.SetActive(false);
					
					EquipmentArt equipmentArt = spawnedItems[spawnedItemsIndex].GetComponent<EquipmentArt>();
					
					Material[] overrideMaterials = new Material[0];
					Renderer[] renderers = spawnedItems[spawnedItemsIndex].GetComponentsInChildren<Renderer>();
					for (int rendererIndex = 0; rendererIndex < renderers.Length; rendererIndex++)
					{
						// A renderer listed in the item's EquipmentArt overrides gets those
						// materials; any other renderer, or any renderer when there is no
						// EquipmentArt, has every material slot replaced by silhouetteMaterial.
						if(equipmentArt)
							equipmentArt.RendererIsWithinOverrides(renderers[rendererIndex], out overrideMaterials);
						else
							overrideMaterials = null;
						
						if (overrideMaterials != null && overrideMaterials.Length > 0)
						{
							renderers[rendererIndex].sharedMaterials = overrideMaterials;
						}
						else
						{
							// Unity's sharedMaterials getter returns an array, so the edited array
							// is written back for the change to take effect.
							Material[] sharedMaterials = renderers[rendererIndex].sharedMaterials;
							for (int sharedMaterialIndex = 0; sharedMaterialIndex < sharedMaterials.Length; sharedMaterialIndex++)
							{
								sharedMaterials[sharedMaterialIndex] = silhouetteMaterial;
							}
							renderers[rendererIndex].sharedMaterials = sharedMaterials;
						}
					}
				}
			}
		}
	}
	
	public void PopulateItemsList()
	{
		// Destroy only takes effect at the end of the frame, so childCount stays stable while this
		// loop runs.
		for (int index = 0; index < itemsList.childCount; index++)
			Destroy(itemsList.GetChild(index).gameObject);
		spawnedEquipmentListItems.Clear();
		
		int count = 0;
		// Chooses the entry count, heading and starting selection for the current category; any
		// other value throws.
		switch (currentType)
		{
			case EquipmentTypes.COLOR:
				count = Global.settings.colours.Length;
				selectedTypeText.text = "Colours";
				selectedItem = equippedColor;
				break;
			case EquipmentTypes.WEAPON:
				count = Global.settings.weaponsSingleHanded.Length;
				selectedTypeText.text = "Weapons";
				selectedItem = equippedWeapon;
				break;
			case EquipmentTypes.HAT:
				count = Global.settings.hats.Length;
				selectedTypeText.text = "Hats";
				selectedItem = equippedHat;
				break;
			case EquipmentTypes.FACE:
				count = Global.settings.faces.Length;
				selectedTypeText.text = "Face Items";
				selectedItem = equippedFace;
				break;
			case EquipmentTypes.TAIL:
				count = Global.settings.tails.Length;
				selectedTypeText.text = "Back Items";
				selectedItem = equippedTail;
				break;
			default:
				throw new UnityException("Unhandled Equipment Type " + currentType);
		}
		// Both counters add one to their base figure: with 5 hats of which 2 are in the inventory
		// under the "HAT_" prefix, the texts read 3 and 6.
		unlockedNumberOfTypeText.text = (PlayfabManager.instance.GetTotalMatchingInventoryItems(currentType + "_") + 1).ToString();
		totalNumberOfTypeText.text = (count + 1).ToString();
		
		for (int index = 0; index < count; index++)
		{
			UnlockableBase currentItem;
			NotiIconWithChildren notiIcon;
			switch (currentType)
			{
				case EquipmentTypes.COLOR:
					currentItem = Global.settings.colours[index];
					notiIcon = notiIconColors;
					break;
				case EquipmentTypes.WEAPON:
					currentItem = Global.settings.weaponsSingleHanded[index];
					notiIcon = notiIconWeapons;
					break;
				case EquipmentTypes.HAT:
					currentItem = Global.settings.hats[index];
					notiIcon = notiIconHats;
					break;
				case EquipmentTypes.FACE:
					currentItem = Global.settings.faces[index];
					notiIcon = notiIconFaces;
					break;
				case EquipmentTypes.TAIL:
					currentItem = Global.settings.tails[index];
					notiIcon = notiIconTails;
					break;
				default:
					throw new UnityException("Unhandled Equipment Type " + currentType);
			}
			
			// Entries are created in order under itemsList, keeping list index equal to settings
			// index.
			GameObject    spawnedItemGameObject = Instantiate(equipmentListItemPrefab, itemsList);
			MenuElementEquipment spawnedItem = spawnedItemGameObject.GetComponent<MenuElementEquipment>();
			spawnedEquipmentListItems.Add(spawnedItem);
			spawnedItem.Populate(this, notiIcon, index, currentType, currentItem);
		}
		// Marks the equipped entry; an equipped index at or beyond the entry count would throw
		// here.
		switch (currentType)
		{
			case EquipmentTypes.COLOR:
				spawnedEquipmentListItems[equippedColor].SetEquippedAndSelected(true);
				break;
			case EquipmentTypes.WEAPON:
				spawnedEquipmentListItems[equippedWeapon].SetEquippedAndSelected(true);
				break;
			case EquipmentTypes.HAT:
				spawnedEquipmentListItems[equippedHat].SetEquippedAndSelected(true);
				break;
			case EquipmentTypes.FACE:
				spawnedEquipmentListItems[equippedFace].SetEquippedAndSelected(true);
				break;
			case EquipmentTypes.TAIL:
				spawnedEquipmentListItems[equippedTail].SetEquippedAndSelected(true);
				break;
			default:
				throw new UnityException("Unhandled Equipment Type " + currentType);
		}
	}
	
	/// <summary>
	/// Matches the id against each enum name as a prefix, for example "HAT_x" gives HAT; an id
	/// matching none throws.
	/// </summary>
	public static EquipmentTypes GetTypeFromPlayFabItemId(string a_itemId)
	{
		if (a_itemId.StartsWith(EquipmentTypes.COLOR.ToString()))
			return EquipmentTypes.COLOR;
		if (a_itemId.StartsWith(EquipmentTypes.WEAPON.ToString()))
			return EquipmentTypes.WEAPON;
		if (a_itemId.StartsWith(EquipmentTypes.HAT.ToString()))
			return EquipmentTypes.HAT;
		if( a_itemId.StartsWith(EquipmentTypes.FACE.ToString()))
			return EquipmentTypes.FACE;
		if(a_itemId.StartsWith(EquipmentTypes.TAIL.ToString()))
			return EquipmentTypes.TAIL;
		
		throw new UnityException("Could not parse ItemId '" + a_itemId + "' for any known EquipmentType");
	}
	
	/// <summary>
	/// Finds the first inventory item tagged as equipment and shows the hint for its category tab;
	/// colour items go straight to the equip hint, and with no such item nothing is shown.
	/// </summary>
	public void DisplayFirstItemEquipFTUE()
	{
		for(int index=0; index<PlayfabManager.instance.storedInventoryData.Count; index++)
		{
			CatalogItem item = PlayfabManager.instance.GetCatalogItem(PlayfabManager.instance.storedInventoryData[index].ItemId);
			if (item.Tags.Contains(StaticStrings.CatalogItemTags.equipment))
			{
				itemToSelect = item;
				break;
			}
		}
		if(itemToSelect==null) //Could not find an equippable item in inventory
			return;
		if(itemToSelect.Tags.Contains(StaticStrings.CatalogItemTags.color))
		{
			EquipFTUEOnCorrectCategoryDisplayed();
		}
		else if(itemToSelect.Tags.Contains(StaticStrings.CatalogItemTags.face))
		{
			faceFTUE.SetActive(true);
		}
		else if(itemToSelect.Tags.Contains(StaticStrings.CatalogItemTags.hat))
		{
			hatFTUE.SetActive(true);
		}
		else if(itemToSelect.Tags.Contains(StaticStrings.CatalogItemTags.tail))
		{
			tailFTUE.SetActive(true);
		}
		else if(itemToSelect.Tags.Contains(StaticStrings.CatalogItemTags.weapon))
		{
			weaponFTUE.SetActive(true);
		}
	}
	
	/// <summary>
	/// Does nothing unless a hint item is pending, so tab switches outside the hint are unaffected.
	/// </summary>
	void EquipFTUEOnCorrectCategoryDisplayed()
	{
		if(itemToSelect == null)
			return;
		StartCoroutine(DelayedEquipFTUEOnCorrectCategoryDisplayed());
	}
	
	/// <summary>
	/// After a frame, hides the tab hints, shows the equip hint, and points its arrow and the
	/// scroll view at the entry holding itemToSelect; if this tab has no such entry the arrow is
	/// left as it was.
	/// </summary>
	IEnumerator DelayedEquipFTUEOnCorrectCategoryDisplayed()
	{
		yield return null;
		//Clear all other FTUEs
		faceFTUE.SetActive(false);
		hatFTUE.SetActive(false);
		tailFTUE.SetActive(false);
		weaponFTUE.SetActive(false);
		//Show the equip FTUE
		equipFTUE.SetActive(true);

		for(int index=0; index< spawnedEquipmentListItems.Count; index++)
		{
			// Compares CatalogItem references, not ids.
			if (spawnedEquipmentListItems[index].playFabItem == itemToSelect)
			{
				equipFTUEArrowFollow.target = spawnedEquipmentListItems[index].transform;
				itemCenter.CenterOnItem(spawnedEquipmentListItems[index].GetComponent<RectTransform>(), false, -1f, null);
				break;
			}
		}
	}

	/// <summary>
	/// a_equipmentType is the tab index; the preview is reset before the list for the new category
	/// is built, then the hint is retried on the new tab.
	/// </summary>
	public void SelectEquipmentType (int a_equipmentType)
	{
		ResetBlobToEquippedItems();
		for(int index=0; index<tabButtonAnimators.Length; index++)
		{
			if (a_equipmentType == index)
			{
				tabButtonAnimators[index].SetTrigger("Pressed");
			}
			else
			{
				tabButtonAnimators[index].SetTrigger("Normal");
			}
		}
		currentType = (EquipmentTypes)a_equipmentType;
		PopulateItemsList();
		EquipFTUEOnCorrectCategoryDisplayed();
	}
	
	public override void ItemSelected(int a_index, bool a_forceSelect)
	{
		if (itemToSelect != null && spawnedEquipmentListItems[a_index].playFabItem != itemToSelect)
		{
			return;
		}
		// Relies on selectedItem still being a valid index for the current list before it moves to
		// a_index.
		spawnedEquipmentListItems[selectedItem].SetSelected(false);
		selectedItem = a_index;
		MenuElementEquipment item = spawnedEquipmentListItems[selectedItem];
		item.SetSelected(true);
		AudioController.Play("UI_SelectItem");

		// Entries in the LockedChest state are previewed as silhouettes; the flag is stored per
		// category so switching entries within a tab updates it.
		bool hide = spawnedEquipmentListItems[selectedItem].state == MenuElementEquipment.States.LockedChest;
		if (hiddenItems.ContainsKey(currentType))
			hiddenItems[currentType] = hide;
		else
			hiddenItems.Add(currentType, hide);

		switch (currentType)
		{
			case EquipmentTypes.COLOR:
				RefreshBlobColour(selectedItem);
				break;
			case EquipmentTypes.WEAPON:
				previewedWeapon = selectedItem;
				break;
			case EquipmentTypes.HAT:
				previewedHat = selectedItem;
				break;
			case EquipmentTypes.FACE:
				previewedFace = selectedItem;
				break;
			case EquipmentTypes.TAIL:
				previewedTail = selectedItem;
				break;
			default:
				throw new UnityException("Unhandled Equipment Type " + currentType);
		}
		// Colour was already repainted above; any other category redraws all four previewed items.
		if (currentType != EquipmentTypes.COLOR)
		{
			RefreshBlobEquipment(previewedWeapon, previewedHat, previewedFace, previewedTail);
		}
		
		// Only unlocked entries become equipped and saved; a locked entry stays a preview until
		// the tab changes.
		bool isUnlocked = item.IsUnlocked();
		if (isUnlocked)
		{
			switch (currentType)
			{
				case EquipmentTypes.COLOR:
					spawnedEquipmentListItems[equippedColor].SetEquipped(false);
					equippedColor = selectedItem;
					PlayfabPrefs.SetString(StaticStrings.PlayfabPrefsKeys.colourChoice, Global.settings.colours[equippedColor].id);
					break;
				case EquipmentTypes.WEAPON:
					spawnedEquipmentListItems[equippedWeapon].SetEquipped(false);
					equippedWeapon = selectedItem;
					PlayfabPrefs.SetString(StaticStrings.PlayfabPrefsKeys.weaponChoice, Global.settings.weaponsSingleHanded[equippedWeapon].id);
					break;
				case EquipmentTypes.HAT:
					spawnedEquipmentListItems[equippedHat].SetEquipped(false);
					equippedHat = selectedItem;
					PlayfabPrefs.SetString(StaticStrings.PlayfabPrefsKeys.hatChoice, Global.settings.hats[equippedHat].id);
					break;
				case EquipmentTypes.FACE:
					spawnedEquipmentListItems[equippedFace].SetEquipped(false);
					equippedFace = selectedItem;
					PlayfabPrefs.SetString(StaticStrings.PlayfabPrefsKeys.faceChoice, Global.settings.faces[equippedFace].id);
					break;
				case EquipmentTypes.TAIL:
					spawnedEquipmentListItems[equippedTail].SetEquipped(false);
					equippedTail = selectedItem;
					PlayfabPrefs.SetString(StaticStrings.PlayfabPrefsKeys.tailChoice, Global.settings.tails[equippedTail].id);
					break;
				default:
					throw new UnityException("Unhandled Equipment Type " + currentType);
			}
			spawnedEquipmentListItems[selectedItem].SetEquipped(true);
		}

		if (buyButton != null)
		{
			if (item.CanBePurchased())
			{
				// Shows the larger of the two costs with a gem icon when gemCost is above zero, so
				// gemCost 0 and coinCost 200 shows 200 with the coin icon.
				buyButtonCostText.text = Mathf.Max(item.gemCost,item.coinCost).ToString();
				buyButtonCostIcon.sprite = item.gemCost > 0 ? gemSprite : coinSprite;
				buyButton.gameObject.SetActive(true);
			}
			else
			{
				buyButton.gameObject.SetActive(false);
			}
		}
		// The first accepted selection during the hint records tutorial stat 3, syncs the profile
		// and moves on to the play mode hint.
		if(itemToSelect!=null)
		{
			itemToSelect = null;
			equipFTUE.SetActive(false);
			PlayerProfile.SetStat(PlayerProfile.Stats.HasPlayedTutorial,3);
			PlayerProfile.SyncToPlayfab();
			selectPlayModeFTUE.SetActive(true);
		}
	}
	
	#region Payment
	public void BuySelectedItem()
	{
		MenuElementEquipment item = spawnedEquipmentListItems[selectedItem];
		string colorText = item.displayName;
		string colorHTML = ColorUtility.ToHtmlStringRGBA(item.GetDefaultFgColor());
		AudioController.Play("UI_Select");
		// Pays in gems when gemCost is above zero, otherwise in coins; the confirmation text shows
		// the item name in its default foreground colour.
		TryPurchase(item.playFabItem.ItemId, colorHTML, colorText, item.gemCost > 0 ? Inventory.CurrencyTypes.Gems : Inventory.CurrencyTypes.Coins,
															item.gemCost > 0 ? item.gemCost : item.coinCost,
															"PURCHASE ITEM?", "ARE YOU SURE YOU WANT TO PURCHASE <color=#" + colorHTML + ">" + colorText + "</color> ?");
	}

	/// <summary>
	/// Marks the entry purchased, then rebuilds the list so counts and entries are refreshed; the
	/// rebuild resets selectedItem to the equipped index.
	/// </summary>
	protected override void PurchaseSucceeded()
	{
		base.PurchaseSucceeded();
		spawnedEquipmentListItems[selectedItem].SetPurchased();
		AchievementManager.OnEquipmentItemPurchased();
		PopulateItemsList();
		AudioController.Play("UI_Purchase");
	}
	#endregion
}
