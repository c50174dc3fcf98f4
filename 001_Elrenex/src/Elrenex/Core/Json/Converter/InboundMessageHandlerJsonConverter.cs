/*
 * A read-only Json.NET converter for InboundMessageHandler. It loads the object into a JObject,
 * wraps a lone "messages" value in an array, and lets the serializer fill the object from the
 * adjusted JSON.
 */
using System;
using Elrenex.Features.Server.Sync.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Elrenex.Core.Json.Converter
{
    /// <summary>Reads an inbound message record; a "messages" given as one value instead of a list is read as a list of one.</summary>
    public class InboundMessageHandlerJsonConverter : JsonConverter<InboundMessageHandler>
    {
        /// <summary>
        /// With CanWrite false, Json.NET writes this type its normal way and never calls WriteJson.
        /// </summary>
        public override bool CanWrite => false;

        public override InboundMessageHandler ReadJson(JsonReader reader, Type objectType, InboundMessageHandler existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null) return null;
            var token = JObject.Load(reader);
            // {"messages":{...}} becomes {"messages":[{...}]}; an array or an explicit null is
            // left as is.
            if (token["messages"] is JToken messages && messages.Type != JTokenType.Array && messages.Type != JTokenType.Null)
            {
                token["messages"] = new JArray(messages);
            }
            // When an existing instance is supplied it is filled in place, so fields absent from
            // the JSON keep their values.
            var value = existingValue ?? new InboundMessageHandler();
            serializer.Populate(token.CreateReader(), value);
            return value;
        }

        public override void WriteJson(JsonWriter writer, InboundMessageHandler value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
