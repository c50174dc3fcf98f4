using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Elrenex.Core.Json.Converter
{
    /// <summary>Reads a Quaternion from {x, y, z, w} (missing ones 0) or from an array in that order; writes the object form.</summary>
    public class QuaternionJsonConverter : JsonConverter<Quaternion>
    {
        static readonly string[] Names = { "x", "y", "z", "w" };

        public override Quaternion ReadJson(JsonReader reader, Type objectType, Quaternion existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var token = JToken.Load(reader);
            var value = new Quaternion();
            for (int i = 0; i < Names.Length; i++)
                value[i] = Vector3JsonConverter.Component(token, Names, i) ?? value[i];
            return value;
        }

        public override void WriteJson(JsonWriter writer, Quaternion value, JsonSerializer serializer)
        {
            Vector3JsonConverter.WriteComponents(writer, Names, i => value[i]);
        }
    }
}
