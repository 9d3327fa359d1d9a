using UnityEngine;

/// <summary>
/// Named colours used as inspector defaults.
/// </summary>
public static class Colors
{
	public static readonly Color Silver = new Color(0.75f, 0.75f, 0.75f, 1f);
	public static readonly Color Gold = new Color(1f, 0.843f, 0f, 1f);
	public static readonly Color Orange = new Color(1f, 0.647f, 0f, 1f);
	public static readonly Color DarkCyan = new Color(0f, 0.545f, 0.545f, 1f);
}
