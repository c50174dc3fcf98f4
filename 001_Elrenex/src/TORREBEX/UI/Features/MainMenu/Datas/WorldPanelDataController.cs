/*
 * Fetches world lists for main-menu categories from a world service client and an interaction
 * service client, turns them into WorldData, and keeps the interaction client's per-world stats
 * cache in step. GetOrderedWorldCategoriesAsync starts one GetWorldTemplatesForCategory call per
 * fixed label, awaits them together and keeps the non-empty ones in label order. Each category
 * fetch picks an endpoint by its label string. Social lists are converted through ToWorldDataList
 * and seeded into the stats cache, while world-service lists only trigger a background stats
 * refresh request. Optional revalidation callbacks later receive fresh lists tagged with their
 * category name, and ConvertToWorldGridDataList overlays cached like state onto grid items.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Elrenex.Core.Ioc;
using Elrenex.Service.Worlds;
using Elrenex.Service.Interaction;
using Elrenex.Shared.Datas;
using UnityEngine;
using VContainer;

namespace TORREBEX.UI.Features.MainMenu.Datas
{
    /// <summary>
    /// Data controller for world panel data operations
    /// Manages fetching and organizing world data from different sources
    /// </summary>
    [Injectable(Scope.CLIENT_ROOT)]
    public class WorldPanelDataController : MonoBehaviour
    {
        /// <summary>
        /// Injected by VContainer and used only for the "Recommended For You" and "Created Worlds"
        /// lists.
        /// </summary>
        [Inject] private WorldServiceClient _worldServiceClient;
        /// <summary>
        /// Injected and used for the social and liked lists, for seeding and reading the world
        /// stats cache, and for background stats refresh requests.
        /// </summary>
        [Inject] private InteractionServiceClient _interactionServiceClient;

        /// <summary>
        /// These labels are both the display names and the switch keys in
        /// GetWorldTemplatesForCategory. A label with no matching case falls to the default branch,
        /// returns an empty list and is then dropped from the home page. "Created Worlds" has a
        /// case but is not listed here, so the home page never shows it.
        /// </summary>
        private readonly string[] _uiCategoryOrder = new string[]
        {
            "Top trending",
            "Popular Worlds",
            "Favorite Worlds",
            "Recommended For You",
            "Recently Join Worlds"
        };

        /// <summary>
        /// Gets ordered world categories for the MainMenu UI (cached results for home page).
        /// </summary>
        public async Task<List<CategoryGroupData>> GetOrderedWorldCategoriesAsync(int limitPerCategory = 6)
        {
            // Select is lazy, so the five fetches start when Task.WhenAll enumerates it and run
            // concurrently. No revalidation callback or cancellation token is passed, so these
            // home-page calls get no later refresh and cannot be cancelled.
            var tasks = _uiCategoryOrder.Select(category =>
                GetWorldTemplatesForCategory(category, limitPerCategory)
            );
            // WhenAll returns results in source order, so results[i] belongs to
            // _uiCategoryOrder[i]. An exception from any fetch that does not catch its own errors
            // propagates out of this method.
            var results = await Task.WhenAll(tasks);

            var orderedCategories = new List<CategoryGroupData>();
            for (int i = 0; i < _uiCategoryOrder.Length; i++)
            {
                var worlds = results[i];
                // Empty categories are skipped. For example, if the favorites fetch returns zero
                // items, four groups come back in the same relative order with "Favorite Worlds"
                // left out.
                if (worlds != null && worlds.Count > 0)
                {
                    orderedCategories.Add(new CategoryGroupData
                    {
                        CategoryName = _uiCategoryOrder[i],
                        Worlds = worlds
                    });
                }
            }

            return orderedCategories;
        }

        /// <summary>
        /// Gets world templates for a specific category with cached results first approach
        /// </summary>
        public async Task<List<WorldData>> GetWorldTemplatesForCategory(
            string categoryName,
            int limit = 6,
            int offset = 0,
            System.Action<string, List<WorldData>> onCategoryRevalidated = null,
            CancellationToken cancellationToken = default)
        {
            // Create wrapper callbacks that pass the category along to the original callback
            System.Action<WorldListResult> worldListCallback = null;
            System.Action<ApiResponse<WorldSocialPageListData>> worldSocialCallback = null;

            // Wrappers are built only when the caller supplies a callback; otherwise the clients
            // receive null. Each lambda captures categoryName so the caller can tell which
            // category refreshed. The social wrapper seeds the cache before notifying, so a
            // callback that calls ConvertToWorldGridDataList already sees the fresh like state.
            if (onCategoryRevalidated != null)
            {
                worldListCallback = (WorldListResult freshData) =>
                {
                    if (freshData?.Items != null)
                    {
                        var worldDataList = freshData.Items;
                        // The task is discarded on purpose. UpdateWorldStatsSilentlyAsync catches
                        // its own exceptions, so the task does not fault unobserved.
                        _ = UpdateWorldStatsSilentlyAsync(worldDataList.Select(w => w.WorldId).ToList());
                        onCategoryRevalidated(categoryName, worldDataList);
                    }
                };

                worldSocialCallback = (ApiResponse<WorldSocialPageListData> freshData) =>
                {
                    if (freshData?.Data?.Data != null)
                    {
                        var worldDataList = ToWorldDataList(freshData.Data.Data);
                        SeedWorldStats(worldDataList);
                        onCategoryRevalidated(categoryName, worldDataList);
                    }
                };
            }

            List<WorldData> result;
            // Matching is by exact, case-sensitive label. Any unknown label yields an empty list
            // without a network call.
            switch (categoryName)
            {
                case "Top trending":
                    result = await GetFromInteractionService(_interactionServiceClient.GetTrendingWorldsAsync(limit, offset, false, cancellationToken, worldSocialCallback));
                    break;

                case "Popular Worlds":
                    result = await GetFromInteractionService(_interactionServiceClient.GetPopularWorldsAsync(limit, offset, false, cancellationToken, worldSocialCallback));
                    break;

                case "Favorite Worlds":
                    // Favorites take the raw callback because the liked-worlds endpoint returns a
                    // different response type, and the helper builds its own wrapper for it.
                    result = await GetFavoriteWorldsFromInteractionServiceAsync(limit, offset, onCategoryRevalidated, cancellationToken);
                    break;

                case "Recommended For You":
                    var recommendResult = await _worldServiceClient.GetRecommendWorldsAsync(limit, offset, false, cancellationToken, worldListCallback);
                    // A null recommend result becomes an empty list here. The "Created Worlds"
                    // branch below keeps null until the final return.
                    result = recommendResult?.Items ?? new List<WorldData>();
                    break;

                case "Recently Join Worlds":
                    result = await GetFromInteractionService(_interactionServiceClient.GetRecentWorldsAsync(limit, offset, false, cancellationToken, worldSocialCallback));
                    break;

                case "Created Worlds":
                    var createdResult = await _worldServiceClient.GetCreatedWorldsAsync(limit, offset, false, cancellationToken, worldListCallback);
                    result = createdResult?.Items;
                    break;

                default:
                    result = new List<WorldData>();
                    break;
            }

            // "Created Worlds" and "Recommended For You" come from the world service, so only
            // their IDs are sent off for a background stats refresh. Every other branch already
            // carries like and join counts, so those lists are seeded into the cache directly.
            if (result != null && result.Any())
            {
                if (categoryName == "Created Worlds" || categoryName == "Recommended For You")
                {
                    var worldIds = result.Select(w => w.WorldId).ToList();
                    _ = UpdateWorldStatsSilentlyAsync(worldIds);
                }
                else
                {
                    SeedWorldStats(result);
                }
            }

            // The method never returns null; a null result from any branch becomes an empty list.
            return result ?? new List<WorldData>();
        }

        /// <summary>
        /// Awaits a request the caller has already started. Exceptions from that task are not
        /// caught here and reach the caller.
        /// </summary>
        private async Task<List<WorldData>> GetFromInteractionService(Task<ApiResponse<WorldSocialPageListData>> responseTask)
        {
            var result = await responseTask;

            // A null or "error" status, or a missing outer or inner payload, all give an empty
            // list. Only a non-null, non-"error" status with a populated list is converted.
            if (result == null || result.Status == null || result.Status == "error" || result.Data == null || result.Data.Data == null)
            {
                return new List<WorldData>();
            }

            return ToWorldDataList(result.Data.Data);
        }

        /// <summary>
        /// Gets world templates for a specific user ID and category
        /// </summary>
        public async Task<List<WorldData>> GetWorldTemplatesForCategoryByUserId(
            string userId,
            string categoryName,
            int limit = 6,
            int offset = 0,
            System.Action<string, List<WorldData>> onCategoryRevalidated = null,
            CancellationToken cancellationToken = default)
        {
            // Create wrapper callbacks that pass the category along to the original callback
            System.Action<WorldListResult> worldListCallback = null;
            System.Action<ApiResponse<WorldSocialPageListData>> worldSocialCallback = null;

            // These wrappers follow the same rules as in GetWorldTemplatesForCategory: they tag
            // data with categoryName, seed social lists and refresh world-service lists.
            if (onCategoryRevalidated != null)
            {
                worldListCallback = (WorldListResult freshData) =>
                {
                    if (freshData?.Items != null)
                    {
                        var worldDataList = freshData.Items;
                        _ = UpdateWorldStatsSilentlyAsync(worldDataList.Select(w => w.WorldId).ToList());
                        onCategoryRevalidated(categoryName, worldDataList);
                    }
                };

                worldSocialCallback = (ApiResponse<WorldSocialPageListData> freshData) =>
                {
                    if (freshData?.Data?.Data != null)
                    {
                        var worldDataList = ToWorldDataList(freshData.Data.Data);
                        SeedWorldStats(worldDataList);
                        onCategoryRevalidated(categoryName, worldDataList);
                    }
                };
            }
            List<WorldData> result;
            // Only "Recently Join Worlds", "Favorite Worlds" and "Created Worlds" make per-user
            // requests. "Top trending", "Recommended For You" and "Popular Worlds" return empty
            // lists without any call.
            switch (categoryName)
            {
                case "Top trending":
                    result = new List<WorldData>();
                    break;


                case "Recommended For You":
                    result = new List<WorldData>();
                    break;

                case "Recently Join Worlds":
                    // The user ID is passed straight through. Unlike the favorites helper, this
                    // branch does not check it for null or empty first.
                    result = await GetFromInteractionService(_interactionServiceClient.GetRecentWorldsByUserIdAsync(userId, limit, offset, false, cancellationToken, worldSocialCallback));
                    break;

                case "Popular Worlds":
                    result = new List<WorldData>();
                    break;

                case "Favorite Worlds":
                    result = await GetFavoriteWorldsByUserIdFromInteractionServiceAsync(userId, limit, offset, onCategoryRevalidated, cancellationToken);
                    break;

                case "Created Worlds":
                    var createdResult = await _worldServiceClient.GetCreatedWorldsByUserIdAsync(userId, limit, offset, false, cancellationToken, worldListCallback);
                    result = createdResult?.Items;
                    break;

                default:
                    result = new List<WorldData>();
                    break;
            }

            if (result != null && result.Any())
            {
                // "Created Worlds" is the only world-service source in this method, because the
                // recommend case never produces items here.
                if (categoryName == "Created Worlds")
                {
                    var worldIds = result.Select(w => w.WorldId).ToList();
                    _ = UpdateWorldStatsSilentlyAsync(worldIds);
                }
                else
                {
                    SeedWorldStats(result);
                }
            }

            return result ?? new List<WorldData>();
        }

        /// <summary>
        /// Gets favorite worlds using the interaction service (liked worlds)
        /// </summary>
        private async Task<List<WorldData>> GetFavoriteWorldsFromInteractionServiceAsync(
            int pageSize,
            int offset,
            System.Action<string, List<WorldData>> onCategoryRevalidated,
            CancellationToken cancellationToken)
        {
            try
            {
                // The condition holds for any positive offset. The offset is only logged and never
                // forwarded, so every call fetches the first pageSize items. For example, offset 6
                // logs a warning and returns the same six worlds as offset 0.
                if (offset + 1 > 1)
                {
                    Debug.LogWarning("GetFavoriteWorldsFromInteractionServiceAsync: Multi-page is no longer supported because cursor pagination was removed.");
                }

                // Create wrapper callback that converts types and calls the original callback
                System.Action<ApiResponse<PagedResponse<WorldStats>>> callback = null;
                if (onCategoryRevalidated != null)
                {
                    // Maps each WorldStats to WorldData and seeds the cache before notifying. It
                    // always reports the literal "Favorite Worlds", whatever label the caller
                    // used.
                    callback = (ApiResponse<PagedResponse<WorldStats>> freshData) =>
                    {
                        if (freshData?.Data?.Data != null)
                        {
                            var worldDataList = freshData.Data.Data.Select(stats => new WorldData
                            {
                                WorldId = stats.Id,
                                Thumbnail = stats.ThumbnailUrl,
                                Likes = stats.TotalLikes,
                                Joins = stats.TotalJoined,
                                TotalDuration = stats.TotalPlaytime,
                                IsLikes = stats.IsLiked,
                                Metadata = new WorldMetadata { Name = stats.Name }
                            }).ToList();
                            SeedWorldStats(worldDataList);
                            onCategoryRevalidated("Favorite Worlds", worldDataList);
                        }
                    };
                }

                // Only pageSize is sent with the request; offset plays no part in it.
                var response = await _interactionServiceClient.GetMyLikedWorldsAsync(pageSize, false, cancellationToken, callback);

                // A null or empty liked list gives an empty result. Otherwise each WorldStats maps
                // field by field, with TotalPlaytime copied as is.
                if (response?.Data?.Data == null || !response.Data.Data.Any())
                {
                    return new List<WorldData>();
                }

                // Convert WorldStats to WorldData
                return response.Data.Data.Select(stats => new WorldData
                {
                    WorldId = stats.Id,
                    Thumbnail = stats.ThumbnailUrl,
                    Likes = stats.TotalLikes,
                    Joins = stats.TotalJoined,
                    TotalDuration = stats.TotalPlaytime,
                    IsLikes = stats.IsLiked,
                    Metadata = new WorldMetadata { Name = stats.Name }
                }).ToList();
            }
            catch (Exception ex)
            {
                // Catching Exception also catches OperationCanceledException. A cancelled request
                // therefore ends up as a logged warning and an empty list, not a thrown
                // cancellation.
                Debug.LogWarning($"Failed to get favorite worlds from interaction service: {ex.Message}");
                return new List<WorldData>();
            }
        }

        /// <summary>
        /// Gets favorite worlds liked by a specific user ID using the interaction service (liked worlds)
        /// </summary>
        private async Task<List<WorldData>> GetFavoriteWorldsByUserIdFromInteractionServiceAsync(
            string userId,
            int pageSize,
            int offset,
            System.Action<string, List<WorldData>> onCategoryRevalidated,
            CancellationToken cancellationToken)
        {
            try
            {
                // A null or empty user ID returns early, before the offset warning and before any
                // request.
                if (string.IsNullOrEmpty(userId))
                {
                    return new List<WorldData>();
                }

                // Same offset handling as the own-favorites helper: any positive offset only logs
                // a warning, and the first page is always fetched.
                if (offset + 1 > 1)
                {
                    Debug.LogWarning("GetFavoriteWorldsByUserIdFromInteractionServiceAsync: Multi-page is no longer supported because cursor pagination was removed.");
                }

                // Create wrapper callback that converts types and calls the original callback
                System.Action<ApiResponse<PagedResponse<WorldStats>>> callback = null;
                if (onCategoryRevalidated != null)
                {
                    callback = (ApiResponse<PagedResponse<WorldStats>> freshData) =>
                    {
                        if (freshData?.Data?.Data != null)
                        {
                            var worldDataList = freshData.Data.Data.Select(stats => new WorldData
                            {
                                WorldId = stats.Id,
                                Thumbnail = stats.ThumbnailUrl,
                                Likes = stats.TotalLikes,
                                Joins = stats.TotalJoined,
                                TotalDuration = stats.TotalPlaytime,
                                IsLikes = stats.IsLiked,
                                Metadata = new WorldMetadata { Name = stats.Name }
                            }).ToList();
                            SeedWorldStats(worldDataList);
                            onCategoryRevalidated("Favorite Worlds", worldDataList);
                        }
                    };
                }

                // Only the user ID and pageSize reach the service; offset is not sent.
                var response = await _interactionServiceClient.GetLikedWorldsByUserIdAsync(userId, pageSize, false, cancellationToken, callback);

                if (response?.Data?.Data == null || !response.Data.Data.Any())
                {
                    return new List<WorldData>();
                }

                // Convert WorldStats to WorldData
                return response.Data.Data.Select(stats => new WorldData
                {
                    WorldId = stats.Id,
                    Thumbnail = stats.ThumbnailUrl,
                    Likes = stats.TotalLikes,
                    Joins = stats.TotalJoined,
                    TotalDuration = stats.TotalPlaytime,
                    IsLikes = stats.IsLiked,
                    Metadata = new WorldMetadata { Name = stats.Name }
                }).ToList();
            }
            catch (Exception ex)
            {
                // Any failure, cancellation included, is logged and results in an empty list.
                Debug.LogWarning($"Failed to get favorite worlds for user from interaction service: {ex.Message}");
                return new List<WorldData>();
            }
        }

        /// <summary>
        /// Updates world stats silently in the background
        /// </summary>
        private async Task UpdateWorldStatsSilentlyAsync(List<string> worldIds)
        {
            try
            {
                // Awaiting inside try keeps every failure contained here as a warning. Callers
                // discard the returned task, so nothing else would observe an error.
                await _interactionServiceClient.RequestWorldStatsUpdate(worldIds);
            }
            catch (Exception ex)
            {
                Debug.LogWarning($"Failed to update world stats silently: {ex.Message}");
            }
        }

        /// <summary>
        /// Seeds the InteractionServiceClient's world stats cache with json values (List APIs)
        /// </summary>
        private void SeedWorldStats(List<WorldData> worlds)
        {
            // A null list is ignored, and null entries are skipped inside the loop.
            if (worlds == null) return;
            foreach (var w in worlds)
            {
                if (w != null)
                {
                    // Each world's ID, liked flag, like count and join count are written into the
                    // interaction client's cache. ConvertToWorldGridDataList later reads like
                    // state back from that cache.
                    _interactionServiceClient.SeedWorldStatsCache(
                        w.WorldId,
                        w.IsLikes,
                        w.Likes,
                        w.Joins
                    );
                }
            }
        }

        /// <summary>
        /// Converts WorldData list to WorldGridData list with current like data
        /// </summary>
        public List<WorldGridData> ConvertToWorldGridDataList(List<WorldData> worldDataList)
        {
            // A null input returns an empty list rather than null.
            if (worldDataList == null)
            {
                return new List<WorldGridData>();
            }

            // Capacity is preset to the input size because exactly one grid item is added per
            // input world.
            var result = new List<WorldGridData>(worldDataList.Count);

            foreach (var worldData in worldDataList)
            {
                var worldGridData = new WorldGridData(worldData);

                // Update with cached values if available
                if (_interactionServiceClient.TryGetCachedWorldStats(worldData.WorldId, out var cachedStats))
                {
                    // When the cache has stats, the cached liked flag and like count replace the
                    // values from worldData. Join count and all other fields keep what
                    // WorldGridData copied from worldData.
                    worldGridData.IsLikes = cachedStats.IsLiked;
                    worldGridData.Likes = cachedStats.TotalLikes;
                }

                result.Add(worldGridData);
            }

            return result;
        }

        /// <summary>
        /// Converts WorldSocial to WorldData
        /// </summary>
        public WorldData ToWorldData(WorldSocial social)
        {
            // A null input gives null. ToWorldDataList filters out nulls before calling this, so
            // its lists contain no null entries.
            if (social == null)
            {
                return null;
            }

            // Only the social fields are mapped, and the template, owner, status and trending
            // fields are set to empty values. TotalPlaytime is treated as milliseconds and
            // truncated to whole seconds, so 90500 becomes 90.
            return new WorldData
            {
                WorldId = social.WorldId,
                Metadata = new WorldMetadata
                {
                    Name = social.Name
                },
                Thumbnail = social.Thumbnail,
                Likes = social.TotalLikes,
                IsLikes = social.IsLiked,
                Joins = social.TotalJoined,
                TotalDuration = (int)(social.TotalPlaytime / 1000), // Convert ms to int seconds
                TemplateKey = null,
                TemplateId = 0,
                TemplateVersion = null,
                OwnerId = null,
                Status = null,
                PublishStatus = null,
                Trending = false
            };
        }

        /// <summary>
        /// Converts WorldSocial list to WorldData list
        /// </summary>
        public List<WorldData> ToWorldDataList(List<WorldSocial> socialList)
        {
            // A null input gives an empty list, so callers such as the social wrappers and
            // GetFromInteractionService never receive null.
            if (socialList == null)
            {
                return new List<WorldData>();
            }

            // Null entries are dropped before conversion, so the output can be shorter than the
            // input. For example, three socials with one null give two worlds.
            return socialList
                .Where(s => s != null)
                .Select(s => ToWorldData(s))
                .ToList();
        }
    }
}
