using System.Collections.Generic;
using Newtonsoft.Json;

namespace Elrenex.Core.Networking.GraphQL
{
    /// <summary>The messages for one rejected input field.</summary>
    public class GraphQLErrorDetail
    {
        [JsonProperty("property")] public string Property { get; set; }
        [JsonProperty("errors")] public List<string> Errors { get; set; }
    }
}
