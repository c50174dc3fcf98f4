using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Elrenex.Core.API;

namespace Elrenex._App.Core.ElrenexApiSdk.MasterServerApiSdk.JoinWorld
{
    /// <summary>Asks the master server (GraphQL) to join a world in a region; the session then arrives as match_found.</summary>
    public class MasterServerJoinWorldApiClient : ApiClientBase
    {
        public MasterServerJoinWorldApiClient(Uri endpoint, IEnumerable<IRequestInterceptor> interceptors = null) : base(endpoint, interceptors) { }

        public Task<JoinWorldDto> JoinWorldAsync(string region, string worldId)
        {
            return QueryAsync<JoinWorldDto>("JoinWorld",
                "mutation JoinWorld($region: String, $worldId: String!) { joinWorld(region: $region, worldId: $worldId) { vrWorldSession } }",
                new { region, worldId });
        }
    }
}
