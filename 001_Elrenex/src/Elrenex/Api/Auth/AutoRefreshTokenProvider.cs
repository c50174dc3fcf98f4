using System;
using System.Threading.Tasks;
using Elrenex.Core.API;
using UnityEngine.Networking;

namespace Elrenex.Api.Auth
{
    /// <summary>
    /// Puts the stored access token on every request that passes the filter, as "scheme token" in
    /// the given header. A token that expires within a minute is first traded for new tokens with
    /// the refresh token, and the new tokens are stored.
    /// </summary>
    public class AutoRefreshTokenProvider : IRequestInterceptor
    {
        private static readonly TimeSpan RefreshMargin = TimeSpan.FromMinutes(1);

        private readonly AuthApiClient _authApiClient;
        private readonly ITokenStorage _tokenStorage;
        private readonly bool _requireToken;
        private readonly string _scheme;
        private readonly string _headerName;
        private readonly Func<UnityWebRequest, bool> _requestFilter;

        /// <param name="requireToken">When true, a request without a usable token fails instead of going out anonymous.</param>
        public AutoRefreshTokenProvider(AuthApiClient authApiClient, ITokenStorage tokenStorage, bool requireToken,
            string scheme, string headerName = "Authorization", Func<UnityWebRequest, bool> requestFilter = null)
        {
            _authApiClient = authApiClient;
            _tokenStorage = tokenStorage;
            _requireToken = requireToken;
            _scheme = scheme;
            _headerName = headerName;
            _requestFilter = requestFilter;
        }

        public async Task InterceptAsync(UnityWebRequest request)
        {
            if (_requestFilter != null && !_requestFilter(request)) return;

            var tokenInfo = _tokenStorage == null ? null : await _tokenStorage.LoadAsync();
            if (tokenInfo != null && tokenInfo.Expiry - RefreshMargin <= DateTime.Now && !string.IsNullOrEmpty(tokenInfo.RefreshToken))
            {
                var refreshed = await _authApiClient.RefreshTokenAsync(tokenInfo.RefreshToken);
                if (refreshed != null)
                {
                    await _tokenStorage.StoreAsync(refreshed);
                    tokenInfo = refreshed;
                }
            }

            if (tokenInfo == null || string.IsNullOrEmpty(tokenInfo.AccessToken))
            {
                if (_requireToken) throw new InvalidOperationException("No access token stored; sign in first.");
                return;
            }
            request.SetRequestHeader(_headerName, string.IsNullOrEmpty(_scheme) ? tokenInfo.AccessToken : $"{_scheme} {tokenInfo.AccessToken}");
        }
    }
}
