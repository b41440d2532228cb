// Stand-in for Unity's Time, written for this project: a fixed step of 0.02 s a frame, scaled by
// timeScale; unscaled time and the frame count.
namespace UnityEngine
{
    /// <summary>
    /// Game time advances 0.02 * timeScale a frame; FixedUpdate runs once per 0.02 s of game time
    /// (so not at all while timeScale is 0) and sees deltaTime = fixedDeltaTime.
    /// </summary>
    public static class Time
    {
        private const double Step = 0.02;
        internal static double mTime;
        internal static double mUnscaledTime;
        private static double mFixedTime;
        private static bool mInFixedStep;

        public static float time => (float)mTime;

        public static float deltaTime => mInFixedStep ? fixedDeltaTime : (float)(Step * timeScale);

        public static float fixedDeltaTime => (float)Step;

        public static float unscaledTime => (float)mUnscaledTime;

        public static float timeScale { get; set; } = 1;

        public static int frameCount { get; private set; }

        internal static void Advance()
        {
            frameCount++;
            mTime += Step * timeScale;
            mUnscaledTime += Step;
        }

        /// <summary>
        /// True (and inside the step) while a fixed step of game time is due this frame.
        /// </summary>
        internal static bool NextFixedStep()
        {
            mInFixedStep = mFixedTime + Step <= mTime + 1e-9;
            if (mInFixedStep)
            {
                mFixedTime += Step;
            }
            return mInFixedStep;
        }
    }
}
