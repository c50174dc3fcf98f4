// Stand-in for Unity.Jobs' JobHandle: jobs run inline when scheduled, so every handle is already complete.
namespace Unity.Jobs
{
    public struct JobHandle
    {
        public bool IsCompleted => true;
        public void Complete() { }
        public static void ScheduleBatchedJobs() { }
        public static void CompleteAll(ref JobHandle a, ref JobHandle b) { }
        public static JobHandle CombineDependencies(JobHandle a, JobHandle b) => default;
        public static JobHandle CombineDependencies(JobHandle a, JobHandle b, JobHandle c) => default;
        public static bool CheckFenceIsDependencyOrDidSyncFence(JobHandle a, JobHandle b) => true;
    }
}
