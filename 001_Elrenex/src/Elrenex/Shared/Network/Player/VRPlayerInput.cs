/*
 * Activate registers OnInput with the runner's NetworkEvents, and only the input-authority client
 * can do this. Each frame, BeforeUpdate first clears the input already sent and then writes the
 * head pose. OnInput hands the struct to Fusion and marks it for clearing. BeforeTick then reads
 * the input for this tick, keeping the last one as PreviousInput.
 */
using Elrenex.Features.Client.XR;
using Elrenex.Shared.Network.Player.Input;
using Elrenex_APP.Shared.Network.Player;
using Fusion;
using UnityEngine;

namespace Elrenex.Shared.Network.Player
{
    /// <summary>
    /// Drives the local player from the XR headset, the VR counterpart of DesktopPlayerInput: each frame it takes the
    /// head pose from the XrPoseDeviceManager into the accumulated input, sends it as the network input, and reads
    /// this tick's input of the player back for the movement code.
    /// </summary>
    [DefaultExecutionOrder(-15)]
    public class VRPlayerInput : NetworkBehaviour, IPlayerInput, IBeforeUpdate, IBeforeTick
    {
        private XRInput _accumulatedInput;
        private XRInput _currentInput;
        private XRInput _previousInput;
        private PlayerPoseSnapshot _currentPose;
        /// <summary>
        /// Set by OnInput; the next BeforeUpdate clears the accumulated input before adding new
        /// pose data.
        /// </summary>
        private bool _resetAccumulatedInput;
        private bool _isActive;
        private XrPoseDeviceManager _poseManager;

        public Vector2 RenderLookDelta { get; private set; }
        public XRInput CurrentInput => _currentInput;
        public XRInput PreviousInput => _previousInput;
        public XRInput AccumulatedInput => _accumulatedInput;
        public PlayerPoseSnapshot CurrentPose => _currentPose;

        public void SetReferences(PlayerVisualize playerVisualize)
        {
        }

        /// <summary>
        /// Writes into the accumulated input, so the flags go out with the next send and survive
        /// each clearing.
        /// </summary>
        public void SetLocomotionState(bool isFlying, bool isSwimming)
        {
            _accumulatedInput.IsFlying = isFlying;
            _accumulatedInput.IsSwimming = isSwimming;
        }

        public void Activate()
        {
            // Runs only once, and only with a runner and input authority. The pose manager is
            // looked up only here, so one created later is never found.
            if (_isActive || Runner == null || !HasInputAuthority) return;
            _poseManager = FindObjectOfType<XrPoseDeviceManager>();
            var events = Runner.GetComponent<NetworkEvents>();
            // If the runner has no NetworkEvents, the component still activates but never sends
            // input.
            if (events != null) events.OnInput.AddListener(OnInput);
            _isActive = true;
        }

        public void Deactivate()
        {
            if (!_isActive) return;
            var events = Runner != null ? Runner.GetComponent<NetworkEvents>() : null;
            if (events != null) events.OnInput.RemoveListener(OnInput);
            _isActive = false;
        }

        public override void Despawned(NetworkRunner runner, bool hasState)
        {
            Deactivate();
        }

        void IBeforeUpdate.BeforeUpdate()
        {
            if (!_isActive) return;
            // Clears what was sent last time but keeps the locomotion flags.
            if (_resetAccumulatedInput)
            {
                _resetAccumulatedInput = false;
                bool flying = _accumulatedInput.IsFlying;
                bool swimming = _accumulatedInput.IsSwimming;
                _accumulatedInput = default;
                SetLocomotionState(flying, swimming);
            }

            // With no pose manager or head, the head pose is not updated; after a clearing it
            // holds default values.
            if (_poseManager != null && _poseManager.Head != null)
            {
                _accumulatedInput.HeadPosition = _poseManager.Head.position;
                _accumulatedInput.HeadRotation = _poseManager.Head.rotation;
            }

            // Built from the local accumulated input, not from the networked tick input.
            _currentPose = new PlayerPoseSnapshot
            {
                HeadPosition = _accumulatedInput.HeadPosition,
                HeadRotation = _accumulatedInput.HeadRotation,
                LeftHandPosition = _accumulatedInput.LeftHandIKPosition,
                LeftHandRotation = _accumulatedInput.LeftHandIKRotation,
                RightHandPosition = _accumulatedInput.RightHandIKPosition,
                RightHandRotation = _accumulatedInput.RightHandIKRotation
            };
        }

        void IBeforeTick.BeforeTick()
        {
            if (Object == null) return;
            _previousInput = _currentInput;
            // The previous input shifts every tick, but the current one is replaced only when
            // input for the input authority is available, so after a miss both hold the same
            // value.
            if (Object.InputAuthority != PlayerRef.None && Runner.TryGetInputForPlayer<XRInput>(Object.InputAuthority, out var input))
            {
                _currentInput = input;
            }
        }

        private void OnInput(NetworkRunner runner, NetworkInput networkInput)
        {
            networkInput.Set(_accumulatedInput);
            _resetAccumulatedInput = true;
        }
    }
}
