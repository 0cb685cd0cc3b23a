// Stand-in for part of the game engine (UnityEngine): frame time (a fixed frame step set by the host loop).
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>
        /// The clock starts when this class's statics are initialized, so realtimeSinceStartup
        /// counts from then rather than from application start as in Unity.
        /// </summary>
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static float s_time, s_delta, s_fixedTime, s_nextFixed, s_unscaledTime, s_unscaledDelta, s_levelLoad;
        static bool s_inFixed;

        public static float timeScale { get; set; } = 1f;

        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float maximumDeltaTime { get; set; } = 1f / 3f;

        public static int frameCount { get; private set; }

        public static float time => s_inFixed ? s_fixedTime : s_time;

        public static float deltaTime => s_inFixed ? fixedDeltaTime : s_delta;

        /// <summary>
        /// This is just the last frame's scaled delta with no smoothing, unlike Unity's smoothed
        /// value.
        /// </summary>
        public static float smoothDeltaTime => s_delta;

        public static float unscaledTime => s_unscaledTime;

        public static float unscaledDeltaTime => s_unscaledDelta;

        public static float fixedTime => s_fixedTime;

        public static float fixedUnscaledDeltaTime => fixedDeltaTime;

        public static bool inFixedTimeStep => s_inFixed;

        public static float timeSinceLevelLoad => time - s_levelLoad;

        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;

        internal static void BeginFrame(float step)
        {
            frameCount++;
            s_unscaledDelta = step;
            s_unscaledTime += step;
            s_delta = Mathf.Min(step, maximumDeltaTime) * timeScale;
            s_time += s_delta;
        }

        internal static bool BeginFixed()
        {
            if (fixedDeltaTime <= 0f || s_nextFixed > s_time + 1e-5f)
            {
                s_inFixed = false;
                return false;
            }
            s_fixedTime = s_nextFixed;
            s_nextFixed += fixedDeltaTime;
            s_inFixed = true;
            return true;
        }

        internal static void EndFixed() => s_inFixed = false;

        internal static void LevelLoaded() => s_levelLoad = s_time;

        internal static void Reset()
        {
            s_time = s_delta = s_fixedTime = s_nextFixed = s_unscaledTime = s_unscaledDelta = s_levelLoad = 0f;
            s_inFixed = false;
            frameCount = 0;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
            maximumDeltaTime = 1f / 3f;
        }
    }
}
