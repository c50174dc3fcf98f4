/*
 * Fields are bound by explicit JSON names. CreatedAt stays a string and is not parsed into a date
 * here.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Elrenex._App.Shared.Datas.ProfileAPI
{
    /// <summary>
    /// A user the signed-in user blocked.
    /// </summary>
    public class BlockData
    {
        [JsonProperty("user_id")] public string UserId { get; set; }
        [JsonProperty("nick_name")] public string NickName { get; set; }
        [JsonProperty("thumbnail")] public string Thumbnail { get; set; }
        [JsonProperty("created_at")] public string CreatedAt { get; set; }
    }
}
