// Stand-in for Unity.Jobs' IJobForExtensions: every index is executed in order on the calling thread.
namespace Unity.Jobs
{
    public static class IJobForExtensions
    {
        /// <summary>
        /// Runs every index at once on the calling thread and returns a default handle, ignoring
        /// dependency. Unity instead queues the job for worker threads once dependency is done.
        /// </summary>
        public static JobHandle Schedule<T>(this T jobData, int arrayLength, JobHandle dependency) where T : struct, IJobFor
        {
            Run(jobData, arrayLength);
            return default;
        }

        public static JobHandle ScheduleParallel<T>(this T jobData, int arrayLength, int innerloopBatchCount, JobHandle dependency) where T : struct, IJobFor
        {
            Run(jobData, arrayLength);
            return default;
        }

        public static void Run<T>(this T jobData, int arrayLength) where T : struct, IJobFor
        {
            for (int i = 0; i < arrayLength; i++) jobData.Execute(i);
        }
    }
}
