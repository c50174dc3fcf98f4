using System.Collections.Generic;
using Newtonsoft.Json;

namespace Elrenex.Core.Networking.GraphQL
{
    /// <summary>The errors of a failed GraphQL operation, as ErrorResponseSerializer reads them.</summary>
    public class GraphQLErrorResponse
    {
        [JsonProperty("errors")] public List<GraphQLError> Errors { get; set; }
    }
}
