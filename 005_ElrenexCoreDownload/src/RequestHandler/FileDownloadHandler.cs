using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Elrenex.Core.Download.Request;

namespace Elrenex.Core.Download.RequestHandler
{
    /// <summary>
    /// Forwards file requests to the injected client and discards the object it returns. A request
    /// that carries a cache is served from it while the cached copy is fresh, and fills it otherwise.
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
            var cache = request.CacheManager;
            var cacheKey = cache?.GenerateCacheKey(request.Url);
            var cachedPath = cache == null ? null : await cache.GetCachedFilePathAsync(cacheKey);
            if (cachedPath != null)
            {
                File.Copy(cachedPath, request.SaveLocation, true);
                progress?.Report(1f);
                return;
            }

            await _downloadClient.DownloadAsync(request, progress, cancellationToken);
            if (cache != null)
                await cache.SaveToCacheAsync(cacheKey, request.SaveLocation);
        }
    }
}
