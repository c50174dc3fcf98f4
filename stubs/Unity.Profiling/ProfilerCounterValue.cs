// Stand-in for Unity.Profiling's ProfilerCounterValue<T>: keeps the last value written (no profiler behind it).
namespace Unity.Profiling
{
    public struct ProfilerCounterValue<T> where T : unmanaged
    {
        public ProfilerCounterValue(string name) { Value = default; }
        public ProfilerCounterValue(ProfilerCategory category, string name, ProfilerMarkerDataUnit dataUnit) { Value = default; }
        public ProfilerCounterValue(ProfilerCategory category, string name, ProfilerMarkerDataUnit dataUnit, ProfilerCounterOptions counterOptions) { Value = default; }
        public T Value { get; set; }
    }
}
