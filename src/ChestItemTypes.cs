/// <summary>
/// Five kinds of chest item: power gel, equipment, rune, gems or coins.
/// </summary>
public enum ChestItemTypes
{
	PowerGel,
	Equipment,
	Rune,
	Gems,
	Coins
}
