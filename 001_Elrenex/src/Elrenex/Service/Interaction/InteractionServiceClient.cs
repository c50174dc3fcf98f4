/*
 * Adds caching and optimistic like handling on top of plain request-and-deserialize calls to the
 * profile API's friends and interaction endpoints. Paged social and feed lists go through
 * FetchSocialListCachedAsync into a stale-while-revalidate cache backed by a persistent store.
 * Those lists are keyed by method name plus paging values, and like or follow changes evict them
 * by that name as a prefix. Avatar and world stats live in TTL caches that fall back to the same
 * persistent store, and a like toggled locally overrides disagreeing server data for six seconds.
 * Construct supplies the API and profile dependencies after the constructor has built the caches,
 * and Dispose detaches the handlers both attach.
 */
using Newtonsoft.Json;
using Elrenex._App.Shared.Datas.ProfileAPI;
using Elrenex.Core.ElrenexApiSdk;
using Elrenex.Service.Infrastructure.Caching;
using Elrenex.Service.Interaction;
using Elrenex.Shared.DataStorage;
using Elrenex.Shared.Datas;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using VContainer;

namespace Elrenex.Service.Interaction
{
    /// <summary>
    /// Client interacts with Server API.
    /// </summary>
    public class InteractionServiceClient : IDisposable
    {
        /// <summary>
        /// Source of ApiProfileRequest, through which every HTTP call here is sent, and of
        /// AvatarServiceClient. It stays null until Construct runs, and every endpoint method
        /// except GetAvatarBatchStatsAsync dereferences it without checking.
        /// </summary>
        private ElrenexApi _elrenexApi;
        /// <summary>
        /// Read only for PlayerProfile.UserId, which the Request*StatsUpdate methods need before
        /// fetching. A missing storage or profile is treated the same as an empty id.
        /// </summary>
        private ClientDataStorage _clientDataStorage;

        /// <summary>
        /// Used only to evict one world's entry from its own cache when the user toggles a like on
        /// that world.
        /// </summary>
        private Elrenex.Service.Worlds.WorldServiceClient _worldServiceClient;

        // Cache of all active social and feed lists, protected by session-based scoping
        private readonly Elrenex._App.Core.ElrenexServiceSdk.ServiceInfrastructure.Caching.DoubleLayerSwrCache _socialListCache;

        // Persistent second-level cache shared by the social lists and the stats caches
        private readonly Elrenex._App.Core.ElrenexServiceSdk.ServiceInfrastructure.Caching.PersistentL2Cache _l2Cache;
        private string _activeUserId;

        /// <summary>
        /// Method-injection hook, run by VContainer after the parameterless constructor. It stores
        /// the services and subscribes SetUserSession to session broadcasts, and Dispose removes
        /// that subscription again.
        /// </summary>
        [Inject]
        public void Construct(ElrenexApi elrenexApi, ClientDataStorage clientDataStorage, Elrenex.Service.Worlds.WorldServiceClient worldServiceClient)
        {
            _elrenexApi = elrenexApi;
            _clientDataStorage = clientDataStorage;
            _worldServiceClient = worldServiceClient;
            Elrenex._App.Core.ElrenexServiceSdk.ServiceInfrastructure.Caching.CacheSessionBroadcaster.OnUserSessionChanged += SetUserSession;
        }

        /// <summary>
        /// Token that is cancelled whenever the session cache is cleared.
        /// </summary>
        public CancellationToken SocialListCacheSessionCancellationToken => _socialListCacheSessionCts.Token;

        /// <summary>
        /// Fires after the session cache has been cleared.
        /// </summary>
        public event System.Action SocialListSessionCacheCleared;

        /// <summary>
        /// Replaced, never reset, by ClearSessionCache: the old source is cancelled and disposed
        /// and a fresh one is installed, so the exposed token is valid only for the current
        /// session. As a field initializer it already exists when the constructor body builds
        /// _socialListCache, whose token provider reads it.
        /// </summary>
        private CancellationTokenSource _socialListCacheSessionCts = new CancellationTokenSource();

        // Like states set locally by the user, kept for a short time so stale server data cannot override them
        private readonly ConcurrentDictionary<string, (bool IsLiked, DateTime MutatedAt)> _recentAvatarMutations = new ConcurrentDictionary<string, (bool IsLiked, DateTime MutatedAt)>();
        /// <summary>
        /// Same role as the avatar map, for worlds. Entries are written by
        /// ToggleLikeOptimisticAsync and removed on revert. Otherwise an entry is dropped only when
        /// SetCachedWorldStatsInternal finds it older than six seconds, so it can outlive that
        /// window until the next write for the same id.
        /// </summary>
        private readonly ConcurrentDictionary<string, (bool IsLiked, DateTime MutatedAt)> _recentWorldMutations = new ConcurrentDictionary<string, (bool IsLiked, DateTime MutatedAt)>();

        // Local stats cache for Avatars (shared across all screens to guarantee single source of truth)
        private readonly TtlEntityCache _avatarStatsCache = new TtlEntityCache(300, TimeSpan.FromMinutes(5), EvictionStrategy.Lru);

        // Local stats cache for Worlds (shared across all screens to guarantee single source of truth)
        private readonly TtlEntityCache _worldStatsCache = new TtlEntityCache(300, TimeSpan.FromMinutes(5), EvictionStrategy.Lru);

        /// <summary>
        /// Builds the caches that need no injected service, so they exist before Construct runs.
        /// The L2 store is created with the name "interaction" and Application.persistentDataPath.
        /// The list cache gets a lambda rather than a token value, so after ClearSessionCache swaps
        /// the source, the lambda reads the new session's token.
        /// </summary>
        public InteractionServiceClient()
        {
            _l2Cache = new Elrenex._App.Core.ElrenexServiceSdk.ServiceInfrastructure.Caching.PersistentL2Cache("interaction", Application.persistentDataPath);
            _socialListCache = new Elrenex._App.Core.ElrenexServiceSdk.ServiceInfrastructure.Caching.DoubleLayerSwrCache(120, TimeSpan.FromSeconds(30), _l2Cache, false, () => SocialListCacheSessionCancellationToken);
            // Hooking Application.quitting gives the L2 store a Shutdown call when the app exits,
            // even if Dispose is never invoked.
            Application.quitting += OnAppQuitting;
        }

        private void OnAppQuitting()
        {
            _l2Cache?.Shutdown();
        }

        /// <summary>
        /// Detaches the session and quit handlers first, so neither callback reaches caches that
        /// are being torn down. It then releases the list cache, the L2 store and both stats
        /// caches.
        /// </summary>
        public void Dispose()
        {
            Elrenex._App.Core.ElrenexServiceSdk.ServiceInfrastructure.Caching.CacheSessionBroadcaster.OnUserSessionChanged -= SetUserSession;
            Application.quitting -= OnAppQuitting;
            _socialListCache?.Dispose();
            _l2Cache?.Shutdown();
            _avatarStatsCache?.Dispose();
            _worldStatsCache?.Dispose();
        }

        /// <summary>
        /// Clears all cached social and feed lists. Should be invoked on logout or identity change to prevent leaking stale user data.
        /// </summary>
        public void ClearSessionCache()
        {
            // Every cache is emptied before the session token is cancelled. This way, code
            // reacting to the cancellation or to SocialListSessionCacheCleared finds no data left
            // from the previous user.
            _socialListCache.Clear();
            _avatarStatsCache.Clear();
            _worldStatsCache.Clear();
            _l2Cache.Clear();

            // Interlocked.Exchange installs the new source before the old one is cancelled. Code
            // that reads SocialListCacheSessionCancellationToken from a cancellation callback
            // therefore already gets the fresh, uncancelled token.
            var previousCts = Interlocked.Exchange(ref _socialListCacheSessionCts, new CancellationTokenSource());
            previousCts.Cancel();
            try
            {
                // The old source is disposed in finally even if a subscriber throws. That
                // exception still leaves this method after the disposal.
                SocialListSessionCacheCleared?.Invoke();
            }
            finally
            {
                previousCts.Dispose();
            }

            _activeUserId = null;
        }

        /// <summary>
        /// Handler for CacheSessionBroadcaster.OnUserSessionChanged, and it can also be called
        /// directly. Null or empty ids are ignored, and it only rescopes the list cache to a user;
        /// wiping data is left to ClearSessionCache.
        /// </summary>
        public void SetUserSession(string userId)
        {
            if (string.IsNullOrEmpty(userId))
                return;
            _socialListCache.SetUserSession(userId);
        }

        /// <summary>
        /// Registers a mutation and evicts fresh cache entries for the given prefix, preventing stale local data from shadowing mutations.
        /// </summary>
        public void InvalidateSocialListCachePrefix(string prefix)
        {
            // Keys built by the list methods start with the method name, so passing that name as
            // the prefix groups every cached page of one list. Example: prefix "GetFollowersAsync"
            // covers "GetFollowersAsync|l=6|o=0" and "GetFollowersAsync|l=6|o=6".
            _socialListCache.RegisterMutation(prefix);
            _socialListCache.InvalidatePrefix(prefix);
        }

        /// <summary>
        /// Cache-aware wrapper for GET social lists. Supports SWR with optional background revalidation and populated-only retention.
        /// </summary>
        private Task<ApiResponse<T>> FetchSocialListCachedAsync<T>(
            string cacheKey,
            string endpoint,
            bool forceRefresh,
            CancellationToken cancellationToken,
            Action<ApiResponse<T>> onRevalidated = null) where T : class
        {
            // The delegate performs the GET and the deserialization. Request and JSON exceptions
            // are logged with the raw body and rethrown to the cache, while a null result or null
            // Data is only logged.
            return _socialListCache.GetWithSwrAsync(
                cacheKey,
                async (ct) =>
                {
                    // Declared outside the try so the catch can print the raw body. When GetAsync
                    // itself throws, nothing was received and the log shows it empty.
                    string responseJson = null;
                    try
                    {
                        responseJson = await _elrenexApi.ApiProfileRequest.GetAsync(endpoint);
                        var deserialized = Newtonsoft.Json.JsonConvert.DeserializeObject<ApiResponse<T>>(responseJson);
                        if (deserialized == null)
                        {
                            Debug.LogError($"[InteractionServiceClient] Deserialized object is null for key={cacheKey}");
                        }
                        else if (deserialized.Data == null)
                        {
                            Debug.LogWarning($"[InteractionServiceClient] Deserialized object has null Data for key={cacheKey}. Status={deserialized.Status}, StatusCode={deserialized.StatusCode}\nRaw JSON: {responseJson}");
                        }
                        // Returned even when null or without Data. The isCacheable predicate
                        // passed below then rejects it, because it accepts only successful
                        // responses with non-null Data.
                        return deserialized;
                    }
                    catch (System.Exception deEx)
                    {
                        Debug.LogError($"[InteractionServiceClient] Deserialization Exception for key={cacheKey}: {deEx.Message}\nRaw JSON: {responseJson}");
                        throw;
                    }
                },
                forceRefresh: forceRefresh,
                cancellationToken: cancellationToken,
                onRevalidated: (onRevalidated != null) ? (freshData) => {
                    // This wrapper exists only when the caller supplied a callback; otherwise null
                    // is passed to the cache. It logs first and then forwards the fresh response,
                    // which may itself be null.
                    Debug.Log($"[InteractionServiceClient] SWR Revalidated key={cacheKey}. Status: {freshData?.Status}, HasData: {freshData?.Data != null}");
                    onRevalidated(freshData);
                } : null,
                isCacheable: (response) => response != null && response.IsSuccess && response.Data != null
            );
        }

        /// <summary>
        /// Raised with (entityType, entityId) in two cases: when ToggleLikeOptimisticAsync gets an
        /// unsupported type, or when the like call fails after the optimistic change has been
        /// reverted.
        /// </summary>
        public event System.Action<string, string> OnLikeActionFailed;

        /// <summary>
        /// Fires when avatar stats (likes count & like status) are updated locally or remotely.
        /// Any subscriber will automatically receive a copy of the updated stats.
        /// </summary>
        public event System.Action<AvatarStats> OnAvatarStatsUpdated;

        /// <summary>
        /// Looks in the in-memory TTL cache first and, on a miss, in the persistent L2 store. An L2
        /// hit is copied up into the TTL cache so later lookups stay in memory. It hands its result
        /// out without copying; the public TryGetCachedAvatarStats is the one that copies.
        /// </summary>
        private bool TryGetCachedAvatarStatsInternal(string avatarId, out AvatarStats stats)
        {
            if (_avatarStatsCache.TryGet(avatarId, out stats))
            {
                return true;
            }

            if (_l2Cache.TryGetDynamic(avatarId, ref stats))
            {
                _avatarStatsCache.Set(avatarId, stats, null);
                return true;
            }

            stats = null;
            return false;
        }

        /// <summary>
        /// Single write path for avatar stats: every server result, seed and local update passes
        /// here. A like this user toggled within the last six seconds wins over a disagreeing
        /// value, and the result is written to both the TTL cache and the L2 store. Null input is
        /// ignored.
        /// </summary>
        private void SetCachedAvatarStatsInternal(string avatarId, AvatarStats stats)
        {
            if (stats == null)
                return;

            if (_recentAvatarMutations.TryGetValue(avatarId, out var mutation))
            {
                // Example: the user liked at t=0, and a batch response at t=2.5s reports
                // IsLiked=false with TotalLikes=10. It is rewritten to IsLiked=true and
                // TotalLikes=11 before caching. Unliking against a server value of IsLiked=true,
                // TotalLikes=0 gives 0, not -1, through Math.Max.
                double secondsSinceMutation = (DateTime.UtcNow - mutation.MutatedAt).TotalSeconds;
                if (secondsSinceMutation < 6)
                {
                    // When server and local state already agree, the server values are stored
                    // untouched.
                    if (stats.IsLiked != mutation.IsLiked)
                    {
                        Debug.Log($"[InteractionServiceClient] Overriding stale avatar {avatarId} server IsLiked state '{stats.IsLiked}' with client-mutated state '{mutation.IsLiked}' (time since mutation: {secondsSinceMutation:F2}s)");
                        if (mutation.IsLiked)
                        {
                            stats.TotalLikes += 1;
                        }
                        else
                        {
                            stats.TotalLikes = Math.Max(0, stats.TotalLikes - 1);
                        }
                        stats.IsLiked = mutation.IsLiked;
                    }
                }
                else
                {
                    // Past the window the record is dropped, so from then on server data is stored
                    // unchanged. The stats written on this call are not adjusted either.
                    _recentAvatarMutations.TryRemove(avatarId, out _);
                }
            }

            _avatarStatsCache.Set(avatarId, stats, null);
            _l2Cache.SetDynamic(avatarId, stats);
        }

        /// <summary>
        /// Applies a local like change. It starts from the cached stats, or from a blank entry
        /// holding only Id, sets IsLiked, adds the delta clamped at zero, stores the result and
        /// raises a field-by-field copy. Example: cached 5 likes with delta -1 gives 4; a blank
        /// entry with delta -1 gives 0.
        /// </summary>
        private void UpdateAvatarStatsCacheAndNotify(string avatarId, bool isLiked, int totalLikesDelta)
        {
            if (!TryGetCachedAvatarStatsInternal(avatarId, out var cached))
            {
                cached = new AvatarStats { Id = avatarId };
            }

            cached.IsLiked = isLiked;
            cached.TotalLikes += totalLikesDelta;
            if (cached.TotalLikes < 0) cached.TotalLikes = 0;

            // ToggleLikeOptimisticAsync records the mutation with this same IsLiked before calling
            // here. The override in SetCachedAvatarStatsInternal therefore finds agreement and
            // does not add a second like.
            SetCachedAvatarStatsInternal(avatarId, cached);

            // The copy lists seven fields explicitly. Any field added to AvatarStats must also be
            // added here and in TryGetCachedAvatarStats, or subscribers will see its default
            // value.
            var copy = new AvatarStats
            {
                Id = cached.Id,
                Name = cached.Name,
                IsLiked = cached.IsLiked,
                TotalLikes = cached.TotalLikes,
                UniqueUsersCount = cached.UniqueUsersCount,
                CurrentUsersCount = cached.CurrentUsersCount,
                TotalEquipsCount = cached.TotalEquipsCount
            };

            OnAvatarStatsUpdated?.Invoke(copy);
        }

        /// <summary>
        /// Tries to return a local safe copy of cached avatar stats.
        /// </summary>
        public bool TryGetCachedAvatarStats(string avatarId, out AvatarStats stats)
        {
            // A public read that never contacts the server. It copies the same seven fields, so
            // callers can edit the result without touching cached state, and a miss in both cache
            // layers yields false and null.
            if (TryGetCachedAvatarStatsInternal(avatarId, out var existing))
            {
                stats = new AvatarStats
                {
                    Id = existing.Id,
                    Name = existing.Name,
                    IsLiked = existing.IsLiked,
                    TotalLikes = existing.TotalLikes,
                    UniqueUsersCount = existing.UniqueUsersCount,
                    CurrentUsersCount = existing.CurrentUsersCount,
                    TotalEquipsCount = existing.TotalEquipsCount
                };
                return true;
            }
            stats = null;
            return false;
        }

        /// <summary>
        /// Pre-seeds the avatar stats cache during init burst to prevent redundant secondary
        /// /interaction/avatars/batch-status fetch calls.
        /// </summary>
        public void SeedAvatarStatsCache(string avatarId, bool isLiked, int totalLikes, int uniqueUsersCount)
        {
            // Builds a partial record from values the caller already has, so Name,
            // CurrentUsersCount and TotalEquipsCount stay at their defaults until a batch result
            // replaces the entry. Because it goes through SetCachedAvatarStatsInternal, a like
            // toggled within six seconds still overrides the seeded IsLiked.
            if (string.IsNullOrEmpty(avatarId))
                return;

            var stats = new AvatarStats
            {
                Id = avatarId,
                IsLiked = isLiked,
                TotalLikes = totalLikes,
                UniqueUsersCount = uniqueUsersCount
            };

            SetCachedAvatarStatsInternal(avatarId, stats);
        }

        /// <summary>
        /// Checks if needed to request stats for avatar IDs.
        /// If not cached, performs a batch call and notifies subscribers for each result.
        /// If cached, notifies subscribers immediately with the cached values.
        ///
        /// This is the central single source of truth for downward stat retrieval.
        /// </summary>
        public async Task RequestAvatarStatsUpdate(List<string> avatarIds)
        {
            // Works in three phases. First, cached ids are raised at once. Second, uncached ids
            // are fetched in one awaited batch and raised. Third, cached ids are refetched in a
            // background batch. Example: ["a","a","","b"] with only "a" cached becomes ["a","b"];
            // "a" is raised immediately, "b" after the batch call, and "a" again when revalidation
            // returns. Null or empty input returns before the user check.
            if (avatarIds == null || !avatarIds.Any()) return;

            // The batch endpoint is called with the signed-in user's id. Without one, nothing is
            // raised, not even the cached entries.
            string userId = _clientDataStorage?.PlayerProfile?.UserId;
            if (string.IsNullOrEmpty(userId))
            {
                Debug.LogError("[InteractionServiceClient] Skip RequestAvatarStatsUpdate: PlayerProfile.UserId is null/empty");
                return;
            }

            List<string> distinctIds = avatarIds.Where(id => !string.IsNullOrEmpty(id)).Distinct().ToList();
            List<string> uncachedIds = new List<string>();
            List<string> cachedIds = new List<string>();

            // Notify subscribers for cached items instantly (SWR - Stale While Revalidate)
            foreach (var id in distinctIds)
            {
                if (TryGetCachedAvatarStats(id, out var stats))
                {
                    OnAvatarStatsUpdated?.Invoke(stats);
                    cachedIds.Add(id);
                }
                else
                {
                    uncachedIds.Add(id);
                }
            }

            // Fetch updated data for uncached avatars immediately
            if (uncachedIds.Any())
            {
                try
                {
                    // GetAvatarBatchStatsAsync returns null on its own failures instead of
                    // throwing, so the null check below is the usual failure path. Ids the server
                    // leaves out are simply not raised.
                    var response = await GetAvatarBatchStatsAsync(uncachedIds, userId);
                    if (response?.Data != null)
                    {
                        foreach (var stats in response.Data.Where(s => s != null && !string.IsNullOrEmpty(s.Id)))
                        {
                            // Each server item is stored before it is raised, and
                            // SetCachedAvatarStatsInternal may rewrite its IsLiked and TotalLikes
                            // in place, so subscribers see the adjusted values. Unlike
                            // UpdateAvatarStatsCacheAndNotify, this raises the response object
                            // itself rather than a copy.
                            SetCachedAvatarStatsInternal(stats.Id, stats);
                            OnAvatarStatsUpdated?.Invoke(stats);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogError($"[InteractionServiceClient] Failed to fetch batch avatar stats: {ex.Message}");
                }
            }

            // Re-validate stale cached items silently in the background (SWR - Stale While Revalidate)
            if (cachedIds.Any())
            {
                // Started only after the uncached batch has finished, and not awaited.
                // RevalidateAvatarStatsAsync catches its own exceptions, so the discarded task
                // never carries an unobserved fault.
                _ = RevalidateAvatarStatsAsync(cachedIds, userId);
            }
        }

        /// <summary>
        /// Background refresh of ids that were served from cache. It stores and re-raises each
        /// returned item just like the uncached path. A failure is logged as a warning only and
        /// leaves the cached values in place.
        /// </summary>
        private async Task RevalidateAvatarStatsAsync(List<string> cachedIds, string userId)
        {
            try
            {
                var response = await GetAvatarBatchStatsAsync(cachedIds, userId);
                if (response?.Data != null)
                {
                    foreach (var stats in response.Data.Where(s => s != null && !string.IsNullOrEmpty(s.Id)))
                    {
                        SetCachedAvatarStatsInternal(stats.Id, stats);
                        OnAvatarStatsUpdated?.Invoke(stats);
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogWarning($"[InteractionServiceClient] Background batch avatar stats revalidation failed: {ex.Message}");
            }
        }

        /// <summary>
        /// Single avatar stats caller. Checks local stats cache first to avoid redundant batch-status 
        /// calls and ensure caches are updated centrally.
        /// </summary>
        public async Task RequestAvatarStatsUpdate(string avatarId)
        {
            // Same contract as the list overload, except that a cache hit skips the awaited fetch
            // entirely. It returns right after scheduling RevalidateAvatarStatsSingleAsync.
            if (string.IsNullOrEmpty(avatarId)) return;

            string userId = _clientDataStorage?.PlayerProfile?.UserId;
            if (string.IsNullOrEmpty(userId))
            {
                Debug.LogError("[InteractionServiceClient] Skip RequestAvatarStatsUpdate(single): PlayerProfile.UserId is null/empty");
                return;
            }

            // Check cached stats first to avoid an immediate reloading delay
            if (TryGetCachedAvatarStats(avatarId, out var stats))
            {
                OnAvatarStatsUpdated?.Invoke(stats);

                // Re-validate stale cached stats in background (SWR)
                _ = RevalidateAvatarStatsSingleAsync(avatarId, userId);
                return;
            }

            try
            {
                // Uses the batch endpoint with a one-element list and takes the first valid item.
                // That item is cached and raised under its own Id, not necessarily under the
                // avatarId that was requested.
                var response = await GetAvatarBatchStatsAsync(new List<string> { avatarId }, userId);
                if (response?.Data != null && response.Data.Any())
                {
                    var freshStats = response.Data.FirstOrDefault(s => s != null && !string.IsNullOrEmpty(s.Id));
                    if (freshStats != null)
                    {
                        SetCachedAvatarStatsInternal(freshStats.Id, freshStats);
                        OnAvatarStatsUpdated?.Invoke(freshStats);
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogError($"[InteractionServiceClient] Failed to fetch avatar stats for ID '{avatarId}': {ex.Message}");
            }
        }

        /// <summary>
        /// Fire-and-forget companion to the single-id path. It matches that path's uncached branch,
        /// except that errors are logged as warnings, since a cached value has already been shown.
        /// </summary>
        private async Task RevalidateAvatarStatsSingleAsync(string avatarId, string userId)
        {
            try
            {
                var response = await GetAvatarBatchStatsAsync(new List<string> { avatarId }, userId);
                if (response?.Data != null && response.Data.Any())
                {
                    var freshStats = response.Data.FirstOrDefault(s => s != null && !string.IsNullOrEmpty(s.Id));
                    if (freshStats != null)
                    {
                        SetCachedAvatarStatsInternal(freshStats.Id, freshStats);
                        OnAvatarStatsUpdated?.Invoke(freshStats);
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogWarning($"[InteractionServiceClient] Background stats revalidation failed for {avatarId}: {ex.Message}");
            }
        }

        /// <summary>
        /// Fires when world stats (likes count & like status) are updated locally or remotely.
        /// </summary>
        public event System.Action<WorldStats> OnWorldStatsUpdated;

        /// <summary>
        /// World counterpart of TryGetCachedAvatarStatsInternal. It reads _worldStatsCache, then
        /// the shared L2 store, and promotes L2 hits into memory.
        /// </summary>
        private bool TryGetCachedWorldStatsInternal(string worldId, out WorldStats stats)
        {
            if (_worldStatsCache.TryGet(worldId, out stats))
            {
                return true;
            }

            if (_l2Cache.TryGetDynamic(worldId, ref stats))
            {
                _worldStatsCache.Set(worldId, stats, null);
                return true;
            }

            stats = null;
            return false;
        }

        /// <summary>
        /// Applies the same six-second override rule as for avatars, using _recentWorldMutations.
        /// Every world stats write, whether from seeds, batches or local toggles, passes here
        /// before reaching the TTL cache and the L2 store.
        /// </summary>
        private void SetCachedWorldStatsInternal(string worldId, WorldStats stats)
        {
            if (stats == null)
                return;

            if (_recentWorldMutations.TryGetValue(worldId, out var mutation))
            {
                double secondsSinceMutation = (DateTime.UtcNow - mutation.MutatedAt).TotalSeconds;
                if (secondsSinceMutation < 6)
                {
                    // Example: a like at t=0 and a server record at t=1.5s of IsLiked=false,
                    // TotalLikes=3 is stored as IsLiked=true, TotalLikes=4.
                    if (stats.IsLiked != mutation.IsLiked)
                    {
                        Debug.Log($"[InteractionServiceClient] Overriding stale world {worldId} server IsLiked state '{stats.IsLiked}' with client-mutated state '{mutation.IsLiked}' (time since mutation: {secondsSinceMutation:F2}s)");
                        if (mutation.IsLiked)
                        {
                            stats.TotalLikes += 1;
                        }
                        else
                        {
                            stats.TotalLikes = Math.Max(0, stats.TotalLikes - 1);
                        }
                        stats.IsLiked = mutation.IsLiked;
                    }
                }
                else
                {
                    _recentWorldMutations.TryRemove(worldId, out _);
                }
            }

            _worldStatsCache.Set(worldId, stats, null);
            _l2Cache.SetDynamic(worldId, stats);
        }

        /// <summary>
        /// Local like change for a world, with the same clamp-at-zero arithmetic as the avatar
        /// version. The copy raised to subscribers carries nine fields, including ThumbnailUrl,
        /// TotalPlaytime and JoinedAt, and must be kept in step with WorldStats and
        /// TryGetCachedWorldStats.
        /// </summary>
        private void UpdateWorldStatsCacheAndNotify(string worldId, bool isLiked, int totalLikesDelta)
        {
            if (!TryGetCachedWorldStatsInternal(worldId, out var cached))
            {
                cached = new WorldStats { Id = worldId };
            }

            cached.IsLiked = isLiked;
            cached.TotalLikes += totalLikesDelta;
            if (cached.TotalLikes < 0) cached.TotalLikes = 0;

            SetCachedWorldStatsInternal(worldId, cached);

            var copy = new WorldStats
            {
                Id = cached.Id,
                Name = cached.Name,
                ThumbnailUrl = cached.ThumbnailUrl,
                IsLiked = cached.IsLiked,
                TotalLikes = cached.TotalLikes,
                TotalJoined = cached.TotalJoined,
                TotalPlaytime = cached.TotalPlaytime,
                TotalInvited = cached.TotalInvited,
                JoinedAt = cached.JoinedAt
            };

            OnWorldStatsUpdated?.Invoke(copy);
        }

        /// <summary>
        /// Tries to return a local safe copy of cached world stats.
        /// </summary>
        public bool TryGetCachedWorldStats(string worldId, out WorldStats stats)
        {
            // Copies the stored record into a new WorldStats so callers cannot change cached
            // state. A miss in both layers gives false and null.
            if (TryGetCachedWorldStatsInternal(worldId, out var existing))
            {
                stats = new WorldStats
                {
                    Id = existing.Id,
                    Name = existing.Name,
                    ThumbnailUrl = existing.ThumbnailUrl,
                    IsLiked = existing.IsLiked,
                    TotalLikes = existing.TotalLikes,
                    TotalJoined = existing.TotalJoined,
                    TotalPlaytime = existing.TotalPlaytime,
                    TotalInvited = existing.TotalInvited,
                    JoinedAt = existing.JoinedAt
                };
                return true;
            }
            stats = null;
            return false;
        }

        /// <summary>
        /// Pre-seeds the world stats cache during init burst to prevent redundant secondary
        /// /interaction/world/bacth-stats fetch calls.
        /// </summary>
        public void SeedWorldStatsCache(string worldId, bool isLiked, int totalLikes, int totalJoined)
        {
            // Builds a partial record: Name, ThumbnailUrl, TotalPlaytime, TotalInvited and
            // JoinedAt stay at their defaults until a batch result replaces the entry. A recent
            // local toggle still overrides IsLiked through SetCachedWorldStatsInternal.
            if (string.IsNullOrEmpty(worldId))
                return;

            var stats = new WorldStats
            {
                Id = worldId,
                IsLiked = isLiked,
                TotalLikes = totalLikes,
                TotalJoined = totalJoined
            };

            SetCachedWorldStatsInternal(worldId, stats);
        }

        /// <summary>
        /// Checks if needed to request stats for world IDs.
        /// If not cached, performs a batch call and notifies subscribers for each result.
        /// If cached, notifies subscribers immediately with the cached values.
        ///
        /// This is the central single source of truth for downward stat retrieval for World Cards.
        /// </summary>
        public async Task RequestWorldStatsUpdate(List<string> worldIds)
        {
            // Follows the same three phases as RequestAvatarStatsUpdate. Unlike the avatar batch
            // call, GetWorldBatchStatsAsync can throw, so the catch below handles its request and
            // JSON errors.
            if (worldIds == null || !worldIds.Any()) return;

            string userId = _clientDataStorage?.PlayerProfile?.UserId;
            if (string.IsNullOrEmpty(userId))
            {
                Debug.LogError("[InteractionServiceClient] Skip RequestWorldStatsUpdate: PlayerProfile.UserId is null/empty");
                return;
            }

            List<string> distinctIds = worldIds.Where(id => !string.IsNullOrEmpty(id)).Distinct().ToList();
            List<string> uncachedIds = new List<string>();
            List<string> cachedIds = new List<string>();

            // Notify subscribers for cached items instantly (SWR - Stale While Revalidate)
            foreach (var id in distinctIds)
            {
                if (TryGetCachedWorldStats(id, out var stats))
                {
                    OnWorldStatsUpdated?.Invoke(stats);
                    cachedIds.Add(id);
                }
                else
                {
                    uncachedIds.Add(id);
                }
            }

            // Fetch updated data for uncached worlds immediately
            if (uncachedIds.Any())
            {
                try
                {
                    // GetWorldBatchStatsAsync does no filtering of its own. It relies on the
                    // deduplicated, non-empty list built above.
                    var response = await GetWorldBatchStatsAsync(uncachedIds, userId);
                    if (response?.Data != null)
                    {
                        foreach (var stats in response.Data.Where(s => s != null && !string.IsNullOrEmpty(s.Id)))
                        {
                            SetCachedWorldStatsInternal(stats.Id, stats);
                            OnWorldStatsUpdated?.Invoke(stats);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogError($"[InteractionServiceClient] Failed to fetch batch world stats: {ex.Message}");
                }
            }

            // Re-validate stale cached items silently in the background (SWR - Stale While Revalidate)
            if (cachedIds.Any())
            {
                // Not awaited. RevalidateWorldStatsAsync catches everything, so an exception in
                // this discarded task cannot go unobserved.
                _ = RevalidateWorldStatsAsync(cachedIds, userId);
            }
        }

        /// <summary>
        /// Refreshes cached world stats and re-raises each returned item. On failure it only logs a
        /// warning, and the cached values stay.
        /// </summary>
        private async Task RevalidateWorldStatsAsync(List<string> cachedIds, string userId)
        {
            try
            {
                var response = await GetWorldBatchStatsAsync(cachedIds, userId);
                if (response?.Data != null)
                {
                    foreach (var stats in response.Data.Where(s => s != null && !string.IsNullOrEmpty(s.Id)))
                    {
                        SetCachedWorldStatsInternal(stats.Id, stats);
                        OnWorldStatsUpdated?.Invoke(stats);
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogWarning($"[InteractionServiceClient] Background batch world stats revalidation failed: {ex.Message}");
            }
        }

        /// <summary>
        /// Toggles the like state optimistically. Updates the local cached values and notifies listeners instantly.
        /// Then performs the server call and re-fetches the stats after a short delay.
        /// </summary>
        public async Task ToggleLikeOptimisticAsync(string entityType, string entityId)
        {
            // 1. Resolve current liked status and total likes from cache
            bool isLiked = false;
            int delta = 0;

            // The current like state comes only from cache, and an id with no cached stats counts
            // as not liked, so the toggle sends a like. Example: cached IsLiked=false,
            // TotalLikes=10 gives delta +1. Subscribers see true and 11 at once, and the
            // LikeEntityAsync request follows.
            if (entityType == "avatar")
            {
                TryGetCachedAvatarStats(entityId, out var currentStats);
                isLiked = currentStats?.IsLiked ?? false;
                delta = isLiked ? -1 : 1;
                // The mutation record is written before the local update. For the next six
                // seconds, SetCachedAvatarStatsInternal then rewrites any server result that still
                // reports the old state, including the re-fetch scheduled after the API call.
                _recentAvatarMutations[entityId] = (!isLiked, DateTime.UtcNow);
                UpdateAvatarStatsCacheAndNotify(entityId, !isLiked, delta);

                // Invalidate the AvatarServiceClient's internal _avatarDetailsBulkCache
                var avatarServiceClient = _elrenexApi.AvatarServiceClient;
                avatarServiceClient?.InvalidateAvatarCache(entityId);

                // The four avatar list prefixes are evicted right away, before the request is even
                // sent. The next read of those lists is therefore not served from the evicted
                // entries.
                InvalidateSocialListCachePrefix("GetMyLikedAvatarsAsync");
                InvalidateSocialListCachePrefix("GetRecentAvatarsAsync");
                InvalidateSocialListCachePrefix("GetTrendingAvatarsAsync");
                InvalidateSocialListCachePrefix("GetPopularAvatarsAsync");
            }
            else if (entityType == "world")
            {
                TryGetCachedWorldStats(entityId, out var currentStats);
                isLiked = currentStats?.IsLiked ?? false;
                delta = isLiked ? -1 : 1;
                _recentWorldMutations[entityId] = (!isLiked, DateTime.UtcNow);
                UpdateWorldStatsCacheAndNotify(entityId, !isLiked, delta);

                // Invalidate the WorldServiceClient's internal cache
                var worldServiceClient = _worldServiceClient;
                worldServiceClient?.InvalidateWorldCache(entityId);

                // Six world list prefixes are evicted. The ByUserId ones use their method names as
                // prefixes, so pages for every user of those lists are dropped, not only the
                // current user's.
                InvalidateSocialListCachePrefix("GetMyLikedWorldsAsync");
                InvalidateSocialListCachePrefix("GetTrendingWorldsAsync");
                InvalidateSocialListCachePrefix("GetPopularWorldsAsync");
                InvalidateSocialListCachePrefix("GetRecentWorldsAsync");
                InvalidateSocialListCachePrefix("GetPopularWorldsByUserIdAsync");
                InvalidateSocialListCachePrefix("GetRecentWorldsByUserIdAsync");
            }
            else
            {
                // Any other entityType is rejected before any cache or server change, and the
                // failure event is raised.
                Debug.LogWarning($"[InteractionServiceClient] ToggleLikeOptimisticAsync: Unsupported entityType '{entityType}'");
                OnLikeActionFailed?.Invoke(entityType, entityId);
                return;
            }

            // 2. Perform real API calls
            try
            {
                // isLiked still holds the state from before the toggle, so a liked entity is
                // unliked and an unliked one is liked.
                var response = isLiked
                    ? await UnlikeEntityAsync(entityType, entityId)
                    : await LikeEntityAsync(entityType, entityId);

                // A null or unsuccessful response is turned into an exception so that it shares
                // the catch block's revert path with network and JSON errors.
                if (response == null || !response.IsSuccess)
                {
                    var errDesc = response?.Error?.ToString() ?? "API response is null or unsuccessful";
                    UnityEngine.Debug.LogError(errDesc);
                    throw new System.Exception(errDesc);
                }

                // Delay 1.2s before re-fetching stats to allow backend DB commit to settle
                await Task.Delay(1200);

                // The stats are re-requested without awaiting. Since the entry is cached, this
                // raises the cached state and schedules a background revalidation; if that result
                // arrives within six seconds of the toggle, the override still applies to it.
                if (entityType == "avatar")
                {
                    _ = RequestAvatarStatsUpdate(new System.Collections.Generic.List<string> { entityId });
                }
                else if (entityType == "world")
                {
                    _ = RequestWorldStatsUpdate(new System.Collections.Generic.List<string> { entityId });
                }
            }
            catch (Exception ex)
            {
                // delta is -1 when the action was an unlike, so the message picks "unlike" for
                // delta ≤ 0.
                Debug.LogError($"[InteractionServiceClient] Failed to {((delta <= 0) ? "unlike" : "like")} {entityType} {entityId}: {ex.Message}");

                // Revert optimistic update on failure
                if (entityType == "avatar")
                {
                    // The mutation record must be removed before the revert. Otherwise
                    // SetCachedAvatarStatsInternal would see the restored IsLiked disagree with
                    // the recorded one, flip it back and change the count again. Example: 10 likes
                    // went to 11 optimistically; with the record gone, isLiked=false and delta -1
                    // restore false and 10.
                    _recentAvatarMutations.TryRemove(entityId, out _);
                    UpdateAvatarStatsCacheAndNotify(entityId, isLiked, -delta);
                }
                else if (entityType == "world")
                {
                    // Same order for worlds: drop the record first, then restore the prior state
                    // with the opposite delta.
                    _recentWorldMutations.TryRemove(entityId, out _);
                    UpdateWorldStatsCacheAndNotify(entityId, isLiked, -delta);
                }

                OnLikeActionFailed?.Invoke(entityType, entityId);
            }
        }

        #region Friends Services

        /// <summary>
        /// Calls GET /v2/friends/check-followed
        /// </summary>
        public async Task<ApiResponse<Dictionary<string, bool>>> CheckFollowedAsync(string targetId)
        {
            // Deserializes the raw body and returns it as is; no cache is read or changed.
            string responseJson = await _elrenexApi.ApiProfileRequest.GetAsync($"/friends/check-followed/{targetId}");
            var result = JsonConvert.DeserializeObject<ApiResponse<Dictionary<string, bool>>>(responseJson);
            return result;
        }

        /// <summary>
        /// Calls POST /v2/friends/follow/{target_id}
        /// </summary>
        public async Task<ApiResponse<Follow>> FollowAsync(string targetId)
        {
            // The POST carries no body. Only a successful response evicts the four follow-list
            // prefixes, covering both this user's lists and the per-user lists.
            string responseJson = await _elrenexApi.ApiProfileRequest.PostAsync($"/friends/follow/{targetId}", null);
            var result = JsonConvert.DeserializeObject<ApiResponse<Follow>>(responseJson);

            // Invalidate relevant follow lists on successful follow
            if (result != null && result.IsSuccess)
            {
                InvalidateSocialListCachePrefix("GetFollowingsAsync");
                InvalidateSocialListCachePrefix("GetFollowersAsync");
                InvalidateSocialListCachePrefix("GetFollowingsByUserAsync");
                InvalidateSocialListCachePrefix("GetFollowersByUserAsync");
            }

            return result;
        }

        /// <summary>
        /// Calls DELETE /v2/friends/follow/{target_id}
        /// </summary>
        public async Task<ApiResponse<UnfollowResponse>> UnfollowAsync(string targetId)
        {
            // Sends the DELETE with a null body. Eviction mirrors FollowAsync and again happens
            // only on a successful response, so a failed unfollow leaves the cached lists intact.
            string responseJson = await _elrenexApi.ApiProfileRequest.DeleteAsync($"/friends/follow/{targetId}", null);
            var result = JsonConvert.DeserializeObject<ApiResponse<UnfollowResponse>>(responseJson);

            // Invalidate relevant follow lists on successful unfollow
            if (result != null && result.IsSuccess)
            {
                InvalidateSocialListCachePrefix("GetFollowingsAsync");
                InvalidateSocialListCachePrefix("GetFollowersAsync");
                InvalidateSocialListCachePrefix("GetFollowingsByUserAsync");
                InvalidateSocialListCachePrefix("GetFollowersByUserAsync");
            }

            return result;
        }

        /// <summary>
        /// Calls GET /v2/friends/follow-count/{target_id}
        /// </summary>
        public async Task<ApiResponse<FollowStats>> GetFollowCountAsync(string targetId)
        {
            // Not cached: each call makes a fresh GET and returns the deserialized result
            // directly.
            string responseJson = await _elrenexApi.ApiProfileRequest.GetAsync($"/friends/follow-count/{targetId}");
            var result = JsonConvert.DeserializeObject<ApiResponse<FollowStats>>(responseJson);
            return result;
        }

        /// <summary>
        /// Calls GET /v2/friends/followings
        /// </summary>
        public Task<ApiResponse<ProfileListData>> GetFollowingsAsync(int limit = 6, int offset = 0, bool forceRefresh = false, System.Threading.CancellationToken cancellationToken = default, Action<ApiResponse<ProfileListData>> onRevalidated = null)
        {
            // Each limit/offset pair gets its own cache entry. Example: limit 6, offset 12 gives
            // the key "GetFollowingsAsync|l=6|o=12" and the endpoint
            // "/friends/followings?limit=6&offset=12".
            string cacheKey = $"{nameof(GetFollowingsAsync)}|l={limit}|o={offset}";
            string endpoint = $"/friends/followings?limit={limit}&offset={offset}";
            return FetchSocialListCachedAsync(cacheKey, endpoint, forceRefresh, cancellationToken, onRevalidated);
        }

        /// <summary>
        /// Calls GET /v2/friends/followers
        /// </summary>
        public Task<ApiResponse<ProfileListData>> GetFollowersAsync(int limit = 6, int offset = 0, bool forceRefresh = false, System.Threading.CancellationToken cancellationToken = default, Action<ApiResponse<ProfileListData>> onRevalidated = null)
        {
            // Mirrors GetFollowingsAsync. Its key's method-name prefix is what FollowAsync and
            // UnfollowAsync evict.
            string cacheKey = $"{nameof(GetFollowersAsync)}|l={limit}|o={offset}";
            string endpoint = $"/friends/followers?limit={limit}&offset={offset}";
            return FetchSocialListCachedAsync(cacheKey, endpoint, forceRefresh, cancellationToken, onRevalidated);
        }

        /// <summary>
        /// Calls GET /v2/friends/followers/user/{user_id}
        /// </summary>
        public Task<ApiResponse<ProfileListData>> GetFollowersByUserAsync(string userId, int limit = 6, int offset = 0, bool forceRefresh = false, System.Threading.CancellationToken cancellationToken = default, Action<ApiResponse<ProfileListData>> onRevalidated = null)
        {
            // The target user is part of the key, so pages for different users never share an
            // entry. A null userId becomes empty in both the key and the path.
            string cacheKey = $"{nameof(GetFollowersByUserAsync)}|u={userId ?? ""}|l={limit}|o={offset}";
            string endpoint = $"/friends/followers/user/{userId}?limit={limit}&offset={offset}";
            return FetchSocialListCachedAsync(cacheKey, endpoint, forceRefresh, cancellationToken, onRevalidated);
        }

        /// <summary>
        /// Calls GET /v2/friends/followings/user/{user_id}
        /// </summary>
        public Task<ApiResponse<ProfileListData>> GetFollowingsByUserAsync(string userId, int limit = 6, int offset = 0, bool forceRefresh = false, System.Threading.CancellationToken cancellationToken = default, Action<ApiResponse<ProfileListData>> onRevalidated = null)
        {
            // Keyed the same way as GetFollowersByUserAsync, but under its own method-name prefix,
            // so follow changes evict it as a separate list.
            string cacheKey = $"{nameof(GetFollowingsByUserAsync)}|u={userId ?? ""}|l={limit}|o={offset}";
            string endpoint = $"/friends/followings/user/{userId}?limit={limit}&offset={offset}";
            return FetchSocialListCachedAsync(cacheKey, endpoint, forceRefresh, cancellationToken, onRevalidated);
        }


        #endregion

        #region Interaction Service

        /// <summary>
        /// Calls POST /v2/interaction/world/invite-join
        /// </summary>
        public async Task<ApiResponse<object>> InviteUserToWorldAsync(string userId, string sessionName, string worldName)
        {
            // The anonymous object's property names become the JSON keys, so the body mixes userId
            // with snake_case keys. sessionName is sent as world_name and worldName as
            // world_display_name.
            var requestContent = new
            {
                userId = userId,
                world_name = sessionName,
                world_display_name = worldName
            };

            string url = "/interaction/world/invite-join";
            string responseJson = await _elrenexApi.ApiProfileRequest.PostAsync(url, JsonConvert.SerializeObject(requestContent));
            var result = JsonConvert.DeserializeObject<ApiResponse<object>>(responseJson);
            return result;
        }

        /// <summary>
        /// Calls POST /v2/interaction/world/invite-experience
        /// </summary>
        public async Task<ApiResponse<object>> InviteUserToWorldExperienceAsync(string userId, string worldId, string worldName)
        {
            // Same body shape as InviteUserToWorldAsync, except the world is identified by
            // world_id instead of a session name.
            var requestContent = new
            {
                userId = userId,
                world_id = worldId,
                world_display_name = worldName
            };

            string url = "/interaction/world/invite-experience";
            string responseJson = await _elrenexApi.ApiProfileRequest.PostAsync(url, JsonConvert.SerializeObject(requestContent));
            var result = JsonConvert.DeserializeObject<ApiResponse<object>>(responseJson);
            return result;
        }

        /// <summary>
        /// Calls PUT /v2/interaction/world/invitations/{invite_id}/accept
        /// </summary>
        public async Task<ApiResponse<WorldInvitationResponse>> AcceptWorldInvitationAsync(string inviteId)
        {
            string url = $"/interaction/world/invitations/{inviteId}/accept";
            // A PUT with an empty string body; the invitation id travels only in the path.
            string responseJson = await _elrenexApi.ApiProfileRequest.PutAsync(url, string.Empty);
            var result = JsonConvert.DeserializeObject<ApiResponse<WorldInvitationResponse>>(responseJson);
            return result;
        }

        /// <summary>
        /// Calls DELETE /v2/interaction/world/invitations/{invite_id}/reject
        /// </summary>
        public async Task<ApiResponse<WorldInvitationResponse>> RejectWorldInvitationAsync(string inviteId)
        {
            string url = $"/interaction/world/invitations/{inviteId}/reject";
            // A DELETE with no body, whereas UnlikeEntityAsync sends its payload with the DELETE.
            string responseJson = await _elrenexApi.ApiProfileRequest.DeleteAsync(url);
            var result = JsonConvert.DeserializeObject<ApiResponse<WorldInvitationResponse>>(responseJson);
            return result;
        }

        /// <summary>
        /// Calls POST /v2/interaction/likes
        /// </summary>
        public async Task<ApiResponse<LikeResponse>> LikeEntityAsync(string entityType, string entityId)
        {
            // Sends entity_type and entity_id as JSON. ToggleLikeOptimisticAsync passes "avatar"
            // or "world" here. Calling this directly changes no cache and raises no event, so
            // cached stats stay as they were.
            var requestContent = new
            {
                entity_type = entityType,
                entity_id = entityId
            };

            string responseJson = await _elrenexApi.ApiProfileRequest.PostAsync(
                "/interaction/likes",
                JsonConvert.SerializeObject(requestContent)
            );

            var result = JsonConvert.DeserializeObject<ApiResponse<LikeResponse>>(responseJson);
            return result;
        }

        /// <summary>
        /// Calls DELETE /v2/interaction/likes
        /// </summary>
        public async Task<ApiResponse<LikeResponse>> UnlikeEntityAsync(string entityType, string entityId)
        {
            // Sends the same JSON body as LikeEntityAsync to the same path, but with DELETE.
            var requestContent = new
            {
                entity_type = entityType,
                entity_id = entityId
            };

            string responseJson = await _elrenexApi.ApiProfileRequest.DeleteAsync(
                "/interaction/likes",
                JsonConvert.SerializeObject(requestContent)
            );

            var result = JsonConvert.DeserializeObject<ApiResponse<LikeResponse>>(responseJson);
            return result;
        }

        /// <summary>
        /// Calls GET /v2/interaction/likes/status
        /// </summary>
        public async Task<ApiResponse<EntityLikeStatus>> GetLikeStatusAsync(string entityType, string entityId)
        {
            // Both values go into the query string, and the result is not cached.
            string url = $"/interaction/likes/status?entity_type={entityType}&entity_id={entityId}";
            string responseJson = await _elrenexApi.ApiProfileRequest.GetAsync(url);
            var result = JsonConvert.DeserializeObject<ApiResponse<EntityLikeStatus>>(responseJson);
            return result;
        }

        /// <summary>
        /// Calls POST /v2/interaction/likes/batch-status
        /// </summary>
        public async Task<ApiResponse<List<EntityLikeStatus>>> GetBatchLikeStatusAsync(string entityType, List<string> entityIds, string userId = null)
        {
            // An empty userId is sent as an explicit JSON null, because Newtonsoft includes null
            // properties by default.
            var requestContent = new
            {
                user_id = string.IsNullOrEmpty(userId) ? null : userId,
                entity_type = entityType,
                entity_ids = entityIds
            };

            string url = "/interaction/likes/batch-status";
            string responseJson = await _elrenexApi.ApiProfileRequest.PostAsync(url, JsonConvert.SerializeObject(requestContent));
            var result = JsonConvert.DeserializeObject<ApiResponse<List<EntityLikeStatus>>>(responseJson);
            return result;
        }

        /// <summary>
        /// Calls POST /v2/interaction/avatars/batch-status
        /// </summary>
        public async Task<ApiResponse<List<AvatarStats>>> GetAvatarBatchStatsAsync(List<string> avatarIds, string userId = null)
        {
            // Every failure path logs and returns null instead of throwing: bad input, a missing
            // API client, an empty body or any exception. This is why callers test response?.Data
            // rather than relying on a catch.
            try
            {
                if (avatarIds == null || avatarIds.Count == 0)
                {
                    Debug.LogWarning("[InteractionServiceClient] GetAvatarBatchStatsAsync called with null/empty avatarIds");
                    return null;
                }

                // Filtering here also covers direct callers that pass blanks or duplicates; for
                // example, ["x","","x"] becomes ["x"]. The parameter is rebound to a new list, so
                // the caller's list is left unchanged.
                avatarIds = avatarIds.Where(id => !string.IsNullOrEmpty(id)).Distinct().ToList();
                if (avatarIds.Count == 0)
                {
                    Debug.LogWarning("[InteractionServiceClient] GetAvatarBatchStatsAsync no valid avatarIds after filtering");
                    return null;
                }

                // Checked before sending because the API or its request object is unset until
                // Construct has run.
                if (_elrenexApi?.ApiProfileRequest == null)
                {
                    Debug.LogError("[InteractionServiceClient] GetAvatarBatchStatsAsync missing ApiProfileRequest");
                    return null;
                }

                var requestContent = new
                {
                    user_id = string.IsNullOrEmpty(userId) ? null : userId,
                    entity_type = "avatar",
                    entity_ids = avatarIds
                };

                string responseJson = await _elrenexApi.ApiProfileRequest.PostAsync("/interaction/avatars/batch-status", JsonConvert.SerializeObject(requestContent));
                
                // An empty body is reported separately from a JSON error so the logs tell the two
                // apart.
                if (string.IsNullOrEmpty(responseJson))
                {
                    Debug.LogError("[InteractionServiceClient] GetAvatarBatchStatsAsync empty response");
                    return null;
                }

                var result = JsonConvert.DeserializeObject<ApiResponse<List<AvatarStats>>>(responseJson);
                return result;
            }
            catch (Exception ex)
            {
                Debug.LogError($"[InteractionServiceClient] GetAvatarBatchStatsAsync exception: {ex}");
                return null;
            }
        }

        /// <summary>
        /// Calls GET /v2/interaction/avatars/stats
        /// </summary>
        public async Task<ApiResponse<AvatarStats>> GetAvatarStatsAsync(string avatarId)
        {
            // A direct single-entity call. Its result is not written to the stats caches and does
            // not raise OnAvatarStatsUpdated.
            string url = $"/interaction/avatars/stats?avatarId={avatarId}";
            string responseJson = await _elrenexApi.ApiProfileRequest.GetAsync(url);

            var result = JsonConvert.DeserializeObject<ApiResponse<AvatarStats>>(responseJson);
            return result;
        }

        /// <summary>
        /// Calls GET /v2/interaction/avatars/likes
        /// </summary>
        public Task<ApiResponse<PagedResponse<AvatarStats>>> GetMyLikedAvatarsAsync(int limit = 20, string cursor = null, bool forceRefresh = false, System.Threading.CancellationToken cancellationToken = default, Action<ApiResponse<PagedResponse<AvatarStats>>> onRevalidated = null)
        {
            // Uses cursor paging, and the key includes the cursor so each page is cached
            // separately. Example: limit 20 with cursor "c1" gives
            // "/interaction/avatars/likes?cursor=c1&limit=20"; without a cursor it gives
            // "?limit=20"; limit 0 with no cursor leaves the bare path.
            string cacheKey = $"{nameof(GetMyLikedAvatarsAsync)}|l={limit}|c={cursor ?? ""}";
            string endpoint = "/interaction/avatars/likes";
            if (!string.IsNullOrEmpty(cursor))
            {
                endpoint += $"?cursor={cursor}";
            }
            if (limit > 0)
            {
                endpoint += (endpoint.Contains("?") ? "&" : "?") + $"limit={limit}";
            }
            return FetchSocialListCachedAsync(cacheKey, endpoint, forceRefresh, cancellationToken, onRevalidated);
        }

        /// <summary>
        /// Calls GET /v2/interaction/world/stats
        /// </summary>
        public async Task<ApiResponse<WorldStats>> GetWorldStatsAsync(string worldId)
        {
            // A direct uncached call, like GetAvatarStatsAsync; its result is not written to
            // _worldStatsCache.
            string url = $"/interaction/world/stats?worldId={worldId}";
            string responseJson = await _elrenexApi.ApiProfileRequest.GetAsync(url);
            var result = JsonConvert.DeserializeObject<ApiResponse<WorldStats>>(responseJson);
            return result;
        }

        /// <summary>
        /// Calls POST /v2/interaction/world/bacth-stats
        /// </summary>
        public async Task<ApiResponse<List<WorldStats>>> GetWorldBatchStatsAsync(List<string> worldIds, string userId = null)
        {
            // Unlike the avatar batch call, nothing is filtered or caught here: an empty list is
            // sent as is. Request or JSON exceptions reach the caller, where
            // RequestWorldStatsUpdate and RevalidateWorldStatsAsync catch them.
            var requestContent = new
            {
                user_id = string.IsNullOrEmpty(userId) ? null : userId,
                entity_type = "world",
                entity_ids = worldIds
            };

            string responseJson = await _elrenexApi.ApiProfileRequest.PostAsync("/interaction/world/bacth-stats", JsonConvert.SerializeObject(requestContent));
            var result = JsonConvert.DeserializeObject<ApiResponse<List<WorldStats>>>(responseJson);
            return result;
        }

        /// <summary>
        /// Calls GET /v2/interaction/world/likes
        /// </summary>
        public Task<ApiResponse<PagedResponse<WorldStats>>> GetMyLikedWorldsAsync(int limit = 20, bool forceRefresh = false, System.Threading.CancellationToken cancellationToken = default, Action<ApiResponse<PagedResponse<WorldStats>>> onRevalidated = null)
        {
            // Only limit shapes the key and the query. Limit 0 requests the bare path and is
            // cached under "GetMyLikedWorldsAsync|l=0".
            string cacheKey = $"{nameof(GetMyLikedWorldsAsync)}|l={limit}";
            string endpoint = "/interaction/world/likes";
            if (limit > 0)
            {
                endpoint += $"?limit={limit}";
            }
            return FetchSocialListCachedAsync(cacheKey, endpoint, forceRefresh, cancellationToken, onRevalidated);
        }

        /// <summary>
        /// Calls GET /v2/interaction/likes/{entity_type}/{entity_id}
        /// </summary>
        public async Task<ApiResponse<PagedEntityLikes>> GetEntityLikersAsync(string entityType, string entityId, int limit = 20, string cursor = null)
        {
            // The query is built with a trailing & that is then trimmed. Example: limit 20 with no
            // cursor gives "?limit=20"; limit 0 with cursor "k" gives "?cursor=k"; both give
            // "?limit=20&cursor=k".
            string url = $"/interaction/likes/{entityType}/{entityId}";
            if (limit > 0 || !string.IsNullOrEmpty(cursor))
            {
                url += "?";
                if (limit > 0) url += $"limit={limit}&";
                if (!string.IsNullOrEmpty(cursor)) url += $"cursor={cursor}";
                url = url.TrimEnd('&');
            }

            string responseJson = await _elrenexApi.ApiProfileRequest.GetAsync(url);
            var result = JsonConvert.DeserializeObject<ApiResponse<PagedEntityLikes>>(responseJson);
            return result;
        }

        /// <summary>
        /// Calls GET /v2/interaction/likes/{entity_type}/{entity_id}/count
        /// </summary>
        public async Task<ApiResponse<EntityLikeCount>> GetEntityLikeCountAsync(string entityType, string entityId)
        {
            string url = $"/interaction/likes/{entityType}/{entityId}/count";
            string responseJson = await _elrenexApi.ApiProfileRequest.GetAsync(url);
            var result = JsonConvert.DeserializeObject<ApiResponse<EntityLikeCount>>(responseJson);
            return result;
        }

        /// <summary>
        /// Calls GET /v2/interaction/{entityType}/likes
        /// </summary>
        public async Task<ApiResponse<PagedAvatarEntityLikes>> GetUserLikedAvatarsEntitiesAsync(string userId, string entityType, int limit = 20, string cursor = null)
        {
            // userId always opens the query, so limit and cursor are appended with &. Example:
            // limit 20 and cursor "k" give
            // "/interaction/{entityType}/likes?userId=u&limit=20&cursor=k".
            string url = $"/interaction/{entityType}/likes?userId={userId}";
            if (limit > 0) url += $"&limit={limit}";
            if (!string.IsNullOrEmpty(cursor)) url += $"&cursor={cursor}";
            string responseJson = await _elrenexApi.ApiProfileRequest.GetAsync(url);
            var result = JsonConvert.DeserializeObject<ApiResponse<PagedAvatarEntityLikes>>(responseJson);
            return result;
        }

        /// <summary>
        /// Calls GET /v2/interaction/avatars/recent
        /// </summary>
        public Task<ApiResponse<AvatarSocialPageListData>> GetRecentAvatarsAsync(int limit = 6, int offset = 0, bool forceRefresh = false, System.Threading.CancellationToken cancellationToken = default, Action<ApiResponse<AvatarSocialPageListData>> onRevalidated = null)
        {
            // Offset paging keyed by method name, limit and offset. ToggleLikeOptimisticAsync
            // evicts this prefix on every avatar like change.
            string cacheKey = $"{nameof(GetRecentAvatarsAsync)}|l={limit}|o={offset}";
            string endpoint = $"/interaction/avatars/recent?limit={limit}&offset={offset}";
            return FetchSocialListCachedAsync(cacheKey, endpoint, forceRefresh, cancellationToken, onRevalidated);
        }

        /// <summary>
        /// Calls GET /v2/interaction/avatars/trending
        /// </summary>
        public Task<ApiResponse<AvatarSocialPageListData>> GetTrendingAvatarsAsync(int limit = 6, int offset = 0, bool forceRefresh = false, System.Threading.CancellationToken cancellationToken = default, Action<ApiResponse<AvatarSocialPageListData>> onRevalidated = null)
        {
            // Keyed and paged like GetRecentAvatarsAsync, and also evicted on every avatar like
            // change.
            string cacheKey = $"{nameof(GetTrendingAvatarsAsync)}|l={limit}|o={offset}";
            string endpoint = $"/interaction/avatars/trending?limit={limit}&offset={offset}";
            return FetchSocialListCachedAsync(cacheKey, endpoint, forceRefresh, cancellationToken, onRevalidated);
        }

        /// <summary>
        /// Calls GET /v2/interaction/avatars/popular
        /// </summary>
        public Task<ApiResponse<AvatarSocialPageListData>> GetPopularAvatarsAsync(int limit = 6, int offset = 0, bool forceRefresh = false, System.Threading.CancellationToken cancellationToken = default, Action<ApiResponse<AvatarSocialPageListData>> onRevalidated = null)
        {
            // Same keying; this prefix is the fourth avatar list evicted by
            // ToggleLikeOptimisticAsync.
            string cacheKey = $"{nameof(GetPopularAvatarsAsync)}|l={limit}|o={offset}";
            string endpoint = $"/interaction/avatars/popular?limit={limit}&offset={offset}";
            return FetchSocialListCachedAsync(cacheKey, endpoint, forceRefresh, cancellationToken, onRevalidated);
        }

        /// <summary>
        /// Calls GET /v2/interaction/world/trending
        /// </summary>
        public Task<ApiResponse<WorldSocialPageListData>> GetTrendingWorldsAsync(int limit = 6, int offset = 0, bool forceRefresh = false, System.Threading.CancellationToken cancellationToken = default, Action<ApiResponse<WorldSocialPageListData>> onRevalidated = null)
        {
            string cacheKey = $"{nameof(GetTrendingWorldsAsync)}|l={limit}|o={offset}";
            // World list endpoints put offset before limit in the query. The key still orders them
            // l then o, as the avatar lists do, and eviction uses only the method-name prefix.
            string endpoint = $"/interaction/world/trending?offset={offset}&limit={limit}";
            return FetchSocialListCachedAsync(cacheKey, endpoint, forceRefresh, cancellationToken, onRevalidated);
        }

        /// <summary>
        /// Calls GET /v2/interaction/world/popular
        /// </summary>
        public Task<ApiResponse<WorldSocialPageListData>> GetPopularWorldsAsync(int limit = 6, int offset = 0, bool forceRefresh = false, System.Threading.CancellationToken cancellationToken = default, Action<ApiResponse<WorldSocialPageListData>> onRevalidated = null)
        {
            string cacheKey = $"{nameof(GetPopularWorldsAsync)}|l={limit}|o={offset}";
            // Cached per limit/offset and evicted on every world like change.
            string endpoint = $"/interaction/world/popular?offset={offset}&limit={limit}";
            return FetchSocialListCachedAsync(cacheKey, endpoint, forceRefresh, cancellationToken, onRevalidated);
        }

        /// <summary>
        /// Calls GET /v2/interaction/world/recent
        /// </summary>
        public Task<ApiResponse<WorldSocialPageListData>> GetRecentWorldsAsync(int limit = 6, int offset = 0, bool forceRefresh = false, System.Threading.CancellationToken cancellationToken = default, Action<ApiResponse<WorldSocialPageListData>> onRevalidated = null)
        {
            string cacheKey = $"{nameof(GetRecentWorldsAsync)}|l={limit}|o={offset}";
            // Same pattern as the other world lists, and likewise evicted when a world like is
            // toggled.
            string endpoint = $"/interaction/world/recent?offset={offset}&limit={limit}";
            return FetchSocialListCachedAsync(cacheKey, endpoint, forceRefresh, cancellationToken, onRevalidated);
        }

        /// <summary>
        /// Calls GET /v2/interaction/world/popular with userId parameter
        /// </summary>
        public Task<ApiResponse<WorldSocialPageListData>> GetPopularWorldsByUserIdAsync(string userId, int limit = 6, int offset = 0, bool forceRefresh = false, System.Threading.CancellationToken cancellationToken = default, Action<ApiResponse<WorldSocialPageListData>> onRevalidated = null)
        {
            // Uses the same endpoint as GetPopularWorldsAsync plus userId, but keeps a separate
            // cache prefix. A world like change evicts this prefix for every user.
            string cacheKey = $"{nameof(GetPopularWorldsByUserIdAsync)}|u={userId ?? ""}|l={limit}|o={offset}";
            string endpoint = $"/interaction/world/popular?offset={offset}&limit={limit}&userId={userId}";
            return FetchSocialListCachedAsync(cacheKey, endpoint, forceRefresh, cancellationToken, onRevalidated);
        }

        /// <summary>
        /// Calls GET /v2/interaction/world/recent with userId parameter
        /// </summary>
        public Task<ApiResponse<WorldSocialPageListData>> GetRecentWorldsByUserIdAsync(string userId, int limit = 6, int offset = 0, bool forceRefresh = false, System.Threading.CancellationToken cancellationToken = default, Action<ApiResponse<WorldSocialPageListData>> onRevalidated = null)
        {
            // The recent-worlds counterpart of GetPopularWorldsByUserIdAsync, with the user in
            // both the key and the query.
            string cacheKey = $"{nameof(GetRecentWorldsByUserIdAsync)}|u={userId ?? ""}|l={limit}|o={offset}";
            string endpoint = $"/interaction/world/recent?offset={offset}&limit={limit}&userId={userId}";
            return FetchSocialListCachedAsync(cacheKey, endpoint, forceRefresh, cancellationToken, onRevalidated);
        }

        /// <summary>
        /// Calls GET /v2/interaction/world/likes with userId parameter
        /// </summary>
        public Task<ApiResponse<PagedResponse<WorldStats>>> GetLikedWorldsByUserIdAsync(string userId, int limit = 20, bool forceRefresh = false, System.Threading.CancellationToken cancellationToken = default, Action<ApiResponse<PagedResponse<WorldStats>>> onRevalidated = null)
        {
            // userId is always appended, after limit when one is given. Example: limit 20 and
            // userId "u" give "/interaction/world/likes?limit=20&userId=u"; limit 0 gives
            // "?userId=u". The key carries the user, so each user's liked list is cached
            // separately.
            string cacheKey = $"{nameof(GetLikedWorldsByUserIdAsync)}|u={userId ?? ""}|l={limit}";
            string endpoint = "/interaction/world/likes";
            if (limit > 0)
            {
                endpoint += $"?limit={limit}";
            }
            endpoint += (endpoint.Contains("?") ? "&" : "?") + $"userId={userId}";
            return FetchSocialListCachedAsync(cacheKey, endpoint, forceRefresh, cancellationToken, onRevalidated);
        }
        #endregion
    }
}
