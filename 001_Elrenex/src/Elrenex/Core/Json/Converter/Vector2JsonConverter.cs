using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Elrenex.Core.Json.Converter
{
    /// <summary>Reads a Vector2 from {x, y} (missing ones 0) or from an array in that order; writes the object form.</summary>
    public class Vector2JsonConverter : JsonConverter<Vector2>
    {
        public override Vector2 ReadJson(JsonReader reader, Type objectType, Vector2 existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var token = JToken.Load(reader);
            var value = new Vector2();
            string[] names = { "x", "y" };
            for (int i = 0; i < names.Length; i++)
            {
                var part = token is JArray array ? (i < array.Count ? array[i] : null) : token[names[i]];
                if (part != null && part.Type != JTokenType.Null) value[i] = part.Value<float>();
            }
            return value;
        }

        public override void WriteJson(JsonWriter writer, Vector2 value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            writer.WritePropertyName("x");
            writer.WriteValue(value[0]);
            writer.WritePropertyName("y");
            writer.WriteValue(value[1]);
            writer.WriteEndObject();
        }
    }
}
