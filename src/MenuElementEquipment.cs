/*
 * Turns an unlock entry into an equipment menu element. It finds or builds the catalog item, picks
 * a rarity colour from the item class, reads a gem or coin price and derives one of three states.
 * The state decides which of the cost text, lock icon, hidden view and visible view are shown, and
 * whether the element can be bought.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MenuElementEquipment : MenuElement {
    public enum States {
        Unlocked,
        LockedCurrency,
        LockedChest,
    }

    [Header("Equipment specific")]
    [SerializeField] Text costText = null;
    [SerializeField] Text hiddenText = null;
    [SerializeField] NotiIconWithCatalogItem notiIcon = null;
    [SerializeField] GameObject hiddenHierarchy = null;
    [SerializeField] GameObject visibleHierarchy = null;
    ItemRarities rarity;

    public States state { get; private set; }

    public override bool IsUnlocked() {
        return true;
    }

    public override bool CanBePurchased() {
        return state == States.LockedCurrency;
    }

    internal override void SetSelected(bool a_selected) {
        base.SetSelected(a_selected);
        // When deselected, the cost text goes back to the rarity colour.
        costText.color = a_selected ? textColorSelected : GetDefaultFgColor();
    }

    public override Color GetDefaultFgColor() {
        return Global.GetRarityColour(rarity);
    }

    public void Populate(SelectionMenu a_parentMenu, NotiIconWithChildren a_parentNotiIcon, int a_listIndex, SelectionMenuEquipment.EquipmentTypes a_equipmentType, UnlockableBase a_unlockInfo) {
        if (a_listIndex == 0) {
            // we want to generate a fake standard item if index is 0 as the server doesn't send this back due to it being free
            playFabItem = new PlayFab.ClientModels.CatalogItem();
            playFabItem.ItemId = a_unlockInfo.id;
            // The display name is the id text after the first '_', e.g. "abc_def" gives "def";
            // with no '_', IndexOf returns -1 and the whole id is used.
            playFabItem.DisplayName = a_unlockInfo.id.Substring(a_unlockInfo.id.IndexOf('_') + 1);
            playFabItem.ItemClass = "common";
            playFabItem.VirtualCurrencyPrices = new Dictionary<string, uint>();
            playFabItem.VirtualCurrencyPrices.Add("GE", 0);
        }
        else {
    		string gsId = a_unlockInfo.id;
    		playFabItem = PlayfabManager.instance.GetCatalogItem(gsId);
            // Only catalog items get a notification icon; the item built for index 0 has none.
            notiIcon.Init(a_parentNotiIcon, gsId);
        }
        // On a missing catalog item the method stops before setting the parent menu, index or
        // state.
        if (playFabItem == null) {
			Debug.LogError("No playfab item for item: " + a_unlockInfo.id);
            return;
        }

		parentMenu = a_parentMenu;
        listIndex = a_listIndex;
        nameText.text = playFabItem.DisplayName;
        // Item classes other than rare, legendary and mythic, including a null class, count as
        // Common.
        switch (playFabItem.ItemClass) {
            case ("rare"):
                rarity = ItemRarities.Rare;
                break;
            case ("legendary"):
                rarity = ItemRarities.Legendary;
                break;
            case ("mythic"):
                rarity = ItemRarities.Mythic;
                break;
            default:
                rarity = ItemRarities.Common;
                break;
        }

        // A gem price is checked before a coin price; with neither, both costs are zeroed.
        if (playFabItem.VirtualCurrencyPrices != null && playFabItem.VirtualCurrencyPrices.ContainsKey("GE")) {
            gemCost = (int)playFabItem.VirtualCurrencyPrices["GE"];
        }
        else if (playFabItem.VirtualCurrencyPrices != null && playFabItem.VirtualCurrencyPrices.ContainsKey("CO")) {
            coinCost = (int)playFabItem.VirtualCurrencyPrices["CO"];
        }
        else {
            gemCost = 0;
            coinCost = 0;
        }
        // The larger of the two costs is shown, e.g. gems 0 and coins 250 show 250.
        costText.text = Mathf.Max(gemCost, coinCost).ToString();
        RefreshState();
        SetEquippedAndSelected(false);
    }

    void RefreshState() {
        // Index 0 is always unlocked; otherwise ownership comes from the local inventory. A
        // non-zero price makes the item purchasable, and a free item that isn't owned is treated
        // as chest-only and drawn hidden.
        if (listIndex == 0 || PlayfabManager.instance.GetInventoryItem(playFabItem.ItemId) != null) {
            state = States.Unlocked;
        }
        else if (gemCost != 0 || coinCost != 0) {
            state = States.LockedCurrency;
        }
        else {
            state = States.LockedChest;
            hiddenText.color = GetDefaultFgColor();
        }
        costText.gameObject.SetActive(state == States.LockedCurrency);
        lockedIcon.gameObject.SetActive(state == States.LockedCurrency);
        hiddenHierarchy.SetActive(state == States.LockedChest);
        visibleHierarchy.SetActive(!(state == States.LockedChest));
    }

    internal void SetPurchased() {
        // Adding the item to the local inventory is what makes the following RefreshState report
        // Unlocked.
        PlayfabManager.instance.AddInventoryItem(playFabItem);

        RefreshState();
        OnSelected();
    }
}
