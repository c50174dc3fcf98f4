// Stand-in for the platform's backend: the profile service under /profile-api (own profile, by id, search, block status).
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
        private const string ProfileApi = "/profile-api";

        private string NickName(string userId) => (string)Store.Profiles.GetValueOrDefault(userId ?? "")?["nick_name"] ?? userId;

        /// <summary>A profile as the viewer sees it: counts and the viewer's relation to it filled in.</summary>
        private JsonObject ProfileJson(string userId, string viewerId)
        {
            if (!Store.Profiles.TryGetValue(userId, out var profile)) return null;
            var copy = (JsonObject)profile.DeepClone();
            bool isFriend = viewerId != null && Store.AreFriends(viewerId, userId);
            var pending = Store.FriendInvites.FirstOrDefault(i => i.Status == "pending" &&
                ((i.SenderId == viewerId && i.ReceiverId == userId) || (i.SenderId == userId && i.ReceiverId == viewerId)));
            string requestStatus = pending == null ? null : pending.SenderId == viewerId ? "SENT" : "PENDING";
            copy["is_friend"] = isFriend;
            copy["is_blocked"] = viewerId != null && Store.Blocks.Contains(viewerId + "|" + userId);
            copy["friend_count"] = Store.Friendships.Count(f => f.Split('|').Contains(userId));
            copy["follower_count"] = Store.Follows.Count(f => f.EndsWith("|" + userId, StringComparison.Ordinal));
            copy["following_count"] = Store.Follows.Count(f => f.StartsWith(userId + "|", StringComparison.Ordinal));
            copy["request_status"] = requestStatus;
            copy["relation_status"] = new JsonObject
            {
                ["is_friend"] = isFriend,
                ["is_following"] = viewerId != null && Store.Follows.Contains(viewerId + "|" + userId),
                ["is_followed_by"] = viewerId != null && Store.Follows.Contains(userId + "|" + viewerId),
                ["is_blocked"] = viewerId != null && Store.Blocks.Contains(viewerId + "|" + userId),
                ["is_blocked_by"] = viewerId != null && Store.Blocks.Contains(userId + "|" + viewerId),
                ["request_status"] = requestStatus
            };
            return copy;
        }

        private void MapProfiles()
        {
            _app.MapGet(ProfileApi + "/profile", (HttpContext ctx) =>
            {
                var userId = UserOf(ctx);
                if (userId == null) return Error(401, "Unauthorized");
                lock (Store.Lock)
                {
                    var profile = ProfileJson(userId, userId);
                    return profile == null ? Error(404, "Profile not found") : Ok(profile);
                }
            });
            _app.MapPost(ProfileApi + "/profile", async (HttpContext ctx) =>
            {
                var userId = UserOf(ctx);
                if (userId == null) return Error(401, "Unauthorized");
                var body = await BodyAsync(ctx);
                if (string.IsNullOrWhiteSpace((string)body["nick_name"])) return Error(400, "nick_name is required");
                lock (Store.Lock)
                {
                    if (Store.Profiles.ContainsKey(userId)) return Error(409, "Profile already exists");
                    body["user_id"] = userId;
                    body["created_at"] = Now();
                    body["updated_at"] = Now();
                    body["version"] = 1;
                    Store.Profiles[userId] = body;
                    return Ok(ProfileJson(userId, userId));
                }
            });
            _app.MapPut(ProfileApi + "/profile", async (HttpContext ctx) =>
            {
                var userId = UserOf(ctx);
                if (userId == null) return Error(401, "Unauthorized");
                var body = await BodyAsync(ctx);
                lock (Store.Lock)
                {
                    if (!Store.Profiles.TryGetValue(userId, out var profile)) return Error(404, "Profile not found");
                    // Only fields that were sent with a value change; ids and counts stay the server's.
                    foreach (var pair in body.ToList())
                    {
                        if (pair.Value == null || pair.Key == "user_id" || pair.Key.EndsWith("_count") || pair.Key.StartsWith("is_") ||
                            pair.Key == "relation_status" || pair.Key == "version" || pair.Key == "created_at") continue;
                        if (pair.Value is JsonValue value && value.TryGetValue<string>(out var text) && text == null) continue;
                        profile[pair.Key] = pair.Value.DeepClone();
                    }
                    profile["updated_at"] = Now();
                    profile["version"] = ((int?)profile["version"] ?? 1) + 1;
                    return Ok(ProfileJson(userId, userId));
                }
            });
            _app.MapGet(ProfileApi + "/profile/search", (HttpContext ctx) =>
            {
                var userId = UserOf(ctx);
                string name = ctx.Request.Query["nick_name"];
                lock (Store.Lock)
                {
                    var found = Store.Profiles.Values
                        .Where(pr => ((string)pr["nick_name"] ?? "").Contains(name ?? "", StringComparison.OrdinalIgnoreCase))
                        .Select(pr => ProfileJson((string)pr["user_id"], userId)).ToList();
                    return Ok(new JsonObject { ["items"] = new JsonArray(Page(found, ctx).Select(x => (JsonNode)x).ToArray()), ["total"] = found.Count });
                }
            });
            _app.MapGet(ProfileApi + "/profile/block-status/{id}", (HttpContext ctx, string id) =>
            {
                var userId = UserOf(ctx);
                lock (Store.Lock)
                {
                    // The block between the two, whichever of them made it: user_id blocked blocked_id.
                    var blocker = userId == null ? null : Store.Blocks.Contains(userId + "|" + id) ? userId : Store.Blocks.Contains(id + "|" + userId) ? id : null;
                    if (blocker == null) return Ok(null);
                    return Ok(new JsonObject { ["user_id"] = blocker, ["blocked_id"] = blocker == userId ? id : userId, ["region"] = Store.Region });
                }
            });
            _app.MapGet(ProfileApi + "/profile/{id}", (HttpContext ctx, string id) =>
            {
                var userId = UserOf(ctx);
                lock (Store.Lock)
                {
                    var profile = ProfileJson(id, userId);
                    return profile == null ? Error(404, "Profile not found") : Ok(profile);
                }
            });
        }
    }
}
