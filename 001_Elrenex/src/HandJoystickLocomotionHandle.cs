/*
 * HandJoystickLocomotionHandle.cs - Docstring & Comment Documentation (Vietnamese Summary)
 *
 * Tóm tắt chức năng & Lý do thiết kế module:
 * - Script này xử lý nhận diện và phản hồi cử chỉ tay (hand gesture) để điều khiển chuyển động và quay nhân vật trong VR.
 * - Mối quan hệ: Sử dụng dữ liệu từ tracking tay (FingerTracking), HandGestureInputConfig để ngưỡng hóa, và UI arrows để phản hồi trực quan.
 *
 * Giải thích cấu trúc & Logic:
 * - Modular thông qua trạng thái per-hand (HandInputState per bên).
 * - Pinch logic: Suggestion (PinchSuggestionThreshold) → Start (PinchThreshold) → Update → End.
 * - Movement: Joystick-like, projected theo head orientation.
 * - Rotation: Snap-turn style với arrow UI.
 */

using System;
using Fusion.Addons.HandsSync;
using Elrenex.Shared.Player.Input.VR;
using UnityEngine;

public partial class HandJoystickLocomotionHandle : MonoBehaviour
{
    #region Dependencies
    // Component tham chiếu, được assign via script
    private Elrenex.Shared.Player.Input.VR.HandGestureInputConfig _gestureInputConfig;
    private Animator animator;
    private Elrenex.Shared.Player.Input.VR.RotationArrowUI rotationArrowUI;
    private Elrenex.Shared.Player.Input.VR.MoveArrowUI moveArrowUI;
    #endregion

    #region Bone References (Lazy Init)
    private Transform head;
    private Transform leftThumbTip;
    private Transform leftMiddleTip;
    private Transform rightThumbTip;
    private Transform rightIndexTip;
    private Transform rightMiddleTip;
    // Per-hand state, init lazy
    private HandInputState leftHandState;
    private HandInputState rightHandState;
    #endregion

    #region Properties (For External Queries)
    /// <summary>
    /// Input di chuyển hiện tại (normalized Vector2, theo head orientation).
    /// Chỉ active khi pinch cho preview/dynamic joystick với left hand.
    /// </summary>
    public Vector2 MoveInput { get; private set; } = Vector2.zero;

    /// <summary>
    /// Input xoay hiện tại (float từ -1 đến 1 for left/right, normalized).
    /// Chỉ active khi pinch với right hand.
    /// </summary>
    public float RotateInput { get; private set; } = 0f;
    #endregion

    #region Events (Optional for External Logic)
    /// <summary>
    /// Event triggered khi rotation được snap (e.g., turn angle in degrees).
    /// </summary>
    public event Action<float> OnRotationTriggered;
    #endregion

    #region Unity Lifecycle
    // Previous hand tracking modes to detect tracking-off
    private HandTrackingMode _previousLeftTrackingMode;
    private HandTrackingMode _previousRightTrackingMode;
    private void OnEnable()
    {
        // Validate and init nếu chưa (defensive coding)
        if (!IsInitialized)
        {
            Initialize();
        }
    }

    // Clean up runtime state when disabled (e.g., scene change while inactive)
    private void OnDisable()
    {
        if (rotationArrowUI != null)
        {
            rotationArrowUI.SetArrowsActive(false);
        }
    }
    
    /// <summary>
    /// Tracking-off is checked before hand processing so a hand that just lost finger tracking has
    /// its UI and input cleared once, even though its Process method will no longer run.
    /// </summary>
    private void Update()
    {
        // Guard: Ensure cached refs với defensive checks
        if (!IsInitialized) return;

        if (head == null)
        {
            head = Camera.main?.transform;
        }

        // Detect sudden tracking-off per-hand and reset states
        var currLeft = HardwareComponentReferences.Instance.LeftHandTrackingMode;
        var currRight = HardwareComponentReferences.Instance.RightHandTrackingMode;

        // Only the transition out of FingerTracking resets state; staying untracked does nothing,
        // so MoveInput and RotateInput keep the zero written on that one frame.
        if (_previousLeftTrackingMode == HandTrackingMode.FingerTracking && currLeft != HandTrackingMode.FingerTracking)
        {
            if (moveArrowUI != null)
            {
                moveArrowUI.SetSuggestionIconActive(false);
                moveArrowUI.SetJoystickActive(false);
            }

            if (leftHandState != null)
            {
                leftHandState.Reset();
            }

            // Reset movement input for left hand
            MoveInput = Vector2.zero;
        }

        if (_previousRightTrackingMode == HandTrackingMode.FingerTracking && currRight != HandTrackingMode.FingerTracking)
        {
            if (rotationArrowUI != null)
            {
                rotationArrowUI.SetArrowsActive(false);
                rotationArrowUI.SetSuggestionIconActive(false);
            }

            if (rightHandState != null)
            {
                rightHandState.Reset();
            }

            RotateInput = 0f;
        }

        // Update previous trackers
        _previousLeftTrackingMode = currLeft;
        // Snapshots are updated after the comparisons, so each frame compares against the previous
        // frame's mode.
        _previousRightTrackingMode = currRight;

        if (isLeftHandTracked)
        {
            ProcessLeftHand();
        }

        if (isRightHandTracked)
        {
            ProcessRightHand();
        }
    }
    #endregion

    #region Initialization & Dependency Injection
    /// <summary>
    /// Initialize component: Lazy-load caches và validate dependencies.
    /// Gọi từ OnEnable hoặc external (e.g., LocalPlayer init).
    /// </summary>
    public void Initialize()
    {
        if (animator == null)
        {
            animator = GetComponent<Animator>();
        }

        if (head == null)
        {
            // Camera.main may be null here; head is then looked up again each frame in Update,
            // and movement and rotation input stay zero until it is found.
            head = Camera.main?.transform;
        }

        if (_gestureInputConfig == null)
        {
            _gestureInputConfig = HardwareComponentReferences.Instance.HandGestureInputConfig;
        }

        if (rotationArrowUI == null)
        {
            rotationArrowUI = HardwareComponentReferences.Instance.RotationArrowUI;
        }

        if (moveArrowUI == null)
        {
            moveArrowUI = HardwareComponentReferences.Instance.MoveArrowUI;
        }

        ValidateInitialization();

        // Bones are only resolved on humanoid rigs; on a generic rig the tip transforms and both
        // hand states stay null, and the Process methods take the missing-tip branch every frame.
        if (animator != null && animator.isHuman)
        {
            SetupAnimatorBones();
        }

        // Initialize previous tracking-mode snapshots
        _previousLeftTrackingMode = HardwareComponentReferences.Instance.LeftHandTrackingMode;
        _previousRightTrackingMode = HardwareComponentReferences.Instance.RightHandTrackingMode;
    }

    /// <summary>
    /// Public method để inject dependencies externally (e.g., from LocalPlayer).
    /// Sử dụng khi không muốn phụ thuộc OnEnable.
    /// </summary>
    public void InjectDependencies(Animator anim, HandGestureInputConfig config, RotationArrowUI rotationUI = null, MoveArrowUI moveUI = null)
    {
        animator = anim;
        _gestureInputConfig = config;
        // Null arguments fall back to the shared hardware references, so callers may pass only the
        // animator and config.
        rotationArrowUI = rotationUI ?? HardwareComponentReferences.Instance.RotationArrowUI;
        moveArrowUI = moveUI ?? HardwareComponentReferences.Instance.MoveArrowUI;
        head = Camera.main?.transform;

        ValidateInitialization();

        if (animator != null && animator.isHuman)
        {
            SetupAnimatorBones();
        }

        // Initialize previous tracking-mode snapshots
        _previousLeftTrackingMode = HardwareComponentReferences.Instance.LeftHandTrackingMode;
        _previousRightTrackingMode = HardwareComponentReferences.Instance.RightHandTrackingMode;
    }

    /// <summary>
    /// method called whenever external changes the target animator instance.
    /// This allows the caller to defer initialization until a later frame or
    /// until the hand GameObject is fully set up.
    /// </summary>
    public void SetupHandJoystickReference(Animator anim)
    {
        animator = anim;
        // Unlike Initialize, this does not check animator for null or isHuman; a null animator
        // throws inside the try and is only logged.
        SetupAnimatorBones();
    }

    private void SetupAnimatorBones()
    {
        try
        {
            // GetChild(0) takes the first child of the distal bone as the fingertip, so the rig
            // must have a child under each distal finger bone or GetChild throws and setup is
            // aborted.
            leftThumbTip = animator.GetBoneTransform(leftThumbBone)?.GetChild(0);
            leftMiddleTip = animator.GetBoneTransform(leftMiddleBone)?.GetChild(0);
            rightThumbTip = animator.GetBoneTransform(rightThumbBone)?.GetChild(0);
            rightIndexTip = animator.GetBoneTransform(rightIndexBone)?.GetChild(0);
            rightMiddleTip = animator.GetBoneTransform(rightMiddleBone)?.GetChild(0);

            // Hand states are only created when every tip resolves; on failure they stay null and
            // the Process methods take the missing-tip branch.
            if (leftThumbTip == null || leftMiddleTip == null || rightThumbTip == null || rightIndexTip == null || rightMiddleTip == null)
            {
                Debug.LogError("[HandJoystickLocomotionHandle] Failed to setup animator bones. Check humanoid rig.");
                return;
            }

            // Each call creates new state objects and new PinchStartPos child objects without
            // removing earlier ones, so repeated setup adds children under this transform.
            leftHandState = new HandInputState(transform);
            rightHandState = new HandInputState(transform);
        }
        catch (Exception e)
        {
            Debug.LogError($"[HandJoystickLocomotionHandle] Error setting up bones: {e.Message}");
        }
    }

    private void ValidateInitialization()
    {
        if (animator == null)
        {
            Debug.LogWarning("[HandJoystickLocomotionHandle] Animator not found. Hand tracking will not work.");
        }

        if (_gestureInputConfig == null)
        {
            Debug.LogWarning("[HandJoystickLocomotionHandle] HandInputConfig not found. Using defaults.");
        }

        if (head == null)
        {
            Debug.LogWarning("[HandJoystickLocomotionHandle] Main camera not found. Input calculation may fail.");
        }

        if (rotationArrowUI == null)
        {
            Debug.LogWarning("[HandJoystickLocomotionHandle] RotationArrowUI not found. Rotation UI will not display.");
        }

        if (moveArrowUI == null)
        {
            Debug.LogWarning("[HandJoystickLocomotionHandle] MoveArrowUI not found. Movement UI will not display.");
        }
    }

    // quick helper for callers to know when this component is usable
    private bool IsInitialized => animator != null && _gestureInputConfig != null;

    private bool isLeftHandTracked => HardwareComponentReferences.Instance.LeftHandTrackingMode == HandTrackingMode.FingerTracking;

    private bool isRightHandTracked => HardwareComponentReferences.Instance.RightHandTrackingMode == HandTrackingMode.FingerTracking;
    #endregion

    #region Input Processing (Private Per-Hand Methods)
    /// <summary>
    /// Process left hand: Handle movement pinch logic và update MoveInput.
    /// </summary>
    private void ProcessLeftHand()
    {
        if (animator == null || _gestureInputConfig == null)
        {
            MoveInput = Vector2.zero;
            if (moveArrowUI != null)
            {
                moveArrowUI.SetSuggestionIconActive(false);
                moveArrowUI.SetJoystickActive(false);
            }
            return;
        }

        // Missing tips reset the hand and hide its UI every frame instead of leaving a
        // half-started pinch.
        if (leftThumbTip == null || leftMiddleTip == null || leftHandState == null)
        {
            leftHandState?.Reset();
            MoveInput = Vector2.zero;
            if (moveArrowUI != null)
            {
                moveArrowUI.SetSuggestionIconActive(false);
                moveArrowUI.SetJoystickActive(false);
            }
            return;
        }

        var thumb = leftThumbTip.position;
        var middle = leftMiddleTip.position;

        // Calculate distances between thumb and middle (movement uses middle finger)
        float distThumbMiddle = Vector3.Distance(thumb, middle);

        // Current pinch position for movement
        var currentPinchPos = (thumb + middle) * 0.5f;

        // Ngưỡng hóa: threshold chính là PinchSuggestionThreshold
        float threshold = _gestureInputConfig.PinchSuggestionThreshold;

        // Per new spec (updated): 
        // - SHOW arrows (suggestion) when thumb/middle are between PinchSuggestionThreshold and PinchThreshold
        // - ACTIVATE movement when distance is below PinchThreshold
        // - DEACTIVATE otherwise
        bool isBetweenSuggestionAndThreshold = distThumbMiddle < threshold && distThumbMiddle >= _gestureInputConfig.PinchThreshold;
        // With PinchThreshold below PinchSuggestionThreshold the distance splits into three bands:
        // below PinchThreshold activates, between the two suggests, at or above
        // PinchSuggestionThreshold does nothing.
        bool isBelowThreshold = distThumbMiddle < _gestureInputConfig.PinchThreshold;

        // The first branch only fires while not pinching; once pinching, leaving the active band
        // for the suggestion band still ends the pinch through the last branch.
        if (!leftHandState.isPinching && !isBetweenSuggestionAndThreshold && !isBelowThreshold)
        {
            // Not between suggestion and move thresholds and not yet engaging -> no suggestion, no movement
            if (moveArrowUI != null)
            {
                moveArrowUI.SetSuggestionIconActive(false);
                moveArrowUI.SetJoystickActive(false);
            }
            MoveInput = Vector2.zero;
            return;
        }

        else if (!leftHandState.isPinching && isBetweenSuggestionAndThreshold && !isBelowThreshold)
        {
            // Entering suggest zone (between suggestion threshold and move threshold) -> show suggestion arrows, no movement
            // Show and update UI
            if (moveArrowUI != null)
            {
                moveArrowUI.UpdateFingerPositions(middle, thumb, distThumbMiddle);
                moveArrowUI.SetSuggestionIconActive(true);
                moveArrowUI.SetJoystickActive(false);
            }
            // No actual movement until below threshold

            MoveInput = Vector2.zero;
            return;
        }
        else if (!leftHandState.isPinching && isBelowThreshold)
        {
            // Start pinch for movement (below threshold) -> activate joystick
            leftHandState.isPinching = true;
            // The pinch start is stored on a child transform in world space, so it moves with this
            // object; displacement is measured relative to the player, not a fixed world point.
            leftHandState.startPos.position = currentPinchPos;
            // On the start frame input stays zero because displacement from the start point is
            // zero anyway.
            MoveInput = Vector2.zero; // Initial no input

            // Hide suggestion, show active arrows (Node can animate here)
            if (moveArrowUI != null)
            {
                moveArrowUI.SetSuggestionIconActive(false);
                moveArrowUI.SetJoystickActive(true);
                moveArrowUI.UpdateFingerPositions(middle, thumb, distThumbMiddle);
            }

        }
        else if (leftHandState.isPinching && isBelowThreshold)
        {
            // Update movement while pinching
            UpdateMovementInput(currentPinchPos);

            if (moveArrowUI != null)
            {
                moveArrowUI.UpdateFingerPositions(middle, thumb, distThumbMiddle);
                moveArrowUI.SetMovementInput(MoveInput);
                moveArrowUI.SetJoystickActive(true);
                moveArrowUI.SetSuggestionIconActive(false);
            }
        }
        else if (leftHandState.isPinching && !isBelowThreshold)
        {
            // Pinch ended: reset state and deactivate movement
            leftHandState.Reset();
            MoveInput = Vector2.zero;

            if (moveArrowUI != null)
            {
                moveArrowUI.SetJoystickActive(false);
                moveArrowUI.SetSuggestionIconActive(false);
            }
        }
    }

    /// <summary>
    /// Update movement input based on pinch displacement + head orientation projection.
    /// Sử dụng Dot product trên XZ plane cho facing-relative vector.
    /// </summary>
    private void UpdateMovementInput(Vector3 currentPinchPos)
    {
        if (_gestureInputConfig == null || head == null)
        {
            MoveInput = Vector2.zero;
            return;
        }

        var displacement = currentPinchPos - leftHandState.startPos.position;

        // Get XZ plane projections of head forward/right
        var headForward = Vector3.ProjectOnPlane(head.forward, Vector3.up).normalized;
        var headRight = Vector3.ProjectOnPlane(head.right, Vector3.up).normalized;

        // Project displacement onto each axis
        float moveX = Vector3.Dot(displacement, headRight); // Left/right relative to facing
        float moveZ = Vector3.Dot(displacement, headForward); // Forward/back relative to facing

        Vector2 rawMove = new Vector2(moveX, moveZ);

        // Scale by max displacement, apply deadzone, clamp
        Vector2 clampedMove = rawMove / _gestureInputConfig.MaxMoveDisplacement;

        // The dead zone is tested on the scaled vector before clamping, so it is in joystick
        // units, not metres.
        MoveInput = clampedMove.magnitude < _gestureInputConfig.MoveDeadZone ? Vector2.zero : Vector2.ClampMagnitude(clampedMove, 1f);
    }

    /// <summary>
    /// Process right hand: Handle rotation pinch logic và update RotateInput.
    /// </summary>
    private void ProcessRightHand()
    {
        if (animator == null || _gestureInputConfig == null)
        {
            rightHandState?.Reset();
            RotateInput = 0f;
            if (rotationArrowUI != null)
            {
                rotationArrowUI.SetArrowsActive(false);
                rotationArrowUI.SetSuggestionIconActive(false);
            }
            return;
        }

        if (rightThumbTip == null || rightIndexTip == null || rightMiddleTip == null || rightHandState == null)
        {
            rightHandState?.Reset();
            RotateInput = 0f;
            if (rotationArrowUI != null)
            {
                rotationArrowUI.SetArrowsActive(false);
                rotationArrowUI.SetSuggestionIconActive(false);
            }
            return;
        }
        var thumb = rightThumbTip.position;
        var index = rightIndexTip.position;
        var middle = rightMiddleTip.position;

        // Calculate distances between thumb and middle (rotation uses middle finger)
        float distThumbMiddle = Vector3.Distance(middle, thumb);
        float distIndexMiddle = Vector3.Distance(index, middle);

        // Ngưỡng hóa: threshold chính là PinchSuggestionThreshold
        float threshold = _gestureInputConfig.PinchSuggestionThreshold;

        // Per new spec: examine thresholds for middle-based rotation
        // - SHOW arrows (suggestion) when thumb/middle are between PinchSuggestionThreshold and PinchThreshold
        // - ACTIVATE rotation when distance is below PinchThreshold
        // - DEACTIVATE otherwise
        bool isBetweenRotationSuggestAndThreshold = distThumbMiddle < threshold && distThumbMiddle >= _gestureInputConfig.PinchThreshold;
        bool isBelowRotationThreshold = distThumbMiddle < _gestureInputConfig.PinchThreshold;

        // Current pinch position (middle finger)
        Vector3 currentPinchPos = middle;

        if (!rightHandState.isPinching && !isBetweenRotationSuggestAndThreshold && !isBelowRotationThreshold)
        {
            // Not near rotation threshold and not engaged -> no suggestion, no rotation
            if (rotationArrowUI != null)
            {
                rotationArrowUI.SetSuggestionIconActive(false);
                rotationArrowUI.SetArrowsActive(false);
            }
            // Unlike the left hand, this early return does not clear RotateInput; it relies on the
            // release branch or tracking-loss reset having zeroed it.
            return;
        }

        else if (!rightHandState.isPinching && isBetweenRotationSuggestAndThreshold && !isBelowRotationThreshold)
        {
            // Entering suggestion zone between PinchSuggestionThreshold & PinchThreshold
            // Show and update UI
            if (rotationArrowUI != null)
            {
                rotationArrowUI.UpdateFingerPositions(middle, thumb, distThumbMiddle);
                rotationArrowUI.SetSuggestionIconActive(true);
                rotationArrowUI.SetArrowsActive(false);
            }
            return;
        }
        else if (!rightHandState.isPinching && isBelowRotationThreshold)
        {
            // Start pinch for rotation (below PinchThreshold): activate rotation and arrows
            rightHandState.isPinching = true;
            rightHandState.hasSnapped = false;
            rightHandState.startPos.position = currentPinchPos;
            rightHandState.lastPinchPos = currentPinchPos;
            RotateInput = 0f;

            if (rotationArrowUI != null)
            {
                rotationArrowUI.SetSuggestionIconActive(false);
                rotationArrowUI.SetArrowsActive(true);
                rotationArrowUI.UpdateFingerPositions(middle, thumb, distThumbMiddle);
            }
        }
        else if (rightHandState.isPinching && isBelowRotationThreshold)
        {
            // Update rotation while pinching; keep showing UI while pinching
            UpdateRotationInput(currentPinchPos);
            if (rotationArrowUI != null)
            {
                rotationArrowUI.UpdateFingerPositions(middle, thumb, distThumbMiddle);
                rotationArrowUI.UpdateArrowState(RotateInput);
                rotationArrowUI.SetArrowsActive(true);
                rotationArrowUI.SetSuggestionIconActive(false);
            }

            // Kiểm tra snap: Nếu index cũng gần middle (< PinchThreshold) → snap turn
            bool isIndexAlsoPinching = distIndexMiddle < _gestureInputConfig.PinchThreshold;

            // Snap edge detection: chỉ trigger khi index pinch start (edge)
            if (isIndexAlsoPinching && !rightHandState.hasSnapped)
            {
                rightHandState.hasSnapped = true;
                // Trigger snap: Direction dựa trên current RotateInput sign
                float snapAngle = Mathf.Sign(RotateInput) * _gestureInputConfig.SnapTurnAngle;
                OnRotationTriggered?.Invoke(snapAngle);
                // The return skips nothing after it in this frame; RotateInput was already updated
                // above.
                return; // Skip continuous rotation for this frame
            }
            else if (!isIndexAlsoPinching && rightHandState.hasSnapped)
            {
                // Reset snap flag when index releases
                rightHandState.hasSnapped = false;
            }
        }
        else if (rightHandState.isPinching && !isBelowRotationThreshold)
        {
            // Pinch ended: reset state and hide arrows
            rightHandState.Reset();
            RotateInput = 0f;

            if (rotationArrowUI != null)
            {
                rotationArrowUI.SetArrowsActive(false);
                rotationArrowUI.SetSuggestionIconActive(false);
            }
        }
    }

    /// <summary>
    /// Update rotation input based on relative pinch displacement (right/left on XZ plane).
    /// Positive = turn right, negative = turn left.
    /// </summary>
    private void UpdateRotationInput(Vector3 currentPinchPos)
    {
        if (_gestureInputConfig == null || head == null)
        {
            RotateInput = 0f;
            return;
        }

        var displacement = currentPinchPos - rightHandState.startPos.position;

        // Project onto XZ plane (ignore Y for horizontal rotation)
        var headRight = Vector3.ProjectOnPlane(head.right, Vector3.up).normalized;
        // Only the sideways component relative to the flattened head right axis drives turning;
        // vertical and forward hand motion are ignored.
        float rotateX = Vector3.Dot(displacement, headRight);

        // Apply sensitivity, deadzone, clamp to ±1
        if (Mathf.Abs(rotateX) > _gestureInputConfig.MoveDeadZone)
        {
            // SnapThreshold sets the displacement for full input; e.g. with 0.08 a 0.04 sideways
            // offset gives 0.5, and anything beyond 0.08 clamps to 1.
            float normalizedRotate = Mathf.Clamp(rotateX / _gestureInputConfig.SnapThreshold, -1f, 1f);
            RotateInput = normalizedRotate;
        }
        else
        {
            RotateInput = 0f;
        }

        rightHandState.lastPinchPos = currentPinchPos;
    }
    #endregion

    #region Bone & State Management
    // Use HumanBodyBones directly (Unity 2020+)
    private readonly HumanBodyBones leftThumbBone = HumanBodyBones.LeftThumbDistal;
    private readonly HumanBodyBones leftMiddleBone = HumanBodyBones.LeftMiddleDistal;
    private readonly HumanBodyBones rightThumbBone = HumanBodyBones.RightThumbDistal;
    private readonly HumanBodyBones rightIndexBone = HumanBodyBones.RightIndexDistal;
    private readonly HumanBodyBones rightMiddleBone = HumanBodyBones.RightMiddleDistal;
    
    /// <summary>
    /// Represents the state and transform for a single hand (left or right).
    /// Manages pinch lifecycle and rotation snapping flags.
    /// </summary>
    [Serializable]
    private partial class HandInputState
    {
        public bool isPinching;
        public bool hasSnapped;
        public Transform startPos; // For displacement/rotation reference
        public Vector3 lastPinchPos;

        public HandInputState(Transform parent)
        {
            // Each state owns a child object under the player used as the pinch anchor; it is
            // never destroyed here.
            startPos = new GameObject("PinchStartPos").transform;
            startPos.SetParent(parent);
            startPos.localPosition = Vector3.zero;
            startPos.localRotation = Quaternion.identity;
        }

        public void Reset()
        {
            isPinching = false;
            hasSnapped = false;
            // Reset moves the anchor back onto the parent origin; the next pinch start overwrites
            // it anyway.
            startPos.localPosition = Vector3.zero;
            lastPinchPos = Vector3.zero;
        }
    }
    #endregion
}
