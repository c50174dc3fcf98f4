// Stand-in for the platform's backend: friends, invitations, blocks and follows under /profile-api/friends.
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
        private IEnumerable<string> FriendsOf(string userId) =>
            Store.Friendships.Select(f => f.Split('|')).Where(p => p.Contains(userId)).Select(p => p[0] == userId ? p[1] : p[0]);

        private IResult ProfileList(HttpContext ctx, IEnumerable<string> userIds, string viewerId, Action<JsonObject> extra = null)
        {
            var all = userIds.Select(id => ProfileJson(id, viewerId) ?? new JsonObject { ["user_id"] = id }).ToList();
            foreach (var item in all) extra?.Invoke(item);
            return Ok(new JsonObject { ["items"] = new JsonArray(Page(all, ctx).Select(x => (JsonNode)x).ToArray()), ["total"] = all.Count });
        }

        private void MapFriends()
        {
            const string f = ProfileApi + "/friends";
            _app.MapGet(f, (HttpContext ctx) =>
            {
                var me = UserOf(ctx);
                if (me == null) return Error(401, "Unauthorized");
                lock (Store.Lock) return ProfileList(ctx, FriendsOf(me), me);
            });
            _app.MapGet(f + "/user/{userId}", (HttpContext ctx, string userId) =>
            {
                var me = UserOf(ctx);
                lock (Store.Lock)
                    return ProfileList(ctx, FriendsOf(userId), me, item =>
                    {
                        item["status"] = (bool?)item["online"] == true ? "online" : "offline";
                        item["friend_status"] = "friend";
                    });
            });
            _app.MapPost(f + "/invite", async (HttpContext ctx) =>
            {
                var me = UserOf(ctx);
                if (me == null) return Error(401, "Unauthorized");
                var friendId = (string)(await BodyAsync(ctx))["friendId"];
                lock (Store.Lock)
                {
                    if (friendId == null || friendId == me || !Store.Users.ContainsKey(friendId)) return Error(400, "Unknown user");
                    if (Store.AreFriends(me, friendId)) return Error(409, "Already friends");
                    if (Store.Blocks.Contains(friendId + "|" + me) || Store.Blocks.Contains(me + "|" + friendId)) return Error(403, "Blocked");
                    if (Store.FriendInvites.Any(i => i.Status == "pending" && i.SenderId == me && i.ReceiverId == friendId))
                        return Error(409, "Already invited");
                    var invite = new BackendStore.FriendInvite { Id = NewId("inv-"), SenderId = me, ReceiverId = friendId, Status = "pending", CreatedAt = Now() };
                    Store.FriendInvites.Add(invite);
                    Notify(friendId, me, "friend.requested", "social", "friend", me, invite.Id, $"{NickName(me)} sent you a friend request", null);
                    return Ok(new JsonObject { ["invite_id"] = invite.Id });
                }
            });
            _app.MapPost(f + "/invite/accept", async (HttpContext ctx) => { return await AnswerInviteAsync(ctx, "accepted"); });
            _app.MapPost(f + "/invite/reject", async (HttpContext ctx) => { return await AnswerInviteAsync(ctx, "rejected"); });
            _app.MapGet(f + "/invite/history", (HttpContext ctx) =>
            {
                var me = UserOf(ctx);
                if (me == null) return Error(401, "Unauthorized");
                string status = ctx.Request.Query["status"];
                lock (Store.Lock)
                {
                    var items = Store.FriendInvites.Where(i => i.ReceiverId == me && (string.IsNullOrEmpty(status) || i.Status == status))
                        .Select(i => (JsonNode)new JsonObject
                        {
                            ["invite_id"] = i.Id, ["sender_id"] = i.SenderId, ["receiver_id"] = i.ReceiverId, ["status"] = i.Status,
                            ["region"] = Store.Region, ["nick_name"] = NickName(i.SenderId),
                            ["thumbnail"] = (string)Store.Profiles.GetValueOrDefault(i.SenderId)?["thumbnail"], ["created_at"] = i.CreatedAt
                        }).ToList();
                    return Ok(new JsonObject { ["items"] = new JsonArray(items.ToArray()), ["total"] = items.Count });
                }
            });
            _app.MapDelete(f + "/invite/{invitationId}", (HttpContext ctx, string invitationId) =>
            {
                var me = UserOf(ctx);
                lock (Store.Lock)
                {
                    var invite = Store.FriendInvites.FirstOrDefault(i => i.Id == invitationId && i.SenderId == me);
                    if (invite == null) return Error(404, "Invitation not found");
                    if (invite.Status != "pending") return Error(409, $"Invitation already {invite.Status}");
                    invite.Status = "canceled";
                    return Ok(new JsonObject { ["message"] = "Invitation canceled" });
                }
            });
            _app.MapPost(f + "/block/{friendId}", (HttpContext ctx, string friendId) =>
            {
                var me = UserOf(ctx);
                if (me == null) return Error(401, "Unauthorized");
                lock (Store.Lock)
                {
                    if (!Store.Users.ContainsKey(friendId) || friendId == me) return Error(400, "Unknown user");
                    Store.Blocks.Add(me + "|" + friendId);
                    Store.Friendships.Remove(BackendStore.Pair(me, friendId));
                    Store.Follows.Remove(me + "|" + friendId);
                    Store.Follows.Remove(friendId + "|" + me);
                    return Ok(new JsonObject { ["blocked_id"] = friendId });
                }
            });
            _app.MapDelete(f + "/block/{friendId}", (HttpContext ctx, string friendId) =>
            {
                var me = UserOf(ctx);
                lock (Store.Lock)
                    return Store.Blocks.Remove(me + "|" + friendId) ? Ok(new JsonObject { ["unblocked_id"] = friendId }) : Error(404, "Not blocked");
            });
            _app.MapGet(f + "/block", (HttpContext ctx) =>
            {
                var me = UserOf(ctx);
                if (me == null) return Error(401, "Unauthorized");
                lock (Store.Lock)
                {
                    var items = Store.Blocks.Where(b => b.StartsWith(me + "|", StringComparison.Ordinal)).Select(b => b.Substring(me.Length + 1))
                        .Select(id => (JsonNode)new JsonObject
                        {
                            ["user_id"] = id, ["nick_name"] = NickName(id), ["thumbnail"] = (string)Store.Profiles.GetValueOrDefault(id)?["thumbnail"]
                        }).ToList();
                    return Ok(new JsonObject { ["items"] = new JsonArray(items.ToArray()), ["total"] = items.Count });
                }
            });
            _app.MapDelete(f + "/remove/{friendId}", (HttpContext ctx, string friendId) =>
            {
                var me = UserOf(ctx);
                lock (Store.Lock)
                    return Store.Friendships.Remove(BackendStore.Pair(me ?? "", friendId)) ? Ok(new JsonObject { ["removed_id"] = friendId }) : Error(404, "Not friends");
            });
            _app.MapGet(f + "/check-friendship/{userId}", (HttpContext ctx, string userId) =>
            {
                var me = UserOf(ctx);
                lock (Store.Lock) return Ok(new JsonObject { [userId] = me != null && Store.AreFriends(me, userId) });
            });
            _app.MapPost(f + "/check-friendship-bulk", async (HttpContext ctx) =>
            {
                var me = UserOf(ctx);
                var ids = (await BodyAsync(ctx))["friendIds"] as JsonArray ?? new JsonArray();
                lock (Store.Lock)
                {
                    var result = new JsonObject();
                    foreach (var id in ids.Select(i => (string)i).Where(i => !string.IsNullOrEmpty(i)).Distinct())
                        result[id] = me != null && Store.AreFriends(me, id);
                    return Ok(result);
                }
            });
            _app.MapGet(f + "/check-invited/{userId}", (HttpContext ctx, string userId) =>
            {
                var me = UserOf(ctx);
                lock (Store.Lock)
                {
                    var invite = Store.FriendInvites.FirstOrDefault(i => i.Status == "pending" && i.SenderId == me && i.ReceiverId == userId);
                    return Ok(invite == null ? null : new JsonObject { ["receiver_id"] = userId, ["sender_id"] = me, ["invitation_id"] = invite.Id });
                }
            });
            _app.MapPost(f + "/check-invited-bulk", async (HttpContext ctx) =>
            {
                var me = UserOf(ctx);
                var ids = (await BodyAsync(ctx))["receiverIds"] as JsonArray ?? new JsonArray();
                lock (Store.Lock)
                {
                    var items = Store.FriendInvites.Where(i => i.Status == "pending" && i.SenderId == me && ids.Any(x => (string)x == i.ReceiverId))
                        .Select(i => (JsonNode)new JsonObject { ["receiver_id"] = i.ReceiverId, ["invitation_id"] = i.Id });
                    return Ok(new JsonArray(items.ToArray()));
                }
            });
            _app.MapGet(f + "/check-followed/{userId}", (HttpContext ctx, string userId) =>
            {
                var me = UserOf(ctx);
                lock (Store.Lock) return Ok(new JsonObject { [userId] = Store.Follows.Contains(me + "|" + userId) });
            });
            _app.MapPost(f + "/follow/{userId}", (HttpContext ctx, string userId) =>
            {
                var me = UserOf(ctx);
                if (me == null) return Error(401, "Unauthorized");
                lock (Store.Lock)
                {
                    if (!Store.Users.ContainsKey(userId) || userId == me) return Error(400, "Unknown user");
                    if (!Store.Follows.Add(me + "|" + userId)) return Error(409, "Already following");
                    Notify(userId, me, "friend.followed", "social", "friend", me, null, $"{NickName(me)} followed you", null);
                    return Ok(new JsonObject { ["follower_id"] = me, ["following_id"] = userId, ["created_at"] = Now() });
                }
            });
            _app.MapDelete(f + "/follow/{userId}", (HttpContext ctx, string userId) =>
            {
                var me = UserOf(ctx);
                lock (Store.Lock)
                    return Store.Follows.Remove(me + "|" + userId) ? Ok(new JsonObject { ["message"] = "Unfollowed" }) : Error(404, "Not following");
            });
            _app.MapGet(f + "/follow-count/{userId}", (string userId) =>
            {
                lock (Store.Lock)
                    return Ok(new JsonObject
                    {
                        ["user_id"] = userId,
                        ["follower_count"] = Store.Follows.Count(x => x.EndsWith("|" + userId, StringComparison.Ordinal)),
                        ["following_count"] = Store.Follows.Count(x => x.StartsWith(userId + "|", StringComparison.Ordinal))
                    });
            });
            IEnumerable<string> Followers(string id) => Store.Follows.Where(x => x.EndsWith("|" + id, StringComparison.Ordinal)).Select(x => x.Split('|')[0]);
            IEnumerable<string> Followings(string id) => Store.Follows.Where(x => x.StartsWith(id + "|", StringComparison.Ordinal)).Select(x => x.Split('|')[1]);
            _app.MapGet(f + "/followers", (HttpContext ctx) => { var me = UserOf(ctx); lock (Store.Lock) return ProfileList(ctx, Followers(me ?? ""), me); });
            _app.MapGet(f + "/followings", (HttpContext ctx) => { var me = UserOf(ctx); lock (Store.Lock) return ProfileList(ctx, Followings(me ?? ""), me); });
            _app.MapGet(f + "/followers/user/{userId}", (HttpContext ctx, string userId) => { lock (Store.Lock) return ProfileList(ctx, Followers(userId), UserOf(ctx)); });
            _app.MapGet(f + "/followings/user/{userId}", (HttpContext ctx, string userId) => { lock (Store.Lock) return ProfileList(ctx, Followings(userId), UserOf(ctx)); });
        }

        /// <summary>Accept or reject a friend invitation; an invitation already answered gives status "error" with code 200.</summary>
        private async System.Threading.Tasks.Task<IResult> AnswerInviteAsync(HttpContext ctx, string answer)
        {
            var me = UserOf(ctx);
            if (me == null) return Error(401, "Unauthorized");
            var body = await BodyAsync(ctx);
            var inviteId = (string)body["inviteId"];
            var friendId = (string)body["friendId"];
            lock (Store.Lock)
            {
                var invite = Store.FriendInvites.FirstOrDefault(i => i.ReceiverId == me && (i.Id == inviteId || (inviteId == null && i.SenderId == friendId)));
                if (invite == null) return Error(404, "Invitation not found");
                if (invite.Status != "pending") return Error(200, $"Invitation already {invite.Status}", 200);
                invite.Status = answer;
                if (answer == "accepted")
                {
                    Store.Friendships.Add(BackendStore.Pair(me, invite.SenderId));
                    Notify(invite.SenderId, me, "friend.accepted", "social", "friend", me, invite.Id, $"{NickName(me)} accepted your friend request", null);
                }
                else
                {
                    Notify(invite.SenderId, me, "friend.rejected", "social", "friend", me, invite.Id, $"{NickName(me)} declined your friend request", null);
                }
                foreach (var n in Store.Notifications.Where(n => (string)n["invitationId"] == invite.Id && (string)n["receiverId"] == me))
                    n["actionStatus"] = answer;
                return Ok(new JsonObject { ["invite_id"] = invite.Id, ["status"] = answer });
            }
        }
    }
}
