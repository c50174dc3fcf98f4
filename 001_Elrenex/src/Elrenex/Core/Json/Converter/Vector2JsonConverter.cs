using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Elrenex.Core.Json.Converter
{
    /// <summary>Reads a Vector2 from {x, y} (missing ones 0) or from an array in that order; writes the object form.</summary>
    public class Vector2JsonConverter : JsonConverter<Vector2>
    {
        static readonly string[] Names = { "x", "y" };

        public override Vector2 ReadJson(JsonReader reader, Type objectType, Vector2 existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var token = JToken.Load(reader);
            var value = new Vector2();
            for (int i = 0; i < Names.Length; i++)
                value[i] = Vector3JsonConverter.Component(token, Names, i) ?? value[i];
            return value;
        }

        public override void WriteJson(JsonWriter writer, Vector2 value, JsonSerializer serializer)
        {
            Vector3JsonConverter.WriteComponents(writer, Names, i => value[i]);
        }
    }
}
