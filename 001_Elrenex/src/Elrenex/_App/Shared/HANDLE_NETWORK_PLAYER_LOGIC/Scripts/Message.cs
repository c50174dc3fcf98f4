/*
 * JSON envelope for the bot server: an id, a free-form argument dictionary and an optional Address
 * made of a type and a target list. Compile serializes a Message. Parse deserializes one and turns
 * any exception into a null result.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Elrenex._App.Shared.HANDLE_NETWORK_PLAYER_LOGIC.Scripts
{
    public class Address
    {
        [JsonProperty("type")]
        public string Type { get; set; }
        [JsonProperty("target")]
        public string[] Target { get; set; }
    }
    public class Message
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("args")]
        public Dictionary<string, object> Args { get; set; }
        [JsonProperty("to")]
        public Address To { get; set; }

        public string Compile()
        {
            return JsonConvert.SerializeObject(this);
        }

        public override string ToString()
        {
            return $"[{Id}] {Args}";
        }

        /// <summary>
        /// The bare catch means callers must check for null rather than handle exceptions.
        /// </summary>
        public static Message Parse(string rawMessage)
        {
            try
            {
                return JsonConvert.DeserializeObject<Message>(rawMessage);
            }
            catch
            {
                return null;
            }
        }
    }
}
