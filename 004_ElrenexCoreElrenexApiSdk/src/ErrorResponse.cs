using System;

namespace Elrenex.Core.ElrenexApiSdk
{
    /// <summary>
    /// Represents an error response from the server.
    /// </summary>
    [Serializable]
    public class ErrorResponse
    {
        /// <summary>
        /// Either field may be missing, so check for null first.
        /// </summary>
        public string? error;
        public string? error_description;
    }
}
