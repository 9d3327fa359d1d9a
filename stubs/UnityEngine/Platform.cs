// Stand-in for Unity's device and platform classes (engine, not rebuilt): Screen, SystemInfo, Input, WWW
// and the Android bridge hold values and do nothing. Input answers only what the host set through its
// Set* methods (not Unity's API); a press set between frames is "down" during the next frame.
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public static class Screen
    {
        static Screen()
        {
            EngineHost.Resetting += () =>
            {
                width = 1920;
                height = 1080;
                sleepTimeout = SleepTimeout.SystemSetting;
            };
        }

        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        /// <summary>
        /// In this stub this echoes the game's own width and height. In windowed mode Unity reports
        /// the desktop's resolution and also carries a refresh rate.
        /// </summary>
        public static Resolution currentResolution { get { return new Resolution { width = width, height = height }; } }

        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate = 0)
        {
            // fullscreen and preferredRefreshRate are ignored, and the new size shows at once.
            // Unity applies a resolution switch only when the current frame has finished.
            Screen.width = width;
            Screen.height = height;
        }
    }

    public enum DeviceType { Unknown, Handheld, Console, Desktop }

    public static class SystemInfo
    {
        public static DeviceType deviceType { get; set; } = DeviceType.Handheld;
        public static string deviceModel { get; set; } = "Stand-in device";
        public static string deviceName { get; set; } = "Stand-in";
        public static string operatingSystem { get; set; } = RuntimeInformation.OSDescription;
        public static string processorType { get; set; } = RuntimeInformation.ProcessArchitecture.ToString();
        public static int systemMemorySize { get; set; } = 2048;
        public static int graphicsMemorySize { get; set; } = 512;
        public static int graphicsDeviceID { get; set; }
        public static string graphicsDeviceName { get; set; } = "None";
        public static string graphicsDeviceVendor { get; set; } = "None";
        public static int graphicsDeviceVendorID { get; set; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Return = 13, Escape = 27, Space = 32,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        // Per button or key: held now, and the frame in which it went down / up.
        private class State { public bool held; public int downFrame = -1, upFrame = -1; }

        private static readonly Dictionary<object, State> s_States = new Dictionary<object, State>();
        private static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
        private static Touch[] s_Touches = new Touch[0];

        static Input()
        {
            EngineHost.Resetting += () =>
            {
                s_States.Clear();
                s_Axes.Clear();
                s_Touches = new Touch[0];
                mousePosition = Vector3.zero;
                multiTouchEnabled = true;
            };
        }

        public static bool multiTouchEnabled { get; set; } = true;
        public static Vector3 mousePosition { get; set; }
        public static int touchCount { get { return s_Touches.Length; } }
        public static Touch GetTouch(int index) { return s_Touches[index]; }

        public static bool GetMouseButton(int button) { return Held(button); }
        public static bool GetMouseButtonDown(int button) { return Down(button); }
        public static bool GetMouseButtonUp(int button) { return Up(button); }
        public static bool GetKeyDown(KeyCode key) { return Down(key); }

        public static float GetAxis(string axisName)
        {
            float value;
            // An axis the host never set answers 0 here, where Unity throws an ArgumentException
            // saying the axis is not set up.
            return s_Axes.TryGetValue(axisName, out value) ? value : 0f;
        }

        // Host: press or release a mouse button (0 left, 1 right, 2 middle).
        public static void SetMouseButton(int button, bool pressed) { Set(button, pressed); }

        // Host: press or release a key.
        public static void SetKey(KeyCode key, bool pressed) { Set(key, pressed); }

        // Host: the value GetAxis(axisName) answers (-1..1).
        public static void SetAxis(string axisName, float value) { s_Axes[axisName] = value; }

        // Host: the touches on the screen now.
        public static void SetTouches(params Touch[] touches) { s_Touches = touches == null ? new Touch[0] : (Touch[])touches.Clone(); }

        private static void Set(object id, bool pressed)
        {
            State state;
            if (!s_States.TryGetValue(id, out state))
                s_States[id] = state = new State();
            if (state.held == pressed)
                return;
            state.held = pressed;
            if (pressed)
                state.downFrame = Time.frameCount + 1;
            else
                state.upFrame = Time.frameCount + 1;
        }

        private static bool Held(object id) { State s; return s_States.TryGetValue(id, out s) && s.held; }
        private static bool Down(object id) { State s; return s_States.TryGetValue(id, out s) && s.downFrame == Time.frameCount; }
        private static bool Up(object id) { State s; return s_States.TryGetValue(id, out s) && s.upFrame == Time.frameCount; }
    }

    // The Android bridge with no Java behind it: a call answers its result type's empty value (a fresh
    // AndroidJavaObject, an empty string, else the default).
    public class AndroidJavaObject
    {
        public AndroidJavaObject(string className, params object[] args) { }

        public T Call<T>(string methodName, params object[] args) { return Answer<T>(); }

        protected T Answer<T>()
        {
            if (typeof(T) == typeof(AndroidJavaObject))
                return (T)(object)new AndroidJavaObject("java.lang.Object");
            if (typeof(T) == typeof(string))
                return (T)(object)"";
            return default;
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }

        public T CallStatic<T>(string methodName, params object[] args) { return Answer<T>(); }
    }
}
