// Stand-in for UnityEngine.Time: frame time kept by the stand-in's frame loop (EngineLoop).
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        internal static readonly Stopwatch s_Clock = Stopwatch.StartNew();
        internal static float s_Time, s_DeltaTime, s_UnscaledTime, s_UnscaledDeltaTime, s_FixedTime, s_FixedUnscaledTime, s_LevelLoadTime;
        internal static int s_FrameCount;
        internal static bool s_InFixedStep;
        static float s_TimeScale = 1f;

        public static float time => s_InFixedStep ? s_FixedTime : s_Time;
        public static double timeAsDouble => time;
        public static float deltaTime => s_InFixedStep ? fixedDeltaTime : s_DeltaTime;
        public static float unscaledTime => s_UnscaledTime;
        public static double unscaledTimeAsDouble => s_UnscaledTime;
        public static float unscaledDeltaTime => s_UnscaledDeltaTime;
        /// <summary>
        /// The raw frame delta, where Unity smooths it over frames.
        /// </summary>
        public static float smoothDeltaTime => s_DeltaTime;
        public static float fixedTime => s_FixedTime;
        public static double fixedTimeAsDouble => s_FixedTime;
        public static float fixedUnscaledTime => s_FixedUnscaledTime;
        public static float fixedUnscaledDeltaTime => fixedDeltaTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static float timeScale { get => s_TimeScale; set => s_TimeScale = value < 0 ? 0 : value; }
        public static int frameCount => s_FrameCount;
        public static int renderedFrameCount => s_FrameCount;
        public static float realtimeSinceStartup => (float)s_Clock.Elapsed.TotalSeconds;
        public static double realtimeSinceStartupAsDouble => s_Clock.Elapsed.TotalSeconds;
        public static float timeSinceLevelLoad => s_Time - s_LevelLoadTime;
        public static double timeSinceLevelLoadAsDouble => timeSinceLevelLoad;
        public static bool inFixedTimeStep => s_InFixedStep;
        public static int captureFramerate { get; set; }
        public static float captureDeltaTime { get; set; }

        internal static void Reset()
        {
            s_Time = s_DeltaTime = s_UnscaledTime = s_UnscaledDeltaTime = s_FixedTime = s_FixedUnscaledTime = s_LevelLoadTime = 0f;
            s_FrameCount = 0;
            s_InFixedStep = false;
            s_TimeScale = 1f;
            fixedDeltaTime = 0.02f;
        }
    }
}
