using UnityEngine;

/// <summary>
/// Binds the shared currency label logic to the gem balance.
/// </summary>
public class HUDInvGems : HUDInvCurrency 
{
	protected override Inventory.CurrencyTypes currencyType
	{
		get
		{
			return Inventory.CurrencyTypes.Gems;
		}
	}
}
