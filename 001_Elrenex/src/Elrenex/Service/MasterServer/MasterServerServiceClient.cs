using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Elrenex.Core.API;
using UnityEngine.Networking;

namespace Elrenex.Service.MasterServer
{
    /// <summary>
    /// The master server's REST service: join a world (a session name at once, or matchmaking that
    /// ends in match_found), join an existing session, and read the caller's join state.
    /// </summary>
    public class MasterServerServiceClient : ApiClientBase
    {
        public MasterServerServiceClient(Uri endpoint, IEnumerable<IRequestInterceptor> interceptors = null) : base(endpoint, interceptors) { }

        public Task<JoinWorldResult> JoinWorldAsync(string region, string worldId)
        {
            return SendJsonAsync<JoinWorldResult>(UnityWebRequest.kHttpVerbPOST, "/join-world", new { region, worldId });
        }

        public Task<JoinWorldResult> JoinWorldViaSessionAsync(string vrWorldSession)
        {
            return SendJsonAsync<JoinWorldResult>(UnityWebRequest.kHttpVerbPOST, "/join-world/session", new { vrWorldSession });
        }

        public Task<JoinWorldResult> GetJoinWorldInfoAsync()
        {
            return SendJsonAsync<JoinWorldResult>(UnityWebRequest.kHttpVerbGET, "/join-world/info");
        }
    }
}
