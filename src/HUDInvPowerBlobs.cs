using UnityEngine;

/// <summary>
/// Binds the shared currency label logic to the power blob balance.
/// </summary>
public class HUDInvPowerBlobs : HUDInvCurrency 
{
	protected override Inventory.CurrencyTypes currencyType
	{
		get
		{
			return Inventory.CurrencyTypes.PowerBlobs;
		}
	}
}
