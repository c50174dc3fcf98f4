/*
 * Newtonsoft maps the camelCase keys onto these properties. The metadata key nests a
 * ResourceMetadata object, and the version stays text.
 */
using Newtonsoft.Json;

namespace Elrenex.Service.File
{
    /// <summary>A resource's signed URL and file metadata.</summary>
    public class ResourceUrlData
    {
        [JsonProperty("key")] public string Key { get; set; }
        [JsonProperty("version")] public string Version { get; set; }
        [JsonProperty("url")] public string Url { get; set; }
        [JsonProperty("metadata")] public ResourceMetadata Metadata { get; set; }
    }
}
