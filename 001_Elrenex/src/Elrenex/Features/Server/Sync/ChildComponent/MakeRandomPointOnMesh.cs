using UnityEngine;

namespace Elrenex.Features.Server.Sync.ChildComponent
{
    /// <summary>
    /// Picks random points on the surface of a mesh, in world space: a triangle is chosen with a chance in proportion
    /// to its area, then a uniform point inside it. ShapeSpaceMovementFollower wanders between such points.
    /// </summary>
    public class MakeRandomPointOnMesh : MonoBehaviour
    {
        private MeshFilter _meshFilter;

        public void SetMeshFilter(MeshFilter meshFilter)
        {
            _meshFilter = meshFilter;
        }

        public Vector3 GetRandomPointOnMesh()
        {
            var mesh = _meshFilter != null ? _meshFilter.sharedMesh : null;
            if (mesh == null) return transform.position;

            var vertices = mesh.vertices;
            var triangles = mesh.triangles;
            int count = triangles.Length / 3;
            if (count == 0) return transform.position;

            var areas = new float[count];
            float total = 0f;
            for (int i = 0; i < count; i++)
            {
                var a = vertices[triangles[i * 3]];
                var b = vertices[triangles[i * 3 + 1]];
                var c = vertices[triangles[i * 3 + 2]];
                total += Vector3.Cross(b - a, c - a).magnitude * 0.5f;
                areas[i] = total;
            }

            float pick = Random.Range(0f, total);
            int triangle = 0;
            while (triangle < count - 1 && areas[triangle] < pick) triangle++;

            float r1 = Random.value;
            float r2 = Random.value;
            if (r1 + r2 > 1f)
            {
                r1 = 1f - r1;
                r2 = 1f - r2;
            }

            var p0 = vertices[triangles[triangle * 3]];
            var p1 = vertices[triangles[triangle * 3 + 1]];
            var p2 = vertices[triangles[triangle * 3 + 2]];
            var local = p0 + r1 * (p1 - p0) + r2 * (p2 - p0);
            return _meshFilter.transform.TransformPoint(local);
        }
    }
}
