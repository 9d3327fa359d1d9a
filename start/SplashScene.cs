// Placeholder: the builder is being written.
public static class SplashScene
{
    public static void Register() { }
}
