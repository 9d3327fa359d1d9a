// Placeholder: the builder is being written.
public static class MatchScenes
{
    public static void Register() { }
}
