using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Elrenex.Service.Interaction
{
    /// <summary>
    /// How many users follow a user, and how many it follows.
    /// </summary>
    public class FollowStats
    {
        [JsonProperty("user_id")] public string UserId { get; set; }
        [JsonProperty("follower_count")] public int FollowerCount { get; set; }
        [JsonProperty("following_count")] public int FollowingCount { get; set; }
    }
}
