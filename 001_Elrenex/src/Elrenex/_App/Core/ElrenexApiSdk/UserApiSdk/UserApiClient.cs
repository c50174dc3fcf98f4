using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Elrenex.Core.API;

namespace Elrenex._App.Core.ElrenexApiSdk.UserApiSdk
{
    /// <summary>The user service: the signed-in user's home world, and the world session the client is in.</summary>
    public class UserApiClient : ApiClientBase
    {
        public UserApiClient(Uri endpoint, IEnumerable<IRequestInterceptor> interceptors = null) : base(endpoint, interceptors) { }

        /// <summary>The session (world) the client last started; kept for the next start.</summary>
        public string CurrentWorldID { get; set; }

        public Task<UserHomeWorld> GetUserHomeWorld()
        {
            return QueryAsync<UserHomeWorld>("GetUserHomeWorld", "query GetUserHomeWorld { userHomeWorld { id name } }");
        }
    }
}
