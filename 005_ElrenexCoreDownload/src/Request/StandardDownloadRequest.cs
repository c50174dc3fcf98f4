/*
 * Base for URL requests that carry a save location and an optional cache. The constructor checks
 * none of its values, so the URL and save location may be null.
 */
using Elrenex.Core.Download.Caching;

namespace Elrenex.Core.Download.Request
{
    public abstract class StandardDownloadRequest : DownloadRequest
    {
        public string Url { get; }
        public string SaveLocation { get; }
        public CacheManager CacheManager { get; }

        protected StandardDownloadRequest(string url, string saveLocation, CacheManager cacheManager = null)
        {
            Url = url;
            SaveLocation = saveLocation;
            CacheManager = cacheManager;
        }
    }
}
