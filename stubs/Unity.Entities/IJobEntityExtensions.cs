// Stand-in for the scheduling methods Unity generates for IJobEntity: every variant runs the job at once.
using Unity.Jobs;

namespace Unity.Entities
{
    public static class IJobEntityExtensions
    {
        /// <summary>
        /// Every overload ignores dependsOn and runs the job before returning, so the handle that
        /// comes back is default and depends on nothing, unlike Unity, which queues the job behind
        /// dependsOn.
        /// </summary>
        public static JobHandle ScheduleParallel<T>(this T job, EntityQuery query, JobHandle dependsOn) where T : struct, IJobEntity { JobEntityRunner.Run(job, query); return default; }
        public static JobHandle ScheduleParallel<T>(this T job, JobHandle dependsOn) where T : struct, IJobEntity { JobEntityRunner.Run(job, null); return default; }
        public static void ScheduleParallel<T>(this T job) where T : struct, IJobEntity => JobEntityRunner.Run(job, null);
        public static void ScheduleParallel<T>(this T job, EntityQuery query) where T : struct, IJobEntity => JobEntityRunner.Run(job, query);
        public static JobHandle Schedule<T>(this T job, EntityQuery query, JobHandle dependsOn) where T : struct, IJobEntity { JobEntityRunner.Run(job, query); return default; }
        public static JobHandle Schedule<T>(this T job, JobHandle dependsOn) where T : struct, IJobEntity { JobEntityRunner.Run(job, null); return default; }
        public static void Schedule<T>(this T job) where T : struct, IJobEntity => JobEntityRunner.Run(job, null);
        public static void Run<T>(this T job) where T : struct, IJobEntity => JobEntityRunner.Run(job, null);
        public static void Run<T>(this T job, EntityQuery query) where T : struct, IJobEntity => JobEntityRunner.Run(job, query);
    }
}
