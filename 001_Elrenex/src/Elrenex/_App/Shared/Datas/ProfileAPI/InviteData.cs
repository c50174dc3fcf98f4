/*
 * One received invitation as JSON-mapped strings: invite id, both user ids, region, nick name,
 * thumbnail, status and creation time. Status is free text, and no set of values is checked here.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Elrenex._App.Shared.Datas.ProfileAPI
{
    /// <summary>
    /// A friend invitation received by the signed-in user.
    /// </summary>
    public class InviteData
    {
        [JsonProperty("invite_id")] public string InviteId { get; set; }
        [JsonProperty("sender_id")] public string SenderId { get; set; }
        [JsonProperty("receiver_id")] public string ReceiverId { get; set; }
        [JsonProperty("region")] public string Region { get; set; }
        [JsonProperty("nick_name")] public string NickName { get; set; }
        [JsonProperty("thumbnail")] public string Thumbnail { get; set; }
        [JsonProperty("status")] public string Status { get; set; }
        [JsonProperty("created_at")] public string CreatedAt { get; set; }
    }
}
