/*
 * Fetches world lists and world details from the REST API through a two-layer cache: an in-memory
 * layer of 200 entries and a persistent layer named "world" under the app's persistent data path.
 * Each public getter builds a string cache key from a method-name constant and its arguments. It
 * then hands the cache a delegate that calls the API and unwraps the ApiResponse envelope through
 * HandleApiResponse. The constructor builds the caches, and VContainer then calls Construct, which
 * supplies the API and subscribes to user-session broadcasts. ClearSessionCache wipes both layers
 * and swaps the cancellation source whose token the cache reads. InvalidateWorldCache drops the
 * world's detail entry and every list family after a change to a world.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Elrenex._App.Core.ElrenexServiceSdk.ServiceInfrastructure.Caching;
using Elrenex.Core.ElrenexApiSdk;
using Elrenex.Shared.Datas;
using UnityEngine;
using VContainer;

namespace Elrenex.Service.Worlds
{
    public class WorldServiceClient : IDisposable
    {
        /// <summary>
        /// Null until Construct runs, so no fetch delegate may execute before injection has
        /// completed.
        /// </summary>
        private ElrenexApi _elrenexApi;

        /// <summary>
        /// Raised by ClearSessionCache after both cache layers are emptied and the old session
        /// token is cancelled.
        /// </summary>
        public event Action SessionCacheCleared;

        /// <summary>
        /// Replaced rather than reset on each clear; a cancelled source cannot be reused.
        /// </summary>
        private CancellationTokenSource _sessionCts = new CancellationTokenSource();

        /// <summary>
        /// Reads the field on each access, so the cache's getSessionToken lambda sees the new token
        /// as soon as a clear swaps the source.
        /// </summary>
        public CancellationToken SessionCancellationToken => _sessionCts.Token;

        private const string MYWORLDSAPI = "/vr/myworlds";
        /// <summary>
        /// Already contains "?", so callers append further parameters with "&amp;".
        /// </summary>
        private const string BASESEARCHAPI = "/vrworlds/search?publish_status=published&status=active&fuzziness=2&filter_owner=false&sort_order=desc";

        private readonly PersistentL2Cache   _l2Cache;
        private readonly DoubleLayerSwrCache _cacheManager;

        /// <summary>
        /// These names double as log labels and as cache-key prefixes; every key built below starts
        /// with one of them followed by "|", which is what the prefix invalidation in
        /// InvalidateWorldCache relies on.
        /// </summary>
        private const string MethodCreated = "GetCreatedWorldsAsync";
        private const string MethodCreatedByUser = "GetCreatedWorldsByUserIdAsync";
        private const string MethodRecommend = "GetRecommendWorldsAsync";
        private const string MethodRecently = "GetRecentlyWorldsAsync";
        private const string MethodTopTrending = "GetTopTrendingWorldsAsync";
        private const string MethodPopular = "GetPopularWorldsAsync";
        private const string MethodFavorite = "GetFavoriteWorldsAsync";
        private const string MethodWorldById = "GetWorldByID";
        private const string MethodListByUserId = "GetListWorldByUserID";
        private const string MethodSearchByName = "GetListWorldByName";

        /// <summary>
        /// Besides storing the API, this routes session changes to SetUserSession; Dispose removes
        /// that handler.
        /// </summary>
        [Inject]
        public void Construct(ElrenexApi elrenexApi)
        {
            _elrenexApi = elrenexApi;
            
            CacheSessionBroadcaster.OnUserSessionChanged += SetUserSession;
        }


        public WorldServiceClient()
        {
            // Both layers are built here rather than in Construct, so the cache exists before
            // injection. By default entries count as fresh for 5 minutes, and GetWorldByID and
            // GetListWorldByName override that.
            _l2Cache = new PersistentL2Cache("world", Application.persistentDataPath);
            _cacheManager = new DoubleLayerSwrCache(
                l1Capacity: 200,
                defaultFreshFor: TimeSpan.FromMinutes(5),
                l2: _l2Cache,
                exposeL1CountForTests: false,
                getSessionToken: () => SessionCancellationToken);
            // Shuts down the persistent layer on quit in case Dispose is never called; Dispose
            // removes this handler.
            Application.quitting += OnAppQuitting;
        }

        private void OnAppQuitting()
        {
            _l2Cache?.Shutdown();
        }

        public void SetUserSession(string userId)
        {
            // A null or empty id is ignored, so such a broadcast leaves the current cache session
            // unchanged.
            if (string.IsNullOrEmpty(userId)) return;
            _cacheManager.SetUserSession(userId);
        }

        public void ClearSessionCache()
        {
            // Both layers are emptied before the token swap, so no data from the old session
            // remains when the new token becomes visible.
            _cacheManager.Clear();
            _l2Cache.Clear();
            // Swaps atomically, so a concurrent reader of SessionCancellationToken gets either the
            // old source or the new one, never a missing one. Cancelling the old source signals
            // anything still holding its token.
            var oldCts = Interlocked.Exchange(ref _sessionCts, new CancellationTokenSource());
            oldCts.Cancel();
            try
            {
                SessionCacheCleared?.Invoke();
            }
            finally
            {
                // Disposes the old source even if a SessionCacheCleared handler throws; that
                // exception still propagates to the caller.
                oldCts.Dispose();
            }
        }

        public void Dispose()
        {
            CacheSessionBroadcaster.OnUserSessionChanged -= SetUserSession;
            Application.quitting -= OnAppQuitting;
            _cacheManager?.Dispose();
            _l2Cache?.Shutdown();
        }
        
        internal static string BuildWorldDetailCacheKey(string worldId)
        {
            // For example, id "abc" gives "GetWorldByID|id=abc". TryGetCachedWorldById and
            // GetWorldByID share this key.
            return $"{MethodWorldById}|id={worldId}";
        }

        internal static string CacheKeyLimitOffset(string methodName, int limit, int offset)
        {
            // For example, ("GetRecommendWorldsAsync", 5, 0) gives
            // "GetRecommendWorldsAsync|l=5|o=0", so each page is cached separately.
            return $"{methodName}|l={limit}|o={offset}";
        }

        internal static string CacheKeyUserIdLimitOffset(string methodName, string userId, int limit, int offset)
        {
            // A null userId is written as an empty value, so null and "" share one key.
            return $"{methodName}|u={userId ?? ""}|l={limit}|o={offset}";
        }

        internal static string CacheKeySearch(string methodName, string searchQuery, int limit, int offset, bool filterOwner)
        {
            // Null and empty queries share a key, and the bool renders as "True" or "False", which
            // keeps owner-filtered results apart from the rest.
            return $"{methodName}|q={searchQuery ?? ""}|l={limit}|o={offset}|f={filterOwner}";
        }

        /// <summary>Same L1 key as <see cref="GetWorldByID"/> detail path.</summary>
        public bool TryGetCachedWorldById(string worldId, out WorldData value)
        {
            value = null;
            // An empty id returns false without consulting the cache.
            if (string.IsNullOrEmpty(worldId))
            {
                return false;
            }
            return _cacheManager.TryGet(BuildWorldDetailCacheKey(worldId), out value);
        }

        public bool TryGetCachedWorldList(string cacheKey, out WorldListResult result)
        {
            result = null;
            // The key must come from the same helper the matching getter used, or it will never
            // match.
            return _cacheManager.TryGet(cacheKey, out result);
        }

        /// <summary>
        /// Handles API response and extracts data, handling errors and null responses
        /// </summary>
        private T HandleApiResponse<T>(string responseJson, string methodName) where T : class
        {
            // Null is the single failure signal. It covers an empty body, an undeserializable
            // body, a response that is not IsSuccess, and a JsonException. Exceptions of any other
            // type propagate to the caller.
            if (string.IsNullOrEmpty(responseJson))
            {
                Debug.LogWarning($"[WorldServiceClient] {methodName}: API returned null or empty response");
                return null;
            }

            try
            {
                var response = JsonConvert.DeserializeObject<ApiResponse<T>>(responseJson);

                if (response == null)
                {
                    Debug.LogWarning($"[WorldServiceClient] {methodName}: Failed to deserialize response");
                    return null;
                }

                if (!response.IsSuccess)
                {
                    // The error payload is re-serialized so that its structure shows in the log
                    // whatever its type.
                    Debug.LogWarning($"[WorldServiceClient] {methodName}: API returned error - StatusCode: {response.StatusCode}, Error: {JsonConvert.SerializeObject(response.Error)}");
                    return null;
                }

                return response.Data;
            }
            catch (JsonException jsonEx)
            {
                Debug.LogError($"[WorldServiceClient] {methodName}: JSON deserialization error - {jsonEx.Message}\nResponse: {responseJson}");
                return null;
            }
        }

        /// <summary>
        /// Handles API response for world list responses and extracts data, handling errors and null responses
        /// </summary>
        private WorldListResult HandleWorldListResponse(string responseJson, string methodName)
        {
            WorldListResult result = HandleApiResponse<WorldListResult>(responseJson, methodName);

            // Ensure we always return a valid result structure
            if (result == null)
            {
                // Failures become an empty list, so list callers never see null and the cache is
                // handed an empty result rather than null.
                result = new WorldListResult { Items = new List<WorldData>() };
            }

            return result;
        }
        
        /// <summary>
        /// Get world created by me
        /// </summary>
        /// <param name="limit">Number of worlds to return</param>
        /// <param name="offset">Offset for pagination</param>
        public Task<WorldListResult> GetCreatedWorldsAsync(
            int limit = 6,
            int offset = 0,
            bool forceRefresh = false,
            CancellationToken cancellationToken = default,
            Action<WorldListResult> onRevalidated = null)
        {
            // Defaults give "GetCreatedWorldsAsync|l=6|o=0"; the page is requested with the same
            // offset and limit.
            string cacheKey = CacheKeyLimitOffset(MethodCreated, limit, offset);
            return _cacheManager.GetWithSwrAsync(
                cacheKey,
                async ct =>
                {
                    string responseJson = await _elrenexApi.ApiRequest.GetAsync($"{MYWORLDSAPI}?offset={offset}&limit={limit}");
                    return HandleWorldListResponse(responseJson, MethodCreated);
                },
                forceRefresh,
                cancellationToken,
                onRevalidated);
        }

        /// <summary>
        /// Gets created world by user ID. Creates WorldListResult from Task and extracts Data if it's success
        /// </summary>
        public Task<WorldListResult> GetCreatedWorldsByUserIdAsync(
            string userId,
            int limit = 6,
            int offset = 0,
            bool forceRefresh = false,
            CancellationToken cancellationToken = default,
            Action<WorldListResult> onRevalidated = null)
        {
            // The key and the URL both use userId, so each user's pages are cached separately.
            string cacheKey = CacheKeyUserIdLimitOffset(MethodCreatedByUser, userId, limit, offset);
            return _cacheManager.GetWithSwrAsync(
                cacheKey,
                async ct =>
                {
                    string responseJson = await _elrenexApi.ApiRequest.GetAsync($"/vrworlds/worlds/{userId}?offset={offset}&limit={limit}");
                    return HandleWorldListResponse(responseJson, MethodCreatedByUser);
                },
                forceRefresh,
                cancellationToken,
                onRevalidated);
        }

        /// <summary>
        /// Get recommended worlds
        /// </summary>
        public Task<WorldListResult> GetRecommendWorldsAsync(
            int limit = 5,
            int offset = 0,
            bool forceRefresh = false,
            CancellationToken cancellationToken = default,
            Action<WorldListResult> onRevalidated = null)
        {
            // Unlike most lists here, the default page size is 5.
            string cacheKey = CacheKeyLimitOffset(MethodRecommend, limit, offset);
            return _cacheManager.GetWithSwrAsync(
                cacheKey,
                async ct =>
                {
                    string responseJson = await _elrenexApi.ApiRequest.GetAsync($"/vrworlds/recommend?offset={offset}&limit={limit}");
                    return HandleWorldListResponse(responseJson, MethodRecommend);
                },
                forceRefresh,
                cancellationToken,
                onRevalidated);
        }

        /// <summary>
        /// Get recently played worlds
        /// </summary>
        public Task<WorldListResult> GetRecentlyWorldsAsync(
            int limit = 6,
            int offset = 0,
            bool forceRefresh = false,
            CancellationToken cancellationToken = default,
            Action<WorldListResult> onRevalidated = null)
        {
            string cacheKey = CacheKeyLimitOffset(MethodRecently, limit, offset);
            return _cacheManager.GetWithSwrAsync(
                cacheKey,
                async ct =>
                {
                    string responseJson = await _elrenexApi.ApiRequest.GetAsync($"/vrworlds/recent?offset={offset}&limit={limit}");
                    return HandleWorldListResponse(responseJson, MethodRecently);
                },
                forceRefresh,
                cancellationToken,
                onRevalidated);
        }

        /// <summary>
        /// Get top trending worlds
        /// </summary>
        public Task<WorldListResult> GetTopTrendingWorldsAsync(
            int limit = 4,
            int offset = 0,
            bool forceRefresh = false,
            CancellationToken cancellationToken = default,
            Action<WorldListResult> onRevalidated = null)
        {
            // The default page size here is 4.
            string cacheKey = CacheKeyLimitOffset(MethodTopTrending, limit, offset);
            return _cacheManager.GetWithSwrAsync(
                cacheKey,
                async ct =>
                {
                    const string endpoint = "/vrworlds/trendding";
                    string responseJson = await _elrenexApi.ApiRequest.GetAsync($"{endpoint}?offset={offset}&limit={limit}");
                    return HandleWorldListResponse(responseJson, MethodTopTrending);
                },
                forceRefresh,
                cancellationToken,
                onRevalidated);
        }

        /// <summary>
        /// Get popular worlds
        /// </summary>
        public Task<WorldListResult> GetPopularWorldsAsync(
            int limit = 6,
            int offset = 0,
            bool forceRefresh = false,
            CancellationToken cancellationToken = default,
            Action<WorldListResult> onRevalidated = null)
        {
            string cacheKey = CacheKeyLimitOffset(MethodPopular, limit, offset);
            return _cacheManager.GetWithSwrAsync(
                cacheKey,
                async ct =>
                {
                    string responseJson = await _elrenexApi.ApiRequest.GetAsync($"/vrworlds/populate?offset={offset}&limit={limit}");
                    return HandleWorldListResponse(responseJson, MethodPopular);
                },
                forceRefresh,
                cancellationToken,
                onRevalidated);
        }

        /// <summary>
        /// Get favorite/liked worlds
        /// </summary>
        public Task<WorldListResult> GetFavoriteWorldsAsync(
            int limit = 6,
            int offset = 0,
            bool forceRefresh = false,
            CancellationToken cancellationToken = default,
            Action<WorldListResult> onRevalidated = null)
        {
            // Goes through the published-world search endpoint with query "new". The defaults
            // request "...&sort_order=desc&query=new&offset=0&limit=6".
            string cacheKey = CacheKeyLimitOffset(MethodFavorite, limit, offset);
            return _cacheManager.GetWithSwrAsync(
                cacheKey,
                async ct =>
                {
                    string responseJson = await _elrenexApi.ApiRequest.GetAsync($"{BASESEARCHAPI}&query=new&offset={offset}&limit={limit}");
                    return HandleWorldListResponse(responseJson, MethodFavorite);
                },
                forceRefresh,
                cancellationToken,
                onRevalidated);
        }

        /// <summary>
        /// Get world by id request
        /// </summary>
        public Task<WorldData> GetWorldByID(
            string id,
            bool forceRefresh = false,
            CancellationToken cancellationToken = default,
            Action<WorldData> onRevalidated = null)
        {
            // An empty id returns an already-completed null task and never touches the cache.
            if (string.IsNullOrEmpty(id))
            {
                return Task.FromResult<WorldData>(null);
            }

            string cacheKey = BuildWorldDetailCacheKey(id);
            // Detail entries override the 5-minute default and stay fresh for 15 minutes. Unlike
            // the list getters, this result goes through HandleApiResponse directly, so failures
            // stay null instead of becoming an empty object.
            return _cacheManager.GetWithSwrAsync(
                cacheKey,
                async ct =>
                {
                    string responseJson = await _elrenexApi.ApiRequest.GetAsync($"/vr/world/{id}");
                    return HandleApiResponse<WorldData>(responseJson, MethodWorldById);
                },
                forceRefresh,
                cancellationToken,
                onRevalidated,
                freshForOverride: TimeSpan.FromMinutes(15),
                isCacheable: null);
        }
        
        /// <summary>
        /// Get world list by user id request
        /// </summary>
        public Task<WorldListResult> GetListWorldByUserID(
            string user_id,
            bool forceRefresh = false,
            CancellationToken cancellationToken = default,
            Action<WorldListResult> onRevalidated = null)
        {
            // The key has no limit or offset because the request is unpaged.
            string cacheKey = $"{MethodListByUserId}|u={user_id}";
            return _cacheManager.GetWithSwrAsync(
                cacheKey,
                async ct =>
                {
                    string responseJson = await _elrenexApi.ApiRequest.GetAsync($"/vrworlds/worlds/{user_id}");
                    return HandleWorldListResponse(responseJson, MethodListByUserId);
                },
                forceRefresh,
                cancellationToken,
                onRevalidated);
        }
        
        /// <summary>
        /// Get World list by World Name
        /// </summary>
        public Task<WorldListResult> GetListWorldByName(
            string name,
            int limit = 20,
            int offset = 0,
            bool filter_owner = false,
            bool forceRefresh = false,
            CancellationToken cancellationToken = default,
            Action<WorldListResult> onRevalidated = null)
        {
            // The owner filter becomes "True" or "False" in the URL. Search results override the
            // default and stay fresh for only 2 minutes.
            string cacheKey = CacheKeySearch(MethodSearchByName, name, limit, offset, filter_owner);
            return _cacheManager.GetWithSwrAsync(
                cacheKey,
                async ct =>
                {
                    string responseJson = await _elrenexApi.ApiRequest.GetAsync(
                        $"/vr/search?query={name}&offset={offset}&fuzziness=2&filter_owner={filter_owner}&limit={limit}");
                    return HandleWorldListResponse(responseJson, MethodSearchByName);
                },
                forceRefresh,
                cancellationToken,
                onRevalidated,
                freshForOverride: TimeSpan.FromMinutes(2),
                isCacheable: null);
        }

        /// <summary>
        /// The worldId only selects the detail entry; all eight list families are dropped whichever
        /// world changed. Every mutation is registered before any entry is removed. Search keys are
        /// not included in either loop.
        /// </summary>
        public void InvalidateWorldCache(string worldId)
        {
            if (string.IsNullOrEmpty(worldId)) return;
            _cacheManager.RegisterMutation(MethodCreated);
            _cacheManager.RegisterMutation(MethodCreatedByUser);
            _cacheManager.RegisterMutation(MethodRecommend);
            _cacheManager.RegisterMutation(MethodRecently);
            _cacheManager.RegisterMutation(MethodTopTrending);
            _cacheManager.RegisterMutation(MethodPopular);
            _cacheManager.RegisterMutation(MethodFavorite);
            _cacheManager.RegisterMutation(MethodListByUserId);

            _cacheManager.Invalidate(BuildWorldDetailCacheKey(worldId));
            _cacheManager.InvalidatePrefix(MethodCreated);
            _cacheManager.InvalidatePrefix(MethodCreatedByUser);
            _cacheManager.InvalidatePrefix(MethodRecommend);
            _cacheManager.InvalidatePrefix(MethodRecently);
            _cacheManager.InvalidatePrefix(MethodTopTrending);
            _cacheManager.InvalidatePrefix(MethodPopular);
            _cacheManager.InvalidatePrefix(MethodFavorite);
            _cacheManager.InvalidatePrefix(MethodListByUserId);
        }
    }
}
