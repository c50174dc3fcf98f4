using System;

namespace Elrenex.Core.ElrenexApiSdk
{
    /// <summary>
    /// Represents the response from the token endpoint.
    /// </summary>
    [Serializable]
    public class TokenResponse
    {
        /// <summary>
        /// Names match the server's snake_case keys. Renaming a field stops it being filled on
        /// deserialize.
        /// </summary>
        public string access_token;
        public int expires_in;
        public string id_token;
        public string? refresh_token;
        public string? scope;
        public string token_type;
    }
}
