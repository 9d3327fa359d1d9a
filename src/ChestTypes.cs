/// <summary>
/// Values 0..2 are the chest carousel positions (it wraps modulo 3), and the table columns store
/// these integers. Rare comes after them: the chest screen counts no rare chests, so the carousel
/// never shows them.
/// </summary>
public enum ChestTypes
{
	Common,
	Epic,
	Legendary,
	Rare,
	Free
}
