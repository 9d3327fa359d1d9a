// Host-only API of the engine stand-in (not Unity's): what Unity's player does around the scripts.
// Registers scenes and prefabs, runs frames and resets the world between tests.
using System;
using System.IO;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineHost
    {
        public static float frameDeltaTime = 1f / 30f;

        public static string resourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");

        public static Action<LogType, string> logHandler = (type, message) =>
            Console.WriteLine(type == LogType.Log ? message : $"[{type}] {message}");

        public static event Action Resetting;

        public static void RegisterScene(string name, Action build) => SceneManager.s_registry.Add((name, build));

        // Resources.Load(name) returns it; the object becomes an asset (no messages, kept across scene loads)
        public static void RegisterPrefab(string name, GameObject prefab)
        {
            var root = prefab.transform.root.gameObject;
            if (!root.m_assetRoot)
            {
                bool was = root.IsLive;
                root.m_assetRoot = true;
                Engine.LiveChanged(root, was);
            }
            Resources.s_registered[name] = prefab;
        }

        // a root object held as an asset and registered under its name; it and everything put under it
        // get no messages until instantiated
        public static GameObject CreatePrefab(string name)
        {
            var go = new GameObject(name) { m_assetRoot = true };
            Resources.s_registered[name] = go;
            return go;
        }

        public static void Step() => Engine.Step();

        public static void RunFrames(int frames)
        {
            for (int i = 0; i < frames; i++) Engine.Step();
        }

        // runs frames until the game clock has advanced by `seconds` (the unscaled clock while timeScale is 0)
        public static void RunSeconds(float seconds) => RunUntil(() => false, seconds);

        public static bool RunUntil(Func<bool> condition, float maxSeconds)
        {
            double start = Engine.s_time, startUnscaled = Engine.s_unscaledTime;
            while (!condition())
            {
                double elapsed = Engine.s_timeScale > 0f ? Engine.s_time - start : Engine.s_unscaledTime - startUnscaled;
                if (elapsed >= maxSeconds - 1e-6) return false;
                Engine.Step();
            }
            return true;
        }

        public static void Reset() => Engine.Reset();

        internal static void RaiseResetting()
        {
            try { Resetting?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }
}
