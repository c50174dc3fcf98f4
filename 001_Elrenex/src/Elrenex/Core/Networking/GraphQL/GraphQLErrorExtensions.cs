using System.Collections.Generic;
using Newtonsoft.Json;

namespace Elrenex.Core.Networking.GraphQL
{
    /// <summary>The error code and, for input errors, the fields that were rejected.</summary>
    public class GraphQLErrorExtensions
    {
        [JsonProperty("code")] public string Code { get; set; }
        [JsonProperty("details")] public List<GraphQLErrorDetail> Details { get; set; }
    }
}
