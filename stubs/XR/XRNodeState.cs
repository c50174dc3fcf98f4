// Stand-in for UnityEngine.XR's XRNodeState: one node's tracked pose.
namespace UnityEngine.XR
{
    public struct XRNodeState
    {
        public XRNode nodeType { get; set; }
        public bool tracked { get; set; }
        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; }

        /// <summary>
        /// Returns tracked, unlike Unity, which checks field availability.
        /// </summary>
        public bool TryGetPosition(out Vector3 value) { value = position; return tracked; }
        public bool TryGetRotation(out Quaternion value) { value = rotation; return tracked; }
    }
}
