// Stand-in for Unity's UnityEngine.SceneManagement (engine, not rebuilt): scenes are builders registered
// with EngineHost.RegisterScene (build index = order registered). LoadScene takes effect at the end of the
// current frame (at once when called outside a frame): the objects not kept by DontDestroyOnLoad are
// destroyed, the builder runs, then the new objects are awakened and sceneLoaded is raised.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene : IEquatable<Scene>
    {
        internal readonly int handle;
        readonly string m_name;
        readonly int m_buildIndex;

        internal Scene(int handle, string name, int buildIndex) { this.handle = handle; m_name = name; m_buildIndex = buildIndex; }

        public string name => m_name ?? "";
        public int buildIndex => m_buildIndex;
        public bool isLoaded => handle == SceneManager.s_active.handle;
        public bool IsValid() => handle != 0;

        public GameObject[] GetRootGameObjects()
        {
            var l = new List<GameObject>();
            foreach (var go in Engine.Objects())
                if (go.transform.m_parent == null && go.m_scene == handle && !go.m_dontDestroy && !go.m_assetRoot && !go.m_destroyed) l.Add(go);
            return l.ToArray();
        }

        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
        public bool Equals(Scene o) => handle == o.handle;
        public override bool Equals(object o) => o is Scene s && s.handle == handle;
        public override int GetHashCode() => handle;
    }

    public static class SceneManager
    {
        internal static readonly List<(string name, Action build)> s_registry = new List<(string, Action)>();
        static int s_handles = 1;
        internal static Scene s_active = new Scene(1, "", -1);

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        internal static int NextHandle() => ++s_handles;
        internal static Scene SceneOf(int handle) => handle == s_active.handle ? s_active : new Scene(handle, "", -1);

        public static int sceneCountInBuildSettings => s_registry.Count;
        public static Scene GetActiveScene() => s_active;

        public static void LoadScene(string sceneName)
        {
            // Only an exact registered name matches here; Unity also accepts the scene's path.
            int i = s_registry.FindIndex(s => s.name == sceneName);
            if (i < 0) Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings");
            else Engine.RequestScene(i);
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= s_registry.Count)
                Debug.LogError($"Scene with build index {sceneBuildIndex} couldn't be loaded because it has not been added to the build settings");
            else Engine.RequestScene(sceneBuildIndex);
        }

        /// <summary>
        /// The mode is ignored, so an Additive load replaces the current scene just as Single does,
        /// and RaiseLoaded always reports Single; Unity keeps the scenes already loaded when
        /// Additive is asked for.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode) => LoadScene(sceneName);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => LoadScene(sceneBuildIndex);

        internal static void RaiseLoaded(Scene s)
        {
            try { sceneLoaded?.Invoke(s, LoadSceneMode.Single); }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal static void Reset()
        {
            s_registry.Clear();
            s_active = new Scene(NextHandle(), "", -1);
        }
    }
}
