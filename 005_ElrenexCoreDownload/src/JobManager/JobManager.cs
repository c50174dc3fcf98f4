/*
 * Schedules jobs first in, first out, with a cap on how many run at once. EnqueueJob records a job
 * and queues it. StartQueuedJobs takes jobs off the queue while slots are free and starts each
 * through RunJobAsync. Once its job has ended, RunJobAsync frees the slot, counts the outcome in
 * Statistics and starts further jobs. The queue, the job table, the running count and the
 * statistics change only under _lock, while jobs are started and cancelled outside it. Jobs are
 * never removed from the table, so lookups, duplicate checks and waits cover every job ever
 * accepted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Elrenex.Core.JobManager
{
    /// <summary>
    /// Runs queued jobs in order, at most MaxConcurrentJobs at once. Jobs start on the caller's
    /// context, so their continuations come back to it as Unity's do.
    /// </summary>
    public class JobManager : IJobManager
    {
        private readonly object _lock = new object();
        private readonly Queue<Job> _queue = new Queue<Job>();
        private readonly Dictionary<int, Job> _jobs = new Dictionary<int, Job>();
        private readonly int _defaultMaxAttempts;
        private int _maxConcurrentJobs;
        private int _running;

        public event Action<float> Progress;
        public JobStatistics Statistics { get; } = new JobStatistics();

        public JobManager(int maxConcurrentJobs, int defaultMaxAttempts = 1)
        {
            _maxConcurrentJobs = Math.Max(1, maxConcurrentJobs);
            _defaultMaxAttempts = Math.Max(1, defaultMaxAttempts);
        }

        public Job CreateJob(Func<IProgress<float>, CancellationToken, Task<object>> action, string resourceKey = null,
            string name = null, int jobClaimerId = 0, int maxAttempts = 0, TimeSpan? timeout = null)
        {
            // A maxAttempts of zero or less means the manager's default.
            return new Job(action, resourceKey, name, jobClaimerId, maxAttempts > 0 ? maxAttempts : _defaultMaxAttempts, timeout);
        }

        public int EnqueueJob(Job job, DuplicationEnqueuePolicy duplicationEnqueuePolicy = DuplicationEnqueuePolicy.Throw)
        {
            lock (_lock)
            {
                // Jobs without a key are never treated as duplicates.
                if (job.ResourceKey != null)
                {
                    // Only unfinished jobs block a new one: once the job for key "a" has ended, a
                    // new job for "a" is accepted.
                    var earlier = _jobs.Values.FirstOrDefault(j => j != job && !j.IsCompleted && j.ResourceKey == job.ResourceKey);
                    if (earlier != null)
                    {
                        if (duplicationEnqueuePolicy == DuplicationEnqueuePolicy.Throw)
                            throw new InvalidOperationException($"A job for '{job.ResourceKey}' is already queued or running.");
                        // The new job is then neither stored nor queued. Callers can tell this
                        // case apart by comparing the returned id with job.Id.
                        return earlier.Id;
                    }
                }

                _jobs[job.Id] = job;
                _queue.Enqueue(job);
                Statistics.Queued++;
            }

            // Called outside the lock because starting a job runs its action synchronously up to
            // the action's first await.
            StartQueuedJobs();
            return job.Id;
        }

        public bool TryGetJob(int jobId, out Job job)
        {
            lock (_lock)
                return _jobs.TryGetValue(jobId, out job);
        }

        public void SetMaxConcurrentJobs(int maxConcurrentJobs)
        {
            lock (_lock)
                _maxConcurrentJobs = Math.Max(1, maxConcurrentJobs);
            // Raising the limit starts queued jobs at once. Lowering it stops no running job.
            StartQueuedJobs();
        }

        /// <summary>
        /// Waits until no job is queued or running, then throws the first failure or cancellation
        /// of any job this manager was given.
        /// </summary>
        public async Task WaitForAllJobsToComplete()
        {
            while (true)
            {
                Task[] pending;
                lock (_lock)
                    pending = _jobs.Values.Where(j => !j.IsCompleted).Select(j => (Task)j.Task).ToArray();
                if (pending.Length == 0)
                    break;
                // WhenAny's task completes normally even when the inner WhenAll fails, so this
                // loop waits without throwing. Jobs added in the meantime are caught by the next
                // snapshot.
                await Task.WhenAny(Task.WhenAll(pending));
            }

            Task[] all;
            lock (_lock)
                all = _jobs.Values.Select(j => (Task)j.Task).ToArray();
            // Covers jobs from earlier batches too, so one old failure makes every later call
            // throw.
            await Task.WhenAll(all);
        }

        public void StopAll()
        {
            Job[] jobs;
            lock (_lock)
                jobs = _jobs.Values.Where(j => !j.IsCompleted).ToArray();
            foreach (var job in jobs)
                job.Cancel();
        }

        private void StartQueuedJobs()
        {
            var toStart = new List<Job>();
            lock (_lock)
            {
                // With a limit of 3, one job running and five queued, two jobs are taken.
                while (_running < _maxConcurrentJobs && _queue.Count > 0)
                {
                    toStart.Add(_queue.Dequeue());
                    _running++;
                    Statistics.Queued--;
                    Statistics.Running++;
                }
            }

            foreach (var job in toStart)
                _ = RunJobAsync(job);
        }

        private async Task RunJobAsync(Job job)
        {
            // Every job's progress goes to the manager-wide event without its job id.
            await job.RunAsync(value => Progress?.Invoke(value));
            lock (_lock)
            {
                _running--;
                Statistics.Running--;
                if (job.Task.IsCanceled)
                    Statistics.Cancelled++;
                else if (job.Task.IsFaulted)
                    Statistics.Failed++;
                else
                    Statistics.Completed++;
            }

            // The freed slot lets the next queued jobs start.
            StartQueuedJobs();
        }
    }
}
