/*
 * Builds one façade over the platform's remote services from a Config. Either constructor picks a
 * token store, resolves every endpoint for config.Env, and hands all interceptor-based clients the
 * same interceptor list. That list adds fixed credential headers and, optionally, an
 * auto-refreshing bearer token read from that store. The remaining methods run the OAuth token
 * endpoints directly through UnityWebRequest: password or refresh grants, device authorization,
 * and polling by device code. Successful password and refresh grants write the tokens into
 * TokenStorage and push the id_token into the four WebRequestHelper instances. Logout clears the
 * store and calls the SSO logout route.
 */
using Elrenex.Api.Auth;
using Elrenex._App.Core.ElrenexApiSdk.AudioApiSDK;
using Elrenex._App.Core.ElrenexApiSdk.StreamingApiSdk;
using Elrenex.Core.API;
using Elrenex.Core.Networking.GraphQL;
using Elrenex.Service.Avatar;
using Elrenex._App.Core.ElrenexApiSdk.MasterServerApiSdk.Region;
using Elrenex._App.Core.ElrenexApiSdk.MasterServerApiSdk.JoinWorld;
using Elrenex.Service.Event;
using Elrenex.Service.MasterServer;
using Elrenex.Api.User;
using Elrenex._App.Core.ElrenexApiSdk.UserApiSdk;
using Elrenex.Api.Id;
using Elrenex.Service.File;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Threading.Tasks;
using Elrenex.Api.Auth.Types;
using Elrenex.Shared.Utils;
using UnityEngine;
using UnityEngine.Networking;
using Elrenex.Api.Creator;
using System.Collections.Generic;
namespace Elrenex.Core.ElrenexApiSdk
{
    public class ElrenexApi
    {
        // Blow are OAuth & OpenID Connect (OIDC) for Authorization & Authentication
        private const string ClientId = "sample-client";

        private const string Scope = "openid offline_access api:read api:write";

        // grant type cho device code flow (OAuth 2.0)
        private const string GrantType = "urn:ietf:params:oauth:grant-type:device_code";

        /// <summary>
        /// Neither constructor assigns this property, so it stays null until something outside the
        /// class sets it.
        /// </summary>
        public Elrenex.Api.AuthService.AuthService AuthService { get; set; }
        // Existing property
        public UserApiClient User { get; private set; }
        public AudioApiClient Audio { get; private set; }
        public CreatorApiClient Creator { get; private set; }
        public StreamingApiClient Streaming { get; private set; }
        public MasterServerRegionApiClient MasterServerRegion { get; private set; }
        public MasterServerJoinWorldApiClient MasterServerJoinWorld { get; private set; }
        /// <summary>
        /// These four helpers are not driven by interceptors; their bearer token is set explicitly
        /// by SetToken and FetchRefreshTokenAsync, which both update all four together.
        /// </summary>
        public WebRequestHelper ApiRequest { get; private set; }
        public WebRequestHelper AuthRequest { get; private set; }
        public WebRequestHelper ApiProfileRequest { get; private set; }
        public WebRequestHelper WorldPlayListRequest { get; private set; }
        public AvatarServiceClient AvatarServiceClient { get; private set; }
        public EventServiceClient EventServiceClient { get; private set;} 
        public MasterServerServiceClient MasterServerServiceClient { get; private set; }
        /// <summary>
        /// Get-only, so only a constructor can assign it; every later token write or clear in this
        /// class goes through this instance.
        /// </summary>
        public ITokenStorage TokenStorage { get; }
        public IdPublicApiClient IdPublicApiClient { get; private set; }
        public IdApiClient IdApiClient { get; private set; }
        public ResourcesApiService ApiResourcesService { get; private set; }

        /// <summary>
        /// Raised only from SetToken, and only when the given token is non-empty and parses as a
        /// JWT.
        /// </summary>
        public event Action<UserCredential> HandleLoginResponse;
        public Config CurrentConfig { get; private set; }

        /// <summary>
        /// Assigns TokenStorage first because the AutoRefreshTokenProvider built further down
        /// receives it, then builds every client from config.Env.
        /// </summary>
        public ElrenexApi(Config config)
        {
            CurrentConfig = config;
            // TokenStorageMode decides where tokens persist: a file, a session-scoped store, or
            // Unity PlayerPrefs.
            switch (config.TokenStorageMode)
            {
                case TokenStorageMode.LocalStorage:
                // Both modes share file storage. For example, a TokenLocalStorageFilePath of
                // "token.json" resolves to "<executable folder>/Auth/token.json". Path.Combine
                // drops the earlier segments if that setting is an absolute path.
                case TokenStorageMode.DemoSimulatorStagelight:
                    TokenStorage = new TokenLocalStorage(
                        System.IO.Path.Combine(AppUtils.GetExecutableFolder(), "Auth", config.TokenLocalStorageFilePath)
                    );
                    break;
                case TokenStorageMode.SessionStorage:
                    TokenStorage = new TokenSessionStorage();
                    break;
                case TokenStorageMode.PlayerPrefs:
                    TokenStorage = new TokenPlayerPrefsStorage();
                    break;
                // An unrecognised mode throws before any client or helper is created, so no
                // partially built instance is returned.
                default:
                    throw new Exception("Invalid Token Storage");
            }
            // This client is used only by the refresh interceptor below and is not exposed as a
            // property.
            var authApiClient = new AuthApiClient(new Uri(EnvExt.ResolveApiEndpoint(config.Env, "auth")));
            authApiClient.SetDebugEnabled(config.DebugEnabled);
            // The same list instance is passed to every interceptor-based client, so adding to it
            // later would affect all of them; ApiResourcesService is built without it.
            var interceptors = new List<IRequestInterceptor>();

            // The client id and secret key are sent under both an underscore and a hyphen
            // spelling, plus the API key, for five headers on every intercepted request.
            interceptors.Add(new DefaultHeadersProvider
            {
                 { "client_id", config.ClientId },
                { "secret_key", config.SecretKey },
                    { "x-api-key", config.ApiKey },
                    { "client-id", config.ClientId },
                    { "secret-key", config.SecretKey }
            });

            // When this flag is off, no interceptor attaches an Authorization header, and the
            // clients send only the default headers above.
            if (config.AutoRefreshTokenProviderEnable)
            {
                // The token provider reads from the TokenStorage chosen above and writes an
                // Authorization header with the "Bearer" scheme. Its filter lambda returns true
                // for every request.
                interceptors.Add(new AutoRefreshTokenProvider(
                    authApiClient,
                    TokenStorage,
                    false,
                    "Bearer",

                    headerName: "Authorization",
                    requestFilter: (request) =>
                    {
                        // Handle not requiring bearer token
                        return true;
                    }));
            }

            // ApiRequest and WorldPlayListRequest resolve the same endpoint; only
            // WorldPlayListRequest falls back to an empty string when the resolver returns null.
            ApiRequest = new WebRequestHelper(EnvExt.ResolveVrWorldApiEndpoint(config.Env));
            ApiProfileRequest = new WebRequestHelper(EnvExt.ResolveProfileApiEndpoint(config.Env));
            WorldPlayListRequest = new WebRequestHelper(EnvExt.ResolveVrWorldApiEndpoint(config.Env) ?? "");
            // The SSO address is passed through Uri, which throws on a malformed address and
            // otherwise yields Uri's canonical string form.
            AuthRequest = new WebRequestHelper(new Uri(EnvExt.ResolveSsoApiEndpoint(config.Env, "auth")).ToString());

            // The public and non-public id clients resolve their addresses through different
            // resolvers for the same "id" service name.
            IdPublicApiClient = new IdPublicApiClient(new Uri(EnvExt.ResolvePublicServiceApiEndpoint(config.Env, "id")), interceptors);
            IdApiClient = new IdApiClient(new Uri(EnvExt.ResolveServiceApiEndpoint(config.Env, "id")), interceptors);

            User = new UserApiClient(new Uri(EnvExt.ResolveApiEndpoint(config.Env, "user")), interceptors);

            Audio = new AudioApiClient(new Uri(EnvExt.ResolveServiceApiEndpoint(config.Env, "resource-management")), interceptors);
            Creator = new CreatorApiClient(new Uri(EnvExt.ResolveApiEndpoint(config.Env, "tenant")), interceptors);
            Streaming = new StreamingApiClient(new Uri(EnvExt.ResolveApiEndpoint(config.Env, "streaming")), interceptors);
            // The region and join-world clients point at the same master-server GraphQL endpoint,
            // while MasterServerServiceClient uses a separate service endpoint.
            MasterServerRegion = new MasterServerRegionApiClient(new Uri(EnvExt.ResolveMasterServerGraphQLEndpoint(config.Env)), interceptors);
            MasterServerJoinWorld = new MasterServerJoinWorldApiClient(new Uri(EnvExt.ResolveMasterServerGraphQLEndpoint(config.Env)), interceptors);
            MasterServerServiceClient = new MasterServerServiceClient(new Uri(EnvExt.ResolveMasterServerServiceApiEndpoint(config.Env)), interceptors);
            AvatarServiceClient = new AvatarServiceClient(new Uri(EnvExt.ResolveServiceApiEndpoint(config.Env, "bff-avatar")), interceptors);
            EventServiceClient = new EventServiceClient(new Uri(EnvExt.ResolveServiceApiEndpoint(config.Env, "bff-world-events")), interceptors);
            ApiResourcesService = new ResourcesApiService(new Uri(EnvExt.ResolveResourcesApiEndpoint(config.Env)));

            // Debug output follows config.DebugEnabled for the clients listed here, and each
            // client is switched individually.
            IdPublicApiClient.SetDebugEnabled(config.DebugEnabled);
            User.SetDebugEnabled(config.DebugEnabled);
            Audio.SetDebugEnabled(config.DebugEnabled);
            Creator.SetDebugEnabled(config.DebugEnabled);
            Streaming.SetDebugEnabled(config.DebugEnabled);
            MasterServerServiceClient.SetDebugEnabled(config.DebugEnabled);
            MasterServerRegion.SetDebugEnabled(config.DebugEnabled);
            AvatarServiceClient.SetDebugEnabled(config.DebugEnabled);
        }

        /// <summary>
        /// Same construction as the other constructor, except for local or file-based storage.
        /// There, cb, which may be null, receives the resolved path on success or the exception
        /// message on failure, instead of the exception propagating.
        /// </summary>
        public ElrenexApi(Config config, Action<string> cb)
        {
            CurrentConfig = config;

            switch (config.TokenStorageMode)
            {
                case TokenStorageMode.LocalStorage:
                case TokenStorageMode.DemoSimulatorStagelight:
                    // A failure from AppUtils.GetExecutableFolder or the TokenLocalStorage
                    // constructor is caught here, and construction continues with the remaining
                    // steps.
                    try
                    {
                        string executableFolder = AppUtils.GetExecutableFolder();
                        TokenStorage = new TokenLocalStorage(
                            System.IO.Path.Combine(executableFolder, "Auth", config.TokenLocalStorageFilePath)
                        );
                        // The path is combined a second time for the message and matches the one
                        // passed to TokenLocalStorage.
                        if (cb!=null)
                        {
                            cb("Path: "+ System.IO.Path.Combine(executableFolder, "Auth", config.TokenLocalStorageFilePath));
                        }
                    }
                    catch (Exception ex)
                    {
                        // Only the exception message is reported; the stack trace is dropped.
                        if (cb != null)
                        {
                            cb("Path fail : "+ex.Message);
                        }
                    }
                        
                    break;
                case TokenStorageMode.SessionStorage:
                    TokenStorage = new TokenSessionStorage();
                    break;
                case TokenStorageMode.PlayerPrefs:
                    TokenStorage = new TokenPlayerPrefsStorage();
                    break;
                default:
                    throw new Exception("Invalid Token Storage");
            }

            // From here on, the steps match the first constructor line for line: auth client,
            // shared interceptors, helpers, service clients, then debug flags.
            var authApiClient = new AuthApiClient(new Uri(EnvExt.ResolveApiEndpoint(config.Env, "auth")));
            authApiClient.SetDebugEnabled(config.DebugEnabled);

            var interceptors = new List<IRequestInterceptor>();

            interceptors.Add(new DefaultHeadersProvider
            {
                 { "client_id", config.ClientId },
                { "secret_key", config.SecretKey },
                    { "x-api-key", config.ApiKey },
                    { "client-id", config.ClientId },
                    { "secret-key", config.SecretKey }
            });

            if (config.AutoRefreshTokenProviderEnable)
            {
                interceptors.Add(new AutoRefreshTokenProvider(
                    authApiClient,
                    TokenStorage,
                    false,
                    "Bearer",

                    headerName: "Authorization",
                    requestFilter: (request) =>
                    {
                        // Handle not requiring bearer token
                        return true;
                    }));
            }

            ApiRequest = new WebRequestHelper(EnvExt.ResolveVrWorldApiEndpoint(config.Env));
            ApiProfileRequest = new WebRequestHelper(EnvExt.ResolveProfileApiEndpoint(config.Env));
            WorldPlayListRequest = new WebRequestHelper(EnvExt.ResolveVrWorldApiEndpoint(config.Env) ?? "");
            AuthRequest = new WebRequestHelper(new Uri(EnvExt.ResolveSsoApiEndpoint(config.Env, "auth")).ToString());

            IdPublicApiClient = new IdPublicApiClient(new Uri(EnvExt.ResolvePublicServiceApiEndpoint(config.Env, "id")), interceptors);
            IdApiClient = new IdApiClient(new Uri(EnvExt.ResolveServiceApiEndpoint(config.Env, "id")), interceptors);

            User = new UserApiClient(new Uri(EnvExt.ResolveApiEndpoint(config.Env, "user")), interceptors);

            Audio = new AudioApiClient(new Uri(EnvExt.ResolveServiceApiEndpoint(config.Env, "resource-management")), interceptors);
            Creator = new CreatorApiClient(new Uri(EnvExt.ResolveApiEndpoint(config.Env, "tenant")), interceptors);
            Streaming = new StreamingApiClient(new Uri(EnvExt.ResolveApiEndpoint(config.Env, "streaming")), interceptors);
            MasterServerRegion = new MasterServerRegionApiClient(new Uri(EnvExt.ResolveMasterServerGraphQLEndpoint(config.Env)), interceptors);
            MasterServerJoinWorld = new MasterServerJoinWorldApiClient(new Uri(EnvExt.ResolveMasterServerGraphQLEndpoint(config.Env)), interceptors);
            MasterServerServiceClient = new MasterServerServiceClient(new Uri(EnvExt.ResolveMasterServerServiceApiEndpoint(config.Env)), interceptors);
            AvatarServiceClient = new AvatarServiceClient(new Uri(EnvExt.ResolveServiceApiEndpoint(config.Env, "bff-avatar")), interceptors);
            EventServiceClient = new EventServiceClient(new Uri(EnvExt.ResolveServiceApiEndpoint(config.Env, "bff-world-events")), interceptors);
            ApiResourcesService = new ResourcesApiService(new Uri(EnvExt.ResolveResourcesApiEndpoint(config.Env)));

            IdPublicApiClient.SetDebugEnabled(config.DebugEnabled);
            User.SetDebugEnabled(config.DebugEnabled);
            Audio.SetDebugEnabled(config.DebugEnabled);
            Creator.SetDebugEnabled(config.DebugEnabled);
            Streaming.SetDebugEnabled(config.DebugEnabled);
            MasterServerServiceClient.SetDebugEnabled(config.DebugEnabled);
            MasterServerRegion.SetDebugEnabled(config.DebugEnabled);
            AvatarServiceClient.SetDebugEnabled(config.DebugEnabled);
        }

        /// <summary>
        ///     Calls Global API Update.
        /// </summary>
        public async Task<string> GetAudioVideoUrlById(int resourceId)
        {
            // The call goes straight to the Creator client with no extra handling, so its result
            // and any exception pass through unchanged.
            return await Creator.GetResourceSignedUrl(resourceId);
        }

        /// <summary>
        /// Fetch a token (id_token) using OAuth2 password flow
        /// </summary>
        public async Task<(string tokenNullable, string errorNullable)> FetchTokenRequestAsync(string email, string password, string grantType = "password", int maxRetries = 2, bool isTokenExpired = false)
        {
            // Construct the complete token endpoint URL
            string url = EnvExt.ResolveSsoApiEndpoint(CurrentConfig.Env, "token");

            // Check network connectivity
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                // The check happens before any form or request is built, so an offline device gets
                // this message without any network attempt.
                return (null, "No internet connection. Please check your network and try again.");
            }

            // Create the request form with required parameters
            WWWForm form = new WWWForm();
            // When isTokenExpired is true, no credentials are sent, and only grant_type,
            // client_id, client_secret and scope reach the token endpoint.
            if(!isTokenExpired)
            {
                form.AddField("email", email);
                form.AddField("password", password);
            }
            // This client_id and scope differ from the class constants. The scope here, for
            // instance, omits api:write.
            form.AddField("grant_type", grantType);
            form.AddField("client_id", "app");
            form.AddField("client_secret", "<client-secret>");
            form.AddField("scope", "openid offline_access api:read");

            // Retry mechanism for network connectivity issues
            int retryCount = 0;
            // With the default maxRetries of 2, up to three attempts are made, because retryCount
            // takes the values 0, 1 and 2. Only connection errors lead to another pass.
            while (retryCount <= maxRetries)
            {
                // Create a new web request for each attempt
                using (UnityWebRequest request = UnityWebRequest.Post(url, form))
                {
                    // Set Device-Id
                    string devId = Constant.GetDeviceByCodeId();
                    // The device id is looked up first through GetDeviceByCodeId, then through
                    // GetDeviceId; whichever is non-empty first becomes the Device-Id header.
                    if (string.IsNullOrEmpty(devId))
                    {
                        devId = Constant.GetDeviceId();
                    }
                    // When neither lookup yields an id, the request is flagged with First-Open. A
                    // new GUID is then generated and passed to Constant.SetDeviceId before it is
                    // used as the Device-Id.
                    if (string.IsNullOrEmpty(devId))
                    {
                        // Lần đầu tiên mở app, chưa có device-id
                        request.SetRequestHeader("First-Open", "true");
                        devId = Guid.NewGuid().ToString();
                        Constant.SetDeviceId(devId);
                    }
                    // The id is chosen again on every retry, but after a GUID has been stored by
                    // SetDeviceId, the later attempts go through the same lookups first.
                    request.SetRequestHeader("Device-Id", devId);
                    Debug.Log($"[FetchTokenRequestAsync] Device-Id: {devId}");

                    // Set Device Info
                    request.SetRequestHeader("Device-Info", $"Model: {SystemInfo.deviceModel} OS: {SystemInfo.operatingSystem} DeviceId: {SystemInfo.deviceUniqueIdentifier}");
                    // Set a reasonable timeout

                    request.timeout = 10;

                    // A buffer handler is set so the response body can be read as text both on
                    // success and on a protocol error.
                    request.downloadHandler = new DownloadHandlerBuffer();

                    // Exceptions from sending, from JSON or JWT parsing, from SetToken's callers,
                    // or from TokenStorage.StoreAsync all fall into the catch below and produce
                    // one generic message.
                    try
                    {
                        // Send the request and wait for completion
                        UnityWebRequestAsyncOperation operation = request.SendWebRequest();
                        // Polls completion with Task.Yield instead of blocking, so the awaiting
                        // code resumes on the caller's context between checks.
                        while (!operation.isDone)
                        {
                            await Task.Yield();
                        }

                        // Check the result
                        if (request.result == UnityWebRequest.Result.Success)
                        {
                            // Parse the response
                            TokenResponse tokenResp = JsonUtility.FromJson<TokenResponse>(request.downloadHandler.text);

                            // Set token for future requests
                            SetToken(tokenResp.id_token);

                            // Parse the JWT token
                            var token = new JwtSecurityTokenHandler().ReadToken(tokenResp.id_token) as JwtSecurityToken;
                            // If the id_token cannot be read as a JwtSecurityToken, an empty token
                            // stands in, so the stored Expiry comes from a token that carries no
                            // claims.
                            if (token == null)
                            {
                                Debug.LogError("[FetchTokenRequestAsync] Failed to read JWT token.");
                                // SetToken has already run at this point, so the helpers and the
                                // login event see the id_token even when this fallback is taken.
                                token = new JwtSecurityToken();
                            }

                            // Store the token info
                            await TokenStorage.StoreAsync(new TokenInfo
                            {
                                AccessToken = tokenResp.id_token,
                                RefreshToken = tokenResp.refresh_token,
                                Expiry = token.ValidTo.ToLocalTime()
                            });

                            Debug.Log("[FetchTokenRequestAsync] Token stored successfully.");

                            // Return the token
                            return (tokenResp.id_token, null);
                        }
                        else
                        {
                            // Handle different types of errors
                            string errorMessage = request.error;

                            // The message starts from request.error and is replaced by friendlier
                            // text for each recognised result kind.
                            switch (request.result)
                            {
                                case UnityWebRequest.Result.ConnectionError:
                                    // Handle network connectivity issues
                                    errorMessage = "Failed to connect to the server. Please check your internet connection.";
                                    break;

                                case UnityWebRequest.Result.ProtocolError:
                                    // Try to extract detailed error info from the response
                                    try
                                    {

                                        // For HTTP errors, the server's error_description is
                                        // preferred when present. A body of
                                        // {"error":"invalid_grant","error_description":"Wrong
                                        // password"}, for example, returns "Wrong password".
                                        ErrorResponse errorResponse = JsonUtility.FromJson<ErrorResponse>(request.downloadHandler.text);
                                        if (errorResponse != null && !string.IsNullOrEmpty(errorResponse.error_description))
                                        {
                                            errorMessage = errorResponse.error_description;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Debug.LogError($"[FetchTokenRequestAsync] Failed to parse error response: {ex.Message}");
                                    }
                                    break;

                                case UnityWebRequest.Result.DataProcessingError:
                                    errorMessage = "Error processing the server response.";
                                    break;
                            }
                            // Retry for connection errors
                            if (request.result == UnityWebRequest.Result.ConnectionError && retryCount < maxRetries)
                            {
                                // The back-off grows linearly: 1000 ms after the first connection
                                // error and 2000 ms after the second. Continuing exits the using
                                // block, which disposes this request before the next one is built.
                                retryCount++;
                                Debug.Log($"[FetchTokenRequestAsync] Retry {retryCount}/{maxRetries} after connection error.");
                                await Task.Delay(1000 * retryCount);
                                continue;
                            }

                            // This is reached on a non-connection failure, or on a connection
                            // error once retryCount equals maxRetries. A third connection error
                            // with the defaults therefore returns the connection message here.
                            return (null, errorMessage);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception ends the method at once; it is not retried, even on an
                        // attempt before the last.
                        Debug.LogError($"[FetchTokenRequestAsync] Unexpected error: {ex.Message}");
                        return (null, "An unexpected error occurred. Please try again later.");
                    }
                }
            }

            // Every pass through the loop either returns or continues, so this line is reached
            // only when maxRetries is negative and the loop never runs.
            return (null, "Max retries reached. Unable to connect to the server.");
        }

        /// <summary>
        /// Stores the token under the "Token" PlayerPrefs key and in all four helpers, including
        /// when the token is null or empty. Only a non-empty token goes on to parsing and
        /// notification.
        /// </summary>
        public void SetToken(string idToken)
        {
            PlayerPrefs.SetString("Token", idToken);
            AuthRequest.SetToken(idToken);
            ApiRequest.SetToken(idToken);
            ApiProfileRequest.SetToken(idToken);
            WorldPlayListRequest.SetToken(idToken);

            // Notify that user session has changed and clear cache if needed
            if (!string.IsNullOrEmpty(idToken))
            {
                try
                {
                    // A token that cannot be parsed throws here and is caught below. In that case
                    // the helpers and PlayerPrefs keep the new value, but no notification is sent.
                    var token = new JwtSecurityTokenHandler().ReadToken(idToken) as JwtSecurityToken;
                    if (token != null)
                    {
                        string userId = token.Subject;
                        // The session-change broadcast uses the JWT subject claim and is skipped
                        // when that claim is empty.
                        if (!string.IsNullOrEmpty(userId))
                        {
                            Elrenex._App.Core.ElrenexServiceSdk.ServiceInfrastructure.Caching.CacheSessionBroadcaster.NotifySessionChanged(userId);
                        }
                        // The event fires even when the subject is empty, and it reuses the same
                        // id_token as both the access token and the id token.
                        HandleLoginResponse?.Invoke(new UserCredential { userId = userId, credential = new Credential { accessToken = idToken, idToken = idToken } });
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogError($"[ElrenexApi] Failed to parse JWT token for user session: {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Gọi endpoint token với grant_type refresh_token từ server
        /// </summary>
        public async Task<(string tokenNullable, string errorNullable)> FetchRefreshTokenAsync(string refreshTokenValue)
        {
            // Both this method and FetchTokenRequestAsync post to the same SSO "token" endpoint,
            // differing only in grant type and form fields.
            var url = EnvExt.ResolveSsoApiEndpoint(CurrentConfig.Env, "token");

            // Check network connectivity
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                // This is the same offline short-circuit as the password flow. Unlike that flow,
                // this method makes a single attempt with no retry loop and sends no Device-Id or
                // Device-Info headers.
                return (null, "No internet connection. Please check your network and try again.");
            }

            // Tạo form
            var form = new WWWForm();
            // The refresh grant sends only the refresh token with the client fields, with no email
            // or password.
            form.AddField("grant_type", "refresh_token");
            form.AddField("refresh_token", refreshTokenValue);
            form.AddField("client_id", "app");
            form.AddField("client_secret", "<client-secret>");
            form.AddField("scope", "openid offline_access api:read");

            // Tạo request
            using (var request = UnityWebRequest.Post(url, form))
            {
                // Set a reasonable timeout
                request.timeout = 10;

                // Buffered so the error branch can read the server's JSON error body.
                request.downloadHandler = new DownloadHandlerBuffer();

                // Parsing, storage and helper updates all sit inside this try, so a failure at any
                // of them returns the generic message instead of throwing.
                try
                {
                    // Gửi request và chờ phản hồi
                    var operation = request.SendWebRequest();
                    // Same Task.Yield polling as the password flow.
                    while (!operation.isDone)
                    {
                        await Task.Yield();
                    }

                    // Kiểm tra lỗi
                    if (request.result != UnityWebRequest.Result.Success)
                    {
                        // Handle different types of errors
                        string errorMessage = request.error;

                        // Each error kind is mapped as in FetchTokenRequestAsync. The log tags
                        // below also reuse that method's name.
                        switch (request.result)
                        {
                            case UnityWebRequest.Result.ConnectionError:
                                // Handle network connectivity issues
                                errorMessage = "Failed to connect to the server. Please check your internet connection.";
                                break;

                            case UnityWebRequest.Result.ProtocolError:
                                // Try to extract detailed error info from the response
                                try
                                {

                                    ErrorResponse errorResponse = JsonUtility.FromJson<ErrorResponse>(request.downloadHandler.text);
                                    if (errorResponse != null && !string.IsNullOrEmpty(errorResponse.error_description))
                                    {
                                        errorMessage = errorResponse.error_description;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Debug.LogError($"[FetchTokenRequestAsync] Failed to parse error response: {ex.Message}");
                                }
                                break;

                            case UnityWebRequest.Result.DataProcessingError:
                                errorMessage = "Error processing the server response.";
                                break;
                        }

                        // Failures return immediately, and TokenStorage and the helpers keep their
                        // previous values.
                        return (null, errorMessage);
                    }

                    // Parse phản hồi
                    TokenResponse tokenResp = JsonUtility.FromJson<TokenResponse>(request.downloadHandler.text);

                    // Parse the JWT token
                    var token = new JwtSecurityTokenHandler().ReadToken(tokenResp.id_token) as JwtSecurityToken;
                    // Same empty-token fallback as the password flow, so Expiry comes from a
                    // claimless token when the id_token is unreadable.
                    if (token == null)
                    {
                        Debug.LogError("[FetchTokenRequestAsync] Failed to read JWT token.");
                        token = new JwtSecurityToken();
                    }

                    // Store the token info
                    await TokenStorage.StoreAsync(new TokenInfo
                    {
                        AccessToken = tokenResp.id_token,
                        RefreshToken = tokenResp.refresh_token,
                        Expiry = token.ValidTo.ToLocalTime()
                    });

                    // Storage is written before the helpers are updated, so an exception from
                    // StoreAsync leaves the helpers on the old token.
                    Debug.Log("[FetchTokenRequestAsync] Token stored successfully.");

                    // Return the token
                    AuthRequest.SetToken(tokenResp.id_token);
                    // The helpers are updated directly rather than through SetToken, so this path
                    // neither writes PlayerPrefs, broadcasts a session change, nor raises
                    // HandleLoginResponse.
                    ApiRequest.SetToken(tokenResp.id_token);
                    ApiProfileRequest.SetToken(tokenResp.id_token);
                    WorldPlayListRequest.SetToken(tokenResp.id_token);
                    return (tokenResp.id_token, null);
                }
                catch (Exception ex)
                {
                    // Any exception, including one from the JWT handler or the storage layer, is
                    // collapsed into the same generic message.
                    Debug.LogError($"[FetchTokenRequestAsync] Unexpected error: {ex.Message}");
                    return (null, "An unexpected error occurred. Please try again later.");
                }
            }
        }

        /// <summary>
        /// Xoa token (dang xuat) va thong bao dang xuat cho server
        /// </summary>
        public async Task LogoutFromCurrentSession()
        {
            // Local tokens are cleared before the server is contacted. SetToken is not called
            // here, so AuthRequest still holds whatever token it was last given when it sends the
            // logout request below.
            TokenStorage.Clear();

            // Clear avatar cache on logout
            AvatarServiceClient?.ClearSessionCache();

            // API logout
            var response = await AuthRequest.GetAsync("/logout");
            // A null or empty response ends the method silently, without logging.
            if (string.IsNullOrEmpty(response))
                return;

            // Kiểm tra theo kiểu chuỗi (thay vì deserialize)
            if (response.Contains("\"success\":true"))
            {
                // Success is judged by an exact substring. A body of {"success":true} matches, but
                // {"success": true} with a space after the colon is logged as a failed call.
                Debug.LogWarning("LogoutFromCurrentSession OK !");
            }
            else
            {
                Debug.LogWarning("LogoutFromCurrentSession call failed ! " + response);
            }
        }

        /// <summary>
        /// Bước 1: Gọi API device/authorization của SSO để lấy device_code, user_code, ...
        /// </summary>
        public async Task<DeviceAuthResponse> RequestDeviceAuthorizationAsync(
            System.Threading.CancellationToken cancellationToken = default)
        {
            // Checks cancellation before any form or request is built, so an already-cancelled
            // token throws OperationCanceledException without touching the network.
            cancellationToken.ThrowIfCancellationRequested();
            // This form uses the class constants for the client id and scope, not the "app" values
            // used by the password and refresh grants.
            var form = new WWWForm();
            form.AddField("client_id", ClientId);
            form.AddField("scope", Scope);

            using (UnityWebRequest request =
                   UnityWebRequest.Post(EnvExt.ResolveSsoApiEndpoint(CurrentConfig.Env, "device/auth"), form))
            {
                // The registration is declared outside the try so that the finally can always
                // dispose it, even if registering itself throws.
                var registration = default(System.Threading.CancellationTokenRegistration);
                try
                {
                    // On cancellation, the request is aborted if it has not finished, which
                    // completes the operation and lets the await below resume.
                    registration = cancellationToken.Register(() =>
                    {
                        if (request != null && !request.isDone)
                        {
                            request.Abort();
                        }
                    });
                    // A TaskCompletionSource bridges Unity's completed callback into an awaitable
                    // task, instead of polling with Task.Yield.
                    var tcs = new TaskCompletionSource<bool>();
                    request.SendWebRequest().completed += _ => tcs.TrySetResult(true);
                    await tcs.Task;
                    // A cancelled request is not turned into OperationCanceledException here;
                    // whatever result the aborted request reports is handled like any other.
                    if (request.result != UnityWebRequest.Result.Success)
                    {
                        string errorMessage;
                        switch (request.result)
                        {
                            case UnityWebRequest.Result.ConnectionError:
                                errorMessage = "Connection error: " + request.error;
                                break;
                            case UnityWebRequest.Result.ProtocolError:
                                errorMessage =
                                    "HTTP error: " + request.error + $" (Status {request.responseCode})";
                                break;
                            case UnityWebRequest.Result.DataProcessingError:
                                errorMessage = "Data error: " + request.error;
                                break;
                            default:
                                errorMessage = "Unknown error: " + request.error;
                                break;
                        }

                        // Unlike the token methods, this flow signals failure by throwing an
                        // Exception whose message names the error kind. A 400 response, for
                        // example, yields a message that starts with "HTTP error:" and ends with
                        // "(Status 400)".
                        throw new Exception(errorMessage);
                    }

                    // JsonUtility maps the response JSON onto DeviceAuthResponse's fields by name,
                    // and the result is returned as-is.
                    var resp = JsonUtility.FromJson<DeviceAuthResponse>(request.downloadHandler.text);
                    return resp;
                }
                finally
                {
                    // The finally runs inside the using block, so the cancellation callback is
                    // removed before the request is disposed.
                    registration.Dispose();
                }
            }
        }

        /// <summary>
        /// Bước A: Lấy id_token / refresh_token bằng Device Code
        /// Gửi form: device_code, grant_type=device_code, client_id
        /// </summary>
        public async Task<TokenResponse> RequestTokenByDeviceCodeAsync(string deviceCode)
        {
            // Sends the device code with the class's device-code grant type and client id. Unlike
            // the password flow, there is no reachability check and no timeout.
            var form = new WWWForm();
            form.AddField("device_code", deviceCode);
            form.AddField("grant_type", GrantType);
            form.AddField("client_id", ClientId);

            // The request is created without a using statement; the finally at the end disposes it
            // on every path.
            UnityWebRequest request = UnityWebRequest.Post(EnvExt.ResolveSsoApiEndpoint(CurrentConfig.Env, "token"), form);

            try
            {
                var operation = request.SendWebRequest();
                while (!operation.isDone)
                {
                    await Task.Yield();
                }

                // Every non-success outcome ends in an exception. Callers tell the device-flow
                // states apart by the exact messages "authorization_pending" and "expired_token".
                if (request.result != UnityWebRequest.Result.Success)
                {
                    // Parse JSON error if possible
                    string responseText = request.downloadHandler?.text;
                    Debug.Log($"[LoginAuthen] Token request response: HTTP {request.responseCode}, Response: {responseText}");

                    // With an empty body, no parsing is attempted, and the network error is
                    // reported at once.
                    if (!string.IsNullOrEmpty(responseText))
                    {
                        try
                        {
                            // A body such as {"error":"authorization_pending"} fills
                            // errorResp.error and throws that exact message below.
                            var errorResp = JsonUtility.FromJson<ErrorResponse>(responseText);
                            if (errorResp != null && !string.IsNullOrEmpty(errorResp.error))
                            {
                                // Every exception thrown inside this inner try, including these
                                // deliberate ones, lands in the catch that follows. The message
                                // the caller finally sees is therefore rebuilt there.
                                if (errorResp.error == "authorization_pending")
                                    throw new Exception("authorization_pending");
                                else if (errorResp.error == "expired_token")
                                    throw new Exception("expired_token");
                                else
                                    throw new Exception($"OAuth error: {errorResp.error} - {errorResp.error_description}");
                            }
                            else
                            {
                                // If we can't parse as error response, check for raw text
                                if (responseText.Contains("\"error\":\"authorization_pending\""))
                                    throw new Exception("authorization_pending");
                                // The raw-text checks need the exact spelling
                                // "error":"expired_token", with no space after the colon.
                                if (responseText.Contains("\"error\":\"expired_token\""))
                                    throw new Exception("expired_token");
                                // A body with no parsable error field lands here before being
                                // rewrapped by the catch below.
                                throw new Exception($"Unknown OAuth error: {responseText}");
                            }
                        }
                        catch (Exception parseEx)
                        {
                            // Here authorization_pending and expired_token are thrown again with
                            // the same text when the raw body contains them. Anything else is
                            // rethrown prefixed with "JSON parse error:". A body of
                            // {"error":"access_denied"}, for example, reaches the caller as "JSON
                            // parse error: OAuth error: access_denied - , Response: …".
                            Debug.LogWarning($"Failed to parse error response: {parseEx.Message}, Response: {responseText}");
                            // If JSON parsing fails, fall back to raw text check
                            if (responseText.Contains("\"error\":\"authorization_pending\""))
                                throw new Exception("authorization_pending");
                            if (responseText.Contains("\"error\":\"expired_token\""))
                                throw new Exception("expired_token");
                            throw new Exception($"JSON parse error: {parseEx.Message}, Response: {responseText}");
                        }
                    }
                    else
                    {
                        // This is reached when the response has no body text at all, for example
                        // after a connection failure.
                        throw new Exception($"Network error: {request.error}, Response: {responseText}");
                    }
                }

                // Parse JSON { "id_token", "refresh_token" }
                try
                {
                    // On success, JsonUtility fills TokenResponse's fields by name. Nothing is
                    // stored or applied to the helpers; the caller decides what to do with the
                    // tokens.
                    var resp = JsonUtility.FromJson<TokenResponse>(request.downloadHandler.text);
                    return resp;
                }
                catch (Exception parseEx)
                {
                    Debug.LogError($"Token JSON parse error: {parseEx.Message}, Response: {request.downloadHandler?.text}");
                    throw new Exception($"JSON parse error: {parseEx.Message}");
                }
            }
            finally
            {
                // The null-conditional is defensive, since the request is created before the try
                // and cannot be null when this runs.
                request?.Dispose();
            }
        }
    }
}
