/*
 * A read-only Json.NET converter for Target. It normalizes broadcastTags in a loaded JObject, then
 * lets the serializer fill the object from the adjusted JSON.
 */
using System;
using Elrenex.Features.Server.Sync.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Elrenex.Core.Json.Converter
{
    /// <summary>Reads one outbound message (target, trigger, text, range); broadcastTags given as one tag is read as a list of one.</summary>
    public class OutboundMessageJsonConverter : JsonConverter<Target>
    {
        public override bool CanWrite => false;

        public override Target ReadJson(JsonReader reader, Type objectType, Target existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null) return null;
            var token = JObject.Load(reader);
            // Only a string is wrapped, so "team" becomes ["team"]. Unlike the handler converters,
            // a number or object here is passed on to the serializer unchanged.
            if (token["broadcastTags"] is JToken tags && tags.Type == JTokenType.String)
            {
                token["broadcastTags"] = new JArray(tags);
            }
            // When an existing instance is supplied it is filled in place, so members missing from
            // the JSON keep their values.
            var value = existingValue ?? new Target();
            serializer.Populate(token.CreateReader(), value);
            return value;
        }

        public override void WriteJson(JsonWriter writer, Target value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
