// Stand-in for UnityEngine.Time: a fixed 1/60 s step per frame, so runs repeat; FixedUpdate steps follow fixedDeltaTime.
namespace UnityEngine
{
    /// <summary>
    /// realtimeSinceStartup follows the frame steps rather than the wall clock as in Unity, and
    /// timeScale takes any value, whereas Unity rejects a value outside 0 to 100.
    /// </summary>
    public static class Time
    {
        internal const double k_FrameStep = 1.0 / 60.0;
        static double s_Time, s_UnscaledTime, s_FixedTime;
        static float s_FixedDeltaTime = 0.02f;
        static bool s_InFixedStep;

        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static float time => s_InFixedStep ? fixedTime : (float)s_Time;
        public static float deltaTime => s_InFixedStep ? s_FixedDeltaTime : (float)k_FrameStep * timeScale;
        public static float unscaledTime => (float)s_UnscaledTime;
        public static float unscaledDeltaTime => (float)k_FrameStep;
        public static float realtimeSinceStartup => (float)s_UnscaledTime;
        public static float fixedTime => (float)s_FixedTime;
        public static float fixedDeltaTime { get => s_FixedDeltaTime; set => s_FixedDeltaTime = Mathf.Max(value, 0.0001f); }
        public static float fixedUnscaledDeltaTime => timeScale > 0f ? s_FixedDeltaTime / timeScale : s_FixedDeltaTime;

        internal static void NextFrame()
        {
            frameCount++;
            s_UnscaledTime += k_FrameStep;
            s_Time += k_FrameStep * timeScale;
        }

        // True while a fixed step is due before this frame's time; that step is then running.
        internal static bool NextFixedStep()
        {
            s_InFixedStep = s_FixedTime + s_FixedDeltaTime <= s_Time + 1e-9;
            if (s_InFixedStep) s_FixedTime += s_FixedDeltaTime;
            return s_InFixedStep;
        }

        internal static void Reset()
        {
            s_Time = s_UnscaledTime = s_FixedTime = 0;
            s_FixedDeltaTime = 0.02f;
            s_InFixedStep = false;
            frameCount = 0;
            timeScale = 1f;
        }
    }
}
