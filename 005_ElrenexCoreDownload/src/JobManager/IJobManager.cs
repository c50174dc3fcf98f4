using System;
using System.Threading;
using System.Threading.Tasks;

namespace Elrenex.Core.JobManager
{
    public interface IJobManager
    {
        /// <summary>
        /// Raised with every progress value any job reports.
        /// </summary>
        event Action<float> Progress;
        JobStatistics Statistics { get; }
        Job CreateJob(Func<IProgress<float>, CancellationToken, Task<object>> action, string resourceKey = null,
            string name = null, int jobClaimerId = 0, int maxAttempts = 0, TimeSpan? timeout = null);
        /// <summary>
        /// Returns the id of the job that will run: the given one, or with RequestedFirst the earlier
        /// job holding the same resource key.
        /// </summary>
        int EnqueueJob(Job job, DuplicationEnqueuePolicy duplicationEnqueuePolicy = DuplicationEnqueuePolicy.Throw);
        bool TryGetJob(int jobId, out Job job);
        void SetMaxConcurrentJobs(int maxConcurrentJobs);
        Task WaitForAllJobsToComplete();
        void StopAll();
    }
}
