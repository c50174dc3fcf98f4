/*
 * Contract for a client that downloads one kind of request, reporting float progress and taking a
 * cancellation token; the meaning of the returned object is left to each implementation. The type
 * parameter is contravariant, so a client for a base request type can stand in for one of a
 * derived type.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Elrenex.Core.Download.Request;

namespace Elrenex.Core.Download
{
    public interface IDownloadClient<in TDownloadRequest> where TDownloadRequest : DownloadRequest
    {
        Task<object> DownloadAsync(TDownloadRequest request, IProgress<float> progress = null, CancellationToken cancellationToken = default);
    }
}
