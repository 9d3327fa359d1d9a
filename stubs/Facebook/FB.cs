// Stand-in for the Facebook SDK's Facebook.Unity.FB (outside SDK, not rebuilt): no Facebook here and
// nobody is signed in, so every Graph API call answers at once with an error and no texture.
namespace Facebook.Unity
{
    public static class FB
    {
        public const string notSignedInError = "No Facebook user is signed in";

        public static void API(string a_query, HttpMethod a_method, FacebookDelegate<IGraphResult> a_callback)
        {
            if (a_callback != null)
            {
                a_callback(new GraphResult(notSignedInError));
            }
        }

        class GraphResult : IGraphResult
        {
            public GraphResult(string a_error) { Error = a_error; }
            public string Error { get; private set; }
            public UnityEngine.Texture2D Texture { get { return null; } }
        }
    }
}
