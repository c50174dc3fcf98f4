/*
 * Scene-wide singleton that holds references to the player's cameras, rig, hand drivers, hand
 * targets and runtime avatar parts for other scripts to read through Instance. In Awake it
 * subscribes to scene-load notifications, destroys itself if another instance is registered,
 * resets its own transform to the origin and pushes the inspector platform override into
 * PlayerPlatformDetector. IsDesktop and IsVR read back from that detector, so the override decides
 * their answers. Other code sets the per-hand performed and released flags through public setters,
 * and LateUpdate clears all four at the end of each frame.
 */
using System;
using Fusion;
using Fusion.Addons.HandsSync;
using RootMotion.FinalIK;
using Elrenex.Features.Client.Runner;
using Elrenex.Shared.Network.Player;
using Elrenex.Shared.Player.Input.VR;
using Elrenex.Core.Log;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem.XR;
using UnityEngine.XR;

public class HardwareComponentReferences : MonoBehaviour {
    /// <summary>Override platform detection, e.g. for editor testing.</summary>
    public enum ForcePlatformMode {
        None,
        ForceDesktop,
        ForceVR
    }

    [Header("Platform Override")]
    [Tooltip("None = auto-detect from hardware.\nForceDesktop / ForceVR = override for testing.")]
    [SerializeField] private ForcePlatformMode _forcePlatformMode = ForcePlatformMode.None;

    /// <summary>Force detection at runtime. Use from other scripts if needed.</summary>
    public ForcePlatformMode ForcePlatform {
        get => _forcePlatformMode;
        // The field is written first and then pushed to the detector at once, so IsDesktop and
        // IsVR return the new answer on their next read.
        set {
            _forcePlatformMode = value;
            SyncForcedPlatformToDetector();
        }
    }

    [field: SerializeField]
    public Camera MainCameraTransform { get; private set; }

    [field: SerializeField] public Camera XRCamera { get; private set; }
    [field: SerializeField] public Camera LoadingCamera { get; private set; }
    [field: SerializeField] public Transform HeadFollow { get; private set; }
    [field: SerializeField] public HandGestureInputConfig HandGestureInputConfig { get; private set; }
    [field: SerializeField] public RotationArrowUI RotationArrowUI { get; private set; }
    [field: SerializeField] public MoveArrowUI MoveArrowUI { get; private set; }
    [field: SerializeField] public HardwareRig HardwareRig { get; private set; }
    [Header("LeftHand components")]
    [SerializeField] private XRHandCollectableSkeletonDriver _handLeftXRDriver;
    /// <summary>
    /// Both checks go through the static detector, so a forced platform applies to every caller,
    /// not only to this instance.
    /// </summary>
    public bool IsDesktop => PlayerPlatformDetector.IsDesktop();
    public bool IsVR => PlayerPlatformDetector.IsVR();

    /// <summary>
    /// One-frame flags: anything can set them during a frame, and LateUpdate resets them to false.
    /// </summary>
    public bool LeftHandWasPerformedThisFrame { get; set; }
    public bool LeftHandWasReleasedThisFrame { get; set; } = false;

    [SerializeField]
    private Transform handLeftTarget;

    /// <summary>
    /// Requires the left driver to be assigned, since the property dereferences it with no null
    /// check.
    /// </summary>
    public HandTrackingMode LeftHandTrackingMode => _handLeftXRDriver.CurrentHandTrackingMode;
    public UnityEngine.Transform HandLeftTarget => handLeftTarget;

    public bool RightHandWasPerformedThisFrame { get; set; }
    public bool RightHandWasReleasedThisFrame { get; set; }

    [Header("RightHand components")]
    [SerializeField] private XRHandCollectableSkeletonDriver _handRightXRDriver;
    [SerializeField] private Transform handRightTarget;
    public UnityEngine.Transform HandRightTarget => handRightTarget;

    /// <summary>
    /// Same precondition as the left side: the right driver must be assigned.
    /// </summary>
    public HandTrackingMode RightHandTrackingMode => _handRightXRDriver.CurrentHandTrackingMode;


    [Header("Head components")] [SerializeField]
    public TrackedPoseDriver trackedPoseDriver;

    public bool lockCameraPlayer = false;


    public static HardwareComponentReferences Instance { get; private set; }

    /// <summary>
    /// These are not serialized and stay null until some other script assigns them at runtime.
    /// </summary>
    public VRIK Vrik { get; set; }
    public Animator Animator { get; set; }
    public Collider PlayerCollider { get; set; }
    public LocalPlayerController LocalPlayerController { get; set; }


    /// <summary>
    /// A duplicate is destroyed and returns before it can overwrite Instance, move the transform or
    /// change the platform override.
    /// </summary>
    private void Awake() {
        ClientRunner.OnSceneLoaded += OnSceneLoadDone;
        if (Instance != null && Instance != this) {
            LogHelper.LogError("Another instance of AvatarComponentReferences exists! Destroying this instance.");
            Destroy(gameObject);
            return;
        }

        Instance = this;

        // Reset to neutral
        transform.position = Vector3.zero;
        transform.rotation = Quaternion.identity;

        // Applies the serialized inspector value at startup, since that value never passes through
        // the ForcePlatform setter.
        SyncForcedPlatformToDetector();
    }


    /// <summary>
    /// ForceDesktop and ForceVR map to the matching detector platform, and None falls to default
    /// and sets null, which clears any earlier override so detection comes from hardware again.
    /// </summary>
    private void SyncForcedPlatformToDetector() {
        switch (_forcePlatformMode) {
            case ForcePlatformMode.ForceDesktop:
                PlayerPlatformDetector.ForcedPlatform = PlayerPlatformDetector.Platform.Desktop;
                break;
            case ForcePlatformMode.ForceVR:
                PlayerPlatformDetector.ForcedPlatform = PlayerPlatformDetector.Platform.VR;
                break;
            default:
                PlayerPlatformDetector.ForcedPlatform = null;
                break;
        }
    }

    /// <summary>
    /// The scene name must match exactly, as string.Equals is an ordinal, case-sensitive
    /// comparison.
    /// </summary>
    private void OnSceneLoadDone(string sceneName) {
        if (sceneName.Equals("6_IN_GAME")) {
        }
    }

    /// <summary>
    /// Clears Instance only when this object is the registered one, so destroying a duplicate
    /// leaves the live singleton in place.
    /// </summary>
    private void OnDestroy() {
        if (Instance == this) {
            Instance = null;
        }
    }


    /// <summary>
    /// LateUpdate runs after every Update in the frame, so a flag set during frame N stays readable
    /// for the rest of that frame and is false when frame N+1 begins.
    /// </summary>
    public void LateUpdate() {
        LeftHandWasReleasedThisFrame = false;
        LeftHandWasPerformedThisFrame = false;
        RightHandWasReleasedThisFrame = false;
        RightHandWasPerformedThisFrame = false;
    }
}
