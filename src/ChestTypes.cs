/// <summary>
/// Values 0..2 are the chest carousel positions, and the table columns store these integers.
/// </summary>
public enum ChestTypes
{
	Common,
	Rare,
	Epic,
	Legendary,
	Free
}
