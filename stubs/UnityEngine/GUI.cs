// Stand-in for Unity's immediate-mode GUI (engine, not rebuilt): GUI, GUISkin, GUIStyle and GUIContent
// hold values; nothing is drawn and OnGUI is never called.
namespace UnityEngine
{
    public class GUIContent
    {
        public string text;
        public GUIContent(string text) { this.text = text; }
    }

    public class GUIStyle
    {
        public int fontSize = 14;
        public float lineHeight => fontSize * 1.4f;

        // one line height per line of the text (no wrapping is measured)
        public float CalcHeight(GUIContent content, float width) => lineHeight * ((content?.text ?? "").Split('\n').Length);
    }

    public class GUISkin
    {
        public GUIStyle label = new GUIStyle();
    }

    public static class GUI
    {
        public static Color color = Color.white;
        public static GUISkin skin = new GUISkin();

        public static void Label(Rect position, string text) { }
    }
}
