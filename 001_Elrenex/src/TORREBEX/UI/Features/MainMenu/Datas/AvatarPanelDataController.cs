/*
 * Loads avatar lists for the main menu's category grids and turns them into grid cell data. Each
 * public grid loader first cancels any earlier load by replacing the shared token source, then
 * starts one fetch per category in parallel and waits for them all. Social lists and liked pages
 * seed the interaction client's stats cache, and the converters later read that cache to set liked
 * state and counts on each cell. Revalidation callbacks passed down to each fetch are forwarded to
 * the caller together with the category name, so the caller knows which grid the data belongs to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using VContainer;

using Elrenex.Core.Ioc;
using Elrenex.Core.ElrenexApiSdk;
using Elrenex.Service.Interaction;

namespace TORREBEX.UI.Features.MainMenu.Datas
{
    /// <summary>
    /// Registered through the injection attribute at client-root scope.
    /// GetAvatarTemplatesForCategoryAsync and the by-user loader read _cts directly, so they expect
    /// Awake to have run and OnDestroy not to have run yet.
    /// </summary>
    [Injectable(Scope.CLIENT_ROOT)]
    public class AvatarPanelDataController : MonoBehaviour
    {
        /// <summary>
        /// Supplies the avatar service client used for the newest, recent-selected, by-user and
        /// detail lookups.
        /// </summary>
        [Inject] private readonly ElrenexApi _elrenexApi;
        /// <summary>
        /// Provides the social lists and liked pages, and holds the stats cache that this class
        /// seeds and the converters read.
        /// </summary>
        [Inject] private InteractionServiceClient _interactionServiceClient;

        /// <summary>
        /// One source shared by every load; replacing it cancels all loads that started from the
        /// previous one.
        /// </summary>
        private CancellationTokenSource _cts;
        /// <summary>
        /// Weak references to the combined category tasks still in flight; this class only adds,
        /// prunes and clears them and never awaits them.
        /// </summary>
        private readonly List<WeakReference<Task>> _activeTasks = new();

        private void Awake()
        {
            // Created here so the per-category loaders can read _cts.Token before any grid load
            // has run.
            _cts = new CancellationTokenSource();
        }

        private void OnDestroy()
        {
            // Cancels any load still running so its fetches stop.
            _cts?.Cancel();
            _cts?.Dispose();
            // Nulled so that later CancelAndCreateNewToken calls skip the disposed source; the
            // direct _cts.Token reads in the per-category loaders would throw after this.
            _cts = null;
            _activeTasks.Clear();
        }

        /// <summary>
        /// Loads the five explore grids at page 1 with six items each, cancelling any load still
        /// running on the shared token, including one from GetMyCategoriesAvatarsAsync. The names
        /// array only sizes the result; the order and the labels come from the factory's tuples,
        /// which list the same five names in the same order.
        /// </summary>
        public async Task<List<AvatarCategoryGridData>> GetExploreCategoriesAvatarsAsync(bool forceRefresh = false, Action<string, Elrenex.Service.Avatar.Types.AvatarsPagination> onCategoryRevalidated = null)
        {
            CancelAndCreateNewToken();
            // Captured once, so all five fetches and the closure use this call's token even if
            // another call replaces _cts in the meantime.
            var ct = _cts.Token;

            string[] orderedCategories = new[]
            {
                "Top Trending",
                "Populars",
                "Newest Avatars",
                "Recently Avatars",
                "Favorite Avatars"
            };

            return await LoadCategoriesInDeclaredOrderAsync(ct, forceRefresh, orderedCategories, client =>
            {
                // Page-numbered pager for the category that the avatar service serves directly;
                // the social categories compute their own offsets.
                var paginationRequest = new Elrenex.Service.Avatar.Types.Pager
                {
                    page = 1,
                    size = 6
                };

                // Building this array starts every fetch at once; they run concurrently and are
                // awaited together by LoadCategoriesInDeclaredOrderAsync.
                return new[]
                {
                    ("Top Trending", GetTrendingAvatarsAsPaginationAsync(6, ct, 1, forceRefresh, onCategoryRevalidated)),
                    ("Populars", GetPopularAvatarsAsPaginationAsync(6, ct, 1, forceRefresh, onCategoryRevalidated)),
                    ("Newest Avatars", client.GetNewestAvatarsAsync(paginationRequest, forceRefresh, ct, reval => 
                    {
                        // Newest results already arrive as an AvatarsPagination, so they are
                        // forwarded as they are, tagged with the category name.
                        onCategoryRevalidated?.Invoke("Newest Avatars", reval);
                    })),
                    ("Recently Avatars", GetRecentAvatarsAsPaginationAsync(6, ct, 1, forceRefresh, onCategoryRevalidated)),
                    ("Favorite Avatars", GetMyLikedAvatarsAsPaginationAsync(6, ct, 1, forceRefresh, onCategoryRevalidated))
                };
            });
        }

        /// <summary>
        /// Shared path for the offset-paged social lists. fetchFunc receives the size, the offset,
        /// forceRefresh, the token and a revalidation callback. For example, pageSize 24 and
        /// apiPage 3 give offset (3 - 1) * 24 = 48. Missing or empty data and any error other than
        /// cancellation return an empty pagination; cancellation is rethrown.
        /// </summary>
        private async Task<Elrenex.Service.Avatar.Types.AvatarsPagination> GetSocialAvatarsAsPaginationAsync(
            string categoryName,
            Func<int, int, bool, CancellationToken, Action<Elrenex.Shared.Datas.ApiResponse<Elrenex.Service.Interaction.AvatarSocialPageListData>>, Task<Elrenex.Shared.Datas.ApiResponse<Elrenex.Service.Interaction.AvatarSocialPageListData>>> fetchFunc,
            int pageSize, CancellationToken ct, int apiPage = 1, bool forceRefresh = false,
            Action<string, Elrenex.Service.Avatar.Types.AvatarsPagination> onCategoryRevalidated = null)
        {
            try
            {
                // Fails fast, before any request, if the load has already been superseded.
                ct.ThrowIfCancellationRequested();

                int offset = (apiPage - 1) * pageSize;
                // Revalidated pages go through the same conversion, but unlike the first response
                // they do not seed the stats cache.
                var response = await fetchFunc(pageSize, offset, forceRefresh, ct, reval =>
                {
                    // A revalidation whose list is null is dropped rather than forwarded as an
                    // empty grid.
                    if (onCategoryRevalidated != null && reval?.Data?.Data != null)
                    {
                        var refreshedList = ConvertAvatarSocialToVersionsResponse(reval.Data.Data);
                        onCategoryRevalidated.Invoke(categoryName, new Elrenex.Service.Avatar.Types.AvatarsPagination { data = refreshedList });
                    }
                });

                // An empty list takes the same path as a missing one and yields an empty
                // pagination, never null.
                if (response?.Data?.Data != null && response.Data.Data.Any())
                {
                    var avatarSocialList = response.Data.Data;
                    var convertedAvatars = ConvertAvatarSocialToVersionsResponse(avatarSocialList);

                    // Seed the shared cache so grid cells that later call TryGetCachedAvatarStats
                    // see matching values.
                    foreach (var social in avatarSocialList)
                    {
                        if (social == null) continue;
                        _interactionServiceClient.SeedAvatarStatsCache(
                            social.AvatarId,
                            social.IsLiked,
                            social.TotalLikes,
                            social.UniqueUsersCount);
                    }

                    return new Elrenex.Service.Avatar.Types.AvatarsPagination { data = convertedAvatars };
                }
                else
                {
                    return new Elrenex.Service.Avatar.Types.AvatarsPagination { data = new List<Elrenex.Service.Avatar.Types.AvatarVersionsResponse>() };
                }
            }
            catch (OperationCanceledException)
            {
                // Rethrown so that cancellation is not logged as an error and reaches the grid
                // loader's cancellation handler.
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure becomes an empty category, so one failing list does not fault
                // Task.WhenAll for the other categories.
                Debug.LogError($"[AvatarPanel] Error loading {categoryName} avatars: {ex}");
                return new Elrenex.Service.Avatar.Types.AvatarsPagination { data = new List<Elrenex.Service.Avatar.Types.AvatarVersionsResponse>() };
            }
        }

        /// <summary>
        /// This wrapper and the two below bind a category name and an interaction-client fetch to
        /// the shared social path.
        /// </summary>
        private Task<Elrenex.Service.Avatar.Types.AvatarsPagination> GetRecentAvatarsAsPaginationAsync(int pageSize, CancellationToken ct, int apiPage = 1, bool forceRefresh = false, Action<string, Elrenex.Service.Avatar.Types.AvatarsPagination> onCategoryRevalidated = null)
            => GetSocialAvatarsAsPaginationAsync("Recently Avatars", _interactionServiceClient.GetRecentAvatarsAsync, pageSize, ct, apiPage, forceRefresh, onCategoryRevalidated);

        private Task<Elrenex.Service.Avatar.Types.AvatarsPagination> GetTrendingAvatarsAsPaginationAsync(int pageSize, CancellationToken ct, int apiPage = 1, bool forceRefresh = false, Action<string, Elrenex.Service.Avatar.Types.AvatarsPagination> onCategoryRevalidated = null)
            => GetSocialAvatarsAsPaginationAsync("Top Trending", _interactionServiceClient.GetTrendingAvatarsAsync, pageSize, ct, apiPage, forceRefresh, onCategoryRevalidated);

        private Task<Elrenex.Service.Avatar.Types.AvatarsPagination> GetPopularAvatarsAsPaginationAsync(int pageSize, CancellationToken ct, int apiPage = 1, bool forceRefresh = false, Action<string, Elrenex.Service.Avatar.Types.AvatarsPagination> onCategoryRevalidated = null)
            => GetSocialAvatarsAsPaginationAsync("Populars", _interactionServiceClient.GetPopularAvatarsAsync, pageSize, ct, apiPage, forceRefresh, onCategoryRevalidated);

        /// <summary>
        /// Maps each social entry to one AvatarVersionsResponse with a single version, carrying
        /// over the likes and the unique-user count.
        /// </summary>
        private List<Elrenex.Service.Avatar.Types.AvatarVersionsResponse> ConvertAvatarSocialToVersionsResponse(List<Elrenex.Service.Interaction.AvatarSocial> avatarSocialList)
        {
            // Null or empty input gives a new empty list rather than null.
            if (avatarSocialList == null || !avatarSocialList.Any())
                return new List<Elrenex.Service.Avatar.Types.AvatarVersionsResponse>();

            var result = new List<Elrenex.Service.Avatar.Types.AvatarVersionsResponse>(avatarSocialList.Count);
            foreach (var avatarSocial in avatarSocialList)
            {
                var avatarVersion = new Elrenex.Service.Avatar.Types.AvatarVersionsResponse
                {
                    id = avatarSocial.AvatarId,
                    name = avatarSocial.Name,
                    userLiked = avatarSocial.IsLiked,
                    likedCount = avatarSocial.TotalLikes,
                    selectedCount = avatarSocial.UniqueUsersCount,
                    versions = new List<Elrenex.Service.Avatar.Types.VersionResponse>
                    {
                        new Elrenex.Service.Avatar.Types.VersionResponse
                        {
                            // Thumbnail and prefab come from the same field; a thumbnail that does
                            // not end in .png is also used unchanged as the prefab URL.
                            thumbnailUrl = avatarSocial.Thumbnail,
                            prefabUrl = ToGLBUrl(avatarSocial.Thumbnail)
                        }
                    }
                };

                result.Add(avatarVersion);
            }

            return result;
        }

        /// <summary>
        /// Swaps a trailing .png of any case for .glb, for example a/b/x.PNG becomes a/b/x.glb.
        /// Null gives an empty string, whitespace-only input is returned as it is, and other
        /// extensions pass through unchanged.
        /// </summary>
        public string ToGLBUrl(string thumbnailUrl)
        {
            if (string.IsNullOrWhiteSpace(thumbnailUrl))
                return thumbnailUrl ?? string.Empty;

            // Check if the URL ends with .png to only convert the thumbnail URLs
            if (!thumbnailUrl.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
                return thumbnailUrl; // Return unchanged if not a .png URL

            var s = thumbnailUrl;
            // EndsWith has just guaranteed at least four characters, so s[..^4] stays in range.
            return s[..^4] + ".glb"; // cut ".png" and append ".glb"
        }

        /// <summary>
        /// Loads the user's own two grids at page 1 with six items each; like the explore load, it
        /// first cancels whatever ran before on the shared token.
        /// </summary>
        public async Task<List<AvatarCategoryGridData>> GetMyCategoriesAvatarsAsync(bool forceRefresh = false, Action<string, Elrenex.Service.Avatar.Types.AvatarsPagination> onCategoryRevalidated = null)
        {
            CancelAndCreateNewToken();
            // _cts.Token is read here and again inside the factory. Both reads happen
            // synchronously before the first await, so they see the same source.
            return await LoadCategoriesInDeclaredOrderAsync(_cts.Token, forceRefresh, new[]
            {
                "Favorite Avatars",
                "Recently Avatars"
            }, client =>
            {
                var paginationRequest = new Elrenex.Service.Avatar.Types.Pager
                {
                    page = 1,
                    size = 6
                };

                return new[]
                {
                    ("Favorite Avatars", GetMyLikedAvatarsAsPaginationAsync(6, _cts.Token, 1, forceRefresh, onCategoryRevalidated)),
                    ("Recently Avatars", client.GetRecentSelectedAvatarsAsync(paginationRequest, forceRefresh, _cts.Token, reval =>
                    {
                        // Recent-selected results arrive already shaped as an AvatarsPagination
                        // and are forwarded unchanged.
                        onCategoryRevalidated?.Invoke("Recently Avatars", reval);
                    }))
                };
            });
        }

        /// <summary>
        /// Background refresh for the favourites grid. It fetches full details for each id in a
        /// revalidated liked page and delivers the list through syncContext when there is one, so
        /// the callback runs on the captured context. It uses CancellationToken.None, so
        /// superseding a load does not stop it. Errors are logged and swallowed because nothing
        /// awaits this task.
        /// </summary>
        private async Task RevalidateLikedAvatarsAsync(List<Elrenex.Service.Interaction.AvatarStats> likedItems, Action<string, Elrenex.Service.Avatar.Types.AvatarsPagination> onCategoryRevalidated, SynchronizationContext syncContext)
        {
            try
            {
                var idsToFetch = likedItems
                    .Where(static s => s != null && !string.IsNullOrEmpty(s.Id))
                    .Select(static s => s.Id)
                    .ToList();
                // An empty id list delivers nothing and leaves the grid as it was.
                if (!idsToFetch.Any()) return;

                var tasks = idsToFetch.Select(id => _elrenexApi.AvatarServiceClient.GetAvatarDetailAsync(id, ct: CancellationToken.None));
                // Details load in parallel; one failing request faults WhenAll, and the catch then
                // drops the whole refresh.
                var results = await Task.WhenAll(tasks);
                // Null details are removed, so the refreshed grid can be shorter than the liked
                // page.
                var validDetails = results.Where(a => a != null).ToList();

                if (syncContext != null)
                {
                    // Post queues the callback on the captured context instead of running it on
                    // the thread-pool thread that Task.Run used.
                    syncContext.Post(_ =>
                    {
                        onCategoryRevalidated?.Invoke("Favorite Avatars", new Elrenex.Service.Avatar.Types.AvatarsPagination { data = validDetails });
                    }, null);
                }
                else
                {
                    onCategoryRevalidated?.Invoke("Favorite Avatars", new Elrenex.Service.Avatar.Types.AvatarsPagination { data = validDetails });
                }
            }
            catch (Exception ex)
            {
                Debug.LogError($"[AvatarPanel] Revalidation failed for favorites: {ex}");
            }
        }

        /// <summary>
        /// Cursor-paged liked list. To reach apiPage it walks pages 1 through apiPage, follows
        /// NextCursor each time and seeds the stats cache from every page it walks, then loads full
        /// details for the target page's ids only. For example, apiPage 3 makes three liked-list
        /// requests and then detail requests for the third page. Missing pages, an exhausted cursor
        /// and any exception, cancellation included, return an empty pagination.
        /// </summary>
        private async Task<Elrenex.Service.Avatar.Types.AvatarsPagination> GetMyLikedAvatarsAsPaginationAsync(int pageSize, CancellationToken ct, int apiPage = 1, bool forceRefresh = false, Action<string, Elrenex.Service.Avatar.Types.AvatarsPagination> onCategoryRevalidated = null)
        {
            try
            {
                // Captured on the calling thread so the refresh started through Task.Run, which
                // has no context of its own, can post back to it.
                var syncContext = SynchronizationContext.Current;
                int currentPage = 1;
                string nextCursor = null;
                List<string> favoriteAvatarInfos = null;

                while (currentPage <= apiPage)
                {
                    var response = await _interactionServiceClient.GetMyLikedAvatarsAsync(pageSize, nextCursor, forceRefresh, ct, reval =>
                    {
                        // Revalidations start a favourites refresh only while the walk is on the
                        // first page.
                        if (onCategoryRevalidated != null && currentPage == 1)
                        {
                            if (reval?.Data?.Data != null)
                            {
                                // Fire and forget: the refresh runs on the thread pool and reports
                                // later through onCategoryRevalidated.
                                _ = Task.Run(() => RevalidateLikedAvatarsAsync(reval.Data.Data, onCategoryRevalidated, syncContext));
                            }
                        }
                    });

                    // An empty page returns an empty result; if this is already the target page,
                    // the loop ends and the null favoriteAvatarInfos leads to the same empty
                    // result below.
                    if (response?.Data?.Data == null || !response.Data.Data.Any())
                    {
                        if (currentPage >= apiPage)
                            break;
                        return new Elrenex.Service.Avatar.Types.AvatarsPagination { data = new List<Elrenex.Service.Avatar.Types.AvatarVersionsResponse>() };
                    }

                    // Seed the shared cache so cells rendered later can read authoritative
                    // liked state / counts from the same cache.
                    foreach (var stat in response.Data.Data.Where(static s => s != null && !string.IsNullOrEmpty(s.Id)))
                    {
                        _interactionServiceClient.SeedAvatarStatsCache(stat.Id, stat.IsLiked, stat.TotalLikes, stat.UniqueUsersCount);
                    }

                    // Only the target page's ids are kept; earlier pages serve only to advance the
                    // cursor and seed the cache.
                    if (currentPage == apiPage)
                    {
                        favoriteAvatarInfos = response.Data.Data.Select(stat => stat.Id).ToList();
                        break;
                    }

                    // The walk continues only when the server reports more items and supplies a
                    // cursor; asking for a page past the end yields an empty result.
                    if (response.Data.HasMore && !string.IsNullOrEmpty(response.Data.NextCursor))
                    {
                        nextCursor = response.Data.NextCursor;
                        currentPage++;
                    }
                    else
                    {
                        if (currentPage >= apiPage)
                            break;
                        return new Elrenex.Service.Avatar.Types.AvatarsPagination { data = new List<Elrenex.Service.Avatar.Types.AvatarVersionsResponse>() };
                    }
                }

                if (favoriteAvatarInfos == null || !favoriteAvatarInfos.Any())
                {
                    return new Elrenex.Service.Avatar.Types.AvatarsPagination { data = new List<Elrenex.Service.Avatar.Types.AvatarVersionsResponse>() };
                }

                // Detail requests run in parallel on this load's token; null details are dropped,
                // and a failing request sends the whole call to the catch.
                var tasks = favoriteAvatarInfos.Select(id => _elrenexApi.AvatarServiceClient.GetAvatarDetailAsync(id, ct: ct)).ToArray();
                var responses = await Task.WhenAll(tasks);
                var avatarVersions = responses.Where(avatar => avatar != null).ToList();

                // Return pagination object
                return new Elrenex.Service.Avatar.Types.AvatarsPagination
                {
                    data = avatarVersions
                };
            }
            catch (Exception ex)
            {
                Debug.LogError($"[AvatarPanel] Error loading liked avatars with pagination: {ex}");
                // Return empty pagination on error
                return new Elrenex.Service.Avatar.Types.AvatarsPagination
                {
                    data = new List<Elrenex.Service.Avatar.Types.AvatarVersionsResponse>()
                };
            }
        }

        /// <summary>
        /// Cancels and disposes the current source before replacing it, so each new grid load
        /// supersedes every earlier load that used the shared token.
        /// </summary>
        private void CancelAndCreateNewToken()
        {
            _cts?.Cancel();
            _cts?.Dispose();
            _cts = new CancellationTokenSource();
        }

        /// <summary>
        /// Starts every category fetch through taskFactory, waits for them together, requests a
        /// stats update for each non-empty category, then converts each list to grid data using the
        /// stats cache. Result slot i belongs to tuple i from the factory. A superseded load
        /// returns an empty list; any other failure is logged, and the slots filled so far are
        /// returned.
        /// </summary>
        private async Task<List<AvatarCategoryGridData>> LoadCategoriesInDeclaredOrderAsync(CancellationToken ct, bool forceRefresh, string[] orderedCategoryNames, Func<Elrenex.Service.Avatar.AvatarServiceClient, (string, Task<Elrenex.Service.Avatar.Types.AvatarsPagination>)[]> taskFactory)
        {
            var results = new AvatarCategoryGridData[orderedCategoryNames.Length];
            var paginationRequest = new Elrenex.Service.Avatar.Types.Pager
            {
                page = 1,
                size = 6
            };

            try
            {
                // Stops before any fetch starts if this load was already cancelled.
                ct.ThrowIfCancellationRequested();

                var client = _elrenexApi.AvatarServiceClient;
                var tasksWithIndex = taskFactory(client);

                // WhenAll keeps the input order, so responses[i] matches tasksWithIndex[i].
                var combinedTask = Task.WhenAll(tasksWithIndex.Select(t => t.Item2));

                // Held only through a weak reference, so the list never keeps a finished task
                // alive.
                _activeTasks.Add(new WeakReference<Task>(combinedTask));

                var responses = await combinedTask;

                for (int i = 0; i < tasksWithIndex.Length; i++)
                {
                    var (categoryName, _) = tasksWithIndex[i];
                    var response = responses[i];

                    if (response?.data != null && response.data.Any())
                    {
                        var avatarIds = response.data.Select(x => x.id).ToList();
                        // Awaited one category at a time after all fetches have finished; a throw
                        // here ends the loop and leaves the later slots null.
                        await _interactionServiceClient.RequestAvatarStatsUpdate(avatarIds);
                    }

                    // A null response gives an empty grid, so every category the loop reaches gets
                    // an entry even when it has no avatars.
                    var avatarGridDataList = ConvertToAvatarGridDataList(response?.data);
                    results[i] = new AvatarCategoryGridData(categoryName, avatarGridDataList);
                }
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                // Only cancellation of this load's own token is treated as a cancel; an
                // OperationCanceledException from anywhere else is logged as an error below.
                Debug.LogWarning($"[AvatarPanel] Category loading was cancelled.");
                return new List<AvatarCategoryGridData>();
            }
            catch (Exception ex)
            {
                Debug.LogError($"[AvatarPanel] Error loading categories: {ex}");
            }
            finally
            {
                // Drops entries whose task has finished or been collected, so the list holds only
                // loads still running.
                _activeTasks.RemoveAll(wr => !wr.TryGetTarget(out var t) || t.IsCompleted);
            }

            // Unfilled slots are removed, so after a partial failure the list is shorter than the
            // category array.
            return results.Where(x => x != null).ToList();
        }

        /// <summary>
        /// Loads one page of a single category for a full-list view, never forcing a refresh. It
        /// uses the current token without replacing it, so a later grid load cancels it. Social
        /// categories turn apiPage into an offset, Favorite Avatars walks the liked cursor, and
        /// Newest Avatars passes apiPage and pageSize straight through. An unknown name throws
        /// inside the try, so it is logged and an empty list is returned.
        /// </summary>
        public async Task<List<Elrenex.Service.Avatar.Types.AvatarVersionsResponse>> GetAvatarTemplatesForCategoryAsync(string categoryName, int apiPage = 1, int pageSize = 24, Action<string, Elrenex.Service.Avatar.Types.AvatarsPagination> onCategoryRevalidated = null)
        {
            var ct = _cts.Token;
            // This check sits outside the try, so a load that is already cancelled throws to the
            // caller instead of returning an empty list.
            ct.ThrowIfCancellationRequested();

            try
            {
                Elrenex.Service.Avatar.Types.AvatarsPagination response;

                switch (categoryName)
                {
                    case "Recently Avatars":
                        response = await GetRecentAvatarsAsPaginationAsync(pageSize, _cts.Token, apiPage, forceRefresh: false, onCategoryRevalidated);
                        break;
                    case "Favorite Avatars":
                        response = await GetMyLikedAvatarsAsPaginationAsync(pageSize, _cts.Token, apiPage, forceRefresh: false, onCategoryRevalidated);
                        break;
                    case "Top Trending":
                        response = await GetTrendingAvatarsAsPaginationAsync(pageSize, _cts.Token, apiPage, forceRefresh: false, onCategoryRevalidated);
                        break;
                    case "Populars":
                        response = await GetPopularAvatarsAsPaginationAsync(pageSize, _cts.Token, apiPage, forceRefresh: false, onCategoryRevalidated);
                        break;
                    case "Newest Avatars":
                    {
                        var pagination = new Elrenex.Service.Avatar.Types.Pager { page = apiPage, size = pageSize };
                        response = await _elrenexApi.AvatarServiceClient.GetNewestAvatarsAsync(pagination, forceRefresh: false, ct: _cts.Token, onRevalidated: avatarSearchResponse =>
                        {
                            onCategoryRevalidated?.Invoke("Newest Avatars", avatarSearchResponse);
                        });
                        break;
                    }
                    default:
                        throw new ArgumentException($"Unknown category: {categoryName}", nameof(categoryName));
                }

                if (response?.data != null && response.data.Any())
                {
                    var avatarIds = response.data.Select(x => x.id).ToList();
                    // A stats update is requested only when the page holds avatars.
                    await _interactionServiceClient.RequestAvatarStatsUpdate(avatarIds);
                }

                return response?.data ?? new List<Elrenex.Service.Avatar.Types.AvatarVersionsResponse>();
            }
            catch (Exception ex)
            {
                Debug.LogError($"[AvatarPanel] Error loading avatars for category '{categoryName}': {ex}");
            }

            return new List<Elrenex.Service.Avatar.Types.AvatarVersionsResponse>();
        }

        /// <summary>
        /// Lists another user's avatars for the two categories their profile shows; any other
        /// category is empty. Their liked list is paged by cursor, so page N walks the earlier
        /// pages first, as the own liked list does.
        /// </summary>
        public async Task<List<Elrenex.Service.Avatar.Types.AvatarVersionsResponse>> GetAvatarTemplatesForCategoryByUserIdAsync(string userId, string categoryName, int apiPage = 1, int pageSize = 24)
        {
            // The token is read but not replaced, so a newer grid load cancels the detail and
            // recent requests; the liked-list requests get no token.
            var ct = _cts.Token;
            try
            {
                var result = new List<Elrenex.Service.Avatar.Types.AvatarVersionsResponse>();
                switch (categoryName)
                {
                    case "Recently Avatars":
                        var pager = new Elrenex.Service.Avatar.Types.Pager { page = apiPage, size = pageSize };
                        // The user's recent avatars are paged by number and passed straight
                        // through; a null reply keeps the empty list.
                        result = (await _elrenexApi.AvatarServiceClient.GetRecentAvatarsByUserAsync(userId, pager, ct: ct))?.data ?? result;
                        break;
                    case "Favorite Avatars":
                        var liked = (await _interactionServiceClient.GetUserLikedAvatarsEntitiesAsync(userId, "avatars", pageSize))?.Data;
                        // Each step follows NextCursor from page 1; if the list ends before
                        // apiPage, liked becomes null and the category is empty. For example,
                        // apiPage 3 with three pages available makes three requests and uses the
                        // third.
                        for (var page = 1; page < apiPage && liked != null; page++)
                        {
                            liked = liked.HasMore && !string.IsNullOrEmpty(liked.NextCursor)
                                ? (await _interactionServiceClient.GetUserLikedAvatarsEntitiesAsync(userId, "avatars", pageSize, liked.NextCursor))?.Data
                                : null;
                        }
                        // Entries without an avatar id are skipped before the details are fetched
                        // in parallel.
                        var likedIds = (liked?.Data ?? new List<LikedAvatarEntityItem>())
                            .Where(static item => !string.IsNullOrEmpty(item.AvatarId))
                            .Select(static item => item.AvatarId);
                        var details = await Task.WhenAll(likedIds.Select(id => _elrenexApi.AvatarServiceClient.GetAvatarDetailAsync(id, ct)));
                        // Null details are dropped, so the list can hold fewer than pageSize
                        // avatars.
                        result = details.Where(static avatar => avatar != null).ToList();
                        break;
                }

                // A stats update is requested for the returned ids whenever the list is non-empty.
                if (result.Any())
                    await _interactionServiceClient.RequestAvatarStatsUpdate(result.Select(x => x.id).ToList());

                return result;
            }
            catch (Exception ex)
            {
                Debug.LogError($"[AvatarPanel] Error loading {userId}'s avatars for category '{categoryName}': {ex}");
            }

            return new List<Elrenex.Service.Avatar.Types.AvatarVersionsResponse>();
        }

        /// <summary>
        /// Builds a grid cell from each search result, then overwrites its liked state and both
        /// counts with the cached stats when the cache holds the id.
        /// </summary>
        public List<AvatarGridData> ConvertToAvatarGridDataList(List<Elrenex.Service.Avatar.Types.SearchAvatarResponse> avatarDataList)
        {
            // Null input gives an empty list rather than null.
            if (avatarDataList == null)
                return new List<AvatarGridData>();

            var result = new List<AvatarGridData>(avatarDataList.Count);
            foreach (var sourceData in avatarDataList)
            {
                var gridData = new AvatarGridData(sourceData);
                if (_interactionServiceClient.TryGetCachedAvatarStats(sourceData.id, out var avatarStats))
                {
                    gridData.userLiked = avatarStats.IsLiked;
                    gridData.likedCount = avatarStats.TotalLikes;
                    gridData.selectedCount = avatarStats.UniqueUsersCount;
                }
                result.Add(gridData);
            }
            return result;
        }

        /// <summary>
        /// Applies the same cache overlay to avatar version responses; null and empty input both
        /// give an empty list.
        /// </summary>
        public List<AvatarGridData> ConvertToAvatarGridDataList(IReadOnlyCollection<Elrenex.Service.Avatar.Types.AvatarVersionsResponse> src)
        {
            if (src == null || src.Count == 0) return new List<AvatarGridData>(0);

            var result = new List<AvatarGridData>(src.Count);
            foreach (var sourceData in src)
            {
                var gridData = new AvatarGridData(sourceData);
                if (_interactionServiceClient.TryGetCachedAvatarStats(sourceData.id, out var avatarStats))
                {
                    gridData.userLiked = avatarStats.IsLiked;
                    gridData.likedCount = avatarStats.TotalLikes;
                    gridData.selectedCount = avatarStats.UniqueUsersCount;
                }
                result.Add(gridData);
            }
            return result;
        }

        /// <summary>
        /// Cancels every load on the shared token and creates a fresh source, so later loads and
        /// the per-category loaders keep working; tracked task references are forgotten without
        /// being awaited.
        /// </summary>
        public void ClearAllData()
        {
            _cts?.Cancel();
            _cts?.Dispose();
            _cts = new CancellationTokenSource();

            _activeTasks.Clear();

            Debug.Log("[AvatarPanel] All data cleared.");
        }
    }
}
