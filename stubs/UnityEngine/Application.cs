// Stand-in for Unity's UnityEngine.Application (engine, not rebuilt): the cache path under a per-process
// folder in the system temp directory, and the platform.
using System;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// Reports a fixed Linux player that is always playing; OpenURL and CaptureScreenshot ignore
    /// their arguments and do nothing, where Unity opens the address or saves an image.
    /// </summary>
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }

    public static class Application
    {
        static readonly string s_root = Path.Combine(Path.GetTempPath(), "engine-" + Environment.ProcessId);

        static string Folder(string name)
        {
            string p = Path.Combine(s_root, name);
            Directory.CreateDirectory(p);
            return p;
        }

        public static string temporaryCachePath => Folder("cache");
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static bool isMobilePlatform => false;
        public static string version { get; set; } = "1.0";
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }

        public static void OpenURL(string url) { }
        public static void CaptureScreenshot(string filename) { }
        public static void CaptureScreenshot(string filename, int superSize) { }
    }
}
