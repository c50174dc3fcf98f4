using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Elrenex.Service.Interaction
{
    /// <summary>
    /// A world invitation after it was accepted or rejected.
    /// </summary>
    public class WorldInvitationResponse
    {
        [JsonProperty("invitation_id")] public string InvitationId { get; set; }
        [JsonProperty("world_id")] public string WorldId { get; set; }
        [JsonProperty("session_name")] public string SessionName { get; set; }
        [JsonProperty("status")] public string Status { get; set; }
    }
}
