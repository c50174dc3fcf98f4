// Stand-in for Unity.Profiling's ProfilerCategory: named categories only.
namespace Unity.Profiling
{
    public readonly struct ProfilerCategory
    {
        /// <summary>
        /// Holds only a name, unlike Unity's numeric category id.
        /// </summary>
        private readonly string m_Name;
        public ProfilerCategory(string name) { m_Name = name; }
        public string Name => m_Name;
        public static ProfilerCategory Render => new ProfilerCategory("Render");
        public static ProfilerCategory Scripts => new ProfilerCategory("Scripts");
        public static ProfilerCategory Memory => new ProfilerCategory("Memory");
        public static ProfilerCategory Internal => new ProfilerCategory("Internal");
    }
}
