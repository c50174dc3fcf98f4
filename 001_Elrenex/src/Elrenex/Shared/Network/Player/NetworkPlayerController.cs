/*
 * Runs one player's movement on a root kinematic character controller (KCC) from networked input,
 * and keeps a separately spawned visual object, which carries the avatar, head and hand IK
 * targets, aligned with it. Spawned has the state authority spawn the visual object, and later
 * calls of RefreshVisual first bind its PlayerVisualize and then initialize it once.
 * FixedUpdateNetwork waits for that before it reads input, picks walking or flying/swimming
 * movement, steps the KCC manually and copies position, body yaw and IK targets onto the visual.
 * Render, LateUpdate and an InputSystem after-update hook refine the same targets and the camera
 * per frame. RPCs carry the owner's platform, seated mode and user id from the input authority to
 * the state authority.
 */
using Fusion;
using Fusion.Addons.HandsSync;
using Fusion.Addons.KCC;
using RootMotion.FinalIK;
using Elrenex.Core.Ioc;
using Elrenex.Core.Settings;
using Elrenex.Shared.Network.Player.Input;
using Elrenex_APP.Shared.Network.Player;
using Elrenex.Shared.DataStorage;
using System;
using UnityEngine;
using UnityEngine.InputSystem;
using VContainer;

namespace Elrenex.Shared.Network.Player
{
    /// <summary>
    /// A negative execution order makes Unity run this component's Awake and LateUpdate before
    /// scripts left at the default order of zero.
    /// </summary>
    [Injectable(Scope.CLIENT_ROOT)]
    [DefaultExecutionOrder(-5)]
    public class NetworkPlayerController : NetworkBehaviour
    {
        /// <summary>
        /// Walking speed, multiplied by sprint (2) and crouch (0.5) into the environment
        /// processor's KinematicSpeed; sprinting while crouched gives 2 * 0.5 * 2 = 2.
        /// </summary>
        [SerializeField]
        private float moveSpeed = 2f;

        /// <summary>
        /// On a forward tick that has input, this is overwritten from the input's IsFlying, so a
        /// value set through IsFly lasts only until the next such tick.
        /// </summary>
        [Networked]
        [DrawIf(nameof(IsEditorWritable), true)]
        bool isFly { get; set; } = false;

        /// <summary>
        /// Never read from input here; in third person it stops the body from turning toward the
        /// move direction and makes it face the camera yaw instead.
        /// </summary>
        [Networked]
        [DrawIf(nameof(IsEditorWritable), true)]
        bool isTeleport { get; set; } = false;

        [Networked]
        [DrawIf(nameof(IsEditorWritable), true)]
        bool isSwim { get; set; } = false;

        /// <summary>
        /// Becomes the JumpMultiplier while flying with non-zero stick input, doubled when
        /// sprinting: 6 becomes 12.
        /// </summary>
        [SerializeField]
        private float flySpeed = 6f;

        [SerializeField]
        private float swimSpeed = 4f;

        /// <summary>
        /// Upward launch speed, used only when grounded and neither flying nor swimming.
        /// </summary>
        [SerializeField]
        private float jumpSpeed = 5f;

        /// <summary>
        /// True when the owner of this player runs on a VR device.
        /// Set by RPC by the owner so all observers know the owner's platform.
        /// </summary>
        private bool OwnerIsVR
        {
            // The input-authority client asks the platform detector directly, so its answer is
            // right before its own RPC has reached the state authority; other peers read false
            // until the networked flag arrives.
            get
            {
                // If we have input authority, check our platform
                if (HasInputAuthority) return PlayerPlatformDetector.IsVR();
                // Observers read the networked value
                return _isOwnerVR;
            }
        }

        /// <summary>
        /// Written only inside RPC_SyncOwnerPlatform on the state authority, then replicated to
        /// every peer.
        /// </summary>
        [Networked]
        [DrawIf(nameof(IsEditorWritable), true)]
        private NetworkBool _isOwnerVR { get; set; } = (NetworkBool)false;

        /// <summary>
        /// Null until RefreshVisual has found the PlayerVisualize under the visual object, and null
        /// again after Despawned.
        /// </summary>
        public PlayerVisualize Visual
        {
            get { return _visual; }
        }

        /// <summary>
        /// Spawned by the state authority with this player's input authority and networked so every
        /// peer can find it; RefreshVisual derives _visual from it and clears _visual when it is
        /// null.
        /// </summary>
        [Networked]
        [DrawIf(nameof(IsEditorWritable), true)]
        private NetworkObject _visualKCC { get; set; }

        /// <summary>
        /// RefreshVisual expects a PlayerVisualize somewhere under this prefab's children.
        /// </summary>
        [SerializeField]
        private NetworkObject _visualPrefab;

        public bool IsFly
        {
            get => isFly;
            set => isFly = value;
        }

        public bool IsSwim
        {
            get => isSwim;
            set => isSwim = value;
        }

        public bool IsTeleport
        {
            get => isTeleport;
            set => isTeleport = value;
        }

        /// <summary>
        /// Head position with its height dropped, refreshed each tick; the difference from
        /// prevPosition over the tick gives the head's horizontal velocity.
        /// </summary>
        [Networked]
        [DrawIf(nameof(IsEditorWritable), true)]
        private Vector3 cachedHmdPosition { get; set; }

        /// <summary>
        /// Head XZ position from the previous tick, written only after the KCC has stepped. A head
        /// that moved 0.02 m in a 1/60 s tick gives a head velocity of 1.2 m/s.
        /// </summary>
        [Networked] [DrawIf(nameof(IsEditorWritable), true)] Vector3 prevPosition { get; set; }

        /// <summary>
        /// Its KinematicSpeed and JumpMultiplier are reset to 1 every tick before the movement
        /// branch sets its own values.
        /// </summary>
        [SerializeField]
        private EnvironmentProcessor _environmentProcessor;

        /// <summary>
        /// Can be null; SetupVisualData then does nothing, so no local player is registered and no
        /// user id is sent.
        /// </summary>
        [Inject] private ClientDataStorage clientDataStorage;

        /// <summary>
        /// Set by the state authority in RPC_DefineUserID; holds up to 64 characters.
        /// </summary>
        [Networked]
        [DrawIf(nameof(IsEditorWritable), true)]
        [SerializeField]
        public NetworkString<_64> UserId { get; set; }

        /// <summary>
        /// Read only on a VR input-authority client, to fetch the tracking IK settings.
        /// </summary>
        [Inject]
        private GlobalSettingsManager _globalSettingsManager;

        /// <summary>
        /// Set through RPC from the owner's VR mode; together with OwnerIsVR it makes the head
        /// height offset apply even when the head is below the calibrated height.
        /// </summary>
        [Networked]
        [DrawIf(nameof(IsEditorWritable), true)]
        private bool IsSeatedMode { get; set; } = false;

        /// <summary>
        /// Becomes true on the first forward tick that has input and is never cleared here; until
        /// then the tick freezes movement and proxies do not configure the avatar.
        /// </summary>
        [Networked]
        [DrawIf(nameof(IsEditorWritable), true)]
        [SerializeField]
        public NetworkBool IsInitialized { get; set; } = false;

        /// <summary>
        /// When true the tick zeroes both KCC velocities and returns without stepping the KCC or
        /// updating the visual.
        /// </summary>
        [Networked]
        [DrawIf(nameof(IsEditorWritable), true)]
        [SerializeField]
        public NetworkBool IsInputBlocked { get; set; }

        /// <summary>
        /// Fetched only for a VR input-authority owner; stays null for everyone else, so the
        /// seated-mode checks in LateUpdate and the camera hook do not apply.
        /// </summary>
        private TrackingIKSettings _trackingIKSettings;

        /// <summary>
        /// Spawned falls back to a VRPlayerInput component when there is no bootstrapper. The tick,
        /// Render and LateUpdate swap in the bootstrapper's input whenever it changes.
        /// </summary>
        private IPlayerInput _input;
        private PlayerInputBootstrapper _inputBootstrapper;
        private PlayerVisualize _visual;
        /// <summary>
        /// The physics controller on this object; it is put into manual update, so this class
        /// drives it through ManualFixedUpdate and ManualRenderUpdate.
        /// </summary>
        private KCC _rootKCC;
        /// <summary>
        /// Optional; when it is missing, every camera and body-yaw path takes the first-person
        /// branch.
        /// </summary>
        private NetworkCameraSetup _networkCameraSetup;

        /// <summary>Main Tag</summary>
        private const string INPUT_PLAYER_TAG = "LocalPlayer";

        // PRIVATE MEMBERS

        private Camera _camera;
        /// <summary>
        /// Created only on peers that are not proxies, as a child of the visual object; hand IK
        /// targets are placed relative to it.
        /// </summary>
        private GameObject objWorldAnchor;
        private Quaternion originRotation;

        // True once the avatar references have been configured on this client after initialization.
        private bool _vrikStateApplied = false;

        /// <summary>
        /// Makes InitializeVisualKcc run its body once; the tick does nothing until it is set.
        /// </summary>
        private bool _initVisualKCC = false;

        public override void Spawned()
        {
            name = Object.InputAuthority.ToString();
            _vrikStateApplied = false;
            // A bootstrapper's input wins; otherwise a VRPlayerInput on this object is used, which
            // may also be null.
            _input = _inputBootstrapper != null ? _inputBootstrapper.Input : gameObject.GetComponent<VRPlayerInput>();
            if (HasStateAuthority)
            {
                // The visual object gets the same input authority, so the owning client also has
                // input authority over it.
                _visualKCC = Runner.Spawn(_visualPrefab, transform.position, transform.rotation, Object.InputAuthority);
            }

            // On the first call RefreshVisual only binds _visual; initialization happens on the
            // next call once _visual is set.
            RefreshVisual();

            // InitializeRootKcc needs a spawned KCC and throws otherwise, so it is deferred
            // through InvokeOnSpawn.
            _rootKCC.InvokeOnSpawn(InitializeRootKcc);
        }

        public override void Despawned(NetworkRunner runner, bool hasState)
        {
            // Only the peer that spawned the visual object, and only while state is still
            // available, despawns it.
            if (hasState && HasStateAuthority && _visualKCC != null)
            {
                Runner.Despawn(_visualKCC);
            }

            // Undoes the subscription added in InitializeVisualProperties so a destroyed visual no
            // longer calls back here.
            if (_visual != null)
                _visual.OnAvatarLoaded -= ConfigureAvatarReferences;

            _camera = null;
            _visual = null;
            _visualKCC = null;
        }

        public void OnDestroy()
        {
            // Mirrors the input-authority condition under which InitializeKccLocal subscribes this
            // hook.
            if (HasInputAuthority)
            {
                InputSystem.onAfterUpdate -= UpdateCameraOnAfterUpdate;
            }

            if (_trackingIKSettings)
            {
                _trackingIKSettings.OnSettingsChanged -= OnTrackingIKSettingsChanged;
            }
        }

        public override sealed void FixedUpdateNetwork()
        {
            // The first tick after the visual object appears only binds _visual; the next one
            // initializes it.
            RefreshVisual();
            // The tick that binds the visual has not initialized it yet, so it has no world anchor.
            if (_visual == null || !_initVisualKCC)
                return;

            // Picks up a replacement input object from the bootstrapper before it is read this
            // tick.
            if (_inputBootstrapper != null && _inputBootstrapper.Input != null && _inputBootstrapper.Input != _input)
            {
                _input = _inputBootstrapper.Input;
            }

            if (_input == null)
                return;

            if (IsInputBlocked)
            {
                _rootKCC.SetKinematicVelocity(Vector3.zero);
                _rootKCC.SetDynamicVelocity(Vector3.zero);
                return;
            }

            // GetInput succeeds only where this tick's input exists; Runner.IsForward excludes
            // resimulated ticks, so the fly/swim flags and IsInitialized change only on a tick's
            // first simulation.
            var inputV2 = GetInput<XRInput>(out var data);
            if (inputV2 && Runner.IsForward)
            {
                isFly = data.IsFlying;
                isSwim = data.IsSwimming;
                if (!IsInitialized)
                {
                    IsInitialized = true;
                }
            }

            bool doesThirdPerson = _input.CurrentInput.IsThirdPerson;
            // Until the first input has arrived the character is held still.
            if (!IsInitialized)
            {
                _rootKCC.SetKinematicVelocity(Vector3.zero);
                return;
            }

            cachedHmdPosition = _input.CurrentInput.HeadPosition.OnlyXZ();

            var headVelocity = (cachedHmdPosition - prevPosition) / Runner.DeltaTime;

            // Signed yaw between where the head faces and where it is moving. Facing +Z while
            // moving along +X gives +90 degrees, which later turns the visual's forward toward the
            // walking direction.
            var rotation = Vector3.SignedAngle(_input.CurrentInput.HeadRotation * Vector3.forward, headVelocity, Vector3.up);

            // Pitch delta is zero, so only the yaw from LookRotationDelta.y is added; pitch stays
            // clamped to -90..90.
            var lookRotationDelta = KCCUtility.GetClampedEulerLookRotationDelta(
                _rootKCC.FixedData.GetLookRotation(true, true),
                new Vector2(0f, _input.CurrentInput.LookRotationDelta.y),
                -90, 90);

            bool prevDoesThirdPerson = _input.PreviousInput.IsThirdPerson;

            // In first person, leaving third person on a forward tick sets the look yaw to
            // LookRotationDelta.y as an absolute angle; otherwise the clamped delta is added.
            if (!doesThirdPerson)
            {
                if (prevDoesThirdPerson && Runner.IsForward)
                {
                    _rootKCC.SetLookRotation(new Vector2(_rootKCC.FixedData.LookPitch, _input.CurrentInput.LookRotationDelta.y));
                }
                else
                {
                    _rootKCC.AddLookRotation(lookRotationDelta);
                }
            }

            // Capsule size follows the input model each tick; radius is half the width, so a width
            // of 0.6 gives 0.3.
            _rootKCC.SetHeight(_input.CurrentInput.HeightModel);
            _rootKCC.SetRadius(_input.CurrentInput.WidthModel / 2);

            if (_input.CurrentInput.IsJumping && !isFly && !isSwim && _rootKCC.FixedData.IsGrounded)
            {
                _rootKCC.Jump(Vector3.up * jumpSpeed);
            }

            var crouchModifier = _input.CurrentInput.IsCrouching ? 0.5f : 1.0f;

            Vector3 worldSpaceMovementDirection;

            // In third person the stick is rotated by LookRotationDelta.y as a camera yaw, and the
            // body turns to face the move direction unless teleport mode holds it facing the
            // camera's forward.
            if (doesThirdPerson)
            {
                worldSpaceMovementDirection = Quaternion.Euler(0, _input.CurrentInput.LookRotationDelta.y, 0) * new Vector3(_input.CurrentInput.MoveDirection.x, 0, _input.CurrentInput.MoveDirection.y);

                if (!worldSpaceMovementDirection.IsAlmostZero())
                {
                    if (!IsTeleport)
                        _rootKCC.SetLookRotation(Quaternion.LookRotation(worldSpaceMovementDirection));
                }

                if (IsTeleport)
                {
                    var forwardDir = Quaternion.Euler(0, _input.CurrentInput.LookRotationDelta.y, 0) * Vector3.forward;
                    _rootKCC.SetLookRotation(Quaternion.LookRotation(forwardDir));
                }
            }
            else
            {
                // In first person the stick is rotated by the visual object's rotation, which the
                // previous tick set.
                worldSpaceMovementDirection = _visualKCC.transform.rotation * new Vector3(_input.CurrentInput.MoveDirection.x, 0, _input.CurrentInput.MoveDirection.y);
            }

            // Visual forward turned by the head's movement angle and scaled by head speed; it is
            // used as the move direction when the stick is idle, so physical walking moves the
            // character, for example at 1.2 m/s.
            Vector3 additionalInput = Quaternion.AngleAxis(rotation, Vector3.up) *
                                      _visualKCC.transform.forward * headVelocity.magnitude;

            _environmentProcessor.KinematicSpeed = 1.0f;
            _environmentProcessor.JumpMultiplier = 1.0f;

            // Flying and swimming move through Jump with a direction that includes pitch, in third
            // person from LookRotationDelta.x and in first person from the head rotation.
            if (isFly || isSwim)
            {
                Vector3 inp = new Vector3(_input.CurrentInput.MoveDirection.x, 0, _input.CurrentInput.MoveDirection.y);
                if (doesThirdPerson)
                {
                    worldSpaceMovementDirection = Quaternion.Euler(_input.CurrentInput.LookRotationDelta.x, _input.CurrentInput.LookRotationDelta.y, 0) * inp;
                }
                else
                {
                    worldSpaceMovementDirection = _rootKCC.FixedData.TransformRotation * _input.CurrentInput.HeadRotation * inp;
                }
                float sprintModifier = _input.CurrentInput.IsSprinting ? 2f : 1f;

                // An idle stick falls back to head-driven movement instead of a launch.
                if (inp.sqrMagnitude != 0)
                {
                    // Scales the launch: swimming with sprint gives 4 * 2 = 8.
                    _environmentProcessor.JumpMultiplier = (isFly ? flySpeed : swimSpeed) * sprintModifier;
                    _rootKCC.Jump(worldSpaceMovementDirection);
                }
                else
                {
                    _rootKCC.SetInputDirection(additionalInput, false);
                }
            }
            else
            {
                _visual.Animator.StopPlayback();
                if (worldSpaceMovementDirection.sqrMagnitude != 0)
                {
                    float sprintModifier = _input.CurrentInput.IsSprinting ? 2f : 1f;

                    _environmentProcessor.KinematicSpeed = sprintModifier * crouchModifier * moveSpeed;
                    _rootKCC.SetInputDirection(worldSpaceMovementDirection);
                }
                else
                {
                    // When grounded with no stick input both velocities are zeroed so the
                    // character stops at once; head movement can still move it.
                    if (_rootKCC.FixedData.IsGrounded)
                    {
                        _rootKCC.SetDynamicVelocity(Vector3.zero);
                        _rootKCC.SetKinematicVelocity(Vector3.zero);
                    }

                    _rootKCC.SetInputDirection(additionalInput, false);
                }
            }

            // Exactly one manual step per tick, after look, size, jump and input direction are
            // set.
            _rootKCC.ManualFixedUpdate();

            // Stored after the step so the next tick's head velocity spans one full tick.
            prevPosition = cachedHmdPosition;
            var rotationOffset = _input.CurrentInput.HeadRotation.eulerAngles;

            // The visual object follows the root KCC's position after the step.
            _visualKCC.transform.position = _rootKCC.Transform.position;

            float bodyYaw;
            // The camera setup supplies the body yaw in third person; otherwise it is the KCC look
            // yaw plus the head yaw, so 30 plus 45 gives 75 degrees.
            if (_networkCameraSetup != null && _input.CurrentInput.IsThirdPerson)
            {
                bodyYaw = _networkCameraSetup.ComputeBodyYaw(
                    _input.CurrentInput, doesThirdPerson, IsTeleport,
                    _rootKCC.FixedData.LookYaw, Runner.DeltaTime);
            }
            else
            {
                var lookYaw = _rootKCC.FixedData.LookYaw + rotationOffset.y;
                var lookPitch = _rootKCC.FixedData.LookPitch + rotationOffset.x;
                KCCUtility.ClampLookRotationAngles(ref lookPitch, ref lookYaw);
                bodyYaw = _rootKCC.FixedData.LookYaw + rotationOffset.y;
            }

            _visualKCC.transform.rotation = Quaternion.Euler(0, bodyYaw, 0);
            float heightDiff = 0f;

            Vector3 headPos = _input.CurrentInput.HeadPosition;

            // Reads as head above calibrated height, or VR and seated. With calibrated height 1.7
            // and a seated head at 1.1, heightDiff is -0.6 and the head target is kept at 1.7
            // while the anchor drops by 0.6.
            if (headPos.y > _visual.heightCalibrator.LastCalibratedHeight || OwnerIsVR && IsSeatedMode)
            {
                heightDiff = headPos.y - _visual.heightCalibrator.LastCalibratedHeight;
                headPos.y = _visual.heightCalibrator.LastCalibratedHeight;
            }

            objWorldAnchor.transform.position = _input.CurrentInput.HeadPosition.OnlyXZ() + Vector3.up * heightDiff;

            // The anchor takes only the head yaw, so hand targets do not tilt with head pitch or
            // roll.
            objWorldAnchor.transform.rotation = Quaternion.Euler(_input.CurrentInput.HeadRotation.eulerAngles.OnlyY());

            // this is for updating ik: game only.
            // vr sets the ik in the inputVR file

            _visual._leftHandIK.UpdateFromInput(
                objWorldAnchor.transform,
                _input.CurrentInput.LeftHandIKPosition,
                _input.CurrentInput.LeftHandIKRotation,
                _input.CurrentInput.LeftHandTrackingMode
            );

            // Both hands take their IK targets from the input relative to the anchor, each with
            // its own tracking mode.
            _visual._rightHandIK.UpdateFromInput(
                objWorldAnchor.transform,
                _input.CurrentInput.RightHandIKPosition,
                _input.CurrentInput.RightHandIKRotation,
                _input.CurrentInput.RightHandTrackingMode
            );

            // The head target sits at the KCC target position raised by the clamped head height,
            // with body yaw plus the head's pitch and roll.
            _visual._headIK.position = _rootKCC.FixedData.TargetPosition + headPos.OnlyY();
            _visual._headIK.rotation = Quaternion.Euler(_visualKCC.transform.rotation.eulerAngles.OnlyY() + _input.CurrentInput.HeadRotation.eulerAngles.OnlyXZ());
            // Hand physics is updated after both hand IK targets have been set for this tick.
            _visual._leftHandIK.UpdateHandPhysic();
            _visual._rightHandIK.UpdateHandPhysic();

            if (_visual.networkPlayerAnimationController != null)
            {
                _visual.networkPlayerAnimationController.IsGrounded = _rootKCC.FixedData.IsGrounded;
                _visual.networkPlayerAnimationController.JumpVelocityY = _rootKCC.FixedData.DynamicVelocity.y;
            }

            // Adds a 0.5 m interest area around each physics hand, so network objects near the
            // hands are kept relevant for this player.
            Runner.AddPlayerAreaOfInterest(Object.InputAuthority, _visual._leftHandPhysics.transform.position, 0.5f);
            Runner.AddPlayerAreaOfInterest(Object.InputAuthority, _visual._rightHandPhysics.transform.position, 0.5f);
        }

        public override sealed void Render()
        {
            RefreshVisual();
            if (_visual == null)
                return;

            if (_inputBootstrapper != null && _inputBootstrapper.Input != null && _inputBootstrapper.Input != _input)
            {
                _input = _inputBootstrapper.Input;
            }

            if (_input == null)
                return;

            //  Local player.
            if (HasInputAuthority)
            {
                // For the local player the yaw gathered since the last tick is reapplied before
                // the render update, so looking responds between ticks.
                var latestHmdLookRotation = _rootKCC.FixedData.GetLookRotation(true, true);

                var clampedLookRotationDelta = KCCUtility.GetClampedEulerLookRotationDelta(
                    latestHmdLookRotation,
                    new Vector2(0f, _input.AccumulatedInput.LookRotationDelta.y),
                    -90, 90);

                _rootKCC.SetLookRotation(latestHmdLookRotation + clampedLookRotationDelta);
                _rootKCC.ManualRenderUpdate();

                var rotationOffset = _input.AccumulatedInput.HeadRotation.eulerAngles;

                _visualKCC.transform.position = _rootKCC.RenderData.TargetPosition;

                // In third person the visual's rotation is left to the tick's body yaw.
                if (_networkCameraSetup == null || !_networkCameraSetup.IsThirdPerson)
                {
                    var lookYaw = _rootKCC.RenderData.LookYaw + rotationOffset.y;
                    var lookPitch = _rootKCC.RenderData.LookPitch + rotationOffset.x;
                    KCCUtility.ClampLookRotationAngles(ref lookPitch, ref lookYaw);
                    _visualKCC.transform.rotation = Quaternion.Euler(0, _rootKCC.RenderData.LookYaw + rotationOffset.y, 0);
                }

                return;
            }

            //  Proxy
            _rootKCC.ManualRenderUpdate();

            // Configure the avatar references once the player has been initialized.
            if (!_vrikStateApplied && IsInitialized)
            {
                // Set before the call so avatar configuration runs once per spawn on this peer.
                _vrikStateApplied = true;
                ConfigureAvatarReferences();
            }

            // This branch covers the state authority rendering a remote player's avatar, using the
            // tick input it holds.
            if (HasStateAuthority)
            {
                // Each frame the head target moves a tenth of the remaining gap: a 0.5 m gap
                // becomes 0.45 m after one frame.
                float smoothing = 0.1f;

                float heightDiff = 0f;

                Vector3 headPos = _input.CurrentInput.HeadPosition;

                if (headPos.y > _visual.heightCalibrator.LastCalibratedHeight || OwnerIsVR && IsSeatedMode)
                {
                    heightDiff = headPos.y - _visual.heightCalibrator.LastCalibratedHeight;
                    headPos.y = _visual.heightCalibrator.LastCalibratedHeight;
                }

                // Drive VRIK target for seated/standing proxy avatars
                objWorldAnchor.transform.position = _input.CurrentInput.HeadPosition.OnlyXZ() + Vector3.up * heightDiff;

                // Same anchor placement as in the tick, so hand targets stay consistent between
                // ticks.
                objWorldAnchor.transform.rotation = Quaternion.Euler(_input.CurrentInput.HeadRotation.eulerAngles.OnlyY());

                // this is for updating ik: game only.
                // vr sets the ik in the inputVR file

                _visual._leftHandIK.UpdateFromInput(
                    objWorldAnchor.transform,
                    _input.CurrentInput.LeftHandIKPosition,
                    _input.CurrentInput.LeftHandIKRotation,
                    _input.CurrentInput.LeftHandTrackingMode
                );

                _visual._rightHandIK.UpdateFromInput(
                    objWorldAnchor.transform,
                    _input.CurrentInput.RightHandIKPosition,
                    _input.CurrentInput.RightHandIKRotation,
                    _input.CurrentInput.RightHandTrackingMode
                );

                _visual._headIK.position = Vector3.Lerp(_visual._headIK.position, _rootKCC.RenderData.TargetPosition + headPos.OnlyY(), smoothing);
                _visual._headIK.rotation = Quaternion.Lerp(_visual._headIK.rotation, Quaternion.Euler((_visualKCC.transform.rotation.eulerAngles.OnlyY() + _input.CurrentInput.HeadRotation.eulerAngles.OnlyXZ())), smoothing);
            }
        }

        /// <summary>
        /// Caches components on this object before Spawned uses them.
        /// </summary>
        private void Awake()
        {
            _inputBootstrapper = gameObject.GetComponent<PlayerInputBootstrapper>();
            _rootKCC = gameObject.GetComponent<KCC>();
            _networkCameraSetup = gameObject.GetComponent<NetworkCameraSetup>();
        }

        private void LateUpdate()
        {
            // Only the owning client drives its own camera and per-frame pose.
            if (!HasInputAuthority)
                return;

            if (_inputBootstrapper != null && _inputBootstrapper.Input != null && _inputBootstrapper.Input != _input)
            {
                _input = _inputBootstrapper.Input;
            }

            if (_input == null)
                return;

            // The per-frame pose snapshot is used here instead of tick input, so hands follow
            // tracking at frame rate.
            PlayerPoseSnapshot pose = _input.CurrentPose;

            // Keep the VR camera origin aligned with whichever KCC is currently driven:
            if (OwnerIsVR && _camera && _camera.transform.parent != null)
            {
                // For VR the camera rig's parent turns with the KCC's render rotation.
                _camera.transform.parent.rotation = _rootKCC.RenderData.TransformRotation;
            }

            if (_visual != null)
            {
                float heightDiff = 0f;

                if (pose.HeadPosition.y > _visual.heightCalibrator.LastCalibratedHeight)
                {
                    heightDiff = pose.HeadPosition.y - _visual.heightCalibrator.LastCalibratedHeight;
                }

                // Checked after the calibrated-height case so the seated offset wins: head 1.1
                // with settings height 1.2 gives -0.1.
                if (_trackingIKSettings != null && OwnerIsVR && _trackingIKSettings.CurrentVRMode == TrackingIKSettings.VRMode.Seated)
                {
                    heightDiff = pose.HeadPosition.y - _trackingIKSettings.Height;
                }

                // Drive VRIK target — headset + hands are tracking inputs
                objWorldAnchor.transform.position = pose.HeadPosition.OnlyXZ() + Vector3.up * heightDiff;
                objWorldAnchor.transform.rotation = Quaternion.Euler(pose.HeadRotation.eulerAngles.OnlyY());

                // Always drive hand targets.
                HandTrackingMode leftMode = OwnerIsVR && HardwareComponentReferences.Instance != null
                    ? HardwareComponentReferences.Instance.LeftHandTrackingMode
                    : HandTrackingMode.PhysicsDriven;
                // VR hands use the hardware tracking modes; desktop, or VR without hardware
                // references, uses PhysicsDriven.
                HandTrackingMode rightMode = OwnerIsVR && HardwareComponentReferences.Instance != null
                    ? HardwareComponentReferences.Instance.RightHandTrackingMode
                    : HandTrackingMode.PhysicsDriven;

                _visual._leftHandIK.UpdateFromInput(
                    objWorldAnchor.transform,
                    pose.LeftHandPosition,
                    pose.LeftHandRotation,
                    leftMode
                );
                _visual._rightHandIK.UpdateFromInput(
                    objWorldAnchor.transform,
                    pose.RightHandPosition,
                    pose.RightHandRotation,
                    rightMode
                );
            }

            if (_camera != null)
            {
                // The camera setup reports whether it moved the camera; if not, the first-person
                // update runs here as well as from the InputSystem hook.
                bool cameraUpdated = _networkCameraSetup != null &&
                                     _networkCameraSetup.LateUpdateCamera(_input, _visual, OwnerIsVR);
                if (!cameraUpdated)
                {
                    UpdateCameraOnAfterUpdate();
                }
            }

            // Runs after the camera update, so in first person the head target copies this frame's
            // camera pose.
            if (_visual != null && _camera != null && !(_networkCameraSetup != null && _networkCameraSetup.IsThirdPerson))
            {
                _visual._headIK.position = _camera.transform.position;
                _visual._headIK.rotation = _camera.transform.rotation;
            }
        }

        // We want to call this "LateUpdate" immediately after the KCC has moved the player,
        // there is no LateUpdate equivalent in the InputSystem; onAfterUpdate is the closest thing.
        // Invoking camera updates here allows for smoother camera behavior on high refresh-rate monitors.
        private void UpdateCameraOnAfterUpdate()
        {
            // Called from the InputSystem after-update hook and as a LateUpdate fallback; in third
            // person it returns, because the camera setup moves the camera then.
            if (_visual == null)
                return;

            if (_input == null)
                return;

            if (_networkCameraSetup != null && _networkCameraSetup.IsThirdPerson)
                return;

            PlayerPoseSnapshot pose = _input.CurrentPose;

            Vector3 headPos = pose.HeadPosition;

            // The camera height is capped at the calibrated height, and seated VR uses the
            // settings height instead.
            if (headPos.y > _visual.heightCalibrator.LastCalibratedHeight)
            {
                headPos.y = _visual.heightCalibrator.LastCalibratedHeight;
            }

            if (_trackingIKSettings != null && OwnerIsVR && _trackingIKSettings.CurrentVRMode == TrackingIKSettings.VRMode.Seated)
            {
                headPos.y = _trackingIKSettings.Height;
            }

            Vector3 position;
            // A desktop player with a VRIK head bone gets the camera at that bone; otherwise it
            // sits at the KCC render position plus the head height.
            if (!OwnerIsVR && _visual.vrik != null && _visual.vrik.references.head != null)
            {
                position = _visual.vrik.references.head.position;
            }
            else
            {
                position = _rootKCC.RenderData.TargetPosition + headPos.OnlyY();
            }

            Quaternion rotation;
            // In VR the tracked camera's local rotation is applied on top of the KCC rotation,
            // falling back to the main camera's own local rotation when there is no hardware
            // camera.
            if (OwnerIsVR)
            {
                var hw = HardwareComponentReferences.Instance;
                var xrCamera = hw?.XRCamera;
                var xrTransform = xrCamera != null ? xrCamera.transform : _camera.transform;
                rotation = _rootKCC.RenderData.TransformRotation * xrTransform.localRotation;
            }
            else
            {
                rotation = _rootKCC.RenderData.TransformRotation * pose.HeadRotation;
            }

            _camera?.transform.SetPositionAndRotation(position, rotation);
        }

        private void InitializeRootKcc(KCC kcc)
        {
            if (kcc.IsSpawned == false)
                throw new InvalidOperationException("The KCC is not spawned yet!");

            // The collider is moved to the "Player" layer by name.
            kcc.Collider.gameObject.layer = LayerMask.NameToLayer("Player");

            //  Important for predicted control to be respected.
            kcc.SetManualUpdate(true);

            InitializeKccLocal(kcc);
        }

        /// <summary>
        /// Initializes local only game module handlers.
        /// </summary>
        private void InitializeKccLocal(KCC kcc)
        {
            // Only the owning client subscribes the camera hook, tags its collider, announces its
            // platform and, for VR, sends its seated mode straight away so the state authority has
            // it before any change event.
            if (HasInputAuthority == false)
                return;

            InputSystem.onAfterUpdate += UpdateCameraOnAfterUpdate;

            kcc.Collider.gameObject.tag = INPUT_PLAYER_TAG;

            var isVR = PlayerPlatformDetector.IsVR();
            RPC_SyncOwnerPlatform(isVR);

            SetupVisualData();

            // Desktop owners stop here, so _trackingIKSettings stays null for them.
            if (!isVR)
                return;

            _trackingIKSettings = _globalSettingsManager.GetTrackingIKSettings();

            if (_trackingIKSettings)
            {
                _trackingIKSettings.OnSettingsChanged += OnTrackingIKSettingsChanged;
                RPC_OnTrackingIKSettingsChanged(_trackingIKSettings.CurrentVRMode == TrackingIKSettings.VRMode.Seated);
            }
        }

        /// <summary>
        /// RefreshVisual calls this on every pass after binding; the flag makes the body run once.
        /// The camera is set up before ConfigureAvatarReferences so a VR owner's VRIK can take the
        /// camera as its head target.
        /// </summary>
        private void InitializeVisualKcc()
        {
            if (_initVisualKCC) return;
            _initVisualKCC = true;

            InitializeVisualProperties();

            if (HasInputAuthority)
            {
                InitializeCameraAndAnchor();
                ConfigureAvatarReferences();

                // Desktop players don't use the network transform.
                if (!PlayerPlatformDetector.IsVR())
                {
                    // On desktop the controller positions the visual object itself each frame, so
                    // its NetworkTransform is turned off.
                    var netTransform = _visualKCC != null ? _visualKCC.GetComponent<NetworkTransform>() : null;
                    if (netTransform != null) netTransform.enabled = false;
                }
            }

            // Only state- or input-authority peers get a world anchor; proxies never create one.
            if (!IsProxy)
            {
                objWorldAnchor = new GameObject("WorldAnchor")
                {
                    transform = { parent = _visualKCC.transform }
                };
            }
        }

        /// <summary>
        /// Sends the seated flag again after every settings change.
        /// </summary>
        private void OnTrackingIKSettingsChanged(TrackingIKSettings settings)
        {
            var newVRMode = settings.CurrentVRMode == TrackingIKSettings.VRMode.Seated;
            RPC_OnTrackingIKSettingsChanged(newVRMode);
        }

        [Rpc(sources: RpcSources.InputAuthority, targets: RpcTargets.StateAuthority)]
        private void RPC_OnTrackingIKSettingsChanged(bool isSeatedMode)
        {
            // Networked, so every peer sees the owner's seated mode.
            IsSeatedMode = isSeatedMode;
        }

        [Rpc(sources: RpcSources.InputAuthority, targets: RpcTargets.StateAuthority)]
        private void RPC_SyncOwnerPlatform(bool isVR)
        {
            // Stored on the state authority and replicated, after which VRIK is reconfigured for
            // the owner's platform.
            _isOwnerVR = isVR;
            var _ = OwnerIsVR;
            ConfigureAvatarReferences();
        }


        [Rpc(sources: RpcSources.InputAuthority, targets: RpcTargets.StateAuthority)]
        private void RPC_DefineUserID(string id)
        {
            // Null or empty ids are ignored, leaving UserId unchanged and showing no name tag.
            if (string.IsNullOrEmpty(id))
                return;

            UserId = id;
            // Proxies only, so neither the owner nor the state authority receives this call.
            RPC_ShowPlayerNameTag(id);
        }

        [Rpc(sources: RpcSources.StateAuthority, targets: RpcTargets.Proxies)]
        private void RPC_ShowPlayerNameTag(string id)
        {
            if (_visual != null)
                _visual.ShowPlayerNameTag(id);
        }

        private void SetupVisualData()
        {
            if (clientDataStorage == null)
                return;

            // Registers this controller as the local player before the profile's user id is read.
            clientDataStorage.SetLocalPlayer(this);

            var userId = clientDataStorage.PlayerProfile?.UserId;

            if (userId != null)
                RPC_DefineUserID(userId);

            if (_visual != null)
                _visual.OnNewAvatarUpdated();
        }

        private void InitializeCameraAndAnchor()
        {
            // Camera.main is taken at initialization and not looked up again.
            _camera = Camera.main;

            _networkCameraSetup?.Initialize(_camera, _trackingIKSettings, _rootKCC, _visualKCC.transform);
        }

        /// <summary>
        /// Configures the avatar's VRIK: disabled when the owner is on desktop; for the local
        /// VR owner, the main camera becomes its head target.
        /// </summary>
        private void ConfigureAvatarReferences()
        {
            if (_visual == null) return;

            // Uses the cached VRIK when present, else searches the avatar's children; without one
            // there is nothing to configure.
            VRIK vrik = _visual.vrik != null
                ? _visual.vrik
                : _visual.GetComponentInChildren<VRIK>();
            if (vrik == null)
                return;

            // Desktop players never use VRIK: force it off on every peer.
            if (!OwnerIsVR)
            {
                // Desktop owners get VRIK disabled on every peer where this runs.
                vrik.enabled = false;
                return;
            }

            // Only the local owner points its VRIK at the camera.
            if (HasInputAuthority && _camera != null)
            {
                // The head target is set only once the camera exists; a call made earlier leaves
                // it unchanged.
                vrik.solver.spine.headTarget = _camera.transform;
            }
        }

        private void InitializeVisualProperties()
        {
            _visualKCC.name = name + " Visual KCC";
            _input?.SetReferences(_visual);

            // The owner's own avatar goes to the hidden-mesh layer, every other avatar to the
            // player layer.
            var layerType = HasInputAuthority ? PlayerVisualize.LayerType.HiddenMeshLayer : PlayerVisualize.LayerType.PlayerLayer;
            _visual.ChangePlayerLayer(layerType);

            // Unsubscribe first so re-spawn doesn't double-fire.
            _visual.OnAvatarLoaded -= ConfigureAvatarReferences;
            // Each newly loaded avatar is configured again through ConfigureAvatarReferences.
            _visual.OnAvatarLoaded += ConfigureAvatarReferences;
        }

        // ---------------------------------------------------------------
        // Visual helpers
        // ---------------------------------------------------------------

        /// <summary>
        /// Binds _visual to the spawned visual KCC and initializes it once bound.
        /// </summary>
        private void RefreshVisual()
        {
            if (_visualKCC == null)
            {
                _visual = null;
                return;
            }

            // When already bound this passes through to the one-time initialization.
            if (_visual != null)
            {
                InitializeVisualKcc();
                return;
            }

            // Binding happens on this call; initialization waits for the next one.
            _visual = _visualKCC.GetComponentInChildren<PlayerVisualize>();
            _visual.name = name + " Visual";
        }

        /// <summary>
        /// True only when neither quaternion is NaN or the all-zero quaternion.
        /// </summary>
        private static bool HasValidRotations(Quaternion rotation1, Quaternion rotation2)
        {
            return !rotation1.IsNaN() &&
                   !rotation1.IsZero() &&
                   !rotation2.IsNaN() &&
                   !rotation2.IsZero();
        }
    }
}
