/*
 * Stores per-material environment shader values as a ScriptableObject asset, with each material
 * holding a list of named float, color, vector or texture values. FieldProperties works as a small
 * map over that list, looking entries up by ordinal name. It keeps two kinds of change flag: one
 * for the whole list, raised by every SetValue, and one per value, raised only when the stored
 * value really changes. A reader can poll ConsumeDirty or HasAnyDirtyField and then call
 * ClearAllDirtyFlags. SetIfChanged skips writes of equal values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Elrenex.GPUInstancing
{
    [CreateAssetMenu(fileName = "VFX_EnvironmentPropertiesConfig", menuName = "GPUInstancing/VFX_Environment Properties Config")]
    public class VFX_EnvironmentPropertiesConfig : ScriptableObject
    {
        public List<MaterialConfig> Configs = new List<MaterialConfig>();
    }

    [Serializable]
    public class MaterialConfig
    {
        public string name;
        public FieldProperties fieldProperties;
    }

    [Serializable]
    public class FieldProperties
    {
        /// <summary>
        /// Not serialized. It starts true on a new instance, so the first ConsumeDirty reports a
        /// change.
        /// </summary>
        [NonSerialized] private bool _configDirty = true;

        public List<FieldEntry> fields = new List<FieldEntry>();

        // Mark config as changed manually (call when value changed)
        public void MarkDirty() => _configDirty = true;

        // Returns true if configDirty was set, and resets flag
        public bool ConsumeDirty()
        {
            var wasDirty = _configDirty;
            _configDirty = false;
            return wasDirty;
        }

        // Return true if any property marked dirty (value changed)
        public bool HasAnyDirtyField()
        {
            foreach (var field in fields)
            {
                // Entries without a value holder are skipped.
                if (field.value?.IsDirty == true)
                    return true;
            }

            return false;
        }

        // Clear all property dirty flags after processing
        public void ClearAllDirtyFlags()
        {
            foreach (var field in fields)
            {
                field.value?.ClearDirty();
            }
        }

        /// <summary>
        /// Only the first entry with the exact name is read. Returns false when the name is empty
        /// or absent, or when its value is null, as with an unset texture. Floats, colors and
        /// vectors come back boxed.
        /// </summary>
        public bool TryGetValue(string propertyName, out object value)
        {
            value = null;
            if (string.IsNullOrEmpty(propertyName)) return false;

            foreach (var kvp in fields)
            {
                if (!string.Equals(kvp.propertyName, propertyName, StringComparison.Ordinal)) continue;
                value = kvp.value?.GetValue();
                return value != null;
            }

            return false;
        }

        /// <summary>
        /// Finds the first entry with this name or appends a new one, and creates its value holder
        /// if needed. The list flag is raised even when the value is unchanged, while the per-value
        /// flag rises only on a real change.
        /// </summary>
        public void SetValue(string propertyName, object value, FieldProperties.FieldValue.ValueType type)
        {
            var kvp = fields.Find(e => string.Equals(e.propertyName, propertyName, StringComparison.Ordinal));
            if (kvp == null)
                fields.Add(kvp = new FieldEntry { propertyName = propertyName });

            if (kvp.value == null) kvp.value = new FieldValue();

            kvp.value.SetValue(value, type);

            MarkDirty();
        }

        // Helper class for inspector list
        [Serializable]
        public class FieldEntry
        {
            public string propertyName;
            public FieldValue value;
        }

        // Value holder for inspector & runtime management
        [Serializable]
        public class FieldValue
        {
            public enum ValueType
            {
                Float,
                Color,
                Vector,
                Texture
            }

            /// <summary>
            /// Selects which of the four stored slots GetValue returns; the other slots keep their
            /// old contents.
            /// </summary>
            public ValueType type;
            [SerializeField] private float floatValue;
            [SerializeField] private Color colorValue;
            [SerializeField] private Vector4 vectorValue;
            [SerializeField] private Texture textureValue;
            /// <summary>
            /// Also not serialized, and true on a new instance.
            /// </summary>
            [NonSerialized] private bool _isDirty = true;

            public object GetValue()
            {
                switch (type)
                {
                    case ValueType.Float: return floatValue;
                    case ValueType.Color: return colorValue;
                    case ValueType.Vector: return vectorValue;
                    case ValueType.Texture: return textureValue;
                    default: return null;
                }
            }

            /// <summary>
            /// The object must already be of the matching C# type, because each case unboxes or
            /// casts it. For example, a boxed int 5 passed with ValueType.Float throws
            /// InvalidCastException; the int overload of SetIfChanged converts to float before
            /// calling in.
            /// </summary>
            public void SetValue(object value, ValueType type)
            {
                this.type = type;
                var changed = false;

                switch (type)
                {
                    case ValueType.Float:
                        // A float within Mathf.Approximately of the stored one counts as
                        // unchanged. Colors and vectors use their == operators, and textures use
                        // Unity object equality.
                        if (!Mathf.Approximately(floatValue, (float)value))
                        {
                            floatValue = (float)value;
                            changed = true;
                        }

                        break;
                    case ValueType.Color:
                        if (colorValue != (Color)value)
                        {
                            colorValue = (Color)value;
                            changed = true;
                        }

                        break;
                    case ValueType.Vector:
                        if (vectorValue != (Vector4)value)
                        {
                            vectorValue = (Vector4)value;
                            changed = true;
                        }

                        break;
                    case ValueType.Texture:
                        if (textureValue != (Texture)value)
                        {
                            textureValue = (Texture)value;
                            changed = true;
                        }

                        break;
                }

                // An unchanged value leaves the flag as it was. Only ClearDirty ever lowers it.
                if (changed) _isDirty = true;
            }

            public bool IsDirty => _isDirty;

            public void ClearDirty() => _isDirty = false;
        }
    }

    public static class FieldPropertiesExtensions
    {
        public static bool SetIfChanged(this FieldProperties fp, string name, float value)
        {
            // A missing or non-float entry is always written, so setting 0 on a new name creates
            // the entry.
            if (fp.TryGetValue(name, out var v) && v is float cur && Mathf.Approximately(cur, value)) return false;
            // Writing also raises the list-level flag through SetValue; returning true tells the
            // caller that a write happened.
            fp.SetValue(name, value, FieldProperties.FieldValue.ValueType.Float);
            return true;
        }

        /// <summary>
        /// An int is stored as a float, so 3 and 3f compare as the same value.
        /// </summary>
        public static bool SetIfChanged(this FieldProperties fp, string name, int value)
            => fp.SetIfChanged(name, (float)value);

        public static bool SetIfChanged(this FieldProperties fp, string name, Color value)
        {
            // A missing entry is always written, so setting black on a new name creates the entry.
            if (fp.TryGetValue(name, out var v) && v is Color cur && cur == value) return false;
            fp.SetValue(name, value, FieldProperties.FieldValue.ValueType.Color);
            return true;
        }

        public static bool SetIfChanged(this FieldProperties fp, string name, Vector4 value)
        {
            // A missing entry is always written, so setting Vector4.zero on a new name creates
            // the entry.
            if (fp.TryGetValue(name, out var v) && v is Vector4 cur && cur == value) return false;
            fp.SetValue(name, value, FieldProperties.FieldValue.ValueType.Vector);
            return true;
        }
    }
}
