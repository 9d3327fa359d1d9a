// Stand-in for Unity's audio (engine, not rebuilt): clips and mixers hold values; nothing sounds.
// An AudioMixer keeps the exposed parameters the game sets.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; set; }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> m_Parameters = new Dictionary<string, float>();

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
    }
}
