/*
 * Generates beam geometry on the CPU. BuildConfig turns authored data into a clamped config, and
 * GetOrCreateShared keeps one mesh per distinct config. Create builds the positions and triangles
 * for either the cone or the flat sheet profile. Configs made through BuildRuntimeConfig always
 * have at least three sides, one segment and a positive length. Create itself does not re-check
 * these bounds.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VolumetricLightBeamEntity
{
    /// <summary>
    /// Builds the procedural beam meshes: a truncated cone along +Z from radiusStart at the origin
    /// to radiusEnd at maxDistance (optionally capped at the start), or a flat scanner sheet in
    /// the XZ plane. Shared meshes are cached per config.
    /// </summary>
    public static class VolumeLightBeamMeshGenerator
    {
        /// <summary>
        /// Fewer than three sides cannot enclose a ring, and zero segments would divide by zero in
        /// Create.
        /// </summary>
        private const int MinSides = 3;
        private const int MinSegments = 1;

        /// <summary>
        /// The cache is static and never evicted, so each distinct config keeps its mesh for the
        /// life of the process. Lookups rely on BeamMeshConfig equality and hashing.
        /// </summary>
        private static readonly Dictionary<BeamMeshConfig, Mesh> s_Shared = new Dictionary<BeamMeshConfig, Mesh>();

        /// <summary>
        /// The config for a beam's authored data. The length is extended by the largest tilt and
        /// the end radius follows the spot angle, never below the start radius.
        /// </summary>
        public static BeamMeshConfig BuildConfig(BeamAuthoringData data)
        {
            // Tilt can push the beam further out, so the larger tilt component lengthens it. For
            // example, fallOffEnd 10 with tilt (0.5, -2) gives a length of 12.
            float maxTiltOffset = Mathf.Max(Mathf.Abs(data.tiltFactor.x), Mathf.Abs(data.tiltFactor.y));
            float maxDistance = Mathf.Max(0.0001f, data.fallOffEnd + maxTiltOffset);
            // The cone edge uses half the spot angle. A 60 degree spot over length 12 gives
            // tan(30°) × 12 ≈ 6.93. The two Max calls below keep that result at least 0.0001 and
            // never below the start radius, so the cone never narrows.
            float radiusEnd = Mathf.Tan(data.spotAngleDeg * Mathf.Deg2Rad * 0.5f) * maxDistance;
            radiusEnd = Mathf.Max(radiusEnd, 0.0001f);
            radiusEnd = Mathf.Max(radiusEnd, data.coneRadiusStart);
            return BuildRuntimeConfig(data.geomSides, data.geomSegments, data.geomCap, maxDistance, data.coneRadiusStart, radiusEnd, BeamMeshProfile.Cone);
        }

        internal static BeamMeshConfig BuildRuntimeConfig(int sides, int segments, bool cap, float maxDistance, float radiusStart, float radiusEnd, BeamMeshProfile profile)
        {
            // The clamps keep the mesh buildable: a minimum of 3 sides and 1 segment, a length of
            // at least 0.0001, and radii of at least 0.
            return new BeamMeshConfig
            {
                sides = Mathf.Max(MinSides, sides),
                segments = Mathf.Max(MinSegments, segments),
                cap = cap,
                maxDistance = Mathf.Max(0.0001f, maxDistance),
                radiusStart = Mathf.Max(0f, radiusStart),
                radiusEnd = Mathf.Max(0f, radiusEnd),
                profile = profile
            };
        }

        public static Mesh GetOrCreateShared(BeamMeshConfig config)
        {
            // A cached mesh that Unity has destroyed compares equal to null, so it is rebuilt and
            // overwrites the stale entry.
            if (s_Shared.TryGetValue(config, out Mesh mesh) && mesh != null)
                return mesh;

            mesh = Create(config);
            s_Shared[config] = mesh;
            return mesh;
        }

        public static Mesh Create(BeamMeshConfig config)
        {
            var vertices = new List<Vector3>();
            var triangles = new List<int>();

            if (config.profile == BeamMeshProfile.ScannerSheet)
            {
                // The sheet has segments + 1 rows of two vertices each. For example, 2 segments
                // give 6 vertices and 12 indices.
                for (int s = 0; s <= config.segments; s++)
                {
                    float t = (float)s / config.segments;
                    float z = t * config.maxDistance;
                    float halfWidth = Mathf.Lerp(config.radiusStart, config.radiusEnd, t);
                    vertices.Add(new Vector3(-halfWidth, 0f, z));
                    vertices.Add(new Vector3(halfWidth, 0f, z));
                    if (s > 0)
                    {
                        // a is the left vertex of the previous row. Each quad between two rows
                        // becomes two triangles.
                        int a = (s - 1) * 2;
                        triangles.AddRange(new[] { a, a + 2, a + 1, a + 1, a + 2, a + 3 });
                    }
                }
            }
            else
            {
                // The cone has segments + 1 rings of `sides` vertices each. For example, 8 sides
                // and 2 segments give 24 vertices and 2 × 8 × 6 = 96 indices.
                int ring = config.sides;
                for (int s = 0; s <= config.segments; s++)
                {
                    float t = (float)s / config.segments;
                    float z = t * config.maxDistance;
                    float radius = Mathf.Lerp(config.radiusStart, config.radiusEnd, t);
                    for (int i = 0; i < ring; i++)
                    {
                        float angle = 2f * Mathf.PI * i / ring;
                        vertices.Add(new Vector3(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius, z));
                    }

                    // The first ring has nothing behind it to join to, so triangles start from the
                    // second ring.
                    if (s == 0)
                        continue;

                    int prev = (s - 1) * ring;
                    int cur = s * ring;
                    for (int i = 0; i < ring; i++)
                    {
                        // The modulo joins the last side back to the first, closing the tube.
                        int next = (i + 1) % ring;
                        triangles.AddRange(new[] { prev + i, cur + i, prev + next, prev + next, cur + i, cur + next });
                    }
                }

                // A cap is added only when the start radius is positive. The fan reuses ring 0,
                // indices 0 to ring − 1, which sits at z = 0 around the new centre vertex.
                if (config.cap && config.radiusStart > 0f)
                {
                    int center = vertices.Count;
                    vertices.Add(Vector3.zero);
                    for (int i = 0; i < ring; i++)
                        triangles.AddRange(new[] { center, (i + 1) % ring, i });
                }
            }

            // The name always includes the sides, even for sheets, where sides do not shape the
            // mesh.
            var mesh = new Mesh { name = $"VLBE_Beam_{config.profile}_{config.sides}x{config.segments}" };
            mesh.vertices = vertices.ToArray();
            mesh.triangles = triangles.ToArray();
            // Only positions, triangles and bounds are set; no normals or UVs are produced.
            mesh.RecalculateBounds();
            return mesh;
        }
    }
}
