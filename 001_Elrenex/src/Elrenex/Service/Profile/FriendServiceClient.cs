/*
 * Wraps the friend endpoints of the profile API: reads go through a two-layer cache whose second
 * layer is stored under the app's persistent data path, and writes go straight to the server. Each
 * read builds a string key from its method name and arguments and hands the cache a fetch
 * delegate; the matching TryGetCached methods look up the same keys synchronously. Successful
 * writes call InvalidateFriendReadCaches, which drops every read key family by prefix. VContainer
 * must call Construct after the constructor and before any request, because Construct supplies the
 * API. ClearSessionCache empties both cache layers and swaps the session token that the cache
 * reads, and the short-list helpers turn cached responses into UserShortData lists.
 */
using Elrenex._App.Core.ElrenexServiceSdk.ServiceInfrastructure.Caching;
using Elrenex._App.Shared.Datas.ProfileAPI;
using Elrenex.Core.ElrenexApiSdk;
using Elrenex.Shared.Datas;
using Newtonsoft.Json;
using UnityEngine;
using VContainer;
using VContainer.Unity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
namespace Elrenex.Service.Profile
{
    /// <summary>
    /// Holds one cache pair per instance. The constructor builds the caches and Construct supplies
    /// the API later, so both must have run before any read or write method is used.
    /// </summary>
    public class FriendServiceClient : IDisposable
    {
        /// <summary>
        /// Assigned only by Construct, and every network call goes through its ApiProfileRequest,
        /// so it must be set before any request method runs.
        /// </summary>
        private ElrenexApi _elrenexApi;
        /// <summary>
        /// Base path used only by the list endpoints; the write and check endpoints spell out their
        /// own paths.
        /// </summary>
        private const string MYFRIENDAPI = "/friends";

        // SWR cache infra: 150-entry L1 + 5-minute TTL + persistent L2 on disk.
        private readonly PersistentL2Cache _l2Cache;
        /// <summary>
        /// Built around _l2Cache in the constructor. All reads, lookups and invalidations go
        /// through it, and its session token comes from _cacheSessionCts.
        /// </summary>
        private readonly DoubleLayerSwrCache _cacheManager;

        /// <summary>
        /// Method injection: VContainer calls this after the constructor, so the caches already
        /// exist when the session handler is attached.
        /// </summary>
        [Inject]
        public void Construct(ElrenexApi elrenexApi)
        {
            _elrenexApi = elrenexApi;
            // From here on, broadcast session changes reach SetUserSession; Dispose removes this
            // same handler.
            CacheSessionBroadcaster.OnUserSessionChanged += SetUserSession;
        }

        /// <summary>
        /// Raised only by OnFriendRequestCompleted; none of the write methods here raises it
        /// themselves.
        /// </summary>
        public event Action<string> OnFriendRequestActionCompleted;

        /// <summary>
        /// Replaced rather than reset by ClearSessionCache. Holders of an earlier token see it
        /// cancelled, and its source is then disposed, so readers should fetch the token again
        /// instead of keeping an old one.
        /// </summary>
        private CancellationTokenSource _cacheSessionCts = new CancellationTokenSource();

        /// <summary>
        /// The cache reads this through its getSessionToken delegate, so each read sees whichever
        /// source is current at that moment.
        /// </summary>
        public CancellationToken CacheSessionCancellationToken => _cacheSessionCts.Token;

        /// <summary>
        /// Fires after both cache layers are cleared and the old token is cancelled, but before the
        /// old source is disposed.
        /// </summary>
        public event Action SessionCacheCleared;

        /// <summary>
        /// Runs before Construct, so it sets up only the local caches and the quit hook and makes
        /// no API calls.
        /// </summary>
        public FriendServiceClient()
        {
            // The disk layer is named friend and placed under Unity's persistent data path, so its
            // data survives between runs of the app.
            _l2Cache = new PersistentL2Cache(
                "friend",
                UnityEngine.Application.persistentDataPath);
            // A delegate is passed rather than a token value so that the cache picks up the
            // replacement source after ClearSessionCache.
            _cacheManager = new DoubleLayerSwrCache(
                l1Capacity: 150,
                defaultFreshFor: TimeSpan.FromMinutes(5),
                l2: _l2Cache,
                exposeL1CountForTests: false,
                getSessionToken: () => CacheSessionCancellationToken);
            // Application.quitting is a static Unity event; Dispose removes this handler again.
            UnityEngine.Application.quitting += OnAppQuitting;
        }

        /// <summary>
        /// Lets the disk layer shut down when the app quits, even if Dispose never runs.
        /// </summary>
        private void OnAppQuitting()
        {
            _l2Cache?.Shutdown();
        }

        /// <summary>
        /// A null or empty id is ignored, so the cache keeps whatever user session it had before.
        /// </summary>
        public void SetUserSession(string userId)
        {
            if (string.IsNullOrEmpty(userId))
            {
                return;
            }

            _cacheManager.SetUserSession(userId);
        }

        /// <summary>
        /// Order matters: both layers are emptied first, then the token source is swapped so new
        /// cache work gets a live token, then the old source is cancelled so work started under it
        /// stops.
        /// </summary>
        public void ClearSessionCache()
        {
            _cacheManager.Clear();
            _l2Cache.Clear();

            // Interlocked.Exchange makes the swap atomic, so two concurrent calls each receive a
            // different old source to cancel and dispose.
            CancellationTokenSource toCancel = Interlocked.Exchange(
                ref _cacheSessionCts,
                new CancellationTokenSource());
            toCancel.Cancel();

            try
            {
                // Listeners run while the old source is cancelled but not yet disposed. The
                // finally block disposes it even if a handler throws, and that exception then
                // reaches the caller.
                SessionCacheCleared?.Invoke();
            }
            finally
            {
                toCancel.Dispose();
            }
        }

        /// <summary>
        /// Undoes the subscriptions made in Construct and in the constructor, then disposes the
        /// cache and shuts down the disk layer; OnAppQuitting may already have called Shutdown on
        /// the same layer.
        /// </summary>
        public void Dispose()
        {
            CacheSessionBroadcaster.OnUserSessionChanged -= SetUserSession;
            UnityEngine.Application.quitting -= OnAppQuitting;
            _cacheManager?.Dispose();
            _l2Cache?.Shutdown();
        }

        // Cache key composition for the read methods.
        internal static string BuildListFriendsKey(string status, int limit, int offset)
            => $"{nameof(GetListFriendsAsync)}|s={status ?? ""}|l={limit}|o={offset}";

        /// <summary>
        /// Like the key above, the method name comes first, followed by a pipe that
        /// InvalidateFriendReadCaches relies on. Example: user u1 with limit 10 and offset 0 gives
        /// GetListFriendsOfUserIdAsync|u=u1|l=10|o=0, and a null id becomes an empty u= field.
        /// </summary>
        internal static string BuildListFriendsOfUserKey(string userId, int limit, int offset)
            => $"{nameof(GetListFriendsOfUserIdAsync)}|u={userId ?? ""}|l={limit}|o={offset}";

        /// <summary>
        /// These keys carry only the page values, so each limit and offset pair gets its own slot.
        /// </summary>
        internal static string BuildListBlockedKey(int limit, int offset)
            => $"{nameof(GetListFriendBlocked)}|l={limit}|o={offset}";

        internal static string BuildListFriendRequestsKey(int limit, int offset)
            => $"{nameof(GetListFriendRequests)}|l={limit}|o={offset}";

        /// <summary>
        /// Status is labelled st= here rather than s=; keys from different builders cannot collide
        /// anyway, because their method-name prefixes differ.
        /// </summary>
        internal static string BuildListFriendByIdKey(string userId, string status, int limit, int offset)
            => $"{nameof(GetListFriendByID)}|u={userId ?? ""}|st={status ?? ""}|l={limit}|o={offset}";

        /// <summary>
        /// Has no null guard; every caller rejects an empty id before building this key.
        /// </summary>
        internal static string BuildCheckFriendshipKey(string userId)
            => $"{nameof(CheckFriendshipAsync)}|u={userId}";

        internal static string BuildCheckInvitedKey(string userId)
            => $"{nameof(CheckInvitedAsync)}|u={userId}";

        internal static string BuildCheckFriendshipBulkKey(IReadOnlyList<string> friendIds)
        {
            // Stable ordering + dedupe so two different caller orderings of the same
            // ids collapse onto the same cache slot.
            var normalized = friendIds
                .Where(id => !string.IsNullOrEmpty(id))
                .Distinct()
                .OrderBy(x => x)
                .ToList();
            // Example: b, a, b and an empty id give CheckFriendshipBulkAsync|ids=a,b. Only the key
            // is normalized, and the request body still sends the caller's list as given.
            return $"{nameof(CheckFriendshipBulkAsync)}|ids={string.Join(",", normalized)}";
        }

        /// <summary>
        /// Same filtering, deduplication and sorting as the friendship bulk key, under its own
        /// method-name prefix.
        /// </summary>
        internal static string BuildCheckInvitedBulkKey(IReadOnlyList<string> receiverIds)
        {
            var normalized = receiverIds
                .Where(id => !string.IsNullOrEmpty(id))
                .Distinct()
                .OrderBy(x => x)
                .ToList();
            return $"{nameof(CheckInvitedBulkAsync)}|ids={string.Join(",", normalized)}";
        }

        /// <summary>
        /// Synchronous lookup of the same slot that GetListFriendsAsync fills, with no network
        /// call; true and the value come straight from the cache.
        /// </summary>
        public bool TryGetCachedListFriends(string status, int limit, int offset, out ApiResponse<ProfileListData> value)
        {
            var key = BuildListFriendsKey(status, limit, offset);
            return _cacheManager.TryGet(key, out value);
        }

        /// <summary>
        /// A null or empty id returns false with a null value and never reaches the cache, matching
        /// the guards of the async reads.
        /// </summary>
        public bool TryGetCachedListFriendsOfUserId(string userId, int limit, int offset, out ApiResponse<ProfileListData> value)
        {
            value = null;
            if (string.IsNullOrEmpty(userId)) return false;
            var key = BuildListFriendsOfUserKey(userId, limit, offset);
            return _cacheManager.TryGet(key, out value);
        }

        public bool TryGetCachedListBlocked(int limit, int offset, out ApiResponse<BlockListData> value)
        {
            var key = BuildListBlockedKey(limit, offset);
            return _cacheManager.TryGet(key, out value);
        }

        public bool TryGetCachedListFriendRequests(int limit, int offset, out ApiResponse<InviteListData> value)
        {
            var key = BuildListFriendRequestsKey(limit, offset);
            return _cacheManager.TryGet(key, out value);
        }

        public bool TryGetCachedListFriendById(string userId, string status, int limit, int offset, out ApiResponse<UserShortListData> value)
        {
            value = null;
            if (string.IsNullOrEmpty(userId)) return false;
            var key = BuildListFriendByIdKey(userId, status, limit, offset);
            return _cacheManager.TryGet(key, out value);
        }

        public bool TryGetCachedCheckFriendship(string userId, out ApiResponse<Dictionary<string, bool>> value)
        {
            value = null;
            if (string.IsNullOrEmpty(userId)) return false;
            var key = BuildCheckFriendshipKey(userId);
            return _cacheManager.TryGet(key, out value);
        }

        public bool TryGetCachedCheckInvited(string userId, out ApiResponse<CheckInvitedData> value)
        {
            value = null;
            if (string.IsNullOrEmpty(userId)) return false;
            var key = BuildCheckInvitedKey(userId);
            return _cacheManager.TryGet(key, out value);
        }

        /// <summary>
        /// A null or empty list returns false without building a key. A list holding only empty ids
        /// passes this guard and looks up the slot with an empty ids= field.
        /// </summary>
        public bool TryGetCachedCheckFriendshipBulk(List<string> friendIds, out ApiResponse<Dictionary<string, bool>> value)
        {
            value = null;
            if (friendIds == null || !friendIds.Any()) return false;
            var key = BuildCheckFriendshipBulkKey(friendIds);
            return _cacheManager.TryGet(key, out value);
        }

        public bool TryGetCachedCheckInvitedBulk(List<string> receiverIds, out ApiResponse<List<InvitedBulkItem>> value)
        {
            value = null;
            if (receiverIds == null || !receiverIds.Any()) return false;
            var key = BuildCheckInvitedBulkKey(receiverIds);
            return _cacheManager.TryGet(key, out value);
        }

        /// <summary>
        /// Every cached GET read goes through here: the lambda is the fetch the cache runs to fill
        /// cacheKey with the deserialized response. A null ttlOverride leaves the lifetime to the
        /// cache's default, and onRevalidated is passed to the cache unchanged.
        /// </summary>
        private Task<T> FetchFriendGetCachedAsync<T>(
            string cacheKey,
            string endpoint,
            bool forceRefresh,
            CancellationToken cancellationToken,
            TimeSpan? ttlOverride = null,
            Action<T> onRevalidated = null) where T : class
        {
            return _cacheManager.GetWithSwrAsync<T>(
                cacheKey,
                async (_) => JsonConvert.DeserializeObject<T>(await _elrenexApi.ApiProfileRequest.GetAsync(endpoint)),
                forceRefresh,
                cancellationToken,
                onRevalidated,
                ttlOverride);
        }

        /// <summary>
        /// POST counterpart of the GET helper, used by the bulk checks whose ids travel in
        /// jsonBody. The key, not the body, decides which slot the result lands in, so reordered id
        /// lists share one result.
        /// </summary>
        private Task<T> FetchFriendPostCachedAsync<T>(
            string cacheKey,
            string endpoint,
            string jsonBody,
            bool forceRefresh,
            CancellationToken cancellationToken,
            TimeSpan? ttlOverride = null,
            Action<T> onRevalidated = null) where T : class
        {
            return _cacheManager.GetWithSwrAsync<T>(
                cacheKey,
                async (ct) => JsonConvert.DeserializeObject<T>(await _elrenexApi.ApiProfileRequest.PostAsync(endpoint, jsonBody)),
                forceRefresh,
                cancellationToken,
                onRevalidated,
                ttlOverride);
        }

        // Any write invalidates all friend list caches and the existence lookups.
        private void InvalidateFriendReadCaches()
        {
            // Each of these nine names is the first segment of exactly one key builder above.
            _cacheManager.RegisterMutation(nameof(GetListFriendsAsync));
            _cacheManager.RegisterMutation(nameof(GetListFriendsOfUserIdAsync));
            _cacheManager.RegisterMutation(nameof(GetListFriendBlocked));
            _cacheManager.RegisterMutation(nameof(GetListFriendRequests));
            _cacheManager.RegisterMutation(nameof(GetListFriendByID));
            _cacheManager.RegisterMutation(nameof(CheckFriendshipAsync));
            _cacheManager.RegisterMutation(nameof(CheckFriendshipBulkAsync));
            _cacheManager.RegisterMutation(nameof(CheckInvitedAsync));
            _cacheManager.RegisterMutation(nameof(CheckInvitedBulkAsync));

            // The trailing pipe matches the separator each builder writes after the method name,
            // so one prefix covers every page, status and id of that read method. A new read
            // method needs a line in both lists, or its cached data survives writes.
            _cacheManager.InvalidatePrefix($"{nameof(GetListFriendsAsync)}|");
            _cacheManager.InvalidatePrefix($"{nameof(GetListFriendsOfUserIdAsync)}|");
            _cacheManager.InvalidatePrefix($"{nameof(GetListFriendBlocked)}|");
            _cacheManager.InvalidatePrefix($"{nameof(GetListFriendRequests)}|");
            _cacheManager.InvalidatePrefix($"{nameof(GetListFriendByID)}|");
            _cacheManager.InvalidatePrefix($"{nameof(CheckFriendshipAsync)}|");
            _cacheManager.InvalidatePrefix($"{nameof(CheckFriendshipBulkAsync)}|");
            _cacheManager.InvalidatePrefix($"{nameof(CheckInvitedAsync)}|");
            _cacheManager.InvalidatePrefix($"{nameof(CheckInvitedBulkAsync)}|");
        }

        /// <summary>
        /// Only passes friendId on to OnFriendRequestActionCompleted listeners; it sends no request
        /// and leaves the caches alone.
        /// </summary>
        public void OnFriendRequestCompleted(string friendId)
        {
            OnFriendRequestActionCompleted?.Invoke(friendId);
        }

        public async Task<UserShortListData> GetListFriendsShortAsync(string status, int limit = 0, int offset = 0)
        {
            return null;
        }

        public Task<ApiResponse<ProfileListData>> GetListFriendsAsync(
            string status = "all",
            int limit = 0,
            int offset = 0,
            bool forceRefresh = false,
            CancellationToken cancellationToken = default,
            Action<ApiResponse<ProfileListData>> onRevalidated = null)
        {
            // Key and endpoint come from the same arguments, so equal calls share one cached
            // response. Example: the defaults give the key GetListFriendsAsync|s=all|l=0|o=0 and
            // the endpoint /friends?status=all&limit=0&offset=0.
            var key = BuildListFriendsKey(status, limit, offset);
            var endpoint = $"{MYFRIENDAPI}?status={status}&limit={limit}&offset={offset}";
            return FetchFriendGetCachedAsync<ApiResponse<ProfileListData>>(
                key, endpoint, forceRefresh, cancellationToken, onRevalidated: onRevalidated);
        }

        public Task<ApiResponse<ProfileListData>> GetListFriendsOfUserIdAsync(
            string userId,
            int limit = 0,
            int offset = 0,
            bool forceRefresh = false,
            CancellationToken cancellationToken = default,
            Action<ApiResponse<ProfileListData>> onRevalidated = null)
        {
            var key = BuildListFriendsOfUserKey(userId, limit, offset);
            // The URL always asks for status all, so the key leaves status out.
            var endpoint = $"{MYFRIENDAPI}/user/{userId}?status=all&limit={limit}&offset={offset}";
            return FetchFriendGetCachedAsync<ApiResponse<ProfileListData>>(
                key, endpoint, forceRefresh, cancellationToken, onRevalidated: onRevalidated);
        }

        /// <summary>
        /// Clears all friend read caches only when the parsed reply reports success; the property
        /// pattern also handles a null result from deserialization.
        /// </summary>
        public async Task<ApiResponse<object>> SendInviteFriendRequest(string userId, string friendId)
        {
            var jsonBody = JsonConvert.SerializeObject(new { userId = "", friendId });
            var response = JsonConvert.DeserializeObject<ApiResponse<object>>(await _elrenexApi.ApiProfileRequest.PostAsync("/friends/invite", jsonBody));
            if (response is { IsSuccess: true })
            {
                InvalidateFriendReadCaches();
            }
            return response;
        }

        /// <summary>
        /// Returns accepted when the reply has status code 200 but status error, success when
        /// IsSuccess holds, and null otherwise, including when the raw reply is null. Both non-null
        /// outcomes clear the friend read caches first.
        /// </summary>
        public async Task<string> AcceptFriendRequest(string userId, string friendId, string inviteId)
        {
            var jsonBody = JsonConvert.SerializeObject(new { userId = "", friendId, inviteId });
            var jsonResponse = await _elrenexApi.ApiProfileRequest.PostAsync("/friends/invite/accept", jsonBody);
            if (jsonResponse != null)
            {
                var response = JsonConvert.DeserializeObject<ApiResponse<object>>(jsonResponse);
                // The status-code test comes first, so a reply with code 200 and status error maps
                // to accepted before IsSuccess is checked.
                if (response.StatusCode == 200 && response.Status == "error")
                {
                    InvalidateFriendReadCaches();
                    return "accepted";
                }
                if (response.IsSuccess)
                {
                    InvalidateFriendReadCaches();
                    return "success";
                }
            }
            return null;
        }

        /// <summary>
        /// Same outcome mapping as AcceptFriendRequest, but it returns rejected for the
        /// code-200-with-error reply and string.Empty rather than null when nothing matches, so
        /// callers test for the empty string.
        /// </summary>
        public async Task<string> RejectFriendRequest(string userId, string friendId, string inviteId)
        {
            var jsonBody = JsonConvert.SerializeObject(new { userId = userId, friendId = friendId, inviteId });
            var jsonResponse = await _elrenexApi.ApiProfileRequest.PostAsync("/friends/invite/reject", jsonBody);
            if (jsonResponse != null)
            {
                var response = JsonConvert.DeserializeObject<ApiResponse<object>>(jsonResponse);
                if (response.StatusCode == 200 && response.Status == "error")
                {
                    InvalidateFriendReadCaches();
                    return "rejected";
                }
                if (response.IsSuccess)
                {
                    InvalidateFriendReadCaches();
                    return "success";
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Invalidation depends on a non-empty raw reply rather than a parsed success flag, so any
        /// returned body clears the caches whatever its content. The raw JSON is returned unparsed.
        /// </summary>
        public async Task<string> BlockFriendRequest(string friendId)
        {
            var response = await _elrenexApi.ApiProfileRequest.PostAsync($"/friends/block/{friendId}", null);
            if (!string.IsNullOrEmpty(response))
            {
                InvalidateFriendReadCaches();
            }
            return response;
        }

        /// <summary>
        /// Mirrors BlockFriendRequest with a DELETE on the same path, and the same non-empty test
        /// decides invalidation.
        /// </summary>
        public async Task<string> UnBlockFriendRequest(string friendId)
        {
            var response = await _elrenexApi.ApiProfileRequest.DeleteAsync($"/friends/block/{friendId}");
            if (!string.IsNullOrEmpty(response))
            {
                InvalidateFriendReadCaches();
            }
            return response;
        }

        /// <summary>
        /// Applies the same non-empty-reply rule as the block calls before clearing caches.
        /// </summary>
        public async Task<string> RemoveFriend(string friendId)
        {
            Debug.Log("RemoveFriend: " + friendId);
            var response = await _elrenexApi.ApiProfileRequest.DeleteAsync($"/friends/remove/{friendId}");
            if (!string.IsNullOrEmpty(response))
            {
                InvalidateFriendReadCaches();
            }
            return response;
        }

        /// <summary>
        /// Unlike the other DELETE calls, this one parses the reply and clears caches only when
        /// IsSuccess holds.
        /// </summary>
        public async Task<ApiResponse<object>> CancelFriendInvitation(string invitationId)
        {
            var jsonString = await _elrenexApi.ApiProfileRequest.DeleteAsync($"/friends/invite/{invitationId}");
            var response = JsonConvert.DeserializeObject<ApiResponse<object>>(jsonString);
            if (response is { IsSuccess: true })
            {
                InvalidateFriendReadCaches();
            }
            return response;
        }

        /// <summary>
        /// Defaults to pages of six; the cache key is built from limit and offset.
        /// </summary>
        public Task<ApiResponse<BlockListData>> GetListFriendBlocked(
            int limit = 6,
            int offset = 0,
            bool forceRefresh = false,
            CancellationToken cancellationToken = default,
            Action<ApiResponse<BlockListData>> onRevalidated = null)
        {
            var key = BuildListBlockedKey(limit, offset);
            var endpoint = "/friends/block";
            return FetchFriendGetCachedAsync<ApiResponse<BlockListData>>(
                key, endpoint, forceRefresh, cancellationToken, onRevalidated: onRevalidated);
        }

        public Task<ApiResponse<InviteListData>> GetListFriendRequests(
            int limit = 6,
            int offset = 0,
            bool forceRefresh = false,
            CancellationToken cancellationToken = default,
            Action<ApiResponse<InviteListData>> onRevalidated = null)
        {
            var key = BuildListFriendRequestsKey(limit, offset);
            // Requests only pending invites; GetListFriendShortRequests and GetUserTypeAsync build
            // on this list.
            var endpoint = "/friends/invite/history?status=pending";
            return FetchFriendGetCachedAsync<ApiResponse<InviteListData>>(
                key, endpoint, forceRefresh, cancellationToken, onRevalidated: onRevalidated);
        }

        /// <summary>
        /// Goes through the cached read with forceRefresh off, so it may return a cached page. Any
        /// status other than success, or a missing or empty item list, yields null rather than an
        /// empty list. Each invite becomes a short entry whose UserId is the sender and whose
        /// FriendStatus is pending.
        /// </summary>
        public async Task<UserShortListData> GetListFriendShortRequests(int limit = 6, int offset = 0)
        {
            var response = await GetListFriendRequests(limit, offset);
            if (response.Status != "success" || response.Data?.Items == null || !response.Data.Items.Any())
            {
                return null;
            }

            return new UserShortListData
            {
                Items = response.Data.Items.Select(f => new UserShortData
                {
                    UserId = f.SenderId,
                    InvitationId = f.InviteId,
                    NickName = f.NickName,
                    Status = "true",
                    VrWorldId = "worldId",
                    FriendStatus = "pending",
                    Thumbnail = f.Thumbnail
                }).ToList()
            };
        }

        /// <summary>
        /// Same null-or-projection rule as GetListFriendShortRequests, applied to the blocked list,
        /// with each entry tagged blocked.
        /// </summary>
        public async Task<UserShortListData> GetListBlockedShortRequests(int limit = 6, int offset = 0)
        {
            var response = await GetListFriendBlocked(limit, offset);
            if (response.Status != "success" || response.Data?.Items == null || !response.Data.Items.Any())
            {
                return null;
            }

            return new UserShortListData
            {
                Items = response.Data.Items.Select(f => new UserShortData
                {
                    UserId = f.UserId,
                    NickName = f.NickName,
                    FriendStatus = "blocked",
                    Thumbnail = f.Thumbnail
                }).ToList()
            };
        }

        /// <summary>
        /// Searches only the first page of pending requests at the default size of six, so a sender
        /// beyond that page is reported as StrangerUser. A match returns the invitation id of the
        /// first entry for that user; otherwise InvitationId is an empty string.
        /// </summary>
        public async Task<UserShortData> GetUserTypeAsync(string userId)
        {
            var list = await GetListFriendShortRequests();
            if (list != null && list.Items != null && list.Items.Any(f => f.UserId == userId))
            {
                return new UserShortData
                {
                    FriendStatus = "pendding",
                    InvitationId = list.Items.FirstOrDefault(f => f.UserId == userId)?.InvitationId
                };
            }
            return new UserShortData
            {
                FriendStatus = "StrangerUser",
                InvitationId = ""
            };
        }

        /// <summary>
        /// Unlike GetListFriendsOfUserIdAsync, status comes from the caller, goes into the query
        /// and is part of the key.
        /// </summary>
        public Task<ApiResponse<UserShortListData>> GetListFriendByID(
            string userID,
            string status,
            int limit = 0,
            int offset = 0,
            bool forceRefresh = false,
            CancellationToken cancellationToken = default,
            Action<ApiResponse<UserShortListData>> onRevalidated = null)
        {
            var key = BuildListFriendByIdKey(userID, status, limit, offset);
            var endpoint = $"{MYFRIENDAPI}/user/{userID}?status={status}&limit={limit}&offset={offset}";
            return FetchFriendGetCachedAsync<ApiResponse<UserShortListData>>(
                key, endpoint, forceRefresh, cancellationToken, onRevalidated: onRevalidated);
        }

        /// <summary>
        /// Same null-or-projection rule as the other short helpers. FriendStatus is always Unknown
        /// here, while the other fields are copied from the response items.
        /// </summary>
        public async Task<UserShortListData> GetListFriendsShortByIDAsync(string userID, string status, int limit = 0, int offset = 0)
        {
            var response = await GetListFriendByID(userID, status, limit, offset);
            if (response.Status != "success" || response.Data?.Items == null || !response.Data.Items.Any())
            {
                return null;
            }

            return new UserShortListData
            {
                Items = response.Data.Items.Select(f => new UserShortData
                {
                    UserId = f.UserId,
                    NickName = f.NickName,
                    Status = f.Status,
                    VrWorldId = f.VrWorldId,
                    FriendStatus = "Unknown",
                    Thumbnail = f.Thumbnail
                }).ToList()
            };
        }

        // Cheap 2-min-cached existence checks. Default TTL is 2 min (CheckTtl);
        // mutation methods above call InvalidateFriendReadCaches() on successful writes.
        private static readonly TimeSpan CheckTtl = TimeSpan.FromMinutes(2);

        /// <summary>
        /// A null or empty id returns an already completed error response with code 400, touching
        /// neither cache nor network. Otherwise the result is cached for CheckTtl instead of the
        /// cache's default lifetime.
        /// </summary>
        public Task<ApiResponse<Dictionary<string, bool>>> CheckFriendshipAsync(
            string userId,
            bool forceRefresh = false,
            CancellationToken cancellationToken = default,
            Action<ApiResponse<Dictionary<string, bool>>> onRevalidated = null)
        {
            if (string.IsNullOrEmpty(userId))
            {
                var empty = new ApiResponse<Dictionary<string, bool>>
                {
                    Status = "error",
                    StatusCode = 400,
                    Data = null,
                    Error = "UserId cannot be empty."
                };
                return Task.FromResult(empty);
            }
            var key = BuildCheckFriendshipKey(userId);
            var endpoint = $"/friends/check-friendship/{userId}";
            return FetchFriendGetCachedAsync<ApiResponse<Dictionary<string, bool>>>(
                key, endpoint, forceRefresh, cancellationToken, ttlOverride: CheckTtl, onRevalidated: onRevalidated);
        }

        /// <summary>
        /// An empty input gets the same completed error response as the single check. The body
        /// holds the list as passed while the key uses the deduplicated, sorted form, so lists b, a
        /// and a, b share one slot but each sends its own order on a miss.
        /// </summary>
        public Task<ApiResponse<Dictionary<string, bool>>> CheckFriendshipBulkAsync(
            List<string> friendIds,
            bool forceRefresh = false,
            CancellationToken cancellationToken = default,
            Action<ApiResponse<Dictionary<string, bool>>> onRevalidated = null)
        {
            if (friendIds == null || !friendIds.Any())
            {
                var empty = new ApiResponse<Dictionary<string, bool>>
                {
                    Status = "error",
                    StatusCode = 400,
                    Data = null,
                    Error = "FriendIds list cannot be empty."
                };
                return Task.FromResult(empty);
            }
            var key = BuildCheckFriendshipBulkKey(friendIds);
            var jsonBody = JsonConvert.SerializeObject(new { friendIds });
            return FetchFriendPostCachedAsync<ApiResponse<Dictionary<string, bool>>>(
                key, "/friends/check-friendship-bulk", jsonBody, forceRefresh, cancellationToken,
                ttlOverride: CheckTtl, onRevalidated: onRevalidated);
        }

        /// <summary>
        /// Single-user invite check with the same guard and two-minute lifetime as
        /// CheckFriendshipAsync.
        /// </summary>
        public Task<ApiResponse<CheckInvitedData>> CheckInvitedAsync(
            string userId,
            bool forceRefresh = false,
            CancellationToken cancellationToken = default,
            Action<ApiResponse<CheckInvitedData>> onRevalidated = null)
        {
            if (string.IsNullOrEmpty(userId))
            {
                var empty = new ApiResponse<CheckInvitedData>
                {
                    Status = "error",
                    StatusCode = 400,
                    Data = null,
                    Error = "UserId cannot be empty."
                };
                return Task.FromResult(empty);
            }
            var key = BuildCheckInvitedKey(userId);
            var endpoint = $"/friends/check-invited/{userId}";
            return FetchFriendGetCachedAsync<ApiResponse<CheckInvitedData>>(
                key, endpoint, forceRefresh, cancellationToken, ttlOverride: CheckTtl, onRevalidated: onRevalidated);
        }

        /// <summary>
        /// Bulk invite check keyed like CheckFriendshipBulkAsync; the JSON property takes its name,
        /// receiverIds, from the anonymous object's member.
        /// </summary>
        public Task<ApiResponse<List<InvitedBulkItem>>> CheckInvitedBulkAsync(
            List<string> receiverIds,
            bool forceRefresh = false,
            CancellationToken cancellationToken = default,
            Action<ApiResponse<List<InvitedBulkItem>>> onRevalidated = null)
        {
            if (receiverIds == null || !receiverIds.Any())
            {
                var empty = new ApiResponse<List<InvitedBulkItem>>
                {
                    Status = "error",
                    StatusCode = 400,
                    Data = null,
                    Error = "ReceiverIds list cannot be empty."
                };
                return Task.FromResult(empty);
            }
            var key = BuildCheckInvitedBulkKey(receiverIds);
            var jsonBody = JsonConvert.SerializeObject(new { receiverIds });
            return FetchFriendPostCachedAsync<ApiResponse<List<InvitedBulkItem>>>(
                key, "/friends/check-invited-bulk", jsonBody, forceRefresh, cancellationToken,
                ttlOverride: CheckTtl, onRevalidated: onRevalidated);
        }
    }
}
