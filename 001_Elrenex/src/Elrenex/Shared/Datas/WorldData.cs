/*
 * Deserialization target for one world; Newtonsoft maps each snake_case key onto its PascalCase
 * property.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Elrenex.Shared.Datas
{
    /// <summary>
    /// A world as the world service sends it (snake_case JSON).
    /// </summary>
    public class WorldData
    {
        [JsonProperty("world_id")] public string WorldId { get; set; }
        [JsonProperty("template_key")] public string TemplateKey { get; set; }
        [JsonProperty("template_id")] public int TemplateId { get; set; }
        [JsonProperty("template_version")] public string TemplateVersion { get; set; }
        [JsonProperty("owner_id")] public string OwnerId { get; set; }
        /// <summary>
        /// Nested name, description and stage light data, or null when the key is absent.
        /// </summary>
        [JsonProperty("metadata")] public WorldMetadata Metadata { get; set; }
        [JsonProperty("status")] public string Status { get; set; }
        [JsonProperty("publish_status")] public string PublishStatus { get; set; }
        [JsonProperty("thumbnail")] public string Thumbnail { get; set; }
        /// <summary>
        /// These counters stay 0 when their keys are absent.
        /// </summary>
        [JsonProperty("likes")] public int Likes { get; set; }
        [JsonProperty("joins")] public int Joins { get; set; }
        [JsonProperty("total_duration")] public int TotalDuration { get; set; }
        [JsonProperty("trending")] public bool Trending { get; set; }
        /// <summary>
        /// created_at is kept as text, while updated_at is parsed into a nullable DateTime; a
        /// missing or null updated_at gives null.
        /// </summary>
        [JsonProperty("created_at")] public string CreatedAt { get; set; }
        [JsonProperty("updated_at")] public DateTime? UpdatedAt { get; set; }
        [JsonProperty("is_likes")] public bool IsLikes { get; set; }
    }
}
