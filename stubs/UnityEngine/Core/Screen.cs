// Stand-in for the Unity engine: Screen, SystemInfo and QualitySettings of the fixed 1280x720 device the engine loop plays.
namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get { return 1280; } }

        public static int height { get { return 720; } }
    }

    public static class SystemInfo
    {
        public static string deviceModel { get { return "Linux stand-in device"; } }

        public static string deviceUniqueIdentifier { get { return "standin-" + System.Environment.MachineName.ToLowerInvariant(); } }

        public static string operatingSystem { get { return System.Runtime.InteropServices.RuntimeInformation.OSDescription; } }

        public static int systemMemorySize { get { return (int)(System.GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
    }

    public static class QualitySettings
    {
        public static int maximumLODLevel { get; set; }

        public static int qualityLevel { get; private set; } = 2;

        public static void SetQualityLevel(int index) { qualityLevel = index; }

        /// <summary>
        /// applyExpensiveChanges is ignored in this stub; in Unity it decides whether costly
        /// changes such as anti-aliasing are applied.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) { qualityLevel = index; }
    }
}
