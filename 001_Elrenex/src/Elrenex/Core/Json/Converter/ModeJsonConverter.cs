/*
 * Maps OutlineCustom.Mode between JSON and the enum: integers are cast directly, strings are
 * parsed ignoring case, and output is always the name.
 */
using System;
using Elrenex.QuickOutline.Scripts;
using Newtonsoft.Json;

namespace Elrenex.Core.Json.Converter
{
    /// <summary>Reads an outline mode from its name (any case) or its number; writes the name.</summary>
    public class ModeJsonConverter : JsonConverter<OutlineCustom.Mode>
    {
        public override OutlineCustom.Mode ReadJson(JsonReader reader, Type objectType, OutlineCustom.Mode existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // The cast has no range check, so 99 gives an unnamed Mode value.
            if (reader.TokenType == JsonToken.Integer) return (OutlineCustom.Mode)Convert.ToInt32(reader.Value);
            var text = reader.Value?.ToString();
            // A numeric string such as "2" also parses; an unknown name or null keeps
            // existingValue.
            return Enum.TryParse(text, true, out OutlineCustom.Mode mode) ? mode : existingValue;
        }

        public override void WriteJson(JsonWriter writer, OutlineCustom.Mode value, JsonSerializer serializer)
        {
            writer.WriteValue(value.ToString());
        }
    }
}
