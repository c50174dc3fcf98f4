/*
 * Stores the tokens as a JSON string under one fixed PlayerPrefs key and saves PlayerPrefs right
 * after each write or delete. The async methods complete synchronously.
 */
using System.Threading.Tasks;
using Elrenex.Core.ElrenexApiSdk;
using Newtonsoft.Json;
using UnityEngine;

namespace Elrenex.Api.Auth
{
    /// <summary>Keeps the tokens as JSON in PlayerPrefs (TokenStorageMode.PlayerPrefs).</summary>
    public class TokenPlayerPrefsStorage : ITokenStorage
    {
        private const string Key = "ElrenexApi.TokenInfo";

        public Task StoreAsync(TokenInfo tokenInfo)
        {
            PlayerPrefs.SetString(Key, JsonConvert.SerializeObject(tokenInfo));
            PlayerPrefs.Save();
            return Task.CompletedTask;
        }

        public Task<TokenInfo> LoadAsync()
        {
            // A missing key reads as the empty default, which is reported as no stored tokens
            // (null) rather than parsed.
            var json = PlayerPrefs.GetString(Key, string.Empty);
            return Task.FromResult(string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<TokenInfo>(json));
        }

        public void Clear()
        {
            PlayerPrefs.DeleteKey(Key);
            PlayerPrefs.Save();
        }
    }
}
