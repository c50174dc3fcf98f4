// Stand-in for the platform's backend: the GraphQL services (identity, user, tenant, avatar, events, master server, streaming),
// answered by operation name.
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
        private sealed class GraphQLError : Exception
        {
            public readonly string Code;
            public readonly JsonArray Details;

            public GraphQLError(string code, string message, JsonArray details = null) : base(message)
            {
                Code = code;
                Details = details;
            }
        }

        private void MapGraphQL()
        {
            MapOperations("/public/id", new Dictionary<string, Func<HttpContext, JsonObject, JsonNode>>
            {
                ["CreateUser"] = CreateUser,
                ["ForgotPassword"] = (ctx, v) =>
                {
                    var email = (string)v["input"]?["email"];
                    bool known;
                    lock (Store.Lock) known = Store.FindUserByEmail(email) != null;
                    return new JsonObject
                    {
                        ["success"] = known,
                        ["message"] = known ? $"A reset link was sent to {email}." : "No account matches this email."
                    };
                }
            });
            MapOperations("/service/id", new Dictionary<string, Func<HttpContext, JsonObject, JsonNode>>
            {
                ["LinkGuestAccount"] = (ctx, v) =>
                {
                    var userId = RequireUser(ctx);
                    var input = v["input"] as JsonObject ?? new JsonObject();
                    lock (Store.Lock)
                    {
                        var user = Store.Users[userId];
                        if (!user.IsGuest) throw new GraphQLError("BAD_REQUEST", "Only a guest account can be linked.");
                        ValidateAccount(input, true);
                        user.Email = (string)input["email"];
                        user.Password = (string)input["password"];
                        user.FirstName = (string)input["firstName"];
                        user.LastName = (string)input["lastName"];
                        user.IsGuest = false;
                        return UserJson(user);
                    }
                }
            });
            MapOperations("/api/user", new Dictionary<string, Func<HttpContext, JsonObject, JsonNode>>
            {
                ["GetUserHomeWorld"] = (ctx, v) =>
                {
                    var userId = RequireUser(ctx);
                    lock (Store.Lock)
                    {
                        var homeId = (string)Store.Profiles.GetValueOrDefault(userId)?["user_home_id"];
                        var world = (homeId != null ? Store.FindWorld(homeId) : null)
                                    ?? Store.Worlds.FirstOrDefault(w => (bool?)w["is_user_home"] == true)
                                    ?? Store.Worlds.FirstOrDefault();
                        if (world == null) throw new GraphQLError("NOT_FOUND", "No home world.");
                        return new JsonObject { ["id"] = (string)world["world_id"], ["name"] = (string)world["metadata"]?["name"] };
                    }
                }
            });
            MapOperations("/api/tenant", new Dictionary<string, Func<HttpContext, JsonObject, JsonNode>>
            {
                ["GetResourceSignedUrl"] = (ctx, v) =>
                {
                    var id = v["id"]?.ToString();
                    lock (Store.Lock)
                    {
                        var resource = Store.Resources.FirstOrDefault(r => r["id"]?.ToString() == id);
                        if (resource == null) throw new GraphQLError("NOT_FOUND", $"Resource {id} not found.");
                        return (string)ResourceUrl(resource)["url"];
                    }
                }
            });
            MapOperations("/master-server/graphql", new Dictionary<string, Func<HttpContext, JsonObject, JsonNode>>
            {
                ["DetectCountry"] = (ctx, v) => new JsonObject { ["country"] = Store.Country, ["region"] = Store.Region },
                ["JoinWorld"] = (ctx, v) =>
                {
                    var userId = RequireUser(ctx);
                    var join = JoinWorld(userId, (string)v["region"], (string)v["worldId"]);
                    // Matchmaking answers at once with no session; the session follows as match_found.
                    _ = Task.Run(async () =>
                    {
                        await Task.Delay(50);
                        await SendAsync(s => s.UserId == userId, new JsonObject
                        {
                            ["event"] = "match_found",
                            ["data"] = new JsonObject
                            {
                                ["type"] = "match_found",
                                ["data"] = new JsonObject
                                {
                                    ["type"] = "match_found", ["success"] = join.ErrorCode == null, ["session"] = join.Session,
                                    ["worldId"] = (string)v["worldId"], ["region"] = (string)v["region"], ["errorCode"] = join.ErrorCode,
                                    ["errorMessage"] = join.ErrorMessage, ["timestamp"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
                                }
                            }
                        });
                    });
                    return new JsonObject { ["vrWorldSession"] = "" };
                }
            });
            MapOperations("/service/bff-world-events", new Dictionary<string, Func<HttpContext, JsonObject, JsonNode>>
            {
                ["GetEvent"] = (ctx, v) =>
                {
                    var id = (string)v["id"];
                    lock (Store.Lock)
                        return Store.Events.FirstOrDefault(e => (string)e["id"] == id)?.DeepClone()
                               ?? throw new GraphQLError("NOT_FOUND", $"Event {id} not found.");
                }
            });
            // The streaming service: a video started in a room is one of the room's live streams from then on.
            MapOperations("/api/streaming", new Dictionary<string, Func<HttpContext, JsonObject, JsonNode>>
            {
                ["StartVideoStream"] = (ctx, v) =>
                {
                    lock (Store.Lock)
                        Store.LiveStreams.Add(new JsonObject
                        {
                            ["roomId"] = (string)v["roomId"], ["videoId"] = (string)v["videoId"],
                            ["id"] = Guid.NewGuid().ToString("N"), ["name"] = (string)v["name"]
                        });
                    return new JsonObject { ["success"] = true, ["message"] = "Started." };
                },
                ["ListUserStream"] = (ctx, v) =>
                {
                    lock (Store.Lock)
                        return new JsonObject
                        {
                            ["success"] = true,
                            ["liveStreams"] = new JsonArray(Store.LiveStreams.Where(s => (string)s["roomId"] == (string)v["roomId"])
                                .Select(s => (JsonNode)new JsonObject { ["id"] = (string)s["id"], ["name"] = (string)s["name"] }).ToArray())
                        };
                }
            });
            MapAvatarOperations();
        }

        private void MapOperations(string path, Dictionary<string, Func<HttpContext, JsonObject, JsonNode>> operations)
        {
            _app.MapPost(path, async (HttpContext ctx) =>
            {
                var body = await BodyAsync(ctx);
                var name = (string)body["operationName"] ?? "";
                var variables = body["variables"] as JsonObject ?? new JsonObject();
                if (!operations.TryGetValue(name, out var operation))
                    return Json(Errors(new GraphQLError("BAD_REQUEST", $"Unknown operation '{name}'.")));
                try
                {
                    var field = char.ToLowerInvariant(name[0]) + name.Substring(1);
                    return Json(new JsonObject { ["data"] = new JsonObject { [field] = operation(ctx, variables) } });
                }
                catch (GraphQLError error)
                {
                    return Json(Errors(error));
                }
            });
        }

        private static JsonObject Errors(GraphQLError error) => new JsonObject
        {
            ["data"] = null,
            ["errors"] = new JsonArray(new JsonObject
            {
                ["message"] = error.Message,
                ["extensions"] = new JsonObject { ["code"] = error.Code, ["details"] = error.Details }
            })
        };

        private string RequireUser(HttpContext ctx) => UserOf(ctx) ?? throw new GraphQLError("UNAUTHENTICATED", "Sign in first.");

        private static JsonObject UserJson(BackendStore.User user) => new JsonObject
        {
            ["id"] = user.Id, ["email"] = user.Email, ["firstName"] = user.FirstName, ["lastName"] = user.LastName, ["gender"] = user.Gender
        };

        /// <summary>Field rules of sign-up: a first and last name, an email address, a password of 8 or more characters.</summary>
        private void ValidateAccount(JsonObject input, bool checkNames)
        {
            var details = new JsonArray();
            void Fail(string property, string message) =>
                details.Add(new JsonObject { ["property"] = property, ["errors"] = new JsonArray(message) });
            var email = (string)input["email"];
            if (checkNames && string.IsNullOrWhiteSpace((string)input["firstName"])) Fail("firstName", "First name is required.");
            if (checkNames && string.IsNullOrWhiteSpace((string)input["lastName"])) Fail("lastName", "Last name is required.");
            if (string.IsNullOrWhiteSpace(email) || !email.Contains('@') || email.StartsWith("@") || email.EndsWith("@"))
                Fail("email", "Email is invalid.");
            else if (Store.FindUserByEmail(email) != null) Fail("email", "Email is already registered.");
            if (((string)input["password"] ?? "").Length < 8) Fail("password", "Password must be at least 8 characters.");
            if (details.Count > 0) throw new GraphQLError("BAD_USER_INPUT", "Validation failed", details);
        }

        private JsonNode CreateUser(HttpContext ctx, JsonObject variables)
        {
            var input = variables["input"] as JsonObject ?? new JsonObject();
            lock (Store.Lock)
            {
                ValidateAccount(input, true);
                var user = new BackendStore.User
                {
                    Id = NewAccountId(), Email = (string)input["email"], Password = (string)input["password"],
                    FirstName = (string)input["firstName"], LastName = (string)input["lastName"], Gender = (string)input["gender"]
                };
                Store.Users[user.Id] = user;
                return UserJson(user);
            }
        }

        // ---- avatars ----

        private JsonObject AvatarJson(JsonObject avatar, string userId)
        {
            var copy = (JsonObject)avatar.DeepClone();
            var id = (string)avatar["id"];
            copy["userLiked"] = Store.IsLiked(userId, "avatar", id);
            copy["likedCount"] = Store.LikeCount("avatar", id);
            copy["selectedCount"] = Store.SelectedAvatars.Values.Count(list => list.Count > 0 && list[0] == id);
            return copy;
        }

        private JsonObject AvatarPage(IEnumerable<JsonObject> avatars, JsonObject v, string userId)
        {
            int page = Math.Max(1, (int?)v["page"] ?? 1);
            int size = Math.Max(1, (int?)v["size"] ?? 10);
            var all = avatars.ToList();
            return new JsonObject
            {
                ["page"] = page, ["size"] = size, ["total"] = all.Count,
                ["data"] = new JsonArray(all.Skip((page - 1) * size).Take(size).Select(a => (JsonNode)AvatarJson(a, userId)).ToArray())
            };
        }

        private IEnumerable<JsonObject> RecentSelected(string userId) =>
            Store.SelectedAvatars.GetValueOrDefault(userId ?? "")?.Select(Store.FindAvatar).Where(a => a != null) ?? Enumerable.Empty<JsonObject>();

        private void MapAvatarOperations()
        {
            MapOperations("/service/bff-avatar", new Dictionary<string, Func<HttpContext, JsonObject, JsonNode>>
            {
                ["AvatarDetail"] = (ctx, v) =>
                {
                    var userId = UserOf(ctx);
                    lock (Store.Lock)
                    {
                        var avatar = Store.FindAvatar((string)v["id"]) ?? throw new GraphQLError("NOT_FOUND", $"Avatar {(string)v["id"]} NOT_FOUND");
                        return AvatarJson(avatar, userId);
                    }
                },
                ["NewestAvatars"] = (ctx, v) =>
                {
                    lock (Store.Lock)
                        return AvatarPage(Store.Avatars.Where(a => (bool?)a["public"] != false).OrderByDescending(a => (string)a["createdAt"]), v, UserOf(ctx));
                },
                ["MyAvatars"] = (ctx, v) =>
                {
                    var userId = RequireUser(ctx);
                    lock (Store.Lock) return AvatarPage(Store.Avatars.Where(a => (string)a["ownerId"] == userId), v, userId);
                },
                ["AvatarsByOwner"] = (ctx, v) =>
                {
                    lock (Store.Lock) return AvatarPage(Store.Avatars.Where(a => (string)a["ownerId"] == (string)v["userId"]), v, UserOf(ctx));
                },
                ["RecentSelectedAvatars"] = (ctx, v) =>
                {
                    var userId = RequireUser(ctx);
                    lock (Store.Lock) return AvatarPage(RecentSelected(userId), v, userId);
                },
                ["RecentAvatarsByUser"] = (ctx, v) =>
                {
                    lock (Store.Lock) return AvatarPage(RecentSelected((string)v["userId"]), v, UserOf(ctx));
                },
                ["FeatureAvatars"] = (ctx, v) =>
                {
                    lock (Store.Lock)
                    {
                        var featured = Store.Avatars.Where(a => (bool?)a["featured"] == true).ToList();
                        return AvatarPage(featured.Count > 0 ? featured : Store.Avatars, v, UserOf(ctx));
                    }
                },
                ["SearchAvatars"] = (ctx, v) =>
                {
                    var keyword = (string)v["keyword"] ?? "";
                    lock (Store.Lock)
                        return AvatarPage(Store.Avatars.Where(a => ((string)a["name"] ?? "").Contains(keyword, StringComparison.OrdinalIgnoreCase)), v, UserOf(ctx));
                },
                ["SelectAvatar"] = (ctx, v) =>
                {
                    var userId = RequireUser(ctx);
                    var id = (string)v["avatarId"];
                    lock (Store.Lock)
                    {
                        if (Store.FindAvatar(id) == null) return false;
                        var list = Store.SelectedAvatars.TryGetValue(userId, out var l) ? l : Store.SelectedAvatars[userId] = new List<string>();
                        list.Remove(id);
                        list.Insert(0, id);
                        if (Store.Profiles.TryGetValue(userId, out var profile)) profile["avatar_id"] = id;
                        return true;
                    }
                },
                ["CurrentAvatar"] = (ctx, v) =>
                {
                    var userId = RequireUser(ctx);
                    lock (Store.Lock)
                    {
                        var current = RecentSelected(userId).FirstOrDefault();
                        return current == null ? null : AvatarJson(current, userId);
                    }
                },
                ["CurrentAvatarByUser"] = (ctx, v) =>
                {
                    lock (Store.Lock)
                    {
                        var current = RecentSelected((string)v["userId"]).FirstOrDefault();
                        return current == null ? null : AvatarJson(current, UserOf(ctx));
                    }
                },
                ["ShareAvatar"] = (ctx, v) =>
                {
                    var userId = RequireUser(ctx);
                    var avatarId = (string)v["avatarId"];
                    var toUserId = (string)v["toUserId"];
                    lock (Store.Lock)
                    {
                        var avatar = Store.FindAvatar(avatarId);
                        if (avatar == null || !Store.Users.ContainsKey(toUserId ?? "")) return false;
                        Notify(toUserId, userId, "avatar.shared", "avatar", "avatar", avatarId, null,
                            $"{NickName(userId)} shared the avatar {(string)avatar["name"]} with you",
                            new JsonObject { ["avatarId"] = avatarId, ["avatarName"] = (string)avatar["name"] });
                        return true;
                    }
                }
            });
        }
    }
}
