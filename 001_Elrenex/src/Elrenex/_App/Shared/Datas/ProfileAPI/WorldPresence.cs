/*
 * Holds the world's id, name and thumbnail, its running like and join totals, and the session name
 * within it. Every field binds by its explicit JSON name.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Elrenex._App.Shared.Datas.ProfileAPI
{
    /// <summary>
    /// The world a user is in now, if any.
    /// </summary>
    public class WorldPresence
    {
        [JsonProperty("world_id")] public string WorldId { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("thumbnail")] public string Thumbnail { get; set; }
        [JsonProperty("total_likes")] public int TotalLikes { get; set; }
        [JsonProperty("total_joined")] public int TotalJoined { get; set; }
        [JsonProperty("session_name")] public string SessionName { get; set; }
    }
}
