// Stand-in for the platform's backend: sign-in (SSO token endpoint, device code, logout) and the notification WebSocket.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Elrenex.Backend
{
    public sealed partial class BackendServer
    {
        private void MapAuth()
        {
            _app.MapPost("/sso/token", (Delegate)TokenAsync);
            _app.MapPost("/api/auth/token", (Delegate)TokenAsync);
            _app.MapPost("/sso/device/auth", async (HttpContext ctx) =>
            {
                var code = new BackendStore.DeviceCode
                {
                    Code = Guid.NewGuid().ToString("N"),
                    UserCode = RandomUserCode(),
                    ExpiresAt = DateTime.UtcNow.AddMinutes(10)
                };
                lock (Store.Lock) Store.DeviceCodes[code.Code] = code;
                return Json(new JsonObject
                {
                    ["device_code"] = code.Code, ["user_code"] = code.UserCode,
                    ["verification_uri"] = BaseUrl + "/device", ["verification_uri_complete"] = BaseUrl + "/device?user_code=" + code.UserCode,
                    ["expires_in"] = 600
                });
            });
            // The user signs the device in from another, signed-in device: the device code is approved
            // and auth_success goes to the sockets that wait with the user code.
            _app.MapPost("/sso/device/approve", async (HttpContext ctx) =>
            {
                var userId = UserOf(ctx);
                if (userId == null) return Error(401, "Unauthorized");
                var body = await BodyAsync(ctx);
                var userCode = (string)body["user_code"];
                BackendStore.DeviceCode code;
                BackendStore.User user;
                lock (Store.Lock)
                {
                    code = Store.DeviceCodes.Values.FirstOrDefault(c => c.UserCode == userCode && c.ExpiresAt > DateTime.UtcNow);
                    if (code == null) return Error(404, "Unknown or expired user code");
                    code.ApprovedUserId = userId;
                    user = Store.Users[userId];
                }
                var token = TokenResponse(user, code.Code);
                await SendAsync(s => s.DeviceCode == userCode, new JsonObject
                {
                    ["event"] = "auth_success", ["action_status"] = "accepted", ["is_actionable"] = false,
                    ["data"] = new JsonObject
                    {
                        ["success"] = true,
                        ["data"] = new JsonObject { ["success"] = true, ["token"] = token, ["message"] = "Device signed in", ["deviceId"] = code.Code }
                    }
                });
                return Ok(new JsonObject { ["user_code"] = userCode });
            });
            _app.MapGet("/sso/auth/logout", (HttpContext ctx) =>
            {
                var userId = UserOf(ctx);
                lock (Store.Lock)
                {
                    foreach (var device in Store.SessionByDevice.Where(p => p.Value == userId).Select(p => p.Key).ToList())
                        Store.SessionByDevice.Remove(device);
                }
                return Json(new JsonObject { ["success"] = userId != null });
            });
        }

        /// <summary>A user code in the form the client's device-code tab shows: six digits, one to a slot.</summary>
        private static string RandomUserCode() => Random.Shared.Next(0, 1_000_000).ToString("D6");

        private async Task<IResult> TokenAsync(HttpContext ctx)
        {
            var form = await ctx.Request.ReadFormAsync();
            string grant = form["grant_type"];
            string deviceId = ctx.Request.Headers["Device-Id"];
            BackendStore.User user = null;
            switch (grant)
            {
                case "password":
                    lock (Store.Lock) user = Store.FindUserByEmail(form["email"]);
                    if (user == null || user.Password != form["password"])
                        return OAuthError("invalid_grant", "Invalid email or password.");
                    break;
                case "guest":
                    lock (Store.Lock)
                    {
                        var key = string.IsNullOrEmpty(deviceId) ? Guid.NewGuid().ToString() : deviceId;
                        if (!Store.GuestByDevice.TryGetValue(key, out var guestId) || !Store.Users.ContainsKey(guestId))
                        {
                            guestId = NewAccountId();
                            Store.Users[guestId] = new BackendStore.User { Id = guestId, Email = guestId + "@guest.local", IsGuest = true };
                            Store.GuestByDevice[key] = guestId;
                        }
                        user = Store.Users[guestId];
                    }
                    break;
                case "check_login":
                    lock (Store.Lock)
                    {
                        if (!string.IsNullOrEmpty(deviceId) && Store.SessionByDevice.TryGetValue(deviceId, out var sessionUser))
                            user = Store.Users.GetValueOrDefault(sessionUser);
                    }
                    if (user == null) return OAuthError("invalid_grant", "No signed-in session for this device.", 401);
                    break;
                case "refresh_token":
                    lock (Store.Lock)
                    {
                        if (Store.RefreshTokens.TryGetValue(form["refresh_token"].ToString(), out var refreshUser))
                            user = Store.Users.GetValueOrDefault(refreshUser);
                    }
                    if (user == null) return OAuthError("invalid_grant", "Invalid refresh token.");
                    break;
                case "urn:ietf:params:oauth:grant-type:device_code":
                    BackendStore.DeviceCode code;
                    lock (Store.Lock) code = Store.DeviceCodes.GetValueOrDefault(form["device_code"].ToString());
                    if (code == null || code.ExpiresAt < DateTime.UtcNow) return OAuthError("expired_token", "The device code expired.");
                    if (code.ApprovedUserId == null) return OAuthError("authorization_pending", "Waiting for the user.");
                    lock (Store.Lock) user = Store.Users[code.ApprovedUserId];
                    break;
                default:
                    return OAuthError("unsupported_grant_type", $"Unsupported grant type '{grant}'.");
            }
            return Json(TokenResponse(user, deviceId));
        }

        // ---- WebSocket ----

        private async Task HandleWebSocketAsync(HttpContext ctx)
        {
            if (IsSocketIo(ctx))
            {
                await HandleSocketIoAsync(ctx);
                return;
            }
            if (!ctx.WebSockets.IsWebSocketRequest)
            {
                ctx.Response.StatusCode = 400;
                return;
            }
            var userId = UserOf(ctx);
            string deviceCode = ctx.Request.Headers["x-device"];
            if (userId == null && string.IsNullOrEmpty(deviceCode))
            {
                ctx.Response.StatusCode = 401;
                return;
            }
            using var socket = await ctx.WebSockets.AcceptWebSocketAsync();
            _sockets[socket] = (userId, deviceCode);
            var buffer = new byte[4096];
            try
            {
                while (socket.State == WebSocketState.Open)
                {
                    var result = await socket.ReceiveAsync(buffer, CancellationToken.None);
                    if (result.MessageType == WebSocketMessageType.Close) break;
                }
                if (socket.State == WebSocketState.CloseReceived)
                    await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "bye", CancellationToken.None);
            }
            catch (WebSocketException)
            {
            }
            finally
            {
                _sockets.TryRemove(socket, out _);
            }
        }

        /// <summary>Sockets that are open now (tests wait for a client to be connected).</summary>
        public int OpenSocketCount(string userId = null, string deviceCode = null) =>
            _sockets.Count(s => s.Key.State == WebSocketState.Open &&
                                (userId == null || s.Value.UserId == userId) && (deviceCode == null || s.Value.DeviceCode == deviceCode));

        /// <summary>
        /// Pushes a message {event, data} to the matching sockets; the event name is repeated inside
        /// data, where the client's socket manager reads it to route the message.
        /// </summary>
        private async Task SendAsync(Func<(string UserId, string DeviceCode), bool> to, JsonObject message)
        {
            if (message["data"] is JsonObject data && data["event"] == null) data["event"] = (string)message["event"];
            var bytes = Encoding.UTF8.GetBytes(message.ToJsonString());
            foreach (var pair in _sockets.ToArray().Where(p => to(p.Value)))
            {
                try
                {
                    await pair.Key.SendAsync(bytes, WebSocketMessageType.Text, true, CancellationToken.None);
                }
                catch (Exception)
                {
                    _sockets.TryRemove(pair.Key, out _);
                }
            }
        }
    }
}
