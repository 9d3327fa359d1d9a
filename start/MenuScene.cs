// Placeholder: the builder is being written.
public static class MenuScene
{
    public static void Register() { }
}
