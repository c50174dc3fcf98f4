/*
 * Request for an asset named by a catalog and an address, both of which must be non-null.
 */
using System;
using Elrenex.Core.Download.Caching;

namespace Elrenex.Core.Download.Request
{
    public class AddressableDownloadRequest : DownloadRequest
    {
        public string Catalog { get; private set; }
        public string Address { get; private set; }
        
        public AddressableDownloadRequest(string catalog, string address)
        {
            Catalog = catalog ?? throw new ArgumentNullException(nameof(catalog));
            Address = address ?? throw new ArgumentNullException(nameof(address));
        }
        
        public override string GetRequestKey()
        {
            // For catalog "main" and address "hero" the key is "main:hero".
            return Catalog + ":" + Address;
        }
    }
}
