// Stand-in for the platform's backend: everything it was sent, kept in memory (plus the data file it was started with).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace Elrenex.Backend
{
    public class BackendStore
    {
        public class User
        {
            public string Id, Email, Password, FirstName, LastName, Gender;
            public bool IsGuest;
        }

        public class FriendInvite
        {
            public string Id, SenderId, ReceiverId, Status, CreatedAt;
        }

        public class WorldInvite
        {
            public string Id, SenderId, ReceiverId, WorldId, SessionName, WorldName, Status;
        }

        public class DeviceCode
        {
            public string Code, UserCode, ApprovedUserId;
            public DateTime ExpiresAt;
        }

        public readonly object Lock = new object();
        public readonly Dictionary<string, User> Users = new Dictionary<string, User>();
        public readonly Dictionary<string, string> GuestByDevice = new Dictionary<string, string>();
        public readonly Dictionary<string, string> SessionByDevice = new Dictionary<string, string>();
        public readonly Dictionary<string, string> RefreshTokens = new Dictionary<string, string>();
        public readonly Dictionary<string, DeviceCode> DeviceCodes = new Dictionary<string, DeviceCode>();
        public readonly Dictionary<string, JsonObject> Profiles = new Dictionary<string, JsonObject>();
        public readonly List<JsonObject> Worlds = new List<JsonObject>();
        public readonly List<JsonObject> Avatars = new List<JsonObject>();
        public readonly List<JsonObject> Events = new List<JsonObject>();
        public readonly List<JsonObject> Resources = new List<JsonObject>();
        public JsonObject Playlists = new JsonObject();
        public JsonNode Version;
        public string Region = "Europe";
        public string Country = "Local";
        public string UnityToken;
        public readonly List<FriendInvite> FriendInvites = new List<FriendInvite>();
        public readonly HashSet<string> Friendships = new HashSet<string>();
        public readonly HashSet<string> Blocks = new HashSet<string>();
        public readonly HashSet<string> Follows = new HashSet<string>();
        public readonly Dictionary<string, DateTime> Likes = new Dictionary<string, DateTime>();
        public readonly List<JsonObject> Notifications = new List<JsonObject>();
        public readonly Dictionary<string, WorldInvite> WorldInvites = new Dictionary<string, WorldInvite>();
        public readonly Dictionary<string, List<string>> JoinedWorlds = new Dictionary<string, List<string>>();
        public readonly Dictionary<string, string> WorldSessions = new Dictionary<string, string>();
        public readonly Dictionary<string, JsonObject> LastJoin = new Dictionary<string, JsonObject>();
        public readonly Dictionary<string, List<string>> SelectedAvatars = new Dictionary<string, List<string>>();
        public readonly List<JsonObject> RpcCalls = new List<JsonObject>();
        /// <summary>Video streams started in rooms: roomId, videoId, the stream's id and name.</summary>
        public readonly List<JsonObject> LiveStreams = new List<JsonObject>();

        /// <summary>Loads worlds, avatars, events, resources, playlists, version, region and accounts from a JSON file.</summary>
        public void Load(string dataFile)
        {
            if (string.IsNullOrEmpty(dataFile)) return;
            var root = JsonNode.Parse(File.ReadAllText(dataFile))?.AsObject() ?? new JsonObject();
            void Fill(string name, List<JsonObject> list)
            {
                if (root[name] is JsonArray array) list.AddRange(array.Select(n => n?.DeepClone().AsObject()).Where(n => n != null));
            }
            Fill("worlds", Worlds);
            Fill("avatars", Avatars);
            Fill("events", Events);
            Fill("resources", Resources);
            // What the backend stores carries its timestamps: the load is when these worlds were stored.
            var now = DateTime.UtcNow.ToString("o");
            foreach (var world in Worlds)
            {
                world["created_at"] ??= now;
                world["updated_at"] ??= now;
            }
            if (root["playlists"] is JsonObject playlists) Playlists = (JsonObject)playlists.DeepClone();
            Version = root["version"]?.DeepClone();
            Region = (string)root["region"] ?? Region;
            Country = (string)root["country"] ?? Country;
            UnityToken = (string)root["unity_token"];
            if (root["users"] is JsonArray users)
            {
                foreach (var u in users.OfType<JsonObject>())
                {
                    var user = new User
                    {
                        Id = (string)u["id"] ?? Guid.NewGuid().ToString(), Email = (string)u["email"], Password = (string)u["password"],
                        FirstName = (string)u["firstName"], LastName = (string)u["lastName"], Gender = (string)u["gender"]
                    };
                    Users[user.Id] = user;
                    if (u["profile"] is JsonObject profile)
                    {
                        var copy = (JsonObject)profile.DeepClone();
                        copy["user_id"] = user.Id;
                        copy["created_at"] ??= now;
                        copy["updated_at"] ??= now;
                        Profiles[user.Id] = copy;
                    }
                }
            }
        }

        public User FindUserByEmail(string email) =>
            Users.Values.FirstOrDefault(u => !u.IsGuest && string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase));

        public JsonObject FindWorld(string id) => Worlds.FirstOrDefault(w => (string)w["world_id"] == id);

        public JsonObject FindAvatar(string id) => Avatars.FirstOrDefault(a => (string)a["id"] == id);

        public static string Pair(string a, string b) => string.CompareOrdinal(a, b) < 0 ? a + "|" + b : b + "|" + a;

        public bool AreFriends(string a, string b) => Friendships.Contains(Pair(a, b));

        public bool IsLiked(string userId, string type, string id) => userId != null && Likes.ContainsKey($"{userId}|{type}|{id}");

        public int LikeCount(string type, string id) => Likes.Keys.Count(k => k.EndsWith($"|{type}|{id}", StringComparison.Ordinal));
    }
}
