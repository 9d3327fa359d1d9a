// Stand-in for the Facebook SDK's Facebook.Unity.HttpMethod (outside SDK, not rebuilt).
namespace Facebook.Unity
{
    public enum HttpMethod
    {
        GET,
    }
}
