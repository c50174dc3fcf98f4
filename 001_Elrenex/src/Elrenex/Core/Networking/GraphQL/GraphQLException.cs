using System;
using System.Collections.Generic;
using System.Linq;

namespace Elrenex.Core.Networking.GraphQL
{
    /// <summary>A GraphQL operation that the server answered with errors, or that could not be sent.</summary>
    public class GraphQLException : Exception
    {
        public List<GraphQLError> Errors { get; }

        public GraphQLException(string message) : base(message)
        {
            Errors = new List<GraphQLError> { new GraphQLError { Message = message } };
        }

        public GraphQLException(List<GraphQLError> errors)
            : base(string.Join("; ", (errors ?? new List<GraphQLError>()).Select(e => e.Extensions?.Code != null ? $"{e.Extensions.Code}: {e.Message}" : e.Message)))
        {
            Errors = errors ?? new List<GraphQLError>();
        }
    }
}
