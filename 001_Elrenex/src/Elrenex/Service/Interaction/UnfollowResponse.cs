using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Elrenex.Service.Interaction
{
    /// <summary>
    /// The reply to an unfollow.
    /// </summary>
    public class UnfollowResponse
    {
        [JsonProperty("message")] public string Message { get; set; }
    }
}
