using System;
using System.Collections.Generic;
using Elrenex.Core.API;

namespace Elrenex._App.Core.ElrenexApiSdk.StreamingApiSdk
{
    /// <summary>The streaming service client; ElrenexApi builds it, nothing calls it yet.</summary>
    public class StreamingApiClient : ApiClientBase
    {
        public StreamingApiClient(Uri endpoint, IEnumerable<IRequestInterceptor> interceptors = null) : base(endpoint, interceptors) { }
    }
}
