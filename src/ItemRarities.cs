/// <summary>
/// Parsed from the catalogue ItemClass by name.
/// </summary>
public enum ItemRarities
{
	Common,
	Rare,
	Legendary,
	Mythic
}
