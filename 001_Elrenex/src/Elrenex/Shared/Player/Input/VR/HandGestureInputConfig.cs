/*
 * An asset holding the tuning values for hand-gesture locomotion: pinch distances, left-hand move
 * displacement and dead zone, right-hand snap threshold and angle, and the sizes and smoothing
 * speeds of the gesture UI. Values are serialized with inspector ranges and exposed read-only
 * through properties. OnValidate keeps the suggestion threshold from dropping below the pinch
 * threshold when the asset is edited.
 */
using UnityEngine;

namespace Elrenex.Shared.Player.Input.VR
{
    /// <summary>
    /// Configuration ScriptableObject for hand gesture-based locomotion input.
    /// </summary>
    [CreateAssetMenu(fileName = "HandGestureInputConfig", menuName = "Elrenex/VR/Hand Gesture Input Configuration")]
    public class HandGestureInputConfig : ScriptableObject
    {
        /// <summary>
        /// The Range attributes only limit the inspector sliders; nothing in this class clamps
        /// values assigned any other way.
        /// </summary>
        [Header("Pinch Detection")]
        [SerializeField, Range(0.01f, 0.1f)] private float pinchThreshold = 0.02f;
        [SerializeField, Range(0.01f, 0.15f)] private float pinchSuggestionThreshold = 0.07f;

        [Header("Left Hand - Movement")]
        [SerializeField, Range(0.05f, 0.5f)] private float maxMoveDisplacement = 0.18f;
        [SerializeField, Range(0.001f, 0.05f)] private float moveDeadZone = 0.01f;
        [SerializeField, Range(1f, 5f)] private float moveInputSmoothSpeed = 2.5f;

        [Header("Right Hand - Rotation")]
        [SerializeField, Range(0.02f, 0.2f)] private float snapThreshold = 0.09f;
        [SerializeField, Range(15f, 90f)] private float snapTurnAngle = 45f;

        [Header("UI Visual Settings")]
        [SerializeField, Range(0.01f, 0.2f)] private float arrowOffsetDistance = 0.05f;
        /// <summary>
        /// MoveArrowUI uses this as the dot's travel radius. A movement input of (1, 0) offsets the
        /// dot 0.05 local units along the anchor's x axis at the default value.
        /// </summary>
        [SerializeField, Range(0.01f, 32f)] private float joystickRadius = 0.05f;
        [SerializeField, Range(0.01f, 0.15f)] private float moveActivationDistance = 0.06f;
        [SerializeField, Range(0.01f, 0.15f)] private float rotationActivationDistance = 0.08f;
        [SerializeField, Range(0.5f, 10f)] private float uiPositionSmoothSpeed = 2f;
        [SerializeField, Range(1f, 10f)] private float colorSmoothSpeed = 5f;

        // Properties
        public float PinchThreshold => pinchThreshold;
        public float PinchSuggestionThreshold => pinchSuggestionThreshold;
        public float MaxMoveDisplacement => maxMoveDisplacement;
        public float MoveDeadZone => moveDeadZone;
        public float MoveInputSmoothSpeed => moveInputSmoothSpeed;
        public float SnapThreshold => snapThreshold;
        public float SnapTurnAngle => snapTurnAngle;
        public float ArrowOffsetDistance => arrowOffsetDistance;
        public float JoystickRadius => joystickRadius;
        public float MoveActivationDistance => moveActivationDistance;
        public float RotationActivationDistance => rotationActivationDistance;
        public float UIPositionSmoothSpeed => uiPositionSmoothSpeed;
        public float ColorSmoothSpeed => colorSmoothSpeed;

        /// <summary>
        /// Keeps the pinch suggestion threshold above the pinch threshold.
        /// </summary>
        private void OnValidate()
        {
            // Ensure pinch thresholds are logical
            if (pinchThreshold > pinchSuggestionThreshold)
            {
                // Example: a pinch threshold of 0.08 with a suggestion threshold of 0.07 raises
                // the suggestion to 0.10. Equal values are left alone because the test is strict.
                pinchSuggestionThreshold = pinchThreshold + 0.02f;
            }
        }
    }
}
