// Stand-in for UnityEngine.MaterialPropertyBlock: per-renderer overrides of material values.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class MaterialPropertyBlock
    {
        internal readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();

        public bool isEmpty => m_Values.Count == 0;
        public void Clear() => m_Values.Clear();
        public void SetColor(string name, Color value) => m_Values[name] = value;
        /// <summary>
        /// As in Material, a name ID is stored under its own "#" key apart from the string name, so
        /// GetColor or GetFloat by name does not see a value set by ID, unlike Unity.
        /// </summary>
        public void SetColor(int nameID, Color value) => m_Values["#" + nameID] = value;
        public void SetFloat(string name, float value) => m_Values[name] = value;
        public void SetFloat(int nameID, float value) => m_Values["#" + nameID] = value;
        public void SetVector(string name, Vector4 value) => m_Values[name] = value;
        public void SetVector(int nameID, Vector4 value) => m_Values["#" + nameID] = value;
        public void SetTexture(string name, Texture value) => m_Values[name] = value;
        public Color GetColor(string name) => m_Values.TryGetValue(name, out var v) && v is Color c ? c : default;
        public float GetFloat(string name) => m_Values.TryGetValue(name, out var v) && v is float f ? f : 0f;
        public void SetVectorArray(int nameID, System.Collections.Generic.List<Vector4> values) => m_Values["#" + nameID] = values.ToArray();
        public void SetVectorArray(string name, Vector4[] values) => m_Values[name] = values;
    }
}
