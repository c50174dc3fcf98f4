/*
 * Contract for a queue of download jobs identified by int ids. Requests are enqueued under a
 * duplication policy and dispatched to handlers built by factories registered per request type.
 * Start, progress, completion and failure events are keyed by job id. Callers can cap concurrency,
 * wait on one job or all of them, and stop everything.
 */
using System;
using System.Threading.Tasks;
using Elrenex.Core.JobManager;
using Elrenex.Core.Download.Request;
using Elrenex.Core.Download.RequestHandler;

namespace Elrenex.Core.Download
{
    public interface IDownloadManager
    {
        event Action<int> DownloadStarted;
        event Action<int, float> DownloadProgressChanged;
        event Action<int, bool, string> DownloadCompleted;
        event Action<int, string, string> DownloadFailed;
        JobStatistics Statistics { get; }
        /// <summary>
        /// Returns the job id used by the events and WaitAsync; with the default policy a duplicate
        /// request throws.
        /// </summary>
        int Enqueue<TRequest>(TRequest request, DuplicationEnqueuePolicy duplicationEnqueuePolicy = DuplicationEnqueuePolicy.Throw) where TRequest : IDownloadRequest;
        void RegisterRequestHandlerFactory<TRequest>(Func<DownloadRequestHandler<TRequest>> handlerFactory) where TRequest : IDownloadRequest;
        bool IsHandlerFactoryRegistered<TRequest>() where TRequest : DownloadRequest;
        Task WaitForAllDownloadsToComplete();
        void StopAllDownloads();
        void SetMaxConcurrentJobs(int maxConcurrentJobs);
        Task WaitAsync(int downloadJobId);
    }
}
