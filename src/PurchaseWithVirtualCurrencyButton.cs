/*
 * Prices and buys a catalogue item with virtual currency. Start fills in the cost and name from
 * the PlayFab catalogue. Purchase builds a confirmation message, and TryPurchase checks the local
 * balance before StartPurchase can run. StartPurchase then calls the store with success and
 * failure callbacks. Subclasses override Purchase and the callbacks, and set displayNameColour for
 * the message's colour tags.
 */
using UnityEngine;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine.UI;

public class PurchaseWithVirtualCurrencyButton : MonoBehaviour {
	public string itemId;

	[SerializeField] Text costText;
	[SerializeField] Image costIcon;
	[SerializeField] Sprite coinSprite;
	[SerializeField] Sprite gemSprite;

	[SerializeField] Text displayNameText;
	/// <summary>
	/// The currency that is checked and charged. It is set separately from the price key read in
	/// UpdateDetails.
	/// </summary>
	[SerializeField] public Inventory.CurrencyTypes currency;

	protected int cost;
	protected string displayName;
	protected Color displayNameColour = Color.white;

	void Start() {
		UpdateDetails();
	}

	/// <summary>
	/// The item must be in the catalogue dictionary, or the indexer throws. A gem price takes
	/// priority over a coin price. With neither, cost is 0 and the icon is left unchanged.
	/// </summary>
	public void UpdateDetails() {
		CatalogItem item = PlayfabManager.instance.catalogueDataByItemId[itemId];
		if(item.VirtualCurrencyPrices != null && item.VirtualCurrencyPrices.ContainsKey("GE")) {
			cost = (int)item.VirtualCurrencyPrices["GE"];
			costIcon.sprite = gemSprite;
		} else if(item.VirtualCurrencyPrices != null && item.VirtualCurrencyPrices.ContainsKey("CO")) { 
			cost = (int)item.VirtualCurrencyPrices["CO"];
			costIcon.sprite = coinSprite;
		} else {
			cost = 0;
		}

		displayName = item.DisplayName;
		if(costText) {
			costText.text = cost.ToString();
		}
		if(displayNameText) {
			displayNameText.text = displayName.ToString();
		}
	}

	/// <summary>
	/// The colours are converted to hex strings for rich-text colour tags around the name and the
	/// cost.
	/// </summary>
	public virtual void Purchase() {
		string currencyColourHex;
		string coloredCurrencyText = Global.GetColouredCurrencyText(currency, out currencyColourHex);
		string displayNameColourHex = ColorUtility.ToHtmlStringRGBA(displayNameColour);
		TryPurchase(itemId, displayName, currency, cost,
			 "MAKE PURCHASE?",
			 "ARE YOU SURE YOU WANT TO PURCHASE A '<color=#" + displayNameColourHex + ">" + displayName + "</color>' FOR <color=#" + currencyColourHex + ">" + cost.ToString() + "</color> " + coloredCurrencyText + "?");
	}

	protected void TryPurchase(string purchasePlayfabId, string itemName, Inventory.CurrencyTypes currency, int cost, string popupTitle, string popupMessage) {
		// With enough currency, the confirm popup's YES button runs StartPurchase. Otherwise a
		// single-button popup names the currency that is short.
		if(Inventory.currencies.Get(currency) >= cost) {
			PopupMessageBase.PopupInfo popup = new PopupMessageBase.PopupInfo(
				popupTitle,
				null,
				popupMessage,
				"YES",
				popupOkay: StartPurchase
			);
			MenuManager.instance.popupController.PopupOrQueue(popup);
		} else {
			string currencyColourHex;
			string coloredCurrencyText = Global.GetColouredCurrencyText(currency, out currencyColourHex);
			PopupMessageBase.PopupInfo popup = new PopupMessageBase.PopupInfo(
				"PURCHASE FAILED!",
				null,
				"YOU DON'T HAVE ENOUGH " + coloredCurrencyText + " TO PURCHASE THIS!",
				buttonOkay : "OK",
				type : PopupWindowContainer.PopupIDs.SingleOption
			);
			MenuManager.instance.popupController.PopupOrQueue(popup);
		}
	}

	/// <summary>
	/// The spinner screen stays up until one of the callbacks disables it.
	/// </summary>
	void StartPurchase() {
		PanelManager.Instance.EnableScreen(PanelID.SpinningAnimator);
		PlayfabManager.instance.PurchaseItem(currency, cost, itemId, PurchaseSucceeded, PurchaseFailed);
	}

	protected virtual void PurchaseSucceeded() {
		PanelManager.Instance.DisableScreen(PanelID.SpinningAnimator);
		// The local balance is reduced only after the store confirms the purchase.
		Inventory.currencies.Subtract(currency, cost);
	}

	protected virtual void PurchaseFailed(PlayFabError error) {
		PanelManager.Instance.DisableScreen(PanelID.SpinningAnimator);
		string displayNameColourHex = ColorUtility.ToHtmlStringRGBA(displayNameColour);
		PopupMessageBase.PopupInfo popup = new PopupMessageBase.PopupInfo(
			"PURCHASE FAILED!",
			null,
			"THERE WAS A PROBLEM PURCHASING '<color=#" + displayNameColourHex + ">" + displayName + "</color>'.",
			buttonOkay : "OK",
			type : PopupWindowContainer.PopupIDs.SingleOption
		);
		MenuManager.instance.popupController.PopupOrQueue(popup);
	}
}
