/*
 * Detects, on the state authority, a player who has dropped below the world, stayed airborne too
 * long, moved too fast downward or hung still in the air, and teleports them back to the last
 * grounded position it recorded. While grounded, FixedUpdateNetwork refreshes that safe position
 * at a fixed interval; while airborne, CheckFallCondition runs its checks in order, and any failed
 * check calls ResetToSafePosition. A reset is a round trip: the server blocks input and asks the
 * input authority by RPC to play a camera blink, the client confirms by RPC, and PerformReset
 * teleports the player and unblocks input. If no confirmation arrives within a second, the server
 * performs the reset itself.
 */
using Fusion;
using Fusion.Addons.KCC;
using UnityEngine;
using Elrenex.Features.Client.SceneTransition;

namespace Elrenex.Shared.Network.Player
{
    [RequireComponent(typeof(KCC))]
    public partial class PlayerFallReset : NetworkBehaviour
    {
        [Header("Settings")]
        [Tooltip("The vertical velocity threshold (usually negative) to consider the player as falling fast.")]
        [SerializeField] private float fallingVelocityThreshold = -20f;
        
        [Tooltip("The absolute Y height threshold. If player drops below this, they are reset regardless of velocity.")]
        [SerializeField] private float resetHeightThreshold = -100f;

        [Tooltip("How often (in seconds) to check/update the safe position.")]
        [SerializeField] private float safePositionUpdateInterval = 0.5f;
        
        [Tooltip("Minimum distance the player must move to update the safe position.")]
        [SerializeField] private float minDistanceToUpdate = 0.18f;
        
        [Tooltip("Max time (seconds) to allow falling before forcing a reset.")]
        [SerializeField] private float maxFallDuration = 3f;
        
        [Tooltip("Velocity threshold to consider the player 'stuck' (not moving) while airborne.")]
        [SerializeField] private float stuckVelocityThreshold = 0.5f;
        
        [Tooltip("Max time (seconds) to allow being 'stuck' in air before forcing a reset.")]
        [SerializeField] private float maxStuckDuration = 2f;
        
        [Header("Ground Check")]
        [Tooltip("If ground is detected within this distance below the player, they won't be reset (assumed safe fall).")]
        [SerializeField] private float groundCheckDistance = 10f;

        [Tooltip("Layers to consider as 'safe ground'.")]
        [SerializeField] private LayerMask groundLayerMask = 1; // Default layer

        private float _currentStuckTime;
        private KCC _kcc;
        private NetworkPlayerController _networkPlayerController;
        private float _nextCheckTime;
        private bool _hasSafePosition;

        // Reset State
        private bool _isResetPending;
        /// <summary>
        /// True from ResetToSafePosition until PerformReset. While it is set, grounded updates and
        /// fall checks are suspended, and only the timeout advances.
        /// </summary>
        private float _currentFallTime;
        private float _resetTimeout;
        /// <summary>
        /// Measured in simulation time by adding Runner.DeltaTime each tick, not wall-clock time.
        /// </summary>
        private const float RESET_TIMEOUT_DURATION = 1f; // 1 second timeout for client confirmation

        public override void Spawned()
        {
            _kcc = GetComponent<KCC>();
            _networkPlayerController = GetComponent<NetworkPlayerController>();
            
            // Initial safe position setup for State Authority
            if (Object.HasStateAuthority && _kcc != null)
            {
                // Seeds the safe position with the spawn point, so a fall before the first
                // grounded sample still has a target.
                _lastSafePosition = _kcc.FixedData.TargetPosition;
                _hasSafePosition = true;
            }
        }

        public override void FixedUpdateNetwork()
        {
            // Only the state authority samples, detects and resets; on every other instance the
            // timers and the safe position are never updated.
            if (!Object.HasStateAuthority || _kcc == null) return;

            // 1. Safety Check: If Grounded OR Standing on Valid Safe Ground -> Update Safe Position
            if (_kcc.FixedData.IsGrounded && !_isResetPending)
            {
                _currentFallTime = 0f; // Reset timers on ground
                _currentStuckTime = 0f;
                // Throttles sampling. With an interval of 0.5, a player grounded from simulation
                // time 10.0 is sampled at 10.0, 10.5, 11.0 and so on.
                if (Runner.SimulationTime >= _nextCheckTime)
                {
                    UpdateSafePosition();
                    _nextCheckTime = Runner.SimulationTime + safePositionUpdateInterval;
                }

            }
            else
            {
                // 2. Resetting Logic (Server -> Client -> Server)
                if (_isResetPending)
                {
                    // The grounded branch requires no pending reset, so even a player who lands
                    // while a reset is pending ends up here and keeps counting toward the timeout.
                    _resetTimeout += Runner.DeltaTime;
                    if (_resetTimeout > RESET_TIMEOUT_DURATION)
                    {
                        Debug.LogWarning($"[PlayerFallReset] Reset timeout reached ({RESET_TIMEOUT_DURATION}s). Forcing reset to prevent stuck state.");
                        PerformReset();
                    }
                }
                else
                {
                    // 3. Check if falling
                    CheckFallCondition();
                }
            }
        }

        private void UpdateSafePosition()
        {
            // Skips small moves. With minDistanceToUpdate at 0.18, a shift of 0.1 keeps the old
            // position, so standing jitter does not rewrite it on every sample.
            if (Vector3.Distance(_lastSafePosition, _kcc.FixedData.TargetPosition) > minDistanceToUpdate)
            {
                _lastSafePosition = _kcc.FixedData.TargetPosition;
                _hasSafePosition = true;
            }
        }

        private void CheckFallCondition()
        {
            if (!_hasSafePosition || _isResetPending) return;

            // --- Exemption Check ---
            if (_networkPlayerController != null)
            {
                if (_networkPlayerController.IsFly || _networkPlayerController.IsSwim)
                {
                    // Player is in a special state, reset timers and skip fall detection
                    _currentFallTime = 0f;
                    _currentStuckTime = 0f;
                    return;
                }
            }
            
            // 1. Absolute Height Check
            if (_kcc.FixedData.TargetPosition.y < resetHeightThreshold)
            {
                // This runs before the ground raycast, so a player below resetHeightThreshold is
                // reset at once, even if geometry lies below them.
                ResetToSafePosition();
                return;
            }

            // 2. High Velocity Fall Check (Raycast Optimised)
            // Check if there is ground below before assuming we are falling "too far"
            if (IsSafeGroundBelow())
            {
                 // Any ground within groundCheckDistance means the fall is treated as survivable,
                 // so both timers restart on each tick where ground is seen.
                 _currentFallTime = 0f; // Valid ground nearby, don't count fall time
                 _currentStuckTime = 0f;
                 return;
            }

            float deltaTime = Runner.DeltaTime;

            // Update Timers
            _currentFallTime += deltaTime;

            // SECURITY CHECK: Air-Time Limit
            if (_currentFallTime > maxFallDuration)
            {
                // With maxFallDuration at 3, a player who spends more than 3 seconds of simulation
                // time airborne with no ground in range is reset regardless of speed.
                ResetToSafePosition();
                return;
            }

            // 3. Stuck Check
            if (_kcc.FixedData.RealVelocity.magnitude < stuckVelocityThreshold)
            {
                // Stuck time builds only while the total speed stays below stuckVelocityThreshold,
                // and it is cleared once the speed rises above it. With the defaults, more than 2
                // seconds of near-stillness in the air triggers a reset.
                _currentStuckTime += deltaTime;
                if (_currentStuckTime > maxStuckDuration)
                {
                    ResetToSafePosition();
                    return;
                }
            }
            else
            {
                _currentStuckTime = 0f;
            }

            // Simple threshold check
            if (_kcc.FixedData.RealVelocity.y < fallingVelocityThreshold)
            {
                // This is checked last and is reached only when no earlier check reset or
                // returned.
                ResetToSafePosition();
            }
        }

        private bool IsSafeGroundBelow()
        {
            Vector3 checkPos = _kcc.FixedData.TargetPosition;
            // Uses the runner's physics scene, so the ray hits colliders in the scene this runner
            // simulates.
            if (Runner.GetPhysicsScene().Raycast(checkPos, Vector3.down, out var _, groundCheckDistance, groundLayerMask))
            {
                return true;
            }
            return false;
        }

        private void ResetToSafePosition()
        {
            // Setting the flag first stops FixedUpdateNetwork from running fall checks again and
            // sending repeated RPCs while the client responds.
            _isResetPending = true;
            _resetTimeout = 0f;

            // Block input locally on server for State Authority (Host/Server)
            if (_networkPlayerController != null)
            {
                _networkPlayerController.IsInputBlocked = true;
            }

            // Send RPC to client to inform client we are resetting
            RPC_StartResetSequence();
        }

        /// <summary>
        /// Runs on the input authority. The confirmation is sent from the fader's blink callback,
        /// or right away when there is no main camera or no AdvancedCameraFader on it or its
        /// children.
        /// </summary>
        [Rpc(RpcSources.StateAuthority, RpcTargets.InputAuthority)]
        private void RPC_StartResetSequence()
        {
            void TriggerConfirm()
            {
                RPC_ConfirmReset();
            }

            Camera camera = Camera.main;
            if (camera != null)
            {
                if (camera.TryGetComponent(out AdvancedCameraFader fader))
                {
                    fader.StartBlink(TriggerConfirm);
                }
                else
                {
                    fader = camera.GetComponentInChildren<AdvancedCameraFader>();
                    if (fader != null)
                    {
                        fader.StartBlink(TriggerConfirm);
                    }
                    else
                    {
                        TriggerConfirm();
                    }
                }
            }
            else
            {
                 RPC_ConfirmReset();
            }
        }

        [Rpc(RpcSources.InputAuthority, RpcTargets.StateAuthority)]
        private void RPC_ConfirmReset()
        {
            // Ignores a confirmation that arrives after the timeout has already performed the
            // reset.
            if (!_isResetPending) return;

            PerformReset();
        }

        private void PerformReset()
        {
             // Execute Teleport
            _kcc.SetPosition(_lastSafePosition);
            // Both velocity components are zeroed, so speed carried from the fall does not trip
            // the velocity check again after the teleport.
            _kcc.SetKinematicVelocity(Vector3.zero);
            _kcc.SetDynamicVelocity(Vector3.zero);

            // Reset State
            _currentFallTime = 0f;
            _currentStuckTime = 0f;
            // Clearing the flag lets the grounded branch and the fall checks run again on the next
            // tick.
            _isResetPending = false;
            _resetTimeout = 0f;

            // Unblock input locally on server for State Authority (Host/Server)
            if (_networkPlayerController != null)
            {
                _networkPlayerController.IsInputBlocked = false;
            }
        }
    }
}
