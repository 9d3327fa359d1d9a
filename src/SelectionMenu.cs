/*
 * Drives a two-step, currency-based purchase flow for menus that derive from this class.
 * TryPurchase stores the pending item's details in fields, then opens either a confirmation popup
 * or a cannot-afford popup. Confirming calls StartPurchase, which shows a spinner and sends the
 * purchase to PlayfabManager. PlayfabManager calls back PurchaseSucceeded or PurchaseFailed, and
 * both read the stored fields to hide the spinner and report the result. Subclasses implement
 * ItemSelected and can use ParsePlayFabDescription to fill upgrade text.
 */
using System;
using PlayFab;
using UnityEngine;
using UnityEngine.UI;

public abstract class SelectionMenu : MonoBehaviour
{
    /// <summary>
    /// These fields hold the single pending purchase between TryPurchase and the PlayFab callbacks.
    /// A later TryPurchase call overwrites them, so the callbacks report whichever item was stored
    /// last.
    /// </summary>
    private string purchasePlayfabId;
    private string purchaseItemName;
    /// <summary>
    /// This value is placed directly after "#" inside a rich-text color tag, so it is expected as
    /// bare hex digits such as "FF0000FF".
    /// </summary>
    private string purchaseColour;
    private Inventory.CurrencyTypes purchaseCurrency;
    private int purchaseCost;
    private Action onPurchaseComplete;

    public void TryPurchase(string a_purchasePlayfabId, string a_purchaseColour, string a_itemName, Inventory.CurrencyTypes a_currency, int a_cost,
                            string a_popupTitle, string a_popupMessage, Action a_onPurchaseComplete = null)
    {
        purchasePlayfabId = a_purchasePlayfabId;
        purchaseItemName = a_itemName;
        purchaseCurrency = a_currency;
        purchaseCost = a_cost;
        purchaseColour = a_purchaseColour;
        onPurchaseComplete = a_onPurchaseComplete;

        //If the player has enough of the currency, bring up the confimation dialog, otherwise
        //bring up some message saying they can't afford to purchase it
        if (Inventory.currencies.Get(purchaseCurrency) >= purchaseCost)
        {
            PopupMessageBase.PopupInfo _purchaseInfo = new PopupMessageBase.PopupInfo(a_popupTitle,
                                                                                      null,
                                                                                      a_popupMessage,
                                                                                      "YES",
                                                                                      PopupWindowContainer.PopupIDs.Default,
                                                                                      StartPurchase);

            MenuManager.instance.popupController.PopupOrQueue(_purchaseInfo);
        }
        else
        {
            string _currencyName;

            switch (a_currency)
            {
                // All four chest tiers share one generic label.
                case Inventory.CurrencyTypes.CommonChests:
                case Inventory.CurrencyTypes.RareChests:
                case Inventory.CurrencyTypes.EpicChests:
                case Inventory.CurrencyTypes.LegendaryChests:
                    _currencyName = "CHESTS";
                    break;
                case Inventory.CurrencyTypes.Gems:
                    _currencyName = "<color=#" + ColorUtility.ToHtmlStringRGBA(Global.settings.textColorGem) + ">GEMS</color>";
                    break;
                case Inventory.CurrencyTypes.PowerBlobs:
                    _currencyName = "<color=#" + ColorUtility.ToHtmlStringRGBA(Global.settings.textColorPowerGel) + ">POWER GEL</color>";
                    break;
                case Inventory.CurrencyTypes.Coins:
                    _currencyName = "<color=#" + ColorUtility.ToHtmlStringRGBA(Global.settings.textColorCoin) + ">COIN</color>";
                    break;
                default:
                    // The throw happens only on the cannot-afford path, since affordable purchases
                    // never reach this switch.
                    throw new UnityException("Unhandled currency type in SelectionMenu.TryPurchase!");
            }

            PopupMessageBase.PopupInfo _canNotAffordInfo = new PopupMessageBase.PopupInfo("PURCHASE FAILED!",
                                                                                          null,
                                                                                          "YOU DON'T HAVE ENOUGH " + _currencyName + " TO PURCHASE THIS!",
                                                                                          "OK",
                                                                                          PopupWindowContainer.PopupIDs.SingleOption);

            MenuManager.instance.popupController.PopupOrQueue(_canNotAffordInfo);
        }
    }

    /// <summary>
    /// Each concrete menu defines how selecting the item at a_index is handled.
    /// </summary>
    public abstract void ItemSelected(int a_index, bool a_forceSelect = false);


    private void StartPurchase()
    {
        PanelManager.Instance.EnableScreen(PanelID.SpinningAnimator);
        // The stored currency, cost and id are sent along with both result callbacks, and the
        // spinner stays up until one of them runs.
        PlayfabManager.instance.PurchaseItem(purchaseCurrency, purchaseCost, purchasePlayfabId, PurchaseSucceeded, PurchaseFailed);
    }

    /// <summary>
    /// Virtual so subclasses can add their own handling after a successful purchase.
    /// </summary>
    protected virtual void PurchaseSucceeded()
    {
        MenuManager _manager = MenuManager.instance;

        PanelManager.Instance.DisableScreen(PanelID.SpinningAnimator);
        // The local balance is reduced by the cost here, so later affordability checks see the
        // spent currency.
        Inventory.currencies.Subtract(purchaseCurrency, purchaseCost);
        PopupMessageBase.PopupInfo _successInfo = new PopupMessageBase.PopupInfo("PURCHASE SUCCESSFUL!",
                                                                                 null,
                                                                                 "CONGRATULATIONS, YOU PURCHASED <color=#" + purchaseColour + ">" + purchaseItemName + "</color> SUCCESSFULLY!",
                                                                                 "OK",
                                                                                 PopupWindowContainer.PopupIDs.SingleOptionWithBuyPFX,
                                                                                 onPurchaseComplete);

        _manager.popupController.PopupOrQueue(_successInfo);
    }

    /// <summary>
    /// The PlayFab error is not shown to the player, and the local currency is left unchanged.
    /// </summary>
    private void PurchaseFailed(PlayFabError a_error)
    {
        MenuManager _manager = MenuManager.instance;

        PanelManager.Instance.DisableScreen(PanelID.SpinningAnimator);
        PopupMessageBase.PopupInfo _canNotAffordInfo = new PopupMessageBase.PopupInfo("PURCHASE FAILED!",
                                                                                      null,
                                                                                      "THERE WAS A PROBLEM PURCHASING '<color=#" + purchaseColour + ">" + purchaseItemName + "</color>'.",
                                                                                      "OK",
                                                                                      PopupWindowContainer.PopupIDs.SingleOption);

        _manager.popupController.PopupOrQueue(_canNotAffordInfo);
    }

    /// <summary>
    /// Each text array is indexed by the current star count, so every array needs an entry at that
    /// index or an IndexOutOfRangeException is thrown. Every "#" in the upgrade templates is
    /// replaced with the supplied number, so "+# damage" with "5" becomes "+5 damage".
    /// </summary>
    protected void ParsePlayFabDescription(Text a_descriptionText, Text a_nextAdditionText, Text a_previousAdditionText, 
                                           string a_nextNumber, string a_previousNumber, DescriptionTextStats.DescriptionText a_strings, int a_currentStars)
    {
        a_descriptionText.text = a_strings.description[a_currentStars];
        a_nextAdditionText.text = a_strings.nextUpgradeText[a_currentStars].Replace("#", a_nextNumber);
        a_previousAdditionText.text = a_strings.currentUpgradeText[a_currentStars].Replace("#", a_previousNumber);
    }
}
