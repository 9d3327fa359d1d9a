/*
 * Builds one rune's stats from a tab-split table row plus its catalog entry. Name, description and
 * rarity come from the PlayFab catalog item found by the row's ItemId. Each percent column becomes
 * a multiplier of 1 plus percent/100. PlayfabManager's catalog must be loaded before construction.
 */
using UnityEngine;

public class Rune
{
	private enum CSVColumns
	{
		ItemId,
		RuneColour,
		DamagePercent,
		HealthPercent,
		MoveSpeedPercent,
		AttackSpeedPercent,
		MagnetPercent,
		SellPrice
	}

	public string itemId;
	public string colourType;
	public float damageMult;
	public float healthMult; 
	public float moveSpeedMult; 
	public float attackSpeedMult; 
	public float magnetMult; 
	public int sellPrice;
	public string name;
	public string description;
	public ItemRarities rarity;
	public int runeListIndex;

	//For owned runes
	public string instanceId;

    public Rune( string[] a_csvData, int a_runeListIndex )
	{
		// CSVColumns order decides which index each field reads, so the table's columns must stay
		// in this order.
		itemId = a_csvData[(int)CSVColumns.ItemId];

        // get the rune item from the catalog
        PlayFab.ClientModels.CatalogItem runeItem = PlayfabManager.instance.GetCatalogItem(itemId);
        name = runeItem.DisplayName;
        description = runeItem.Description;
        rarity = Helpers.ParseEnum<ItemRarities>(runeItem.ItemClass);

		colourType = a_csvData[(int)CSVColumns.RuneColour];
		Helpers.ReadFloat(a_csvData, (int)CSVColumns.DamagePercent, out damageMult);
		// For example, 15 becomes 1.15, -10 becomes 0.9, and 0 leaves the stat at 1.
		damageMult = 1f + (damageMult * 0.01f); //First percentage is a percentage change to the other, so ignore it and convert the new percentage from return value to mult
		Helpers.ReadFloat(a_csvData, (int)CSVColumns.HealthPercent, out healthMult);
		healthMult = 1f + (healthMult * 0.01f); 
		Helpers.ReadFloat(a_csvData, (int)CSVColumns.MoveSpeedPercent, out moveSpeedMult);
		moveSpeedMult = 1f + (moveSpeedMult * 0.01f); 
		Helpers.ReadFloat(a_csvData, (int)CSVColumns.AttackSpeedPercent, out attackSpeedMult);
		attackSpeedMult = 1f + (attackSpeedMult * 0.01f); 
		Helpers.ReadFloat(a_csvData, (int)CSVColumns.MagnetPercent, out magnetMult);
		magnetMult = 1f + (magnetMult * 0.01f); 
		Helpers.ReadInt(a_csvData, (int)CSVColumns.SellPrice, out sellPrice);

		// Stores the position passed by the caller, not anything read from the row.
		runeListIndex = a_runeListIndex;
	}
}
