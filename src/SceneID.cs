/// <summary>
/// Scene names passed to SceneManager.LoadScene.
/// </summary>
public static class SceneID
{
	public const string S_0_SPLASH_SCREEN = "Splash";
}
