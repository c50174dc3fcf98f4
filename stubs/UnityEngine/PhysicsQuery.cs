// Stand-in helper for the physics queries of UnityEngine.Physics and PhysicsScene: shapes are tested
// against each enabled collider's world bounds.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    internal static class PhysicsQuery
    {
        internal static IEnumerable<Collider> Candidates(int layerMask, QueryTriggerInteraction triggers) =>
            Object.FindObjectsOfType<Collider>()
                .Where(c => c.enabled && ((1 << c.gameObject.layer) & layerMask) != 0)
                .Where(c => !c.isTrigger || triggers != QueryTriggerInteraction.Ignore)
                .Where(c => !Physics.IsIgnored(c));

        /// <summary>
        /// The capsule's bounding box is tested against collider bounds, so more colliders can
        /// count as overlapping than in Unity's exact test.
        /// </summary>
        internal static int OverlapCapsule(Vector3 point0, Vector3 point1, float radius, Collider[] results, int layerMask, QueryTriggerInteraction triggers)
        {
            var shape = new Bounds(point0, Vector3.zero);
            shape.Encapsulate(point1);
            shape.Expand(radius * 2f);
            int count = 0;
            foreach (var c in Candidates(layerMask, triggers))
            {
                if (count >= results.Length) break;
                if (c.bounds.Intersects(shape)) results[count++] = c;
            }
            return count;
        }

        internal static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction triggers)
        {
            hitInfo = default;
            var ray = new Ray(origin, direction);
            bool found = false;
            foreach (var c in Candidates(layerMask, triggers))
            {
                var b = c.bounds;
                b.Expand(radius * 2f);
                if (b.IntersectRay(ray, out var distance) && distance <= maxDistance && (!found || distance < hitInfo.distance))
                {
                    found = true;
                    // The normal is the reversed cast direction, not the surface normal Unity
                    // reports.
                    hitInfo = new RaycastHit { collider = c, distance = distance, point = ray.GetPoint(distance), normal = -ray.direction };
                }
            }
            return found;
        }
    }
}
