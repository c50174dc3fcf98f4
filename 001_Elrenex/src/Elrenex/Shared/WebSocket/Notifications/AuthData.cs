/*
 * Notification payload for an auth result: a success flag plus token fields, added on top of
 * BaseNotificationData.
 */
using System;
using Newtonsoft.Json;
using Elrenex._App.Shared.Datas.Notification;

namespace Elrenex.Shared.WebSocket.Notifications
{
    [Serializable]
    public class AuthToken
    {
        public string access_token;
        public int expires_in;
        public string id_token;
        public string scope;
        public string refresh_token;
        public string token_type;
    }

    [Serializable]
    public class AuthData : BaseNotificationData
    {
        public bool success;
        public AuthToken token;
    }
}
