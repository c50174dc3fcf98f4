// Stand-in for UnityEngine.QualitySettings: the quality values the code sets, kept in memory.
namespace UnityEngine
{
    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }
}
