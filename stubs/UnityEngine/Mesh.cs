// Stand-in for UnityEngine.Mesh: vertices, uvs and triangles with real bounds and flat normals.
namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];

        public Vector3[] vertices { get => (Vector3[])m_Vertices.Clone(); set { m_Vertices = value ?? new Vector3[0]; RecalculateBounds(); } }
        public Vector2[] uv { get; set; } = new Vector2[0];
        public int[] triangles { get; set; } = new int[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public int vertexCount => m_Vertices.Length;
        public Bounds bounds { get; set; }
        /// <summary>
        /// Always true, and UploadMeshData below does nothing; in Unity, UploadMeshData(true) frees
        /// the CPU copy and makes isReadable false.
        /// </summary>
        public bool isReadable => true;

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { bounds = default; return; }
            var b = new Bounds(m_Vertices[0], Vector3.zero);
            foreach (var v in m_Vertices) b.Encapsulate(v);
            bounds = b;
        }

        public void RecalculateNormals()
        {
            var n = new Vector3[m_Vertices.Length];
            var t = triangles;
            for (int i = 0; i + 2 < t.Length; i += 3)
            {
                var face = Vector3.Cross(m_Vertices[t[i + 1]] - m_Vertices[t[i]], m_Vertices[t[i + 2]] - m_Vertices[t[i]]);
                n[t[i]] += face; n[t[i + 1]] += face; n[t[i + 2]] += face;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            normals = n;
        }

        readonly System.Collections.Generic.List<int[]> m_SubMeshes = new System.Collections.Generic.List<int[]>();
        public Vector4[] tangents { get; set; } = new Vector4[0];
        public Vector2[] uv2 { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        public Color32[] colors32 { get; set; } = new Color32[0];
        public BoneWeight[] boneWeights { get; set; } = new BoneWeight[0];
        public Matrix4x4[] bindposes { get; set; } = new Matrix4x4[0];
        public Rendering.IndexFormat indexFormat { get; set; }
        public int blendShapeCount => 0;
        /// <summary>Submesh 0 is `triangles`; later submeshes are kept beside it.</summary>
        public int subMeshCount
        {
            get => m_SubMeshes.Count + 1;
            set { while (m_SubMeshes.Count + 1 < value) m_SubMeshes.Add(new int[0]); while (m_SubMeshes.Count + 1 > value && m_SubMeshes.Count > 0) m_SubMeshes.RemoveAt(m_SubMeshes.Count - 1); }
        }
        public void SetTriangles(int[] tris, int submesh)
        {
            if (submesh == 0) { triangles = tris; return; }
            if (subMeshCount <= submesh) subMeshCount = submesh + 1;
            m_SubMeshes[submesh - 1] = tris;
        }
        public void SetTriangles(System.Collections.Generic.List<int> tris, int submesh) => SetTriangles(tris.ToArray(), submesh);
        /// <summary>
        /// The topology is ignored and the indices are stored as triangles, while Unity keeps the
        /// topology of each submesh.
        /// </summary>
        public void SetIndices(int[] indices, MeshTopology topology, int submesh) => SetTriangles(indices, submesh);
        public int[] GetTriangles(int submesh) => submesh == 0 ? triangles : m_SubMeshes[submesh - 1];
        public int[] GetIndices(int submesh) => GetTriangles(submesh);
        public void SetVertices(System.Collections.Generic.List<Vector3> inVertices) => vertices = inVertices.ToArray();
        public void SetNormals(System.Collections.Generic.List<Vector3> inNormals) => normals = inNormals.ToArray();
        /// <summary>
        /// Every channel other than 0 lands in uv2, and the Vector4 overload drops z and w; Unity
        /// fills the matching uvN and keeps all four parts.
        /// </summary>
        public void SetUVs(int channel, System.Collections.Generic.List<Vector2> uvs) { if (channel == 0) uv = uvs.ToArray(); else uv2 = uvs.ToArray(); }
        public void SetUVs(int channel, System.Collections.Generic.List<Vector4> uvs) => SetUVs(channel, uvs.ConvertAll(v => new Vector2(v.x, v.y)));
        public void SetColors(System.Collections.Generic.List<Color> inColors) => colors = inColors.ToArray();
        public void Clear() { vertices = new Vector3[0]; triangles = new int[0]; m_SubMeshes.Clear(); normals = new Vector3[0]; uv = new Vector2[0]; uv2 = new Vector2[0]; colors = new Color[0]; tangents = new Vector4[0]; }
        public void Clear(bool keepVertexLayout) => Clear();
        /// <summary>
        /// Does nothing, so tangents keep whatever was assigned; Unity computes them from the
        /// normals and UVs.
        /// </summary>
        public void RecalculateTangents() { }
        public void MarkDynamic() { }
        public void UploadMeshData(bool markNoLongerReadable) { }
        public void Optimize() { }

        public uint GetIndexStart(int submesh)
        {
            uint start = 0;
            for (int i = 0; i < submesh; i++) start += (uint)GetTriangles(i).Length;
            return start;
        }
        public uint GetIndexCount(int submesh) => (uint)GetTriangles(submesh).Length;
        public uint GetBaseVertex(int submesh) => 0;
        public int GetBlendShapeIndex(string blendShapeName) => -1;
        public string GetBlendShapeName(int shapeIndex) => "";

        public Vector2[] uv3 { get; set; } = new Vector2[0];
        public Vector2[] uv4 { get; set; } = new Vector2[0];
        public Vector2[] uv5 { get; set; } = new Vector2[0];
        public Vector2[] uv6 { get; set; } = new Vector2[0];
        public Vector2[] uv7 { get; set; } = new Vector2[0];
        public Vector2[] uv8 { get; set; } = new Vector2[0];
    }
}
