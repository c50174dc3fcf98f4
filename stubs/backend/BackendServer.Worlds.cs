// Stand-in for the platform's backend: the world service (lists, detail, search, playlists) under /vrworld-api.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Elrenex.Backend
{
    public sealed partial class BackendServer
    {
        private JsonObject WorldJson(JsonObject world, string userId)
        {
            var copy = (JsonObject)world.DeepClone();
            var id = (string)world["world_id"];
            copy["likes"] = Store.LikeCount("world", id);
            copy["joins"] = JoinCount(id);
            copy["is_likes"] = Store.IsLiked(userId, "world", id);
            return copy;
        }

        private int JoinCount(string worldId) => Store.JoinedWorlds.Values.Sum(list => list.Count(w => w == worldId));

        private IResult WorldList(HttpContext ctx, IEnumerable<JsonObject> worlds)
        {
            var userId = UserOf(ctx);
            lock (Store.Lock)
            {
                var all = worlds.ToList();
                return Ok(new JsonObject
                {
                    ["items"] = new JsonArray(Page(all, ctx).Select(w => (JsonNode)WorldJson(w, userId)).ToArray()),
                    ["total"] = all.Count
                });
            }
        }

        private static bool NameMatches(JsonObject world, string query) =>
            string.IsNullOrEmpty(query) || ((string)world["metadata"]?["name"] ?? "").Contains(query, StringComparison.OrdinalIgnoreCase);

        private void MapWorlds()
        {
            const string p = "/vrworld-api";
            _app.MapGet(p + "/vr/myworlds", (HttpContext ctx) =>
            {
                var userId = UserOf(ctx);
                if (userId == null) return Error(401, "Unauthorized");
                return WorldList(ctx, Store.Worlds.Where(w => (string)w["owner_id"] == userId));
            });
            _app.MapGet(p + "/vrworlds/worlds/{userId}", (HttpContext ctx, string userId) =>
                WorldList(ctx, Store.Worlds.Where(w => (string)w["owner_id"] == userId)));
            _app.MapGet(p + "/vrworlds/recommend", (HttpContext ctx) => WorldList(ctx, Store.Worlds));
            _app.MapGet(p + "/vrworlds/recent", (HttpContext ctx) =>
            {
                var userId = UserOf(ctx);
                var recent = Store.JoinedWorlds.GetValueOrDefault(userId ?? "") ?? new List<string>();
                return WorldList(ctx, Enumerable.Reverse(recent).Distinct().Select(Store.FindWorld).Where(w => w != null));
            });
            _app.MapGet(p + "/vrworlds/trendding", (HttpContext ctx) =>
                WorldList(ctx, Store.Worlds.OrderByDescending(w => Store.LikeCount("world", (string)w["world_id"]))));
            _app.MapGet(p + "/vrworlds/populate", (HttpContext ctx) =>
                WorldList(ctx, Store.Worlds.OrderByDescending(w => JoinCount((string)w["world_id"]))));
            _app.MapGet(p + "/vrworlds/search", (HttpContext ctx) =>
                WorldList(ctx, Store.Worlds.Where(w => NameMatches(w, ctx.Request.Query["query"]))));
            _app.MapGet(p + "/vr/search", (HttpContext ctx) =>
                WorldList(ctx, Store.Worlds.Where(w => NameMatches(w, ctx.Request.Query["query"]))));
            _app.MapGet(p + "/vr/world/{id}", (HttpContext ctx, string id) =>
            {
                var userId = UserOf(ctx);
                if (userId == null) return Error(401, "Unauthorized");
                lock (Store.Lock)
                {
                    var world = Store.FindWorld(id);
                    return world == null ? Error(404, $"World {id} not found") : Ok(WorldJson(world, userId));
                }
            });
            // The dedicated server's route: no user, a server token in X-Unity-Token instead.
            _app.MapGet(p + "/vr/public/world/{id}", (HttpContext ctx, string id) =>
            {
                string unityToken = ctx.Request.Headers["X-Unity-Token"];
                if (string.IsNullOrEmpty(unityToken) || (Store.UnityToken != null && unityToken != Store.UnityToken))
                    return Error(401, "Unauthorized");
                lock (Store.Lock)
                {
                    var world = Store.FindWorld(id);
                    return world == null ? Error(404, $"World {id} not found") : Ok(WorldJson(world, null));
                }
            });
            _app.MapGet(p + "/vrworlds/{worldId}/playlists", (string worldId) =>
            {
                lock (Store.Lock) return Ok(Store.Playlists[worldId]?.DeepClone() ?? new JsonArray());
            });
            // The dedicated server reads a world's playlists through the public route (PlaylistDataStorage).
            _app.MapGet(p + "/vr/public/world/{worldId}/playlists", (string worldId) =>
            {
                lock (Store.Lock) return Ok(Store.Playlists[worldId]?.DeepClone() ?? new JsonArray());
            });
        }
    }
}
