/*
 * Plain serializable classes that mirror the nested JSON of a device-auth message: response → data
 * wrapper → auth data → token fields. Newtonsoft maps each field by name.
 */
using System;
using Newtonsoft.Json;

namespace Elrenex.Shared.WebSocket
{
    [Serializable]
    public class TokenData
    {
        public string access_token;
        public int expires_in;
        public string id_token;
        public string scope;
        public string refresh_token;
        public string token_type;
    }

    [Serializable]
    public class AuthDeviceData
    {
        public bool success;
        public TokenData token;
        public string message;
        public string deviceId;
    }

    [Serializable]
    public class AuthDeviceWrapper
    {
        public bool success;
        public AuthDeviceData data;
    }

    [Serializable]
    public class AuthDeviceResponse
    {
        public string action_status;
        /// <summary>
        /// Maps the JSON key "data" onto the field named wraperData.
        /// </summary>
        [JsonProperty("data")]
        public AuthDeviceWrapper wraperData;
        /// <summary>
        /// The @ prefix lets the C# keyword serve as a field name; it binds to the JSON key
        /// "event".
        /// </summary>
        public string @event;
        public bool is_actionable;
    }
}
