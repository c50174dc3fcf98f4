/*
 * Newtonsoft converter for a single struct type T, driven by reflection over its public fields,
 * which are read once per T. Writing and reading both ask PlainType whether a field needs an
 * implicit conversion to string or bool. When it does, Convert routes the value through the
 * matching op_Implicit.
 */
using System;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Elrenex.Shared.JsonConverters
{
    /// <summary>
    /// JSON for networked structs: each public field is written by name, and Fusion wrappers
    /// (NetworkString, NetworkBool) as the plain string or bool they convert to and from.
    /// Fields missing from the JSON keep their default.
    /// </summary>
    public class FusionNetworkedDataConverter<T> : JsonConverter where T : struct
    {
        /// <summary>
        /// Only public instance fields are written and read; properties are never serialized.
        /// </summary>
        private static readonly FieldInfo[] Fields = typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance);

        public override bool CanConvert(Type objectType) => objectType == typeof(T);

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            foreach (var field in Fields)
            {
                writer.WritePropertyName(field.Name);
                var fieldValue = field.GetValue(value);
                var plainType = PlainType(field.FieldType);
                serializer.Serialize(writer, plainType == null ? fieldValue : Convert(fieldValue, field.FieldType, plainType));
            }
            writer.WriteEndObject();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A JSON null yields default(T) instead of failing.
            if (reader.TokenType == JsonToken.Null)
                return default(T);

            var json = JObject.Load(reader);
            // T is boxed once so that FieldInfo.SetValue changes this one copy; passing a T
            // variable would box a new copy on every call and lose the writes.
            object result = default(T);
            foreach (var field in Fields)
            {
                if (!json.TryGetValue(field.Name, out var token))
                    continue;

                var plainType = PlainType(field.FieldType);
                var fieldValue = plainType == null
                    ? token.ToObject(field.FieldType, serializer)
                    : Convert(token.ToObject(plainType, serializer), plainType, field.FieldType);
                field.SetValue(result, fieldValue);
            }
            return (T)result;
        }

        /// <summary>
        /// The string or bool a wrapper type converts to implicitly, or null for a plain type.
        /// </summary>
        private static Type PlainType(Type type)
        {
            // Primitives, strings and enums need no conversion and go straight to the serializer.
            if (type.IsPrimitive || type == typeof(string) || type.IsEnum)
                return null;
            // String is tried before bool, so a type that converts to both is written as text.
            if (FindImplicit(type, type, typeof(string)) != null)
                return typeof(string);
            if (FindImplicit(type, type, typeof(bool)) != null)
                return typeof(bool);
            return null;
        }

        private static object Convert(object value, Type from, Type to)
        {
            // The conversion out of a wrapper is found on the wrapper itself, and the one back is
            // found on the target. Reading a NetworkBool, for example, looks on NetworkBool for
            // op_Implicit(bool). A wrapper must therefore declare conversions in both directions.
            var op = FindImplicit(from == typeof(string) || from == typeof(bool) ? to : from, from, to);
            return op.Invoke(null, new[] { value });
        }

        private static MethodInfo FindImplicit(Type declaring, Type from, Type to)
        {
            return declaring.GetMethods(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(m => m.Name == "op_Implicit" && m.ReturnType == to && m.GetParameters()[0].ParameterType == from);
        }
    }
}
