public class MetaSystem
{
	private const string saveDataExistsKey = "SaveDataExists";

	/// <summary>
	/// First-run setup happens once per save; the flag is written only after the starting values
	/// are set.
	/// </summary>
	public static void Load()
	{
		if(PlayfabPrefs.GetInt(saveDataExistsKey, 0) == 0) // No point going through the Playfab Save method if it doesn't exist
		{
			SetFirstTimeValues();
			PlayfabPrefs.SetInt(saveDataExistsKey, 1, true);
		}
	}

	private static void SetFirstTimeValues()
	{
		PlayerProfile.SetFirstTimeValues();
	}
}
