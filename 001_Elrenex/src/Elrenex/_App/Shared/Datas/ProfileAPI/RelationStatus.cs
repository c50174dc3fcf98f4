/*
 * Follow and block flags in both directions plus a request status. The viewer's side (IsFollowing,
 * IsBlocked) and the other user's side (IsFollowedBy, IsBlockedBy) are read separately.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Elrenex._App.Shared.Datas.ProfileAPI
{
    /// <summary>
    /// How the signed-in user relates to the profile shown.
    /// </summary>
    public class RelationStatus
    {
        [JsonProperty("is_friend")] public bool IsFriend { get; set; }
        [JsonProperty("is_following")] public bool IsFollowing { get; set; }
        [JsonProperty("is_followed_by")] public bool IsFollowedBy { get; set; }
        [JsonProperty("is_blocked")] public bool IsBlocked { get; set; }
        [JsonProperty("is_blocked_by")] public bool IsBlockedBy { get; set; }
        [JsonProperty("request_status")] public string RequestStatus { get; set; }
    }
}
