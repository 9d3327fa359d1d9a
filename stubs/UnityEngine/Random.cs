// Stand-in for Unity's UnityEngine.Random (engine, not rebuilt): a seedable xorshift128 generator.
using System;

namespace UnityEngine
{
    public static class Random
    {
        struct State { internal uint s0, s1, s2, s3; }

        static State Seeded(int seed)
        {
            // each word from the one before, as a linear congruential step, so any seed gives a usable state
            uint a = (uint)seed, b = a * 1812433253u + 1u, c = b * 1812433253u + 1u, d = c * 1812433253u + 1u;
            return new State { s0 = a, s1 = b, s2 = c, s3 = d == 0 && a == 0 ? 1u : d };
        }

        static int s_seed = Environment.TickCount;
        static State s_state = Seeded(s_seed);

        public static void InitState(int seed) { s_seed = seed; s_state = Seeded(seed); }
        public static int seed { get => s_seed; set => InitState(value); }

        static uint Next()
        {
            uint t = s_state.s0 ^ (s_state.s0 << 11);
            s_state.s0 = s_state.s1; s_state.s1 = s_state.s2; s_state.s2 = s_state.s3;
            s_state.s3 = s_state.s3 ^ (s_state.s3 >> 19) ^ t ^ (t >> 8);
            return s_state.s3;
        }

        // 0..1 inclusive
        public static float value => (Next() & 0x7FFFFF) / 8388607f;

        public static float Range(float min, float max) => min + (max - min) * value;

        // max exclusive (returns min when max <= min)
        public static int Range(int min, int max) => max <= min ? min : min + (int)(Next() % (uint)(max - min));

        public static Vector2 insideUnitCircle
        {
            get
            {
                float a = Range(0f, 2f * Mathf.PI), r = MathF.Sqrt(value);
                return new Vector2(MathF.Cos(a) * r, MathF.Sin(a) * r);
            }
        }
    }
}
