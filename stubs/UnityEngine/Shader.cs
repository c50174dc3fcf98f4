// Stand-in for UnityEngine.Shader: a named shader; Find returns a shader of that name.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();

        /// <summary>
        /// Unlike Unity, which returns null for an unknown name, this never returns null.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };

        public static int PropertyToID(string name)
        {
            lock (s_Ids)
            {
                if (!s_Ids.TryGetValue(name, out var id)) s_Ids[name] = id = s_Ids.Count + 1;
                return id;
            }
        }

        static readonly Dictionary<string, object> s_Globals = new Dictionary<string, object>();
        public int maximumLOD { get; set; }
        public bool isSupported => true;
        public static void SetGlobalFloat(string name, float value) => s_Globals[name] = value;
        public static void SetGlobalFloat(int nameID, float value) => s_Globals["#" + nameID] = value;
        public static void SetGlobalColor(string name, Color value) => s_Globals[name] = value;
        public static void SetGlobalColor(int nameID, Color value) => s_Globals["#" + nameID] = value;
        public static void SetGlobalVector(string name, Vector4 value) => s_Globals[name] = value;
        public static void SetGlobalVector(int nameID, Vector4 value) => s_Globals["#" + nameID] = value;
        public static void SetGlobalTexture(string name, Texture value) => s_Globals[name] = value;
        public static void SetGlobalTexture(int nameID, Texture value) => s_Globals["#" + nameID] = value;
        public static void SetGlobalInt(string name, int value) => s_Globals[name] = value;
        public static void SetGlobalInt(int nameID, int value) => s_Globals["#" + nameID] = value;
        public static void SetGlobalMatrix(int nameID, Matrix4x4 value) => s_Globals["#" + nameID] = value;
        /// <summary>
        /// Values set through an ID are stored apart from names, so this reads 0 for them, unlike
        /// Unity.
        /// </summary>
        public static float GetGlobalFloat(string name) => s_Globals.TryGetValue(name, out var v) && v is float f ? f : 0f;
        public static void EnableKeyword(string keyword) { }
        public static void DisableKeyword(string keyword) { }
        public static bool IsKeywordEnabled(string keyword) => false;
    }
}
