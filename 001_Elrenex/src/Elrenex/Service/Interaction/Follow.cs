/*
 * Snake_case JSON keys map onto these properties; created_at stays a string, so no date is parsed.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Elrenex.Service.Interaction
{
    /// <summary>
    /// A follow the signed-in user made.
    /// </summary>
    public class Follow
    {
        [JsonProperty("follower_id")] public string FollowerId { get; set; }
        [JsonProperty("following_id")] public string FollowingId { get; set; }
        [JsonProperty("created_at")] public string CreatedAt { get; set; }
    }
}
