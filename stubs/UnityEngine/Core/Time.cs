// Stand-in for Unity's UnityEngine.Time, advanced by EngineLoop one frame step at a time. realtimeSinceStartup
// is the simulated unscaled clock, so runs are repeatable.
namespace UnityEngine
{
    public static class Time
    {
        internal static double s_Time, s_Unscaled, s_FixedTime;
        internal static int s_FixedSteps;
        static bool s_InFixed;
        static float s_Delta, s_UnscaledDelta;

        public static float deltaTime => s_InFixed ? fixedDeltaTime : s_Delta;
        public static float time => (float)(s_InFixed ? s_FixedTime : s_Time);
        public static float unscaledDeltaTime => s_UnscaledDelta;
        public static float unscaledTime => (float)s_Unscaled;
        public static float realtimeSinceStartup => (float)s_Unscaled;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }

        internal static void BeginFrame(float step)
        {
            frameCount++;
            s_UnscaledDelta = step;
            s_Unscaled += step;
            // No cap is applied to the step here, so a large step advances time and the fixed
            // steps by its full length; Unity limits each frame's advance by
            // Time.maximumDeltaTime.
            s_Delta = step * timeScale;
            s_Time += s_Delta;
        }

        internal static bool NextFixedStep()
        {
            if (s_FixedTime + fixedDeltaTime > s_Time + 1e-6)
            {
                return false;
            }
            s_FixedTime += fixedDeltaTime;
            s_FixedSteps++;
            s_InFixed = true;
            return true;
        }

        internal static void EndFixedStep() => s_InFixed = false;

        internal static void Reset()
        {
            s_Time = s_Unscaled = s_FixedTime = 0;
            s_FixedSteps = frameCount = 0;
            s_InFixed = false;
            s_Delta = s_UnscaledDelta = 0f;
            fixedDeltaTime = 0.02f;
            timeScale = 1f;
        }
    }
}
