// Stand-in for UnityEngine's Time (headless): a simulated clock advanced by a fixed step each frame.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        private static readonly Stopwatch s_RealClock = Stopwatch.StartNew();

        /// <summary>Seconds the clock advances per frame (a setting; default 0.02, the same as fixedDeltaTime).</summary>
        public static float FrameStep { get; set; } = 0.02f;

        public static float time { get; private set; }

        public static float deltaTime { get; private set; }

        public static float unscaledTime { get; private set; }

        public static float fixedTime { get; private set; }

        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static int frameCount { get; private set; }

        public static float realtimeSinceStartup
        {
            get { return (float)s_RealClock.Elapsed.TotalSeconds; }
        }

        internal static void BeginFrame()
        {
            frameCount++;
            deltaTime = FrameStep;
            time += FrameStep;
            unscaledTime += FrameStep;
            while (fixedTime + fixedDeltaTime <= time + 1e-5f)
            {
                fixedTime += fixedDeltaTime;
            }
        }

        internal static void ResetClock()
        {
            frameCount = 0;
            time = 0f;
            deltaTime = 0f;
            unscaledTime = 0f;
            fixedTime = 0f;
        }
    }
}
