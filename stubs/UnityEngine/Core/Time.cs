// Stand-in for the Unity engine: Time, advanced by the engine loop by a fixed 1/30 s each frame, scaled by timeScale.
namespace UnityEngine
{
    public static class Time
    {
        public const float FrameLength = 1f / 30f;

        public static float timeScale { get; set; } = 1f;
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static int frameCount { get; internal set; }

        internal static void Advance()
        {
            frameCount++;
            deltaTime = FrameLength * timeScale;
            time += deltaTime;
            unscaledTime += FrameLength;
        }

        internal static void Reset()
        {
            timeScale = 1f;
            deltaTime = time = unscaledTime = 0f;
            frameCount = 0;
        }
    }
}
