/*
 * Wraps the profile REST endpoints of the injected API client with a two-layer
 * stale-while-revalidate cache: an in-memory layer backed by a persistent store. Every read goes
 * through FetchProfileGetCachedAsync with a string key from the Build helpers. The cache may
 * answer from stored data and refresh it later, passing the fresh value to the caller's
 * onRevalidated. After a successful write, the client registers a mutation and invalidates the
 * self-profile entry, plus the by-id entry when a user id is known. Construct must run before any
 * request, since it supplies the API client and subscribes to session changes. ClearSessionCache
 * empties both layers and replaces the session cancellation token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Elrenex._App.Core.ElrenexServiceSdk.ServiceInfrastructure.Caching;
using Elrenex._App.Shared.Datas.ProfileAPI;
using Elrenex.Core.Log;
using Elrenex.Core.ElrenexApiSdk;
using Elrenex.Shared.Datas;
using UnityEngine;
using VContainer;
using Config = Elrenex.Core.ElrenexApiSdk.Config;

namespace Elrenex.Service.Profile
{
    /// <summary>
    /// Block-status payload, deserialized from snake_case keys into properties.
    /// </summary>
    public class ProfileBlockData
    {
        [JsonProperty("user_id")] public string UserId { get; set; }
        [JsonProperty("blocked_id")] public string BlockedId { get; set; }
        [JsonProperty("region")] public string Region { get; set; }
        [JsonProperty("created_at")] public string CreatedAt { get; set; }
    }
    
    public class ProfileServiceClient: IDisposable
    {
        /// <summary>
        /// Stays null until VContainer calls Construct. Any request made before that fails.
        /// </summary>
        private ElrenexApi _elrenexApi;
        private const string MYPROFILEAPI = "/profile";
        private const string PROFILESEARCHAPI = "/profile/search";
        /// <summary>
        /// The same persistent store is passed to the cache as its second layer and is also cleared
        /// and shut down directly by this class.
        /// </summary>
        private PersistentL2Cache _l2Cache;
        private DoubleLayerSwrCache _cacheManager;

        internal const string SelfProfileCacheKey = "GetProfileAsync|self";
        /// <summary>
        /// Example: keyword "ann", limit 20, offset 0 gives
        /// "GetListProfileSearchAsync|q=ann|l=20|o=0". A null keyword becomes empty, so null and ""
        /// share one entry.
        /// </summary>
        internal static string BuildProfileSearchCacheKey(string keyword, int limit, int offset) =>
            $"{nameof(GetListProfileSearchAsync)}|q={keyword ?? ""}|l={limit}|o={offset}";
        /// <summary>
        /// Keys embed the raw user id. Callers that check for empty ids never reach these with one.
        /// </summary>
        internal static string BuildProfileBlockCacheKey(string userId) =>
            "CheckProfileBlockAsync|u=" + userId;
        internal static string BuildProfileByIdCacheKey(string userId) =>
            "GetProfileByID|id=" + userId;
        /// <summary>
        /// Both TTLs are passed as overrides in place of the five-minute default freshness set in
        /// the constructor.
        /// </summary>
        private static readonly TimeSpan SearchListTtl = TimeSpan.FromMinutes(2);
        private static readonly TimeSpan BlockStatusTtl = TimeSpan.FromMinutes(2);

        /// <summary>
        /// Raised by ClearSessionCache after the old session token is cancelled and before that
        /// token source is disposed.
        /// </summary>
        public event Action SessionCacheCleared;

        /// <summary>
        /// Replaced on every ClearSessionCache. The cache reads the current token through a
        /// delegate, so it always sees the newest one.
        /// </summary>
        private CancellationTokenSource _cacheSessionCts = new CancellationTokenSource();

        /// <summary>
        /// Reads the cache only and never triggers a request. The same goes for the other
        /// TryGetCached methods.
        /// </summary>
        public bool TryGetCachedSelfProfile(out RootData value)
            => _cacheManager.TryGet(SelfProfileCacheKey, out value);

        public bool TryGetCachedProfileById(string userId, out ApiResponse<ProfileData> value)
        {
            value = null;
            // An empty id reports a miss without touching the cache, matching GetProfileByID,
            // which returns null for such ids.
            if (string.IsNullOrEmpty(userId))
            {
                return false;
            }

            var cacheKey = BuildProfileByIdCacheKey(userId);
            return _cacheManager.TryGet(cacheKey, out value);
        }

        public bool TryGetCachedProfileSearch(string keyword, int limit, int offset, out ApiResponse<ProfileListData> value)
        {
            // No empty check here, since an empty or null keyword still forms a valid key.
            var cacheKey = BuildProfileSearchCacheKey(keyword, limit, offset);
            return _cacheManager.TryGet(cacheKey, out value);
        }

        public bool TryGetCachedBlockStatus(string userId, out ApiResponse<ProfileBlockData> value)
        {
            value = null;
            if (string.IsNullOrEmpty(userId))
            {
                return false;
            }

            var cacheKey = BuildProfileBlockCacheKey(userId);
            return _cacheManager.TryGet(cacheKey, out value);
        }

        // Single place to bind a GET endpoint to the SWR cache; callers only choose key/path/TTL/revalidation.
        private Task<T> FetchProfileGetCachedAsync<T>(
            string cacheKey,
            string endpoint,
            bool forceRefresh,
            CancellationToken cancellationToken,
            TimeSpan? ttlOverride = null,
            Action<T> onRevalidated = null)
        {
            // The cache calls this loader when it needs data. The loader GETs the endpoint and
            // deserializes the body into T. A null ttlOverride leaves the cache's five-minute
            // default in force.
            return _cacheManager.GetWithSwrAsync(
                cacheKey,
                async ct =>
                {
                    var rsp = await _elrenexApi.ApiProfileRequest.GetAsync(endpoint);
                    return JsonConvert.DeserializeObject<T>(rsp);
                },
                forceRefresh,
                cancellationToken,
                onRevalidated,
                ttlOverride);
        }

        private void InvalidateSelfProfileCache()
        {
            _cacheManager.Invalidate(SelfProfileCacheKey);
        }

        private void InvalidateProfileByIdCache(string userId)
        {
            // A missing id means there is no by-id entry to drop, so nothing is invalidated.
            if (string.IsNullOrEmpty(userId))
            {
                return;
            }

            var cacheKey = BuildProfileByIdCacheKey(userId);
            _cacheManager.Invalidate(cacheKey);
        }

        /// <summary>
        /// Either signal is enough. StatusCode 201 with Status "Success" passes through the
        /// case-insensitive match; StatusCode 404 with Status "error" fails.
        /// </summary>
        private static bool IsRootSuccess(RootData root) =>
            root.StatusCode == 200 || string.Equals(root.Status, "success", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Read on every call by the getSessionToken delegate given to the cache, so it tracks the
        /// latest token source.
        /// </summary>
        public CancellationToken CacheSessionCancellationToken => _cacheSessionCts.Token;

        public ProfileServiceClient()
        {
            // The persistent layer is named "profile" and lives under Unity's persistent data
            // path.
            _l2Cache = new PersistentL2Cache("profile", Application.persistentDataPath);
            // At most 100 entries are held in memory, and entries count as fresh for five minutes
            // unless a call overrides the TTL.
            _cacheManager = new DoubleLayerSwrCache(l1Capacity: 100, defaultFreshFor: TimeSpan.FromMinutes(5),
                l2: _l2Cache, exposeL1CountForTests: false, getSessionToken: () => CacheSessionCancellationToken);
            // Shutting down the persistent layer on quit lets it finish its work even if Dispose
            // is never called.
            Application.quitting += OnAppQuitting;
        }

        private void OnAppQuitting()
        {
            _l2Cache?.Shutdown();
        }

        /// <summary>
        /// Method injection by VContainer. The static session event is subscribed here and
        /// unsubscribed in Dispose.
        /// </summary>
        [Inject]
        public void Construct(ElrenexApi elrenexApi)
        {
            _elrenexApi = elrenexApi;
            CacheSessionBroadcaster.OnUserSessionChanged += SetUserSession;
        }

        public void SetUserSession(string userId)
        {
            // Empty ids are ignored, so the cache keeps the previous session.
            if (string.IsNullOrEmpty(userId)) return;
            _cacheManager.SetUserSession(userId);
        }

        /// <summary>
        /// Order matters. First both layers are emptied. Then the token source is swapped
        /// atomically, so anyone reading CacheSessionCancellationToken gets the new token. Next the
        /// old token is cancelled to stop work tied to the previous session. Finally the event is
        /// raised, and the old source is disposed in finally even if a handler throws.
        /// </summary>
        public void ClearSessionCache()
        {
            _cacheManager.Clear();
            _l2Cache.Clear();
            var previousCts = Interlocked.Exchange(ref _cacheSessionCts, new CancellationTokenSource());
            previousCts.Cancel();
            try
            {
                SessionCacheCleared?.Invoke();
            }
            finally
            {
                previousCts.Dispose();
            }
        }

        /// <summary>
        /// Undoes both subscriptions, so a disposed client no longer reacts to session changes or
        /// to quitting.
        /// </summary>
        public void Dispose()
        {
            CacheSessionBroadcaster.OnUserSessionChanged -= SetUserSession;
            Application.quitting -= OnAppQuitting;
            _cacheManager?.Dispose();
            _l2Cache?.Shutdown();
        }

        public async Task<RootData> GetProfileAsync(
            bool forceRefresh = false,
            CancellationToken cancellationToken = default,
            Action<RootData> onRevalidated = null)
        {
            // Uses the default freshness, with no TTL override.
            return await FetchProfileGetCachedAsync<RootData>(
                SelfProfileCacheKey,
                MYPROFILEAPI,
                forceRefresh,
                cancellationToken,
                null,
                onRevalidated
            );
        }

        public async Task<ProfileData> GetProfile(
            bool forceRefresh = false,
            CancellationToken cancellationToken = default,
            Action<ProfileData> onRevalidated = null)
        {
            // Wraps a ProfileData callback as a RootData callback. A null callback stays null, so
            // the cache gets nothing to call.
            Action<RootData> adapt = onRevalidated == null ? null : (freshRoot => onRevalidated(freshRoot.Data));
            var root = await GetProfileAsync(forceRefresh, cancellationToken, adapt);
            return root.Data;
        }

        public async Task<ApiResponse<ProfileData>> GetProfileByID(
            string userId,
            bool forceRefresh = false,
            CancellationToken cancellationToken = default,
            Action<ApiResponse<ProfileData>> onRevalidated = null)
        {
            // Returns null without any request or cache lookup, so callers must handle a null
            // response.
            if (string.IsNullOrEmpty(userId))
            {
                return null;
            }

            var cacheKey = BuildProfileByIdCacheKey(userId);
            return await FetchProfileGetCachedAsync<ApiResponse<ProfileData>>(
                cacheKey,
                endpoint: MYPROFILEAPI + "/" + userId,
                forceRefresh,
                cancellationToken,
                null,
                onRevalidated
            );
        }

        /// <summary>
        /// Check if a user is a friend by fetching their profile.
        /// Uses the cached GetProfileByID API.
        /// </summary>
        /// <param name="userId">The user ID to check friendship status for.</param>
        /// <returns>True if the user is a friend, false otherwise.</returns>
        public async Task<bool> IsFriendAsync(string userId)
        {
            // Goes through the cache, so a stale cached profile can answer. A null response or
            // missing Data yields false.
            var response = await GetProfileByID(userId);
            return response?.Data != null && response.Data.IsFriend;
        }

        public async Task<RootData> CreateNewProfileAsync(ProfileDataBase profileDataReq)
        {
            // ISO dates, and RoundtripKind keeps each DateTime's kind or offset when serialized.
            var jsonSetting = new JsonSerializerSettings
            {
                DateFormatHandling = DateFormatHandling.IsoDateFormat,
                DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind,
            };
            var json = JsonConvert.SerializeObject(profileDataReq, jsonSetting);
            var rsp = await _elrenexApi.ApiProfileRequest.PostAsync(MYPROFILEAPI, json);
            var root = JsonConvert.DeserializeObject<RootData>(rsp);
            // On failure the response is returned as is and no cache entry is touched.
            if (IsRootSuccess(root))
            {
                // POST /profile may introduce or replace the self-profile, so drop its cached entry.
                _cacheManager.RegisterMutation(SelfProfileCacheKey);
                InvalidateSelfProfileCache();
            }
            return root;
        }

        /// <summary>
        /// A ProfileData argument binds to this overload. Success is read from the response's
        /// IsSuccess flag instead of IsRootSuccess.
        /// </summary>
        public async Task<ApiResponse<ProfileData>> UpdateProfileAsync(ProfileData request)
        {
            var json = JsonConvert.SerializeObject(request);
            var rsp = await _elrenexApi.ApiProfileRequest.PutAsync(MYPROFILEAPI, json);
            var profileUpdate = JsonConvert.DeserializeObject<ApiResponse<ProfileData>>(rsp);
            if (profileUpdate != null && profileUpdate.IsSuccess)
            {
                _cacheManager.RegisterMutation(SelfProfileCacheKey);
                InvalidateSelfProfileCache();
                // Without a user id on the request, only the self-profile entry is dropped.
                if (!string.IsNullOrEmpty(request?.UserId))
                {
                    var cacheKey = BuildProfileByIdCacheKey(request.UserId);
                    _cacheManager.RegisterMutation(cacheKey);
                    InvalidateProfileByIdCache(request.UserId);
                }
            }
            return profileUpdate;
        }

        /// <summary>
        /// Success is judged by IsRootSuccess. The by-id entry is dropped only when the runtime
        /// object is a ProfileData with an id.
        /// </summary>
        public async Task<RootData> UpdateProfileAsync(ProfileDataBase profileData)
        {
            var json = JsonConvert.SerializeObject(profileData);
            var rsp = await _elrenexApi.ApiProfileRequest.PutAsync(MYPROFILEAPI, json);
            var root = JsonConvert.DeserializeObject<RootData>(rsp);
            if (IsRootSuccess(root))
            {
                _cacheManager.RegisterMutation(SelfProfileCacheKey);
                InvalidateSelfProfileCache();
                if (profileData is ProfileData profile && !string.IsNullOrEmpty(profile.UserId))
                {
                    var cacheKey = BuildProfileByIdCacheKey(profile.UserId);
                    _cacheManager.RegisterMutation(cacheKey);
                    InvalidateProfileByIdCache(profile.UserId);
                }
            }
            return root;
        }
        
        /// <summary>
        /// Posts a fixed set of sample values to /profile. The response is discarded, and no cache
        /// entry is invalidated.
        /// </summary>
        public async Task CreateNewProfile()
        {
            var data = new
            {
                nick_name = "SampleUser",
                gender = "Male",
                country = "VietNam",
                bio = "Hello!",
                privacy = "private",
                phone_number = "5550100000",
                avatar_url = "https://avatar.example/sample",
                birthday = "2005-07-17T14:50:50+07:00"
            };
            string json = JsonConvert.SerializeObject(data);
            await _elrenexApi.ApiProfileRequest.PostAsync(MYPROFILEAPI, json);
        }

        /// <summary>
        /// Returns the raw response body to the caller. Cache invalidation and the update event
        /// happen only on a reported success.
        /// </summary>
        public async Task<string> UpdateProfile(ProfileData profileData)
        {
            var json = JsonConvert.SerializeObject(profileData);
            var rsp= await _elrenexApi.ApiProfileRequest.PutAsync(MYPROFILEAPI,json);
            
            // Only a non-empty response body that reports success counts as success here.
            if(!string.IsNullOrEmpty(rsp) && JsonConvert.DeserializeObject<ApiResponse<object>>(rsp)?.IsSuccess == true)
            {
                _cacheManager.RegisterMutation(SelfProfileCacheKey);
                InvalidateSelfProfileCache();
                if (!string.IsNullOrEmpty(profileData?.UserId))
                {
                    var cacheKey = BuildProfileByIdCacheKey(profileData.UserId);
                    _cacheManager.RegisterMutation(cacheKey);
                    InvalidateProfileByIdCache(profileData.UserId);
                }
                // Listeners receive the request object that was sent, not data parsed from the
                // server's reply.
                OnProfileServiceUpdated?.Invoke(profileData);
            }
            
            return rsp;
        }

        /// <summary>
        /// Raised only by UpdateProfile(ProfileData), not by the UpdateProfileAsync overloads.
        /// </summary>
        public event Action<ProfileData> OnProfileServiceUpdated;

        public async Task<ApiResponse<ProfileListData>> GetListProfileSearchAsync(string keyword, int limit, int offset,
            bool forceRefresh = false, CancellationToken cancellationToken = default,
            Action<ApiResponse<ProfileListData>> onRevalidated = null)
        {
            var cacheKey = BuildProfileSearchCacheKey(keyword, limit, offset);
            return await FetchProfileGetCachedAsync<ApiResponse<ProfileListData>>(
                cacheKey,
                endpoint:PROFILESEARCHAPI+ $"?nick_name={keyword}&limit={limit}&offset={offset}",
                forceRefresh,
                cancellationToken,
                SearchListTtl,
                onRevalidated
            );
        }
        
        public async Task<ApiResponse<ProfileListData>> GetListProfileFollowingAsync()
        {
            return new ApiResponse<ProfileListData>();
        }
        
        public async Task<ApiResponse<ProfileBlockData>> CheckProfileBlockAsync(string userId,
            bool forceRefresh = false, CancellationToken cancellationToken = default,
            Action<ApiResponse<ProfileBlockData>> onRevalidated = null)
        {
            // Uses the block TTL, so entries stay fresh for two minutes rather than five.
            var cacheKey = BuildProfileBlockCacheKey(userId);
            return await FetchProfileGetCachedAsync<ApiResponse<ProfileBlockData>>(
                cacheKey,
                endpoint:"/profile/block-status/" + userId,
                forceRefresh,
                cancellationToken,
                BlockStatusTtl,
                onRevalidated
            );
        }
        
        public async Task<string> GetNickNameById(string userId)
        {
            // Empty ids, null responses and missing Data all fall through to an empty string.
            var response = await GetProfileByID(userId);
            if (response?.Data != null)
            {
                return response.Data.NickName;
            }
            return string.Empty;
        }

        /// <summary>
        /// Accept a world invitation
        /// Status Code: 200 = success, 500 = error (already accepted)
        /// </summary>
        /// <param name="invitationId">The ID of the invitation to accept</param>
        /// <returns>"accepted" if already accepted, "success" if successful, otherwise the raw response</returns>
        public async Task<string> AcceptInvitationWorldAsync(string invitationId)
        {
            var rsp = await _elrenexApi.ApiProfileRequest.PutAsync($"/interaction/world/invitations/{invitationId}/accept", "");
            // A null body is returned unchanged as null.
            if(rsp is not null)
            {
                var response = JsonConvert.DeserializeObject<ApiResponse<object>>(rsp);
                // The error check runs before IsSuccess, so a 500 with Status "error" maps to
                // "accepted". Any other body that is not a success is returned raw.
                if(response.StatusCode == 500 && response.Status == "error")
                {
                    return "accepted";
                }
                if(response.IsSuccess)
                {
                    return "success";
                }
            }
            
           return rsp;
        }

        /// <summary>
        /// Reject a world invitation
        /// Status Code: 200 = success, 500 = error
        /// </summary>
        /// <param name="invitationId">The ID of the invitation to reject</param>
        /// <returns>"rejected" or "success" for a recognised response, otherwise the raw response; null on error</returns>
        public async Task<string> RejectInvitationWorldAsync(string invitationId)
        {
            try
            {
                var rsp = await _elrenexApi.ApiProfileRequest.DeleteAsync($"/interaction/world/invitations/{invitationId}/reject", "");
                if(rsp is not null){
                    var response = JsonConvert.DeserializeObject<ApiResponse<object>>(rsp);
                    // Here a 200 paired with Status "error" is the case mapped to "rejected", and
                    // it is tested before IsSuccess.
                    if(response.StatusCode == 200 && response.Status == "error")
                    {
                        return "rejected";
                    }
                    if(response.IsSuccess)
                    {
                        return "success";
                    }
                }
                return rsp;
            }
            catch (Exception)
            {
                // Any exception from the request or from parsing the reply is swallowed and
                // becomes null.
                return null;
            }
        }
    }
}
