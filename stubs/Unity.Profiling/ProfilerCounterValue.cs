// Stand-in for Unity.Profiling's ProfilerCounterValue<T>: keeps the last value written (no profiler behind it).
namespace Unity.Profiling
{
    public readonly struct ProfilerCounterValue<T> where T : unmanaged
    {
        private readonly T[] m_Value;

        /// <summary>
        /// The name is ignored and the value lives only in this one-element array, while Unity
        /// registers the counter with the Profiler under that name.
        /// </summary>
        public ProfilerCounterValue(string name) { m_Value = new T[1]; }
        public ProfilerCounterValue(ProfilerCategory category, string name, ProfilerMarkerDataUnit dataUnit) { m_Value = new T[1]; }
        public ProfilerCounterValue(ProfilerCategory category, string name, ProfilerMarkerDataUnit dataUnit, ProfilerCounterOptions counterOptions) { m_Value = new T[1]; }

        public T Value
        {
            get => m_Value != null ? m_Value[0] : default;
            set { if (m_Value != null) m_Value[0] = value; }
        }
    }
}
