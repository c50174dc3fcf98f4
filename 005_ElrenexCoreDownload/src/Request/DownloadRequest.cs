/*
 * Abstract base for the request types, each of which must supply its own key.
 */
namespace Elrenex.Core.Download.Request
{
    public abstract class DownloadRequest : IDownloadRequest
    {
        public abstract string GetRequestKey();
    }
}
