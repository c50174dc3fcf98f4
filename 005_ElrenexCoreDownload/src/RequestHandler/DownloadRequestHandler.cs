using System;
using System.Threading;
using System.Threading.Tasks;
using Elrenex.Core.Download.Request;

namespace Elrenex.Core.Download.RequestHandler
{
    /// <summary>
    /// Carries out one kind of download request for the DownloadManager.
    /// </summary>
    public abstract class DownloadRequestHandler<TRequest> where TRequest : IDownloadRequest
    {
        public abstract Task HandleRequestAsync(TRequest request, IProgress<float> progress = null, CancellationToken cancellationToken = default);
    }
}
