// Stand-in for Unity's UnityEngine.Time (engine, not rebuilt): the clock, driven by the frame loop
// (EngineHost.Step advances it by EngineHost.frameDeltaTime x timeScale); inside FixedUpdate deltaTime and
// time are the fixed step's, as in Unity.
namespace UnityEngine
{
    public static class Time
    {
        public static float time => (float)(Engine.s_inFixed ? Engine.s_fixedTime : Engine.s_time);
        public static float deltaTime => Engine.s_inFixed ? Engine.s_fixedDeltaTime : Engine.s_deltaTime;
        public static float unscaledTime => (float)Engine.s_unscaledTime;
        public static float unscaledDeltaTime => Engine.s_unscaledDeltaTime;
        public static float fixedTime => (float)Engine.s_fixedTime;
        public static float fixedUnscaledDeltaTime => Engine.s_fixedDeltaTime;
        public static float fixedDeltaTime { get => Engine.s_fixedDeltaTime; set => Engine.s_fixedDeltaTime = value > 0f ? value : Engine.s_fixedDeltaTime; }
        public static float realtimeSinceStartup => (float)Engine.s_realtime;
        public static int frameCount => (int)Engine.s_frame;
        public static float smoothDeltaTime => Engine.s_deltaTime;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static float timeScale
        {
            get => Engine.s_timeScale;
            set => Engine.s_timeScale = value < 0f ? 0f : value;
        }
    }
}
