// Stand-in for the platform's backend: likes, avatar and world stats and feeds, world invitations under /profile-api/interaction.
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
        private JsonObject AvatarStats(JsonObject avatar, string userId)
        {
            var id = (string)avatar["id"];
            return new JsonObject
            {
                ["avatar_id"] = id, ["name"] = (string)avatar["name"],
                ["thumbnail"] = (string)avatar["versions"]?[0]?["thumbnailUrl"],
                ["is_liked"] = Store.IsLiked(userId, "avatar", id), ["total_likes"] = Store.LikeCount("avatar", id),
                ["unique_users_count"] = Store.SelectedAvatars.Count(s => s.Value.Contains(id)),
                ["current_users_count"] = Store.SelectedAvatars.Count(s => s.Value.Count > 0 && s.Value[0] == id),
                ["total_equips_count"] = Store.SelectedAvatars.Count(s => s.Value.Contains(id))
            };
        }

        private JsonObject WorldStats(JsonObject world, string userId)
        {
            var id = (string)world["world_id"];
            return new JsonObject
            {
                ["world_id"] = id, ["name"] = (string)world["metadata"]?["name"], ["thumbnail"] = (string)world["thumbnail"],
                ["is_liked"] = Store.IsLiked(userId, "world", id), ["total_likes"] = Store.LikeCount("world", id),
                ["total_joined"] = JoinCount(id), ["total_playtime"] = 0,
                ["total_invited"] = Store.WorldInvites.Values.Count(i => i.WorldId == id)
            };
        }

        private IEnumerable<string> LikedIds(string userId, string type) =>
            Store.Likes.Where(l => l.Key.StartsWith($"{userId}|{type}|", StringComparison.Ordinal))
                .OrderByDescending(l => l.Value).Select(l => l.Key.Split('|')[2]);

        private static IResult Paged(IEnumerable<JsonObject> items, HttpContext ctx)
        {
            var all = items.ToList();
            int limit = Query(ctx, "limit", 0);
            int offset = int.TryParse(ctx.Request.Query["cursor"], out var c) ? c : Query(ctx, "offset", 0);
            var page = all.Skip(offset).Take(limit > 0 ? limit : int.MaxValue).ToList();
            bool more = offset + page.Count < all.Count;
            return Ok(new JsonObject
            {
                ["data"] = new JsonArray(page.Select(x => (JsonNode)x).ToArray()),
                ["next_cursor"] = more ? (offset + page.Count).ToString() : null, ["has_more"] = more
            });
        }

        private void MapInteractions()
        {
            const string i = ProfileApi + "/interaction";
            _app.MapPost(i + "/likes", async (HttpContext ctx) => { return await LikeAsync(ctx, true); });
            _app.MapDelete(i + "/likes", async (HttpContext ctx) => { return await LikeAsync(ctx, false); });
            _app.MapGet(i + "/likes/status", (HttpContext ctx) =>
            {
                var me = UserOf(ctx);
                string type = ctx.Request.Query["entity_type"], id = ctx.Request.Query["entity_id"];
                lock (Store.Lock) return Ok(new JsonObject { ["entity_id"] = id, ["is_liked"] = Store.IsLiked(me, type, id) });
            });
            _app.MapPost(i + "/likes/batch-status", async (HttpContext ctx) =>
            {
                var body = await BodyAsync(ctx);
                var me = (string)body["user_id"] ?? UserOf(ctx);
                var type = (string)body["entity_type"];
                lock (Store.Lock)
                    return Ok(new JsonArray(((body["entity_ids"] as JsonArray) ?? new JsonArray()).Select(x => (string)x)
                        .Select(id => (JsonNode)new JsonObject { ["entity_id"] = id, ["is_liked"] = Store.IsLiked(me, type, id) }).ToArray()));
            });
            _app.MapGet(i + "/likes/{type}/{id}/count", (string type, string id) =>
            {
                lock (Store.Lock) return Ok(new JsonObject { ["entity_type"] = type, ["entity_id"] = id, ["total_likes"] = Store.LikeCount(type, id) });
            });
            _app.MapGet(i + "/likes/{type}/{id}", (HttpContext ctx, string type, string id) =>
            {
                lock (Store.Lock)
                {
                    var items = Store.Likes.Where(l => l.Key.EndsWith($"|{type}|{id}", StringComparison.Ordinal)).Select(l =>
                    {
                        var user = l.Key.Split('|')[0];
                        return (JsonNode)new JsonObject
                        {
                            ["user_id"] = user, ["entity_type"] = type, ["entity_id"] = id, ["liked_at"] = l.Value.ToString("o"),
                            ["region"] = Store.Region, ["nick_name"] = NickName(user), ["thumbnail"] = (string)Store.Profiles.GetValueOrDefault(user)?["thumbnail"]
                        };
                    }).ToList();
                    return Ok(new JsonObject { ["Items"] = new JsonArray(items.ToArray()), ["HasMore"] = false, ["Total"] = items.Count });
                }
            });
            _app.MapPost(i + "/avatars/batch-status", async (HttpContext ctx) =>
            {
                var body = await BodyAsync(ctx);
                var me = (string)body["user_id"] ?? UserOf(ctx);
                lock (Store.Lock)
                    return Ok(new JsonArray(((body["entity_ids"] as JsonArray) ?? new JsonArray()).Select(x => Store.FindAvatar((string)x))
                        .Where(a => a != null).Select(a => (JsonNode)AvatarStats(a, me)).ToArray()));
            });
            _app.MapGet(i + "/avatars/stats", (HttpContext ctx) =>
            {
                lock (Store.Lock)
                {
                    var avatar = Store.FindAvatar(ctx.Request.Query["avatarId"]);
                    return avatar == null ? Error(404, "Avatar not found") : Ok(AvatarStats(avatar, UserOf(ctx)));
                }
            });
            _app.MapGet(i + "/avatars/likes", (HttpContext ctx) =>
            {
                // The user's liked avatars: another user's when userId is given, else the caller's own.
                var me = UserOf(ctx);
                string user = ctx.Request.Query["userId"];
                lock (Store.Lock) return Paged(LikedIds(string.IsNullOrEmpty(user) ? me : user, "avatar").Select(Store.FindAvatar).Where(a => a != null).Select(a => AvatarStats(a, me)), ctx);
            });
            IResult AvatarFeed(HttpContext ctx, Func<IEnumerable<JsonObject>, string, IEnumerable<JsonObject>> order)
            {
                var me = UserOf(ctx);
                lock (Store.Lock)
                    return Ok(new JsonObject { ["data"] = new JsonArray(Page(order(Store.Avatars, me), ctx).Select(a => (JsonNode)AvatarStats(a, me)).ToArray()) });
            }
            _app.MapGet(i + "/avatars/recent", (HttpContext ctx) => AvatarFeed(ctx, (all, me) => RecentSelected(me)));
            _app.MapGet(i + "/avatars/trending", (HttpContext ctx) => AvatarFeed(ctx, (all, me) => all.OrderByDescending(a => Store.LikeCount("avatar", (string)a["id"]))));
            _app.MapGet(i + "/avatars/popular", (HttpContext ctx) => AvatarFeed(ctx, (all, me) => all.OrderByDescending(a => Store.SelectedAvatars.Count(s => s.Value.Contains((string)a["id"])))));

            _app.MapGet(i + "/world/stats", (HttpContext ctx) =>
            {
                lock (Store.Lock)
                {
                    var world = Store.FindWorld(ctx.Request.Query["worldId"]);
                    return world == null ? Error(404, "World not found") : Ok(WorldStats(world, UserOf(ctx)));
                }
            });
            _app.MapPost(i + "/world/bacth-stats", async (HttpContext ctx) =>
            {
                var body = await BodyAsync(ctx);
                var me = (string)body["user_id"] ?? UserOf(ctx);
                lock (Store.Lock)
                    return Ok(new JsonArray(((body["entity_ids"] as JsonArray) ?? new JsonArray()).Select(x => Store.FindWorld((string)x))
                        .Where(w => w != null).Select(w => (JsonNode)WorldStats(w, me)).ToArray()));
            });
            _app.MapGet(i + "/world/likes", (HttpContext ctx) =>
            {
                var me = UserOf(ctx);
                string user = ctx.Request.Query["userId"];
                lock (Store.Lock)
                    return Paged(LikedIds(string.IsNullOrEmpty(user) ? me : user, "world").Select(Store.FindWorld).Where(w => w != null).Select(w => WorldStats(w, me)), ctx);
            });
            IResult WorldFeed(HttpContext ctx, Func<string, IEnumerable<JsonObject>> select)
            {
                var me = UserOf(ctx);
                string user = ctx.Request.Query["userId"];
                lock (Store.Lock)
                    return Ok(new JsonObject
                    {
                        ["data"] = new JsonArray(Page(select(string.IsNullOrEmpty(user) ? me : user), ctx).Select(w => (JsonNode)WorldStats(w, me)).ToArray())
                    });
            }
            _app.MapGet(i + "/world/trending", (HttpContext ctx) => WorldFeed(ctx, u => Store.Worlds.OrderByDescending(w => Store.LikeCount("world", (string)w["world_id"]))));
            _app.MapGet(i + "/world/popular", (HttpContext ctx) => WorldFeed(ctx, u =>
                string.IsNullOrEmpty(ctx.Request.Query["userId"]) ? Store.Worlds.OrderByDescending(w => JoinCount((string)w["world_id"]))
                    : Store.Worlds.Where(w => (string)w["owner_id"] == u).OrderByDescending(w => JoinCount((string)w["world_id"]))));
            _app.MapGet(i + "/world/recent", (HttpContext ctx) => WorldFeed(ctx, u =>
                Enumerable.Reverse(Store.JoinedWorlds.GetValueOrDefault(u ?? "") ?? new List<string>()).Distinct().Select(Store.FindWorld).Where(w => w != null)));

            _app.MapPost(i + "/world/invite-join", async (HttpContext ctx) => { return await InviteToWorldAsync(ctx, "world.invite.join"); });
            _app.MapPost(i + "/world/invite-experience", async (HttpContext ctx) => { return await InviteToWorldAsync(ctx, "world.invite.sent"); });
            _app.MapPut(i + "/world/invitations/{id}/accept", (HttpContext ctx, string id) => AnswerWorldInvite(ctx, id, "accepted"));
            _app.MapDelete(i + "/world/invitations/{id}/reject", (HttpContext ctx, string id) => AnswerWorldInvite(ctx, id, "rejected"));
        }

        private async System.Threading.Tasks.Task<IResult> LikeAsync(HttpContext ctx, bool like)
        {
            var me = UserOf(ctx);
            if (me == null) return Error(401, "Unauthorized");
            var body = await BodyAsync(ctx);
            var type = (string)body["entity_type"];
            var id = (string)body["entity_id"];
            lock (Store.Lock)
            {
                bool exists = type == "avatar" ? Store.FindAvatar(id) != null : type == "world" ? Store.FindWorld(id) != null : false;
                if (!exists) return Error(404, $"Unknown {type} {id}");
                var key = $"{me}|{type}|{id}";
                if (like && !Store.Likes.TryAdd(key, DateTime.UtcNow)) return Error(409, "Already liked");
                if (!like && !Store.Likes.Remove(key)) return Error(404, "Not liked");
                return Ok(new JsonObject { ["user_id"] = me, ["entity_type"] = type, ["entity_id"] = id, ["liked_at"] = Now(), ["region"] = Store.Region });
            }
        }

        private async System.Threading.Tasks.Task<IResult> InviteToWorldAsync(HttpContext ctx, string actionType)
        {
            var me = UserOf(ctx);
            if (me == null) return Error(401, "Unauthorized");
            var body = await BodyAsync(ctx);
            var to = (string)body["userId"];
            var session = (string)body["world_name"];
            var worldId = (string)body["world_id"] ?? (session?.Split('_')[0]);
            var worldName = (string)body["world_display_name"];
            lock (Store.Lock)
            {
                if (to == null || !Store.Users.ContainsKey(to)) return Error(400, "Unknown user");
                if (Store.FindWorld(worldId) == null) return Error(404, $"World {worldId} not found");
                var invite = new BackendStore.WorldInvite { Id = NewId("winv-"), SenderId = me, ReceiverId = to, WorldId = worldId, SessionName = session, WorldName = worldName, Status = "pending" };
                Store.WorldInvites[invite.Id] = invite;
                Notify(to, me, actionType, "world", "world", worldId, invite.Id, $"{NickName(me)} invited you to {worldName}",
                    new JsonObject { ["worldId"] = worldId, ["session"] = session, ["worldName"] = worldName });
                return Ok(new JsonObject { ["invitation_id"] = invite.Id });
            }
        }

        /// <summary>Accepting twice is an HTTP 500 with status "error"; rejecting twice is status "error" with code 200.</summary>
        private IResult AnswerWorldInvite(HttpContext ctx, string id, string answer)
        {
            var me = UserOf(ctx);
            lock (Store.Lock)
            {
                if (!Store.WorldInvites.TryGetValue(id, out var invite) || invite.ReceiverId != me) return Error(404, "Invitation not found");
                if (invite.Status != "pending") return answer == "accepted" ? Error(500, $"Invitation already {invite.Status}") : Error(200, $"Invitation already {invite.Status}", 200);
                invite.Status = answer;
                foreach (var n in Store.Notifications.Where(n => (string)n["invitationId"] == id)) n["actionStatus"] = answer;
                return Ok(new JsonObject { ["invitation_id"] = id, ["world_id"] = invite.WorldId, ["session_name"] = invite.SessionName, ["status"] = answer });
            }
        }
    }
}
