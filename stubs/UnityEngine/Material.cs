// Stand-in for UnityEngine.Material: a shader plus named colour, float, vector and texture values.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        internal readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();

        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            foreach (var kv in source.m_Values) m_Values[kv.Key] = kv.Value;
        }

        public Shader shader { get; set; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public int renderQueue { get; set; }
        public bool enableInstancing { get; set; }

        /// <summary>
        /// Only values set on this material count here, whereas Unity answers from the shader's
        /// properties, so a property the shader has but nobody set gives false in this stub and
        /// true in Unity; unset getters likewise give zero or default here rather than the shader's
        /// default.
        /// </summary>
        public bool HasProperty(string name) => m_Values.ContainsKey(name);
        public bool HasProperty(int nameID) => m_Values.ContainsKey(NameOf(nameID));

        public Color GetColor(string name) => m_Values.TryGetValue(name, out var v) && v is Color c ? c : default;
        public Color GetColor(int nameID) => GetColor(NameOf(nameID));
        public void SetColor(string name, Color value) => m_Values[name] = value;
        public void SetColor(int nameID, Color value) => SetColor(NameOf(nameID), value);
        public float GetFloat(string name) => m_Values.TryGetValue(name, out var v) && v is float f ? f : 0f;
        public float GetFloat(int nameID) => GetFloat(NameOf(nameID));
        public void SetFloat(string name, float value) => m_Values[name] = value;
        public void SetFloat(int nameID, float value) => SetFloat(NameOf(nameID), value);
        public Vector4 GetVector(string name) => m_Values.TryGetValue(name, out var v) && v is Vector4 f ? f : default;
        public void SetVector(string name, Vector4 value) => m_Values[name] = value;
        public void SetVector(int nameID, Vector4 value) => SetVector(NameOf(nameID), value);
        public Texture GetTexture(string name) => m_Values.TryGetValue(name, out var v) ? v as Texture : null;
        public void SetTexture(string name, Texture value) => m_Values[name] = value;
        public void SetTexture(int nameID, Texture value) => SetTexture(NameOf(nameID), value);
        public void EnableKeyword(string keyword) => m_Values["keyword:" + keyword] = true;
        public void DisableKeyword(string keyword) => m_Values.Remove("keyword:" + keyword);
        public bool IsKeywordEnabled(string keyword) => m_Values.ContainsKey("keyword:" + keyword);

        /// <summary>
        /// A name ID becomes a key of its own, "#" plus the number, and is never mapped back to a
        /// property name as Unity does, so a value set by ID is not found by the string overloads
        /// and the other way round.
        /// </summary>
        static string NameOf(int nameID) => "#" + nameID;

        public bool HasColor(string name) => m_Values.ContainsKey(name);
        public bool HasFloat(string name) => m_Values.ContainsKey(name);
        public bool HasTexture(string name) => m_Values.ContainsKey(name);
        public void SetInt(string name, int value) => m_Values[name] = value;
        public void SetInt(int nameID, int value) => SetInt(NameOf(nameID), value);
        public int GetInt(string name) => m_Values.TryGetValue(name, out var v) && v is int i ? i : 0;
        public int GetInt(int nameID) => GetInt(NameOf(nameID));
        public void SetInteger(string name, int value) => SetInt(name, value);
        public void SetInteger(int nameID, int value) => SetInt(nameID, value);
        public int GetInteger(string name) => GetInt(name);
        public Texture GetTexture(int nameID) => GetTexture(NameOf(nameID));
        public Vector4 GetVector(int nameID) => GetVector(NameOf(nameID));
        public void SetMatrix(string name, Matrix4x4 value) => m_Values[name] = value;
        public void SetMatrix(int nameID, Matrix4x4 value) => SetMatrix(NameOf(nameID), value);
        public void SetTextureOffset(string name, Vector2 value) => m_Values[name + "_ST_offset"] = value;
        public Vector2 GetTextureOffset(string name) => m_Values.TryGetValue(name + "_ST_offset", out var v) && v is Vector2 o ? o : Vector2.zero;
        public void SetTextureScale(string name, Vector2 value) => m_Values[name + "_ST_scale"] = value;
        public Vector2 GetTextureScale(string name) => m_Values.TryGetValue(name + "_ST_scale", out var v) && v is Vector2 o ? o : Vector2.one;
        public Vector2 mainTextureOffset { get => GetTextureOffset("_MainTex"); set => SetTextureOffset("_MainTex", value); }
        public Vector2 mainTextureScale { get => GetTextureScale("_MainTex"); set => SetTextureScale("_MainTex", value); }
        public void SetFloatArray(string name, float[] values) => m_Values[name] = values;
        public void SetFloatArray(int nameID, float[] values) => SetFloatArray(NameOf(nameID), values);
        public void SetVectorArray(string name, Vector4[] values) => m_Values[name] = values;
        public void SetVectorArray(int nameID, Vector4[] values) => SetVectorArray(NameOf(nameID), values);
        public void SetBuffer(string name, ComputeBuffer value) => m_Values[name] = value;
        public void SetBuffer(int nameID, ComputeBuffer value) => SetBuffer(NameOf(nameID), value);
        public void CopyPropertiesFromMaterial(Material mat) { foreach (var kv in mat.m_Values) m_Values[kv.Key] = kv.Value; }
        /// <summary>
        /// SetOverrideTag and SetPass do nothing in this stub, and passCount is fixed at 1, where
        /// Unity's value depends on the shader.
        /// </summary>
        public void SetOverrideTag(string tag, string val) { }
        public void SetPass(int pass) { }
        public int passCount => 1;

        /// <summary>A shader tag; shaders here carry none, so the default value.</summary>
        public string GetTag(string tag, bool searchFallbacks) => "";
        public string GetTag(string tag, bool searchFallbacks, string defaultValue) => defaultValue;
    }
}
