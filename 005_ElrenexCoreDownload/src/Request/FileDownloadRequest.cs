/*
 * Plain file request whose key is the URL alone, so two requests for one URL with different save
 * locations share a key.
 */
using Elrenex.Core.Download.Caching;

namespace Elrenex.Core.Download.Request
{
    public class FileDownloadRequest : StandardDownloadRequest
    {
        public FileDownloadRequest(string url, string saveLocation, CacheManager cacheManager = null) 
            : base(url, saveLocation, cacheManager)
        {
        }
        
        public override string GetRequestKey()
        {
            return Url;
        }
    }
}
