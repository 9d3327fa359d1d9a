// Stand-in for the Facebook SDK's Facebook.Unity.IGraphResult and FacebookDelegate (outside SDK, not
// rebuilt): the answer to a Graph API call.
namespace Facebook.Unity
{
    public delegate void FacebookDelegate<T>(T a_result);

    public interface IGraphResult
    {
        string Error { get; }
        UnityEngine.Texture2D Texture { get; }
    }
}
