/*
 * Serves in-memory sample data for worlds, avatars and player profiles so screens can be filled
 * without a backend. The constructor builds the shared lists once: fifty random worlds, two
 * thousand random avatars, two 21-entry avatar lists parsed from embedded JSON, and three fixed
 * world templates. World queries filter and sort the shared world list. Avatar queries cut fixed
 * slices out of the parsed lists through an inclusive-range helper. The player methods build fresh
 * random lists on every call. The generators use new Random() without a fixed seed, so ids, dates
 * and ordering differ between instances and, for the per-call methods, between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Elrenex._App.Shared.Datas;
using Elrenex.Service.Avatar.Types;
using Elrenex.Core.Log;
namespace TORREBEX.UI.Features.DataFake
{
    /// <summary>
    /// All data lives in instance fields, so each instance has its own generated worlds and
    /// avatars. Two instances will not agree on world ids.
    /// </summary>
    public class ElrenexApiFake
    {
        /// <summary>
        /// Holds the fifty generated worlds used by GetWorldDetails and every world listing query.
        /// The queries only read it, so their results always come from the set built at
        /// construction.
        /// </summary>
        private List<TypesFake.WorldTemplate> _worlds;
        /// <summary>
        /// Holds the three hand-written templates, handed out by reference from
        /// ListWorldTemplatesData. Their ids, such as WorldA, are not in _worlds, so
        /// GetWorldDetails cannot find them.
        /// </summary>
        private List<TypesFake.WorldTemplate> worldTemplatesData;
        /// <summary>
        /// Holds two thousand generated avatars with sequential ids 1 to 2000, built once in the
        /// constructor.
        /// </summary>
        private List<TypesFake.Avatar> _avatars;
        /// <summary>
        /// Starts empty and is replaced by the 21 avatars parsed in TestGetAvatarDataFake. The
        /// trending, my, favorite and genre avatar queries slice it by position. If parsing fails
        /// it stays empty, and every one of those queries then throws ArgumentOutOfRangeException
        /// from GetSubList. Because it is a public field, outside code can swap or shrink it, which
        /// changes or breaks those slices.
        /// </summary>
        public List<TypesFake.Avatar> AvatarDataFake = new List<TypesFake.Avatar>();
        /// <summary>
        /// Plays the same role for GetPopularAvatars and GetPopularAvatarsList and is filled by
        /// TestGetAvatarDataFake2. It must hold at least eleven entries for the wider popular slice
        /// to succeed.
        /// </summary>
        public List<TypesFake.Avatar> AvatarDataFake2 = new List<TypesFake.Avatar>();
        /// <summary>
        /// The five setup calls do not read each other's fields, so their relative order does not
        /// matter. All of them must run before any query, because each query reads a field set
        /// here. Parse failures inside the two JSON loaders are logged rather than thrown, so
        /// construction completes even when those lists stay empty.
        /// </summary>
        public ElrenexApiFake()
        {
            // Every generated world is active, so fifty of them leave enough candidates for the
            // 20-item world lists. Only the genre filter can return fewer.
            _worlds = GenerateFakeWorlds(50);
            // Passes 2000 explicitly, overriding the generator's default of 200.
            _avatars = GenerateFakeAvatars(2000);
            // Loads the first avatar list before the second. Each loader writes only its own
            // field.
            TestGetAvatarDataFake();
            TestGetAvatarDataFake2();
            TestCreateWorldTemplatesData();

        }
        /// <summary>
        /// Assigns a brand-new three-item list each time it runs. Calling it again would discard
        /// any changes callers made through the list returned earlier.
        /// </summary>
        private void TestCreateWorldTemplatesData()
        {
            // Unlike the generated worlds, these have stable ids, explicit timestamps, and a mix
            // of active and inactive entries; the second template is inactive.
            // ListWorldTemplatesData does not filter on actived, so the inactive template is still
            // returned.
            worldTemplatesData = new List<TypesFake.WorldTemplate>
            {
                new TypesFake.WorldTemplate
                {
                    actived = true,
                    id = "WorldA",
                    projectId = 201,
                    ownerId = 1001,
                    name = "Diamond World A",
                    description = "A vibrant fantasy world filled with lush forests, towering castles, and magical creatures. Perfect for epic role-playing adventures.",
                    fileUrl = "https://world-files.example/world_tao.zip",
                    thumbnailUrl = $"https://picsum.photos/id/{101}/1080/1080",
                    limitUser = 50,
                    createdAt = new DateTime(2025, 1, 15, 10, 30, 0),
                    updatedAt = new DateTime(2025, 6, 10, 14, 20, 0),
                    worldType = "Multiplayer",
                    tags = new List<string> { "fantasy", "RPG", "adventure", "open-world" }
                },
                new TypesFake.WorldTemplate
                {
                    actived = false,
                    id = "WorldB",
                    projectId = 202,
                    ownerId = 1002,
                    name = "Diamond World B",
                    description = "A futuristic cityscape with neon lights, flying vehicles, and cybernetic inhabitants. Ideal for sci-fi storytelling or competitive matches.",
                    fileUrl = "https://world-files.example/world_mvp.zip",
                    thumbnailUrl = $"https://picsum.photos/id/{110}/1080/1080",
                    limitUser = 30,
                    createdAt = new DateTime(2024, 11, 20, 9, 0, 0),
                    updatedAt = new DateTime(2025, 5, 5, 16, 45, 0),
                    worldType = "Singleplayer",
                    tags = new List<string> { "sci-fi", "cyberpunk", "urban", "competitive" }
                },
                new TypesFake.WorldTemplate
                {
                    actived = true,
                    id = "WorldC",
                    projectId = 203,
                    ownerId = 1003,
                    name = "Diamond World C",
                    description = "A serene tropical island with sandy beaches, crystal waters, and exotic wildlife. Great for relaxation or survival challenges.",
                    fileUrl = "https://world-files.example/world_space.zip",
                    thumbnailUrl = $"https://picsum.photos/id/{115}/1080/1080",
                    limitUser = 20,
                    createdAt = new DateTime(2025, 3, 10, 12, 15, 0),
                    updatedAt = new DateTime(2025, 6, 1, 11, 10, 0),
                    worldType = "Multiplayer",
                    tags = new List<string> { "tropical", "survival", "relaxation", "nature" }
                },
            };


        }
        /// <summary>
        /// Returns the field itself, not a copy, so adding or removing items through the result
        /// changes what later callers get. It is non-null only because the constructor fills it
        /// first.
        /// </summary>
        public List<TypesFake.WorldTemplate> ListWorldTemplatesData()
        {
            // Nothing here rebuilds or filters the templates. Every call hands back the same list
            // instance.
            return worldTemplatesData;
        }
        /// <summary>
        /// Builds count worlds in index order, each active and each with a fresh GUID string id. A
        /// count of zero or below skips the loop and returns an empty list.
        /// </summary>
        private List<TypesFake.WorldTemplate> GenerateFakeWorlds(int count)
        {
            // One Random serves the whole batch, so successive draws vary within a single call.
            var random = new Random();
            // Each world picks one of these five types uniformly. GetSocialGenreWorlds matches the
            // "Social" spelling here exactly and case-sensitively.
            var worldTypes = new List<string>
            {
                "Social", "Adventure", "RPG", "Simulation", "Strategy"
            };

            // Tag pool from which each world receives a shuffled subset below.
            var allTags = new List<string>
            {
                "Multiplayer", "OpenWorld", "Coop", "Competitive", "Casual"
            };

            // Filled in index order, so the list position of a world equals its name number minus
            // one.
            var worlds = new List<TypesFake.WorldTemplate>();

            // The index drives the readable parts. For i = 0 the world is named World 1, its file
            // URL ends in 1.zip, and its thumbnail id is 100; fifty worlds therefore use thumbnail
            // ids 100 to 149.
            for (int i = 0; i < count; i++)
            {
                // Random.Next excludes its upper bound. So createdAt lies 1 to 364 days back,
                // updatedAt 1 to 29 days back, limitUser is 10 to 99, ownerId 1 to 999 and
                // projectId 1 to 499. The two dates are drawn separately, so nothing keeps
                // updatedAt after createdAt. Ordering the tag pool by random keys shuffles it, and
                // Take then keeps 1 to 3 of the five, so a world's tags never repeat.
                worlds.Add(new TypesFake.WorldTemplate
                {
                    id = Guid.NewGuid().ToString(),
                    actived = true,
                    createdAt = DateTime.UtcNow.AddDays(-random.Next(1, 365)),
                    updatedAt = DateTime.UtcNow.AddDays(-random.Next(1, 30)),
                    description = $"Description for world {i + 1}",
                    fileUrl = $"https://example.com/worlds/{i + 1}.zip",
                    thumbnailUrl = $"https://picsum.photos/id/{i + 100}/300/300",
                    limitUser = random.Next(10, 100),
                    name = $"World {i + 1}",
                    ownerId = random.Next(1, 1000),
                    projectId = random.Next(1, 500),
                    worldType = worldTypes[random.Next(worldTypes.Count)],
                    tags = allTags.OrderBy(x => random.Next()).Take(random.Next(1, 4)).ToList()
                });
            }

            // The list is freshly built for each call, and the constructor stores it in _worlds.
            return worlds;
        }
        /// <summary>
        /// Runs a linear search over the generated worlds. When no id matches, it returns the
        /// element type's default; that includes every id from the fixed templates. Ids are GUID
        /// strings minted at construction, so an id found here is valid only for the instance that
        /// produced it.
        /// </summary>
        public TypesFake.WorldTemplate GetWorldDetails(string id)
        {
            // Compares ids with ordinal string equality, so case and whitespace must match
            // exactly.
            return _worlds.FirstOrDefault(w => w.id == id);
        }
        //-----------World Template Data----------------/////
        public List<TypesFake.WorldTemplate> GetRecommendedForYou(int count = 6)
        {
            // Keeps active worlds and shuffles them by ordering on a new GUID per element, so each
            // call returns a different random selection of up to count items. Take returns fewer
            // items without error when fewer match, and a count of zero or below gives an empty
            // list.
            return _worlds.Where(w => w.actived == true)
                                      .OrderBy(w => Guid.NewGuid())
                                      .Take(count)
                                      .ToList();
        }
        /// <summary>
        /// The same random pick with count fixed at 20. The shuffle is redone on each call, so two
        /// calls do not return consistent pages.
        /// </summary>
        public List<TypesFake.WorldTemplate> GetRecommendedForYouList()
        {
            // Twenty of the fifty active worlds.
            return GetRecommendedForYou(20);
        }
        /// <summary>
        /// Returns up to count active worlds, most recently updated first.
        /// </summary>
        public List<TypesFake.WorldTemplate> GetRecentlyJoined(int count = 6)
        {
            // Sorts by updatedAt, newest first. The result is deterministic for a given instance
            // because _worlds never changes after construction.
            return _worlds.Where(w => w.actived == true)
                                      .OrderByDescending(w => w.updatedAt)
                                      .Take(count)
                                      .ToList();
        }
        /// <summary>
        /// Returns the 20-item form of GetRecentlyJoined.
        /// </summary>
        public List<TypesFake.WorldTemplate> GetRecentlyJoinedList()
        {
            // Delegates with 20, so any change to the filter or sort above applies here too.
            return GetRecentlyJoined(20);
        }
        /// <summary>
        /// Ranks worlds by their limitUser value; ?? 0 sorts worlds with no limit last. Generated
        /// worlds all carry a value from 10 to 99, so ties are frequent. LINQ ordering is stable,
        /// so tied worlds keep their generation order.
        /// </summary>
        public List<TypesFake.WorldTemplate> GetTopTrending(int count = 6)
        {
            // Filters before sorting, so inactive worlds never take a slot even when their limit
            // is the highest.
            return _worlds.Where(w => w.actived == true)
                                      .OrderByDescending(w => w.limitUser ?? 0)
                                      .Take(count)
                                      .ToList();
        }
        /// <summary>
        /// Returns the 20-item form of GetTopTrending.
        /// </summary>
        public List<TypesFake.WorldTemplate> GetTopTrendingList()
        {
            return GetTopTrending(20);
        }

        /// <summary>
        /// Uses the same primary key as GetTopTrending but breaks limitUser ties by createdAt
        /// ascending, so among equal limits the oldest world comes first. With fifty worlds spread
        /// over ninety possible limits, the two lists differ mainly in the order within ties.
        /// </summary>
        public List<TypesFake.WorldTemplate> GetPopularWorlds(int count = 6)
        {
            // ThenBy applies only among worlds whose limitUser values are equal after the ?? 0
            // substitution.
            return _worlds.Where(w => w.actived == true)
                                      .OrderByDescending(w => w.limitUser ?? 0)
                                      .ThenBy(w => w.createdAt)
                                      .Take(count)
                                      .ToList();
        }
        /// <summary>
        /// Returns the 20-item form of GetPopularWorlds.
        /// </summary>
        public List<TypesFake.WorldTemplate> GetPopularWorldsList()
        {
            return GetPopularWorlds(20);
        }

        /// <summary>
        /// Uses the same GUID shuffle as GetRecommendedForYou, with a default of five. The two
        /// results can overlap, and a world's presence here depends only on that random draw.
        /// </summary>
        public List<TypesFake.WorldTemplate> GetFavoriteWorlds(int count = 5)
        {
            // Each call reshuffles, so repeated calls return different favorites.
            return _worlds.Where(w => w.actived == true)
                                      .OrderBy(w => Guid.NewGuid())
                                      .Take(count)
                                      .ToList();
        }
        /// <summary>
        /// Returns the 20-item form of GetFavoriteWorlds, reshuffled on each call.
        /// </summary>
        public List<TypesFake.WorldTemplate> GetFavoriteWorldsList()
        {
            return GetFavoriteWorlds(20);
        }
        /// <summary>
        /// Keeps active worlds whose type equals "Social" exactly, then sorts newest updatedAt
        /// first. Types are drawn uniformly from five, so about ten of fifty worlds are expected to
        /// match. Any shortfall below count simply yields a shorter list, possibly an empty one.
        /// </summary>
        public List<TypesFake.WorldTemplate> GetSocialGenreWorlds(int count = 5)
        {
            return _worlds.Where(w => w.actived == true && w.worldType == "Social")
                                      .OrderByDescending(w => w.updatedAt)
                                      .Take(count)
                                      .ToList();
        }
        /// <summary>
        /// Returns the 20-item form of GetSocialGenreWorlds. This can return fewer than 20 because
        /// of the genre filter.
        /// </summary>
        public List<TypesFake.WorldTemplate> GetSocialGenreWorldsList()
        {
            return GetSocialGenreWorlds(20);
        }

        //-------AVATAR FAKE ---------//
        //-----------Avatar Template Data----------------/////
        private List<TypesFake.Avatar> GenerateFakeAvatars(int count = 200)
        {
            // A single Random drives every field for the whole batch.
            var random = new Random();
            // Each avatar picks one of these five types uniformly.
            var avatarTypes = new List<string>
            {
                "Human", "Fantasy", "Anime", "Robot", "Animal"
            };

            // Filled in index order, so an avatar at position p has id p + 1.
            var avatars = new List<TypesFake.Avatar>();

            // Ids run from 1 to count in order, so they are unique within one batch. Thumbnails
            // use id i + 100, so 2000 avatars span thumbnail ids 100 to 2099.
            for (int i = 0; i < count; i++)
            {
                // Upper bounds are exclusive: gender is 0, 1 or 2, ratePoint is 1 to 5, isDefault
                // is true about one time in ten and isFree about half the time. price is drawn
                // separately from isFree: half the time it is zero, otherwise 50 to 499. Any
                // combination of the two can therefore occur. favoriteUsers draws 0 to 49 user ids
                // from 1 to 999, and Distinct drops repeats, so its length can fall below the draw
                // count; a draw of zero gives an empty list.
                avatars.Add(new TypesFake.Avatar
                {
                    id = i + 1,
                    actived = random.Next(0, 5) != 0, // each avatar will have 20% chance they're unavaible
                    createdAt = DateTime.UtcNow.AddDays(-random.Next(1, 365)),
                    updatedAt = DateTime.UtcNow.AddDays(-random.Next(1, 30)),
                    description = $"Description for avatar {i + 1}",
                    fileUrl = $"https://example.com/avatars/{i + 1}.zip",
                    thumbnailUrl = $"https://picsum.photos/id/{i + 100}/1080/1080",
                    name = $"Avatar {i + 1}",
                    avatarType = avatarTypes[random.Next(avatarTypes.Count)],
                    gender = random.Next(0, 3),
                    isDefault = random.Next(0, 10) == 0,
                    isFree = random.Next(0, 2) == 0,
                    price = random.Next(0, 2) == 0 ? 0 : random.Next(50, 500),
                    ratePoint = random.Next(1, 6),
                    favoriteUsers = Enumerable.Range(1, random.Next(0, 50))
                                              .Select(_ => random.Next(1, 1000))
                                              .Distinct()
                                              .ToList()
                });
            }

            // The new list is returned for the constructor to store in _avatars.
            return avatars;
        }

        /// <summary>
        /// Returns the elements from startIndex through endIndex inclusive as a new list. GetRange
        /// copies the range into a fresh list but shares the element objects. For example, (0, 5)
        /// yields six items and (13, 14) yields two. Both indices must lie inside the list, so a
        /// list with endIndex or fewer elements throws, including the empty list left by a failed
        /// JSON load.
        /// </summary>
        private List<T> GetSubList<T>(List<T> list, int startIndex, int endIndex)
        {
            // A null list is rejected before Count is read.
            if (list == null)
                throw new ArgumentNullException(nameof(list));
            // startIndex must be a valid index. On an empty list no index is valid, so this check
            // fires first.
            if (startIndex < 0 || startIndex >= list.Count)
                throw new ArgumentOutOfRangeException(nameof(startIndex));
            // endIndex must not precede startIndex, so a one-item slice uses equal indices. It
            // must also be a valid index, because the range includes it.
            if (endIndex < startIndex || endIndex >= list.Count)
                throw new ArgumentOutOfRangeException(nameof(endIndex));

            // Converts the inclusive end into a length: 13 to 14 gives 14 - 13 + 1 = 2 elements.
            return list.GetRange(startIndex, endIndex - startIndex + 1);
        }

        /// <summary>
        /// Six items, indices 0 to 5, from the first parsed list.
        /// </summary>
        public List<TypesFake.Avatar> GetTopTrendingAvatars()
        {
            return GetSubList(AvatarDataFake, 0, 5);
        }
        /// <summary>
        /// Seven items, indices 0 to 6. AvatarDataFake must hold at least seven entries.
        /// </summary>
        public List<TypesFake.Avatar> GetTopTrendingAvatarsList()
        {
            return GetSubList(AvatarDataFake, 0, 6);
        }

        /// <summary>
        /// Five items, indices 0 to 4, from the second parsed list.
        /// </summary>
        public List<TypesFake.Avatar> GetPopularAvatars()
        {
            return GetSubList(AvatarDataFake2, 0, 4);
        }
        /// <summary>
        /// Eleven items, indices 0 to 10, so AvatarDataFake2 must hold at least eleven entries.
        /// </summary>
        public List<TypesFake.Avatar> GetPopularAvatarsList()
        {
            return GetSubList(AvatarDataFake2, 0, 10);
        }

        /// <summary>
        /// Three items, indices 10 to 12. With the list in JSON order, these are the avatars with
        /// ids 11 to 13.
        /// </summary>
        public List<TypesFake.Avatar> GetMyAvatars(int count = 5)
        {
            return GetSubList(AvatarDataFake, 10, 12);
        }
        /// <summary>
        /// Twenty-one items, indices 0 to 20, which is the whole parsed list. Any shorter list
        /// throws.
        /// </summary>
        public List<TypesFake.Avatar> GetMyAvatarsList()
        {
            return GetSubList(AvatarDataFake, 0, 20);
        }
        /// <summary>
        /// Two items, indices 13 and 14; these are ids 14 and 15 in JSON order.
        /// </summary>
        public List<TypesFake.Avatar> GetFavoriteAvatars()
        {
            return GetSubList(AvatarDataFake, 13, 14);
        }
        /// <summary>
        /// The same full 21-item slice as GetMyAvatarsList.
        /// </summary>
        public List<TypesFake.Avatar> GetFavoriteAvatarList()
        {
            return GetSubList(AvatarDataFake, 0, 20);
        }
        /// <summary>
        /// Two items, indices 15 and 16; these are ids 16 and 17 in JSON order.
        /// </summary>
        public List<TypesFake.Avatar> GetGeners_SocialAvatars(int count = 5)
        {
            return GetSubList(AvatarDataFake, 15, 16);
        }
        /// <summary>
        /// The full 21-item slice again.
        /// </summary>
        public List<TypesFake.Avatar> GetGeners_SocialAvatarsList()
        {
            return GetSubList(AvatarDataFake, 0, 20);
        }
        /// <summary>
        /// Two items, indices 17 and 18; these are ids 18 and 19 in JSON order.
        /// </summary>
        public List<TypesFake.Avatar> GetGeners_GameAvatars()
        {
            return GetSubList(AvatarDataFake, 17, 18);
        }
        /// <summary>
        /// The full 21-item slice again.
        /// </summary>
        public List<TypesFake.Avatar> GetGeners_GameAvatarsList()
        {
            return GetSubList(AvatarDataFake, 0, 20);
        }
        /// <summary>
        /// Two items, indices 19 and 20, the last two entries. This slice needs all 21 to be
        /// present.
        /// </summary>
        public List<TypesFake.Avatar> GetGeners_MusicAvatars()
        {
            return GetSubList(AvatarDataFake, 19, 20);
        }
        /// <summary>
        /// The full 21-item slice again.
        /// </summary>
        public List<TypesFake.Avatar> GetGeners_MusicAvatarsList()
        {
            return GetSubList(AvatarDataFake, 0, 20);
        }


        /// <summary>
        /// Parses the embedded JSON array into AvatarDataFake. On failure it logs and returns,
        /// leaving the previous list in place; at construction time that is the empty list. Because
        /// the method is public, calling it again resets AvatarDataFake to a fresh 21-item copy.
        /// </summary>
        public void TestGetAvatarDataFake()
        {
            // Twenty-one entries with ids 1 to 21, each supplying only id, name, fileUrl and
            // thumbnailUrl. Every other Avatar member keeps whatever value the type gives it
            // during deserialization. The slice methods index this list by position, so
            // reordering, removing or adding entries shifts what each slice returns.
            string jsonString = @"[
                                  {
                                    ""id"" : 1,
                                    ""name"" :""Avatar 1"",
                                    ""fileUrl"": ""https://models.readyplayer.me/667cd95d0f0bc383f8df1d65.glb"",
                                    ""thumbnailUrl"": ""https://api.readyplayer.me/v1/avatars/667cd95d0f0bc383f8df1d65.png?size=300""
                                  },
                                  {
                                    ""id"" : 2,
                                    ""name"" :""Avatar 2"",
                                    ""fileUrl"": ""https://models.readyplayer.me/667cd9caf636bee47d5cbc7a.glb"",
                                    ""thumbnailUrl"": ""https://api.readyplayer.me/v1/avatars/667cd9caf636bee47d5cbc7a.png?size=300""
                                  },
                                  {
                                    ""id"" : 3,
                                    ""name"" :""Avatar 3"",
                                    ""fileUrl"": ""https://models.readyplayer.me/667ce46c0f0bc383f8df4b79.glb"",
                                    ""thumbnailUrl"": ""https://api.readyplayer.me/v1/avatars/667ce46c0f0bc383f8df4b79.png?size=300""
                                  },
                                  {
                                    ""id"" : 4,
                                    ""name"" :""Avatar 4"",
                                    ""fileUrl"": ""https://models.readyplayer.me/667cd351decc99af8e8fe13f.glb"",
                                    ""thumbnailUrl"": ""https://api.readyplayer.me/v1/avatars/667bd9afa357b441c201d9f4.png?size=300""
                                  },
                                  {
                                    ""id"" : 5,
                                    ""name"" :""Avatar 5"",
                                    ""fileUrl"": ""https://models.readyplayer.me/667cdaf686ab8b02fb3652b6.glb"",
                                    ""thumbnailUrl"": ""https://api.readyplayer.me/v1/avatars/667bd9afa357b441c201d9f4.png?size=300""
                                  },
                                  {
                                    ""id"" : 6,
                                    ""name"" :""Avatar 6"",
                                    ""fileUrl"": ""https://models.readyplayer.me/667cdc460f0bc383f8df29c5.glb"",
                                    ""thumbnailUrl"": ""https://api.readyplayer.me/v1/avatars/667cdc460f0bc383f8df29c5.png?size=300""
                                  },
                                  {
                                    ""id"" : 7,
                                    ""name"" :""Avatar 7"",
                                    ""fileUrl"": ""https://models.readyplayer.me/667cddf7f636bee47d5cce90.glb"",
                                    ""thumbnailUrl"": ""https://api.readyplayer.me/v1/avatars/667cddf7f636bee47d5cce90.png?size=300""
                                  },
                                  {
                                    ""id"" : 8,
                                    ""name"" :""Avatar 8"",
                                    ""fileUrl"": ""https://models.readyplayer.me/667cde405fbdba96d8bbe654.glb"",
                                    ""thumbnailUrl"": ""https://api.readyplayer.me/v1/avatars/667cde405fbdba96d8bbe654.png?size=300""
                                  },
                                  {
                                    ""id"" : 9,
                                    ""name"" :""Avatar 9"",
                                    ""fileUrl"": ""https://models.readyplayer.me/667ce0f7f636bee47d5cdafb.glb"",
                                    ""thumbnailUrl"": ""https://api.readyplayer.me/v1/avatars/667ce0f7f636bee47d5cdafb.png?size=300""
                                  },
                                  {
                                    ""id"" : 10,
                                    ""name"" :""Avatar 10"",
                                    ""fileUrl"": ""https://models.readyplayer.me/667ce2181b94e9b730f4aebb.glb"",
                                    ""thumbnailUrl"": ""https://api.readyplayer.me/v1/avatars/667ce2181b94e9b730f4aebb.png?size=300""
                                  },
                                  {
                                    ""id"" : 11,
                                    ""name"" :""Avatar 11"",
                                    ""fileUrl"": ""https://models.readyplayer.me/667ce16d5fbdba96d8bbf41f.glb"",
                                    ""thumbnailUrl"": ""https://api.readyplayer.me/v1/avatars/667ce16d5fbdba96d8bbf41f.png""
                                  },
                                  {
                                    ""id"" : 12,
                                    ""name"" :""Avatar 12"",
                                    ""fileUrl"": ""https://models.readyplayer.me/667ce5615b9b62b38a448271.glb"",
                                    ""thumbnailUrl"": ""https://api.readyplayer.me/v1/avatars/667ce5615b9b62b38a448271.png""
                                  },
                                  {
                                    ""id"" : 13,
                                    ""name"" :""Avatar 13"",
                                    ""fileUrl"": ""https://models.readyplayer.me/667bd9afa357b441c201d9f4.glb"",
                                    ""thumbnailUrl"": ""https://api.readyplayer.me/v1/avatars/667bd9afa357b441c201d9f4.png""
                                  },
                                  {
                                    ""id"" : 14,
                                    ""name"" :""Avatar 14"",
                                    ""fileUrl"": ""https://models.readyplayer.me/667bd858ab338d43c830652a.glb"",
                                    ""thumbnailUrl"": ""https://api.readyplayer.me/v1/avatars/667bd858ab338d43c830652a.png""
                                  },
                                  {
                                    ""id"" : 15,
                                    ""name"" :""Avatar 15"",
                                    ""fileUrl"": ""https://models.readyplayer.me/66822c65cf0c40608a06d308.glb"",
                                    ""thumbnailUrl"": ""https://api.readyplayer.me/v1/avatars/66822c65cf0c40608a06d308.png""
                                  },
                                  {
                                    ""id"" : 16,
                                    ""name"" :""Avatar 16"",
                                    ""fileUrl"": ""https://models.readyplayer.me/66822c65cf0c40608a06d308.glb"",
                                    ""thumbnailUrl"": ""https://api.readyplayer.me/v1/avatars/66822c65cf0c40608a06d308.png""
                                  },
                                  {
                                    ""id"" : 17,
                                    ""name"" :""Avatar 17"",
                                    ""fileUrl"": ""https://models.readyplayer.me/667ce2ae86ab8b02fb3675ac.glb"",
                                    ""thumbnailUrl"": ""https://api.readyplayer.me/v1/avatars/667ce2ae86ab8b02fb3675ac.png""
                                  },
                                  {
                                    ""id"" : 18,
                                    ""name"" :""Avatar 18"",
                                    ""fileUrl"": ""https://models.readyplayer.me/6682340986ab8b02fb4b9f9d.glb"",
                                    ""thumbnailUrl"": ""https://api.readyplayer.me/v1/avatars/6682340986ab8b02fb4b9f9d.png""
                                  },
                                  {
                                    ""id"" : 19,
                                    ""name"" :""Avatar 19"",
                                    ""fileUrl"": ""https://models.readyplayer.me/6682340986ab8b02fb4b9f9d.glb"",
                                    ""thumbnailUrl"": ""https://api.readyplayer.me/v1/avatars/6682340986ab8b02fb4b9f9d.png""
                                  },
                                  {
                                    ""id"" : 20,
                                    ""name"" :""Avatar 20"",
                                    ""fileUrl"": ""https://models.readyplayer.me/66821d285fbdba96d8d0dce0.glb"",
                                    ""thumbnailUrl"": ""https://api.readyplayer.me/v1/avatars/66821d285fbdba96d8d0dce0.png""
                                  },
                                  {
                                    ""id"" : 21,
                                    ""name"" :""Avatar 21"",
                                    ""fileUrl"": ""https://models.readyplayer.me/667cdaf686ab8b02fb3652b6.glb"",
                                    ""thumbnailUrl"": ""https://api.readyplayer.me/v1/avatars/667cdaf686ab8b02fb3652b6.png""
                                  }
                                ]";

            // Exceptions from Json.NET, such as those caused by malformed JSON, are caught below
            // and only logged. A broken string therefore surfaces later as slicing errors rather
            // than during construction.
            try
            {
                // Wraps the bare array as the value of an avatars property so it matches the shape
                // AvatarDataWrapper expects. That property name must match the wrapper's member
                // for the items to bind.
                AvatarDataWrapper wrapper = JsonConvert.DeserializeObject<AvatarDataWrapper>("{\"avatars\":" + jsonString + "}"); 

                // Guards against both a null result and JSON whose avatars property is missing or
                // null. In either case the field stays as it was.
                if (wrapper == null || wrapper.avatars == null)
                {
                    // Both loaders use this exact message, so the log alone does not tell which
                    // one failed.
                    LogHelper.LogError($"[ElrenexApiFake] Failed to deserialize JSON or avatars array is null.");
                    return;
                }

                // Copies the parsed items into a new list so the field does not alias the
                // wrapper's collection. The Avatar objects themselves are shared.
                AvatarDataFake = new List<TypesFake.Avatar>(wrapper.avatars); 
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, not the stack trace.
                LogHelper.LogError($"[ElrenexApiFake] Error deserializing JSON: {ex.Message}");
            }

        }

        /// <summary>
        /// Fills AvatarDataFake2 with the same wrap, parse and copy steps as TestGetAvatarDataFake
        /// and the same logging on failure. Only the embedded string differs.
        /// </summary>
        public void TestGetAvatarDataFake2()
        {
            // Uses the same 21 ids and names as the first list. None of these thumbnail URLs
            // carries the size parameter that appears on the first ten entries of the other list.
            // The popular-avatar slices read positions 0 to 10 of this list.
            string jsonString = @"[
                                  {
                                    ""id"" : 1,
                                    ""name"" :""Avatar 1"",
                                    ""fileUrl"": ""https://models.readyplayer.me/667cd95d0f0bc383f8df1d65.glb"",
                                    ""thumbnailUrl"": ""https://api.readyplayer.me/v1/avatars/667cd95d0f0bc383f8df1d65.png""
                                  },
                                  {
                                    ""id"" : 2,
                                    ""name"" :""Avatar 2"",
                                    ""fileUrl"": ""https://models.readyplayer.me/667cd9caf636bee47d5cbc7a.glb"",
                                    ""thumbnailUrl"": ""https://api.readyplayer.me/v1/avatars/667cd9caf636bee47d5cbc7a.png""
                                  },
                                  {
                                    ""id"" : 3,
                                    ""name"" :""Avatar 3"",
                                    ""fileUrl"": ""https://models.readyplayer.me/667ce46c0f0bc383f8df4b79.glb"",
                                    ""thumbnailUrl"": ""https://api.readyplayer.me/v1/avatars/667ce46c0f0bc383f8df4b79.png""
                                  },
                                  {
                                    ""id"" : 4,
                                    ""name"" :""Avatar 4"",
                                    ""fileUrl"": ""https://models.readyplayer.me/667cd351decc99af8e8fe13f.glb"",
                                    ""thumbnailUrl"": ""https://api.readyplayer.me/v1/avatars/667bd9afa357b441c201d9f4.png""
                                  },
                                  {
                                    ""id"" : 5,
                                    ""name"" :""Avatar 5"",
                                    ""fileUrl"": ""https://models.readyplayer.me/667cdaf686ab8b02fb3652b6.glb"",
                                    ""thumbnailUrl"": ""https://api.readyplayer.me/v1/avatars/667cdaf686ab8b02fb3652b6.png""
                                  },
                                  {
                                    ""id"" : 6,
                                    ""name"" :""Avatar 6"",
                                    ""fileUrl"": ""https://models.readyplayer.me/667cdc460f0bc383f8df29c5.glb"",
                                    ""thumbnailUrl"": ""https://api.readyplayer.me/v1/avatars/667cdc460f0bc383f8df29c5.png""
                                  },
                                  {
                                    ""id"" : 7,
                                    ""name"" :""Avatar 7"",
                                    ""fileUrl"": ""https://models.readyplayer.me/667cddf7f636bee47d5cce90.glb"",
                                    ""thumbnailUrl"": ""https://api.readyplayer.me/v1/avatars/667cddf7f636bee47d5cce90.png""
                                  },
                                  {
                                    ""id"" : 8,
                                    ""name"" :""Avatar 8"",
                                    ""fileUrl"": ""https://models.readyplayer.me/667cde405fbdba96d8bbe654.glb"",
                                    ""thumbnailUrl"": ""https://api.readyplayer.me/v1/avatars/667cde405fbdba96d8bbe654.png""
                                  },
                                  {
                                    ""id"" : 9,
                                    ""name"" :""Avatar 9"",
                                    ""fileUrl"": ""https://models.readyplayer.me/667ce0f7f636bee47d5cdafb.glb"",
                                    ""thumbnailUrl"": ""https://api.readyplayer.me/v1/avatars/667ce0f7f636bee47d5cdafb.png""
                                  },
                                  {
                                    ""id"" : 10,
                                    ""name"" :""Avatar 10"",
                                    ""fileUrl"": ""https://models.readyplayer.me/667ce2181b94e9b730f4aebb.glb"",
                                    ""thumbnailUrl"": ""https://api.readyplayer.me/v1/avatars/667ce2181b94e9b730f4aebb.png""
                                  },
                                  {
                                    ""id"" : 11,
                                    ""name"" :""Avatar 11"",
                                    ""fileUrl"": ""https://models.readyplayer.me/667ce16d5fbdba96d8bbf41f.glb"",
                                    ""thumbnailUrl"": ""https://api.readyplayer.me/v1/avatars/667ce16d5fbdba96d8bbf41f.png""
                                  },
                                  {
                                    ""id"" : 12,
                                    ""name"" :""Avatar 12"",
                                    ""fileUrl"": ""https://models.readyplayer.me/667ce5615b9b62b38a448271.glb"",
                                    ""thumbnailUrl"": ""https://api.readyplayer.me/v1/avatars/667ce5615b9b62b38a448271.png""
                                  },
                                  {
                                    ""id"" : 13,
                                    ""name"" :""Avatar 13"",
                                    ""fileUrl"": ""https://models.readyplayer.me/667bd9afa357b441c201d9f4.glb"",
                                    ""thumbnailUrl"": ""https://api.readyplayer.me/v1/avatars/667bd9afa357b441c201d9f4.png""
                                  },
                                  {
                                    ""id"" : 14,
                                    ""name"" :""Avatar 14"",
                                    ""fileUrl"": ""https://models.readyplayer.me/667bd858ab338d43c830652a.glb"",
                                    ""thumbnailUrl"": ""https://api.readyplayer.me/v1/avatars/667bd858ab338d43c830652a.png""
                                  },
                                  {
                                    ""id"" : 15,
                                    ""name"" :""Avatar 15"",
                                    ""fileUrl"": ""https://models.readyplayer.me/66822c65cf0c40608a06d308.glb"",
                                    ""thumbnailUrl"": ""https://api.readyplayer.me/v1/avatars/66822c65cf0c40608a06d308.png""
                                  },
                                  {
                                    ""id"" : 16,
                                    ""name"" :""Avatar 16"",
                                    ""fileUrl"": ""https://models.readyplayer.me/66822c65cf0c40608a06d308.glb"",
                                    ""thumbnailUrl"": ""https://api.readyplayer.me/v1/avatars/66822c65cf0c40608a06d308.png""
                                  },
                                  {
                                    ""id"" : 17,
                                    ""name"" :""Avatar 17"",
                                    ""fileUrl"": ""https://models.readyplayer.me/667ce2ae86ab8b02fb3675ac.glb"",
                                    ""thumbnailUrl"": ""https://api.readyplayer.me/v1/avatars/667ce2ae86ab8b02fb3675ac.png""
                                  },
                                  {
                                    ""id"" : 18,
                                    ""name"" :""Avatar 18"",
                                    ""fileUrl"": ""https://models.readyplayer.me/6682340986ab8b02fb4b9f9d.glb"",
                                    ""thumbnailUrl"": ""https://api.readyplayer.me/v1/avatars/6682340986ab8b02fb4b9f9d.png""
                                  },
                                  {
                                    ""id"" : 19,
                                    ""name"" :""Avatar 19"",
                                    ""fileUrl"": ""https://models.readyplayer.me/6682340986ab8b02fb4b9f9d.glb"",
                                    ""thumbnailUrl"": ""https://api.readyplayer.me/v1/avatars/6682340986ab8b02fb4b9f9d.png""
                                  },
                                  {
                                    ""id"" : 20,
                                    ""name"" :""Avatar 20"",
                                    ""fileUrl"": ""https://models.readyplayer.me/66821d285fbdba96d8d0dce0.glb"",
                                    ""thumbnailUrl"": ""https://api.readyplayer.me/v1/avatars/66821d285fbdba96d8d0dce0.png""
                                  },
                                  {
                                    ""id"" : 21,
                                    ""name"" :""Avatar 21"",
                                    ""fileUrl"": ""https://models.readyplayer.me/667cdaf686ab8b02fb3652b6.glb"",
                                    ""thumbnailUrl"": ""https://api.readyplayer.me/v1/avatars/667cdaf686ab8b02fb3652b6.png""
                                  }
                                ]";

            // Failure handling mirrors TestGetAvatarDataFake: errors are logged and
            // AvatarDataFake2 keeps its previous contents.
            try
            {
                // Wraps the array under avatars to match AvatarDataWrapper.
                AvatarDataWrapper wrapper = JsonConvert.DeserializeObject<AvatarDataWrapper>("{\"avatars\":" + jsonString + "}");

                // Rejects a null wrapper or a null avatars member before anything is assigned.
                if (wrapper == null || wrapper.avatars == null)
                {
                    // Uses the same message as the first loader.
                    LogHelper.LogError($"[ElrenexApiFake] Failed to deserialize JSON or avatars array is null.");
                    return;
                }

                // Creates a new list over the parsed items. The element objects are shared with
                // the wrapper.
                AvatarDataFake2 = new List<TypesFake.Avatar>(wrapper.avatars);
            }
            catch (Exception ex)
            {
                // Only the message text is logged.
                LogHelper.LogError($"[ElrenexApiFake] Error deserializing JSON: {ex.Message}");
            }

        }



        //-------------Player data---------------//
        public PlayerProfileData GetPlayerProfile(int playerId)
        {
            // Builds a new profile on every call. Only user_id and name vary with playerId; for
            // example, playerId 7 gives the name "Elrenex 7". Every other field is constant,
            // including the friend and block flags and the creation text.
            return new PlayerProfileData()
            {
                user_id = playerId,
                name = $"Elrenex {playerId}",
                bio = "",
                vr_world_id = "",
                avatar_id = 1,
                nick_name = "KAKA",
                thumbnail = "",
                block_users = new List<string>(),
                avatar_favorites = new List<string>(),
                favorites = new List<string>(),
                interests = new List<string>(),
                online = true,
                display_mode = "private",
                region = "asia",
                nation = "vietnam",
                likes = 0,
                friends = 0,
                groups = 0,
                created_at = "2025-08-16 08:15:36",
                is_friend = true,
                is_block = false
            };
        }

        /// <summary>
        /// Returns ten new random worlds per call, built the same way as GenerateFakeWorlds builds
        /// ten items. They are not added to _worlds, so GetWorldDetails cannot find their ids.
        /// </summary>
        public List<TypesFake.WorldTemplate> GetPlayerWorldCreated(int playerId, int page = 1)
        {
            // Creates a new Random per call, so each call returns different ids, dates and tags.
            var random = new Random();
            var worlds = new List<TypesFake.WorldTemplate>();
            // The same five types as the shared generator, so genre strings stay consistent across
            // lists.
            var worldTypes = new List<string>
            {
                "Social", "Adventure", "RPG", "Simulation", "Strategy"
            };

            var allTags = new List<string>
            {
                "Multiplayer", "OpenWorld", "Coop", "Competitive", "Casual"
            };

            // The count is fixed at ten. Items are named World 1 to World 10 with thumbnail ids
            // 100 to 109 on every call.
            for (int i = 0; i < 10; i++)
            {
                // Uses the same value ranges as GenerateFakeWorlds: createdAt 1 to 364 days back,
                // updatedAt 1 to 29 days back, limitUser 10 to 99, and 1 to 3 distinct tags.
                worlds.Add(new TypesFake.WorldTemplate
                {
                    id = Guid.NewGuid().ToString(),
                    actived = true,
                    createdAt = DateTime.UtcNow.AddDays(-random.Next(1, 365)),
                    updatedAt = DateTime.UtcNow.AddDays(-random.Next(1, 30)),
                    description = $"Description for world {i + 1}",
                    fileUrl = $"https://example.com/worlds/{i + 1}.zip",
                    thumbnailUrl = $"https://picsum.photos/id/{i + 100}/300/300",
                    limitUser = random.Next(10, 100),
                    name = $"World {i + 1}",
                    ownerId = random.Next(1, 1000),
                    projectId = random.Next(1, 500),
                    worldType = worldTypes[random.Next(worldTypes.Count)],
                    tags = allTags.OrderBy(x => random.Next()).Take(random.Next(1, 4)).ToList()
                });
            }

            // Returns the list in generation order.
            return worlds;
        }
        
        /// <summary>
        /// Generates worlds exactly as GetPlayerWorldCreated does, but as an unrelated random set.
        /// The GUID ids of the two lists do not line up.
        /// </summary>
        public List<TypesFake.WorldTemplate> GetPlayerWorldFavoutires(int playerId, int page = 1)
        {
            // Gets its own Random, independent of the other per-player lists.
            var random = new Random();
            var worlds = new List<TypesFake.WorldTemplate>();
            var worldTypes = new List<string>
            {
                "Social", "Adventure", "RPG", "Simulation", "Strategy"
            };

            var allTags = new List<string>
            {
                "Multiplayer", "OpenWorld", "Coop", "Competitive", "Casual"
            };

            // Again ten items, so names and thumbnail ids repeat those of the other per-player
            // world lists.
            for (int i = 0; i < 10; i++)
            {
                // Uses the same field ranges as the shared generator.
                worlds.Add(new TypesFake.WorldTemplate
                {
                    id = Guid.NewGuid().ToString(),
                    actived = true,
                    createdAt = DateTime.UtcNow.AddDays(-random.Next(1, 365)),
                    updatedAt = DateTime.UtcNow.AddDays(-random.Next(1, 30)),
                    description = $"Description for world {i + 1}",
                    fileUrl = $"https://example.com/worlds/{i + 1}.zip",
                    thumbnailUrl = $"https://picsum.photos/id/{i + 100}/300/300",
                    limitUser = random.Next(10, 100),
                    name = $"World {i + 1}",
                    ownerId = random.Next(1, 1000),
                    projectId = random.Next(1, 500),
                    worldType = worldTypes[random.Next(worldTypes.Count)],
                    tags = allTags.OrderBy(x => random.Next()).Take(random.Next(1, 4)).ToList()
                });
            }

            return worlds;
        }
        
        /// <summary>
        /// A third copy of the same ten-world generator. Items come back in generation order rather
        /// than sorted by any date.
        /// </summary>
        public List<TypesFake.WorldTemplate> GetPlayerWorldRecently(int playerId, int page = 1)
        {
            // A new Random per call, so repeated calls return different worlds.
            var random = new Random();
            var worlds = new List<TypesFake.WorldTemplate>();
            var worldTypes = new List<string>
            {
                "Social", "Adventure", "RPG", "Simulation", "Strategy"
            };

            var allTags = new List<string>
            {
                "Multiplayer", "OpenWorld", "Coop", "Competitive", "Casual"
            };

            // Ten items, named World 1 to World 10 each time.
            for (int i = 0; i < 10; i++)
            {
                worlds.Add(new TypesFake.WorldTemplate
                {
                    id = Guid.NewGuid().ToString(),
                    actived = true,
                    createdAt = DateTime.UtcNow.AddDays(-random.Next(1, 365)),
                    updatedAt = DateTime.UtcNow.AddDays(-random.Next(1, 30)),
                    description = $"Description for world {i + 1}",
                    fileUrl = $"https://example.com/worlds/{i + 1}.zip",
                    thumbnailUrl = $"https://picsum.photos/id/{i + 100}/300/300",
                    limitUser = random.Next(10, 100),
                    name = $"World {i + 1}",
                    ownerId = random.Next(1, 1000),
                    projectId = random.Next(1, 500),
                    worldType = worldTypes[random.Next(worldTypes.Count)],
                    tags = allTags.OrderBy(x => random.Next()).Take(random.Next(1, 4)).ToList()
                });
            }

            return worlds;
        }

        /// <summary>
        /// Builds ten AvatarVersionsResponse items with fresh GUID ids and owner ids on each call.
        /// This is a different type from the parsed Avatar lists, and the items share no ids with
        /// them.
        /// </summary>
        public List<AvatarVersionsResponse> GetPlayerAvatarCreated(int playerId, int page = 1)
        {
            var response = new List<AvatarVersionsResponse>();
            // A new Random per call, so repeated calls return different items.
            Random random = new Random();
            for (int i = 0; i < 10; i++)
            {
                // createdAt and updatedAt are each drawn from 1 to 364 days back, independently,
                // so updatedAt can fall before createdAt.
                DateTime createdAt = DateTime.UtcNow.AddDays(-random.Next(1, 365));
                DateTime updatedAt = DateTime.UtcNow.AddDays(-random.Next(1, 365));

                // likedCount is a double in [0, 1000), and the numbers in name and description run
                // 0 to 99 and 0 to 999. extendInfo is an anonymous object with one value property;
                // outside this method it can be read only through reflection, dynamic or
                // serialization. public is written @public because it is a C# keyword.
                var item = new AvatarVersionsResponse
                {
                    createdAt = createdAt,
                    updatedAt = updatedAt,
                    description = $"Description {random.Next(1000)}",
                    extendInfo = new { value = $"Value{random.Next(100)}" },
                    gender = "male",
                    id = Guid.NewGuid().ToString(),
                    likedCount = random.NextDouble() * 1000,
                    name = $"AvatarName{random.Next(100)}",
                    ownerId = Guid.NewGuid().ToString(),
                    @public = random.Next(2) == 0, // true or false
                    region = "asia",
                    selectedCount = 0,
                    source = "GeneratedRandom",
                    styles = new List<string>(),
                    tags = new List<string>(),
                    types = new List<string>()
                };

                response.Add(item);
            }

            // Ten items every time, in generation order.
            return response;
        }
        /// <summary>
        /// Generates items exactly as GetPlayerAvatarCreated does, returning its own ten random
        /// items.
        /// </summary>
        public List<AvatarVersionsResponse> GetPlayerAvatarRecently(int playerId, int page = 1)
        {
            var response = new List<AvatarVersionsResponse>();
            // Uses an independent Random, so this list shares no items with the created list.
            Random random = new Random();
            for (int i = 0; i < 10; i++)
            {
                // The two dates are again drawn independently.
                DateTime createdAt = DateTime.UtcNow.AddDays(-random.Next(1, 365));
                DateTime updatedAt = DateTime.UtcNow.AddDays(-random.Next(1, 365));

                // Uses the same field ranges as GetPlayerAvatarCreated: gender is always "male",
                // region is "asia", and selectedCount is zero.
                var item = new AvatarVersionsResponse
                {
                    createdAt = createdAt,
                    updatedAt = updatedAt,
                    description = $"Description {random.Next(1000)}",
                    extendInfo = new { value = $"Value{random.Next(100)}" },
                    gender = "male",
                    id = Guid.NewGuid().ToString(),
                    likedCount = random.NextDouble() * 1000,
                    name = $"AvatarName{random.Next(100)}",
                    ownerId = Guid.NewGuid().ToString(),
                    @public = random.Next(2) == 0, // true or false
                    region = "asia",
                    selectedCount = 0,
                    source = "GeneratedRandom",
                    styles = new List<string>(),
                    tags = new List<string>(),
                    types = new List<string>()
                };

                response.Add(item);
            }

            return response;
        }
        /// <summary>
        /// A third instance of the same avatar-version generator, producing another unrelated
        /// random set.
        /// </summary>
        public List<AvatarVersionsResponse> GetPlayerAvatarFavourites(int playerId, int page = 1)
        {
            var response = new List<AvatarVersionsResponse>();
            // Uses its own Random per call.
            Random random = new Random();
            for (int i = 0; i < 10; i++)
            {
                // The two dates are drawn independently.
                DateTime createdAt = DateTime.UtcNow.AddDays(-random.Next(1, 365));
                DateTime updatedAt = DateTime.UtcNow.AddDays(-random.Next(1, 365));

                // Uses the same constant gender, region and source as the other avatar-version
                // lists.
                var item = new AvatarVersionsResponse
                {
                    createdAt = createdAt,
                    updatedAt = updatedAt,
                    description = $"Description {random.Next(1000)}",
                    extendInfo = new { value = $"Value{random.Next(100)}" },
                    gender = "male",
                    id = Guid.NewGuid().ToString(),
                    likedCount = random.NextDouble() * 1000,
                    name = $"AvatarName{random.Next(100)}",
                    ownerId = Guid.NewGuid().ToString(),
                    @public = random.Next(2) == 0, // true or false
                    region = "asia",
                    selectedCount = 0,
                    source = "GeneratedRandom",
                    styles = new List<string>(),
                    tags = new List<string>(),
                    types = new List<string>()
                };

                response.Add(item);
            }

            return response;
        }



        /// <summary>
        /// Builds ten random profiles per call. user_id is drawn from 0 to 999 with no uniqueness
        /// check, so two entries in one list can share an id. Names and nick names use numbers 0 to
        /// 99 and so repeat even more often.
        /// </summary>
        public List<PlayerProfileData> GetMyFriendsActive()
        {
            var response = new List<PlayerProfileData>();
            // Creates a new Random per call, so the friends differ each time.
            Random random = new Random();
            for (int i = 0; i < 10; i++)
            {
                DateTime createdAt = DateTime.UtcNow.AddDays(-random.Next(1, 365));
                DateTime updatedAt = DateTime.UtcNow.AddDays(-random.Next(1, 365));

                // All flags are constant: online and is_friend are true, and is_block is false.
                var item = new PlayerProfileData
                {
                    user_id = random.Next(1000),
                    name = $"Player {random.Next(100)}",
                    bio = $"",
                    vr_world_id = "https://api.readyplayer.me/v1/avatars/686751020f4138f8fbc78154.png?size=300",
                    avatar_id = 1,
                    nick_name = $"Nick Name {random.Next(100)}",
                    thumbnail = "https://api.readyplayer.me/v1/avatars/686751020f4138f8fbc78154.png",
                    block_users = new List<string>(),
                    avatar_favorites = new List<string>(),
                    favorites = new List<string>(),
                    interests = new List<string>(),
                    online = true,
                    display_mode = "private",
                    region = "asia",
                    nation = "vietnam",
                    likes = 0,
                    friends = 0,
                    groups = 0,
                    created_at = "2025-08-16 08:15:36",
                    is_friend = true,
                    is_block = false
                };

                response.Add(item);
            }

            return response;
        }

        /// <summary>
        /// Uses the same generator and constants as GetMyFriendsActive, except that vr_world_id is
        /// empty.
        /// </summary>
        public List<PlayerProfileData> GetMyFriends()
        {
            var response = new List<PlayerProfileData>();
            // Creates a new Random per call.
            Random random = new Random();
            for (int i = 0; i < 10; i++)
            {
                DateTime createdAt = DateTime.UtcNow.AddDays(-random.Next(1, 365));
                DateTime updatedAt = DateTime.UtcNow.AddDays(-random.Next(1, 365));
                // Each profile carries the shared thumbnail URL and the constant flags.
                var item = new PlayerProfileData
                {
                    user_id = random.Next(1000),
                    name = $"Player {random.Next(100)}",
                    bio = $"",
                    vr_world_id = $"",
                    avatar_id = 1,
                    nick_name = $"Nick Name {random.Next(100)}",
                    thumbnail = "https://api.readyplayer.me/v1/avatars/686751020f4138f8fbc78154.png",
                    block_users = new List<string>(),
                    avatar_favorites = new List<string>(),
                    favorites = new List<string>(),
                    interests = new List<string>(),
                    online = true,
                    display_mode = "private",
                    region = "asia",
                    nation = "vietnam",
                    likes = 0,
                    friends = 0,
                    groups = 0,
                    created_at = "2025-08-16 08:15:36",
                    is_friend = true,
                    is_block = false
                };

                response.Add(item);
            }

            return response;
        }
        /// <summary>
        /// Builds the same ten-profile shape as GetMyFriends, with is_friend still true on every
        /// item.
        /// </summary>
        public List<PlayerProfileData> GetMyFriendsRequest()
        {
            var response = new List<PlayerProfileData>();
            // Creates a new Random per call.
            Random random = new Random();
            for (int i = 0; i < 10; i++)
            {
                DateTime createdAt = DateTime.UtcNow.AddDays(-random.Next(1, 365));
                DateTime updatedAt = DateTime.UtcNow.AddDays(-random.Next(1, 365));
                // The fields match GetMyFriends, so only the random numbers distinguish requests
                // from friends.
                var item = new PlayerProfileData
                {
                    user_id = random.Next(1000),
                    name = $"Player {random.Next(100)}",
                    bio = $"",
                    vr_world_id = $"",
                    avatar_id = 1,
                    nick_name = $"Nick Name {random.Next(100)}",
                    thumbnail = "https://api.readyplayer.me/v1/avatars/686751020f4138f8fbc78154.png",
                    block_users = new List<string>(),
                    avatar_favorites = new List<string>(),
                    favorites = new List<string>(),
                    interests = new List<string>(),
                    online = true,
                    display_mode = "private",
                    region = "asia",
                    nation = "vietnam",
                    likes = 0,
                    friends = 0,
                    groups = 0,
                    created_at = "2025-08-16 08:15:36",
                    is_friend = true,
                    is_block = false
                };

                response.Add(item);
            }

            return response;
        }
        /// <summary>
        /// The only friend list whose items have is_block set to true; is_friend stays true
        /// alongside it.
        /// </summary>
        public List<PlayerProfileData> GetMyFriendsBlocked()
        {
            var response = new List<PlayerProfileData>();
            // Creates a new Random per call.
            Random random = new Random();
            for (int i = 0; i < 10; i++)
            {
                DateTime createdAt = DateTime.UtcNow.AddDays(-random.Next(1, 365));
                DateTime updatedAt = DateTime.UtcNow.AddDays(-random.Next(1, 365));
                // The fields match GetMyFriendsActive apart from the is_block flag.
                var item = new PlayerProfileData
                {
                    user_id = random.Next(1000),
                    name = $"Player {random.Next(100)}",
                    bio = $"",
                    vr_world_id = "https://api.readyplayer.me/v1/avatars/686751020f4138f8fbc78154.png?size=300",
                    avatar_id = 1,
                    nick_name = $"Nick Name {random.Next(100)}",
                    thumbnail = "https://api.readyplayer.me/v1/avatars/686751020f4138f8fbc78154.png",
                    block_users = new List<string>(),
                    avatar_favorites = new List<string>(),
                    favorites = new List<string>(),
                    interests = new List<string>(),
                    online = true,
                    display_mode = "private",
                    region = "asia",
                    nation = "vietnam",
                    likes = 0,
                    friends = 0,
                    groups = 0,
                    created_at = "2025-08-16 08:15:36",
                    is_friend = true,
                    is_block = true
                };

                response.Add(item);
            }

            return response;
        }


        /// <summary>
        /// Returns ten random profiles for a player. Unlike the my-friends lists, which carry a
        /// thumbnail URL, these have an empty thumbnail and an empty vr_world_id.
        /// </summary>
        public List<PlayerProfileData> GetPlayerFriendsActive(int playerId, int page = 1)
        {
            var response = new List<PlayerProfileData>();
            // Creates a new Random per call, so each page request returns different profiles.
            Random random = new Random();
            for (int i = 0; i < 10; i++)
            {
                DateTime createdAt = DateTime.UtcNow.AddDays(-random.Next(1, 365));
                DateTime updatedAt = DateTime.UtcNow.AddDays(-random.Next(1, 365));
                // user_id can repeat within the list, just as in the other friend generators.
                var item = new PlayerProfileData
                {
                    user_id = random.Next(1000),
                    name = $"Player {random.Next(100)}",
                    bio = $"",
                    vr_world_id = $"",
                    avatar_id = 1,
                    nick_name = $"Nick Name {random.Next(100)}",
                    thumbnail = $"",
                    block_users = new List<string>(),
                    avatar_favorites = new List<string>(),
                    favorites = new List<string>(),
                    interests = new List<string>(),
                    online = true,
                    display_mode = "private",
                    region = "asia",
                    nation = "vietnam",
                    likes = 0,
                    friends = 0,
                    groups = 0,
                    created_at = "2025-08-16 08:15:36",
                    is_friend = true,
                    is_block = false
                };

                response.Add(item);
            }
            return response;
        }
        /// <summary>
        /// Uses the same generator as GetPlayerFriendsActive, and each call returns an independent
        /// random set.
        /// </summary>
        public List<PlayerProfileData> GetPlayerFriends(int playerId, int page = 1)
        {
            var response = new List<PlayerProfileData>();
            // Creates a new Random per call.
            Random random = new Random();
            for (int i = 0; i < 10; i++)
            {
                DateTime createdAt = DateTime.UtcNow.AddDays(-random.Next(1, 365));
                DateTime updatedAt = DateTime.UtcNow.AddDays(-random.Next(1, 365));
                // The field values match GetPlayerFriendsActive exactly: empty thumbnail, constant
                // flags and a 0 to 999 user_id.
                var item = new PlayerProfileData
                {
                    user_id = random.Next(1000),
                    name = $"Player {random.Next(100)}",
                    bio = $"",
                    vr_world_id = $"",
                    avatar_id = 1,
                    nick_name = $"Nick Name {random.Next(100)}",
                    thumbnail = $"",
                    block_users = new List<string>(),
                    avatar_favorites = new List<string>(),
                    favorites = new List<string>(),
                    interests = new List<string>(),
                    online = true,
                    display_mode = "private",
                    region = "asia",
                    nation = "vietnam",
                    likes = 0,
                    friends = 0,
                    groups = 0,
                    created_at = "2025-08-16 08:15:36",
                    is_friend = true,
                    is_block = false
                };

                response.Add(item);
            }

            return response;
        }
    }
}
