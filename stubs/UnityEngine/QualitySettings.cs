// Stand-in for UnityEngine.QualitySettings: values only.
namespace UnityEngine
{
    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
        public static int antiAliasing { get; set; }
        public static float lodBias { get; set; } = 1f;
        public static int maximumLODLevel { get; set; }
        public static float shadowDistance { get; set; } = 150f;
        public static int pixelLightCount { get; set; } = 4;
        public static string[] names { get; } = { "Low", "Medium", "High" };
        static int s_Level = 2;
        public static int GetQualityLevel() => s_Level;
        /// <summary>
        /// Only stores the index; Unity also applies that level's settings.
        /// </summary>
        public static void SetQualityLevel(int index) => s_Level = index;
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) => s_Level = index;
    }
}
