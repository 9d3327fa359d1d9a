/*
 * Runs a rune popup that shows the selected owned rune next to the rune equipped in one slot, and
 * lets the player equip, unequip or sell it. SetRuneSlotToUse fills the equipped panel for a slot.
 * OnEnable rebuilds the list and picks a starting selection through RuneSelected, which redraws
 * the detail panel and the button state. Selling goes from SellSelectedRune to TrySell, which
 * stores the pending sale in fields, then to StartSell and SellSucceeded or SellFailed. OnDisable
 * hands any equip made while open back to RuneMenu.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ShrinkScrollEdgeItems))]
public class RuneSelection : PopupItemSelection
{
	/// <summary>
	/// Set on every enable, so it points at the most recently enabled popup.
	/// </summary>
	public static RuneSelection instance;

	[SerializeField] private Text maxRunesText;
	[SerializeField] private Text currentRunesText;
	[SerializeField] private GameObject runeChangeAmountPrefab;

	[SerializeField, Header("Selected Rune")] private GameObject selectedRuneText;
	[SerializeField] private GameObject selectedRuneGroup;
	[SerializeField] private Text selectedRuneName;
	[SerializeField] private Text selectedRuneType;
	[SerializeField] private Transform selectedRune3DUIParent;
	[SerializeField] private Transform selectedRuneChangeAmountParent;
	[SerializeField] private MaskableGraphic[] selectedRuneRarityColours;

	[SerializeField, Header("Current Equipped Rune")] private GameObject equippedRuneText;
	[SerializeField] private GameObject equippedRuneGroup;
	[SerializeField] private Text equippedRuneName;
	[SerializeField] private Text equippedRuneType;
	[SerializeField] private Transform equippedRune3DUIParent;
	[SerializeField] private Transform equippedRuneChangeAmountParent;
	[SerializeField] private MaskableGraphic[] equippedRuneRarityColours;

	[SerializeField, Header("Equip Button")] private Button equipRuneButton;
	[SerializeField] private Animator equipButtonAnimator;
	[SerializeField] private CanvasGroup equipButtonCanvasGroup;
	[SerializeField] private GameObject unequipRuneButton;
	[SerializeField, Header("Sell Button")] private Text selectedRuneSellPrice;
	[SerializeField] private Button sellRuneButton;
	[SerializeField] private Animator sellButtonAnimator;
	[SerializeField] private CanvasGroup sellButtonCanvasGroup;

	[SerializeField, Header("Colour")] private Color commonFieldColour;
	[SerializeField] private Color rareFieldColour;
	[SerializeField] private Color legendaryFieldColour;
	[SerializeField] private Color mythicFieldColour;

	/// <summary>
	/// Index into RuneManager.ownedRunes and into listItems, which share ordering; -1 means nothing
	/// is selected.
	/// </summary>
	internal int selectedRuneIndex = -1;

	/// <summary>
	/// Index into RuneManager.equippedRunes that Equip, Unequip and the equipped panel all act on.
	/// </summary>
	private int runeSlotToUse;
	/// <summary>
	/// Set by EquipRune and cleared in OnDisable, so RuneMenu is refreshed once per open session.
	/// </summary>
	private bool runeEquippedThisSelect;

	private ShrinkScrollEdgeItems shrinkScrollEdgeItems;

	/// <summary>
	/// Filled by TrySell so the argument-less StartSell callback knows what to sell.
	/// </summary>
	private string sellPlayfabId;
	private Inventory.CurrencyTypes sellCurrency;
	private string sellName;
	private int sellCost;

	public void OnEnable ()
	{
		// The popup's 3D previews are hidden by OnStartDisable, so they are shown again on each
		// enable.
		instance = this;
		selectedRune3DUIParent.gameObject.SetActive(true);
		equippedRune3DUIParent.gameObject.SetActive(true);

		// The list is sized by every rune in the game, not only owned ones.
		RefreshList(RuneManager.allRunes.Count, MenuManager.instance.upgradesScreen.runesTabNotiIcon);

		maxRunesText.text = RuneManager.allRunes.Count.ToString();
		currentRunesText.text = RuneManager.ownedRunes.Count.ToString();

		RuneMenu.instance.SetRuneImagesEnabled(false);

		// Destroy is deferred to the end of the frame, so childCount does not shrink while this
		// loop runs.
		for (int cnt = 0; cnt < selectedRuneChangeAmountParent.childCount; cnt++)
		{
			Destroy(selectedRuneChangeAmountParent.GetChild(cnt).gameObject);
		}

		// Starting selection priority: the rune in this slot, then the first rune equipped in any
		// slot, then owned rune 0, else none.
		bool a_selected = false;

		// An empty string marks an empty slot.
		if (RuneManager.equippedRunes[runeSlotToUse] != string.Empty)
		{
			string instanceId = RuneManager.equippedRunes[runeSlotToUse];

			for (int cnt = 0; cnt < RuneManager.ownedRunes.Count; cnt++)
			{
				if (RuneManager.ownedRunes[cnt].instanceId == instanceId)
				{
					RuneSelected (cnt);
					a_selected = true;
					break;
				}
			}
		}

		if (!a_selected)
		{
			// Slots are scanned in order, so the lowest-numbered filled slot wins.
			for (int cnt = 0; cnt < RuneManager.equippedRunes.Length; cnt++)
			{
				string instanceId = RuneManager.equippedRunes[cnt];

				if (instanceId != string.Empty)
				{
					for (int cnt2 = 0; cnt2 < RuneManager.ownedRunes.Count; cnt2++)
					{
						if (RuneManager.ownedRunes[cnt2].instanceId == instanceId)
						{
							RuneSelected (cnt2);
							a_selected = true;
							break;
						}
					}

					if (a_selected)
					{
						break;
					}
				}
			}
		}

		if (!a_selected && RuneManager.ownedRunes.Count > 0)
		{
			a_selected = true;
			RuneSelected(0);
		}

		if (!a_selected)
		{
			// With no owned runes, -1 hides the detail panel and disables the buttons.
			RuneSelected(-1);
		}
	}

	/// <summary>
	/// Hides the popup previews and every list item's preview; each list item is cast to
	/// RuneListItem.
	/// </summary>
	public void OnStartDisable()
	{
		selectedRune3DUIParent.gameObject.SetActive(false);
		equippedRune3DUIParent.gameObject.SetActive(false);

		if(listItems != null)
		{
			for(int cnt = 0; cnt < listItems.Length; cnt++)
			{
				(listItems[cnt] as RuneListItem).rune3DUIParent.gameObject.SetActive(false);
			}
		}
	}

	public void OnDisable ()
	{
		RuneMenu.instance.SetRuneImagesEnabled(true);

		// Only runs when EquipRune was called while open, and then tells RuneMenu which slot
		// changed.
		if (runeEquippedThisSelect)
		{
			runeEquippedThisSelect = false;

			RuneMenu.instance.newlyEquippedRuneIndex = runeSlotToUse;
			RuneMenu.instance.UpdateRuneImages();
		}
	}

	public override void RefreshList(int a_listLength, NotiIconWithChildren a_parentNotiIcon)
	{
		base.RefreshList(a_listLength, a_parentNotiIcon);

		// Cached on first use; RequireComponent ensures the component exists.
		if (shrinkScrollEdgeItems == null)
		{
			shrinkScrollEdgeItems = GetComponent<ShrinkScrollEdgeItems>();
		}

		// Runs after the base class has rebuilt the items.
		shrinkScrollEdgeItems.Initialize();
	}

	public void SetRuneSlotToUse(int a_runeSlot)
	{
		runeSlotToUse = a_runeSlot;

		// An empty slot hides both the equipped panel and the selected label.
		if (RuneManager.equippedRunes[runeSlotToUse] == string.Empty)
		{
			equippedRuneGroup.SetActive(false);
			selectedRuneText.SetActive(false);
		}
		else
		{
			equippedRuneGroup.SetActive(true);
			selectedRuneText.SetActive(true);

			// Looks up the equipped rune by its instance id.
			Rune currEquippedRune = RuneManager.ownedRunesByInstanceId[RuneManager.equippedRunes[runeSlotToUse]];

			equippedRuneName.text = currEquippedRune.name;
			equippedRuneType.text = currEquippedRune.description;

			// Old preview art is cleared first so previews do not stack on repeated calls.
			Helpers.RemoveAllChildren(equippedRune3DUIParent);
			GameObject a_runeArt = Instantiate(Global.settings.runePrefab, equippedRune3DUIParent);
			a_runeArt.GetComponent<RuneArt>().UpdateArt(currEquippedRune.rarity, currEquippedRune.colourType, currEquippedRune.runeListIndex);

			// Colouring rarity field
			for (int i = 0; i < equippedRuneRarityColours.Length; i++)
			{
				equippedRuneRarityColours[i].color = GetRarityColour(currEquippedRune.rarity);
			}

			Helpers.RemoveAllChildren(equippedRuneChangeAmountParent);
			// Old stat lines are removed before the equipped rune's multipliers are listed again.
			RuneSkillDescription.AddListOfRuneSkillDescriptions(runeChangeAmountPrefab, equippedRuneChangeAmountParent, currEquippedRune.damageMult, currEquippedRune.healthMult, currEquippedRune.moveSpeedMult, currEquippedRune.attackSpeedMult, currEquippedRune.magnetMult);
		}
	}

	public void RuneSelected(int a_runeIndex)
	{
		// The previous index is kept so its list item can drop its highlight.
		int previousSelectedRuneIndex = selectedRuneIndex;
		selectedRuneIndex = a_runeIndex;
		
		// The bounds check is needed because after a sale the old index may be past the end of the
		// list.
		if(previousSelectedRuneIndex >= 0 && previousSelectedRuneIndex < RuneManager.ownedRunes.Count)
		{
			listItems[previousSelectedRuneIndex].RefreshSelected();
		}

		// Out of range, such as -1, hides the panel, shows Equip and disables both buttons.
		if(a_runeIndex < 0 || a_runeIndex >= RuneManager.ownedRunes.Count)
		{
			selectedRuneGroup.SetActive(false);
			equippedRuneText.SetActive(false);
			SetEquipOrUnequip(true);
			SetButtonsEnabled(false);
		}
		else
		{
			selectedRuneGroup.SetActive(true);
			equippedRuneText.SetActive(true);
			SetButtonsEnabled(true);
			listItems[a_runeIndex].RefreshSelected();
			// Selecting an item also presses its notification icon.
			listItems[a_runeIndex].notiIcon.ButtonPressed();

			// Despite the variable name, this is the selected rune, not the equipped one.
			Rune currEquippedRune = RuneManager.ownedRunes[a_runeIndex].rune;

			selectedRuneName.text = currEquippedRune.name;
			selectedRuneType.text = currEquippedRune.description;

			Helpers.RemoveAllChildren(selectedRune3DUIParent);
			GameObject a_runeArt = Instantiate(Global.settings.runePrefab, selectedRune3DUIParent);
			a_runeArt.GetComponent<RuneArt>().UpdateArt(currEquippedRune.rarity, currEquippedRune.colourType, currEquippedRune.runeListIndex);

			// SellSelectedRune later reads this label back for its confirmation text.
			selectedRuneSellPrice.text = currEquippedRune.sellPrice.ToString();

			bool a_isRuneEquipped = RuneManager.IsOwnedRuneAtIndexEquipped(selectedRuneIndex);

			if (a_isRuneEquipped)
			{
				// Unequip is shown only when the rune sits in this popup's slot; a rune equipped
				// in another slot still shows Equip.
				if (RuneManager.equippedRunes[runeSlotToUse] == RuneManager.ownedRunes[selectedRuneIndex].instanceId)
				{
					SetEquipOrUnequip(false);
				}
				else
				{
					SetEquipOrUnequip(true);
				}
			}
			else
			{
				SetEquipOrUnequip(true);
			}

			// Colouring rarity field
			for (int i = 0; i < selectedRuneRarityColours.Length; i++)
			{
				selectedRuneRarityColours[i].color = GetRarityColour(currEquippedRune.rarity);
			}

			Helpers.RemoveAllChildren(selectedRuneChangeAmountParent);
			RuneSkillDescription.AddListOfRuneSkillDescriptions(runeChangeAmountPrefab, selectedRuneChangeAmountParent, currEquippedRune.damageMult, currEquippedRune.healthMult, currEquippedRune.moveSpeedMult, currEquippedRune.attackSpeedMult, currEquippedRune.magnetMult);
		}
	}

	private void SetEquipOrUnequip(bool a_equip)
	{
		equipRuneButton.gameObject.SetActive(a_equip);

		unequipRuneButton.SetActive(!a_equip);
	}

	public void SetButtonsEnabled(bool a_enabled)
	{
		equipButtonAnimator.enabled = a_enabled;
		equipRuneButton.interactable = a_enabled;
		// Disabled buttons are dimmed with the shared alpha from settings.
		equipButtonCanvasGroup.alpha = a_enabled ? 1f : Global.settings.disabledButtonAlpha;

		sellButtonAnimator.enabled = a_enabled;
		sellRuneButton.interactable = a_enabled;
		sellButtonCanvasGroup.alpha = a_enabled ? 1f : Global.settings.disabledButtonAlpha;

		if (!a_enabled)
		{
			// Clearing the price keeps a stale value from showing when nothing is selected.
			selectedRuneSellPrice.text = string.Empty;
		}
	}

	public void EquipRune ()
	{
		// Relies on a valid selectedRuneIndex; SetButtonsEnabled(false) blocks the button when
		// nothing is selected.
		RuneManager.EquipRune (runeSlotToUse, RuneManager.ownedRunes [selectedRuneIndex].instanceId);

		AudioController.Play ("UI_Rune_Spawn");

		// RuneMenu is not redrawn here; OnDisable handles it through this flag.
		runeEquippedThisSelect = true;
	}

	public void UnequipRune ()
	{
		RuneManager.UnequipRune(runeSlotToUse);
		// Unlike equipping, unequipping refreshes RuneMenu at once.
		RuneMenu.instance.UpdateRuneImages();

		AudioController.Play ("UI_Select");
	}

	public Color GetRarityColour(ItemRarities a_rarity)
	{
		switch (a_rarity)
		{
			case ItemRarities.Common:
				return commonFieldColour;
			case ItemRarities.Rare:
				return rareFieldColour;
			case ItemRarities.Legendary:
				return legendaryFieldColour;
			case ItemRarities.Mythic:
				return mythicFieldColour;
		}

		// Any rarity not listed above falls back to white.
		return Color.white;
	}

	public void SellSelectedRune ()
	{
		if (selectedRuneIndex < 0)
		{
			return;
		}

		// Equipped markers are hidden while the popup is open; SellPopupRemoved restores them.
		for(int cnt = 0; cnt < listItems.Length; cnt++)
		{
			(listItems[cnt] as RuneListItem).equippedHierarchy.SetActive(false);
		}

		RuneManager.RuneInstance purchase = RuneManager.ownedRunes[selectedRuneIndex];

		// ToHtmlStringRGBA returns hex without '#', so it is prepended for the rich-text color
		// tag.
		string gemStringColour = "#" + ColorUtility.ToHtmlStringRGBA(Global.settings.textColorGem);
		string rarityStringColour = "#" + ColorUtility.ToHtmlStringRGBA(Global.GetRarityColour(purchase.rune.rarity));
		
		TrySell (purchase.instanceId, Inventory.CurrencyTypes.Gems, purchase.rune.sellPrice, "SELL RUNE?", "ARE YOU SURE YOU WANT TO SELL YOUR <color=" + rarityStringColour + ">" + purchase.rune.name + "</color> FOR <color=" + gemStringColour + ">" + selectedRuneSellPrice.text + " GEMS</color>?");
	}

	public void SellPopupRemoved()
	{
		// Marks each list item whose owned rune sits in any slot; owned-rune index and list index
		// are the same.
		for(int cnt = 0; cnt < RuneManager.equippedRunes.Length; cnt++)
		{
			for (int cnt2 = 0; cnt2 < RuneManager.ownedRunes.Count; cnt2++)
			{
				if (RuneManager.ownedRunes [cnt2].instanceId == RuneManager.equippedRunes [cnt])
				{
					(listItems [cnt2] as RuneListItem).equippedHierarchy.SetActive (true);
				}
			}
		}
	}

	protected void TrySell (string a_purchaseInstanceId, Inventory.CurrencyTypes a_currency, int a_cost, string a_popupTitle, string a_popupMessage)
	{
		sellPlayfabId = a_purchaseInstanceId;
		sellCurrency = a_currency;
		sellCost = a_cost;

		// StartSell and SellPopupRemoved are handed to the popup as its callbacks.
		PopupMessageBase.PopupInfo popupInfo = new PopupMessageBase.PopupInfo (a_popupTitle, null, a_popupMessage, "YES", PopupWindowContainer.PopupIDs.Default, StartSell, SellPopupRemoved);
		MenuManager.instance.popupController.PopupOrQueue (popupInfo, true);

		AudioController.Play ("UI_Select");
	}

	void StartSell ()
	{
		// The spinner stays up until SellSucceeded or SellFailed disables it.
		PanelManager.Instance.EnableScreen (PanelID.SpinningAnimator);
		PlayfabManager.instance.SellInventoryItem (sellCurrency, sellCost, sellPlayfabId, SellSucceeded, SellFailed);
	}

	protected virtual void SellSucceeded ()
	{
		// Checked before OnRuneSold, because after removal the index points at a different rune.
		if (RuneManager.equippedRunes [runeSlotToUse] == RuneManager.ownedRunes [selectedRuneIndex].instanceId)
		{
			equippedRuneGroup.SetActive (false);
		}

		PanelManager.Instance.DisableScreen (PanelID.SpinningAnimator);
		// The sale price is added to the local currency totals.
		Inventory.currencies.AddInternal(sellCurrency, sellCost);

		RuneManager.OnRuneSold(selectedRuneIndex);

		AudioController.Play ("UI_Rune_Sell");

		// If the last rune was sold, the selection steps back; e.g. 3 owned with index 2 leaves 2
		// owned and index 1, and selling the only rune leaves -1.
		if(selectedRuneIndex >= RuneManager.ownedRunes.Count)
		{
			selectedRuneIndex--;
		}

		// Items from the sold position onward are repopulated because later runes shift down one
		// place; Max guards against -1.
		for (int cnt = Mathf.Max(selectedRuneIndex, 0); cnt < listItems.Length; cnt++)
		{
			listItems[cnt].Populate(cnt, MenuManager.instance.upgradesScreen.runesTabNotiIcon);
		}

		RefreshList (RuneManager.allRunes.Count, MenuManager.instance.upgradesScreen.runesTabNotiIcon);

		// Re-selecting redraws the panel for the rune now at this index, or hides it when the
		// index is -1.
		RuneSelected(selectedRuneIndex);

		RuneMenu.instance.UpdateRuneImages();

		currentRunesText.text = RuneManager.ownedRunes.Count.ToString();

		// Restores the equipped markers that SellSelectedRune hid.
		SellPopupRemoved ();
	}

	void SellFailed ()
	{
		PanelManager.Instance.DisableScreen (PanelID.SpinningAnimator);

		// The OK action also calls SellPopupRemoved, so the markers come back after a failure.
		PopupMessageBase.PopupInfo popupInfo = new PopupMessageBase.PopupInfo ("SELL FAILED!", null, "THERE WAS A PROBLEM SELLING YOUR RUNE.", "OK", PopupWindowContainer.PopupIDs.SingleOption, SellPopupRemoved, null);
		MenuManager.instance.popupController.PopupOrQueue (popupInfo, true);
	}
}
