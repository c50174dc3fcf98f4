using UnityEngine;

namespace Elrenex.Shared.Player.Input.VR.UI
{
    /// <summary>
    /// Base class for hand gesture UI system.
    /// Provides common canvas management, positioning, and finger tracking for both move and rotation arrows.
    /// </summary>
    public abstract partial class BaseHandGestureUI : MonoBehaviour
    {
        [Header("Visual Settings")]
        [SerializeField] protected float positionSmoothSpeed = 2f;
        [SerializeField] protected float colorSmoothSpeed = 5f;

        [Header("References")]
        [SerializeField] protected Transform displayAnchor;

        protected Canvas cachedCanvas;
        protected float currentFingerDistance;
        protected Vector3 lastMiddleFingerPos;
        protected Vector3 lastThumbFingerPos;
        protected bool isUIActive;

        /// <summary>
        /// Initialize colors for UI elements.
        /// Must be implemented by derived classes.
        /// </summary>
        protected abstract void InitializeColors();

        /// <summary>
        /// Called when UI active state changes.
        /// Must be implemented by derived classes.
        /// </summary>
        protected abstract void OnUIActiveChanged(bool active);

        /// <summary>
        /// Validates UI references.
        /// Must be implemented by derived classes to log missing components.
        /// </summary>
        protected abstract void ValidateReferences();

        /// <summary>
        /// Clean up UI state when GameObject is destroyed.
        /// Must be implemented by derived classes.
        /// </summary>
        protected abstract void Cleanup();

        /// <summary>
        /// References are checked and colours set before SetUIActive(false), because derived
        /// OnUIActiveChanged handlers use that state.
        /// </summary>
        protected virtual void Awake()
        {
            InitializeCanvas();
            ValidateReferences();
            InitializeColors();
            SetUIActive(false);
        }

        /// <summary>
        /// Derived classes that override this must call base so that Cleanup still runs.
        /// </summary>
        protected virtual void OnDestroy()
        {
            Cleanup();
        }

        /// <summary>
        /// Updates the positions of the fingers (middle and thumb) for UI attachment.
        /// </summary>
        /// <param name="middlePos">World position of the middle finger</param>
        /// <param name="thumbPos">World position of the thumb</param>
        /// <param name="distance">Current distance between fingers</param>
        public virtual void UpdateFingerPositions(Vector3 middlePos, Vector3 thumbPos, float distance)
        {
            lastMiddleFingerPos = middlePos;
            lastThumbFingerPos = thumbPos;
            currentFingerDistance = distance;
        }

        /// <summary>
        /// Sets whether the UI is active and shows/hides accordingly.
        /// </summary>
        protected virtual void SetUIActive(bool active)
        {
            isUIActive = active;
            OnUIActiveChanged(active);
        }

        /// <summary>
        /// Updates a UI element position with smooth interpolation and camera facing.
        /// </summary>
        protected void UpdateUIElementPosition(Transform element, Vector3 targetPosition, Transform cameraTransform)
        {
            if (element == null || cameraTransform == null)
                return;

            // Smooth position interpolation
            element.position = Vector3.Lerp(element.position, targetPosition, Time.deltaTime * positionSmoothSpeed);

            // Make UI element face the camera
            element.LookAt(cameraTransform);

            // Adjust to face back to camera (since LookAt points towards -Z)
            element.Rotate(0f, 180f, 0f);
        }

        /// <summary>
        /// Gets the midpoint between the two fingers (middle and thumb) for UI positioning.
        /// </summary>
        protected Vector3 GetFingersMidpoint()
        {
            // This is the plain average of the two positions; before tracking arrives both are
            // zero and it gives the origin.
            return (lastMiddleFingerPos + lastThumbFingerPos) * 0.5f;
        }

        /// <summary>
        /// Calculates the direction vector from a point to the camera.
        /// </summary>
        protected Vector3 GetDirectionToCamera(Vector3 fromPosition, Transform cameraTransform)
        {
            if (cameraTransform == null) return Vector3.zero;
            // If the point is at the camera position this normalizes to zero, so no offset is
            // applied.
            return (cameraTransform.position - fromPosition).normalized;
        }

        /// <summary>
        /// Smoothly interpolates between two colors.
        /// </summary>
        protected Color LerpColor(Color from, Color to)
        {
            // The t value here is clamped to 1, so a long frame jumps straight to the target
            // colour.
            return Color.Lerp(from, to, Time.deltaTime * colorSmoothSpeed);
        }

        private void InitializeCanvas()
        {
            // A Canvas on a parent or on this object is found, and cachedCanvas stays null if
            // there is neither.
            cachedCanvas = GetComponentInParent<Canvas>();
            if (cachedCanvas == null)
            {
                cachedCanvas = GetComponent<Canvas>();
            }
        }
    }
}
