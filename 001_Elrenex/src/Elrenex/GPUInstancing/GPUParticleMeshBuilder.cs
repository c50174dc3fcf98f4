using UnityEngine;

namespace Elrenex.GPUInstancing
{
    /// <summary>
    /// Builds a mesh containing one quad per particle slot. Each slot has 4 vertices and 6 indices,
    /// and per-vertex custom data carries the particle index used by the shader.
    /// 
    /// Vertex layout (per particle):
    ///   UV0  : (cornerX, cornerY)            - corner of quad in [0,1]
    ///   UV1  : (particleIndex, 0)            - cast to int in shader
    ///   Color: per-particle random color
    ///   Positions are left zero; the shader places the quads.
    /// </summary>
    public static class GPUParticleMeshBuilder
    {
        public static Mesh BuildQuadMesh(int maxParticles)
        {
            // Same 1..200000 range as the renderer clamp, so the mesh slot count always matches
            // the _MaxParticles value it pushes.
            maxParticles = Mathf.Clamp(maxParticles, 1, 200000);

            int particleCount = maxParticles;
            int vertexPerParticle = 4;
            int indexPerParticle = 6;
            // At 200000 particles this is 800000 vertices and 1200000 indices, well past the
            // 16-bit index limit.
            int vertexCount = particleCount * vertexPerParticle;
            int indexCount = particleCount * indexPerParticle;

            var vertices = new Vector3[vertexCount];
            var uvCorner = new Vector2[vertexCount];
            var uvIndex = new Vector2[vertexCount];
            var colors = new Color[vertexCount];
            var triangles = new int[indexCount];

            int v = 0;
            int t = 0;
            for (int p = 0; p < particleCount; p++)
            {
                // Quad corners (local space is unit around origin; we move quads in shader)
                uvCorner[v] = new Vector2(0, 0);
                // Corners run counter-clockwise from bottom-left so the two triangles below share
                // the 0-2 diagonal.
                uvCorner[v + 1] = new Vector2(0, 1);
                uvCorner[v + 2] = new Vector2(1, 1);
                uvCorner[v + 3] = new Vector2(1, 0);

                vertices[v] = Vector3.zero;     // base position; refined in shader
                vertices[v + 1] = Vector3.zero;
                vertices[v + 2] = Vector3.zero;
                vertices[v + 3] = Vector3.zero;

                // Store particle index in UV.x (cast to int in shader)
                float idx = p;
                // UV floats hold integers exactly up to 16777216, so indices up to 199999
                // round-trip to int without loss.
                uvIndex[v] = new Vector2(idx, 0);
                uvIndex[v + 1] = new Vector2(idx, 0);
                uvIndex[v + 2] = new Vector2(idx, 0);
                uvIndex[v + 3] = new Vector2(idx, 0);

                // Per-particle random color (for fallback / debug)
                float r = Hash01(p * 9781 + 1);
                float g = Hash01(p * 6271 + 3);
                float b = Hash01(p * 3343 + 5);
                var c = new Color(r, g, b, 1);
                colors[v] = c;
                colors[v + 1] = c;
                colors[v + 2] = c;
                colors[v + 3] = c;

                // Two triangles: (0,1,2) and (0,2,3)
                triangles[t] = v;
                triangles[t + 1] = v + 1;
                triangles[t + 2] = v + 2;
                triangles[t + 3] = v;
                triangles[t + 4] = v + 2;
                triangles[t + 5] = v + 3;

                v += 4;
                t += 6;
            }

            var mesh = new Mesh
            {
                name = $"GPUParticleQuadMesh_{maxParticles}"
            };
            // 16-bit indices address at most 65535 vertices; 16384 particles give 65536 vertices
            // and switch to UInt32.
            mesh.indexFormat = vertexCount > 65534 ? UnityEngine.Rendering.IndexFormat.UInt32 : UnityEngine.Rendering.IndexFormat.UInt16;
            mesh.vertices = vertices;
            mesh.uv = uvCorner;
            mesh.uv2 = uvIndex;
            mesh.colors = colors;
            mesh.triangles = triangles;
            // All positions are zero, so computed bounds would be a point and the mesh would be
            // culled; a large box keeps it drawn until the renderer sets its own.
            mesh.bounds = new Bounds(Vector3.zero, Vector3.one * 1000f);
            // Passing false keeps the CPU copy, which the renderer needs later to reassign bounds
            // and read vertexCount.
            mesh.UploadMeshData(false);
            return mesh;
        }

        private static float Hash01(int x)
        {
            // Lightweight integer hash
            unchecked
            {
                uint a = ((uint)x ^ 0xa3c59ac3u) * 0x9e3779b9u;
                uint b = (a ^ (a >> 16)) * 0x9e3779b9u;
                // Keeps the low 24 bits, so the result lies in 0..1 with 16777215 mapping to
                // exactly 1.
                return (((b ^ (b >> 16)) * 0x9e3779b9u) & 0xffffff) / 16777215f;
            }
        }
    }
}
