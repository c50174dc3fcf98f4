/*
 * Round-trips GraphQL errors through a GraphQLErrorResponse envelope; a null exception is written
 * with null Errors.
 */
using Newtonsoft.Json;

namespace Elrenex.Core.Networking.GraphQL
{
    /// <summary>Writes a <see cref="GraphQLException"/>'s errors as JSON and reads them back.</summary>
    public static class ErrorResponseSerializer
    {
        public static string Serialize(GraphQLException exception)
        {
            return JsonConvert.SerializeObject(new GraphQLErrorResponse { Errors = exception?.Errors });
        }

        public static GraphQLErrorResponse Deserialize(string json)
        {
            // Null or empty input gives null without a parse attempt.
            return string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<GraphQLErrorResponse>(json);
        }
    }
}
