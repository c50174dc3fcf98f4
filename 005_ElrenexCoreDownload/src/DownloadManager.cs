/*
 * Turns typed download requests into jobs of an IJobManager and reports their course through
 * events keyed by job id. Enqueue picks the factory registered for the request's compile-time
 * type, builds a job whose action makes a new handler and runs it, and queues the job. Only a job
 * that was really queued gets ReportEndAsync, which raises the end events once the job's task
 * settles. The other members pass through to the job manager or read its job table.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Elrenex.Core.Download.Request;
using Elrenex.Core.Download.RequestHandler;
using Elrenex.Core.JobManager;

namespace Elrenex.Core.Download
{
    /// <summary>
    /// Queues download requests as jobs of the job manager; each job gets a fresh handler from the
    /// factory registered for its request type. Events carry the job id that Enqueue returned.
    /// </summary>
    public class DownloadManager : IDownloadManager
    {
        private readonly IJobManager _jobManager;
        /// <summary>
        /// Keyed by the generic argument, not by the request's runtime type. Registering a type
        /// again replaces its factory.
        /// </summary>
        private readonly Dictionary<Type, Func<object>> _handlerFactories = new Dictionary<Type, Func<object>>();

        public event Action<int> DownloadStarted;
        public event Action<int, float> DownloadProgressChanged;
        public event Action<int, bool, string> DownloadCompleted;
        public event Action<int, string, string> DownloadFailed;

        public JobStatistics Statistics => _jobManager.Statistics;

        public DownloadManager(IJobManager jobManager)
        {
            _jobManager = jobManager ?? throw new ArgumentNullException(nameof(jobManager));
        }

        public void RegisterRequestHandlerFactory<TRequest>(Func<DownloadRequestHandler<TRequest>> handlerFactory) where TRequest : IDownloadRequest
        {
            _handlerFactories[typeof(TRequest)] = handlerFactory;
        }

        public bool IsHandlerFactoryRegistered<TRequest>() where TRequest : DownloadRequest
        {
            return _handlerFactories.ContainsKey(typeof(TRequest));
        }

        public int Enqueue<TRequest>(TRequest request, DuplicationEnqueuePolicy duplicationEnqueuePolicy = DuplicationEnqueuePolicy.Throw) where TRequest : IDownloadRequest
        {
            if (!_handlerFactories.TryGetValue(typeof(TRequest), out var factory))
                throw new InvalidOperationException($"No download handler registered for {typeof(TRequest).Name}.");

            var requestKey = request.GetRequestKey();
            // Declared first so the action can read job.Id. The action runs only after EnqueueJob
            // starts the job, and by then job is assigned.
            Job job = null;
            job = _jobManager.CreateJob(async (progress, cancellationToken) =>
            {
                // Job calls this action once per attempt. With three attempts and two failures,
                // DownloadStarted fires three times and three handlers are created.
                DownloadStarted?.Invoke(job.Id);
                var handler = (DownloadRequestHandler<TRequest>)factory();
                await handler.HandleRequestAsync(request, progress, cancellationToken);
                return requestKey;
            }, requestKey, typeof(TRequest).Name);
            job.Progress += progress => DownloadProgressChanged?.Invoke(job.Id, progress);

            // Under a policy that reuses duplicates, the manager returns the id of the unfinished
            // job with the same request key, and this job is never queued. The ids then differ, so
            // no second end watcher is attached.
            var jobId = _jobManager.EnqueueJob(job, duplicationEnqueuePolicy);
            if (jobId == job.Id)
                _ = ReportEndAsync(job);

            return jobId;
        }

        /// <summary>
        /// Throws when the download failed or was stopped.
        /// </summary>
        public Task WaitAsync(int downloadJobId)
        {
            if (!_jobManager.TryGetJob(downloadJobId, out var job))
                throw new ArgumentException($"Unknown download job {downloadJobId}.", nameof(downloadJobId));
            return job.Task;
        }

        /// <summary>
        /// Returns when nothing is queued or running; failures are reported by the events, not here.
        /// </summary>
        public async Task WaitForAllDownloadsToComplete()
        {
            try
            {
                // The job manager's wait rethrows a failure of any earlier job. Without this
                // catch, one old failed download would make every later wait throw.
                await _jobManager.WaitForAllJobsToComplete();
            }
            catch (Exception)
            {
            }
        }

        public void StopAllDownloads() => _jobManager.StopAll();

        public void SetMaxConcurrentJobs(int maxConcurrentJobs) => _jobManager.SetMaxConcurrentJobs(maxConcurrentJobs);

        private async Task ReportEndAsync(Job job)
        {
            try
            {
                await job.Task;
                DownloadCompleted?.Invoke(job.Id, true, job.ResourceKey);
            }
            catch (Exception e)
            {
                // Awaiting a cancelled job throws TaskCanceledException, which is an
                // OperationCanceledException. A last attempt that itself throws an
                // OperationCanceledException, such as one cut short by its timeout, gets the same
                // text.
                var error = e is OperationCanceledException ? "Download stopped." : e.Message;
                DownloadCompleted?.Invoke(job.Id, false, error);
                DownloadFailed?.Invoke(job.Id, job.Name, error);
            }
        }
    }
}
