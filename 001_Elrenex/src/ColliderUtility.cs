using UnityEngine;

public static class ColliderUtility
{
    // Non-convex MeshColliders don't support ClosestPoint; for those the mesh triangles are searched instead.
    public static Vector3 GetClosestPoint(Collider collider, Vector3 worldPoint)
    {
        if (collider == null) return worldPoint;

        // ClosestPoint supports only convex mesh colliders, so for others the closest point is
        // found by searching the mesh triangles.
        if (collider is MeshCollider meshCollider && !meshCollider.convex)
            return ClosestPointOnMesh(meshCollider, worldPoint);

        return collider.ClosestPoint(worldPoint);
    }

    // Iterates triangles to find the true closest point on the mesh surface.
    // Falls back gracefully if mesh is not accessible.
    public static Vector3 ClosestPointOnMesh(MeshCollider meshCollider, Vector3 worldPoint)
    {
        if (meshCollider == null || meshCollider.sharedMesh == null) return worldPoint;

        var mesh       = meshCollider.sharedMesh;
        var transform  = meshCollider.transform;
        // The search runs in mesh local space and maps the result back, which keeps scale and
        // rotation consistent.
        Vector3 localPoint = transform.InverseTransformPoint(worldPoint);

        Vector3 closest  = localPoint;
        float   minSqDist = float.MaxValue;

        // Reading vertices and triangles copies the arrays each call and needs a readable mesh.
        var verts = mesh.vertices;
        var tris  = mesh.triangles;

        for (int i = 0; i < tris.Length; i += 3)
        {
            Vector3 a = verts[tris[i]];
            Vector3 b = verts[tris[i + 1]];
            Vector3 c = verts[tris[i + 2]];

            Vector3 closestOnTriangle = ClosestPointOnTriangle(localPoint, a, b, c);
            float sqDist = (localPoint - closestOnTriangle).sqrMagnitude;

            if (sqDist < minSqDist)
            {
                minSqDist = sqDist;
                closest   = closestOnTriangle;
            }
        }

        return transform.TransformPoint(closest);
    }

    // Standard closest-point-on-triangle algorithm.
    private static Vector3 ClosestPointOnTriangle(Vector3 point, Vector3 a, Vector3 b, Vector3 c)
    {
        Vector3 ab = b - a, ac = c - a, ap = point - a;
        float d1 = Vector3.Dot(ab, ap), d2 = Vector3.Dot(ac, ap);
        // Each early return checks one Voronoi region of the triangle: vertices a, b, c, then
        // edges ab, ac, bc; otherwise the point projects inside.
        if (d1 <= 0f && d2 <= 0f) return a;

        Vector3 bp = point - b;
        float d3 = Vector3.Dot(ab, bp), d4 = Vector3.Dot(ac, bp);
        if (d3 >= 0f && d4 <= d3) return b;

        Vector3 cp = point - c;
        float d5 = Vector3.Dot(ab, cp), d6 = Vector3.Dot(ac, cp);
        if (d6 >= 0f && d5 <= d6) return c;

        float vc = d1 * d4 - d3 * d2;
        if (vc <= 0f && d1 >= 0f && d3 <= 0f)
        {
            float v1 = d1 / (d1 - d3);
            return a + v1 * ab;
        }

        float vb = d5 * d2 - d1 * d6;
        if (vb <= 0f && d2 >= 0f && d6 <= 0f)
        {
            float w1 = d2 / (d2 - d6);
            return a + w1 * ac;
        }

        float va = d3 * d6 - d5 * d4;
        if (va <= 0f && (d4 - d3) >= 0f && (d5 - d6) >= 0f)
        {
            float w1 = (d4 - d3) / ((d4 - d3) + (d5 - d6));
            return b + w1 * (c - b);
        }

        // Barycentric weights of the interior projection; a degenerate zero-area triangle makes
        // this divide by zero.
        float denom = 1f / (va + vb + vc);
        float v = vb * denom;
        float w = vc * denom;
        return a + ab * v + ac * w;
    }
}
