/*
 * Turns keyboard and mouse state into the XRInput struct that a Fusion input-authority client
 * sends each tick, so a desktop player can stand in for an XR rig. On every render frame,
 * BeforeUpdate calls ProcessDesktopInput, which writes movement, look, a synthetic head and hand
 * pose and edge-triggered buttons into _accumulatedInput. OnInput is hooked to the runner's
 * NetworkEvents by Activate; it hands that struct to Fusion and clears its one-shot fields.
 * BeforeTick then copies the input Fusion holds for the tick into _currentInput and keeps the
 * prior value in _previousInput. Control settings feed sensitivity, inversion and the teleport
 * switch, and HardwareComponentReferences.Instance.lockCameraPlayer freezes most of this pipeline.
 */
using System;
using DG.Tweening;
using Fusion;
using Fusion.Addons.HandsSync;
using Elrenex.Core.Ioc;
using Elrenex.Core.Settings;
using Elrenex.Shared.Network.Player.HandInteraction;
using Elrenex.Shared.Network.Player.Input;
using Elrenex_APP.Shared.Network.Player;
using Unity.XR.CoreUtils;
using UnityEngine;
using UnityEngine.InputSystem;
using VContainer;

namespace Elrenex.Shared.Network.Player;

/// <summary>
///     Drives the local player from keyboard + mouse when XR hardware is not present.
/// </summary>
[Serializable]
[DefaultExecutionOrder(-15)]
[Injectable(Scope.CLIENT_ROOT)]
public sealed partial class DesktopPlayerInput : NetworkBehaviour, IPlayerInput, IBeforeUpdate, IBeforeTick
{
    /// <summary>
    /// Optional: when it is null, settings registration is skipped and the serialized look values
    /// stay in effect.
    /// </summary>
    [Inject] private GlobalSettingsManager _globalSettingsManager;
    
    [Header("Movement")]
    [SerializeField]
    private float _moveSpeed = 2.0f;

    [Header("Mouse Look")]
    [SerializeField]
    private LocalCameraController _cameraController;

    /// <summary>
    /// Multiplied into the raw mouse delta on every frame. OnControlSettingsChanged overwrites it
    /// whenever control settings exist, so the inspector value only holds without them.
    /// </summary>
    [SerializeField]
    private Vector2 _mouseSensitivity = new(0.2f, 0.2f);

    [SerializeField]
    private bool invertMouseLook;

    /// <summary>
    /// These two bounds clamp the accumulated _pitch that feeds HeadRotation.
    /// </summary>
    [SerializeField]
    private float _pitchMin = -80f;

    [SerializeField]
    private float _pitchMax = 80f;
    
    [Header("Key Bindings")]
    [SerializeField]
    private Key _keyForward = Key.W;

    [SerializeField]
    private Key _keyBack = Key.S;

    [SerializeField]
    private Key _keyLeft = Key.A;

    [SerializeField]
    private Key _keyRight = Key.D;

    [SerializeField]
    private Key _keyFlyToggle = Key.F;

    [SerializeField]
    private Key _keySwimToggle = Key.G;

    [SerializeField]
    private Key _keyJump = Key.Space;

    [SerializeField]
    private Key _keyCrouch = Key.C;

    [SerializeField]
    private Key _keyToggleCameraMode = Key.V;
    
    [SerializeField]
    private Key _keyTeleport = Key.Q;

    [Header("Jump")]
    [SerializeField]
    private float _jumpImpulse = 5f;

    [Header("Crouch")]
    [SerializeField]
    private float _crouchHeightMultiplier = 0.55f; // fraction of full height when crouching

    [Header("Avatar Height (Desktop placeholder)")]
    [SerializeField]
    private float _defaultAvatarHeight = 1.75f;

    [SerializeField]
    private float _defaultAvatarWidth = 0.5f;

    [Header("Sprint (hold Shift)")]
    [SerializeField]
    private float _sprintMultiplier = 2f;

    /// <summary>
    /// Caps the distance from the player to the aim point. Together with the camera's distance from
    /// the player, it also sets the raycast length in UpdateTeleportAim.
    /// </summary>
    [Header("Teleport")]
    [SerializeField]
    private float _teleportMaxDistance = 10f;
    
    [SerializeField]
    private bool useTeleport;

    [SerializeField]
    private LayerMask _teleportGroundLayer;

    [SerializeField]
    private GameObject _blinkMarkerPrefab;

    public XRInput CurrentInput => _currentInput;
    public XRInput PreviousInput => _previousInput;
    public XRInput AccumulatedInput => _accumulatedInput;
    public PlayerPoseSnapshot CurrentPose => _currentPose;

    /// <summary>
    /// Mouse look delta sampled on the current render frame.
    /// </summary>
    public Vector2 RenderLookDelta { get; private set; }

    /// <summary>
    /// Set by OnInput once Fusion has taken the struct; BeforeUpdate then zeroes _accumulatedInput
    /// so each tick's input is rebuilt from scratch.
    /// </summary>
    private bool _resetAccumulatedInput;
    /// <summary>
    /// Prevents adding the OnInput listener twice; it becomes true only after NetworkEvents was
    /// found on the runner.
    /// </summary>
    private bool _isInputRegistered;

    /// <summary>
    /// Result of the last UpdateTeleportAim: true while the aimed spot is in range and its capsule
    /// is free.
    /// </summary>
    private bool _canTeleport;
    private GameObject _blinkInstance;

    private NetworkTeleportController _networkTeleportController;
    private Camera _teleportCamera;
    private bool _isFlying;
    private bool _isSwimming;
    private bool _isCrouching;
    private bool _isThirdPerson;
    private float _yaw;
    /// <summary>
    /// Kept within _pitchMin.._pitchMax; moving the mouse up lowers it because the y delta is
    /// subtracted.
    /// </summary>
    private float _pitch;
    
    private PlayerVisualize _visual;
    
    private ControlSettings _controlSettings;

    public override void Spawned()
    {
        _currentInput = default;
        _previousInput = default;
        _accumulatedInput = default;
        _resetAccumulatedInput = false;

        // Order matters: the blanket ReplicateToAll(false) must come first, otherwise it would
        // undo the exception for the input authority made on the next line.
        ReplicateToAll(false);
        ReplicateTo(Object.InputAuthority, true);
        // Runs on every peer, not only the input authority, so the settings apply wherever this
        // behaviour spawns.
        RegisterEventSettings();
        // The teleport camera, controller and marker are only needed by the client that produces
        // input.
        if (HasInputAuthority)
        {
            _networkTeleportController = GetComponent<NetworkTeleportController>();
            _teleportCamera = Camera.main;
            
            if (_blinkMarkerPrefab != null)
            {
                _blinkInstance = Instantiate(_blinkMarkerPrefab);
                _blinkInstance.SetActive(false);
            }
        }
    }

    public override void Despawned(NetworkRunner runner, bool hasState)
    {
        // Listener, settings and marker cleanup only run when a runner is passed in.
        if (runner == null)
        {
            return;
        }

        UnregisterOnInput();
        UnregisterEventSettings();
        if (_blinkInstance != null)
        {
            Destroy(_blinkInstance);
            _blinkInstance = null;
        }
    }
    
    private void RegisterEventSettings()
    {
        if (_globalSettingsManager == null)
        {
            return;
        }

        // The current values are applied once before subscribing, so the fields are correct even
        // if no change event ever fires.
        _controlSettings = _globalSettingsManager.GetControlSettings();
        if (_controlSettings != null)
        {
            OnControlSettingsChanged(_controlSettings);
            _controlSettings.Subscribe(OnControlSettingsChanged);
        }
    }

    private void UnregisterEventSettings()
    {
        if (_globalSettingsManager == null)
        {
            return;
        }

        if (_controlSettings != null)
        {
            _controlSettings.Unsubscribe(OnControlSettingsChanged);
        }
    }

    private void OnControlSettingsChanged(ControlSettings controlSettings)
    {
        // Sensitivity from the settings is scaled by 0.002 per axis: a value of 100 gives 0.2, the
        // same as the serialized default.
        _mouseSensitivity = controlSettings.MouseSensitivity * new Vector2(0.002f,0.002f);
        invertMouseLook = controlSettings.InvertMouseLook;
        useTeleport = controlSettings.EnableTeleport;
    }

    // Runs on every render frame so mouse look is sampled even between ticks.
    void IBeforeUpdate.BeforeUpdate()
    {
        if (!HasInputAuthority)
        {
            return;
        }

        // While the camera is locked, the reset waits, so the last fields stay and are sent again.
        // Once it is unlocked, the first frame after OnInput clears the whole struct and then
        // fills it again.
        if (_resetAccumulatedInput && !HardwareComponentReferences.Instance.lockCameraPlayer)
        {
            _resetAccumulatedInput = false;
            _accumulatedInput = default;
        }

        RenderLookDelta = Vector2.zero;
        ProcessDesktopInput();
    }

    // Runs right before each tick.
    void IBeforeTick.BeforeTick()
    {
        if (Object == null)
        {
            return;
        }

        // Clear last tick's look delta so it isn't applied twice.
        _previousInput = _currentInput;
        _currentInput.LookRotationDelta = Vector2.zero;

        // If Fusion holds no input for this player on this tick, _currentInput keeps last tick's
        // fields except the look delta that was just cleared.
        if (Object.InputAuthority != PlayerRef.None &&
            Runner.TryGetInputForPlayer<XRInput>(Object.InputAuthority, out var input))
        {
            _currentInput = input;
        }
    }

    public void SetReferences(PlayerVisualize playerVisualize)
    {
        _visual = playerVisualize;
    }

    /// <summary>
    /// The flags are also written into _accumulatedInput, so the next OnInput carries them even
    /// before ProcessDesktopInput runs again.
    /// </summary>
    public void SetLocomotionState(bool flying, bool swimming)
    {
        _isFlying = flying;
        _isSwimming = swimming;
        _accumulatedInput.IsFlying = flying;
        _accumulatedInput.IsSwimming = swimming;
    }

    private void OnInput(NetworkRunner runner, NetworkInput networkInput)
    {
        // The struct is copied into Fusion's input. The look delta and jump are cleared right
        // after, so a second OnInput before the next render frame does not resend them.
        networkInput.Set(_accumulatedInput);
        _accumulatedInput.LookRotationDelta = Vector2.zero;
        _accumulatedInput.IsJumping = false;
        _resetAccumulatedInput = true;
    }

    private void ProcessDesktopInput()
    {
        var kb = Keyboard.current;
        var mouse = Mouse.current;

        // --- Movement (W/S/A/D, sprint with Shift) ---
        var moveX = 0f;
        var moveY = 0f;

        // A locked camera leaves both axes at 0, which also keeps IsSprinting false below.
        if (kb != null && !HardwareComponentReferences.Instance.lockCameraPlayer)
        {
            if (kb[_keyRight].isPressed)
            {
                moveX += 1f;
            }

            if (kb[_keyLeft].isPressed)
            {
                moveX -= 1f;
            }

            if (kb[_keyForward].isPressed)
            {
                moveY += 1f;
            }

            if (kb[_keyBack].isPressed)
            {
                moveY -= 1f;
            }

            // Arrow keys add to the same axes as the bound keys, on top of them.
            if (kb[Key.RightArrow].isPressed)
            {
                moveX += 1f;
            }

            if (kb[Key.LeftArrow].isPressed)
            {
                moveX -= 1f;
            }

            if (kb[Key.UpArrow].isPressed)
            {
                moveY += 1f;
            }

            if (kb[Key.DownArrow].isPressed)
            {
                moveY -= 1f;
            }

            // Sums are clamped, not normalised: W plus Up gives 2 and then 1, W plus S gives 0,
            // and W plus D gives (1, 1), a diagonal of length about 1.41.
            moveX = Mathf.Clamp(moveX, -1f, 1f);
            moveY = Mathf.Clamp(moveY, -1f, 1f);
        }

        _accumulatedInput.MoveDirection = new Vector2(moveX, moveY);

        // Shift = sprint. Only when actually moving.
        var isSprinting = kb != null && kb.leftShiftKey.isPressed && (moveX != 0f || moveY != 0f);
        _accumulatedInput.IsSprinting = isSprinting;

        // --- Mouse look ---
        var mouseDelta = mouse != null ? mouse.delta.ReadValue() : Vector2.zero;
        // For example, a 10-unit horizontal delta with sensitivity 0.2 becomes 2.
        mouseDelta *= _mouseSensitivity;
        if (invertMouseLook)
        {
            mouseDelta.y = -mouseDelta.y;
        }

        // Value for consumers that need look input between ticks. It is set before the lock check,
        // so it still reports mouse motion while locked.
        RenderLookDelta = mouseDelta;

        _yaw += mouseDelta.x;
        _pitch -= mouseDelta.y;
        _pitch = Mathf.Clamp(_pitch, _pitchMin, _pitchMax);
        _accumulatedInput.IsThirdPerson = _isThirdPerson;
        if (HardwareComponentReferences.Instance.lockCameraPlayer)
        {
            _accumulatedInput.LookRotationDelta = Vector2.zero;
        }
        else
        {
            // Summed with += across render frames until OnInput clears it, so no mouse motion
            // between ticks is lost; x carries the pitch part and y the yaw part.
            _accumulatedInput.LookRotationDelta += new Vector2(-mouseDelta.y, mouseDelta.x);
            if (_isThirdPerson)
            {
                // In third person the summed delta is overwritten, not added to, with
                // _cameraController's y and x.
                _accumulatedInput.LookRotationDelta.x = _cameraController.y;
                _accumulatedInput.LookRotationDelta.y = _cameraController.x;
            }
        }

        // When locked, the pose, button and flag fields below keep whatever values they already
        // had.
        if (HardwareComponentReferences.Instance.lockCameraPlayer)
        {
            return;
        }
        // --- Head pose ---
        var height = _visual != null && _visual.heightCalibrator != null
            ? _visual.heightCalibrator.capsuleHeight
            : _defaultAvatarHeight;

        // The head sits at the capsule height, or at _defaultAvatarHeight, straight above the
        // local origin.
        _accumulatedInput.HeadPosition = new Vector3(0f, height, 0f);
        _accumulatedInput.HeadRotation = Quaternion.Euler(_pitch, 0f, 0f); // body yaw comes from LookRotationDelta
        
        // Fixed hand placement, 0.30 to each side and 0.30 forward at 60% of the height: for 1.75
        // that gives y = 1.05.
        var leftHandWorld = new Vector3(-0.30f, height * 0.6f, 0.30f);
        var rightHandWorld = new Vector3(0.30f, height * 0.6f, 0.30f);

        _accumulatedInput.LeftHandIKPosition = leftHandWorld;
        _accumulatedInput.LeftHandIKRotation = Quaternion.identity;
        _accumulatedInput.RightHandIKPosition = rightHandWorld;
        _accumulatedInput.RightHandIKRotation = Quaternion.identity;
        
        
        _accumulatedInput.LeftHandTrackingMode = HandTrackingMode.ControllerTracking;
        _accumulatedInput.RightHandTrackingMode = HandTrackingMode.ControllerTracking;
        _accumulatedInput.LeftHandTrackingStateWeight = 0;
        _accumulatedInput.RightHandTrackingStateWeight = 0;

        // These defaults are replaced below when a height calibrator is available.
        _accumulatedInput.HeightModel = _defaultAvatarHeight;
        _accumulatedInput.WidthModel = _defaultAvatarWidth;

        // --- Buttons (edge-triggered: true for the tick they were pressed, then released) ---
        if (kb != null)
        {
            // Crouch toggles on each press, but only when neither flying nor swimming.
            if (kb[_keyCrouch].wasPressedThisFrame && !_isFlying && !_isSwimming)
            {
                _isCrouching = !_isCrouching;
            }

            // Flying or swimming, including state set through SetLocomotionState, cancels a
            // crouch.
            if ((_isFlying || _isSwimming) && _isCrouching)
            {
                _isCrouching = false;
            }

            // Jump is latched true and only cleared by OnInput, so a press on a render frame
            // between ticks still reaches the next tick. It is refused while flying, swimming or
            // crouching.
            if (kb[_keyJump].wasPressedThisFrame &&
                !_isFlying && !_isSwimming && !_isCrouching)
            {
                _accumulatedInput.IsJumping = true;
            }
        }

        // These are written again on every unlocked frame because the BeforeUpdate reset zeroes
        // them.
        _accumulatedInput.IsFlying = _isFlying;
        _accumulatedInput.IsSwimming = _isSwimming;
        _accumulatedInput.IsCrouching = _isCrouching;

        if (_visual != null && _visual.heightCalibrator != null)
        {
            _accumulatedInput.HeightModel = _visual.heightCalibrator.capsuleHeight;
            _accumulatedInput.WidthModel = _visual.heightCalibrator.capsuleWidth;
        }

        // Crouching shrinks the model height
        if (_isCrouching && !_isFlying && !_isSwimming)
        {
            // For example, 1.75 * 0.55 = 0.9625, and the head is lowered to the same height.
            var crouchHeight = _accumulatedInput.HeightModel * _crouchHeightMultiplier;
            _accumulatedInput.HeightModel = crouchHeight;
            _accumulatedInput.HeadPosition = new Vector3(0f, crouchHeight, 0f);
        }

        // Local copy of the pose just built, readable through CurrentPose without waiting for a
        // tick.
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

    /// <summary>
    /// Raycasts from the main camera along its forward axis and checks the ground hit for range and
    /// for free space, then shows or hides the marker. It returns early, leaving the marker as it
    /// is, when there is no camera or no marker.
    /// </summary>
    private void UpdateTeleportAim()
    {
        if (_teleportCamera == null)
        {
            _teleportCamera = Camera.main;
        }

        if (_teleportCamera == null)
        {
            return;
        }

        if (_blinkInstance == null)
        {
            return;
        }
        
        // The ray is lengthened by the camera's distance from the player, so a camera placed away
        // from the player still reaches points up to _teleportMaxDistance from the player.
        var cameraDistance = 0f;
        if (_networkTeleportController)
        {
            cameraDistance = Vector3.Distance(_teleportCamera.transform.position,
                _networkTeleportController.transform.position);
        }

        // Cast from camera position forward in camera look direction (uses Y pitch)
        var ray = new Ray(_teleportCamera.transform.position, _teleportCamera.transform.forward);
        if (Physics.Raycast(ray, out var hit, _teleportMaxDistance + cameraDistance, _teleportGroundLayer))
        {
            // Range is measured from the player, not from the camera.
            if (Vector3.Distance(_networkTeleportController.transform.position, hit.point) <= _teleportMaxDistance)
            {
                // Falls back to a height of 1.75 and a radius of 0.25 while the model size is not
                // set.
                var height = _accumulatedInput.HeightModel > 0
                    ? _accumulatedInput.HeightModel
                    : 1.75f;
                var radius = _accumulatedInput.WidthModel > 0
                    ? _accumulatedInput.WidthModel * 0.5f
                    : 0.25f;

                // The target is the capsule centre: a hit at y 0 with height 1.75 gives 0.875, and
                // the overlap test then spans 0.975 to 2.625 using half the width as radius. Any
                // collider on the default raycast layers in that space blocks the teleport.
                _teleportTarget = hit.point + Vector3.up * (height * 0.5f);
                _canTeleport = !Physics.CheckCapsule(
                    _teleportTarget + Vector3.up * 0.1f,
                    _teleportTarget + Vector3.up * height,
                    radius);

                if (_canTeleport)
                {
                    // Face the marker along the camera's yaw
                    var targetRot = Quaternion.Euler(0f, _teleportCamera.transform.eulerAngles.y, 0f);

                    // A marker that was hidden jumps straight to the hit point; a visible one
                    // eases towards it by 10 * deltaTime per frame.
                    if (!_blinkInstance.activeInHierarchy)
                    {
                        _blinkInstance.transform.position = hit.point;
                    }
                    else
                    {
                        _blinkInstance.transform.position = Vector3.Lerp(
                            _blinkInstance.transform.position,
                            hit.point,
                            Time.deltaTime * 10f);
                    }

                    _blinkInstance.transform.rotation = targetRot;
                    _blinkInstance.SetActive(true);
                }
                else
                {
                    HideTeleportIndicator();
                }
            }
            else
            {
                _canTeleport = false;
                HideTeleportIndicator();
            }
        }
        else
        {
            _canTeleport = false;
            HideTeleportIndicator();
        }
    }

    private void HideTeleportIndicator()
    {
        _canTeleport = false;
        _blinkInstance?.SetActive(false);
    }
    
    /// <summary>
    /// Only the input authority registers for OnInput; other peers just enable the component.
    /// </summary>
    public void Activate()
    {
        enabled = true;
        if (HasInputAuthority)
        {
            RegisterOnInput();
        }
    }

    public void Deactivate()
    {
        UnregisterOnInput();
        enabled = false;
    }

    private void RegisterOnInput()
    {
        if (_isInputRegistered)
        {
            return;
        }

        if (Runner == null)
        {
            return;
        }

        var networkEvents = Runner.GetComponent<NetworkEvents>();
        if (networkEvents != null)
        {
            // Removing before adding keeps a single subscription even if the listener was already
            // added. _isInputRegistered stays false when no NetworkEvents exists, so a later call
            // can retry.
            networkEvents.OnInput.RemoveListener(OnInput);
            networkEvents.OnInput.AddListener(OnInput);
            _isInputRegistered = true;
        }
    }

    private void UnregisterOnInput()
    {
        if (!_isInputRegistered)
        {
            return;
        }

        if (Runner == null)
        {
            return;
        }

        var networkEvents = Runner.GetComponent<NetworkEvents>();
        if (networkEvents != null)
        {
            networkEvents.OnInput.RemoveListener(OnInput);
            _isInputRegistered = false;
        }
    }
}
