// Stand-in for Unity's Random (a global xorshift128 generator whose state can be saved and restored).
using System;

namespace UnityEngine
{
    public static class Random
    {
        /// <summary>
        /// The generator's whole state. Restoring a saved state replays the same sequence.
        /// </summary>
        [Serializable]
        public struct State
        {
            [SerializeField]
            private int s0;
            [SerializeField]
            private int s1;
            [SerializeField]
            private int s2;
            [SerializeField]
            private int s3;

            internal State(uint a, uint b, uint c, uint d)
            {
                s0 = (int)a;
                s1 = (int)b;
                s2 = (int)c;
                s3 = (int)d;
            }

            internal uint S0 => (uint)s0;
            internal uint S1 => (uint)s1;
            internal uint S2 => (uint)s2;
            internal uint S3 => (uint)s3;
        }

        private static uint _s0;
        private static uint _s1;
        private static uint _s2;
        private static uint _s3;

        static Random()
        {
            // The engine starts from an arbitrary seed; InitState makes a run reproducible.
            InitState(Environment.TickCount ^ (int)DateTime.Now.Ticks);
        }

        public static State state
        {
            get => new State(_s0, _s1, _s2, _s3);
            set
            {
                _s0 = value.S0;
                _s1 = value.S1;
                _s2 = value.S2;
                _s3 = value.S3;
            }
        }

        /// <summary>
        /// Seeds the generator: the same seed always gives the same sequence.
        /// </summary>
        public static void InitState(int seed)
        {
            _s0 = (uint)seed;
            _s1 = _s0 * 1812433253u + 1u;
            _s2 = _s1 * 1812433253u + 1u;
            _s3 = _s2 * 1812433253u + 1u;
        }

        /// <summary>
        /// A float in [0, 1], both ends included.
        /// </summary>
        public static float value => (NextUInt() & 0x7FFFFFu) / 8388607f;

        /// <summary>
        /// A float between min and max, both included.
        /// </summary>
        public static float Range(float minInclusive, float maxInclusive)
        {
            float t = value;
            return minInclusive * (1f - t) + maxInclusive * t;
        }

        /// <summary>
        /// An int from min up to but not including max; min itself when the two are equal. When
        /// min is greater than max the result lies in (max, min].
        /// </summary>
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive)
            {
                uint span = (uint)((long)maxExclusive - minInclusive);
                return (int)(minInclusive + (long)(NextUInt() % span));
            }
            if (minInclusive > maxExclusive)
            {
                uint span = (uint)((long)minInclusive - maxExclusive);
                return (int)(minInclusive - (long)(NextUInt() % span));
            }
            return minInclusive;
        }

        /// <summary>
        /// A point inside or on the circle of radius 1, spread evenly over its area.
        /// </summary>
        public static Vector2 insideUnitCircle
        {
            get
            {
                float angle = value * 2f * Mathf.PI;
                float radius = (float)Math.Sqrt(value);
                return new Vector2(radius * (float)Math.Cos(angle), radius * (float)Math.Sin(angle));
            }
        }

        private static uint NextUInt()
        {
            uint t = _s0 ^ (_s0 << 11);
            _s0 = _s1;
            _s1 = _s2;
            _s2 = _s3;
            _s3 = _s3 ^ (_s3 >> 19) ^ t ^ (t >> 8);
            return _s3;
        }
    }
}
