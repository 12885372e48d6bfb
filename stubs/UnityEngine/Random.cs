// Stand-in for UnityEngine's Random (deterministic Xorshift128 generator: the same seed gives the same sequence; seeded differently at each launch, as the engine is).
namespace UnityEngine
{
    public static class Random
    {
        private static uint s_X;
        private static uint s_Y;
        private static uint s_Z;
        private static uint s_W;

        static Random()
        {
            InitState(System.Environment.TickCount);
        }

        public static void InitState(int seed)
        {
            s_X = (uint)seed;
            s_Y = s_X * 1812433253u + 1u;
            s_Z = s_Y * 1812433253u + 1u;
            s_W = s_Z * 1812433253u + 1u;
        }

        private static uint NextUInt()
        {
            uint t = s_X ^ (s_X << 11);
            s_X = s_Y;
            s_Y = s_Z;
            s_Z = s_W;
            s_W = s_W ^ (s_W >> 19) ^ t ^ (t >> 8);
            return s_W;
        }

        /// <summary>A value in [0, 1], both ends included.</summary>
        public static float value
        {
            get { return (NextUInt() & 0x7FFFFFu) / 8388607f; }
        }

        /// <summary>A value in [minInclusive, maxInclusive].</summary>
        public static float Range(float minInclusive, float maxInclusive)
        {
            float t = value;
            return minInclusive + (maxInclusive - minInclusive) * t;
        }

        /// <summary>A value in [minInclusive, maxExclusive); minInclusive when the range is empty.</summary>
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive)
            {
                uint span = (uint)((long)maxExclusive - minInclusive);
                return (int)(minInclusive + NextUInt() % span);
            }
            if (minInclusive > maxExclusive)
            {
                uint span = (uint)((long)minInclusive - maxExclusive);
                return (int)(minInclusive - NextUInt() % span);
            }
            return minInclusive;
        }
    }
}
