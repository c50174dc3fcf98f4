/*
 * Positions the XR rig (head and hand transforms under an XROrigin) relative to the player.
 * SetXRToPlayer reparents the rig under a player root with a zeroed local pose. Start seeds the
 * hand controller parents before tracking takes over, and ResetCamera and FreezeXROrigin move the
 * rig back to fixed local poses.
 */
using Elrenex.Core.Log;
using Elrenex.Features.Client.XR.Input;
using Unity.XR.CoreUtils;
using UnityEngine;
using UnityEngine.InputSystem.XR;

namespace Elrenex.Features.Client.XR
{
    public class XrPoseDeviceManager : MonoBehaviour
    {
        [SerializeField] private XROrigin _xrOrigin;
        [SerializeField] private Transform _head;
        [SerializeField] private Transform _leftHand;
        [SerializeField] private Transform _rightHand;
        [SerializeField] private XRInput _xrInput;
        
        private Transform _currentParent;
        public bool IsXrSetted;

        public XRInput XRInput => _xrInput;
        public Transform Head => _head;
        public Transform LeftHand => _leftHand;
        public Transform RightHand => _rightHand;

        private void Awake()
        {
            _currentParent = transform.parent;
        }

        public void SetXRToPlayer(Transform rootKCC)
        {
            // Passing null records that no player is set and moves the rig to the scene root.
            IsXrSetted = rootKCC != null;
            
            // The pose is zeroed before reparenting with worldPositionStays false, so the rig sits
            // exactly on the player root's origin.
            ResetXrPose();
            transform.SetParent(rootKCC, false);
            transform.SetAsFirstSibling();
        }

        public void BackToClientEnvironment()
        {
        }
        
        private void ResetXrPose()
        {
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
            transform.localScale = Vector3.one;
        }
        private void Start()
        {
            // activate for the sake next line.
            _xrOrigin.Camera.GetComponent<TrackedPoseDriver>().enabled = true;

            // Override initialisation order! 
            // This TrackedPoseDriver set start position got a wrong value without this.
            var parentControllerLeftHand = _leftHand.transform.parent;
            var parentControllerRighthand = _rightHand.transform.parent;

            // The z value is 0, because the two-argument Vector3 constructor leaves it at 0.
            parentControllerLeftHand.transform.localPosition = new Vector3(-0.48f, 1.3f);
            parentControllerRighthand.transform.localPosition = new Vector3(0.48f, 1.3f);
        }

        [ContextMenu("ResetCamera")]
        public void ResetCamera()
        {
            LogHelper.Log("ResetCamera" + transform.localPosition);
            // Moves the origin so the camera sits at the world origin, aligns it to world up and
            // forward, then places the rig at local z 11. The log shows the position from before
            // the move.
            _xrOrigin.MoveCameraToWorldLocation(Vector3.zero);
            _xrOrigin.MatchOriginUpOriginForward(Vector3.up, Vector3.forward);
            transform.localPosition = new Vector3(0, 0, 11);
        }

        public void FreezeXROrigin()
        {
            // Unlike ResetXrPose, this leaves the scale unchanged.
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
        }
    }
}
