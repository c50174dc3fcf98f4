// Stand-in for Unity.XR.CoreUtils' XROrigin: the rig root with its camera.
namespace Unity.XR.CoreUtils
{
    public class XROrigin : UnityEngine.MonoBehaviour
    {
        public UnityEngine.Camera Camera { get; set; }
        /// <summary>
        /// Always this GameObject here; Unity's Origin is a settable reference to the rig base.
        /// </summary>
        public UnityEngine.GameObject Origin => gameObject;
        public UnityEngine.GameObject CameraFloorOffsetObject { get; set; }

        public bool MatchOriginUpOriginForward(UnityEngine.Vector3 destinationUp, UnityEngine.Vector3 destinationForward)
        {
            transform.rotation = UnityEngine.Quaternion.LookRotation(destinationForward, destinationUp);
            return true;
        }

        public bool MoveCameraToWorldLocation(UnityEngine.Vector3 desiredWorldLocation)
        {
            if (Camera == null) return false;
            transform.position += desiredWorldLocation - Camera.transform.position;
            return true;
        }
    }
}
