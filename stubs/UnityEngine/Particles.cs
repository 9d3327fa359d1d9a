// Stand-in for Unity's ParticleSystem (engine, not rebuilt): holds its module settings and its play
// state; no particle is simulated. A system plays from the start (play on awake) until Stop or Pause,
// and is alive while it plays.
namespace UnityEngine
{
    /// <summary>
    /// Module settings and a play flag live on the system; main and emission return views that
    /// write through to it, and Play, Pause, Stop and IsAlive reach its child systems too when
    /// withChildren is set.
    /// </summary>
    public class ParticleSystem : Component
    {
        [System.Serializable]
        public struct MinMaxGradient
        {
            public Color colorMin, colorMax;
            public MinMaxGradient(Color min, Color max) { colorMin = min; colorMax = max; }
        }

        [System.Serializable]
        public struct MinMaxCurve
        {
            public float constant;
            public MinMaxCurve(float constant) { this.constant = constant; }
        }

        // Modules are views on their system, as in Unity: setting a copy's property sets the system's.
        public struct MainModule
        {
            private readonly ParticleSystem m_System;
            internal MainModule(ParticleSystem system) { m_System = system; }
            public MinMaxGradient startColor { get { return m_System.m_StartColor; } set { m_System.m_StartColor = value; } }
            public MinMaxCurve gravityModifier { get { return m_System.m_GravityModifier; } set { m_System.m_GravityModifier = value; } }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem m_System;
            internal EmissionModule(ParticleSystem system) { m_System = system; }
            public bool enabled { get { return m_System.m_EmissionEnabled; } set { m_System.m_EmissionEnabled = value; } }
        }

        [SerializeField] private MinMaxGradient m_StartColor = new MinMaxGradient(Color.white, Color.white);
        [SerializeField] private MinMaxCurve m_GravityModifier;
        [SerializeField] private bool m_EmissionEnabled = true;
        [System.NonSerialized] private bool m_Playing = true;

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }
        public bool isPlaying { get { return m_Playing; } }

        public void Play(bool withChildren = true) { SetPlaying(withChildren, true); }
        public void Pause(bool withChildren = true) { SetPlaying(withChildren, false); }
        public void Stop(bool withChildren = true) { SetPlaying(withChildren, false); }

        /// <summary>
        /// Here a system is alive exactly while its flag says it plays, so Stop makes it dead at
        /// once; in Unity it stays alive until its remaining particles die.
        /// </summary>
        public bool IsAlive(bool withChildren = true)
        {
            foreach (ParticleSystem system in Systems(withChildren))
                if (system.m_Playing)
                    return true;
            return false;
        }

        private void SetPlaying(bool withChildren, bool playing)
        {
            foreach (ParticleSystem system in Systems(withChildren))
                system.m_Playing = playing;
        }

        private ParticleSystem[] Systems(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        }
    }

    public class ParticleSystemRenderer : Renderer { }
}
