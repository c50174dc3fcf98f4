/*
 * Loads and shapes the data behind a profile panel: avatar grids (favorite and recently used
 * avatars) and social lists (friends, followings, followers and received friend requests), either
 * for the current user or for another user given by id. Each public entry point starts its service
 * calls in parallel, waits for all of them, converts the responses into grid data and returns one
 * entry per category, dropping or emptying categories whose call failed. Service clients can call
 * back later with revalidated data, which is passed on to the caller's onCategoryRevalidated
 * delegate tagged with the category name. Avatar loads share one CancellationTokenSource field, so
 * a new avatar load cancels the previous one and destroying the component cancels whatever is
 * still running.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using Elrenex._App.Shared.Datas.ProfileAPI;
using Elrenex.Core.Ioc;
using Elrenex.Core.ElrenexApiSdk;
using Elrenex.Service.Avatar.Types;
using Elrenex.Service.Interaction;
using Elrenex.Service.Profile;
using Elrenex.Shared.Datas;
using VContainer;
using Pager = Elrenex.Service.Avatar.Types.Pager;

namespace TORREBEX.UI.Features.MainMenu.Datas
{
    /// <summary>
    /// MonoBehaviour whose service clients arrive through field injection, so every [Inject] field
    /// below stays null until the container has injected this component and no loader should run
    /// before that.
    /// </summary>
    [Injectable(Scope.CLIENT_ROOT)]
    public class ProfilePanelDataController: MonoBehaviour
    {
        /// <summary>
        /// Gives access to the avatar service client that is used for avatar lists and single
        /// avatar details.
        /// </summary>
        [Inject] private ElrenexApi _elrenexApi;
        [Inject] private FriendServiceClient _friendServiceClient;
        /// <summary>
        /// Injected but not read by any method of this class.
        /// </summary>
        [Inject] private ProfileServiceClient _profileServiceClient;
        /// <summary>
        /// Serves likes, follows and the avatar stats cache; the converters below read that cache
        /// to override the like and selection counts.
        /// </summary>
        [Inject] private InteractionServiceClient _interactionServiceClient;
        /// <summary>
        /// Owned by this component and used only by the avatar path: it is replaced on every
        /// GetProfileAvatarsAsync call, cancelled in OnDestroy and set to null after destruction.
        /// </summary>
        private CancellationTokenSource _cts;

        /// <summary>
        /// Creates the first token source so that the first GetProfileAvatarsAsync call has a
        /// source to cancel and dispose.
        /// </summary>
        private void Awake()
        {
            _cts = new CancellationTokenSource();
        }

        /// <summary>
        /// Cancels any avatar load still running, so its awaits end with OperationCanceledException
        /// instead of finishing on a destroyed component.
        /// </summary>
        private void OnDestroy()
        {
            _cts?.Cancel();
            _cts?.Dispose();
            // Nulling the field makes the null-conditional calls skip it if OnDestroy or a load
            // ever runs after disposal.
            _cts = null;
        }

        //Avatar
        public async Task<List<ProfileAvatarGridData>> GetProfileAvatarsAsync(
            string targetUserId = null,
            bool forceRefresh = false,
            System.Action<string, AvatarsPagination> onCategoryRevalidated = null,
            CancellationToken cancellationToken = default)
        {
            // Cancelling the previous source first ends an earlier avatar load that is still in
            // flight; that earlier call then returns an empty list, so only the newest request
            // fills the grid.
            _cts?.Cancel();
            _cts?.Dispose();
            _cts = new CancellationTokenSource();
            // The linked token fires when either the caller's token or this component's source is
            // cancelled, so the caller, a newer load and OnDestroy can each stop the work.
            var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _cts.Token);
            try
            {
                var linkedToken = linkedCts.Token;
                try
                {
                    // Favorites and recent avatars are started together without awaiting, so the
                    // two network paths overlap instead of running one after the other.
                    var favoritesTask = GetFavoriteAvatarsAsyncData(targetUserId, linkedToken, forceRefresh,
                        onCategoryRevalidated);
                    var recentTask =
                        GetRecentAvatarsAsyncData(targetUserId, linkedToken, forceRefresh, onCategoryRevalidated);

                    // WhenAll keeps argument order, so results[0] is always the favorites category
                    // and results[1] the recent one. The helpers turn ordinary failures into null
                    // but let OperationCanceledException through, which makes WhenAll throw into
                    // the catch below.
                    var results = await Task.WhenAll(favoritesTask, recentTask);
                    // Failed categories come back as null and are dropped; for example, if the
                    // favorites call throws, the list holds just the "Recently Avatars" entry.
                    return results.Where(x => x != null).ToList();
                }
                catch (OperationCanceledException)
                {
                    Debug.LogWarning("[ProfilePanelDataController] Avatar loading was cancelled.");
                    return new List<ProfileAvatarGridData>();
                }
            }
            finally
            {
                // The linked source registers on both parent tokens and is disposed here on every
                // exit, including cancellation.
                linkedCts?.Dispose();
            }
        }

        /// <summary>
        /// Builds the "Created Avatars" grid from the first page of six avatars: the current user's
        /// own avatars when targetUserId is null, otherwise the avatars owned by that user.
        /// </summary>
        private async Task<ProfileAvatarGridData> GetMyOrOwnedAvatarsAsync(string targetUserId, CancellationToken ct,
            bool forceRefresh = false)
        {
            try
            {
                var pager = new Pager
                {
                    page = 1,
                    size = 6
                };


                AvatarsPagination result;
                // A null targetUserId stands for the current user; any other value, including an
                // empty string, goes to the owner lookup.
                if (targetUserId == null)
                    result = await _elrenexApi.AvatarServiceClient.GetMyAvatarsAsync(pager, forceRefresh, ct);
                else
                    result = await _elrenexApi.AvatarServiceClient.GetAvatarsByOwnerAsync(targetUserId, pager, forceRefresh,
                        ct);

                if (result?.data != null && result.data.Any())
                {
                    var avatarIds = result.data.Select(x => x.id).ToList();
                    // Asks the interaction client to refresh stats for the returned ids before
                    // conversion, so the cached stats read by ConvertToAvatarGridDataList can
                    // override the counts that came in the avatar response.
                    await _interactionServiceClient.RequestAvatarStatsUpdate(avatarIds);
                }

                return new ProfileAvatarGridData("Created Avatars", ConvertToAvatarGridDataList(result.data));
            }
            catch (Exception ex) when (!(ex is OperationCanceledException))
            {
                Debug.LogError($"[ProfilePanelDataController] GetMyOrOwnedAvatarsAsync failed: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Runs on a pool thread when the liked-avatars list is revalidated: it fetches fresh
        /// details for every liked id and hands them to the caller as the "Favorite Avatars"
        /// category.
        /// </summary>
        private async Task RevalidateLikedAvatarsAsync(List<AvatarStats> likedItems,
            Action<string, AvatarsPagination> onCategoryRevalidated, SynchronizationContext syncContext)
        {
            try
            {
                // Null entries and entries with an empty id are skipped so no detail request is
                // made with an empty id.
                var avatarIds = likedItems
                    .Where(s => s != null && !string.IsNullOrEmpty(s.Id))
                    .Select(s => s.Id)
                    .ToList();

                if (!avatarIds.Any()) return;

                // Details are requested in parallel with CancellationToken.None, so this refresh
                // keeps running even after the avatar load that started it has been cancelled.
                var freshDetails = await Task.WhenAll(avatarIds.Select(id =>
                    _elrenexApi.AvatarServiceClient.GetAvatarDetailAsync(id, CancellationToken.None)));

                // Avatars whose detail lookup returned null are left out, so the revalidated list
                // can hold fewer items than the liked list.
                var validDetails = freshDetails.Where(a => a != null).ToList();

                // The context captured when the revalidation callback fired is used to post the
                // delegate back to that thread, which lets the caller touch Unity objects; without
                // a context the delegate runs on the pool thread.
                if (syncContext != null)
                {
                    syncContext.Post(_ => onCategoryRevalidated?.Invoke("Favorite Avatars",
                        new AvatarsPagination { data = validDetails }), null);
                }
                else
                {
                    onCategoryRevalidated?.Invoke("Favorite Avatars", new AvatarsPagination { data = validDetails });
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"[ProfilePanel] Revalidation failed for favorites: {e}");
            }
        }

        /// <summary>
        /// Builds the "Favorite Avatars" grid: it collects up to six liked avatar ids, fetches each
        /// avatar's details, refreshes their stats and merges the stats in, preferring stats that
        /// came with the liked list.
        /// </summary>
        private async Task<ProfileAvatarGridData> GetFavoriteAvatarsAsyncData(string targetUserId,
            CancellationToken ct, bool forceRefresh = false,
            System.Action<string, AvatarsPagination> onCategoryRevalidated = null)
        {
            try
            {
                // Starts empty and is filled only on the current-user path; on the other-user path
                // it stays empty until it is filled from the stats cache further down.
                var statsMap = new Dictionary<string, AvatarStats>();
                List<string> avatarIds;

                if (targetUserId != null)
                {
                    // Asks for at most six liked entities of the "avatars" kind for the target
                    // user; this call gets no cancellation token, so only the detail fetches that
                    // follow can be cancelled.
                    var response =
                        await _interactionServiceClient.GetUserLikedAvatarsEntitiesAsync(targetUserId, "avatars", 6);
                    
                    if (response?.Data?.Data == null || !response.Data.Data.Any())
                        return new ProfileAvatarGridData("Favorite Avatars", new List<AvatarGridData>());

                    // Entries without an avatar id are dropped; if none remain, an empty but
                    // non-null category is returned so the grid still shows its heading.
                    avatarIds = response.Data.Data
                        .Where(item => !string.IsNullOrEmpty(item.AvatarId))
                        .Select(item => item.AvatarId)
                        .ToList();

                    if (!avatarIds.Any())
                        return new ProfileAvatarGridData("Favorite Avatars", new List<AvatarGridData>());
                }
                else
                {
                    // The current user's liked list comes with per-avatar stats and can be served
                    // from a cache; forceRefresh is passed on so the client can skip that cache.
                    var likedResponse = await _interactionServiceClient.GetMyLikedAvatarsAsync(
                        limit: 6,
                        cancellationToken: ct,
                        forceRefresh: forceRefresh,
                        onRevalidated: (reval) =>
                        {
                            // Revalidation work is skipped when the caller gave no delegate or the
                            // fresh response carries no list.
                            if (onCategoryRevalidated != null && reval?.Data?.Data != null)
                            {
                                // Captured here, before Task.Run, because inside the pool thread
                                // SynchronizationContext.Current would not be the caller's
                                // context.
                                var syncContext = SynchronizationContext.Current;
                                _ = Task.Run(() => RevalidateLikedAvatarsAsync(reval.Data.Data, onCategoryRevalidated, syncContext));
                            }
                        });
                    if (likedResponse?.Data?.Data == null || !likedResponse.Data.Data.Any())
                        return new ProfileAvatarGridData("Favorite Avatars", new List<AvatarGridData>());

                    // Keyed by avatar id so the converter can look up each avatar's like state;
                    // two entries with the same id would make ToDictionary throw, and the catch
                    // then returns null for this category.
                    statsMap = likedResponse.Data.Data.ToDictionary(stat => stat.Id, stat => stat);
                    avatarIds = likedResponse.Data.Data.Select(stat => stat.Id).ToList();
                }

                // One detail request per id, all started at once with the linked token; the array
                // keeps the order of the liked list.
                var avatarTasks = avatarIds
                    .Select(id => _elrenexApi.AvatarServiceClient.GetAvatarDetailAsync(id, ct))
                    .ToArray();

                var rawAvatars = await Task.WhenAll(avatarTasks);
                // Null results (avatars whose details could not be loaded) are removed, so the
                // grid keeps the liked order but can hold fewer than six items.
                var validAvatars = rawAvatars.Where(avatar => avatar != null).ToList();

                if (validAvatars.Any())
                {
                    var validAvatarIds = validAvatars.Select(a => a.id).ToList();
                    await _interactionServiceClient.RequestAvatarStatsUpdate(validAvatarIds);

                    // Only the other-user path reaches here with an empty map; it is filled from
                    // the stats cache after the refresh above, and ids with no cached entry simply
                    // keep the counts from the detail response.
                    if (statsMap.Count == 0)
                    {
                        foreach (var uid in validAvatarIds)
                        {
                            if (_interactionServiceClient.TryGetCachedAvatarStats(uid, out var uidStats))
                            {
                                statsMap[uid] = uidStats;
                            }
                        }
                    }
                }

                // Stats from the map win over cached stats, which win over the counts inside the
                // detail response.
                var avatars = ConvertToAvatarGridDataListWithStats(validAvatars, statsMap);

                return new ProfileAvatarGridData("Favorite Avatars", avatars);
            }
            catch (Exception ex) when (!(ex is OperationCanceledException))
            {
                Debug.LogError($"[ProfilePanelDataController] GetFavoriteAvatarsAsyncData failed: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Builds the "Recently Avatars" grid from the first page of six recently selected avatars,
        /// for the current user when targetUserId is null and for the given user otherwise.
        /// </summary>
        private async Task<ProfileAvatarGridData> GetRecentAvatarsAsyncData(string targetUserId,
            CancellationToken ct, bool forceRefresh = false,
            System.Action<string, AvatarsPagination> onCategoryRevalidated = null)
        {
            try
            {
                var pager = new Pager
                {
                    page = 1,
                    size = 6
                };


                AvatarsPagination result;
                // The revalidation delegate forwards fresh pages unchanged, tagged "Recently
                // Avatars", on whatever thread the avatar client invokes it.
                if (targetUserId == null)
                    result = await _elrenexApi.AvatarServiceClient.GetRecentSelectedAvatarsAsync(pager, forceRefresh, ct,
                        (reval) => { onCategoryRevalidated?.Invoke("Recently Avatars", reval); });
                else
                    result = await _elrenexApi.AvatarServiceClient.GetRecentAvatarsByUserAsync(targetUserId, pager,
                        forceRefresh, ct,
                        (reval) => { onCategoryRevalidated?.Invoke("Recently Avatars", reval); });

                if (result?.data != null && result.data.Any())
                {
                    var avatarIds = result.data.Select(x => x.id).ToList();
                    // Stats are refreshed for the returned ids first so the converter's cache
                    // lookup can supply like and selection counts.
                    await _interactionServiceClient.RequestAvatarStatsUpdate(avatarIds);
                }

                // A null or empty page still produces a category, because the converter turns null
                // data into an empty list.
                return new ProfileAvatarGridData("Recently Avatars", ConvertToAvatarGridDataList(result.data));
            }
            catch (Exception ex) when (!(ex is OperationCanceledException))
            {
                Debug.LogError($"[ProfilePanelDataController] GetRecentAvatarsAsyncData failed: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Copies each avatar response field by field into a fresh grid item with Selected false
        /// and no change handler. When the interaction client has cached stats for the id, they
        /// replace the response's like fields; for example, a response likedCount of 10 with a
        /// cached TotalLikes of 12 shows 12.
        /// </summary>
        public List<AvatarGridData> ConvertToAvatarGridDataList(IReadOnlyCollection<AvatarVersionsResponse> avatarDataList)
        {
            if (avatarDataList == null)
                return new List<AvatarGridData>();
            
            // Pre-sized to the input count because every input item produces exactly one grid
            // item; null entries are not skipped here.
            var result = new List<AvatarGridData>(avatarDataList.Count);
            foreach (var avatarData in avatarDataList)
            {
                var avatarGridData = new AvatarGridData
                {
                    id = avatarData.id,
                    name = avatarData.name,
                    description = avatarData.description,
                    ownerId = avatarData.ownerId,
                    gender = avatarData.gender,
                    region = avatarData.region,
                    source = avatarData.source,
                    styles = avatarData.styles,
                    tags = avatarData.tags,
                    types = avatarData.types,
                    extendInfo = avatarData.extendInfo,
                    likedCount = avatarData.likedCount,
                    selectedCount = avatarData.selectedCount,
                    @public = avatarData.@public,
                    userLiked = avatarData.userLiked,
                    createdAt = avatarData.createdAt,
                    updatedAt = avatarData.updatedAt,
                    versions = avatarData.versions,
                    Selected = false,
                    selectedChanged = null
                };

                if (_interactionServiceClient.TryGetCachedAvatarStats(avatarData.id, out var cachedStats))
                {
                    avatarGridData.userLiked = cachedStats.IsLiked;
                    avatarGridData.likedCount = cachedStats.TotalLikes;
                    // selectedCount takes the cached count of unique users, not the selection
                    // count sent in the avatar response.
                    avatarGridData.selectedCount = cachedStats.UniqueUsersCount;
                }

                result.Add(avatarGridData);
            }

            return result;
        }

        /// <summary>
        /// Same field copy as ConvertToAvatarGridDataList, but it first looks for the id in
        /// statsMap. For example, if statsMap has avatar A with IsLiked true and the cache holds
        /// older stats for A, the statsMap values are used; an avatar missing from both keeps the
        /// counts from its response.
        /// </summary>
        private List<AvatarGridData> ConvertToAvatarGridDataListWithStats(
            IReadOnlyCollection<AvatarVersionsResponse> avatarDataList,
            Dictionary<string, AvatarStats> statsMap)
        {
            if (avatarDataList == null)
                return new List<AvatarGridData>();

            var result = new List<AvatarGridData>(avatarDataList.Count);
            foreach (var avatarData in avatarDataList)
            {
                var avatarGridData = new AvatarGridData
                {
                    id = avatarData.id,
                    name = avatarData.name,
                    description = avatarData.description,
                    ownerId = avatarData.ownerId,
                    gender = avatarData.gender,
                    region = avatarData.region,
                    source = avatarData.source,
                    styles = avatarData.styles,
                    tags = avatarData.tags,
                    types = avatarData.types,
                    extendInfo = avatarData.extendInfo,
                    likedCount = avatarData.likedCount,
                    selectedCount = avatarData.selectedCount,
                    @public = avatarData.@public,
                    userLiked = avatarData.userLiked,
                    createdAt = avatarData.createdAt,
                    updatedAt = avatarData.updatedAt,
                    versions = avatarData.versions,
                    Selected = false,
                    selectedChanged = null
                };

                // The map is read before the cache because on the current-user path it holds the
                // stats that arrived with the liked list itself.
                if (statsMap.TryGetValue(avatarData.id, out var stats))
                {
                    avatarGridData.userLiked = stats.IsLiked;
                    avatarGridData.likedCount = stats.TotalLikes;
                    avatarGridData.selectedCount = stats.UniqueUsersCount;
                }
                else if (_interactionServiceClient.TryGetCachedAvatarStats(avatarData.id, out var cachedStats))
                {
                    avatarGridData.userLiked = cachedStats.IsLiked;
                    avatarGridData.likedCount = cachedStats.TotalLikes;
                    avatarGridData.selectedCount = cachedStats.UniqueUsersCount;
                }

                result.Add(avatarGridData);
            }

            return result;
        }

        /// <summary>
        /// Loads a single social category page with the given limit and offset, choosing the
        /// current-user or other-user loaders through isMyProfile. The result holds one category,
        /// or none when the name is not known or loading failed.
        /// </summary>
        public async Task<List<ProfileFriendGridData>> GetListProfileTabProfileByCategory(
            bool isMyProfile,
            string targetUserId,
            string categoryName,
            int limit = 6,
            int offset = 0,
            System.Action<string, List<FriendGridData>> onCategoryRevalidated = null,
            CancellationToken cancellationToken = default)
        {
            var profileFrs = new List<ProfileFriendGridData>();

            try
            {
                if (isMyProfile)
                {
                    // ConfigureAwait(false) lets the continuation resume on a pool thread, so this
                    // method and the loaders below do not return to the Unity main thread on their
                    // own.
                    var profileData = await LoadSingleCategoryAsync(categoryName, limit, offset, onCategoryRevalidated, cancellationToken).ConfigureAwait(false);

                    if (profileData != null)
                        profileFrs.Add(profileData);
                }
                else
                {
                    var profileData = await LoadSingleCategoryForOtherProfileAsync(targetUserId, categoryName, limit, offset, onCategoryRevalidated, cancellationToken).ConfigureAwait(false);
                    
                    if (profileData != null)
                        profileFrs.Add(profileData);
                }
            }
            catch (Exception ex) when (!(ex is OperationCanceledException))
            {
                Debug.LogError($"[ProfilePanelDataController] GetListProfileTabProfileByCategory failed: {ex.Message}");
            }

            return profileFrs;
        }

        /// <summary>
        /// Other users have only "Friends", "Following" and "Follower"; any other name, including
        /// "Request Received", maps to null.
        /// </summary>
        private async Task<ProfileFriendGridData> LoadSingleCategoryForOtherProfileAsync(
            string targetUserId,
            string categoryName,
            int limit,
            int offset,
            System.Action<string, List<FriendGridData>> onCategoryRevalidated = null,
            CancellationToken cancellationToken = default)
        {
            try
            {
                return categoryName switch
                {
                    "Friends" => await LoadFriendsOfUserAsync(targetUserId, limit, offset, onCategoryRevalidated, cancellationToken).ConfigureAwait(false),
                    "Following" => await LoadFollowingOfUserAsync(targetUserId, limit, offset, onCategoryRevalidated, cancellationToken).ConfigureAwait(false),
                    "Follower" => await LoadFollowerOfUserAsync(targetUserId, limit, offset, onCategoryRevalidated, cancellationToken).ConfigureAwait(false),
                    _ => null
                };
            }
            catch (Exception ex) when (!(ex is OperationCanceledException))
            {
                Debug.LogError($"[ProfilePanelDataController] LoadSingleCategoryForOtherProfileAsync({categoryName}) failed: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Loads one page of another user's friends; SafeExecuteAsync turns a failed call into
        /// null, which becomes an empty list so the category still appears, flagged as another
        /// user's profile.
        /// </summary>
        private async Task<ProfileFriendGridData> LoadFriendsOfUserAsync(
            string targetUserId, 
            int limit, 
            int offset,
            System.Action<string, List<FriendGridData>> onCategoryRevalidated = null,
            CancellationToken cancellationToken = default)
        {
            var friendsList = await this.SafeExecuteAsync(
                () => _friendServiceClient.GetListFriendsOfUserIdAsync(
                    targetUserId, 
                    limit, 
                    offset, 
                    cancellationToken: cancellationToken,
                    onRevalidated: (reval) => 
                    {
                        if (onCategoryRevalidated != null && reval?.Data?.Items != null)
                        {
                            var gridData = ConvertToFriendGridDataList(reval.Data.Items);
                            onCategoryRevalidated("Friends", gridData);
                        }
                    }),
                "GetListFriendsOfUserIdAsync").ConfigureAwait(false);
            // The null-coalescing fallback covers a null response, a null Data and a null Items
            // list alike.
            var friends = friendsList?.Data?.Items ?? new List<ProfileData>();
            return ConvertOtherProfileData(friends, "Friends", isOtherProfile: true);
        }

        /// <summary>
        /// Loads one page of the followings of the given user and builds the "Following" category;
        /// a failed call yields an empty category.
        /// </summary>
        private async Task<ProfileFriendGridData> LoadFollowingOfUserAsync(
            string targetUserId, 
            int limit, 
            int offset,
            System.Action<string, List<FriendGridData>> onCategoryRevalidated = null,
            CancellationToken cancellationToken = default)
        {
            var followingList = await this.SafeExecuteAsync(
                () => _interactionServiceClient.GetFollowingsByUserAsync(
                    targetUserId, 
                    limit, 
                    offset, 
                    cancellationToken: cancellationToken,
                    onRevalidated: (reval) => 
                    {
                        if (onCategoryRevalidated != null && reval?.Data?.Items != null)
                        {
                            var gridData = ConvertToFriendGridDataList(reval.Data.Items);
                            onCategoryRevalidated("Following", gridData);
                        }
                    }),
                "GetFollowingsByUserAsync").ConfigureAwait(false);
            
            var allFollowing = followingList?.Data?.Items ?? new List<ProfileData>();

            // isOtherProfile is not passed, so this category keeps the default value false.
            return ConvertToProfileData(allFollowing, "Following");
        }

        /// <summary>
        /// Loads one page of the followers of the given user and builds the "Follower" category,
        /// with the same failure handling as the followings loader.
        /// </summary>
        private async Task<ProfileFriendGridData> LoadFollowerOfUserAsync(
            string targetUserId, 
            int limit, 
            int offset,
            System.Action<string, List<FriendGridData>> onCategoryRevalidated = null,
            CancellationToken cancellationToken = default)
        {
            var followersList = await this.SafeExecuteAsync(
                () => _interactionServiceClient.GetFollowersByUserAsync(
                    targetUserId, 
                    limit, 
                    offset, 
                    cancellationToken: cancellationToken,
                    onRevalidated: (reval) => 
                    {
                        if (onCategoryRevalidated != null && reval?.Data?.Items != null)
                        {
                            var gridData = ConvertToFriendGridDataList(reval.Data.Items);
                            onCategoryRevalidated("Follower", gridData);
                        }
                    }),
                "GetFollowersByUserAsync").ConfigureAwait(false);
            
            var allFollowers = followersList?.Data?.Items ?? new List<ProfileData>();

            return ConvertToProfileData(allFollowers, "Follower");
        }

        /// <summary>
        /// Maps a category name to the current-user loader; besides the three shared categories it
        /// also serves "Request Received", and an unknown name returns null.
        /// </summary>
        private async Task<ProfileFriendGridData> LoadSingleCategoryAsync(string categoryName, int limit, int offset, System.Action<string, List<FriendGridData>> onCategoryRevalidated = null, CancellationToken cancellationToken = default)
        {
            try
            {
                return categoryName switch
                {
                    "Friends" => await LoadFriendsAsync(limit, offset, onCategoryRevalidated, cancellationToken).ConfigureAwait(false),
                    "Following" => await LoadFollowingAsync(limit, offset, onCategoryRevalidated, cancellationToken).ConfigureAwait(false),
                    "Follower" => await LoadFollowerAsync(limit, offset, onCategoryRevalidated, cancellationToken).ConfigureAwait(false),
                    "Request Received" => await LoadFriendRequestsAsync(limit, offset, onCategoryRevalidated, cancellationToken).ConfigureAwait(false),
                    _ => null
                };
            }
            catch (Exception ex) when (!(ex is OperationCanceledException))
            {
                Debug.LogError(
                    $"[ProfilePanelDataController] LoadSingleCategoryAsync failed for {categoryName}: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// The "all" argument is passed unchanged to the friend client's list call for the current
        /// user.
        /// </summary>
        private async Task<ProfileFriendGridData> LoadFriendsAsync(int limit, int offset, System.Action<string, List<FriendGridData>> onCategoryRevalidated = null, CancellationToken cancellationToken = default)
        {
            var friendsList = await this.SafeExecuteAsync(
                () => _friendServiceClient.GetListFriendsAsync(
                    "all", 
                    limit, 
                    offset, 
                    cancellationToken: cancellationToken,
                    onRevalidated: (reval) => 
                    {
                        if (onCategoryRevalidated != null && reval?.Data?.Items != null)
                        {
                            var gridData = ConvertToFriendGridDataList(reval.Data.Items);
                            onCategoryRevalidated("Friends", gridData);
                        }
                    }),
                "GetListFriendsAsync").ConfigureAwait(false);
            
            var friends = friendsList?.Data?.Items ?? new List<ProfileData>();

            return ConvertToProfileData(friends, "Friends");
        }

        /// <summary>
        /// Loads one page of users the current user follows; revalidated pages are relayed as
        /// "Following".
        /// </summary>
        private async Task<ProfileFriendGridData> LoadFollowingAsync(int limit, int offset, System.Action<string, List<FriendGridData>> onCategoryRevalidated = null, CancellationToken cancellationToken = default)
        {
            var followingList = await this.SafeExecuteAsync(
                () => _interactionServiceClient.GetFollowingsAsync(
                    limit, 
                    offset, 
                    cancellationToken: cancellationToken,
                    onRevalidated: (reval) => 
                    {
                        if (onCategoryRevalidated != null && reval?.Data?.Items != null)
                        {
                            var gridData = ConvertToFriendGridDataList(reval.Data.Items);
                            onCategoryRevalidated("Following", gridData);
                        }
                    }),
                "GetFollowingsAsync").ConfigureAwait(false);
            
            var allFollowing = followingList?.Data?.Items ?? new List<ProfileData>();

            return ConvertToProfileData(allFollowing, "Following");
        }

        /// <summary>
        /// Loads one page of the current user's followers; revalidated pages are relayed as
        /// "Follower".
        /// </summary>
        private async Task<ProfileFriendGridData> LoadFollowerAsync(int limit, int offset, System.Action<string, List<FriendGridData>> onCategoryRevalidated = null, CancellationToken cancellationToken = default)
        {
            var followersList = await this.SafeExecuteAsync(
                () => _interactionServiceClient.GetFollowersAsync(
                    limit, 
                    offset, 
                    cancellationToken: cancellationToken,
                    onRevalidated: (reval) => 
                    {
                        if (onCategoryRevalidated != null && reval?.Data?.Items != null)
                        {
                            var gridData = ConvertToFriendGridDataList(reval.Data.Items);
                            onCategoryRevalidated("Follower", gridData);
                        }
                    }),
                "GetFollowersAsync").ConfigureAwait(false);
            
            var allFollowers = followersList?.Data?.Items ?? new List<ProfileData>();

            return ConvertToProfileData(allFollowers, "Follower");
        }

        /// <summary>
        /// Friend requests come back as invite records, not profiles, so both the first result and
        /// revalidated pages go through the invite converters.
        /// </summary>
        private async Task<ProfileFriendGridData> LoadFriendRequestsAsync(int limit, int offset, System.Action<string, List<FriendGridData>> onCategoryRevalidated = null, CancellationToken cancellationToken = default)
        {
            var requestsList = await this.SafeExecuteAsync(
                () => _friendServiceClient.GetListFriendRequests(
                    limit, 
                    offset, 
                    cancellationToken: cancellationToken,
                    onRevalidated: (reval) => 
                    {
                        if (onCategoryRevalidated != null && reval?.Data?.Items != null)
                        {
                            var gridData = ConvertInviteDataToFriendGridDataList(reval.Data.Items);
                            onCategoryRevalidated("Request Received", gridData);
                        }
                    }),
                "GetListFriendRequests").ConfigureAwait(false);
            var allRequests = requestsList?.Data?.Items ?? new List<InviteData>();

            return ConvertFromInviteData(allRequests, "Request Received");
        }


        /// <summary>
        /// Wraps every profile in a grid item and sets the isOtherProfile flag; a null list gives
        /// an empty category that still carries the flag.
        /// </summary>
        public ProfileFriendGridData ConvertOtherProfileData(List<ProfileData> profileDataList,
            string categoryName, bool isOtherProfile)
        {
            if (profileDataList == null)
                return new ProfileFriendGridData(categoryName, new List<FriendGridData>())
                {
                    isOtherProfile = isOtherProfile
                };

            var gridDataList =
                profileDataList.Select(profile =>
                    new FriendGridData(profile)
                ).ToList();

            return new ProfileFriendGridData(categoryName, gridDataList)
            {
                isOtherProfile = isOtherProfile
            };
        }

        /// <summary>
        /// Loads the first page of six items for each social category at once: four categories for
        /// the current user and three for another user. Categories are always added in a fixed
        /// order, and a category whose call failed is still added, empty.
        /// </summary>
        public async Task<List<ProfileFriendGridData>> GetListFriendTabProfile(
            bool isMyProfile,
            string targetUserId,
            System.Action<string, List<FriendGridData>> onCategoryRevalidated = null,
            CancellationToken cancellationToken = default)
        {
            var profileFrs = new List<ProfileFriendGridData>();

            try
            {
                if (isMyProfile)
                {
                    // Each request goes through SafeExecuteAsync, so a failing call yields null
                    // instead of throwing and cannot abort the other three requests awaited
                    // together below.
                    var friendsTask = this.SafeExecuteAsync(
                        () => _friendServiceClient.GetListFriendsAsync(
                            "all", 
                            6, 
                            0, 
                            cancellationToken: cancellationToken,
                            onRevalidated: (reval) => 
                            {
                                if (onCategoryRevalidated != null && reval?.Data?.Items != null)
                                {
                                    var gridData = ConvertToFriendGridDataList(reval.Data.Items);
                                    onCategoryRevalidated("Friends", gridData);
                                }
                            }),
                        "GetListFriendsAsync");

                    var followingTask = this.SafeExecuteAsync(
                        () => _interactionServiceClient.GetFollowingsAsync(
                            6, 
                            0, 
                            cancellationToken: cancellationToken,
                            onRevalidated: (reval) => 
                            {
                                if (onCategoryRevalidated != null && reval?.Data?.Items != null)
                                {
                                    var gridData = ConvertToFriendGridDataList(reval.Data.Items);
                                    onCategoryRevalidated("Following", gridData);
                                }
                            }),
                        "GetFollowingsAsync");

                    var followerTask = this.SafeExecuteAsync(
                        () => _interactionServiceClient.GetFollowersAsync(
                            6, 
                            0, 
                            cancellationToken: cancellationToken,
                            onRevalidated: (reval) => 
                            {
                                if (onCategoryRevalidated != null && reval?.Data?.Items != null)
                                {
                                    var gridData = ConvertToFriendGridDataList(reval.Data.Items);
                                    onCategoryRevalidated("Follower", gridData);
                                }
                            }),
                        "GetFollowersAsync");

                    var requestsTask = this.SafeExecuteAsync(
                        () => _friendServiceClient.GetListFriendRequests(
                            6, 
                            0, 
                            cancellationToken: cancellationToken,
                            onRevalidated: (reval) => 
                            {
                                if (onCategoryRevalidated != null && reval?.Data?.Items != null)
                                {
                                    var gridData = ConvertInviteDataToFriendGridDataList(reval.Data.Items);
                                    onCategoryRevalidated("Request Received", gridData);
                                }
                            }),
                        "GetListFriendRequests");

                    // Waiting for all four first lets the requests run at the same time; the
                    // awaits that follow only read results that are already complete.
                    await Task.WhenAll(friendsTask, followingTask, followerTask, requestsTask).ConfigureAwait(false);
                    // Multiple categories
                    var friendsList = await friendsTask;
                    var friends = friendsList?.Data?.Items ?? new List<ProfileData>();
                    // The fixed order here is Friends, Following, Follower, Request Received; a
                    // failed request adds an empty category in its place.
                    profileFrs.Add(ConvertToProfileData(friends, "Friends"));

                    var followingList = await followingTask;
                    var allFollowing = followingList?.Data?.Items ?? new List<ProfileData>();
                    profileFrs.Add(ConvertToProfileData(allFollowing, "Following"));

                    var followersList = await followerTask;
                    var allFollowers = followersList?.Data?.Items ?? new List<ProfileData>();
                    profileFrs.Add(ConvertToProfileData(allFollowers, "Follower"));

                    var requestsList = await requestsTask;
                    var requests = requestsList?.Data?.Items ?? new List<InviteData>();
                    profileFrs.Add(ConvertFromInviteData(requests, "Request Received"));
                }
                else
                {
                    // This task fetches the target user's friends and is added as the "Friends"
                    // category below.
                    var followerTask = this.SafeExecuteAsync(
                        () => _friendServiceClient.GetListFriendsOfUserIdAsync(
                            targetUserId, 
                            6, 
                            0, 
                            cancellationToken: cancellationToken,
                            onRevalidated: (reval) => 
                            {
                                if (onCategoryRevalidated != null && reval?.Data?.Items != null)
                                {
                                    var gridData = ConvertToFriendGridDataList(reval.Data.Items);
                                    onCategoryRevalidated("Friends", gridData);
                                }
                            }),
                        "GetListFriendsOfUserIdAsync");

                    var followingTask = this.SafeExecuteAsync(
                        () => _interactionServiceClient.GetFollowingsByUserAsync(
                            targetUserId, 
                            6, 
                            0, 
                            cancellationToken: cancellationToken,
                            onRevalidated: (reval) => 
                            {
                                if (onCategoryRevalidated != null && reval?.Data?.Items != null)
                                {
                                    var gridData = ConvertToFriendGridDataList(reval.Data.Items);
                                    onCategoryRevalidated("Following", gridData);
                                }
                            }),
                        "GetFollowingsByUserAsync");

                    // This task fetches the target user's followers and is added as the "Follower"
                    // category below.
                    var friendsTask = this.SafeExecuteAsync(
                        () => _interactionServiceClient.GetFollowersByUserAsync(
                            targetUserId, 
                            6, 
                            0, 
                            cancellationToken: cancellationToken,
                            onRevalidated: (reval) => 
                            {
                                if (onCategoryRevalidated != null && reval?.Data?.Items != null)
                                {
                                    var gridData = ConvertToFriendGridDataList(reval.Data.Items);
                                    onCategoryRevalidated("Follower", gridData);
                                }
                            }),
                        "GetFollowersByUserAsync");

                    await Task.WhenAll(followerTask, followingTask, friendsTask).ConfigureAwait(false);
                    // Multiple categories
                    var followerList = await followerTask;
                    var follower = followerList?.Data?.Items ?? new List<ProfileData>();
                    // All three entries on this path are created with isOtherProfile set to true,
                    // in the order Friends, Following, Follower.
                    profileFrs.Add(ConvertOtherProfileData(follower, "Friends", isOtherProfile: true));

                    var followingList = await followingTask;
                    var allFollowing = followingList?.Data?.Items ?? new List<ProfileData>();
                    profileFrs.Add(ConvertToProfileData(allFollowing, "Following", isOtherProfile: true));

                    var friendsList = await friendsTask;
                    var friends = friendsList?.Data?.Items ?? new List<ProfileData>();
                    profileFrs.Add(ConvertToProfileData(friends, "Follower", isOtherProfile: true));
                }
            }
            catch (Exception ex)
            {
                Debug.LogError($"[ProfilePanelDataController] GetListFriendTabProfile failed: {ex.Message}");
            }

            return profileFrs;
        }

        /// <summary>
        /// Runs the factory and awaits it, catching every exception, including
        /// OperationCanceledException, and returning null after a warning that names the operation.
        /// The class constraint on T is what allows that null return.
        /// </summary>
        private async Task<T> SafeExecuteAsync<T>(Func<Task<T>> taskFactory, string operationName) where T : class
        {
            try
            {
                return await taskFactory().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Debug.LogWarning($"[ProfilePanelDataController] {operationName} failed: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Converts profiles into a named category; null entries are skipped by
        /// ConvertToFriendGridDataList, and a null list gives an empty category with isOtherProfile
        /// left false.
        /// </summary>
        public ProfileFriendGridData ConvertToProfileData(List<ProfileData> profileDataList, string categoryName,
            bool isOtherProfile = false)
        {
            if (profileDataList == null)
                return new ProfileFriendGridData(categoryName, new List<FriendGridData>());
            var gridDataList = ConvertToFriendGridDataList(profileDataList);

            return new ProfileFriendGridData(categoryName, gridDataList)
            {
                isOtherProfile = isOtherProfile
            };
        }

        /// <summary>
        /// Builds a category from friend request invites; no isOtherProfile flag is set, because
        /// only the current user's view loads requests.
        /// </summary>
        private ProfileFriendGridData ConvertFromInviteData(List<InviteData> inviteDataList, string categoryName)
        {
            if (inviteDataList == null)
                return new ProfileFriendGridData(categoryName, new List<FriendGridData>());

            var gridDataList = ConvertInviteDataToFriendGridDataList(inviteDataList);
            return new ProfileFriendGridData(categoryName, gridDataList);
        }

        private List<FriendGridData> ConvertToFriendGridDataList(List<ProfileData> profileDataList)
        {
            if (profileDataList == null)
                return new List<FriendGridData>();

            // Null profiles are filtered out before construction, so the list can be shorter than
            // the input.
            return profileDataList.Where(profile => profile != null)
                .Select(profile => new FriendGridData(profile))
                .ToList();
        }

        private List<FriendGridData> ConvertInviteDataToFriendGridDataList(List<InviteData> inviteDataList)
        {
            if (inviteDataList == null)
                return new List<FriendGridData>();

            // Each invite is wrapped through FriendGridData's invite constructor after null
            // entries are removed.
            return inviteDataList.Where(invite => invite != null)
                .Select(invite => new FriendGridData(invite))
                .ToList();
        }

        
    }
}
