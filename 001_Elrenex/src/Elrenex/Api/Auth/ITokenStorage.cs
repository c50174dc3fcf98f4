using System.Threading.Tasks;
using Elrenex.Core.ElrenexApiSdk;

namespace Elrenex.Api.Auth
{
    /// <summary>Where the signed-in session's tokens are kept.</summary>
    public interface ITokenStorage
    {
        Task StoreAsync(TokenInfo tokenInfo);

        /// <summary>The stored tokens, or null when none are stored.</summary>
        Task<TokenInfo> LoadAsync();

        void Clear();
    }
}
