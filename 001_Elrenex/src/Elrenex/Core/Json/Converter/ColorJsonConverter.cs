using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Elrenex.Core.Json.Converter
{
    /// <summary>Reads a Color from {r, g, b, a} (a missing alpha is 1) or from an array in that order; writes the object form.</summary>
    public class ColorJsonConverter : JsonConverter<Color>
    {
        public override Color ReadJson(JsonReader reader, Type objectType, Color existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var token = JToken.Load(reader);
            var value = new Color(0f, 0f, 0f, 1f);
            string[] names = { "r", "g", "b", "a" };
            for (int i = 0; i < names.Length; i++)
            {
                var part = token is JArray array ? (i < array.Count ? array[i] : null) : token[names[i]];
                if (part != null && part.Type != JTokenType.Null) value[i] = part.Value<float>();
            }
            return value;
        }

        public override void WriteJson(JsonWriter writer, Color value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            writer.WritePropertyName("r");
            writer.WriteValue(value[0]);
            writer.WritePropertyName("g");
            writer.WriteValue(value[1]);
            writer.WritePropertyName("b");
            writer.WriteValue(value[2]);
            writer.WritePropertyName("a");
            writer.WriteValue(value[3]);
            writer.WriteEndObject();
        }
    }
}
