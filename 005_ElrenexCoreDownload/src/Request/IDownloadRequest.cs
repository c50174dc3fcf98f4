/*
 * Minimal contract for any request: a string key that identifies it.
 */
namespace Elrenex.Core.Download.Request
{
    public interface IDownloadRequest
    { 
        string GetRequestKey();
    }
}
