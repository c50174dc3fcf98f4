/*
 * Tracked pose driver that caps how high the tracked pose can lift the view by pushing a camera
 * offset transform down by the excess height.
 */
using UnityEngine;
using UnityEngine.InputSystem.XR;

namespace Elrenex.Features.Client.XR
{
    public class AdvancedTrackedPoseDriver : TrackedPoseDriver
    {
        public bool IsSyncTranform;

        [Header("Init on runtime")]
        [SerializeField] private float _maxAvatarHeight;

        [SerializeField] private Transform _cameraXrOffset;

        public float MaxAvatarHeight
        {
            get { return _maxAvatarHeight; }
            set { _maxAvatarHeight = value; }
        }

        protected override void SetLocalTransform(Vector3 newPosition, Quaternion newRotation)
        {
            base.SetLocalTransform(newPosition, newRotation);

            // A max height of zero turns the cap off. For example, a max of 1.7 and a tracked y of
            // 1.9 put the offset at y -0.2.
            if (newPosition.y > _maxAvatarHeight && _maxAvatarHeight != 0)
            {
                var difference = -(newPosition.y - _maxAvatarHeight);
                _cameraXrOffset.transform.localPosition = new Vector3(0, difference, 0);
            }
        }
    }
}
