// Stand-in for UnityEngine.Collider: a shape on a GameObject; bounds and closest point use its box.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public bool providesContacts { get; set; }
        public float contactOffset { get; set; } = 0.01f;
        public PhysicsMaterial sharedMaterial { get; set; }
        public PhysicsMaterial material { get => sharedMaterial; set => sharedMaterial = value; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        public ArticulationBody attachedArticulationBody => GetComponentInParent<ArticulationBody>();

        /// <summary>The shape's box in local space; each shape gives its own.</summary>
        internal virtual Bounds LocalBounds => new Bounds(Vector3.zero, Vector3.zero);

        public Bounds bounds
        {
            get
            {
                var t = transform;
                var local = LocalBounds;
                var b = new Bounds(t.TransformPoint(local.center), Vector3.zero);
                var e = local.extents;
                for (int i = 0; i < 8; i++)
                    b.Encapsulate(t.TransformPoint(local.center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
                return b;
            }
        }

        /// <summary>
        /// Unity gives the closest point on the collider's own shape; here it is the closest point
        /// on the world-aligned box from bounds.
        /// </summary>
        public Vector3 ClosestPoint(Vector3 position) => bounds.ClosestPoint(position);
        public Vector3 ClosestPointOnBounds(Vector3 position) => bounds.ClosestPoint(position);
    }
}
