using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Elrenex.Core.Json.Converter
{
    /// <summary>Reads a Vector4 from {x, y, z, w} (missing ones 0) or from an array in that order; writes the object form.</summary>
    public class Vector4JsonConverter : JsonConverter<Vector4>
    {
        static readonly string[] Names = { "x", "y", "z", "w" };

        public override Vector4 ReadJson(JsonReader reader, Type objectType, Vector4 existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var token = JToken.Load(reader);
            var value = new Vector4();
            for (int i = 0; i < Names.Length; i++)
                value[i] = Vector3JsonConverter.Component(token, Names, i) ?? value[i];
            return value;
        }

        public override void WriteJson(JsonWriter writer, Vector4 value, JsonSerializer serializer)
        {
            Vector3JsonConverter.WriteComponents(writer, Names, i => value[i]);
        }
    }
}
