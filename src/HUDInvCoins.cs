/*
 * Binds the shared currency label logic to the coin balance.
 */
using UnityEngine;

public class HUDInvCoins : HUDInvCurrency 
{
	protected override Inventory.CurrencyTypes currencyType
	{
		get
		{
			return Inventory.CurrencyTypes.Coins;
		}
	}
}
