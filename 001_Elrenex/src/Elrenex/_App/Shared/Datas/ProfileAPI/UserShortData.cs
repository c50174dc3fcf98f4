/*
 * One friend-list row as JSON-mapped strings. It carries both Status and FriendStatus as well as
 * an InvitationId, and no type here limits their values.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Elrenex._App.Shared.Datas.ProfileAPI
{
    /// <summary>
    /// A short user entry for friend lists.
    /// </summary>
    public class UserShortData
    {
        [JsonProperty("user_id")] public string UserId { get; set; }
        [JsonProperty("invitation_id")] public string InvitationId { get; set; }
        [JsonProperty("nick_name")] public string NickName { get; set; }
        [JsonProperty("status")] public string Status { get; set; }
        [JsonProperty("vr_world_id")] public string VrWorldId { get; set; }
        [JsonProperty("friend_status")] public string FriendStatus { get; set; }
        [JsonProperty("thumbnail")] public string Thumbnail { get; set; }
    }
}
