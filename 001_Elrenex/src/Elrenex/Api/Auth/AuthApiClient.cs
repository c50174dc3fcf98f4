/*
 * Trades a refresh token for new tokens with a form POST of a refresh_token grant to the
 * endpoint's /token path. A failed request or a reply without an id token gives null. Otherwise
 * the id token becomes the access token and its exp claim sets the expiry.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Threading.Tasks;
using Elrenex.Core.API;
using Elrenex.Core.ElrenexApiSdk;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace Elrenex.Api.Auth
{
    /// <summary>The auth service's token endpoint, used to trade a refresh token for new tokens.</summary>
    public class AuthApiClient
    {
        private readonly Uri _endpoint;
        private bool _debugEnabled;

        public AuthApiClient(Uri endpoint)
        {
            _endpoint = endpoint;
        }

        public void SetDebugEnabled(bool enabled)
        {
            _debugEnabled = enabled;
        }

        /// <summary>New tokens for a refresh token, or null when the server refuses it.</summary>
        public async Task<TokenInfo> RefreshTokenAsync(string refreshToken)
        {
            var form = new WWWForm();
            form.AddField("grant_type", "refresh_token");
            form.AddField("refresh_token", refreshToken);
            form.AddField("client_id", "app");
            // TrimEnd stops a double slash, so an endpoint of "host/auth/" or "host/auth" posts to
            // host/auth/token either way.
            using (var request = UnityWebRequest.Post(_endpoint.ToString().TrimEnd('/') + "/token", form))
            {
                await WebRequestHelper.SendRequestAsync(request);
                if (_debugEnabled) Debug.Log($"[AuthApiClient] refresh -> {request.responseCode}");
                // An HTTP error status, such as a refused refresh token, also counts as
                // non-success and returns null without reading the body.
                if (request.result != UnityWebRequest.Result.Success) return null;

                var response = JsonConvert.DeserializeObject<TokenResponse>(request.downloadHandler.text);
                var idToken = response?.id_token;
                if (string.IsNullOrEmpty(idToken)) return null;
                // The token is parsed only to read its exp claim; a malformed token makes
                // ReadJwtToken throw out to the caller.
                var jwt = new JwtSecurityTokenHandler().ReadJwtToken(idToken);
                // A reply without a refresh_token keeps the old one, and ValidTo, which is UTC, is
                // turned into local time.
                return new TokenInfo
                {
                    AccessToken = idToken,
                    RefreshToken = response.refresh_token ?? refreshToken,
                    Expiry = jwt.ValidTo.ToLocalTime()
                };
            }
        }
    }
}
