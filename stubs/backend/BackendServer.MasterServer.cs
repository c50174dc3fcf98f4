// Stand-in for the platform's backend: the master server (join a world, sessions), the dedicated server's JSON-RPC
// calls and the version file.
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
        private sealed class JoinResult
        {
            public string Session, ErrorCode, ErrorMessage;
        }

        /// <summary>One session per world ("worldId_region_1"), made on the first join; the join is kept for the recent lists.</summary>
        private JoinResult JoinWorld(string userId, string region, string worldId)
        {
            lock (Store.Lock)
            {
                if (Store.FindWorld(worldId ?? "") == null)
                    return new JoinResult { Session = "", ErrorCode = "WORLD_NOT_FOUND", ErrorMessage = $"World {worldId} not found" };
                if (!Store.WorldSessions.TryGetValue(worldId, out var session))
                    Store.WorldSessions[worldId] = session = $"{worldId}_{(string.IsNullOrEmpty(region) ? Store.Region : region)}_1";
                var joined = Store.JoinedWorlds.TryGetValue(userId, out var list) ? list : Store.JoinedWorlds[userId] = new List<string>();
                joined.Add(worldId);
                Store.LastJoin[userId] = new JsonObject { ["status"] = "matched", ["vrWorldSession"] = session, ["worldId"] = worldId };
                return new JoinResult { Session = session };
            }
        }

        private void MapMasterServer()
        {
            const string m = "/master-server";
            _app.MapPost(m + "/join-world", async (HttpContext ctx) =>
            {
                var me = UserOf(ctx);
                if (me == null) return Error(401, "Unauthorized");
                var body = await BodyAsync(ctx);
                var worldId = (string)body["worldId"];
                var join = JoinWorld(me, (string)body["region"], worldId);
                return Json(new JsonObject
                {
                    ["vrWorldSession"] = join.Session, ["worldId"] = worldId, ["status"] = join.ErrorCode == null ? "matched" : "failed",
                    ["errorCode"] = join.ErrorCode, ["errorMessage"] = join.ErrorMessage
                }, join.ErrorCode == null ? 200 : 404);
            });
            _app.MapPost(m + "/join-world/session", async (HttpContext ctx) =>
            {
                var me = UserOf(ctx);
                if (me == null) return Error(401, "Unauthorized");
                var session = (string)(await BodyAsync(ctx))["vrWorldSession"];
                lock (Store.Lock)
                {
                    var worldId = Store.WorldSessions.FirstOrDefault(p => p.Value == session).Key;
                    if (worldId == null)
                        return Json(new JsonObject { ["vrWorldSession"] = "", ["status"] = "failed", ["errorCode"] = "SESSION_NOT_FOUND", ["errorMessage"] = $"Session {session} not found" }, 404);
                    JoinWorld(me, null, worldId);
                    return Json(new JsonObject { ["vrWorldSession"] = session, ["worldId"] = worldId, ["status"] = "matched" });
                }
            });
            _app.MapGet(m + "/join-world/info", (HttpContext ctx) =>
            {
                var me = UserOf(ctx);
                lock (Store.Lock) return Json(Store.LastJoin.GetValueOrDefault(me ?? "")?.DeepClone() ?? new JsonObject { ["status"] = "none" });
            });

            // JSON-RPC of the dedicated server: every call is kept (see RpcCalls) and answered with success.
            IResult Rpc(JsonObject body)
            {
                lock (Store.Lock) Store.RpcCalls.Add((JsonObject)body.DeepClone());
                return Json(new JsonObject { ["jsonrpc"] = "2.0", ["result"] = new JsonObject { ["success"] = true }, ["id"] = body["id"]?.DeepClone() });
            }
            _app.MapPost("/rpc", async (HttpContext ctx) => { return Rpc(await BodyAsync(ctx)); });
            _app.MapPost("/", async (HttpContext ctx) => { return Rpc(await BodyAsync(ctx)); });

            _app.MapGet("/version.json", () => Store.Version == null ? Results.NotFound() : Json(Store.Version.DeepClone()));
        }

        /// <summary>The JSON-RPC calls received so far.</summary>
        public List<JsonObject> RpcCalls
        {
            get { lock (Store.Lock) return Store.RpcCalls.Select(c => (JsonObject)c.DeepClone()).ToList(); }
        }
    }
}
