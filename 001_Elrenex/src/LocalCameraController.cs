using System;
using Fusion.Addons.KCC;
using Elrenex.Core.Settings;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Manages the local player's camera: 3rd-person orbit camera with occlusion,
/// first-person view, VR HMD tracking data, and Desktop hand IK.
///
/// Look input via <see cref="UpdateInput"/> drives yaw (x) and pitch (y).
/// </summary>
public partial class LocalCameraController : MonoBehaviour
{
    // ── Public fields ────────────────────────────────────────────────

    [SerializeField] private VisualPlayer visual;

    [SerializeField] private DesktopGrabManager desktopGrabManager;

    /// <summary>
    /// Both stay null until Initialize runs; every per-frame entry point returns early while
    /// _camera is null or disabled.
    /// </summary>
    private Camera _camera;
    private TrackingIKSettings _trackingIKSettings;

    /// <summary>
    /// Orbit yaw in degrees, unbounded; it accumulates look input and is never wrapped.
    /// </summary>
    public float x { get; private set; }
    /// <summary>
    /// Orbit pitch in degrees, always kept within yMinLimit..yMaxLimit by ClampAngle.
    /// </summary>
    public float y { get; private set; }

    public Transform TpHeadLookTarget { get; private set; }

    public float TpDistance
    {
        get => tpDistance;
        set => tpDistance = value;
    }
    public float TpZoomSensitivity => tpZoomSensitivity;
    public float TpDistanceMin     => tpDistanceMin;
    public float TpDistanceMax     => tpDistanceMax;
    public float FpPitchMin        => fpPitchMin;
    public float FpPitchMax        => fpPitchMax;

    [Header("Third-Person – Distance")]
    [SerializeField] private float tpDistance         = 4f;
    [SerializeField] private float tpDistanceMin      = 0.5f;
    [SerializeField] private float tpDistanceMax      = 8f;
    [SerializeField] private float tpZoomSensitivity  = 0.5f;
    // How fast the actual zoom distance lerps toward the target. Kept separate
    // from tpFollowSpeed (which controls the pivot-position follow speed).
    [Tooltip("How fast the actual distance interpolates toward the target distance (zoom speed).")]
    [SerializeField] private float tpZoomSpeed        = 8f;

    [Header("First-Person – Pitch Limits")]
    [Tooltip("Minimum FP pitch angle in degrees (look up).")]
    [SerializeField] private float fpPitchMin = -80f;
    [Tooltip("Maximum FP pitch angle in degrees (look down).")]
    [SerializeField] private float fpPitchMax =  80f;

    [Header("Third-Person – Rotation")]
    [Tooltip("Sensitivity multiplier applied to the look delta passed in from the input system.")]
    [SerializeField] private float rotationSensitivity = 1f;
    [Tooltip("Minimum vertical (pitch) angle in degrees.")]
    [SerializeField] private float yMinLimit = -20f;
    [Tooltip("Maximum vertical (pitch) angle in degrees.")]
    [SerializeField] private float yMaxLimit =  80f;
    [Tooltip("Camera always orbits with mouse movement (mirrors CameraController.rotateAlways).")]
    [SerializeField] private bool  rotateAlways      = true;
    [Tooltip("Only orbit while Left Mouse Button is held.")]
    [SerializeField] private bool  rotateOnLeftButton;
    [Tooltip("Only orbit while Right Mouse Button is held.")]
    [SerializeField] private bool  rotateOnRightButton;
    [Tooltip("Only orbit while Middle Mouse Button is held.")]
    [SerializeField] private bool  rotateOnMiddleButton;

    // ── Third-person camera options ───

    [Header("Third-Person – Follow")]
    [Tooltip("When true, camera position smoothly interpolates toward the target each frame. " +
             "When false, camera snaps immediately (useful for cut-scenes or instant transitions).")]
    [SerializeField] private bool  smoothFollow        = true;

    // How much of the head height to use as the vertical pivot offset.
    [Tooltip("Fraction of head height used as vertical pivot offset from player root.")]
    [SerializeField] private float tpPivotHeightRatio  = 0.75f;
    [SerializeField] private Vector3 tpPivotOffset;
    [Tooltip("Speed at which the camera pivot follows the character (smoothPosition follow speed). " +
             "Higher = tighter/less lag. Only used when smoothFollow = true. " +
             "Mirrors CameraController.followSpeed.")]
    [SerializeField] private float tpFollowSpeed       = 10f;

    [Header("Third-Person – Occlusion")]
    [SerializeField] private LayerMask tpCameraCollisionMask   = ~0;
    [Tooltip("Sphere radius for the occlusion SphereCast.")]
    [SerializeField] private float     tpBlockingRadius        = 0.12f;
    // Offsets the cast origin along the camera direction, pushing it slightly
    // toward the camera so the sphere doesn't start already overlapping the
    // character's own collider.
    [Tooltip("Offset from pivot along camera direction where the SphereCast originates. " +
             "Mirrors CameraController.blockingOriginOffset. " +
             "Default: character capsule radius + margin.")]
    [SerializeField] private float     tpBlockingOriginOffset  = 0.2f;
    [Tooltip("SmoothDamp time for blocked-distance recovery. Lower = snappier pull-in/pull-out.")]
    [SerializeField] private float     tpBlockingSmoothTime    = 0.05f;
    [Tooltip("0 = push camera fully to hit surface, 1 = no push-in at all.")]
    [Range(0f, 1f)]
    [SerializeField] private float     tpBlockedOffset         = 0.5f;

    // ── Third-person follow state ────────────────────────
    // _smoothPivot       : exponentially-smoothed pivot position.
    // _tpCurrentDistance : follow-speed lerped distance toward tpDistance.
    // _tpBlockedDistance : SmoothDamp-filtered "how close can the camera be" distance.
    private Vector3 _smoothPivot;
    private float   _tpCurrentDistance;
    private float   _tpBlockedDistance;
    private float   _tpBlockedDistanceV;

    // ── Lifecycle ──────────────────────────────────────────────────────

    /// <summary>
    /// Wires up dependencies.
    /// </summary>
    public void Initialize(Camera camera, TrackingIKSettings trackingIKSettings)
    {
        _camera = camera;
        _trackingIKSettings = trackingIKSettings;
        // Both distances start at the zoom target so the first frame neither eases in nor reacts
        // to a stale blocked value.
        _tpCurrentDistance = tpDistance;
        _tpBlockedDistance = tpDistance;
        // Zero is the "unseeded" sentinel; UpdateThirdPerson snaps to the real pivot when it still
        // sees Vector3.zero.
        _smoothPivot = Vector3.zero; // will be seeded on first frame

        // Created once and kept across re-initialisation; Shutdown destroys it.
        if (TpHeadLookTarget == null)
            TpHeadLookTarget = new GameObject("[TP_HeadLookTarget]").transform;
    }

    /// <summary>
    /// Cleans up.
    /// </summary>
    public void Shutdown()
    {
        if (TpHeadLookTarget != null)
        {
            Destroy(TpHeadLookTarget.gameObject);
            TpHeadLookTarget = null;
        }
        _camera = null;
    }

    /// <summary>
    /// Accumulates look and zoom input.
    /// lookDelta is a 2-axis Vector2 (x = horizontal look, y = vertical look).
    /// zoomDelta is the raw scroll value (e.g. mouse wheel ±1).
    /// </summary>
    public void UpdateInput(Vector2 lookDelta, float zoomDelta = 0f)
    {
        if (_camera == null || !_camera.enabled) return;

        // ── Rotation ───────
        // Orbit mode: temporary (any button) or permanent (rotateAlways)
        {
            var mouse = Mouse.current;
            bool isRotating = rotateAlways
                || (rotateOnLeftButton  && mouse != null && mouse.leftButton.isPressed)
                || (rotateOnRightButton && mouse != null && mouse.rightButton.isPressed)
                || (rotateOnMiddleButton && mouse != null && mouse.middleButton.isPressed);

            if (isRotating && lookDelta != Vector2.zero)
            {
                // X = horizontal orbit, Y = vertical pitch
                x += lookDelta.x * rotationSensitivity;
                // Pitch is subtracted, so positive vertical look input tilts the orbit upward.
                y  = ClampAngle(y - lookDelta.y * rotationSensitivity, yMinLimit, yMaxLimit);
            }
        }

        // ── Zoom ──────────
        if (zoomDelta != 0f)
        {
            // The 0.01 scale suits raw wheel values, e.g. a 120 scroll step at sensitivity 0.5
            // changes distance by 0.6 units.
            tpDistance = Mathf.Clamp(
                tpDistance - zoomDelta * tpZoomSensitivity * 0.01f,
                tpDistanceMin,
                tpDistanceMax);
        }
    }

    /// <summary>Set yaw/pitch directly — e.g. when respawning to face a target.</summary>
    public void SetAngles(float yaw, float pitch)
    {
        x = yaw;
        y = ClampAngle(pitch, yMinLimit, yMaxLimit);
    }

    /// <summary>
    /// Compute orbit angles from a world rotation and apply them.
    /// </summary>
    public void SetAngles(Quaternion rotation)
    {
        var euler = rotation.eulerAngles;
        // eulerAngles reports pitch in 0..360, so 350 becomes -10 before clamping; without this,
        // looking up would clamp to yMaxLimit.
        SetAngles(euler.y, euler.x > 180f ? euler.x - 360f : euler.x);
    }

    /// <summary>
    /// Snap the smooth pivot to avoid first-frame lag when switching persons.
    /// </summary>
    public void ResetSmoothPivot(Vector3 worldPosition)
    {
        _smoothPivot = worldPosition;
    }

    /// <summary>
    /// Applies desktop (non-VR) camera and hand IK.
    /// </summary>
    public void LateUpdateDesktop(DesktopCameraInput input)
    {
        if (_camera == null || !_camera.enabled) return;

        // Skip camera update when the view is locked.
        if (HardwareComponentReferences.Instance != null
            && HardwareComponentReferences.Instance.lockCameraPlayer)
            return;

        float eyeOffset = input.HeadHeight;
        // Crouch lowers the eye to 55% of head height, e.g. 1.7 becomes 0.935, but not while
        // flying or swimming.
        if (input.IsCrouching && !input.IsFly && !input.IsSwim)
            eyeOffset *= 0.55f;

        if (input.IsThirdPerson)
            UpdateThirdPerson(eyeOffset, input);
        else
            UpdateFirstPerson(eyeOffset, input);

        // Runs after the camera update so a held object's hand target follows this frame's camera
        // pose.
        UpdateDesktopHandIK(eyeOffset);
    }

    /// <summary>
    /// Applies VR camera and hand IK state.
    /// </summary>
    public void LateUpdateVR(Transform playerTransform, XRIPlayerActionProfiles actionProfiles)
    {
        if (_camera == null || !_camera.enabled) return;

        // Aligns the camera rig parent with the player body before the HMD pose is applied
        // relative to it.
        _camera.transform.parent.rotation = playerTransform.rotation;

        var xrPose = XRPose.Get(actionProfiles);

        float visibleOffset = 0f;
        // Only height above the calibrated height is shown as vertical offset; a lower head keeps
        // the anchor at zero offset.
        if (xrPose.HeadPosition.y > visual.HeightCalibrator.LastCalibratedHeight)
            visibleOffset = xrPose.HeadPosition.y - visual.HeightCalibrator.LastCalibratedHeight;

        // In HMD-only mode this overrides the above and can go negative, e.g. head 1.5 with Height
        // 1.7 gives -0.2.
        if (_trackingIKSettings != null
            && _trackingIKSettings.CurrentVRMode == TrackingIKSettings.VRMode.HMDOnly)
            visibleOffset = xrPose.HeadPosition.y - _trackingIKSettings.Height;

        visual.WorldAnchor.transform.position =
            xrPose.HeadPosition.OnlyXZ() + Vector3.up * visibleOffset;
        // Yaw only, so head pitch and roll never tilt the body anchor.
        visual.WorldAnchor.transform.rotation =
            Quaternion.Euler(xrPose.HeadRotation.eulerAngles.OnlyY());

        visual.LeftHandIK.UpdateFromInput(
            visual.WorldAnchor.transform,
            xrPose.LeftHandPosition,
            xrPose.LeftHandRotation,
            HardwareComponentReferences.Instance.LeftHandTrackingMode);

        visual.RightHandIK.UpdateFromInput(
            visual.WorldAnchor.transform,
            xrPose.RightHandPosition,
            xrPose.RightHandRotation,
            HardwareComponentReferences.Instance.RightHandTrackingMode);

        // Runs last so the camera uses the same XR pose sampled above for the hands.
        UpdateVRCamera(playerTransform, xrPose);
    }

    // ── Camera updates ───────────────────────────────────────────────

    // ── 3rd-person camera ──
    //
    //   * _tpCurrentDistance lerps toward tpDistance at tpZoomSpeed — plain zoom,
    //     no physics interaction.
    //   * _tpBlockedDistance is a separate SmoothDamp-filtered value derived from a
    //     SphereCast against tpCameraCollisionMask.
    //   * The final camera distance is min(_tpCurrentDistance, _tpBlockedDistance),
    //     so the physics never fights the zoom intent.
    // The pivot uses a smooth exponential follow.

    private void UpdateThirdPerson(float headHeight, DesktopCameraInput input)
    {
        // ── Pivot at head height ─────────────────────────────────────
        Vector3 targetPivot = (visual != null && visual.Vrik != null
                               && visual.Vrik.references.head != null)
            ? visual.Vrik.references.head.position
            : input.PlayerPosition + Vector3.up * (headHeight * tpPivotHeightRatio);

        // Seed on the first frame, then follow exponentially (or snap when
        // smoothFollow is off).
        if (_smoothPivot == Vector3.zero) _smoothPivot = targetPivot;
        // Frame-rate independent smoothing: with speed 10 and 16 ms frames, about 15% of the gap
        // closes each frame.
        _smoothPivot = smoothFollow
            ? Vector3.Lerp(_smoothPivot, targetPivot,
                1f - Mathf.Exp(-tpFollowSpeed * Time.deltaTime))
            : targetPivot;

        var pivot = _smoothPivot;

        // ── Orbit rotation ─
        // x = horizontal, y = vertical.
        var rotation  = Quaternion.AngleAxis(x, Vector3.up)
                      * Quaternion.AngleAxis(y, Vector3.right);
        // tpPivotOffset is rotated with the orbit, so a sideways shoulder offset stays on the same
        // side of the view.
        var pivotWorld = pivot + rotation * tpPivotOffset;

        // ── Camera direction (rotation order: horizontal → vertical) ──
        Vector3 dir = (rotation * Vector3.back).normalized;

        // ── Follow-speed distance lerp ──
        // Smoothly grows/shrinks the actual orbit radius toward tpDistance every frame.
        _tpCurrentDistance += (tpDistance - _tpCurrentDistance)
                            * tpZoomSpeed * Time.deltaTime;

        // ── Blocking distance via SphereCast ────────────────────────
        // The origin is offset along the camera direction so the sphere doesn't
        // start inside the character's own collider.
        float maxBlocking = _tpCurrentDistance;           // vs FULL distance, NOT blocked distance
        // The cast starts origin-offset out and the sphere already spans its radius; e.g. 4 - 0.2
        // - 0.12 leaves 3.68. At small zoom this can drop to zero or below and the cast is
        // skipped.
        float castLength  = maxBlocking - tpBlockingOriginOffset - tpBlockingRadius;
        Vector3 origin    = pivotWorld + dir * tpBlockingOriginOffset;

        float targetBlocked;
        if (castLength > 0f
            && Physics.SphereCast(
                origin,
                tpBlockingRadius,
                dir,
                out var hit,
                castLength,
                tpCameraCollisionMask,
                QueryTriggerInteraction.Ignore))
        {
            // Camera distance such that the camera backs off by
            // `radius * (1 - tpBlockedOffset)` from the impact.
            //
            // tpBlockedOffset = 0   → camera collapses to the hit point.
            // tpBlockedOffset = 0.5 → camera holds `radius/2` off the wall.
            float safeDist = tpBlockingOriginOffset + hit.distance
                             + tpBlockingRadius * (1f - tpBlockedOffset);
            // With the defaults the camera rests 0.06 behind the sphere centre at impact, i.e. 0.2
            // + distance + 0.06.
            targetBlocked = safeDist;
        }
        else
        {
            // No obstruction — relax the blocked distance back to full zoom.
            targetBlocked = _tpCurrentDistance;
        }

        // Damps both pull-in and recovery; the velocity field must persist between frames for
        // SmoothDamp to work.
        _tpBlockedDistance = Mathf.SmoothDamp(
            _tpBlockedDistance, targetBlocked,
            ref _tpBlockedDistanceV, tpBlockingSmoothTime);

        // Final distance is the min of zoom intent and physics clamp, so we never
        // zoom past `tpDistanceMax` but also never overshoot the blocking surface.
        float finalDist = Mathf.Min(_tpCurrentDistance, _tpBlockedDistance);

        var viewPos = pivotWorld + dir * finalDist;
        // Aims at the offset pivot rather than the character root, so the pivot offset stays
        // framed.
        _camera.transform.SetPositionAndRotation(viewPos,
            Quaternion.LookRotation(pivotWorld - viewPos, Vector3.up));

        // ── Head look target (TP eye position) ──────────────────────
        if (TpHeadLookTarget != null)
        {
            Vector3 headPos = visual != null
                ? visual.transform.position
                : input.PlayerPosition;
            TpHeadLookTarget.position = headPos + Vector3.up * headHeight;
            // Uses body yaw rather than camera yaw, so the look target turns with the character,
            // not the orbit.
            TpHeadLookTarget.rotation = Quaternion.Euler(0f, input.CharacterBodyYaw, 0f);
        }
    }

    private void UpdateFirstPerson(float headHeight, DesktopCameraInput input)
    {
        Vector3 eyePos = (visual != null && visual.Vrik != null && visual.Vrik.references.head != null)
            ? visual.Vrik.references.head.position
            : input.PlayerPosition + Vector3.up * headHeight;

        // First person reads pitch and yaw from the input, not from the orbit x/y fields.
        _camera.transform.SetPositionAndRotation(eyePos,
            Quaternion.Euler(input.Pitch, input.Yaw, 0f));
    }

    private void UpdateDesktopHandIK(float headHeight)
    {
        if (visual == null) return;
        // Lifts the anchor so its origin sits at eye height relative to the calibrated capsule.
        visual.WorldAnchor.transform.localPosition =
            Vector3.up * (headHeight - visual.HeightCalibrator.capsuleHeight);
        visual.WorldAnchor.transform.localRotation = Quaternion.identity;

        // Idle hands sit 0.3 to each side and forward at 60% of eye height in anchor space.
        Vector3 leftTarget  = visual.WorldAnchor.transform.TransformPoint(
            new Vector3(-0.3f, headHeight * 0.6f, 0.3f));
        Vector3 rightTarget = visual.WorldAnchor.transform.TransformPoint(
            new Vector3( 0.3f, headHeight * 0.6f, 0.3f));

        visual.LeftHandIK.UpdateFromInput(
            visual.WorldAnchor.transform, leftTarget,
            Quaternion.identity,
            Fusion.Addons.HandsSync.HandTrackingMode.ControllerTracking);

        // While holding, the right hand follows the grab point; otherwise it returns to the idle
        // pose.
        if (desktopGrabManager != null && desktopGrabManager.IsHolding)
        {
            visual.RightHandIK.UpdateFromInput(
                visual.WorldAnchor.transform,
                desktopGrabManager.HoldHandWorldPosition,
                desktopGrabManager.HoldHandWorldRotation,
                Fusion.Addons.HandsSync.HandTrackingMode.ControllerTracking);
        }
        else
        {
            visual.RightHandIK.UpdateFromInput(
                visual.WorldAnchor.transform, rightTarget,
                Quaternion.identity,
                Fusion.Addons.HandsSync.HandTrackingMode.ControllerTracking);
        }
    }

    // ── VR camera ────────────────────

    private void UpdateVRCamera(Transform playerTransform, XRPose xrPose)
    {
        Vector3 eyePos = xrPose.HeadPosition;
        // The camera is never raised above the calibrated height, mirroring the clamp on the
        // visible body offset.
        if (eyePos.y > visual.HeightCalibrator.LastCalibratedHeight)
            eyePos.y = visual.HeightCalibrator.LastCalibratedHeight;

        if (_trackingIKSettings != null
            && _trackingIKSettings.CurrentVRMode == TrackingIKSettings.VRMode.HMDOnly)
            eyePos.y = _trackingIKSettings.Height;

        // Only the vertical part of the head position is used, so horizontal HMD movement does not
        // move the camera off the player.
        _camera.transform.SetPositionAndRotation(
            playerTransform.position + eyePos.OnlyY(),
            playerTransform.rotation
                * HardwareComponentReferences.Instance.XRCamera.transform.localRotation);
    }

    // ── Helpers ──────────────

    private static float ClampAngle(float angle, float min, float max)
    {
        // Brings one-turn overflow back into range before clamping, e.g. -370 becomes -10.
        if (angle < -360f) angle += 360f;
        if (angle > 360f)  angle -= 360f;
        return Mathf.Clamp(angle, min, max);
    }
}
