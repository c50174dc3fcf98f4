// Stand-in for UnityEngine.ContactPoint.
namespace UnityEngine
{
    public struct ContactPoint
    {
        /// <summary>
        /// Unity's ContactPoint properties are read-only.
        /// </summary>
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public Collider thisCollider { get; set; }
        public Collider otherCollider { get; set; }
        public float separation { get; set; }
    }
}
