// Stand-in for Unity's audio (engine, not rebuilt): clips and mixers hold values; nothing sounds.
// An AudioMixer keeps the exposed parameters the game sets.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private Dictionary<string, float> m_Parameters = new Dictionary<string, float>();

        // The snapshot last transitioned to (the stand-in's record, for a host to read).
        public AudioMixerSnapshot activeSnapshot { get; internal set; }

        public bool SetFloat(string name, float value)
        {
            m_Parameters[name] = value;
            return true;
        }

        // False (value 0) for a parameter never set.
        public bool GetFloat(string name, out float value)
        {
            return m_Parameters.TryGetValue(name, out value);
        }
    }

    public class AudioMixerSnapshot : Object
    {
        public AudioMixer audioMixer;

        public void TransitionTo(float timeToReach)
        {
            if (audioMixer != null)
                audioMixer.activeSnapshot = this;
        }
    }
}
