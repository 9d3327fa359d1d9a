/*
 * A chest purchase button that colours the chest name by rarity, adds one chest of that type after
 * a successful purchase and logs an analytics event. It ignores presses while the chest reward
 * screen is scrolling and shows its own failure popup.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using PlayFab;

public class PurchaseChestButton : PurchaseWithVirtualCurrencyButton {
	public Button button;
	public ChestTypes chestType;
	
	/// <summary>
	/// Other chest types keep the base default of white.
	/// </summary>
	void Awake() {
		switch(chestType) {
		case ChestTypes.Common:
			displayNameColour = Global.settings.textColorCommonChest;
			break;
		case ChestTypes.Rare:
			displayNameColour = Global.settings.textColorRareChest;
			break;
		case ChestTypes.Epic:
			displayNameColour = Global.settings.textColorEpicChest;
			break;
		case ChestTypes.Legendary:
			displayNameColour = Global.settings.textColorLegendaryChest;
			break;
		}
	}

	protected override void PurchaseSucceeded() {
		// The base call hides the spinner and deducts the cost before the chest is added.
		base.PurchaseSucceeded();

		switch(chestType) {
		case ChestTypes.Common:
			Inventory.currencies.AddInternal(Inventory.CurrencyTypes.CommonChests, 1);
			break;
		case ChestTypes.Rare:
			Inventory.currencies.AddInternal(Inventory.CurrencyTypes.RareChests, 1);
			break;
		case ChestTypes.Epic:
			Inventory.currencies.AddInternal(Inventory.CurrencyTypes.EpicChests, 1);
			break;
		case ChestTypes.Legendary:
			Inventory.currencies.AddInternal(Inventory.CurrencyTypes.LegendaryChests, 1);
			break;
		}

		PlayfabManager.instance.LogEvent(StaticStrings.AnalyticEvents.purchasedChest, new KeyValuePair<string, object>[] {
			new KeyValuePair<string, object>(StaticStrings.AnalyticParameters.chestType, chestType.ToString())
		});
	}

	public override void Purchase() {
		// Ignores presses while the reward screen is active and still scrolling.
		if(ChestRewardScreen.instance && ChestRewardScreen.instance.gameObject.activeSelf && ChestRewardScreen.instance.scrollState != ChestRewardScreen.ScrollStates.NotScrolling) {
			return;
		}
		base.Purchase();
	}

	/// <summary>
	/// Replaces the base failure popup with one that shows the name without colour tags.
	/// </summary>
	protected override void PurchaseFailed(PlayFabError error) {
		PanelManager.Instance.DisableScreen(PanelID.SpinningAnimator);
		PopupMessageBase.PopupInfo popup = new PopupMessageBase.PopupInfo(
			"PURCHASE FAILED!",
			null,
			"THERE WAS A PROBLEM PURCHASING '" + displayName + "'.",
			buttonOkay : "OK",
			type : PopupWindowContainer.PopupIDs.SingleOption
		);
		MenuManager.instance.popupController.PopupOrQueue(popup);
	}
}
