/*
 * Drives the right-hand rotation gesture UI: left and right arrows that float near the right-hand
 * poke point, and a suggestion icon at the finger midpoint. Each frame, Update eases the arrow
 * anchor toward the poke point, pulled slightly toward the camera, and moves the suggestion icon
 * while it is on. An input handler calls UpdateArrowState with the rotation input, which fades one
 * arrow toward the active color and the other toward the inactive color. When a config asset is
 * assigned, Awake replaces the inspector distance and speeds with its values.
 */
using Elrenex.Shared.Player.Input.VR.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Elrenex.Shared.Player.Input.VR
{
    /// <summary>
    /// Manages left and right arrow UI display for right-hand rotation gestures.
    /// Extends BaseHandGestureUI for common hand gesture UI functionality.
    /// </summary>
    public class RotationArrowUI : BaseHandGestureUI
    {
        [Header("Icon References")]
        [SerializeField] private Image leftArrow;
        [SerializeField] private Image rightArrow;
        [SerializeField] private Image suggestionIcon;
        /// <summary>
        /// The arrow anchor follows this transform every frame, whether or not the arrows are
        /// shown; when it is unassigned the anchor stays where it is.
        /// </summary>
        [SerializeField] private Transform rightHandPokePoint;

        [Header("Visual Settings")]
        [SerializeField] private Color inactiveColor = new Color(1f, 1f, 1f, 0.3f);
        [SerializeField] private Color activeColor = new Color(1f, 1f, 1f, 1f);
        /// <summary>
        /// Inspector fallback, replaced in Awake by the config's ArrowOffsetDistance when a config
        /// is assigned.
        /// </summary>
        [SerializeField] private float arrowOffsetDistance = 0.05f;

        [Header("Configuration")]
        [SerializeField] private HandGestureInputConfig gestureInputConfig;

        private Color currentLeftColor;
        private Color currentRightColor;
        private bool isSuggestionActive = false;

        /// <inheritdoc />
        protected override void Awake()
        {
            base.Awake();

            // Update configuration values from config asset
            if (gestureInputConfig != null)
            {
                // Only the offset distance and the two smoothing speeds come from the asset; both
                // colors keep their inspector values.
                arrowOffsetDistance = gestureInputConfig.ArrowOffsetDistance;
                positionSmoothSpeed = gestureInputConfig.UIPositionSmoothSpeed;
                colorSmoothSpeed = gestureInputConfig.ColorSmoothSpeed;
            }
        }

        private void Update()
        {
            // Only update position if we have valid data
            if (rightHandPokePoint != null && Camera.main != null)
            {
                UpdateArrowPosition(rightHandPokePoint.position, Camera.main.transform);
            }

            // Update suggestion icon position to follow fingers
            if (isSuggestionActive && lastMiddleFingerPos != Vector3.zero && lastThumbFingerPos != Vector3.zero && Camera.main != null)
            {
                UpdateSuggestionIconPosition(Camera.main.transform);
            }
        }

        /// <summary>
        /// Example: for a poke point 1 m in front of the camera and an offset of 0.05, the target
        /// sits 0.05 m closer to the camera along the line between them. The anchor then eases
        /// toward that target through the base Lerp.
        /// </summary>
        private void UpdateArrowPosition(Vector3 pinchWorldPosition, Transform cameraTransform)
        {
            if (displayAnchor == null || cameraTransform == null)
                return;

            // Calculate direction from pinch point to camera
            Vector3 directionToCamera = GetDirectionToCamera(pinchWorldPosition, cameraTransform);

            // Apply offset in the direction of camera
            Vector3 offsetPosition = pinchWorldPosition + directionToCamera * arrowOffsetDistance;

            // Update with smooth interpolation
            UpdateUIElementPosition(displayAnchor, offsetPosition, cameraTransform);
        }

        private void UpdateSuggestionIconPosition(Transform cameraTransform)
        {
            if (suggestionIcon == null || cameraTransform == null)
                return;

            Vector3 midpoint = GetFingersMidpoint();

            // Update with smooth interpolation
            UpdateUIElementPosition(suggestionIcon.transform, midpoint, cameraTransform);
        }

        /// <summary>
        /// Colors ease rather than jump. Each call moves them Time.deltaTime × colorSmoothSpeed of
        /// the way, for example 0.016 × 5 = 0.08 per frame at 60 fps, so the method must be called
        /// every frame for the colors to settle. Only the sign of the input matters, not its size,
        /// and any nonzero value counts as rotation because the test is for exactly zero.
        /// </summary>
        public void UpdateArrowState(float rotationInput)
        {
            // Determine target colors based on rotation input
            if (Mathf.Abs(rotationInput) == 0f)
            {
                // Inactive state - no movement
                currentLeftColor = LerpColor(currentLeftColor, inactiveColor);
                currentRightColor = LerpColor(currentRightColor, inactiveColor);
            }
            else if (rotationInput < 0)
            {
                // Left movement - highlight left arrow
                currentLeftColor = LerpColor(currentLeftColor, activeColor);
                currentRightColor = LerpColor(currentRightColor, inactiveColor);
            }
            else
            {
                // Right movement - highlight right arrow
                currentLeftColor = LerpColor(currentLeftColor, inactiveColor);
                currentRightColor = LerpColor(currentRightColor, activeColor);
            }

            // Apply colors to UI elements with smooth transition
            if (leftArrow != null)
            {
                leftArrow.color = currentLeftColor;
            }

            if (rightArrow != null)
            {
                rightArrow.color = currentRightColor;
            }
        }

        /// <summary>
        /// Hiding snaps both colors back to inactive, so the next show starts dim. Showing leaves
        /// the colors unchanged.
        /// </summary>
        public void SetArrowsActive(bool active)
        {
            if (leftArrow != null)
            {
                leftArrow.gameObject.SetActive(active);
            }

            if (rightArrow != null)
            {
                rightArrow.gameObject.SetActive(active);
            }

            // Reset colors when inactive
            if (!active)
            {
                currentLeftColor = inactiveColor;
                currentRightColor = inactiveColor;
            }
        }

        public void SetSuggestionIconActive(bool active)
        {
            isSuggestionActive = active;
            if (suggestionIcon != null)
            {
                suggestionIcon.gameObject.SetActive(active);
            }
        }

        /// <inheritdoc />
        protected override void InitializeColors()
        {
            currentLeftColor = inactiveColor;
            currentRightColor = inactiveColor;
        }

        /// <inheritdoc />
        protected override void OnUIActiveChanged(bool active)
        {
            // The base Awake passes false here, so the arrows and the icon start hidden; turning
            // them on is left to the public setters.
            if (!active)
            {
                SetArrowsActive(false);
                SetSuggestionIconActive(false);
            }
        }

        /// <inheritdoc />
        protected override void ValidateReferences()
        {
            // Only logs warnings; unassigned images are skipped by the null checks elsewhere.
            if (leftArrow == null)
            {
                Debug.LogWarning("[RotationArrowUI] Left arrow Image not assigned!");
            }
            if (rightArrow == null)
            {
                Debug.LogWarning("[RotationArrowUI] Right arrow Image not assigned!");
            }
            if (suggestionIcon == null)
            {
                Debug.LogWarning("[RotationArrowUI] Suggestion icon Image not assigned!");
            }
            if (displayAnchor == null)
            {
                Debug.LogWarning("[RotationArrowUI] Display anchor not assigned!");
            }
        }

        /// <inheritdoc />
        protected override void Cleanup()
        {
            // Runs from the base OnDestroy.
            SetArrowsActive(false);
            SetSuggestionIconActive(false);
        }
    }
}
