// Stand-in for UnityEngine.Time (Unity engine): frame clock advanced by the host (EngineHost.RunFrame); scaled time follows timeScale.
namespace UnityEngine
{
    public class Time
    {
        private static double s_Time;
        private static double s_UnscaledTime;
        private static float s_DeltaTime;
        private static float s_UnscaledDeltaTime;
        private static float s_TimeScale = 1f;
        private static int s_FrameCount;
        private static float s_FixedDeltaTime = 0.02f;

        public static float time
        {
            get { return (float)s_Time; }
        }

        public static double timeAsDouble
        {
            get { return s_Time; }
        }

        public static float deltaTime
        {
            get { return s_DeltaTime; }
        }

        public static float unscaledTime
        {
            get { return (float)s_UnscaledTime; }
        }

        public static float unscaledDeltaTime
        {
            get { return s_UnscaledDeltaTime; }
        }

        public static float realtimeSinceStartup
        {
            // This is the sum of the deltas passed to Advance, the same value as unscaledTime, so
            // it moves only between frames; in Unity it is wall-clock time and advances within a
            // frame too.
            get { return (float)s_UnscaledTime; }
        }

        public static double realtimeSinceStartupAsDouble
        {
            get { return s_UnscaledTime; }
        }

        public static float timeScale
        {
            get { return s_TimeScale; }
            set { s_TimeScale = value < 0f ? 0f : value; }
        }

        public static int frameCount
        {
            get { return s_FrameCount; }
        }

        public static float fixedDeltaTime
        {
            get { return s_FixedDeltaTime; }
            set { s_FixedDeltaTime = value; }
        }

        internal static void Advance(float unscaledDelta)
        {
            if (unscaledDelta < 0f)
            {
                unscaledDelta = 0f;
            }
            s_FrameCount++;
            s_UnscaledDeltaTime = unscaledDelta;
            s_DeltaTime = unscaledDelta * s_TimeScale;
            s_UnscaledTime += unscaledDelta;
            s_Time += s_DeltaTime;
        }

        internal static void ResetClock()
        {
            s_Time = 0;
            s_UnscaledTime = 0;
            s_DeltaTime = 0f;
            s_UnscaledDeltaTime = 0f;
            s_TimeScale = 1f;
            s_FrameCount = 0;
            s_FixedDeltaTime = 0.02f;
        }
    }
}
