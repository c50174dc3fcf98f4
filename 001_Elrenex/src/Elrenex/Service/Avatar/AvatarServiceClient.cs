/*
 * Wraps avatar GraphQL queries and mutations around QueryAsync. Paged lists go through
 * GetListAsync into a stale-while-revalidate cache keyed by method name, user and page, and single
 * avatar details go into a bounded TTL cache. ClearSessionCache empties both caches, forgets the
 * local current avatar and cancels the token that the list cache reads through its factory. A
 * successful select drops the recent-selected pages and raises OnActionUsedAvatar.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Elrenex._App.Core.ElrenexServiceSdk.ServiceInfrastructure.Caching;
using Elrenex.Core.API;
using Elrenex.Service.Avatar.Types;
using Elrenex.Service.Infrastructure.Caching;

namespace Elrenex.Service.Avatar
{
    /// <summary>
    /// The avatar service (GraphQL): avatar details, the avatar lists (newest, mine, by owner,
    /// recently selected, featured), search, select, current avatar and share. Lists are served
    /// stale-while-revalidate and details from a short-lived cache; both are per user session and
    /// cleared on logout.
    /// </summary>
    public class AvatarServiceClient : ApiClientBase, IDisposable
    {
        /// <summary>
        /// Field selection shared by the detail, list, featured and current-avatar queries, so
        /// adding a field here widens all of them; search keeps its own shorter list.
        /// </summary>
        private const string AvatarFields = "id name description ownerId gender region source styles tags types extendInfo likedCount selectedCount public userLiked createdAt updatedAt versions { id version prefabUrl thumbnailUrl }";

        /// <summary>
        /// Holds up to 300 avatars for five minutes each; when full, the avatar read least recently
        /// is dropped first.
        /// </summary>
        private readonly TtlEntityCache _avatarDetailsBulkCache = new TtlEntityCache(300, TimeSpan.FromMinutes(5), EvictionStrategy.Lru);
        private readonly DoubleLayerSwrCache _listCache;
        private CancellationTokenSource _sessionCts = new CancellationTokenSource();
        /// <summary>
        /// Local value only. A successful select or SetCurrentAvatar sets it and ClearSessionCache
        /// nulls it; the server queries never write it.
        /// </summary>
        private AvatarVersionsResponse _currentAvatar;

        /// <summary>Raised with the avatar after the signed-in user selected it.</summary>
        public event Action<AvatarVersionsResponse> OnActionUsedAvatar;

        public AvatarServiceClient(Uri endpoint, IEnumerable<IRequestInterceptor> interceptors = null) : base(endpoint, interceptors)
        {
            // The lambda reads _sessionCts on every call, so after ClearSessionCache swaps the
            // source the cache gets the new token, not the cancelled one.
            _listCache = new DoubleLayerSwrCache(100, TimeSpan.FromMinutes(2), null, false, () => _sessionCts.Token);
            CacheSessionBroadcaster.OnUserSessionChanged += SetUserSession;
        }

        public void SetUserSession(string userId)
        {
            // Null or empty ids are ignored and leave the list cache's user unchanged.
            if (string.IsNullOrEmpty(userId)) return;
            _listCache.SetUserSession(userId);
        }

        public void ClearSessionCache()
        {
            _listCache.Clear();
            _avatarDetailsBulkCache.Clear();
            _currentAvatar = null;
            // The new source is in place before the old one is cancelled, so later token requests
            // never see a cancelled token, while work holding the old token is cancelled.
            var old = Interlocked.Exchange(ref _sessionCts, new CancellationTokenSource());
            old.Cancel();
            old.Dispose();
        }

        /// <summary>
        /// Drops only the details entry; cached list pages that contain this avatar keep their
        /// copy.
        /// </summary>
        public void InvalidateAvatarCache(string avatarId)
        {
            _avatarDetailsBulkCache.Remove(avatarId);
        }

        public void Dispose()
        {
            CacheSessionBroadcaster.OnUserSessionChanged -= SetUserSession;
            _listCache.Dispose();
            _avatarDetailsBulkCache.Dispose();
        }

        public async Task<AvatarVersionsResponse> GetAvatarDetailAsync(string avatarId, CancellationToken ct = default)
        {
            if (_avatarDetailsBulkCache.TryGet(avatarId, out AvatarVersionsResponse cached)) return cached;
            var avatar = await QueryAsync<AvatarVersionsResponse>("AvatarDetail",
                $"query AvatarDetail($id: ID!) {{ avatar(id: $id) {{ {AvatarFields} }} }}", new { id = avatarId });
            // The token is not passed to QueryAsync and is checked only after the reply arrives,
            // so a cancelled call throws and its result is neither cached nor returned.
            ct.ThrowIfCancellationRequested();
            if (avatar != null) _avatarDetailsBulkCache.Set(avatarId, avatar);
            return avatar;
        }

        private Task<AvatarsPagination> GetListAsync(string operation, string cacheKey, object variables, bool forceRefresh,
            CancellationToken ct, Action<AvatarsPagination> onRevalidated)
        {
            // The GraphQL field is the operation name with a lowercase first letter, so
            // "NewestAvatars" queries newestAvatars. Every list declares $userId, even where the
            // variables carry none.
            return _listCache.GetWithSwrAsync(cacheKey,
                _ => QueryAsync<AvatarsPagination>(operation,
                    $"query {operation}($page: Int, $size: Int, $userId: ID) {{ {char.ToLowerInvariant(operation[0]) + operation.Substring(1)}(page: $page, size: $size, userId: $userId) {{ page size total data {{ {AvatarFields} }} }} }}",
                    variables),
                forceRefresh, ct, onRevalidated);
        }

        /// <summary>
        /// Page 2 with size 20 gives the key "GetNewestAvatarsAsync|p=2|s=20". A null pager gives
        /// "|p=|s=" and null page variables.
        /// </summary>
        public Task<AvatarsPagination> GetNewestAvatarsAsync(Pager pager, bool forceRefresh = false, CancellationToken ct = default,
            Action<AvatarsPagination> onRevalidated = null) =>
            GetListAsync("NewestAvatars", $"{nameof(GetNewestAvatarsAsync)}|p={pager?.page}|s={pager?.size}",
                new { pager?.page, pager?.size }, forceRefresh, ct, onRevalidated);

        /// <summary>
        /// This key has no user id, so one user's pages are kept apart from another's only through
        /// SetUserSession and ClearSessionCache.
        /// </summary>
        public Task<AvatarsPagination> GetMyAvatarsAsync(Pager pager, bool forceRefresh = false, CancellationToken ct = default,
            Action<AvatarsPagination> onRevalidated = null) =>
            GetListAsync("MyAvatars", $"{nameof(GetMyAvatarsAsync)}|p={pager?.page}|s={pager?.size}",
                new { pager?.page, pager?.size }, forceRefresh, ct, onRevalidated);

        public Task<AvatarsPagination> GetAvatarsByOwnerAsync(string userId, Pager pager, bool forceRefresh = false,
            CancellationToken ct = default, Action<AvatarsPagination> onRevalidated = null) =>
            GetListAsync("AvatarsByOwner", $"{nameof(GetAvatarsByOwnerAsync)}|u={userId}|p={pager?.page}|s={pager?.size}",
                new { pager?.page, pager?.size, userId }, forceRefresh, ct, onRevalidated);

        public Task<AvatarsPagination> GetRecentSelectedAvatarsAsync(Pager pager, bool forceRefresh = false,
            CancellationToken ct = default, Action<AvatarsPagination> onRevalidated = null) =>
            GetListAsync("RecentSelectedAvatars", $"{nameof(GetRecentSelectedAvatarsAsync)}|p={pager?.page}|s={pager?.size}",
                new { pager?.page, pager?.size }, forceRefresh, ct, onRevalidated);

        public Task<AvatarsPagination> GetRecentAvatarsByUserAsync(string userId, Pager pager, bool forceRefresh = false,
            CancellationToken ct = default, Action<AvatarsPagination> onRevalidated = null) =>
            GetListAsync("RecentAvatarsByUser", $"{nameof(GetRecentAvatarsByUserAsync)}|u={userId}|p={pager?.page}|s={pager?.size}",
                new { pager?.page, pager?.size, userId }, forceRefresh, ct, onRevalidated);

        /// <summary>
        /// Not cached. For each version it requests only the id and thumbnail URL.
        /// </summary>
        public Task<SearchAvatarsPagination> SearchAvatarAsync(string keyword, Pager pager)
        {
            return QueryAsync<SearchAvatarsPagination>("SearchAvatars",
                "query SearchAvatars($keyword: String, $page: Int, $size: Int) { searchAvatars(keyword: $keyword, page: $page, size: $size) { page size total data { id name description ownerId gender styles tags types public updatedAt versions { id thumbnailUrl } } } }",
                new { keyword, pager?.page, pager?.size });
        }

        /// <summary>The featured avatars a new user can start with.</summary>
        public async Task<List<AvatarVersionsResponse>> GetFeatureAvatars(int page = 1, int size = 10)
        {
            var result = await QueryAsync<AvatarsPagination>("FeatureAvatars",
                $"query FeatureAvatars($page: Int, $size: Int) {{ featureAvatars(page: $page, size: $size) {{ page size total data {{ {AvatarFields} }} }} }}",
                new { page, size });
            return result?.data ?? new List<AvatarVersionsResponse>();
        }

        public async Task<bool> SelectAvatarAsync(AvatarVersionsResponse avatar)
        {
            if (avatar == null || string.IsNullOrEmpty(avatar.id)) return false;
            var selected = await QueryAsync<bool>("SelectAvatar",
                "mutation SelectAvatar($avatarId: ID!) { selectAvatar(avatarId: $avatarId) }", new { avatarId = avatar.id });
            // Runs only when the server confirms the selection; on false nothing local changes.
            if (selected)
            {
                _currentAvatar = avatar;
                // Both calls use the method name, which begins every GetRecentSelectedAvatarsAsync
                // key; the GetRecentAvatarsByUserAsync pages are not touched.
                _listCache.RegisterMutation(nameof(GetRecentSelectedAvatarsAsync));
                _listCache.InvalidatePrefix(nameof(GetRecentSelectedAvatarsAsync));
                OnActionUsedAvatar?.Invoke(avatar);
            }
            return selected;
        }

        public async Task<bool> SelectAvatarByIDAsync(string avatarId)
        {
            // Reads through the details cache first. A null detail makes SelectAvatarAsync return
            // false without sending the mutation.
            var avatar = await GetAvatarDetailAsync(avatarId);
            return await SelectAvatarAsync(avatar);
        }

        /// <summary>
        /// Queries the server on every call and does not update the value that GetCurrentAvatar
        /// returns.
        /// </summary>
        public Task<AvatarVersionsResponse> GetCurrentAvatarAsync()
        {
            return QueryAsync<AvatarVersionsResponse>("CurrentAvatar",
                $"query CurrentAvatar {{ currentAvatar {{ {AvatarFields} }} }}");
        }

        public Task<AvatarVersionsResponse> GetCurrentAvatarByUserAsync(string userId)
        {
            return QueryAsync<AvatarVersionsResponse>("CurrentAvatarByUser",
                $"query CurrentAvatarByUser($userId: ID!) {{ currentAvatarByUser(userId: $userId) {{ {AvatarFields} }} }}", new { userId });
        }

        public AvatarVersionsResponse GetCurrentAvatar() => _currentAvatar;

        public void SetCurrentAvatar(AvatarVersionsResponse avatar)
        {
            _currentAvatar = avatar;
        }

        public Task<bool> ShareAvatarAsync(string avatarId, string toUserId)
        {
            return QueryAsync<bool>("ShareAvatar",
                "mutation ShareAvatar($avatarId: ID!, $toUserId: ID!) { shareAvatar(avatarId: $avatarId, toUserId: $toUserId) }",
                new { avatarId, toUserId });
        }
    }
}
