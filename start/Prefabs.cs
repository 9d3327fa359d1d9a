// Placeholder: the builder is being written.
public static class Prefabs
{
    public static void Register() { }
}
