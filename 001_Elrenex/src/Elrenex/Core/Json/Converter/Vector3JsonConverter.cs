using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Elrenex.Core.Json.Converter
{
    /// <summary>Reads a Vector3 from {x, y, z} (missing ones 0) or from an array in that order; writes the object form.</summary>
    public class Vector3JsonConverter : JsonConverter<Vector3>
    {
        static readonly string[] Names = { "x", "y", "z" };

        /// <summary>The i-th component: from an array by position, else from the object's field names[i]; null when missing.</summary>
        internal static float? Component(JToken token, string[] names, int i)
        {
            var part = token is JArray array ? (i < array.Count ? array[i] : null) : token[names[i]];
            return part != null && part.Type != JTokenType.Null ? part.Value<float>() : null;
        }

        /// <summary>Writes the components as an object with the given field names.</summary>
        internal static void WriteComponents(JsonWriter writer, string[] names, Func<int, float> component)
        {
            writer.WriteStartObject();
            for (int i = 0; i < names.Length; i++)
            {
                writer.WritePropertyName(names[i]);
                writer.WriteValue(component(i));
            }
            writer.WriteEndObject();
        }

        public override Vector3 ReadJson(JsonReader reader, Type objectType, Vector3 existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var token = JToken.Load(reader);
            var value = new Vector3();
            for (int i = 0; i < Names.Length; i++)
                value[i] = Component(token, Names, i) ?? value[i];
            return value;
        }

        public override void WriteJson(JsonWriter writer, Vector3 value, JsonSerializer serializer)
        {
            WriteComponents(writer, Names, i => value[i]);
        }
    }
}
