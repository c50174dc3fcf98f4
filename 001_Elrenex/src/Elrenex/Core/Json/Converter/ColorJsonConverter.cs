using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Elrenex.Core.Json.Converter
{
    /// <summary>Reads a Color from {r, g, b, a} (a missing alpha is 1) or from an array in that order; writes the object form.</summary>
    public class ColorJsonConverter : JsonConverter<Color>
    {
        static readonly string[] Names = { "r", "g", "b", "a" };

        public override Color ReadJson(JsonReader reader, Type objectType, Color existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var token = JToken.Load(reader);
            var value = new Color(0f, 0f, 0f, 1f);
            for (int i = 0; i < Names.Length; i++)
                value[i] = Vector3JsonConverter.Component(token, Names, i) ?? value[i];
            return value;
        }

        public override void WriteJson(JsonWriter writer, Color value, JsonSerializer serializer)
        {
            Vector3JsonConverter.WriteComponents(writer, Names, i => value[i]);
        }
    }
}
