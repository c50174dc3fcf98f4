using Newtonsoft.Json;

namespace Elrenex.Core.Networking.GraphQL
{
    /// <summary>One entry of a GraphQL reply's "errors".</summary>
    public class GraphQLError
    {
        [JsonProperty("message")] public string Message { get; set; }
        [JsonProperty("extensions")] public GraphQLErrorExtensions Extensions { get; set; }
    }
}
