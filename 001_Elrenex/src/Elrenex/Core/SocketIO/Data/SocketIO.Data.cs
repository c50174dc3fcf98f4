/*
 * Payload shapes for socket messages. The avatar-change notification maps snake_case JSON keys
 * through Newtonsoft attributes. The session message binds by its field names: a success flag and
 * a session string.
 */
using System;
using Newtonsoft.Json;
using Elrenex._App.Shared.Datas.ProfileAPI;

namespace Elrenex.Core.SocketIO.Data
{
    [Serializable]
    public class AvatarSocketChangedNotification
    {
        [JsonProperty("avatar_id")]
        public string AvatarId;

        [JsonProperty("event")]
        public string Event;

        [JsonProperty("thumbnail")]
        public string Thumbnail;

        [JsonProperty("user_id")]
        public string UserId;
    }

public class SessionSocketData {
    public bool success;
    public string session;
}
}
