using System;
using Elrenex.Shared.Datas;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Elrenex.Core.Json.Converter
{
    /// <summary>
    /// Reads a weather effect's settings; its Color may be written as a hex string or as an {r, g, b, a} object, and is
    /// kept as the "#RRGGBBAA" string the effect reads.
    /// </summary>
    public class EffectSettingsJsonConverter : JsonConverter<EffectSettingsDaTa>
    {
        public override bool CanWrite => false;

        public override EffectSettingsDaTa ReadJson(JsonReader reader, Type objectType, EffectSettingsDaTa existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null) return null;
            var token = JObject.Load(reader);
            if (token["Color"] is JObject color)
            {
                string Channel(string name, float fallback) => ((int)Math.Round((color[name]?.Value<float>() ?? fallback) * 255f)).ToString("X2");
                token["Color"] = "#" + Channel("r", 0f) + Channel("g", 0f) + Channel("b", 0f) + Channel("a", 1f);
            }
            var settings = existingValue ?? new EffectSettingsDaTa();
            serializer.Populate(token.CreateReader(), settings);
            return settings;
        }

        public override void WriteJson(JsonWriter writer, EffectSettingsDaTa value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
