// Stand-in for Unity's UnityEngine.Resources and TextAsset (engine, not rebuilt). Load(path) gives, in
// order: a prefab registered with EngineHost; a ScriptableObject from <resourcesPath>/<path>.json when the
// file's "m_Script" names its type (filled by JsonUtility); a TextAsset from <path>.txt|.json|.csv|.tsv|
// .bytes; for art types (Sprite, Material, Texture, Texture2D, AudioClip) a blank placeholder named after
// the path; else null. Loaded assets are kept, so a path gives the same object each time.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] m_bytes;

        public TextAsset() : this("") { }
        public TextAsset(string text) { m_bytes = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { m_bytes = bytes; }

        public string text => Encoding.UTF8.GetString(m_bytes);
        public byte[] bytes => m_bytes;
        public override string ToString() => text;
    }

    public static class Resources
    {
        internal static readonly Dictionary<string, Object> s_registered = new Dictionary<string, Object>();
        static readonly Dictionary<string, List<Object>> s_loaded = new Dictionary<string, List<Object>>();
        static readonly string[] s_textExtensions = { ".txt", ".json", ".csv", ".tsv", ".bytes" };
        static readonly string[] s_artTypes = { "Sprite", "Material", "Texture", "Texture2D", "AudioClip" };

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (string.IsNullOrEmpty(path)) return null;
            Type type = systemTypeInstance ?? typeof(Object);
            if (s_registered.TryGetValue(path, out var asset) && asset)
            {
                if (type.IsInstanceOfType(asset)) return asset;
                if (asset is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
            }
            if (!s_loaded.TryGetValue(path, out var kept)) s_loaded[path] = kept = new List<Object>();
            foreach (var o in kept) if (o && type.IsInstanceOfType(o)) return o;
            var loaded = LoadFromDisk(path, type);
            if (loaded != null) kept.Add(loaded);
            return loaded;
        }

        static Object LoadFromDisk(string path, Type type)
        {
            string root = EngineHost.resourcesPath ?? "";
            string json = Path.Combine(root, path + ".json");
            if (File.Exists(json) && ScriptableFromJson(File.ReadAllText(json), path, type) is ScriptableObject so) return so;
            if (type.IsAssignableFrom(typeof(TextAsset)))
                foreach (var ext in s_textExtensions)
                {
                    string file = Path.Combine(root, path + ext);
                    if (File.Exists(file)) return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
                }
            if (type.Namespace == "UnityEngine" && Array.IndexOf(s_artTypes, type.Name) >= 0)
            {
                Type make = type.IsAbstract ? type.Assembly.GetType("UnityEngine.Texture2D") : type;
                var art = (Object)Serialized.Make(make);
                art.name = Path.GetFileName(path);
                return art;
            }
            return null;
        }

        static ScriptableObject ScriptableFromJson(string text, string path, Type wanted)
        {
            string script;
            using (var doc = JsonDocument.Parse(text))
            {
                if (doc.RootElement.ValueKind != JsonValueKind.Object || !doc.RootElement.TryGetProperty("m_Script", out var s)) return null;
                script = s.GetString();
            }
            Type t = Engine.FindType(script);
            if (t == null || !wanted.IsAssignableFrom(t)) return null;
            var so = (ScriptableObject)Serialized.New(t);
            so.name = Path.GetFileName(path);
            Serialized.FillDefaults(so);
            JsonUtility.FromJsonOverwrite(text, so);
            Engine.ScriptableCreated(so);
            return so;
        }

        /// <summary>
        /// Returns nothing and frees nothing, while Unity's returns an AsyncOperation and unloads
        /// assets nothing refers to; kept assets here stay until Reset.
        /// </summary>
        public static void UnloadUnusedAssets() { }

        internal static void Reset()
        {
            s_registered.Clear();
            s_loaded.Clear();
        }
    }
}
