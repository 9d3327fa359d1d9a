/*
 * Drives one shop entry for a catalogue item, in one of two modes set by isByGems. In gem mode,
 * Start reads a gem price and a coin reward. PurchaseByGem then checks the local balance, shows a
 * confirmation popup, and on YES calls PlayfabManager.PurchaseItem; success subtracts the cost and
 * adds the reward locally. In real-money mode, Start reads a gem reward and takes the price text
 * from Yodo1SdkManager's product list; PurchaseByRM pays through that SDK, and purchaseResult adds
 * the gems. cost and Reward are set in Start, so the purchase methods rely on Start having run
 * first.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using PlayFab.ClientModels;
using PlayFab;

#pragma warning disable 0162

public class RestorePurchases : MonoBehaviour
{
	
	[SerializeField]
	private string m_itemId;

	[SerializeField]
	private Text m_txtPrice;

	[SerializeField]
	private Text m_txtReward;
	
	private CatalogItem item;

	[SerializeField]
	protected Inventory.CurrencyTypes currency;

	/// <summary>
	/// Set only in gem mode, so it stays 0 in real-money mode.
	/// </summary>
	protected int cost = 0;
	protected int Reward = 0;
	[SerializeField]
	private bool isByGems = true;
	[SerializeField]
	protected Inventory.CurrencyTypes RewardCurrency = Inventory.CurrencyTypes.Coins;

    protected Color displayNameColour = Color.white;

	// Use this for initialization
	void Start()
	{
		if (isByGems)
		{
			setDetailGems();
		}
		else
		{
			setDetailRm();
		}
	}
	private void setDetailGems()
	{
		// The dictionary indexer throws KeyNotFoundException if m_itemId is not in the catalogue,
		// so the catalogue must be loaded before Start runs. The "GE" price is shown as gems and
		// the "CO" bundle amount as coins.
		item = PlayfabManager.instance.catalogueDataByItemId[m_itemId];

		cost = (int)item.VirtualCurrencyPrices["GE"];
		Reward = (int)item.Bundle.BundledVirtualCurrencies ["CO"];

		m_txtPrice.text = cost + "  GEMS";
		m_txtReward.text=Reward+"  COINS";

	}

	private void setDetailRm()
	{
		item = PlayfabManager.instance.catalogueDataByItemId[m_itemId];

		Reward=(int)item.Bundle.BundledVirtualCurrencies["GE"];

		m_txtReward.text=Reward+"  GEMS";



		// If the product is missing, the price text keeps whatever it held before, and only a log
		// line is written.
		if(Yodo1SdkManager.Instance.yodo1ProductsList.ContainsKey(m_itemId))
		{
			m_txtPrice.text="$ "+Yodo1SdkManager.Instance.yodo1ProductsList[m_itemId].Price;
		}
		else
		{
			Debug.Log(m_itemId+" is not in the list");
		}

	}


	/// <summary>
	/// The message uses rich-text colour tags. The price currency comes from the currency field,
	/// and the reward is always described as coins.
	/// </summary>
	public virtual void PurchaseByGem()
    {
	    string currencyColour;
	    string currencyName = Global.GetColouredCurrencyText(currency, out currencyColour);

		string displayNameColourString = "#" + ColorUtility.ToHtmlStringRGBA(displayNameColour);
		TryPurchase(m_itemId, Reward.ToString () + "  COIN", currency, cost, "MAKE PURCHASE?", "ARE YOU SURE YOU WANT TO PURCHASE  '<color=" + displayNameColourString + ">" + Reward.ToString () + "  COINS</color>' FOR <color=#" + currencyColour + ">" + cost + "</color> " + currencyName + "?");
    }

    protected void TryPurchase(string a_purchasePlayfabId, string a_itemName, Inventory.CurrencyTypes a_currency, int a_cost, string a_popupTitle, string a_popupMessage)
    {
        // Affordability is checked against the local balance. StartPurchase is passed as the YES
        // action, so nothing is bought until the player confirms.
        if (Inventory.currencies.Get(a_currency) >= a_cost)
        {
            PopupMessageBase.PopupInfo purchasePopup = new PopupMessageBase.PopupInfo(
                a_popupTitle,
                null,
                a_popupMessage,
                "YES", PopupWindowContainer.PopupIDs.Default,
                StartPurchase);
            MenuManager.instance.popupController.PopupOrQueue(purchasePopup, true);
        }
        else
        {
            string currencyColour;
            string currencyName = Global.GetColouredCurrencyText(a_currency, out currencyColour);

            PopupMessageBase.PopupInfo notEnoughCurrencyPopup = new PopupMessageBase.PopupInfo(
                "PURCHASE FAILED!",
                null,
                "YOU DON'T HAVE ENOUGH " + currencyName + " TO PURCHASE THIS!",
                "OK", PopupWindowContainer.PopupIDs.SingleOption);
            MenuManager.instance.popupController.PopupOrQueue(notEnoughCurrencyPopup, true);
        }
    }

    private void StartPurchase()
    {
        // The spinner shown here is hidden again in both PurchaseSucceeded and PurchaseFailed.
        PanelManager.Instance.EnableScreen(PanelID.SpinningAnimator);
	    PlayfabManager.instance.PurchaseItem(currency, cost, m_itemId, PurchaseSucceeded, PurchaseFailed);
    }

    protected virtual void PurchaseSucceeded()
    {
        // Local currencies change only after the server reports success. The reward is added
        // silently and its UI is then refreshed explicitly.
        PanelManager.Instance.DisableScreen(PanelID.SpinningAnimator);

        //Subtract the cost of the item...
        Inventory.currencies.Subtract(currency, cost);
        //...and grant the item
        Inventory.currencies.AddInternalSilent(RewardCurrency, Reward);
        Inventory.currencies.UpdateUI(RewardCurrency);

        //Analytics
        switch (RewardCurrency)
        {
            case Inventory.CurrencyTypes.Coins:
                PlayfabManager.instance.LogEvent(StaticStrings.AnalyticEvents.purchasedCoins,
                    new KeyValuePair<string, object>(StaticStrings.AnalyticParameters.currencyAmount, Reward));
                break;
            case Inventory.CurrencyTypes.PowerBlobs:
                PlayfabManager.instance.LogEvent(StaticStrings.AnalyticEvents.purchasedPowerGel,
                    new KeyValuePair<string, object>(StaticStrings.AnalyticParameters.currencyAmount, Reward));
                break;
        }
    }

    protected virtual void PurchaseFailed(PlayFabError a_error)
    {
        PanelManager.Instance.DisableScreen(PanelID.SpinningAnimator);

        string displayNameColourString = "#" + ColorUtility.ToHtmlStringRGBA(displayNameColour);
        PopupMessageBase.PopupInfo purchaseFailedPopup = new PopupMessageBase.PopupInfo(
            "PURCHASE FAILED!",
            null,
            "THERE WAS A PROBLEM PURCHASING '<color=" + displayNameColourString + ">" + Reward.ToString() + "  COIN</color>'.",
            "OK", PopupWindowContainer.PopupIDs.SingleOption);
        MenuManager.instance.popupController.PopupOrQueue(purchaseFailedPopup, true);
    }

	/// <summary>
	/// No balance check and no spinner are used here; the SDK callback alone decides the outcome.
	/// </summary>
	public void PurchaseByRM()
	{
		Yodo1SdkManager.Instance.Pay(m_itemId,purchaseResult);
	}

	public void purchaseResult(bool mes, string productID)
	{
		if(mes)
		{
			Debug.Log(" purchase success");
			// Reward is added as gems whatever RewardCurrency is set to, and the product id
			// reported by the callback is what gets logged.
			Inventory.currencies.AddSilent(Inventory.CurrencyTypes.Gems, Reward);
			Inventory.currencies.UpdateUI(Inventory.CurrencyTypes.Gems);

			PlayfabManager.instance.LogEvent(StaticStrings.AnalyticEvents.purchasedIAP,
				new KeyValuePair<string, object>(StaticStrings.AnalyticParameters.productId, productID));
		}
		else
		{
		Debug.Log(" purchase fail");
		
			PopupMessageBase.PopupInfo purchaseFailedPopup = new PopupMessageBase.PopupInfo(
			"PURCHASE FAILED!",
			null,
			"PURCHASE FAILED!",
			"OK", PopupWindowContainer.PopupIDs.SingleOption);
			MenuManager.instance.popupController.PopupOrQueue(purchaseFailedPopup, true);
		}
	}
}
