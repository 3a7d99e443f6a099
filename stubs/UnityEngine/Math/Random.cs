// Stand-in for the Unity engine: Random.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Unity's Random also has InitState, insideUnitSphere, insideUnitCircle, onUnitSphere,
    /// rotationUniform and ColorHSV, which this stub lacks. Here Init, which seeds the generator,
    /// is private, so callers can reseed only by assigning state.
    /// </summary>
    public static class Random
    {
        [Serializable]
        public struct State
        {
            internal uint s0, s1, s2, s3;
        }

        static State s = Init(Environment.TickCount);
        static readonly object gate = new object();
        static int currentSeed;

        static State Init(int seed)
        {
            currentSeed = seed;
            var st = new State();
            st.s0 = (uint)seed;
            st.s1 = st.s0 * 1812433253u + 1u;
            st.s2 = st.s1 * 1812433253u + 1u;
            st.s3 = st.s2 * 1812433253u + 1u;
            return st;
        }

        static uint Next()
        {
            lock (gate)
            {
                uint t = s.s0 ^ (s.s0 << 11);
                s.s0 = s.s1; s.s1 = s.s2; s.s2 = s.s3;
                s.s3 = s.s3 ^ (s.s3 >> 19) ^ t ^ (t >> 8);
                return s.s3;
            }
        }

        public static State state { get { lock (gate) return s; } set { lock (gate) s = value; } }

        public static float value => (Next() & 0x7FFFFFu) / 8388607f;

        public static float Range(float minInclusive, float maxInclusive)
        {
            float t = value;
            return minInclusive * (1f - t) + maxInclusive * t;
        }

        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive) return (int)(minInclusive + Next() % (uint)((long)maxExclusive - minInclusive));
            if (minInclusive > maxExclusive) return (int)(minInclusive - Next() % (uint)((long)minInclusive - maxExclusive));
            return minInclusive;
        }

        public static Quaternion rotation
        {
            get
            {
                float u1 = value, u2 = value * Mathf.PI * 2f, u3 = value * Mathf.PI * 2f;
                float a = Mathf.Sqrt(1f - u1), b = Mathf.Sqrt(u1);
                return new Quaternion(a * Mathf.Sin(u2), a * Mathf.Cos(u2), b * Mathf.Sin(u3), b * Mathf.Cos(u3));
            }
        }

    }
}
