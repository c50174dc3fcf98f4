/*
 * Drives the left-hand move gesture UI: a suggestion icon and a 2D joystick made of a circle, a
 * dot and an anchor, placed at the midpoint between the tracked middle finger and thumb. An input
 * handler pushes the finger positions, the movement vector and the on/off state of each element.
 * Update then eases each active element toward the fingers and turns it to face the camera, using
 * the base class helpers. Hiding the UI or destroying the object switches both elements off.
 */
using Elrenex.Shared.Player.Input.VR.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Elrenex.Shared.Player.Input.VR
{
    /// <summary>
    /// Manages suggestion icon and joystick UI for hand gestures.
    /// Extends BaseHandGestureUI for common hand gesture UI functionality.
    /// </summary>
    public class MoveArrowUI : BaseHandGestureUI
    {
        [Header("Icon References")]
        [SerializeField] private Image suggestionIcon;

        [Header("Joystick 2D References")]
        [SerializeField] private Image joystickCircle;
        [SerializeField] private Image joystickDot;
        [SerializeField] private Transform joystickAnchor;

        [Header("Configuration")]
        [SerializeField] private HandGestureInputConfig gestureInputConfig;

        private Vector2 currentMovementInput = Vector2.zero;
        private bool isSuggestionActive = false;
        private bool isJoystickActive = false;

        /// <inheritdoc />
        protected override void Awake()
        {
            base.Awake();
        }

        private void Update()
        {
            // A zero vector for either finger counts as having no tracking data, so nothing moves
            // until UpdateFingerPositions has supplied real positions. Camera.main is needed to
            // face the elements toward the viewer.
            if (lastMiddleFingerPos != Vector3.zero && lastThumbFingerPos != Vector3.zero && Camera.main != null)
            {
                if (isSuggestionActive)
                {
                    UpdateSuggestionIconPosition(Camera.main.transform);
                }

                if (isJoystickActive)
                {
                    UpdateJoystickPosition(Camera.main.transform);
                    // The dot is placed after the anchor moves. When the dot is not parented to
                    // the anchor, this order makes it offset from the anchor's pose in the current
                    // frame.
                    UpdateJoystickDotPosition();
                }
            }
        }

        /// <inheritdoc />
        public override void UpdateFingerPositions(Vector3 middlePos, Vector3 thumbPos, float distance)
        {
            lastMiddleFingerPos = middlePos;
            lastThumbFingerPos = thumbPos;
            currentFingerDistance = distance;
        }

        private void UpdateSuggestionIconPosition(Transform cameraTransform)
        {
            if (suggestionIcon == null || cameraTransform == null) return;
            Vector3 midpoint = GetFingersMidpoint();
            UpdateUIElementPosition(suggestionIcon.transform, midpoint, cameraTransform);
        }

        public void SetSuggestionIconActive(bool active)
        {
            isSuggestionActive = active;
            if (suggestionIcon != null)
            {
                suggestionIcon.gameObject.SetActive(active);
            }
        }

        private void UpdateJoystickPosition(Transform cameraTransform)
        {
            if (joystickAnchor == null || cameraTransform == null || !isJoystickActive) return;
            Vector3 midpoint = GetFingersMidpoint();
            UpdateUIElementPosition(joystickAnchor, midpoint, cameraTransform);
        }

        private void UpdateJoystickDotPosition()
        {
            if (joystickDot == null || joystickAnchor == null) return;

            // Without a config the radius falls back to 0.05. Example: an input of (0.5, -1) with
            // radius 0.05 gives a local offset of (0.025, -0.05, 0).
            float joystickRadius = gestureInputConfig != null ? gestureInputConfig.JoystickRadius : 0.05f;

            // Convert from -1..1 space to local position offset
            Vector3 localOffset = new Vector3(
                currentMovementInput.x * joystickRadius,
                currentMovementInput.y * joystickRadius,
                0f
            );

            // Check if dot is a child of the anchor
            if (joystickDot.transform.parent == joystickAnchor)
            {
                // Use local position since the dot is a child of the anchor
                joystickDot.transform.localPosition = localOffset;
            }
            else
            {
                // Fallback to world position approach if not parented
                joystickDot.transform.position = joystickAnchor.position + joystickAnchor.TransformDirection(localOffset);
            }
        }

        public void SetMovementInput(Vector2 movementInput)
        {
            // Clamping the length to 1 keeps the dot inside the joystick radius; for example (3,
            // 4) becomes (0.6, 0.8).
            currentMovementInput = Vector2.ClampMagnitude(movementInput, 1f);
        }

        public void SetJoystickActive(bool active)
        {
            if (joystickCircle != null)
            {
                joystickCircle.gameObject.SetActive(active);
            }
            if (joystickDot != null)
            {
                joystickDot.gameObject.SetActive(active);
            }
            // Turning the joystick off does not reset the movement input, so the dot reappears at
            // the last offset it was given.
            isJoystickActive = active;
        }

        /// <summary>
        /// Required by the base Awake sequence; this UI does not use colors.
        /// </summary>
        protected override void InitializeColors()
        {
            // No color initialization needed for Move Arrow UI
        }

        /// <summary>
        /// Only deactivation is handled. The base Awake calls this with false, so both elements
        /// start hidden, and each must be turned on through its own setter.
        /// </summary>
        protected override void OnUIActiveChanged(bool active)
        {
            if (!active)
            {
                SetSuggestionIconActive(false);
                SetJoystickActive(false);
            }
        }

        /// <summary>
        /// Only logs warnings. Unassigned references are then skipped by the null checks in the
        /// setters and update methods.
        /// </summary>
        protected override void ValidateReferences()
        {
            if (suggestionIcon == null)
            {
                Debug.LogWarning("[MoveArrowUI] Suggestion icon Image not assigned!");
            }
            if (displayAnchor == null)
            {
                Debug.LogWarning("[MoveArrowUI] Display anchor not assigned!");
            }
            if (joystickCircle == null)
            {
                Debug.LogWarning("[MoveArrowUI] Joystick circle Image not assigned!");
            }
            if (joystickDot == null)
            {
                Debug.LogWarning("[MoveArrowUI] Joystick dot Image not assigned!");
            }
            if (joystickAnchor == null)
            {
                Debug.LogWarning("[MoveArrowUI] Joystick anchor not assigned!");
            }
        }

        /// <summary>
        /// Runs from the base OnDestroy.
        /// </summary>
        protected override void Cleanup()
        {
            SetSuggestionIconActive(false);
            SetJoystickActive(false);
        }
    }
}
