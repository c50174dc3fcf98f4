/*
 * Newtonsoft maps the camelCase JSON keys onto these properties; the size is a long, so values
 * above int range fit.
 */
using Newtonsoft.Json;

namespace Elrenex.Service.File
{
    /// <summary>The stored file behind a resource.</summary>
    public class ResourceMetadata
    {
        [JsonProperty("fileName")] public string FileName { get; set; }
        [JsonProperty("fileSize")] public long FileSize { get; set; }
        [JsonProperty("mimeType")] public string MimeType { get; set; }
    }
}
