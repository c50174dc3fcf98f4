using System;
using Gilzoide.UpdateManager;
using Elrenex._App.Shared.HANDLE_NETWORK_PLAYER_LOGIC.NewPlayerController.Runtime.Scripts.PlayerController.Input;
using Elrenex._App.Shared.HANDLE_NETWORK_PLAYER_LOGIC.NewPlayerController.Runtime.Scripts.PlayerController.Movement;
using Elrenex.Core.Ioc;
using Elrenex.Core.Settings;
using Elrenex.Shared.Network.Player;
using UnityEngine;
using UnityEngine.InputSystem.XR; // TrackedPoseDriver
using VContainer;

/// <summary>
/// Root local-player MonoBehaviour that composes camera, movement, input and climb modules.
/// </summary>
[Injectable(Scope.CLIENT_ROOT)]
public class LocalPlayerController : MonoBehaviour
{
    [SerializeField] private CharacterController characterRigidbody;
    [SerializeField] private VisualPlayer visual;
    
    [Header("Rotations")]
    [SerializeField] private float rotateSpeed = 5f;

    [Header("Input Modules")]
    [Tooltip("Platform-appropriate input module is enabled in Awake.")]
    [SerializeField] private DesktopLocomotionInput desktopInputModule;
    [SerializeField] private VRLocomotionInput vrInputModule;

    private ILocomotionInput _locomotionInput;
    
    [SerializeField]
    private XRIPlayerActionProfiles actionProfiles;
    
    private bool _isSwimming = false;
    private bool _isFlying = false;

    public bool IsSwimming
    {
        get => _isSwimming;
        set
        {
            // Flying and swimming are mutually exclusive; setting one true clears the other, while
            // setting false leaves the other untouched.
            if (value) _isFlying = false;
            _isSwimming = value;
        }
    }
    
    public bool IsFlying
    {
        get => _isFlying;
        set
        {
            // Mirrors IsSwimming: enabling flight always clears swimming.
            if (value) _isSwimming = false;
            _isFlying = value;
        }
    }
    
    [SerializeField] private Transform leftGrabPoint;
    [SerializeField] private Transform rightGrabPoint;

    public Transform LeftGrabPoint => leftGrabPoint;
    public Transform RightGrabPoint => rightGrabPoint;

    [SerializeField] private float characterAutoRotSpeed = 12f;
    [SerializeField] private float stationaryTurnSpeedMlp = 1f;

    [Header("Desktop Settings")] 
    [SerializeField] private float jumpImpulse = 5f;
    
    [Header("Teleport")]
    [SerializeField] private TeleportController teleportController;

    [Header("Climb")]
    [SerializeField] private ClimbController climbController;

    [Header("Camera")]
    [SerializeField] private LocalCameraController cameraController;

    [Header("Movement")]
    [SerializeField] private LocalPlayerMovement movementModule;

    private Vector2 _moveDirection = Vector2.zero;
    private Vector2 _lookRotationDelta = Vector2.zero;
    
    [SerializeField] private bool lookInCameraDirection = false;
    
    private Camera _camera;
    private TrackingIKSettings _trackingIKSettings;
    private bool _isRotating;

    [Inject]
    private GlobalSettingsManager _globalSettingsManager;
    
    private bool _isDesktop;
    private float _yaw;
    private float _pitch;
    private bool _isCrouching;
    private bool _isSprinting;
    private bool _isTeleportAiming;
    private bool _isTeleportFired;

    private bool _isThirdPerson;
    private float _characterBodyYaw;
    private bool _isAiming;

    public bool IsThirdPerson => _isThirdPerson;
    public bool IsAiming => _isAiming;

    // Climb exposure for animator
    private bool _isClimbing;
    private bool _wasClimbing;

    // Control settings tracking
    private ControlSettings _controlSettings;

    // Jump animator trigger — set true for a few frames
    private byte _jumpTriggerRemaining;

    public bool IsCrouching => _isCrouching;
    public bool IsSprinting => _isSprinting;
    public bool IsClimbing => _isClimbing;
    public Vector2 MoveDirection => _moveDirection;
    public bool IsJumpTriggered => _jumpTriggerRemaining > 0;

    // ── Lifecycle ─────────────────────────────────────────────────────────────

    private void Awake()
    {
        // Physics steps in FixedUpdate only while this player exists; OnDestroy switches the
        // simulation back to Script mode.
        Physics.simulationMode = SimulationMode.FixedUpdate;

        _camera = HardwareComponentReferences.Instance.MainCameraTransform;
        _isDesktop = PlayerPlatformDetector.IsDesktop();

        if (desktopInputModule != null) desktopInputModule.enabled = _isDesktop;
        if (vrInputModule != null)      vrInputModule.enabled = !_isDesktop;

        // Only the module matching the platform is enabled, so the cast keeps both ternary
        // branches typed as the interface.
        _locomotionInput = _isDesktop ? (ILocomotionInput)desktopInputModule : vrInputModule;

        HardwareComponentReferences.Instance.Vrik = visual.Vrik;
        HardwareComponentReferences.Instance.Animator = visual.Animator;
        HardwareComponentReferences.Instance.PlayerCollider = characterRigidbody;

        HardwareComponentReferences.Instance.LocalPlayerController = this;

        if (_isDesktop)
        {
            // Desktop drives the body from yaw rather than tracked targets, so the VR IK solver is
            // turned off and the own mesh is hidden for first person.
            visual.Vrik.enabled = false;

            // Seeding yaw and body yaw from the spawn rotation keeps the first ApplyRotation from
            // snapping the player to zero.
            _yaw             = transform.eulerAngles.y;
            _pitch           = 0f;
            _characterBodyYaw = _yaw;
            visual.ConfigLayer(LayerType.HiddenMeshLayer);
        }
        else
        {
            // In VR the IK head follows the headset camera.
            if (_camera != null)
                visual.Vrik.solver.spine.headTarget = _camera.transform;
        }
    }

    private void Start()
    {
        _trackingIKSettings = _globalSettingsManager.GetTrackingIKSettings();

        if (_camera != null && cameraController != null)
            cameraController.Initialize(_camera, _trackingIKSettings);

        // In VR the tracked pose driver supplies head rotation only; OnDestroy restores position
        // tracking.
        if (!_isDesktop)
            HardwareComponentReferences.Instance.trackedPoseDriver.trackingType =
                TrackedPoseDriver.TrackingType.RotationOnly;

        RegisterEventSettings();
    }

    private void Update()
    {
        // Input must be read before rotation so this frame's look delta and teleport yaw are
        // applied in the same frame.
        SetInput();
        ApplyRotation();

        if (_isDesktop)
        {
            teleportController?.Tick(_isTeleportAiming);
        }

        if (_isDesktop)
            climbController?.Tick();

        // Edge-detect climb transitions for animator
        if (_isDesktop && climbController != null)
        {
            // The previous value is kept before overwriting so climb transitions can be
            // edge-detected.
            _wasClimbing = _isClimbing;
            _isClimbing = climbController.IsClimbing;

            // Exit climb when grounded.
            if (_isClimbing && characterRigidbody.isGrounded)
            {
                climbController.ForceExit();
                _isClimbing = false;
            }
        }

        // Gravity is applied before locomotion so this frame's movement sees the updated vertical
        // velocity.
        movementModule?.ApplyGravity(_isFlying, _isSwimming, characterRigidbody.isGrounded, _isClimbing);

        // When climbing, pass the wall-facing yaw so the character faces the wall,
        // not the camera-derived yaw.
        float characterBodyYaw = (_isClimbing && climbController != null)
            ? climbController.ClimbEntryYaw
            : _characterBodyYaw;

        var locomotionData = new LocomotionInputData
        {
            IsDesktop       = _isDesktop,
            IsThirdPerson   = _isThirdPerson,
            IsFly           = _isFlying,
            IsSwim          = _isSwimming,
            IsClimb         = _isClimbing,
            IsCrouching     = _isCrouching,
            IsSprinting     = _isSprinting,
            MoveDirection   = _moveDirection,
            CharacterBodyYaw = characterBodyYaw,
            TpYaw           = GetActualCameraYaw(),
            Yaw             = _yaw,
            Pitch           = _pitch,
            TpPitch         = cameraController != null ? cameraController.y : 0f,
            PlayerRotation  = transform.rotation,
            ClimbSurfaceNormal = climbController != null ? climbController.SurfaceNormal : Vector3.zero,
            ActionProfiles  = actionProfiles,
        };

        // The collider is resized after locomotion, so a crouch toggle takes effect on the shape
        // only after this frame's move.
        movementModule?.ApplyLocomotion(locomotionData);
        movementModule?.ApplyCollider(_isDesktop, _isCrouching, _isFlying, _isSwimming);
    }

    private void OnDestroy()
    {
        Physics.simulationMode = SimulationMode.Script;
        UnregisterEventSettings();
        if (cameraController != null) cameraController.Shutdown();

        if (_isDesktop)
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }

        // Singleton teardown may fail during scene or application shutdown; errors here are
        // swallowed so the rest of destruction still runs.
        try
        {
            if (!_isDesktop)
                HardwareComponentReferences.Instance.trackedPoseDriver.trackingType = TrackedPoseDriver.TrackingType.RotationAndPosition;

            HardwareComponentReferences.Instance.Vrik        = null;
            HardwareComponentReferences.Instance.Animator    = null;
            HardwareComponentReferences.Instance.PlayerCollider = null;
        }
        catch (Exception)
        {
            // ignored
        }
    }

    // ── Input ─────────────────────────────────────────────────────────────────

    private void SetInput()
    {
        // With neither input module assigned the player simply receives no input.
        if (_locomotionInput == null) return;

        _locomotionInput.Tick();
        var snap = _locomotionInput.Current;

        _moveDirection = snap.MoveDirection;
        _isSprinting   = snap.IsSprinting;
        
        if (_isDesktop)
        {
            if (!HardwareComponentReferences.Instance.lockCameraPlayer)
            {
                if (_isThirdPerson)
                {
                    // In third person the look delta orbits the camera instead of turning the
                    // body; _yaw is resynced on switching back.
                    cameraController?.UpdateInput(snap.LookDelta, snap.ZoomScroll);
                }
                else if (snap.LookDelta != Vector2.zero)
                {
                    _yaw   += snap.LookDelta.x;   // horizontal look → body yaw
                    _pitch -= snap.LookDelta.y;
                    // Pitch is clamped to the camera's first-person limits, or to plus or minus 80
                    // degrees when there is no camera controller.
                    _pitch  = cameraController != null
                        ? Mathf.Clamp(_pitch, cameraController.FpPitchMin, cameraController.FpPitchMax)
                        : Mathf.Clamp(_pitch, -80f, 80f);
                }
            }

            if (snap.CameraModeToggled)
                ToggleCameraMode();

            // Aiming exists only in third person.
            _isAiming = _isThirdPerson && snap.IsAiming;
            _isTeleportAiming = snap.IsTeleportAiming;
            _isTeleportFired = snap.IsTeleportFired;

            // A successful teleport adopts the destination's facing for both camera and body, so
            // neither turns back afterwards.
            if (_isTeleportFired && teleportController != null && teleportController.TryTeleport())
            {
                _yaw = teleportController.LastTeleportYaw;
                _characterBodyYaw = _yaw;
            }

            if (snap.FlyToggled)
            {
                // Enabling flight cancels swimming and any climb; disabling it leaves other states
                // unchanged.
                _isFlying = !_isFlying;
                if (_isFlying)
                {
                    _isSwimming = false;
                    if (_isClimbing) { climbController?.ForceExit(); _isClimbing = false; }
                }
            }

            if (snap.SwimToggled)
            {
                _isSwimming = !_isSwimming;
                if (_isSwimming)
                {
                    _isFlying = false;
                    if (_isClimbing) { climbController?.ForceExit(); _isClimbing = false; }
                }
            }

            // Crouch only on ground
            if (snap.IsCrouchToggle && !_isFlying && !_isSwimming && !_isClimbing)
                _isCrouching = !_isCrouching;

            // Disable crouch while flying or swimming
            if (_isFlying || _isSwimming)
            {
                // Crouch is cleared here as well because fly or swim can be switched on while
                // already crouched.
                if (_isCrouching) _isCrouching = false;
            }
            
            // A jump while climbing becomes a push-off from the wall; the grounded-jump check
            // below is then skipped because _isClimbing is now false only after exit, but
            // isGrounded is false on a wall.
            if (snap.IsJumpTriggered && _isClimbing && climbController != null)
            {
                movementModule?.ApplyUnclimbJump(climbController.SurfaceNormal, climbController.JumpUpOffImpulse, climbController.JumpPushOffImpulse);
                climbController.ForceExit();
                _isClimbing = false;
                // The jump animator flag stays raised for two LateUpdate decrements, so readers in
                // between see it at least once.
                _jumpTriggerRemaining = 2;
                // Don't grounded jump while climbing — just exit
            }

            if (snap.IsJumpTriggered && characterRigidbody.isGrounded &&
                !_isFlying && !_isSwimming && !_isCrouching && !_isClimbing)
            {
                // A grounded jump is blocked while flying, swimming, crouching or climbing.
                movementModule?.ApplyJumpImpulse(jumpImpulse);
                _jumpTriggerRemaining = 2;
             
            }
        }
        else
        {
            // In VR only the stick delta is stored; ApplyRotation turns it into a snap turn.
            _lookRotationDelta = snap.LookDelta;
        }
    }

    // ── Rotation ──────────────────────────────────────────────────────────────

    private float GetActualCameraYaw()
    {
        // In third person the orbit camera owns the yaw; in first person the body yaw is the
        // camera yaw.
        return (_isThirdPerson && cameraController != null) ? cameraController.x : _yaw;
    }

    private void ToggleCameraMode()
    {
        _isThirdPerson = !_isThirdPerson;

        if (_isThirdPerson)
        {
            // FP → TP:
            //  • cameraController.x seeds from _yaw → camera stays same
            //  • snap smooth-pivot to head (avoids pop from pelvis origin)
            cameraController?.SetAngles(_yaw, 20);

            // Without a head bone the pivot falls back to three quarters of capsule height, e.g.
            // 1.35 m for a 1.8 m capsule.
            var pivot = (visual != null && visual.Vrik != null && visual.Vrik.references.head != null)
                ? visual.Vrik.references.head.position
                : transform.position + Vector3.up * visual.HeightCalibrator.capsuleHeight * 0.75f;
            cameraController?.ResetSmoothPivot(pivot);

            _characterBodyYaw    = _yaw;
            visual.ConfigLayer(LayerType.PlayerLayer);

            // The visual is snapped to the root so the now-visible mesh does not appear offset.
            if (visual  != null) visual.transform.position = transform.position;
            if (visual  != null) visual.transform.rotation = Quaternion.Euler(0f, _characterBodyYaw, 0f);
            if (!_isDesktop && visual != null && visual.Vrik != null && cameraController != null && cameraController.TpHeadLookTarget != null)
                visual.Vrik.solver.spine.headTarget = cameraController.TpHeadLookTarget;
        }
        else
        {
            // TP → FP:
            //  • sync _yaw from cameraController.x (LMB orbiting updates cameraController.x only)
            _yaw = cameraController != null ? cameraController.x : _yaw;
            visual.ConfigLayer(LayerType.HiddenMeshLayer);
            if (!_isDesktop && visual != null && visual.Vrik != null)
            {
                // IK spine weights are forced back to full so the head follows the headset again.
                visual.Vrik.solver.spine.positionWeight = 1f; // restore
                visual.Vrik.solver.spine.rotationWeight = 1f;
                if (_camera != null)
                    visual.Vrik.solver.spine.headTarget = _camera.transform;
            }

        }
    }

    private void ApplyRotation()
    {
        // While climbing (desktop), body faces the wall — skip normal body rotation
        if (_isDesktop && _isClimbing && climbController != null)
        {
            // While climbing the yaw is pinned to the wall-facing entry yaw; mouse look does not
            // turn the body.
            _yaw             = climbController.ClimbEntryYaw;
            _characterBodyYaw = _yaw;
            transform.rotation = Quaternion.Euler(0f, _yaw, 0f);
            return;
        }

        if (_isDesktop)
        {
            if (_isThirdPerson)   // third person — auto-rotate character body toward camera yaw while moving
            {
                float cameraYaw = GetActualCameraYaw();
                if (_isAiming)
                {
                    _characterBodyYaw = cameraYaw;
                }
                else if (_moveDirection.sqrMagnitude > 0.01f || _isTeleportAiming)
                {
                    // Stick direction is measured from forward, e.g. (1,0) gives 90 degrees, so
                    // the body turns toward the movement direction relative to the camera.
                    float angleFromFwd = Mathf.Atan2(_moveDirection.x, _moveDirection.y) * Mathf.Rad2Deg;
                    float targetYaw    = cameraYaw + angleFromFwd;
                    float delta        = Mathf.DeltaAngle(_characterBodyYaw, targetYaw);
                    // DeltaAngle takes the shortest way round; this is an exponential approach,
                    // not a fixed turn rate.
                    _characterBodyYaw += delta * Time.deltaTime * characterAutoRotSpeed;
                }
                else if (lookInCameraDirection && stationaryTurnSpeedMlp > 0f)
                {
                    // Slowly align body with camera when standing still
                    float delta     = Mathf.DeltaAngle(_characterBodyYaw, cameraYaw);
                    // The turn slows as the gap grows: 0 degrees gives 1.01 times, 180 degrees
                    // gives 0.01 times, so large offsets barely drift.
                    float speedMult = (1.01f - Mathf.Abs(delta) / 180f) * stationaryTurnSpeedMlp;
                    _characterBodyYaw += delta * speedMult * Time.deltaTime * characterAutoRotSpeed;
                }

                transform.rotation = Quaternion.Euler(0f, _characterBodyYaw, 0f);
            }
            else // First person: character body yaw equals camera yaw
            {
                transform.rotation = Quaternion.Euler(0f, _yaw, 0f);
            }
        }
        else
        {
            // ---- VR mode: snap-turn ----
            if (System.Math.Abs(_lookRotationDelta.y) == 0f)
            {
                _isRotating = false;
                return;
            }

            if (!_isRotating)
            {
                _isRotating = true;
                if (_lookRotationDelta.y != 0f)
                {
                    float dir   = 45f * _lookRotationDelta.normalized.y;
                    // A 45-degree step is rounded to whole degrees and wrapped, e.g. 350 + 45
                    // gives 35.
                    float angle = Mathf.Round(transform.eulerAngles.y + dir) % 360f;
                    transform.rotation = Quaternion.Euler(0, angle, 0);
                }
                if (_lookRotationDelta.x != 0f)
                {
                    transform.Rotate(0f, _lookRotationDelta.x * rotateSpeed * Time.deltaTime, 0f);
                }
            }
        }
    }

    // ── LateUpdate ────────────────────────────────────────────────────────────

    private void LateUpdate()
    {
        // Decremented after Update, so a value of 2 stays visible through this frame and the next.
        if (_jumpTriggerRemaining > 0) _jumpTriggerRemaining--;
        
        if (cameraController == null) return;
        
        if (_isDesktop)
        {
            float headHeight = visual.HeightCalibrator.capsuleHeight;
            var desktopInput = new DesktopCameraInput
            {
                HeadHeight    = headHeight,
                IsCrouching   = _isCrouching,
                IsFly         = _isFlying,
                IsSwim        = _isSwimming,
                PlayerPosition = transform.position,
                CharacterBodyYaw = _characterBodyYaw,
                Yaw           = _yaw,
                Pitch         = _pitch,
                TpDistance    = cameraController != null ? cameraController.TpDistance : 4f,
                IsThirdPerson = _isThirdPerson,
            };
            cameraController.LateUpdateDesktop(desktopInput);
        }
        else
        {
            cameraController.LateUpdateVR(transform, actionProfiles);
        }
    }

    // ── Event registration ────────────────────────────────────────────────────

    private void RegisterEventSettings()
    {
        if (_globalSettingsManager == null) return;

        _controlSettings = _globalSettingsManager.GetControlSettings();
        if (_controlSettings != null)
        {
            // The current settings are applied once before subscribing, since subscription alone
            // only reports later changes.
            OnControlSettingsChanged(_controlSettings);
            _controlSettings.Subscribe(OnControlSettingsChanged);
        }
    }

    private void UnregisterEventSettings()
    {
        if (_globalSettingsManager == null) return;
        if (_controlSettings != null)
            _controlSettings.Unsubscribe(OnControlSettingsChanged);
    }

    // ── Settings callback ─────────────────────────────────────────────────────

    private void OnControlSettingsChanged(ControlSettings controlSettings)
    {
        if (desktopInputModule != null)
        {
            desktopInputModule.ApplyControlSettings(
                controlSettings.MouseSensitivity,
                controlSettings.InvertMouseLook,
                controlSettings.EnableTeleport);
        }
    }
}
