using System;

namespace Elrenex.Core.ElrenexApiSdk
{
    /// <summary>The tokens of a signed-in session and when the access token expires (local time).</summary>
    public class TokenInfo
    {
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public DateTime Expiry { get; set; }
    }
}
