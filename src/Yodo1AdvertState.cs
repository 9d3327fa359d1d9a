/// <summary>
/// Outcome of an advert shown through Yodo1SdkManager.
/// </summary>
public enum Yodo1AdvertState
{
	SUCCESSFUL,
	FAIL,
	NOADVERT
}
