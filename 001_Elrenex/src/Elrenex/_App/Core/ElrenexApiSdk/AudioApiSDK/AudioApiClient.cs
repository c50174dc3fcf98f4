using System;
using System.Collections.Generic;
using Elrenex.Core.API;

namespace Elrenex._App.Core.ElrenexApiSdk.AudioApiSDK
{
    /// <summary>The resource-management (audio) service client; ElrenexApi builds it, nothing calls it yet.</summary>
    public class AudioApiClient : ApiClientBase
    {
        public AudioApiClient(Uri endpoint, IEnumerable<IRequestInterceptor> interceptors = null) : base(endpoint, interceptors) { }
    }
}
