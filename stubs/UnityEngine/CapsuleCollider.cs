// Stand-in for UnityEngine.CapsuleCollider; direction 0, 1, 2 is the x, y, z axis.
namespace UnityEngine
{
    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;

        internal override Bounds LocalBounds
        {
            get
            {
                var size = Vector3.one * (radius * 2f);
                size[direction] = Mathf.Max(height, radius * 2f);
                return new Bounds(center, size);
            }
        }
    }
}
