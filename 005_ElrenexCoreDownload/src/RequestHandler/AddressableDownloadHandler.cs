/*
 * Handles addressable requests by passing the catalog and address to a required
 * MultiProjectAddressableLoader, forwarding progress and the cancellation token. It adds no
 * caching or result handling of its own. The loader's task is awaited, so its exceptions and
 * cancellation reach the caller.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Elrenex.Core.Download.Request;
using Elrenex.Core.Addressable;

namespace Elrenex.Core.Download.RequestHandler
{
    public class AddressableDownloadHandler : DownloadRequestHandler<AddressableDownloadRequest>
    {
        private readonly MultiProjectAddressableLoader _downloadClient;

        public AddressableDownloadHandler(MultiProjectAddressableLoader downloadClient)
        {
            _downloadClient = downloadClient ?? throw new ArgumentNullException(nameof(downloadClient));
        }

        public override async Task HandleRequestAsync(AddressableDownloadRequest request, IProgress<float> progress = null, CancellationToken cancellationToken = default)
        {
            await _downloadClient.DownloadAssetAsync(request.Catalog, request.Address, progress, cancellationToken, false);
        }
    }
}
