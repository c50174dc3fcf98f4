/*
 * Sends the DetectCountry query, which takes no variables, and returns its country and region as a
 * DetectCountryDto, with no caching.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Elrenex.Core.API;

namespace Elrenex._App.Core.ElrenexApiSdk.MasterServerApiSdk.Region
{
    /// <summary>The master server's region detection (GraphQL).</summary>
    public class MasterServerRegionApiClient : ApiClientBase
    {
        public MasterServerRegionApiClient(Uri endpoint, IEnumerable<IRequestInterceptor> interceptors = null) : base(endpoint, interceptors) { }

        public Task<DetectCountryDto> GetCountryAsync()
        {
            return QueryAsync<DetectCountryDto>("DetectCountry", "query DetectCountry { detectCountry { country region } }");
        }
    }
}
