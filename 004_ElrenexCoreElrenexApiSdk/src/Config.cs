namespace Elrenex.Core.ElrenexApiSdk
{
    /// <summary>
    /// Settings that ElrenexApi is built from: environment, keys sent as default headers, debug
    /// logging, automatic token refresh and where tokens are kept.
    /// </summary>
    public class Config
    {
        public bool DebugEnabled { get; set; }
        public Env Env { get; set; }
        public string ApiKey { get; set; }
        public string SecretKey { get; set; }
        public string ClientId { get; set; }
        public bool AutoRefreshTokenProviderEnable { get; set; }
        public TokenStorageMode TokenStorageMode { get; set; }
        /// <summary>File name under the program's Auth folder, for the LocalStorage mode.</summary>
        public string TokenLocalStorageFilePath { get; set; } = "token.json";
    }
}
