// Stand-in for Unity's UnityEngine.AnimationCurve and Keyframe (engine, not rebuilt): a curve of keys,
// evaluated as cubic Hermite segments from the keys' tangents, clamped outside its first and last key.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Evaluates curves without key weights or wrap modes: unlike Unity, a Keyframe here has no
    /// inWeight, outWeight or weightedMode, and the curve has no preWrapMode or postWrapMode, so
    /// weighted keys act as plain Hermite and the curve cannot loop or ping-pong.
    /// </summary>
    [Serializable]
    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;

        public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = outTangent = 0f; }
        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] Keyframe[] m_Keys;

        public AnimationCurve(params Keyframe[] keys) { m_Keys = Sorted(keys ?? new Keyframe[0]); }
        public AnimationCurve() : this(new Keyframe[0]) { }

        static Keyframe[] Sorted(Keyframe[] k)
        {
            var a = (Keyframe[])k.Clone();
            Array.Sort(a, (x, y) => x.time.CompareTo(y.time));
            return a;
        }

        public int length => m_Keys.Length;
        public Keyframe this[int index] => m_Keys[index];

        public float Evaluate(float t)
        {
            var k = m_Keys;
            if (k == null || k.Length == 0) return 0f;
            if (t <= k[0].time) return k[0].value;
            if (t >= k[^1].time) return k[^1].value;
            int i = 0;
            while (t > k[i + 1].time) i++;
            Keyframe a = k[i], b = k[i + 1];
            float dt = b.time - a.time;
            if (dt <= 0f) return b.value;
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
            float s = (t - a.time) / dt, s2 = s * s, s3 = s2 * s;
            return (2f * s3 - 3f * s2 + 1f) * a.value + (s3 - 2f * s2 + s) * dt * a.outTangent
                 + (-2f * s3 + 3f * s2) * b.value + (s3 - s2) * dt * b.inTangent;
        }
    }
}
