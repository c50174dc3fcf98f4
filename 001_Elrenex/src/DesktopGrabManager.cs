/*
 * Lets a desktop player aim the camera centre at a DesktopGrabAttach, pick it up with one key
 * press and throw it with the next. Each Update first handles the key through TryGrabOrRelease. It
 * then either raycasts for a hover target, when nothing is held, or recomputes a camera-relative
 * hand pose, when something is. Hover, grab and throw behaviour lives in DesktopGrabAttach; this
 * class only tracks the one hovered and the one held object.
 * LocalCameraController.UpdateDesktopHandIK reads IsHolding and the HoldHandWorld pose to steer
 * the right hand. A single instance is kept in Instance, and VR platforms disable the component.
 */
using Fusion;
using Elrenex.Shared.Network.Player;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Desktop object grab/release system.
/// Casts a ray from the camera to detect <see cref="DesktopGrabAttach"/> objects,
/// lets the player grab and hold them in the right hand (via HandIK), and release
/// or throw them by pressing the grab key again.
/// </summary>
public partial class DesktopGrabManager : MonoBehaviour
{
    public static DesktopGrabManager Instance { get; private set; }
    private Camera _camera;

    [Header("Raycast")]
    [Tooltip("Maximum distance for detecting grabbable objects.")]
    [SerializeField] private float maxGrabDistance = 3f;
    [Tooltip("Layer mask for the grab raycast.")]
    [SerializeField] private LayerMask grabLayerMask = ~0;

    [Header("Hold Position (camera-relative offsets)")]
    [Tooltip("Forward distance from camera when holding an object.")]
    [SerializeField] private float holdForwardDistance = 0.5f;
    [Tooltip("Downward offset from camera when holding an object.")]
    [SerializeField] private float holdDownOffset = 0.25f;
    [Tooltip("Right offset from camera center (positive = right).")]
    [SerializeField] private float holdRightOffset = 0.2f;

    [Header("Throw")]
    [Tooltip("Velocity magnitude when releasing/throwing an object (m/s). ~5 m/s ≈ 50cm throw.")]
    [SerializeField] private float throwForce = 5f;
    [Tooltip("Upward angle for arc throw (degrees). 0 = horizontal, 45 = steep arc, 90 = straight up.")]
    [SerializeField, Range(0f, 90f)] private float throwArcAngle = 30f;

    [Header("Input")]
    [SerializeField] private Key keyGrab = Key.E;

    [Header("Gizmo")]
    [SerializeField] private bool showGizmo = true;
    [SerializeField] private float gizmoHitSphereRadius = 0.05f;

    private DesktopGrabAttach _hoveredObject;
    private DesktopGrabAttach _grabbedObject;

    // Cached raycast state for gizmo rendering
    private float _gizmoHitDistance;
    private bool _gizmoDidHit;

    // ── Properties ──────────────────────────────────────────────

    public bool IsHolding => _grabbedObject != null;
    public DesktopGrabAttach HoveredObject => _hoveredObject;
    public DesktopGrabAttach GrabbedObject => _grabbedObject;
    public Vector3 HoldHandWorldPosition { get; private set; }
    public Quaternion HoldHandWorldRotation { get; private set; }

    // ── Lifecycle ───────────────────────────────────────────────

    private void Awake()
    {
        if (Elrenex.Shared.Network.Player.PlayerPlatformDetector.IsVR())
        {
            // Disabling happens before Instance is assigned, so on VR this component never
            // registers and never receives Update.
            enabled = false;
            return;
        }

        if (Instance != null && Instance != this)
        {
            // Destroys only the duplicate component. Its OnDestroy leaves Instance alone because
            // Instance is not this.
            Destroy(this);
            return;
        }
        Instance = this;
    }

    private void Start()
    {
        // Cached once here; until a main camera exists, Update returns immediately.
        _camera = Camera.main;
    }

    private void Update()
    {
        if (_camera == null) return;

        var keyboard = Keyboard.current;
        if (keyboard != null && keyboard[keyGrab].wasPressedThisFrame)
        {
            // The key is handled before the raycast, so a grab uses the object hovered on the
            // previous frame. After a grab, this same frame already computes the hold pose; after
            // a release, it already raycasts for hover again.
            TryGrabOrRelease();
        }

        if (!IsHolding)
        {
            UpdateHover();
        }
        else
        {
            // Update gizmo ray even while holding (camera direction is the anchor)
            _gizmoRayOrigin = _camera.transform.position;
            _gizmoRayDirection = _camera.transform.forward;
            UpdateHoldPosition();
        }
    }

    private void OnDestroy()
    {
        // Release grab hold if the object is in the scene
        if (_grabbedObject != null)
        {
            // Uses Release rather than ThrowWithVelocity, so destroying the manager drops the
            // object without a throw velocity.
            _grabbedObject.Release();
            _grabbedObject = null;
        }

        if (Instance == this) Instance = null;
    }

    // ── Grab / Release ──────────────────────────────────────────

    /// <summary>
    /// Releases the held object, or grabs the hovered one.
    /// </summary>
    public void TryGrabOrRelease()
    {
        // With nothing held and nothing hovered, this does nothing.
        if (IsHolding)
        {
            Release();
        }
        else if (_hoveredObject != null)
        {
            Grab(_hoveredObject);
        }
    }

    // ── Hover ───────────────────────────────────────────────────

    private void UpdateHover()
    {
        Ray ray = new Ray(_camera.transform.position, _camera.transform.forward);
        _gizmoRayOrigin = ray.origin;
        _gizmoRayDirection = ray.direction;

        DesktopGrabAttach target = null;
        if (Physics.Raycast(ray, out RaycastHit hit, maxGrabDistance, grabLayerMask))
        {
            // A collider on a child of a grabbable object resolves to the DesktopGrabAttach on its
            // ancestor. A hit on anything else yields null, which unhovers the previous target but
            // still records the hit for the gizmo.
            target = hit.collider.GetComponentInParent<DesktopGrabAttach>();
            _gizmoDidHit = true;
            _gizmoHitDistance = hit.distance;
        }
        else
        {
            _gizmoDidHit = false;
            _gizmoHitDistance = maxGrabDistance;
        }

        // Hover and Unhover fire only when the target changes, once per transition, not every
        // frame.
        if (target != _hoveredObject)
        {
            // Unhover previous
            if (_hoveredObject != null)
            {
                _hoveredObject.Unhover();
            }

            _hoveredObject = target;

            // Hover new target
            if (_hoveredObject != null)
            {
                _hoveredObject.Hover();
            }
        }
    }

    // ── Grab Call ───────────────────────────────────────────────

    private void Grab(DesktopGrabAttach target)
    {
        _grabbedObject = target;
        _grabbedObject.Grab();

        if (_hoveredObject != null)
        {
            // The hover is cleared here because UpdateHover stops running while holding and could
            // not unhover it later.
            _hoveredObject.Unhover();
            _hoveredObject = null;
        }
    }

    // ── Release Call ────────────────────────────────────────────

    private void Release()
    {
        if (_grabbedObject == null) return;

        // Calculate throw direction: camera forward with configurable upward arc angle.
        float arcRad = throwArcAngle * Mathf.Deg2Rad;
        // Example: with the camera looking level along +Z and a 30° arc, the direction is (0, 0.5,
        // 0.866). At throwForce 5, the velocity is (0, 2.5, 4.33).
        Vector3 throwDir = (_camera.transform.forward * Mathf.Cos(arcRad) + Vector3.up * Mathf.Sin(arcRad));
        Vector3 throwVelocity = throwDir * throwForce;

        _grabbedObject.ThrowWithVelocity(throwVelocity);

        _grabbedObject = null;
    }

    // ── Hold Position Update ────────────────────────────────────

    private void UpdateHoldPosition()
    {
        Transform camT = _camera.transform;
        Vector3 pos = camT.position
                + camT.forward * holdForwardDistance
                - camT.up * holdDownOffset
                + camT.right * holdRightOffset;
        // Example: with the camera at the origin facing +Z, the default offsets place the hand at
        // (0.2, -0.25, 0.5). The hand keeps the camera's rotation.
        Quaternion rot = camT.rotation;

        // Store as HandIK target for the right hand
        HoldHandWorldPosition = pos;
        HoldHandWorldRotation = rot;
    }
}
