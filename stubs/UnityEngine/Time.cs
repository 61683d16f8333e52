// Stand-in for UnityEngine.Time: the clock the player loop advances.
namespace UnityEngine
{
    public static class Time
    {
        static float _deltaTime;
        internal static bool inFixedTimeStep;

        public static float time { get; private set; }
        public static float deltaTime => inFixedTimeStep ? fixedDeltaTime : _deltaTime;
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static float timeSinceLevelLoad { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedTime { get; internal set; }
        public static int frameCount { get; private set; }

        internal static void BeginFrame(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            realtimeSinceStartup += dt;
            // The scaled step is taken as given, unlike Unity, which caps deltaTime at
            // Time.maximumDeltaTime after a long frame.
            _deltaTime = dt * timeScale;
            time += _deltaTime;
            timeSinceLevelLoad += _deltaTime;
        }

        internal static void Reset()
        {
            time = unscaledTime = unscaledDeltaTime = realtimeSinceStartup = timeSinceLevelLoad = fixedTime = _deltaTime = 0f;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
            frameCount = 0;
            inFixedTimeStep = false;
        }
    }
}
