using System;
using System.Threading;
using System.Threading.Tasks;
using Elrenex.Core.Download.Request;

namespace Elrenex.Core.Download.RequestHandler
{
    /// <summary>
    /// Forwards file requests to the injected client and discards the object it returns.
    /// </summary>
    public class FileDownloadHandler : DownloadRequestHandler<FileDownloadRequest>
    {
        private readonly IDownloadClient<FileDownloadRequest> _downloadClient;

        public FileDownloadHandler(IDownloadClient<FileDownloadRequest> downloadClient)
        {
            // Not null-checked, unlike the Addressables handler, so a null client fails only when
            // a request is handled.
            _downloadClient = downloadClient;
        }
        
        public override async Task HandleRequestAsync(FileDownloadRequest request, IProgress<float> progress = null, CancellationToken cancellationToken = default)
        {
            await _downloadClient.DownloadAsync(request, progress, cancellationToken);
        }
    }
}
