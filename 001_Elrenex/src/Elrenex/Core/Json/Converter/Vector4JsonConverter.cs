using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Elrenex.Core.Json.Converter
{
    /// <summary>Reads a Vector4 from {x, y, z, w} (missing ones 0) or from an array in that order; writes the object form.</summary>
    public class Vector4JsonConverter : JsonConverter<Vector4>
    {
        public override Vector4 ReadJson(JsonReader reader, Type objectType, Vector4 existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var token = JToken.Load(reader);
            var value = new Vector4();
            string[] names = { "x", "y", "z", "w" };
            for (int i = 0; i < names.Length; i++)
            {
                var part = token is JArray array ? (i < array.Count ? array[i] : null) : token[names[i]];
                if (part != null && part.Type != JTokenType.Null) value[i] = part.Value<float>();
            }
            return value;
        }

        public override void WriteJson(JsonWriter writer, Vector4 value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            writer.WritePropertyName("x");
            writer.WriteValue(value[0]);
            writer.WritePropertyName("y");
            writer.WriteValue(value[1]);
            writer.WritePropertyName("z");
            writer.WriteValue(value[2]);
            writer.WritePropertyName("w");
            writer.WriteValue(value[3]);
            writer.WriteEndObject();
        }
    }
}
