/*
 * Holds the tokens in one field, so they are gone when the app exits; a load before any store
 * gives null.
 */
using System.Threading.Tasks;
using Elrenex.Core.ElrenexApiSdk;

namespace Elrenex.Api.Auth
{
    /// <summary>Keeps the tokens in memory for this run only.</summary>
    public class TokenSessionStorage : ITokenStorage
    {
        private TokenInfo _tokenInfo;

        public Task StoreAsync(TokenInfo tokenInfo)
        {
            _tokenInfo = tokenInfo;
            return Task.CompletedTask;
        }

        public Task<TokenInfo> LoadAsync() => Task.FromResult(_tokenInfo);

        public void Clear()
        {
            // The next LoadAsync then returns null.
            _tokenInfo = null;
        }
    }
}
