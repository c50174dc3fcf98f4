/*
 * Drives the local desktop third-person camera and the yaw of the character body for a player
 * object. Initialize must run first and is given the camera, the KCC and the visual transform.
 * Until then, LateUpdateCamera does nothing and returns false. Each frame, LateUpdateCamera
 * watches the third-person flag in the input and calls OnToggleCameraMode when it changes, then
 * feeds look and scroll input to LocalCameraController. ComputeBodyYaw advances a physics-side
 * body yaw on the simulation step. ApplyBodyRotationRender eases a separate render yaw toward it
 * and writes that to the visual transform.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using Fusion;
using Fusion.Addons.KCC;
using Elrenex.Core.Settings;
using Elrenex.Shared.Network.Player.Input;

namespace Elrenex.Shared.Network.Player
{
[RequireComponent(typeof(NetworkPlayerController))]
public class NetworkCameraSetup : NetworkBehaviour
{
    #region Serialized Fields

    /// <summary>
    /// If this is unassigned, Initialize bails out and the whole component stays inactive.
    /// </summary>
    [SerializeField] private LocalCameraController _cameraController;

    [Header("TPP Body Rotation")]
    [Tooltip("How fast the character body turns toward the movement direction in TPP.")]
    [SerializeField] private float _characterAutoRotSpeed = 12f;

    #endregion

    #region Cached References

    KCC _rootKCC;
    NetworkPlayerController _networkPlayerController;
    private Transform _visualTransform;

    #endregion

    #region State

    public bool IsThirdPerson { get; private set; }
    private bool _isInitialized;
    private bool _wasThirdPerson;

    /// <summary>
    /// Body yaw advanced by ComputeBodyYaw; it is the target the render yaw chases.
    /// </summary>
    private float _physicsBodyYaw;
    /// <summary>
    /// Smoothed copy of _physicsBodyYaw that is applied to the visual transform and passed to the
    /// camera.
    /// </summary>
    private float _renderBodyYaw;
    public bool IsInitialized => _isInitialized;
    public LocalCameraController CameraController => _cameraController;

    #endregion

    public void Initialize(Camera camera, TrackingIKSettings trackingIKSettings, KCC rootKCC, Transform visualTransform)
    {
        // Returning here leaves _isInitialized false, so LateUpdateCamera returns false on every
        // later call.
        if (_cameraController == null)
        {
            Debug.LogWarning("[NetworkCameraSetup] LocalCameraController not assigned. TPP/FPP disabled.", this);
            return;
        }

        _rootKCC = rootKCC;
        _visualTransform = visualTransform;

        _cameraController.Initialize(camera, trackingIKSettings);

        // Both yaws start at the KCC look yaw, so the body does not swing in from zero on the
        // first frame.
        _physicsBodyYaw = rootKCC.FixedData.LookYaw;
        _renderBodyYaw = rootKCC.FixedData.LookYaw;

    
        _isInitialized = true;
    }

    #region Lifecycle

    private void Awake()
    {
        _networkPlayerController = GetComponent<NetworkPlayerController>();
    }

    private void OnDestroy()
    {
        _cameraController?.Shutdown();
    }

    #endregion

    #region Per-Frame Update

    /// <summary>
    /// Processes local TPP/FPP camera input and updates the camera.
    /// </summary>
    public bool LateUpdateCamera(IPlayerInput input, PlayerVisualize visual, bool isVR)
    {
        // Returns true only when the desktop third-person camera was driven this frame; every
        // early exit returns false.
        if (!_isInitialized || _cameraController == null || input == null || visual == null)
            return false;

        var xrInput = input.CurrentInput;
        bool isTP = xrInput.IsThirdPerson;

        IsThirdPerson = isTP;

        // _wasThirdPerson starts false, so starting in third person fires the toggle on the first
        // call, while starting in first person does not.
        if (isTP != _wasThirdPerson)
        {
            OnToggleCameraMode(isTP, visual);
            _wasThirdPerson = isTP;
        }

        // In first person or in VR, the mode bookkeeping above still runs, but no desktop camera
        // update happens.
        if (!isTP | isVR)
            return false;

        Vector2 lookDelta = input.RenderLookDelta;
        float scroll = Mouse.current != null ? Mouse.current.scroll.ReadValue().y : 0f;
        _cameraController.UpdateInput(lookDelta, scroll);

        // Falls back to 1.75 when the player has no height calibrator.
        float headHeight = visual.heightCalibrator != null
            ? visual.heightCalibrator.capsuleHeight
            : 1.75f;

        var camInput = new DesktopCameraInput
        {
            PlayerPosition = _rootKCC != null ? _rootKCC.RenderData.TargetPosition : Vector3.zero,
            CharacterBodyYaw = _renderBodyYaw,
            Yaw = 0f,
            Pitch = 0f,
            TpDistance = _cameraController.TpDistance,
            HeadHeight = headHeight,
            IsThirdPerson = true,
            IsCrouching = xrInput.IsCrouching,
            IsFly = xrInput.IsFlying,
            IsSwim = xrInput.IsSwimming,
        };

        // The render yaw is advanced before camInput is consumed, but camInput already holds the
        // yaw from before this step.
        ApplyBodyRotationRender(xrInput);

        _cameraController.LateUpdateDesktop(camInput);

        return true;
    }

    #endregion

    #region Body Rotation (TPP)

    /// <summary>
    /// Computes the physics body yaw for TPP mode.
    /// </summary>
    public float ComputeBodyYaw(XRInput input, bool isThirdPerson, bool isTeleport, float kccLookYaw, float deltaTime)
    {
        // In first person, the body locks to the look yaw, so a later switch to third person
        // starts with no lag.
        if (!isThirdPerson)
        {
            _physicsBodyYaw = kccLookYaw;
            return kccLookYaw;
        }

        float targetYaw = kccLookYaw;

        // While aiming, the body snaps to the look direction, so it faces where the camera looks.
        if (input.IsAiming)
        {
            _physicsBodyYaw = targetYaw;
        }
        else if (input.MoveDirection.sqrMagnitude > 0.01f | isTeleport)
        {
            // DeltaAngle gives the shortest signed turn, so going from 350 to 10 is +20, not -340.
            // For example, with a gap of 90, a deltaTime of 1/60 and a speed of 12, the body turns
            // 18 degrees this tick. Standing still and not aiming leaves the yaw unchanged, so the
            // camera can orbit without turning the body.
            float delta = Mathf.DeltaAngle(_physicsBodyYaw, targetYaw);
            _physicsBodyYaw += delta * deltaTime * _characterAutoRotSpeed;
        }

        return _physicsBodyYaw;
    }

    /// <summary>
    /// Smoothly interpolates the render body rotation toward the physics body rotation.
    /// </summary>
    private void ApplyBodyRotationRender(XRInput xrInput)
    {

        // Uses the same rate as the physics yaw, but with the frame's Time.deltaTime, so render
        // ticks smooth out steps between simulation ticks.
        float renderDelta = Mathf.DeltaAngle(_renderBodyYaw, _physicsBodyYaw);
        _renderBodyYaw += renderDelta * Time.deltaTime * _characterAutoRotSpeed;

        if (_visualTransform != null)
            _visualTransform.rotation = Quaternion.Euler(0f, _renderBodyYaw, 0f);
    }
    #endregion

    #region Mode Toggle

    private void OnToggleCameraMode(bool toThirdPerson, PlayerVisualize visual)
    {
        if (toThirdPerson)
        {
            float currentYaw = _rootKCC != null ? _rootKCC.FixedData.LookYaw : 0f;
            // Starts the orbit behind the current look yaw with a fixed 20-degree pitch.
            _cameraController.SetAngles(currentYaw, 20f);

            Vector3 pivot;
            // The pivot is the VRIK head when it is active. Otherwise it is 1.3 units above the
            // KCC or the visual root. Resetting the smooth pivot keeps the camera from gliding in
            // from an old position.
            if (visual.vrik != null && visual.vrik.isActiveAndEnabled && visual.vrik.references.head != null)
            {
                pivot = visual.vrik.references.head.position;
            }
            else if (_rootKCC != null)
            {
                pivot = _rootKCC.Transform.position + Vector3.up * 1.3f;
            }
            else
            {
                pivot = visual.transform.position + Vector3.up * 1.3f;
            }
            _cameraController.ResetSmoothPivot(pivot);

            // Snaps both yaws so the body does not turn right after the switch.
            _physicsBodyYaw = currentYaw;
            _renderBodyYaw = currentYaw;

            // Makes the player's own mesh visible in third person; the else branch hides it again.
            visual.ChangePlayerLayer(PlayerVisualize.LayerType.PlayerLayer);

            // On non-desktop platforms, the VRIK head target switches between the controller's
            // look target in third person and the main camera in first person.
            if (!PlayerPlatformDetector.IsDesktop())
            {
                if (visual.vrik != null && _cameraController.TpHeadLookTarget != null)
                    visual.vrik.solver.spine.headTarget = _cameraController.TpHeadLookTarget;
            }
        }
        else
        {
            visual.ChangePlayerLayer(PlayerVisualize.LayerType.HiddenMeshLayer);

            if (!PlayerPlatformDetector.IsDesktop() && visual.vrik != null)
            {
                var cam = Camera.main;
                if (cam != null)
                    visual.vrik.solver.spine.headTarget = cam.transform;
            }
        }
    }


    #endregion
}
}
