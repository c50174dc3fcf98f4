/*
 * Drives a networked VR player's kinematic character controller (KCC) on each network tick.
 * Spawned tags the object name with the input authority's player id, caches the input component
 * and the environment's starting gravity, and defers KCC setup until the KCC has spawned. Each
 * fixed tick applies clamped look rotation. For the input-authority player it turns head movement
 * and stick input into KCC velocity and direction. It then steps the KCC by hand and handles
 * jumping and gravity. Proxies get only the KCC render update in Render.
 */
using System;
using UnityEngine;
using Example.ExpertMovement;
using Fusion;
using Fusion.Addons.KCC;
using Elrenex.Features.Client.XR;
using Elrenex.Features.Client.XR.Input;
using Elrenex.Shared.Network.Player.Input;

namespace Elrenex.Shared.Network.Player
{
    public class NetPlayerControllerForVr : NetworkBehaviour
    {
        public Transform TargetNetworkedHead => _head;
        public Transform TargetNetworkedLeftHand => _leftHand;
        public Transform TargetNetworkedRightHand => _rightHand;
        
        [SerializeField]
        private Transform _head;
        [SerializeField]
        private Transform _leftHand;
        [SerializeField]
        private Transform _rightHand;
        
        [SerializeField]
        private EnvironmentProcessor _environmentProcessor;
        [SerializeField]
        private KCC _kcc;

        [Header("Init on runtime")]
        [SerializeField]
        private NetPlayerInputHandleForVR _vrInput;
        private XrPoseDeviceManager _xrPoseDeviceManager;

        /// <summary>
        /// Scaled by the jump rotation, so it points along the chosen jump direction rather than
        /// straight up.
        /// </summary>
        private readonly Vector3 _jumpImpulse = Vector3.up * 5.0f;
        /// <summary>
        /// Captured in Spawned and restored whenever input sets neither swimming nor flying.
        /// </summary>
        private Vector3 _defaultGravity;
        /// <summary>
        /// Head position from the last tick that had input; it starts at zero, so the first delta
        /// is the full head offset.
        /// </summary>
        private Vector3 headPosLast { get; set; }

        public override void Spawned()
        {
            gameObject.name += $"[{Object.InputAuthority.PlayerId}]";
            
            _vrInput = GetComponent<NetPlayerInputHandleForVR>();
            _defaultGravity = _environmentProcessor.Gravity;
            // InitializeKcc throws if it runs before the KCC reports itself spawned.
            _kcc.InvokeOnSpawn(InitializeKcc);
        }

        private void InitializeKcc(KCC kcc)
        {
            if (kcc.IsSpawned == false)
            {
                throw new InvalidOperationException("The KCC is not spawned yet!");
            }

            // Manual update of KCC enables look rotation interpolation when rendering over the fixed update rate.
            kcc.SetManualUpdate(true);
        }

        public override void FixedUpdateNetwork()
        {
            var input = _vrInput.CurrentInput;

            // The delta is trimmed so pitch stays within -90 to 90 degrees; at pitch 80 a
            // requested +20 becomes +10.
            Vector2 lookRotationDelta = KCCUtility.GetClampedEulerLookRotationDelta(_kcc.FixedData.GetLookRotation(true, true), input.LookRotationDelta, -90, 90);

            _kcc.AddLookRotation(lookRotationDelta);

            if (HasInputAuthority)
            {
                var actualInput = default(InputData);
                if (GetInput(out actualInput))
                {
                    {
                        var headPos = actualInput.HeadPosition;
                        // Only horizontal head travel counts, so physically walking moves the
                        // character while crouching or standing does not.
                        var headPosDelta = (headPos - headPosLast).OnlyXZ();
                        headPosLast = headPos;

                        // Displacement over tick time gives a speed, which is doubled; 0.01 m at
                        // 1/60 s gives 0.6 m/s, then 1.2 m/s.
                        _kcc.SetKinematicVelocity(_kcc.FixedData.TransformRotation * headPosDelta / Runner.DeltaTime * 2);
                    }
                    // Stick x/y map to the ground x/z plane, rotated by character facing and then
                    // head rotation.
                    var desiredMoveDirection = actualInput.HeadRotation * _kcc.FixedData.TransformRotation * new Vector3(input.MoveDirection.x, 0f, input.MoveDirection.y);
                    _kcc.SetInputDirection(desiredMoveDirection, true);
                }
            }
            
            // With manual update enabled, the KCC moves only when stepped here.
            _kcc.ManualFixedUpdate();
            
            HandleSpecialLocomotion();
        }
        
        public override void Render()
        {
            if (IsProxy)
            {
                _kcc.ManualRenderUpdate();
            }
        }

        
        private void HandleSpecialLocomotion(bool isLocalPlayer = false)
        {
            var desiredMoveDirection = _kcc.Data.TransformRotation *
                                       new Vector3(_vrInput.CurrentInput.MoveDirection.x, 0f, _vrInput.CurrentInput.MoveDirection.y);

            // Fires only on the press transition against the previous input, and only while
            // grounded.
            if (_vrInput.CurrentInput.Actions.WasPressed(_vrInput.PreviousInput.Actions, NetPlayerInputType.Jump) &&
                _kcc.Data.IsGrounded)
            {
                var jumpDirection = _kcc.Data.TransformRotation;
                // A zero stick keeps the character's facing, since LookRotation needs a non-zero
                // direction.
                if (_vrInput.CurrentInput.MoveDirection.IsZero() == false)
                {
                    jumpDirection = Quaternion.LookRotation(desiredMoveDirection);
                }

                _kcc.Jump(jumpDirection * _jumpImpulse);
            }

            var input = _vrInput.CurrentInput;
            // When true, the swim and fly flags come from accumulated input instead of the current
            // tick's.
            if (isLocalPlayer)
            {
                input = _vrInput.AccumulatedInput;
            }
            
            // When neither flag is set, gravity returns to the value it had at spawn.
            if (input.IsSwimming == true)
            {
                _environmentProcessor.Gravity = Vector3.up * 10f;
            }
            else if (input.IsFlying == true)
            {
                _environmentProcessor.Gravity = Vector3.zero;
            }
            else
            {
                _environmentProcessor.Gravity = _defaultGravity;
            }
        }
    }
}
