/*
 * Maps the chest type chosen in the inspector to its inventory currency, so the shared label logic
 * shows that chest count.
 */
using UnityEngine;

public class HUDInvChests : HUDInvCurrency 
{
	public ChestTypes chestType;

	protected override Inventory.CurrencyTypes currencyType
    {
        get
        {
			switch(chestType)
			{
			case ChestTypes.Common:
				return Inventory.CurrencyTypes.CommonChests;
			case ChestTypes.Rare:
				return Inventory.CurrencyTypes.RareChests;
			case ChestTypes.Epic:
				return Inventory.CurrencyTypes.EpicChests;
			case ChestTypes.Legendary:
				return Inventory.CurrencyTypes.LegendaryChests;
			}
			
			// Reached only for a chest type outside the four mapped cases.
			throw new UnityException("Unhandled chest type!");
        }
    }
}
