// Stand-in for the platform's backend: notifications (kept per receiver, pushed on the WebSocket) under /profile-api/notifications.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Elrenex.Backend
{
    public sealed partial class BackendServer
    {
        /// <summary>Stores a notification for the receiver and pushes it to the receiver's sockets.</summary>
        private void Notify(string receiverId, string senderId, string actionType, string service, string entityType, string entityId,
            string invitationId, string message, JsonObject payload)
        {
            var notification = new JsonObject
            {
                ["notificationId"] = NewId("ntf-"), ["serviceType"] = service, ["isActionable"] = invitationId != null,
                ["actionType"] = actionType, ["actionStatus"] = invitationId != null ? "pending" : null,
                ["metadata"] = new JsonObject { ["type"] = actionType, ["data"] = payload ?? new JsonObject { ["userId"] = senderId } }.ToJsonString(),
                ["isRead"] = false, ["entityType"] = entityType, ["entityId"] = entityId,
                ["thumbnailURL"] = (string)Store.Profiles.GetValueOrDefault(senderId ?? "")?["thumbnail"], ["nickName"] = NickName(senderId),
                ["message"] = message, ["receiverId"] = receiverId, ["senderId"] = senderId, ["invitationId"] = invitationId, ["createdAt"] = Now()
            };
            Store.Notifications.Add(notification);
            var push = new JsonObject { ["event"] = "notification", ["data"] = notification.DeepClone() };
            _ = Task.Run(() => SendAsync(s => s.UserId == receiverId, push));
        }

        private IEnumerable<JsonObject> NotificationsOf(string userId, HttpContext ctx)
        {
            string service = ctx.Request.Query["service"];
            service = service?.Trim();
            return Store.Notifications.Where(n => (string)n["receiverId"] == userId && (string.IsNullOrEmpty(service) || (string)n["serviceType"] == service))
                .Reverse();
        }

        private IResult NotificationPage(HttpContext ctx, IEnumerable<JsonObject> items)
        {
            var all = items.ToList();
            int offset = int.TryParse(ctx.Request.Query["cursor"], out var c) ? c : 0;
            int limit = Query(ctx, "limit", 0);
            var page = all.Skip(offset).Take(limit > 0 ? limit : int.MaxValue).ToList();
            bool more = offset + page.Count < all.Count;
            return Ok(new JsonObject
            {
                ["items"] = new JsonArray(page.Select(n => n.DeepClone()).ToArray()), ["has_more"] = more,
                ["next_cursor"] = more ? (offset + page.Count).ToString() : null, ["total"] = all.Count
            });
        }

        private void MapNotifications()
        {
            const string n = ProfileApi + "/notifications";
            _app.MapGet(n, (HttpContext ctx) =>
            {
                var me = UserOf(ctx);
                if (me == null) return Error(401, "Unauthorized");
                lock (Store.Lock) return NotificationPage(ctx, NotificationsOf(me, ctx));
            });
            _app.MapGet(n + "/unread", (HttpContext ctx) =>
            {
                var me = UserOf(ctx);
                if (me == null) return Error(401, "Unauthorized");
                lock (Store.Lock) return NotificationPage(ctx, NotificationsOf(me, ctx).Where(x => (bool?)x["isRead"] != true));
            });
            _app.MapGet(n + "/unread/count", (HttpContext ctx) =>
            {
                var me = UserOf(ctx);
                if (me == null) return Error(401, "Unauthorized");
                lock (Store.Lock) return Ok(NotificationsOf(me, ctx).Count(x => (bool?)x["isRead"] != true));
            });
            IResult Mark(HttpContext ctx, Func<JsonObject, bool> which, bool delete)
            {
                var me = UserOf(ctx);
                if (me == null) return Error(401, "Unauthorized");
                lock (Store.Lock)
                {
                    var hit = Store.Notifications.Where(x => (string)x["receiverId"] == me && which(x)).ToList();
                    foreach (var x in hit)
                    {
                        if (delete) Store.Notifications.Remove(x);
                        else x["isRead"] = true;
                    }
                    return Ok(new JsonObject { ["count"] = hit.Count });
                }
            }
            async Task<HashSet<string>> Ids(HttpContext ctx) =>
                new HashSet<string>((((await BodyAsync(ctx))["notification_ids"] as JsonArray) ?? new JsonArray()).Select(x => (string)x));
            _app.MapPut(n + "/read-all", (HttpContext ctx) => Mark(ctx, x => true, false));
            _app.MapPut(n + "/bulk-read", async (HttpContext ctx) => { var ids = await Ids(ctx); return Mark(ctx, x => ids.Contains((string)x["notificationId"]), false); });
            _app.MapPut(n + "/{id}/read", (HttpContext ctx, string id) =>
            {
                lock (Store.Lock)
                    if (!Store.Notifications.Any(x => (string)x["notificationId"] == id)) return Error(404, "Notification not found");
                return Mark(ctx, x => (string)x["notificationId"] == id, false);
            });
            _app.MapDelete(n + "/delete-all", (HttpContext ctx) => Mark(ctx, x => true, true));
            _app.MapDelete(n + "/bulk-delete", async (HttpContext ctx) => { var ids = await Ids(ctx); return Mark(ctx, x => ids.Contains((string)x["notificationId"]), true); });
            _app.MapDelete(n + "/{id}", (HttpContext ctx, string id) =>
            {
                lock (Store.Lock)
                    if (!Store.Notifications.Any(x => (string)x["notificationId"] == id)) return Error(404, "Notification not found");
                return Mark(ctx, x => (string)x["notificationId"] == id, true);
            });
        }
    }
}
